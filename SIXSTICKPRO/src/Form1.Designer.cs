namespace SIXSTICKPRO
{
    partial class Form1
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            panelStatus = new FlowLayoutPanel();
            labelLink = new Label();
            labelProtocol = new Label();
            textProtocolPort = new TextBox();
            checkRollReverse = new CheckBox();
            checkPitchReverse = new CheckBox();
            checkYawReverse = new CheckBox();
            buttonLoadProfile = new Button();
            buttonSaveProfile = new Button();
            listActuators = new ListBox();
            panelTuning = new FlowLayoutPanel();
            panelSliders = new FlowLayoutPanel();
            panelSources = new FlowLayoutPanel();
            timerStatus = new System.Windows.Forms.Timer(components);
            panelStatus.SuspendLayout();
            SuspendLayout();
            // 
            // panelStatus：链路、协议、方向反向、增益文件
            // 
            panelStatus.Controls.AddRange(new Control[] { labelLink, labelProtocol, textProtocolPort, checkRollReverse, checkPitchReverse, checkYawReverse, buttonLoadProfile, buttonSaveProfile });
            panelStatus.Dock = DockStyle.Top;
            panelStatus.Height = 36;
            labelLink.AutoSize = true;
            labelLink.Margin = new Padding(3, 8, 12, 0);
            labelLink.Text = "CALDARIA：未连接";
            labelProtocol.AutoSize = true;
            labelProtocol.Margin = new Padding(3, 8, 3, 0);
            labelProtocol.Text = "协议";
            textProtocolPort.ReadOnly = true;
            textProtocolPort.Width = 60;
            checkRollReverse.AutoSize = true;
            checkRollReverse.Text = "横滚反向";
            checkRollReverse.CheckedChanged += checkRollReverse_CheckedChanged;
            checkPitchReverse.AutoSize = true;
            checkPitchReverse.Text = "俯仰反向";
            checkPitchReverse.CheckedChanged += checkPitchReverse_CheckedChanged;
            checkYawReverse.AutoSize = true;
            checkYawReverse.Text = "偏航反向";
            checkYawReverse.CheckedChanged += checkYawReverse_CheckedChanged;
            buttonLoadProfile.AutoSize = true;
            buttonLoadProfile.Text = "读取增益文件";
            buttonLoadProfile.Click += buttonLoadProfile_Click;
            buttonSaveProfile.AutoSize = true;
            buttonSaveProfile.Text = "保存增益文件";
            buttonSaveProfile.Click += buttonSaveProfile_Click;
            // 
            // listActuators：六个电缸的目标、反馈和位置
            // 
            listActuators.Dock = DockStyle.Top;
            listActuators.Height = 100;
            // 
            // panelTuning：增益文本框
            // 
            panelTuning.AutoScroll = true;
            panelTuning.Dock = DockStyle.Top;
            panelTuning.Height = 220;
            // 
            // panelSliders：13 个滑块
            // 
            panelSliders.AutoScroll = true;
            panelSliders.Dock = DockStyle.Fill;
            // 
            // panelSources：其他运动来源和无人机状态
            // 
            panelSources.Dock = DockStyle.Top;
            panelSources.Height = 96;
            // 
            // timerStatus
            // 
            timerStatus.Interval = 200;
            timerStatus.Tick += timerStatus_Tick;
            // 
            // Form1
            // 
            ClientSize = new Size(1000, 760);
            Controls.Add(panelSliders);
            Controls.Add(panelTuning);
            Controls.Add(panelSources);
            Controls.Add(listActuators);
            Controls.Add(panelStatus);
            Name = "Form1";
            Text = "SIXSTICKPRO";
            Load += Form1_Load;
            FormClosed += Form1_FormClosed;
            panelStatus.ResumeLayout(false);
            ResumeLayout(false);
        }

        #endregion

        private FlowLayoutPanel panelStatus;
        private Label labelLink;
        private Label labelProtocol;
        private TextBox textProtocolPort;
        private CheckBox checkRollReverse;
        private CheckBox checkPitchReverse;
        private CheckBox checkYawReverse;
        private Button buttonLoadProfile;
        private Button buttonSaveProfile;
        private ListBox listActuators;
        private FlowLayoutPanel panelTuning;
        private FlowLayoutPanel panelSliders;
        private FlowLayoutPanel panelSources;
        private System.Windows.Forms.Timer timerStatus;
    }
}
