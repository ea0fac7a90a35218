/*
 * Shows a 32-point line plot of numbers that arrive over a local named pipe. On load the form
 * styles the chart, sets up its single data series, binds 32 points with x from 0 to 31 and y at
 * 0, then starts a background thread. That thread connects to the pipe once per line and hands
 * each colon-separated line to the window thread. There the numbers are written into the existing
 * points and their maximum and minimum are returned; the thread then sets the Y axis to those
 * bounds and redraws. The chart is changed only on the window thread via Invoke, and the points
 * must be bound before the thread starts.
 */
namespace SIXSTICKPRO
{
    public class C_CHART : Form
    {
        /// <summary>
        /// Replaced by a new client on every pass of the worker loop; the pipe name has no server
        /// part, so the client connects on the local machine.
        /// </summary>
        System.IO.Pipes.NamedPipeClientStream ipc_fft_show_target;
        /// <summary>
        /// Counts series added by chart_add_serial and is the index that method styles; it starts
        /// at 0 while the designer's Series1 already sits at index 0.
        /// </summary>
        int serial_num;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.DataVisualization.Charting.Chart chart1;

        /*将一个命名管道的客户端包装起来*/
        void ipc_fft_init()
        {
            ipc_fft_show_target = new System.IO.Pipes.NamedPipeClientStream("ipc_fft_show_target");
        }

        /// <summary>
        /// Series colours chosen by index modulo the 18 entries, so a 19th series would reuse Red.
        /// </summary>
        public System.Drawing.Color[] Color_list = new System.Drawing.Color[] {
            System.Drawing.Color.Red,
            System.Drawing.Color.RosyBrown,
            System.Drawing.Color.RoyalBlue,
            System.Drawing.Color.SaddleBrown,
            System.Drawing.Color.Salmon,
            System.Drawing.Color.SandyBrown,
            System.Drawing.Color.SeaGreen,
            System.Drawing.Color.Purple,
            System.Drawing.Color.LawnGreen,
            System.Drawing.Color.LightCyan,
            System.Drawing.Color.Lavender,
            System.Drawing.Color.DarkKhaki,
            System.Drawing.Color.DarkGreen,
            System.Drawing.Color.DarkGray,
            System.Drawing.Color.DarkGoldenrod,
            System.Drawing.Color.DarkCyan,
            System.Drawing.Color.DarkBlue,
            System.Drawing.Color.Cyan};
        //数据点
        double[] datax = new double[32];
        //数据点
        double[] datay = new double[32];

        System.Collections.Generic.List<double> data
               = new System.Collections.Generic.List<double>();

        public C_CHART()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Only styles the chart and adds no series or points, so it runs first on load; the Y
        /// bounds set here are overwritten by the worker thread on every received line.
        /// </summary>
        private void chart_init()
        {
            chart1.ChartAreas[0].BackColor = System.Drawing.Color.AliceBlue;
            chart1.ChartAreas[0].BackSecondaryColor = System.Drawing.Color.White;
            chart1.ChartAreas[0].BackGradientStyle = System.Windows.Forms.DataVisualization.Charting.GradientStyle.TopBottom;
            chart1.ChartAreas[0].BackHatchStyle = System.Windows.Forms.DataVisualization.Charting.ChartHatchStyle.None;
            chart1.ChartAreas[0].BorderDashStyle = System.Windows.Forms.DataVisualization.Charting.ChartDashStyle.NotSet;
            chart1.ChartAreas[0].BorderWidth = 1;
            chart1.ChartAreas[0].BorderColor = System.Drawing.Color.Black;
            chart1.ChartAreas[0].AxisY.LineWidth = 2;
            chart1.ChartAreas[0].AxisY.LineColor = System.Drawing.Color.Black;
            chart1.ChartAreas[0].AxisY.Enabled =
             System.Windows.Forms.DataVisualization.Charting.AxisEnabled.True;
            chart1.ChartAreas[0].AxisX.LineWidth = 2;
            chart1.ChartAreas[0].AxisX.LineColor = System.Drawing.Color.Black;
            chart1.ChartAreas[0].AxisX.Enabled =
             System.Windows.Forms.DataVisualization.Charting.AxisEnabled.True;

            // A strip 0.001 wide at Y = 25 draws a thin marker labelled with that value to two
            // decimals; with the axis maximum starting at 1 it is only in view once the data
            // pushes the Y range past 25.
            double basePoint = 25;
            var basePointStripe = new System.Windows.Forms.DataVisualization.Charting.StripLine();
            basePointStripe.Text = string.Format("最大：{0:F}", basePoint);  // 条纹文本
            basePointStripe.BackColor = System.Drawing.Color.FromArgb(208, 109, 106);  // 条纹背景色
            basePointStripe.Interval = 0;  // 条纹间隔，均为0
            basePointStripe.IntervalOffset = basePoint;  // 条纹间隔偏移量
            basePointStripe.StripWidth = 0.001;  // 条纹宽度
            basePointStripe.ForeColor = System.Drawing.Color.Yellow;  // 条纹文本颜色
            basePointStripe.TextAlignment = System.Drawing.StringAlignment.Near; // 原点文本显示位置
            chart1.ChartAreas[0].AxisY.StripLines.Add(basePointStripe);  // 将条纹添加到图表中

            chart1.BackGradientStyle =
                System.Windows.Forms.DataVisualization.Charting.GradientStyle.TopBottom;
             chart1.BorderlineColor = System.Drawing.Color.FromArgb(26, 59, 105);
             chart1.BorderlineDashStyle = System.Windows.Forms.DataVisualization.Charting.ChartDashStyle.Solid;
             chart1.BorderlineWidth = 1;
            chart1.BorderSkin.SkinStyle = System.Windows.Forms.DataVisualization.Charting.BorderSkinStyle.Emboss;//边框皮肤样式

            chart1.ChartAreas[0].AxisX.MajorGrid.Enabled = false;//网格线  
            chart1.ChartAreas[0].AxisY.MajorGrid.Enabled = false;

            chart1.ChartAreas[0].CursorX.IsUserEnabled = true;
            chart1.ChartAreas[0].CursorX.IsUserSelectionEnabled = true;

            
            chart1.ChartAreas[0].AxisX.ScaleView.Zoomable = true;
            chart1.ChartAreas[0].AxisX.ScrollBar.IsPositionedInside = true;
            chart1.ChartAreas[0].AxisX.ScrollBar.Size = 20;

            // SmallScrollSize and SmallScrollMinSize are assigned again further down, and those
            // later values are the ones that stay.
            chart1.ChartAreas[0].AxisX.ScaleView.SmallScrollSize = double.NaN;
            chart1.ChartAreas[0].AxisX.ScaleView.SmallScrollMinSize = 0.1;
            // DateTime.Parse("00:00:01").Second is 1, so the X axis places a label at every whole
            // x value, one per point index.
            chart1.ChartAreas[0].AxisX.Interval = DateTime.Parse("00:00:01").Second;
            chart1.ChartAreas[0].AxisX.ScrollBar.ButtonStyle
                = System.Windows.Forms.DataVisualization.Charting.ScrollBarButtonStyles.All;
            chart1.ChartAreas[0].AxisX.ScaleView.SizeType
                = System.Windows.Forms.DataVisualization.Charting.DateTimeIntervalType.Auto;
            chart1.ChartAreas[0].AxisX.ScaleView.MinSize = 100;
            chart1.ChartAreas[0].AxisX.ScaleView.MinSizeType
                = System.Windows.Forms.DataVisualization.Charting.DateTimeIntervalType.Milliseconds;
            chart1.ChartAreas[0].AxisX.ScaleView.SmallScrollMinSize = 100;
            chart1.ChartAreas[0].AxisX.ScaleView.SmallScrollMinSizeType
                = System.Windows.Forms.DataVisualization.Charting.DateTimeIntervalType.Milliseconds;
            chart1.ChartAreas[0].AxisX.ScaleView.SmallScrollSize = 100;
            chart1.ChartAreas[0].AxisX.ScaleView.SmallScrollSizeType
                = System.Windows.Forms.DataVisualization.Charting.DateTimeIntervalType.Milliseconds;
            chart1.ChartAreas[0].AxisX.ScaleView.Zoomable = true;

            chart1.ChartAreas[0].AxisX.Title = "Frequence";
            chart1.ChartAreas[0].AxisX.IsLabelAutoFit = true;
            chart1.ChartAreas[0].AxisX.LabelAutoFitMinFontSize = 5;
            chart1.ChartAreas[0].AxisX.LabelStyle.Angle = 90;
            chart1.ChartAreas[0].AxisX.LabelStyle.IsEndLabelVisible = true;
            chart1.ChartAreas[0].AxisX.TextOrientation = System.Windows.Forms.DataVisualization.Charting.TextOrientation.Auto;

            chart1.ChartAreas[0].CursorY.IsUserEnabled = true;
            chart1.ChartAreas[0].CursorY.IsUserSelectionEnabled = true;
            chart1.ChartAreas[0].AxisY.ScaleView.Zoomable = true;
            chart1.ChartAreas[0].AxisY.ScrollBar.IsPositionedInside = true;
            chart1.ChartAreas[0].AxisY.ScrollBar.Size = 20;

            chart1.ChartAreas[0].AxisY.ScaleView.SmallScrollSize = double.NaN;
            chart1.ChartAreas[0].AxisY.ScaleView.SmallScrollMinSize = 0.001;
            // Lets the lower Y bound follow the data instead of being forced to zero; the data
            // path still keeps 0 in range because its minimum starts at 0.
            chart1.ChartAreas[0].AxisY.IsStartedFromZero = false;
            chart1.ChartAreas[0].AxisY.IsLabelAutoFit = false;
            chart1.ChartAreas[0].AxisY.LabelStyle.Enabled = true;

            // Starting ceiling, kept until the first received line replaces it.
            chart1.ChartAreas[0].AxisY.Maximum = 1;

        }
        /// <summary>
        /// A name already present returns at once without changing serial_num. Otherwise a series
        /// is appended at the end, but naming and styling go to index serial_num; on the first call
        /// that is 0, the designer's Series1, which becomes "FFT" and is the series every other
        /// method reads as Series[0].
        /// </summary>
        public void chart_add_serial(string name)
        {
            for (int i = 0; i < chart1.Series.Count; i++)
            {
                if (chart1.Series[i].Name == name)
                {
                    return;
                }
            }
            chart1.Series.Add(new System.Windows.Forms.DataVisualization.Charting.Series());
            chart1.Series[serial_num].Name = name;
            // Chart keywords: hovering a point shows its x value and y value on two lines.
            chart1.Series[serial_num].ToolTip = "#VALX\r#VAL";
            chart1.Series[serial_num].ChartType
                = System.Windows.Forms.DataVisualization.Charting.SeriesChartType.Line;
            // Example: serial_num 20 gives 20 % 18 = 2, RoyalBlue.
            chart1.Series[serial_num].Color
                 = Color_list[serial_num % Color_list.Length];
            chart1.Series[serial_num].BorderWidth = 1;
            serial_num++;
        }

        /// <summary>
        /// Binds 32 points to Series[0], x from 0 to 31 and y from datay, which is still all zeros;
        /// these are the fixed slots that get_motor_single_string later updates in place, so this
        /// must run before the worker thread starts.
        /// </summary>
        public void fresh_show_chart()
        {
            for (int i = 0; i < datax.Length; i++)
            {
                datax[i] = i;
            }
            chart1.Series[0].Points.DataBindXY(datax, new[] { datay });
        }
        void start_start_thread_temp_fresh()
        {
            // A background thread: it must not keep the program alive once the chart is closed.
            System.Threading.Thread th1 = new(start_thread_temp_fresh) { IsBackground = true };
            th1.Start();
        }

        /// <summary>
        /// Must run on the window thread because it writes chart points, so the worker calls it
        /// through Invoke. It returns {maximum, minimum} of the parsed values, starting from 0.1
        /// and 0, so the range always covers 0 to 0.1; a line without ':' changes no point and
        /// returns {0.1, 0}.
        /// </summary>
        double[] get_motor_single_string(string data)
        {
            double maximum = 0.1;
            double minimun = 0;
            if (data.Contains(":"))
            {
                string[] temp = data.Split(":");
                // Uses every field before the last, capped at the 32 bound points. Example:
                // "1.5:3:-2:" splits into four parts, len is 3, points 0 to 2 become 1.5, 3 and
                // -2, and the result is {3, -2}.
                int len = temp.Length - 1 > datax.Length ? datax.Length : temp.Length - 1;
                
                for (int i = 0; i < len; i++)
                {
                    try
                    {
                        // A field that fails to parse is skipped by the catch, so its point keeps
                        // its previous value and it does not move the bounds.
                        double v = double.Parse(temp[i]);
                        (chart1.Series[0].Points[i]).SetValueY(v);
                        if (maximum < v)
                        {
                            maximum = v;
                        }
                        if (minimun > v)
                        {
                            minimun = v;
                        }
                    }
                    catch { }
                }
            }
            return new double[] { maximum, minimun };
        }

        /// <summary>
        /// Runs on a worker thread until the chart is closed. Each pass creates a new pipe client,
        /// connects, reads one line, then disposes the reader, which closes the pipe, so the
        /// sending process must accept a new connection per line. The chart itself is changed on
        /// the window's thread.
        /// </summary>
        void start_thread_temp_fresh()
        {
            // Carried between passes, but each successful pass overwrites both before they are
            // used.
            double maximun_axis = 10;
            double minmun_axis = 0;
            // Checked only between passes; once the form is disposed, Invoke throws, the catch
            // swallows it and the next check ends the loop.
            while (!IsDisposed)
            {
                try
                {
                    ipc_fft_init();
                    // Connect without a timeout blocks until the sending process offers a
                    // connection.
                    ipc_fft_show_target.Connect();
                    using (System.IO.StreamReader sr = new(ipc_fft_show_target))
                    {
                        // ReadLine gives null if the pipe closes before a line arrives;
                        // get_motor_single_string then throws on Contains, Invoke passes that back
                        // here, and the catch skips the axis update for that pass.
                        string line = sr.ReadLine();
                        double[] maxmin = (double[])Invoke(new Func<double[]>(() => get_motor_single_string(line)));
                        maximun_axis = maxmin[0];
                        minmun_axis = maxmin[1];
                    }
                    // Applies the bounds after the reader and pipe are closed, then redraws so the
                    // in-place point changes become visible.
                    Invoke(new Action(() =>
                    {
                        chart1.ChartAreas[0].AxisY.Maximum = maximun_axis;
                        chart1.ChartAreas[0].AxisY.Minimum = minmun_axis;
                        chart1.Refresh();
                    }));
                }
                catch { }

                // A 1 ms pause after every pass, failed ones included, so repeated connection
                // errors do not spin without yielding.
                Thread.Sleep(1);

            }
        }
        /// <summary>
        /// Order matters: style the chart, rename Series[0] to FFT, bind its 32 points, and only
        /// then start the reader thread, which writes into those points.
        /// </summary>
        private void C_CHART_Load(object sender, EventArgs e)
        {
            chart_init();
            chart_add_serial("FFT");
            fresh_show_chart();
            start_start_thread_temp_fresh();

        }

        /// <summary>
        /// base.Dispose marks the form as disposed, which is the condition the worker loop checks
        /// to stop.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds one area "ChartArea1", one legend and one series "Series1" at index 0, which
        /// chart_add_serial renames, and wires Load to C_CHART_Load, which sets up everything else.
        /// </summary>
        private void InitializeComponent()
        {
            System.Windows.Forms.DataVisualization.Charting.ChartArea chartArea1 = new System.Windows.Forms.DataVisualization.Charting.ChartArea();
            System.Windows.Forms.DataVisualization.Charting.Legend legend1 = new System.Windows.Forms.DataVisualization.Charting.Legend();
            System.Windows.Forms.DataVisualization.Charting.Series series1 = new System.Windows.Forms.DataVisualization.Charting.Series();
            chart1 = new System.Windows.Forms.DataVisualization.Charting.Chart();
            ((System.ComponentModel.ISupportInitialize)chart1).BeginInit();
            SuspendLayout();
            // 
            // chart1
            // 
            chart1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            chart1.BackColor = System.Drawing.Color.DimGray;
            chartArea1.Name = "ChartArea1";
            chart1.ChartAreas.Add(chartArea1);
            legend1.Name = "Legend1";
            chart1.Legends.Add(legend1);
            chart1.Location = new System.Drawing.Point(2, 2);
            chart1.Name = "chart1";
            series1.ChartArea = "ChartArea1";
            series1.Legend = "Legend1";
            series1.Name = "Series1";
            chart1.Series.Add(series1);
            chart1.Size = new System.Drawing.Size(352, 311);
            chart1.TabIndex = 0;
            chart1.Text = "chart1";
            // 
            // C_CHART
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(7F, 17F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(355, 316);
            Controls.Add(chart1);
            Name = "C_CHART";
            Text = "C_CHART";
            Load += C_CHART_Load;
            ((System.ComponentModel.ISupportInitialize)chart1).EndInit();
            ResumeLayout(false);
        }
    }
}
