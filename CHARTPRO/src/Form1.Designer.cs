using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;

namespace CHARTPRO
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
            chart1 = new Chart();
            panel1 = new Panel();
            btnOpen = new Button();
            listColumns = new ListBox();
            btnAdd = new Button();
            btnRemove = new Button();
            btnClear = new Button();
            label1 = new Label();
            numXStart = new NumericUpDown();
            numXWidth = new NumericUpDown();
            label2 = new Label();
            numYStart = new NumericUpDown();
            numYWidth = new NumericUpDown();
            need_mark = new CheckBox();
            line_type = new ComboBox();
            listBox = new ListBox();
            listBox2 = new ListBox();
            ((System.ComponentModel.ISupportInitialize)chart1).BeginInit();
            panel1.SuspendLayout();
            SuspendLayout();
            // 
            // chart1
            // 
            chart1.ChartAreas.Add(new ChartArea { Name = "ChartArea1" });
            chart1.Dock = DockStyle.Fill;
            chart1.Name = "chart1";
            // 
            // panel1
            // 
            panel1.Controls.AddRange(new Control[] { btnOpen, listColumns, btnAdd, btnRemove, btnClear, label1, numXStart, numXWidth, label2, numYStart, numYWidth, need_mark, line_type, listBox, listBox2 });
            panel1.Dock = DockStyle.Right;
            panel1.Name = "panel1";
            panel1.Size = new Size(260, 640);
            // 
            // btnOpen
            // 
            btnOpen.Location = new Point(8, 8);
            btnOpen.Size = new Size(244, 28);
            btnOpen.Text = "打开CSV";
            btnOpen.Click += btnOpen_Click;
            // 
            // listColumns
            // 
            listColumns.Location = new Point(8, 42);
            listColumns.Size = new Size(244, 110);
            // 
            // btnAdd / btnRemove / btnClear
            // 
            btnAdd.Location = new Point(8, 158);
            btnAdd.Size = new Size(78, 28);
            btnAdd.Text = "添加曲线";
            btnAdd.Click += btnAdd_Click;
            btnRemove.Location = new Point(91, 158);
            btnRemove.Size = new Size(78, 28);
            btnRemove.Text = "删除曲线";
            btnRemove.Click += btnRemove_Click;
            btnClear.Location = new Point(174, 158);
            btnClear.Size = new Size(78, 28);
            btnClear.Text = "清空";
            btnClear.Click += btnClear_Click;
            // 
            // X 窗口：起始比例、宽度比例
            // 
            label1.Location = new Point(8, 196);
            label1.Size = new Size(80, 24);
            label1.Text = "X 起始/宽度";
            numXStart.DecimalPlaces = 2;
            numXStart.Increment = 0.05M;
            numXStart.Maximum = 1M;
            numXStart.Location = new Point(92, 194);
            numXStart.Size = new Size(76, 24);
            numXStart.ValueChanged += show_window;
            numXWidth.DecimalPlaces = 2;
            numXWidth.Increment = 0.05M;
            numXWidth.Maximum = 1M;
            numXWidth.Value = 1M;
            numXWidth.Location = new Point(176, 194);
            numXWidth.Size = new Size(76, 24);
            numXWidth.ValueChanged += show_window;
            // 
            // Y 窗口：起始比例、宽度比例
            // 
            label2.Location = new Point(8, 226);
            label2.Size = new Size(80, 24);
            label2.Text = "Y 起始/宽度";
            numYStart.DecimalPlaces = 2;
            numYStart.Increment = 0.05M;
            numYStart.Maximum = 1M;
            numYStart.Location = new Point(92, 224);
            numYStart.Size = new Size(76, 24);
            numYStart.ValueChanged += show_window;
            numYWidth.DecimalPlaces = 2;
            numYWidth.Increment = 0.05M;
            numYWidth.Maximum = 1M;
            numYWidth.Value = 1M;
            numYWidth.Location = new Point(176, 224);
            numYWidth.Size = new Size(76, 24);
            numYWidth.ValueChanged += show_window;
            // 
            // need_mark / line_type
            // 
            need_mark.Location = new Point(8, 256);
            need_mark.Size = new Size(100, 24);
            need_mark.Text = "显示标记";
            need_mark.CheckedChanged += show_window;
            line_type.DropDownStyle = ComboBoxStyle.DropDownList;
            line_type.Items.AddRange(new object[] { "Line", "Spline", "Column" });
            line_type.Location = new Point(132, 256);
            line_type.Size = new Size(120, 24);
            line_type.SelectedIndexChanged += show_window;
            // 
            // listBox：窗口统计；listBox2：窗口范围
            // 
            listBox.Location = new Point(8, 288);
            listBox.Size = new Size(244, 200);
            listBox2.Location = new Point(8, 494);
            listBox2.Size = new Size(244, 120);
            // 
            // Form1
            // 
            ClientSize = new Size(1000, 640);
            Controls.Add(chart1);
            Controls.Add(panel1);
            Name = "Form1";
            Text = "CHARTPRO";
            ((System.ComponentModel.ISupportInitialize)chart1).EndInit();
            panel1.ResumeLayout(false);
            ResumeLayout(false);
        }

        #endregion

        private Chart chart1;
        private Panel panel1;
        private Button btnOpen;
        private ListBox listColumns;
        private Button btnAdd;
        private Button btnRemove;
        private Button btnClear;
        private Label label1;
        private NumericUpDown numXStart;
        private NumericUpDown numXWidth;
        private Label label2;
        private NumericUpDown numYStart;
        private NumericUpDown numYWidth;
        private CheckBox need_mark;
        private ComboBox line_type;
        private ListBox listBox;
        private ListBox listBox2;
    }
}
