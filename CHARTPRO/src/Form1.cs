/*
 * Main window that loads a CSV through file_manege and plots chosen columns through chart_manage.
 * The constructor hands the chart, the need_mark and line_type controls and the two list boxes to
 * chart_manage before calling chart_init. Column 0 is the X data for every added series, so the
 * column list starts at index 1. Each add or remove redraws the window from the four numeric
 * boxes.
 */
using System;
using System.Windows.Forms;

namespace CHARTPRO
{
    /// <summary>
    /// 主窗口：打开 CSV，把选中的列作为曲线（以第 0 列为 X）画出，并按窗口统计
    /// </summary>
    public partial class Form1 : Form
    {
        internal file_manege files = new file_manege();
        internal chart_manage charts = new chart_manage();

        public Form1(string path)
        {
            InitializeComponent();
            charts.chart = chart1;
            charts.need_mark = need_mark;
            charts.line_type = line_type;
            charts.listBox = listBox;
            charts.listBox2 = listBox2;
            charts.chart_init();
            line_type.SelectedIndex = 0;
            if (path != null) open_file(path);
        }

        private void open_file(string path)
        {
            files.read_file(path);
            listColumns.Items.Clear();
            // When no columns were read, the column list stays cleared.
            if (files.filelist == null) return;
            // Starting at 1 keeps listColumns index i pointing at filelist[i + 1], which
            // btnAdd_Click relies on.
            for (int i = 1; i < files.filelist.Length; i++)
            {
                listColumns.Items.Add(files.filelist[i].list_name);
            }
        }

        private void show_window(object sender, EventArgs e)
        {
            // Nothing is drawn until at least one series exists.
            if (chart1.Series.Count == 0) return;
            charts.show_chart_fusion((double)numXStart.Value, (double)numXWidth.Value, (double)numYStart.Value, (double)numYWidth.Value);
        }

        private void btnOpen_Click(object sender, EventArgs e)
        {
            OpenFileDialog f = new OpenFileDialog();
            f.Filter = "CSV|*.csv";
            if (f.ShowDialog() == DialogResult.OK) open_file(f.FileName);
        }

        private void btnAdd_Click(object sender, EventArgs e)
        {
            if (listColumns.SelectedIndex < 0) return;
            file_column column = files.filelist[listColumns.SelectedIndex + 1];
            charts.chart_add_serial(column.list_name);
            charts.chart_band_list(column.list_name, files.filelist[0], column);
            show_window(sender, e);
        }

        private void btnRemove_Click(object sender, EventArgs e)
        {
            if (listColumns.SelectedIndex < 0) return;
            // The series is found by the column name, the same name chart_add_serial was given
            // when it was added.
            charts.chart_remove_serial((string)listColumns.SelectedItem);
            show_window(sender, e);
        }

        private void btnClear_Click(object sender, EventArgs e)
        {
            charts.chart_clear();
            listBox.Items.Clear();
            listBox2.Items.Clear();
        }
    }
}
