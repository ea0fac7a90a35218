namespace CALDARIA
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
            listStatus = new ListBox();
            panelButtons = new FlowLayoutPanel();
            numJogSpeed = new NumericUpDown();
            btnJogUp = new Button();
            btnJogDown = new Button();
            btnFindZero = new Button();
            btnCentre = new Button();
            btnPark = new Button();
            btnGravity = new Button();
            btnSimulate = new Button();
            labelFans = new Label();
            textFan1 = new TextBox();
            textFan2 = new TextBox();
            comboPorts = new ComboBox();
            grid = new DataGridView();
            timerStatus = new System.Windows.Forms.Timer(components);
            ((System.ComponentModel.ISupportInitialize)numJogSpeed).BeginInit();
            ((System.ComponentModel.ISupportInitialize)grid).BeginInit();
            panelButtons.SuspendLayout();
            SuspendLayout();
            // 
            // listStatus：每个驱动器一行状态
            // 
            listStatus.Dock = DockStyle.Top;
            listStatus.Height = 130;
            listStatus.Name = "listStatus";
            // 
            // panelButtons：点动速度、模式按钮、风扇、仿真、串口
            // 
            panelButtons.Controls.AddRange(new Control[] { numJogSpeed, btnJogUp, btnJogDown, btnFindZero, btnCentre, btnPark, btnGravity, btnSimulate, labelFans, textFan1, textFan2, comboPorts });
            panelButtons.Dock = DockStyle.Top;
            panelButtons.Height = 40;
            panelButtons.Name = "panelButtons";
            numJogSpeed.Maximum = 3000;
            numJogSpeed.Value = 100;
            numJogSpeed.Width = 70;
            btnJogUp.Text = "点动上";
            btnJogUp.Click += btnJogUp_Click;
            btnJogDown.Text = "点动下";
            btnJogDown.Click += btnJogDown_Click;
            btnFindZero.Text = "找零";
            btnFindZero.Click += btnFindZero_Click;
            btnCentre.Text = "回中";
            btnCentre.Click += btnCentre_Click;
            btnPark.Text = "到最低点";
            btnPark.Click += btnPark_Click;
            btnGravity.Text = "查看重心";
            btnGravity.Click += show_gravity;
            btnSimulate.Text = "仿真：关";
            btnSimulate.Click += btnSimulate_Click;
            labelFans.AutoSize = true;
            labelFans.Text = "风扇1/2";
            textFan1.Text = "40000";
            textFan1.Width = 60;
            textFan2.Text = "40000";
            textFan2.Width = 60;
            comboPorts.Width = 140;
            // 
            // grid：DataView 的数据表
            // 
            grid.Dock = DockStyle.Fill;
            grid.Name = "grid";
            grid.ReadOnly = true;
            // 
            // timerStatus
            // 
            timerStatus.Interval = 200;
            timerStatus.Tick += timerStatus_Tick;
            // 
            // Form1
            // 
            ClientSize = new Size(960, 600);
            Controls.Add(grid);
            Controls.Add(panelButtons);
            Controls.Add(listStatus);
            Name = "Form1";
            Text = "CALDARIA";
            Load += Form1_Load;
            FormClosed += Form1_FormClosed;
            ((System.ComponentModel.ISupportInitialize)numJogSpeed).EndInit();
            ((System.ComponentModel.ISupportInitialize)grid).EndInit();
            panelButtons.ResumeLayout(false);
            ResumeLayout(false);
        }

        #endregion

        private ListBox listStatus;
        private FlowLayoutPanel panelButtons;
        private NumericUpDown numJogSpeed;
        private Button btnJogUp;
        private Button btnJogDown;
        private Button btnFindZero;
        private Button btnCentre;
        private Button btnPark;
        private Button btnGravity;
        private Button btnSimulate;
        private Label labelFans;
        private TextBox textFan1;
        private TextBox textFan2;
        private ComboBox comboPorts;
        private DataGridView grid;
        private System.Windows.Forms.Timer timerStatus;
    }
}
