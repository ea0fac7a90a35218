/*
 * Drives one Windows Forms chart. chart_init styles ChartAreas[0] and turns on zooming and
 * scrolling. The series methods add, remove and clear named series, and each series position i is
 * paired with an X and a Y file_column held in parallel slot arrays. The show methods cut windows
 * out of those columns and rebind the series points; show_chart_fusion works on one time window
 * shared by all series. The chart and the four form controls must be assigned first, and
 * chart_add_serial then chart_band_list must come before any show call, because the show methods
 * dereference the slot of each series.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
namespace CHARTPRO
{
    class chart_manage
    {
        /// <summary>
        /// A new series takes the color at its index modulo the 18 entries, so the series at index
        /// 18 starts again at Red.
        /// </summary>
        public Color[] Color_list = { Color.Red, Color.RosyBrown,Color.RoyalBlue,Color.SaddleBrown,
            Color.Salmon,Color.SandyBrown,Color.SeaGreen,Color.Purple,Color.LawnGreen,Color.LightCyan,
            Color.Lavender,Color.DarkKhaki,Color.DarkGreen,Color.DarkGray,Color.DarkGoldenrod,
            Color.DarkCyan,Color.DarkBlue,Color.Cyan
        };

        /// <summary>
        /// Set to 1 once chart_init has finished.
        /// </summary>
        public int init_flag;
        public Chart chart;

        /// <summary>
        /// Number of series added here: raised by chart_add_serial, lowered by chart_remove_serial
        /// and zeroed by chart_clear.
        /// </summary>
        public int serial_num;

        /// <summary>
        /// The earliest start and latest end over all X columns, found by show_chart_fusion on each
        /// call.
        /// </summary>
        public double min_time;
        public double max_time;

        /// <summary>
        /// Slot i holds the X column for Series[i]. With 100 slots, a series at index 100 or above
        /// has no slot, and indexing it throws IndexOutOfRangeException.
        /// </summary>
        private file_column[] list_x_local = new file_column[100];
        /// <summary>
        /// Per-series window bounds (start inclusive, end exclusive) that show_chart_fusion
        /// recomputes on every call before reading them.
        /// </summary>
        private int[] list_x_local_start_index = new int[100];
        private int[] list_x_local_end_index = new int[100];
        private file_column[] list_y_local = new file_column[100];
        /// <summary>
        /// These four controls are read by show_chart_fusion and must be set before it runs.
        /// </summary>
        public CheckBox need_mark;
        public ComboBox line_type;
        public ListBox listBox;
        public ListBox listBox2;
        /// <summary>
        /// Configures only ChartAreas[0] and the chart's outer frame, so the chart needs at least
        /// one chart area; no series are added here.
        /// </summary>
        public void chart_init()
        {
            //设置图表的hart区域1的颜色, 起始渐变色 和 终止渐变色
            this.chart.ChartAreas[0].BackColor = Color.AliceBlue;
            this.chart.ChartAreas[0].BackSecondaryColor = Color.White;
            // 设置图表区域的渐变颜色、网格、边框样式
            this.chart.ChartAreas[0].BackGradientStyle = System.Windows.Forms.DataVisualization.Charting.GradientStyle.TopBottom;
            this.chart.ChartAreas[0].BackHatchStyle = ChartHatchStyle.None;//清除背景填充样式
            this.chart.ChartAreas[0].BorderDashStyle = ChartDashStyle.NotSet;
            this.chart.ChartAreas[0].BorderWidth = 1;
            this.chart.ChartAreas[0].BorderColor = Color.Black;
            this.chart.ChartAreas[0].AxisY.LineWidth = 2;
            this.chart.ChartAreas[0].AxisY.LineColor = Color.Black;
            this.chart.ChartAreas[0].AxisY.Enabled = AxisEnabled.True;
            this.chart.ChartAreas[0].AxisX.LineWidth = 2;
            this.chart.ChartAreas[0].AxisX.LineColor = Color.Black;
            this.chart.ChartAreas[0].AxisX.Enabled = AxisEnabled.True;
            //增加Y轴定

            double AlarmHigher = 25.0;
            // Interval 0 draws the strip once at IntervalOffset, here Y = 25. The 0.001 width
            // makes it a thin line, and its label shows that value with two decimals.
            StripLine Higher = new StripLine();
            Higher.Text = string.Format("最大：{0:F}", AlarmHigher);
            Higher.BackColor = Color.FromArgb(208, 109, 106);
            Higher.Interval = 0;
            Higher.IntervalOffset = AlarmHigher;
            Higher.StripWidth = 0.001;
            Higher.ForeColor = Color.Yellow;
            Higher.TextAlignment = System.Drawing.StringAlignment.Near;
            this.chart.ChartAreas[0].AxisY.StripLines.Add(Higher);

            //设置图表边框和颜色
            this.chart.BackGradientStyle = GradientStyle.TopBottom;
            this.chart.BorderlineColor = Color.FromArgb(26, 59, 105);
            this.chart.BorderlineDashStyle = ChartDashStyle.Solid;
            this.chart.BorderlineWidth = 1;
            this.chart.BorderSkin.SkinStyle = BorderSkinStyle.Emboss;
            //设置图表区域内的Y轴网格是否可视
            this.chart.ChartAreas[0].AxisX.MajorGrid.Enabled = false;
            this.chart.ChartAreas[0].AxisY.MajorGrid.Enabled = false;
            //设置图表区域X轴游标是否允许用户拖动滚动查看
            this.chart.ChartAreas[0].CursorX.IsUserEnabled = true;
            //设置图表区域X轴游标是否允许用户拖动选择数据点查看
            this.chart.ChartAreas[0].CursorX.IsUserSelectionEnabled = true;
            //指定X轴可以放大缩小
            this.chart.ChartAreas[0].AxisX.ScaleView.Zoomable = true;
            //指定游标可以移动
            this.chart.ChartAreas[0].AxisX.ScrollBar.IsPositionedInside = true;
            //设置游标大小
            this.chart.ChartAreas[0].AxisX.ScrollBar.Size = 20;
            //'小滚动条'可以按的最小大小
            this.chart.ChartAreas[0].AxisX.ScaleView.SmallScrollSize = double.NaN;
            //'小滚动条'可以缩小的最小比例
            this.chart.ChartAreas[0].AxisX.ScaleView.SmallScrollMinSize = 0.1;

            //设置X轴网格的XX秒间距
            this.chart.ChartAreas[0].AxisX.Interval = 1;
            //X轴游标按钮样式
            this.chart.ChartAreas[0].AxisX.ScrollBar.ButtonStyle = System.Windows.Forms.DataVisualization.Charting.ScrollBarButtonStyles.All;
            //总比例：1/MinSize
            this.chart.ChartAreas[0].AxisX.ScaleView.SizeType = System.Windows.Forms.DataVisualization.Charting.DateTimeIntervalType.Auto;
            // These assignments replace the NaN and 0.1 scroll sizes set above, so the X scroll
            // step and its minimum are 100 milliseconds, and zooming stops at a view 100
            // milliseconds wide.
            this.chart.ChartAreas[0].AxisX.ScaleView.MinSize = 100;
            this.chart.ChartAreas[0].AxisX.ScaleView.MinSizeType = System.Windows.Forms.DataVisualization.Charting.DateTimeIntervalType.Milliseconds;
            this.chart.ChartAreas[0].AxisX.ScaleView.SmallScrollMinSize = 100;
            this.chart.ChartAreas[0].AxisX.ScaleView.SmallScrollMinSizeType = System.Windows.Forms.DataVisualization.Charting.DateTimeIntervalType.Milliseconds;
            this.chart.ChartAreas[0].AxisX.ScaleView.SmallScrollSize = 100;
            this.chart.ChartAreas[0].AxisX.ScaleView.SmallScrollSizeType = System.Windows.Forms.DataVisualization.Charting.DateTimeIntervalType.Milliseconds;
            this.chart.ChartAreas[0].AxisX.ScaleView.Zoomable = true;
            //设置X轴标题
            this.chart.ChartAreas[0].AxisX.Title = "Time";
            this.chart.ChartAreas[0].AxisX.IsLabelAutoFit = true;
            this.chart.ChartAreas[0].AxisX.LabelAutoFitMinFontSize = 5;
            // Labels stand vertical and may shrink to font size 5 to fit the long time strings
            // that show_chart_fusion binds as X values.
            this.chart.ChartAreas[0].AxisX.LabelStyle.Angle = 90;
            this.chart.ChartAreas[0].AxisX.LabelStyle.IsEndLabelVisible = true;
            this.chart.ChartAreas[0].AxisX.TextOrientation = TextOrientation.Auto;
            //设置图表区域Y轴游标是否允许用户拖动滚动查看
            this.chart.ChartAreas[0].CursorY.IsUserEnabled = true;
            //设置图表区域Y轴游标是否允许用户拖动选择数据点查看
            this.chart.ChartAreas[0].CursorY.IsUserSelectionEnabled = true;
            //指定Y轴可以放大缩小
            this.chart.ChartAreas[0].AxisY.ScaleView.Zoomable = true;
            //指定游标可以移动
            this.chart.ChartAreas[0].AxisY.ScrollBar.IsPositionedInside = true;
            //设置游标大小
            this.chart.ChartAreas[0].AxisY.ScrollBar.Size = 20;
            //'小滚动条'可以按的最小大小
            this.chart.ChartAreas[0].AxisY.ScaleView.SmallScrollSize = double.NaN;
            //'小滚动条'可以缩小的最小比例
            this.chart.ChartAreas[0].AxisY.ScaleView.SmallScrollMinSize = 0.1;
            init_flag = 1;
        }
        /// <summary>
        /// A null name becomes default_ plus the current count, e.g. default_2 when two series were
        /// added. A name already in the chart is left alone, and nothing is added.
        /// </summary>
        public void chart_add_serial(string name)
        {
            if (name == null)
            {
                name = "default_" + serial_num.ToString();
            }
            for (int i = 0; i < this.chart.Series.Count; i++)
            {
                if (this.chart.Series[i].Name == name)
                {
                    return;
                }
            }
            this.chart.Series.Add(new System.Windows.Forms.DataVisualization.Charting.Series());
            // serial_num is used as the new series' index, so it must equal Series.Count here.
            this.chart.Series[serial_num].Name = name;
            // #VALX and #VAL are chart keywords that show the hovered point's X and Y value.
            this.chart.Series[serial_num].ToolTip = "#VALX\r#VAL";
            this.chart.Series[serial_num].ChartType = System.Windows.Forms.DataVisualization.Charting.SeriesChartType.Spline;
            this.chart.Series[serial_num].Color = Color_list[serial_num % Color_list.Length];
            this.chart.Series[serial_num].BorderWidth = 4;
            serial_num++;
        }
        /// <summary>
        /// Only the first series with the name is removed; an unknown name changes nothing.
        /// </summary>
        public void chart_remove_serial(string name)
        {
            for (int i = 0; i < this.chart.Series.Count; i++)
            {
                if (this.chart.Series[i].Name == name)
                {
                    // The lowered count lets the next add reuse the last index; the bound slots
                    // after i move down with the series.
                    serial_num--;
                    this.chart.Series.RemoveAt(i);
                    // Copying Length - i - 1 entries moves slots i+1 through 99 onto i through 98
                    // (99 entries when i is 0) and leaves slot 99 with its old value. The start
                    // and end index arrays need no shift, since show_chart_fusion rewrites them
                    // before use.
                    Array.Copy(list_x_local, i + 1, list_x_local, i, list_x_local.Length - i - 1);
                    Array.Copy(list_y_local, i + 1, list_y_local, i, list_y_local.Length - i - 1);
                    return;
                }
            }
        }
        /// <summary>
        /// Must follow chart_add_serial for the same name; if no series has the name, nothing is
        /// stored.
        /// </summary>
        public void chart_band_list(string name, file_column list_x, file_column list_y)
        {
            for (int i = 0; i < this.chart.Series.Count; i++)
            {
                if (this.chart.Series[i].Name == name)
                {
                    // The data lists are stored by series position.
                    list_x_local[i] = list_x;
                    list_y_local[i] = list_y;
                    return;
                }
            }
        }
        /// <summary>
        /// Each column windows its own list by the two fractions (see file_column.getdata), so X
        /// and Y get matching points only when both columns have the same count. The series is then
        /// bound to the two list_data_temp lists, which the next windowing call refills.
        /// </summary>
        public void show_chart(string name, float start_index_rate, float rate)
        {
            for (int i = 0; i < this.chart.Series.Count; i++)
            {
                if (this.chart.Series[i].Name == name)
                {
                    list_x_local[i].getdata(start_index_rate, rate);
                    list_y_local[i].getdata(start_index_rate, rate);
                    this.chart.Series[i].Points.DataBindXY(list_x_local[i].list_data_temp, list_y_local[i].list_data_temp);
                    return;
                }
            }
        }
        /// <summary>
        /// Rewindows every series with the same fractions, so every slot up to Series.Count - 1
        /// must already hold both columns.
        /// </summary>
        public void show_chart_change(float start_index_rate, float rate)
        {
            for (int i = 0; i < this.chart.Series.Count; i++)
            {
                list_x_local[i].getdata(start_index_rate, rate);
                list_y_local[i].getdata(start_index_rate, rate);
                this.chart.Series[i].Points.DataBindXY(list_x_local[i].list_data_temp, list_y_local[i].list_data_temp);
            }
        }
        /// <summary>
        /// Shows the same time window on all series. start_index_rate is where the window begins as
        /// a fraction of the combined time span, and end_rate is its width as a fraction of that
        /// span, not an end position. The two Y rates work the same way over the combined value
        /// range.
        /// </summary>
        public void show_chart_fusion(double start_index_rate, double end_rate, double start_y_rate, double end_y_rate)
        {
            min_time = 0;
            max_time = 0;

            // Seeding the minimum with series 0's end and the maximum with its start ensures
            // series 0's own start and end replace them in the loop. This needs slot 0 bound and
            // its X list non-empty, since get_start_time reads element 0.
            min_time = list_x_local[0].get_end_time();
            max_time = list_x_local[0].get_start_time();
            for (int i = 0; i < this.chart.Series.Count; i++)
            {
                if (min_time > list_x_local[i].get_start_time())
                {
                    min_time = list_x_local[i].get_start_time();
                }
                if (max_time < list_x_local[i].get_end_time())
                {
                    max_time = list_x_local[i].get_end_time();
                }
            }
            Console.WriteLine("min_time: " + min_time.ToString() + " max_time: " + max_time.ToString());
            // Worked case: spans 0–5000 and 1000–8000 combine to 0–8000, and rates 0.25 and 0.5
            // give start_time 2000 and end_time 2000 + 4000 = 6000.
            double start_time = (max_time - min_time) * start_index_rate + min_time;
            double end_time = start_time + (max_time - min_time) * end_rate;
            Console.WriteLine("start_time: " + start_time.ToString() + " end_time: " + end_time.ToString());
            listBox.Items.Clear();
            listBox2.Items.Clear();
            double max_x = 0;
            double min_x = 0;
            double _max_y = 0;
            double _min_y = 0;
            for (int i = 0; i < this.chart.Series.Count; i++)
            {
                // The window runs from the first X value at or above start_time up to, but not
                // including, the first at or above end_time, so a point exactly at end_time is
                // left out.
                list_x_local_start_index[i] = list_x_local[i].get_start_index(start_time);
                list_x_local_end_index[i] = list_x_local[i].get_end_index(end_time);
                Console.WriteLine("start_index: " + list_x_local_start_index[i].ToString() + " end_index: " + list_x_local_end_index[i].ToString());
                list_x_local[i].getdata_pro(list_x_local_start_index[i], list_x_local_end_index[i]);
                // Y is cut with X's indices, so the two columns must line up point for point.
                list_y_local[i].getdata_pro(list_x_local_start_index[i], list_x_local_end_index[i]);
                // Indices other than 0, 1 and 2, such as -1 when nothing is selected, keep the
                // series' current chart type.
                if (line_type.SelectedIndex == 0)
                {
                    this.chart.Series[i].ChartType = System.Windows.Forms.DataVisualization.Charting.SeriesChartType.Line;
                }
                if (line_type.SelectedIndex == 1)
                {
                    this.chart.Series[i].ChartType = System.Windows.Forms.DataVisualization.Charting.SeriesChartType.Spline;
                }
                if (line_type.SelectedIndex == 2)
                {
                    this.chart.Series[i].ChartType = System.Windows.Forms.DataVisualization.Charting.SeriesChartType.Column;
                }
                if (need_mark.Checked == true)
                {
                    this.chart.Series[i].IsValueShownAsLabel = true;
                    this.chart.Series[i].LabelForeColor = Color.Black;
                    this.chart.Series[i].LabelBackColor = Color.AliceBlue;
                    this.chart.Series[i].MarkerStyle = MarkerStyle.Square;
                    this.chart.Series[i].MarkerSize = 2;
                    this.chart.Series[i].MarkerColor = Color.Black;
                }
                else
                {
                    this.chart.Series[i].IsValueShownAsLabel = false;
                    this.chart.Series[i].MarkerStyle = MarkerStyle.None;
                }

                // String X values place points one after another in order and label them with the
                // hh:mm:ss.fff text, rather than spacing them by time.
                this.chart.Series[i].XValueType = ChartValueType.String;
                this.chart.Series[i].Points.DataBindXY(list_x_local[i].list_data_string, list_y_local[i].list_data_temp);
                // A window that getdata_pro rejects as empty leaves that column's earlier max,
                // min, num, sum and average in place, and those enter these totals and the list
                // box.
                if (max_x < list_x_local[i].max_data)
                {
                    max_x = list_x_local[i].max_data;
                }
                if (min_x > list_x_local[i].min_data)
                {
                    min_x = list_x_local[i].min_data;
                }
                // _max_y and _min_y start at 0, so the combined Y range always takes in 0: series
                // lying within 20–30 give a range of 0–30.
                if (_max_y < list_y_local[i].max_data)
                {
                    _max_y = list_y_local[i].max_data;
                }
                if (_min_y > list_y_local[i].min_data)
                {
                    _min_y = list_y_local[i].min_data;
                }
                this.listBox.Items.Add("数据名称:" + this.chart.Series[i].Name);
                this.listBox.Items.Add(">窗口点数:" + list_y_local[i].num.ToString());
                this.listBox.Items.Add(">窗口累计:" + list_y_local[i].sum.ToString());
                this.listBox.Items.Add(">当前平均:" + list_y_local[i].average.ToString());
                this.listBox.Items.Add("---------------------------");
            }
            // Worked case: a range of 0–30 with start_y_rate 0.1 and end_y_rate 0.5 gives start_y
            // 3 and end_y 18, and an axis from 2.7 to 19.8 after the margins.
            double start_y = (_max_y - _min_y) * start_y_rate + _min_y;
            double end_y = start_y + (_max_y - _min_y) * end_y_rate;

            // The ±10% margin is taken from each end's own size, so it always widens the range,
            // for negative values too; an end at 0 gets no margin.
            this.chart.ChartAreas[0].AxisY.Minimum = start_y - Math.Abs(start_y) / 10;
            this.chart.ChartAreas[0].AxisY.Maximum = end_y + Math.Abs(end_y) / 10;
            // The interval divides the whole combined range, not the shown window, into 50 steps:
            // 0.6 for a range of 0–30.
            this.chart.ChartAreas[0].AxisY.Interval = (_max_y - _min_y) / 50;

            this.listBox2.Items.Add("数据范围:");
            this.listBox2.Items.Add(">X轴起始位置:" + start_index_rate.ToString());
            this.listBox2.Items.Add(">X轴结束位置:" + end_rate.ToString());
            this.listBox2.Items.Add(">Y轴起始位置::" + start_y_rate.ToString());
            this.listBox2.Items.Add(">Y轴结束位置::" + end_y_rate.ToString());
            this.listBox2.Items.Add("---------------------------");
        }
        /// <summary>
        /// Only the series and the count are reset; old columns stay in their slots until
        /// chart_band_list overwrites them.
        /// </summary>
        public void chart_clear()
        {
            serial_num = 0;
            chart.Series.Clear();
        }
    }

}
