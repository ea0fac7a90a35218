using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using CHARTPRO;
using Xunit;

public class ChartViewerTests
{
    static readonly string Sample = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sample.csv");

    static T Get<T>(Form1 form, string name) =>
        (T)typeof(Form1).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);

    static Form1 Open(string path)
    {
        var form = new Form1(path);
        form.Show();
        return form;
    }

    static void Add(Form1 form, int column)
    {
        Get<ListBox>(form, "listColumns").SelectedIndex = column;
        Get<Button>(form, "btnAdd").PerformClick();
    }

    [Fact]
    public void Sample_loads_one_column_each_with_times_in_milliseconds()
    {
        using (var form = Open(Sample))
        {
            var columns = form.files.filelist;
            Assert.Equal(3, columns.Length);
            Assert.EndsWith("sample.csv_pitch", columns[2].list_name);
            Assert.Equal(new double[] { 0, 20, 40, 60, 80, 100, 120, 140 }, columns[0].list_data);
            Assert.Equal(new double[] { 1.5, 2.5, 3.5, 2.5, 1.5, 0.5, -0.5, -1.5 }, columns[1].list_data);
            Assert.Equal(2, Get<ListBox>(form, "listColumns").Items.Count);
        }
    }

    [Fact]
    public void Added_column_is_drawn_against_column_0_with_window_statistics()
    {
        using (var form = Open(Sample))
        {
            Add(form, 0);
            Series roll = Get<Chart>(form, "chart1").Series.Single();
            // The whole span is 0..140 ms; the window ends before the point at its end time.
            Assert.Equal(new[] { 1.5, 2.5, 3.5, 2.5, 1.5, 0.5, -0.5 }, roll.Points.Select(p => p.YValues[0]));
            Assert.Equal("00:00:00.020", roll.Points[1].AxisLabel);
            var stats = Get<ListBox>(form, "listBox").Items.Cast<string>().ToArray();
            Assert.Contains(">窗口点数:7", stats);
            Assert.Contains(">窗口累计:" + 11.5, stats);
            Assert.Contains(">当前平均:" + (11.5 / 7), stats);
            Axis y = Get<Chart>(form, "chart1").ChartAreas[0].AxisY;
            Assert.Equal(-0.55, y.Minimum, 6);   // 10% below the lowest point, -0.5

            Get<NumericUpDown>(form, "numXStart").Value = 0.5M;
            Get<NumericUpDown>(form, "numXWidth").Value = 0.25M;
            Assert.Equal(new[] { 1.5, 0.5 }, roll.Points.Select(p => p.YValues[0]));
            Assert.Equal(0, y.Minimum, 6);       // this window's points, not the last one's, lie above the 0 the axis keeps
            Assert.Contains(">X轴起始位置:0.5", Get<ListBox>(form, "listBox2").Items.Cast<string>());

            Get<CheckBox>(form, "need_mark").Checked = true;
            Get<ComboBox>(form, "line_type").SelectedIndex = 2;
            Assert.Equal(MarkerStyle.Square, roll.MarkerStyle);
            Assert.Equal(SeriesChartType.Column, roll.ChartType);
        }
    }

    [Fact]
    public void Removing_the_first_series_keeps_the_other_one_with_its_own_data_and_clear_empties()
    {
        using (var form = Open(Sample))
        {
            Add(form, 0);
            Add(form, 1);
            Get<Button>(form, "btnRemove").PerformClick();   // pitch is selected
            Get<ListBox>(form, "listColumns").SelectedIndex = 0;
            Get<Button>(form, "btnRemove").PerformClick();
            Add(form, 1);
            Add(form, 0);
            Get<ListBox>(form, "listColumns").SelectedIndex = 1;
            Get<Button>(form, "btnRemove").PerformClick();
            Series left = Get<Chart>(form, "chart1").Series.Single();
            Assert.EndsWith("_roll", left.Name);
            Assert.Equal(1.5, left.Points[0].YValues[0]);

            Get<Button>(form, "btnClear").PerformClick();
            Assert.Empty(Get<Chart>(form, "chart1").Series);
        }
    }

    [Fact]
    public void Rows_with_a_trailing_comma_load_their_columns()
    {
        string trailing = Path.Combine(Path.GetTempPath(), "trailing.csv");
        File.WriteAllLines(trailing, new[] { "t,v", "1,2,", "2,3," });
        using (var form = Open(trailing))
            Assert.Equal(new double[] { 2, 3 }, form.files.filelist[1].list_data);
    }

    [Fact]
    public void A_malformed_cell_stops_loading_with_a_message_and_keeps_earlier_rows()
    {
        string bad = Path.Combine(Path.GetTempPath(), "bad.csv");
        File.WriteAllLines(bad, new[] { "t,v", "1,2", "2,x", "3,4" });
        string message = null;   // the caption of the message box that read_file shows
        var closer = new Thread(() =>
        {
            for (int i = 0; i < 200 && message == null; i++)
            {
                Thread.Sleep(50);
                foreach (Form f in Application.OpenForms.Cast<Form>().ToArray())
                    if (!(f is Form1))
                    {
                        message = f.Text;
                        f.BeginInvoke(new Action(f.Close));
                    }
            }
        });
        closer.Start();
        using (var form = Open(bad))
        {
            closer.Join();
            Assert.NotNull(message);
            Assert.Equal(new double[] { 1, 2 }, form.files.filelist[0].list_data);   // the bad row's cells before x
            Assert.Equal(new double[] { 2 }, form.files.filelist[1].list_data);
        }
    }
}
