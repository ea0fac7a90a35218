using System.Drawing;
using System.Windows.Forms;

namespace DalriZa
{
    partial class UserControl_Settings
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

        #region Component Designer generated code

        private void InitializeComponent()
        {
            lbl_ComPort = new Label();
            cb_ComPort = new ComboBox();
            lbl_OutputRate = new Label();
            nud_OutputRate = new NumericUpDown();
            cb_Axis1 = new ComboBox();
            cb_Axis2 = new ComboBox();
            cb_Axis3 = new ComboBox();
            cb_Axis4 = new ComboBox();
            cb_Axis5 = new ComboBox();
            cb_Axis6 = new ComboBox();
            cb_Axis7 = new ComboBox();
            cb_Axis8 = new ComboBox();
            btn_Save = new Button();
            SuspendLayout();
            lbl_ComPort.Location = new Point(8, 11);
            lbl_ComPort.Size = new Size(90, 20);
            lbl_ComPort.Text = "COM Port";
            cb_ComPort.Location = new Point(100, 8);
            cb_ComPort.Name = "cb_ComPort";
            cb_ComPort.Size = new Size(160, 24);
            cb_ComPort.TextChanged += cb_ComPort_TextChanged;
            lbl_OutputRate.Location = new Point(8, 41);
            lbl_OutputRate.Size = new Size(90, 20);
            lbl_OutputRate.Text = "Output (ms)";
            nud_OutputRate.Location = new Point(100, 38);
            nud_OutputRate.Minimum = 1;
            nud_OutputRate.Maximum = 1000;
            nud_OutputRate.Value = 10;
            nud_OutputRate.Size = new Size(80, 24);
            ComboBox[] axes = { cb_Axis1, cb_Axis2, cb_Axis3, cb_Axis4, cb_Axis5, cb_Axis6, cb_Axis7, cb_Axis8 };
            for (int i = 0; i < axes.Length; i++)
            {
                axes[i].Name = "cb_Axis" + (i + 1);
                axes[i].DropDownStyle = ComboBoxStyle.DropDownList;
                axes[i].Location = new Point(8 + (i % 4) * 88, 72 + (i / 4) * 30);
                axes[i].Size = new Size(82, 24);
            }
            btn_Save.Enabled = false;
            btn_Save.Location = new Point(8, 136);
            btn_Save.Name = "btn_Save";
            btn_Save.Size = new Size(100, 28);
            btn_Save.Text = "Save";
            btn_Save.Click += btn_Save_Click;
            Controls.AddRange(new Control[] { lbl_ComPort, cb_ComPort, lbl_OutputRate, nud_OutputRate, cb_Axis1, cb_Axis2, cb_Axis3, cb_Axis4, cb_Axis5, cb_Axis6, cb_Axis7, cb_Axis8, btn_Save });
            Name = "UserControl_Settings";
            Size = new Size(364, 172);
            ResumeLayout(false);
        }

        #endregion

        private Label lbl_ComPort;
        public ComboBox cb_ComPort;
        private Label lbl_OutputRate;
        private NumericUpDown nud_OutputRate;
        private ComboBox cb_Axis1;
        private ComboBox cb_Axis2;
        private ComboBox cb_Axis3;
        private ComboBox cb_Axis4;
        private ComboBox cb_Axis5;
        private ComboBox cb_Axis6;
        private ComboBox cb_Axis7;
        private ComboBox cb_Axis8;
        private Button btn_Save;
    }
}
