using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ProConvert
{
    partial class Form1
    {
        /// <summary>
        ///  Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        ///  Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        ///  Required method for Designer support - do not modify
        ///  the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            statusStrip1 = new StatusStrip();
            toolStripStatusLabel1 = new ToolStripStatusLabel();
            lblcnt = new ToolStripStatusLabel();
            toolStripStatusLabel2 = new ToolStripStatusLabel();
            lblerrcnt = new ToolStripStatusLabel();
            txtlog = new TextBox();
            grid = new DataGridView();
            notifyIcon1 = new NotifyIcon(components);
            pnl陀螺仪 = new GroupBox();
            platZ = new NumericUpDown();
            label5 = new Label();
            lblrz = new Label();
            lblry = new Label();
            lblrx = new Label();
            chkrzrev = new CheckBox();
            chkryrev = new CheckBox();
            chkrxrev = new CheckBox();
            label4 = new Label();
            label3 = new Label();
            label2 = new Label();
            chkrzen = new CheckBox();
            chkryen = new CheckBox();
            chkrxen = new CheckBox();
            cmbport = new ComboBox();
            label1 = new Label();
            pnlpos = new Panel();
            txtrz = new Label();
            txtry = new Label();
            txtrx = new Label();
            lblz = new Label();
            lbly = new Label();
            lblx = new Label();
            label11 = new Label();
            label10 = new Label();
            label9 = new Label();
            label8 = new Label();
            label7 = new Label();
            label6 = new Label();
            statusStrip1.SuspendLayout();
            ((ISupportInitialize)grid).BeginInit();
            pnl陀螺仪.SuspendLayout();
            ((ISupportInitialize)platZ).BeginInit();
            pnlpos.SuspendLayout();
            SuspendLayout();
            // 
            // statusStrip1
            // 
            statusStrip1.ImageScalingSize = new Size(24, 24);
            statusStrip1.Items.AddRange(new ToolStripItem[] { toolStripStatusLabel1, lblcnt, toolStripStatusLabel2, lblerrcnt });
            statusStrip1.Location = new Point(0, 358);
            statusStrip1.Name = "statusStrip1";
            statusStrip1.Padding = new Padding(2, 0, 21, 0);
            statusStrip1.Size = new Size(609, 31);
            statusStrip1.TabIndex = 4;
            statusStrip1.Text = "statusStrip1";
            // 
            // toolStripStatusLabel1
            // 
            toolStripStatusLabel1.Name = "toolStripStatusLabel1";
            toolStripStatusLabel1.Size = new Size(158, 24);
            toolStripStatusLabel1.Text = "接收到数据包个数:";
            // 
            // lblcnt
            // 
            lblcnt.Name = "lblcnt";
            lblcnt.Size = new Size(296, 24);
            lblcnt.Spring = true;
            lblcnt.Text = "0";
            lblcnt.TextAlign = ContentAlignment.MiddleLeft;
            lblcnt.Click += lblcnt_Click;
            // 
            // toolStripStatusLabel2
            // 
            toolStripStatusLabel2.Name = "toolStripStatusLabel2";
            toolStripStatusLabel2.Size = new Size(82, 24);
            toolStripStatusLabel2.Text = "未解析：";
            // 
            // lblerrcnt
            // 
            lblerrcnt.AutoSize = false;
            lblerrcnt.Name = "lblerrcnt";
            lblerrcnt.Size = new Size(50, 24);
            lblerrcnt.Text = "0";
            lblerrcnt.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // txtlog
            // 
            txtlog.Dock = DockStyle.Fill;
            txtlog.Location = new Point(0, 38);
            txtlog.Margin = new Padding(4, 4, 4, 4);
            txtlog.Multiline = true;
            txtlog.Name = "txtlog";
            txtlog.ReadOnly = true;
            txtlog.ScrollBars = ScrollBars.Vertical;
            txtlog.Size = new Size(609, 73);
            txtlog.TabIndex = 5;
            // 
            // grid
            // 
            grid.AllowUserToAddRows = false;
            grid.AllowUserToDeleteRows = false;
            grid.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            grid.Dock = DockStyle.Bottom;
            grid.Location = new Point(0, 281);
            grid.Margin = new Padding(4, 4, 4, 4);
            grid.MultiSelect = false;
            grid.Name = "grid";
            grid.ReadOnly = true;
            grid.RowHeadersWidth = 80;
            grid.RowTemplate.Height = 23;
            grid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            grid.Size = new Size(609, 77);
            grid.TabIndex = 6;
            grid.Visible = false;
            grid.MouseDoubleClick += grid_MouseDoubleClick;
            // 
            // notifyIcon1
            // 
            notifyIcon1.Icon = (Icon)resources.GetObject("notifyIcon1.Icon");
            notifyIcon1.Text = "notifyIcon1";
            notifyIcon1.Visible = true;
            notifyIcon1.MouseClick += NotifyIcon1_MouseClick;
            // 
            // pnl陀螺仪
            // 
            pnl陀螺仪.Controls.Add(platZ);
            pnl陀螺仪.Controls.Add(label5);
            pnl陀螺仪.Controls.Add(lblrz);
            pnl陀螺仪.Controls.Add(lblry);
            pnl陀螺仪.Controls.Add(lblrx);
            pnl陀螺仪.Controls.Add(chkrzrev);
            pnl陀螺仪.Controls.Add(chkryrev);
            pnl陀螺仪.Controls.Add(chkrxrev);
            pnl陀螺仪.Controls.Add(label4);
            pnl陀螺仪.Controls.Add(label3);
            pnl陀螺仪.Controls.Add(label2);
            pnl陀螺仪.Controls.Add(chkrzen);
            pnl陀螺仪.Controls.Add(chkryen);
            pnl陀螺仪.Controls.Add(chkrxen);
            pnl陀螺仪.Controls.Add(cmbport);
            pnl陀螺仪.Controls.Add(label1);
            pnl陀螺仪.Dock = DockStyle.Bottom;
            pnl陀螺仪.Location = new Point(0, 111);
            pnl陀螺仪.Name = "pnl陀螺仪";
            pnl陀螺仪.Size = new Size(609, 170);
            pnl陀螺仪.TabIndex = 7;
            pnl陀螺仪.TabStop = false;
            pnl陀螺仪.Text = "陀螺仪设置";
            // 
            // platZ
            // 
            platZ.Location = new Point(378, 30);
            platZ.Name = "platZ";
            platZ.Size = new Size(88, 28);
            platZ.TabIndex = 14;
            platZ.TextAlign = HorizontalAlignment.Right;
            platZ.Value = new decimal(new int[] { 50, 0, 0, 0 });
            // 
            // label5
            // 
            label5.AutoSize = true;
            label5.Location = new Point(246, 33);
            label5.Name = "label5";
            label5.Size = new Size(134, 18);
            label5.TabIndex = 13;
            label5.Text = "平台运动高度：";
            // 
            // lblrz
            // 
            lblrz.AutoSize = true;
            lblrz.Location = new Point(345, 138);
            lblrz.Name = "lblrz";
            lblrz.Size = new Size(17, 18);
            lblrz.TabIndex = 12;
            lblrz.Text = "-";
            // 
            // lblry
            // 
            lblry.AutoSize = true;
            lblry.Location = new Point(345, 107);
            lblry.Name = "lblry";
            lblry.Size = new Size(17, 18);
            lblry.TabIndex = 12;
            lblry.Text = "-";
            // 
            // lblrx
            // 
            lblrx.AutoSize = true;
            lblrx.Location = new Point(345, 76);
            lblrx.Name = "lblrx";
            lblrx.Size = new Size(17, 18);
            lblrx.TabIndex = 12;
            lblrx.Text = "-";
            // 
            // chkrzrev
            // 
            chkrzrev.AutoSize = true;
            chkrzrev.Location = new Point(230, 136);
            chkrzrev.Name = "chkrzrev";
            chkrzrev.Size = new Size(70, 22);
            chkrzrev.TabIndex = 11;
            chkrzrev.Text = "取反";
            chkrzrev.UseVisualStyleBackColor = true;
            // 
            // chkryrev
            // 
            chkryrev.AutoSize = true;
            chkryrev.Location = new Point(230, 105);
            chkryrev.Name = "chkryrev";
            chkryrev.Size = new Size(70, 22);
            chkryrev.TabIndex = 10;
            chkryrev.Text = "取反";
            chkryrev.UseVisualStyleBackColor = true;
            // 
            // chkrxrev
            // 
            chkrxrev.AutoSize = true;
            chkrxrev.Location = new Point(230, 74);
            chkrxrev.Name = "chkrxrev";
            chkrxrev.Size = new Size(70, 22);
            chkrxrev.TabIndex = 9;
            chkrxrev.Text = "取反";
            chkrxrev.UseVisualStyleBackColor = true;
            // 
            // label4
            // 
            label4.AutoSize = true;
            label4.Location = new Point(21, 138);
            label4.Name = "label4";
            label4.Size = new Size(107, 18);
            label4.TabIndex = 8;
            label4.Text = "绕 Z 旋转：";
            // 
            // label3
            // 
            label3.AutoSize = true;
            label3.Location = new Point(21, 107);
            label3.Name = "label3";
            label3.Size = new Size(107, 18);
            label3.TabIndex = 8;
            label3.Text = "绕 Y 旋转：";
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Location = new Point(21, 76);
            label2.Name = "label2";
            label2.Size = new Size(107, 18);
            label2.TabIndex = 7;
            label2.Text = "绕 X 旋转：";
            // 
            // chkrzen
            // 
            chkrzen.AutoSize = true;
            chkrzen.Location = new Point(134, 136);
            chkrzen.Name = "chkrzen";
            chkrzen.Size = new Size(70, 22);
            chkrzen.TabIndex = 4;
            chkrzen.Text = "使能";
            chkrzen.UseVisualStyleBackColor = true;
            // 
            // chkryen
            // 
            chkryen.AutoSize = true;
            chkryen.Location = new Point(134, 105);
            chkryen.Name = "chkryen";
            chkryen.Size = new Size(70, 22);
            chkryen.TabIndex = 3;
            chkryen.Text = "使能";
            chkryen.UseVisualStyleBackColor = true;
            // 
            // chkrxen
            // 
            chkrxen.AutoSize = true;
            chkrxen.Location = new Point(134, 74);
            chkrxen.Name = "chkrxen";
            chkrxen.Size = new Size(70, 22);
            chkrxen.TabIndex = 2;
            chkrxen.Text = "使能";
            chkrxen.UseVisualStyleBackColor = true;
            // 
            // cmbport
            // 
            cmbport.FormattingEnabled = true;
            cmbport.Location = new Point(89, 30);
            cmbport.Name = "cmbport";
            cmbport.Size = new Size(115, 26);
            cmbport.TabIndex = 1;
            cmbport.DropDown += cmbport_DropDown;
            cmbport.SelectedIndexChanged += cmbport_SelectedIndexChanged;
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new Point(21, 33);
            label1.Name = "label1";
            label1.Size = new Size(62, 18);
            label1.TabIndex = 0;
            label1.Text = "串口：";
            // 
            // pnlpos
            // 
            pnlpos.Controls.Add(txtrz);
            pnlpos.Controls.Add(txtry);
            pnlpos.Controls.Add(txtrx);
            pnlpos.Controls.Add(lblz);
            pnlpos.Controls.Add(lbly);
            pnlpos.Controls.Add(lblx);
            pnlpos.Controls.Add(label11);
            pnlpos.Controls.Add(label10);
            pnlpos.Controls.Add(label9);
            pnlpos.Controls.Add(label8);
            pnlpos.Controls.Add(label7);
            pnlpos.Controls.Add(label6);
            pnlpos.Dock = DockStyle.Top;
            pnlpos.Location = new Point(0, 0);
            pnlpos.Name = "pnlpos";
            pnlpos.Size = new Size(609, 38);
            pnlpos.TabIndex = 8;
            // 
            // txtrz
            // 
            txtrz.AutoSize = true;
            txtrz.Location = new Point(248, 11);
            txtrz.Name = "txtrz";
            txtrz.Size = new Size(17, 18);
            txtrz.TabIndex = 14;
            txtrz.Text = "0";
            // 
            // txtry
            // 
            txtry.AutoSize = true;
            txtry.Location = new Point(147, 11);
            txtry.Name = "txtry";
            txtry.Size = new Size(17, 18);
            txtry.TabIndex = 13;
            txtry.Text = "0";
            // 
            // txtrx
            // 
            txtrx.AutoSize = true;
            txtrx.Location = new Point(45, 11);
            txtrx.Name = "txtrx";
            txtrx.Size = new Size(17, 18);
            txtrx.TabIndex = 12;
            txtrx.Text = "0";
            // 
            // lblz
            // 
            lblz.AutoSize = true;
            lblz.Location = new Point(531, 11);
            lblz.Name = "lblz";
            lblz.Size = new Size(17, 18);
            lblz.TabIndex = 11;
            lblz.Text = "0";
            // 
            // lbly
            // 
            lbly.AutoSize = true;
            lbly.Location = new Point(436, 11);
            lbly.Name = "lbly";
            lbly.Size = new Size(17, 18);
            lbly.TabIndex = 10;
            lbly.Text = "0";
            // 
            // lblx
            // 
            lblx.AutoSize = true;
            lblx.Location = new Point(342, 11);
            lblx.Name = "lblx";
            lblx.Size = new Size(17, 18);
            lblx.TabIndex = 9;
            lblx.Text = "0";
            // 
            // label11
            // 
            label11.AutoSize = true;
            label11.Location = new Point(221, 11);
            label11.Name = "label11";
            label11.Size = new Size(35, 18);
            label11.TabIndex = 5;
            label11.Text = "Rz:";
            // 
            // label10
            // 
            label10.AutoSize = true;
            label10.Location = new Point(119, 11);
            label10.Name = "label10";
            label10.Size = new Size(35, 18);
            label10.TabIndex = 4;
            label10.Text = "Ry:";
            // 
            // label9
            // 
            label9.AutoSize = true;
            label9.Location = new Point(17, 11);
            label9.Name = "label9";
            label9.Size = new Size(35, 18);
            label9.TabIndex = 3;
            label9.Text = "Rx:";
            // 
            // label8
            // 
            label8.AutoSize = true;
            label8.Location = new Point(509, 11);
            label8.Name = "label8";
            label8.Size = new Size(26, 18);
            label8.TabIndex = 2;
            label8.Text = "Z:";
            // 
            // label7
            // 
            label7.AutoSize = true;
            label7.Location = new Point(416, 11);
            label7.Name = "label7";
            label7.Size = new Size(26, 18);
            label7.TabIndex = 1;
            label7.Text = "Y:";
            // 
            // label6
            // 
            label6.AutoSize = true;
            label6.Location = new Point(323, 11);
            label6.Name = "label6";
            label6.Size = new Size(26, 18);
            label6.TabIndex = 0;
            label6.Text = "X:";
            // 
            // Form1
            // 
            AutoScaleDimensions = new SizeF(9F, 18F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(609, 389);
            Controls.Add(txtlog);
            Controls.Add(pnlpos);
            Controls.Add(pnl陀螺仪);
            Controls.Add(grid);
            Controls.Add(statusStrip1);
            Margin = new Padding(4, 4, 4, 4);
            MaximizeBox = false;
            Name = "Form1";
            ShowIcon = false;
            StartPosition = FormStartPosition.CenterScreen;
            Text = "平台数据服务 22.8.22";
            WindowState = FormWindowState.Minimized;
            FormClosing += Form1_FormClosing;
            Load += Form1_Load;
            Shown += Form1_Shown;
            Resize += Form1_Resize;
            statusStrip1.ResumeLayout(false);
            statusStrip1.PerformLayout();
            ((ISupportInitialize)grid).EndInit();
            pnl陀螺仪.ResumeLayout(false);
            pnl陀螺仪.PerformLayout();
            ((ISupportInitialize)platZ).EndInit();
            pnlpos.ResumeLayout(false);
            pnlpos.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion
        private StatusStrip statusStrip1;
        private ToolStripStatusLabel lblcnt;
        private ToolStripStatusLabel toolStripStatusLabel1;
        private TextBox txtlog;
        private DataGridView grid;
        private NotifyIcon notifyIcon1;
        private ToolStripStatusLabel toolStripStatusLabel2;
        private ToolStripStatusLabel lblerrcnt;
        private GroupBox pnl陀螺仪;
        private CheckBox chkrzen;
        private CheckBox chkryen;
        private CheckBox chkrxen;
        private ComboBox cmbport;
        private Label label1;
        private Label label3;
        private Label label2;
        private Label lblrz;
        private Label lblry;
        private Label lblrx;
        private CheckBox chkrzrev;
        private CheckBox chkryrev;
        private CheckBox chkrxrev;
        private Label label4;
        private NumericUpDown platZ;
        private Label label5;
        private Panel pnlpos;
        private Label txtrz;
        private Label txtry;
        private Label txtrx;
        private Label lblz;
        private Label lbly;
        private Label lblx;
        private Label label11;
        private Label label10;
        private Label label9;
        private Label label8;
        private Label label7;
        private Label label6;
    }
}
