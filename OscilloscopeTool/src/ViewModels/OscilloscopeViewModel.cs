/*
 * Drives a live multi-channel plot fed either by a named-pipe service or by a replayed CSV, and
 * records the pipe data on request. The constructor builds the plot and one channel per name in
 * key_type. It sends pipe events to the recorder and played records into _played, then starts the
 * pipe and a background polling thread. That thread picks its source every 10 ms, appends the
 * values at the shared counter _start_x on the UI thread, trims each channel to SelectedBufferSize
 * and rebuilds the plot series. The zoom and offset boxes, mouse input and relay commands all act
 * on the same PlotModel and services.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Win32;
using OscilloscopeTool.Models;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;

namespace OscilloscopeTool.ViewModels
{
    public partial class OscilloscopeViewModel : ObservableObject, IDisposable
    {
        /// <summary>
        /// The polling thread alone appends its values to the channels; its events only record.
        /// </summary>
        private readonly PipeDataService _pipeService;
        private readonly DataRecorder _dataRecorder;
        private readonly DataPlayer _dataPlayer;
        /// <summary>
        /// The same instance is handed to ZoomController, so zooming there and here acts on one set
        /// of axes.
        /// </summary>
        public PlotModel PlotModel { get; }


        [ObservableProperty]
        private double _xOffset;

        [ObservableProperty]
        private double _yOffset;

        /// <summary>
        /// Sample counter used as the X coordinate for every channel; it is advanced only by the
        /// polling thread, one step per poll or per played record.
        /// </summary>
        private int _start_x = 0;

        /// <summary>The played record that the polling thread has not drawn yet.</summary>
        private Dictionary<string, double> _played;

        // 缩放控制
        [ObservableProperty]
        private string _statusMessage = "就绪";

        [ObservableProperty]
        private double _xZoomFactor = 1.0;

        [ObservableProperty]
        private double _yZoomFactor = 1.0;

        // 通道管理
        public ObservableCollection<ChannelModel> Channels { get; } = new();

        /// <summary>
        /// Choices offered for SelectedBufferSize; the default of 1000 is among them.
        /// </summary>
        public ObservableCollection<int> BufferSizes { get; } = new ObservableCollection<int> { 500, 1000, 2000, 5000, 10000 };

        /// <summary>
        /// Maximum points kept per channel; a lowered value takes effect on the next poll, when the
        /// oldest points are removed down to it.
        /// </summary>
        [ObservableProperty]
        private int _selectedBufferSize = 1000;

        private readonly ZoomController _zoomController;

        /// <summary>
        /// The order sets channel order, hue and which channels start visible (the first nine, ROLL
        /// through THROTLE); the same array is given to the recorder as its channel names.
        /// </summary>
        public string[] key_type = {
            "ROLL", "PITCH", "YAW","HEIGHT","FSPEED","XACCEL","ZACCEL","YSPEED","THROTLE","HSPEED","XSPEED","ZSPEED",
            "SUSPENSION_SPEED_BL","SUSPENSION_SPEED_BR","SUSPENSION_SPEED_FL","SUSPENSION_SPEED_FR","LEFT_X_COMP","LEFT_Y_COMP",
            "LEFT_Z_COMP","FORW_X_COMP","FORW_Y_COMP","FORW_Z_COMP","UP_X_COMP","UP_Y_COMP","UP_Z_COMP","X_SPEED","Y_SPEED","Z_SPEED",
            "THROTLE_MAX","WHEEL_SPLIT_BL","WHEEL_SPLIT_BR","WHEEL_SPLIT_FL","WHEEL_SPLIT_FR","CARGEAR"
        };
        /// <summary>
        /// The plot must exist before ZoomController receives it, and the channels must exist
        /// before the polling thread looks them up by name.
        /// </summary>
        public OscilloscopeViewModel()
        {
            // 初始化图表
            PlotModel = CreatePlotModel();

            // 初始化服务
            _pipeService = new PipeDataService("ipc_disp_raw_data");
            _dataRecorder = new DataRecorder { ChannelNames = key_type };
            _dataPlayer = new DataPlayer();
            _zoomController = new ZoomController(PlotModel);

            // 绑定数据接收事件
            _pipeService.DataReceived += OnDataReceived;
            // Runs on the player's timer thread; the reference hands the record to the polling
            // thread, and a newer record replaces one not yet taken.
            _dataPlayer.DataPlayback += (s, record) => _played = record.ChannelData;

            // 初始化通道
            InitializeChannels(key_type.Length);

            // 启动数据服务
            _ = _pipeService.StartAsync();

            // The thread is started without being stored, and its loop has no exit condition; it
            // is a background thread, so it ends with the app.
            start_OnDataReceived_thread();
        }

        private PlotModel CreatePlotModel()
        {
            // 添加坐标轴
            var plotModel = new PlotModel
            {
                Title = "多通道示波器",
                TitleColor = OxyColors.White,
                TextColor = OxyColors.White,
                PlotAreaBorderColor = OxyColors.Gray,
                Background = OxyColors.Black
            };

            // The X axis is added first and the Y axis second; UpdatePlot and ApplyZoomAndOffset
            // find them by index 0 and 1.
            var xAxis = new LinearAxis
            {
                Position = AxisPosition.Bottom,
                Title = "time (cnt)",
                TitleColor = OxyColors.White,
                TextColor = OxyColors.White,
                TicklineColor = OxyColors.Gray,
                MajorGridlineStyle = LineStyle.Solid,
                MinorGridlineStyle = LineStyle.Dot,
                MajorGridlineColor = OxyColor.FromArgb(64, 100, 100, 100),
                MinorGridlineColor = OxyColor.FromArgb(32, 100, 100, 100)
            };

            var yAxis = new LinearAxis
            {
                Position = AxisPosition.Left,
                Title = "Value (V)",
                TitleColor = OxyColors.White,
                TextColor = OxyColors.White,
                TicklineColor = OxyColors.Gray,
                MajorGridlineStyle = LineStyle.Solid,
                MinorGridlineStyle = LineStyle.Dot,
                MajorGridlineColor = OxyColor.FromArgb(64, 100, 100, 100),
                MinorGridlineColor = OxyColor.FromArgb(32, 100, 100, 100)
            };

            plotModel.Axes.Add(xAxis);
            plotModel.Axes.Add(yAxis);

            return plotModel;
        }

        // 方法：将 OxyColor[] 转换为 System.Windows.Media.Color[]
        public static System.Windows.Media.Color[] ConvertOxyColorArrayWithLinq(OxyColor[] oxyColors)
        {
            // Null in gives null out; otherwise each colour is copied component for component,
            // alpha included.
            if (oxyColors == null) return null;

            return oxyColors.Select(oxyColor =>
                System.Windows.Media.Color.FromArgb(oxyColor.A, oxyColor.R, oxyColor.G, oxyColor.B)
            ).ToArray();
        }
        // 初始化数据通道
        private void InitializeChannels(int count)
        {
            var colors = ConvertOxyColorArrayWithLinq(GenerateDistinctColors(count));
            // count must not exceed key_type.Length, since each name is read from it by the same
            // index.
            for (int i = 0; i < count; i++)
            {
                Channels.Add(new ChannelModel
                {
                    Name = key_type[i],
                    Color = colors[i],
                    IsVisible = i <= 8 // 默认显示前9个通道，其他隐藏
                });
            }
        }

        /// <summary>
        /// Hue step is 1/count of the circle (FromHsv takes hue in 0..1); with 34 channels no two
        /// channels share a hue.
        /// </summary>
        private OxyColor[] GenerateDistinctColors(int count)
        {
            var colors = new OxyColor[count];
            for (int i = 0; i < count; i++)
            {
                // 使用HSV色彩空间生成更自然的渐变色系
                double hue         = 1.0 * i / count;
                double saturation  = 0.8; // 可调整饱和度
                double brightness  = 1.0; // 可调整亮度
                colors[i]          = OxyColor.FromHsv(hue, saturation, brightness);
            }

            return colors;
        }

        void start_OnDataReceived_thread()
        {
            Thread thread = new Thread(OnDataReceived_thread);
            // A background thread does not keep the process alive once the window closes.
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// Polls g_channel_data about every 10 ms and appends its current values at _start_x
        /// whether or not they changed, so the X axis counts polls, not received samples. While a
        /// file plays, each played record is appended once instead.
        /// </summary>
        void OnDataReceived_thread()
        {
            while (true)
            {
                // Exchange reads and clears _played in one step, so a record written by the
                // player's timer thread is drawn once. A null between records skips the poll
                // without advancing _start_x.
                var data = _dataPlayer.IsPlaying ? Interlocked.Exchange(ref _played, null) : _pipeService.g_channel_data;
                if (data != null)
                {
                    // The point collections are changed on the UI thread, which renders them.
                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        foreach (var channelData in data)
                        {
                            // Keys with no matching channel name are skipped; each key is found by
                            // a linear search over the channels.
                            var channel = Channels.FirstOrDefault(c => c.Name == channelData.Key);
                            if (channel != null)
                            {
                                channel.AddDataPoint(_start_x, channelData.Value);

                                // 检查并修剪数据
                                while (channel.DataPoints.Count > SelectedBufferSize)
                                {
                                    channel.DataPoints.RemoveAt(0);
                                }
                            }
                        }
                    });

                    // 更新图表
                    UpdatePlot();

                    // The counter advances only after both synchronous Dispatcher.Invoke calls
                    // have returned, so all channels from one poll share the same X.
                    _start_x++;
                }
                // The sleep sets the poll rate, so the X axis advances by at most about 100 steps
                // a second, whatever the source's rate.
                Thread.Sleep(10);
            }
        }
        // 数据接收处理
        private void OnDataReceived(object sender, PipeDataEventArgs e)
        {
            // 记录数据
            if (_dataRecorder.IsRecording)
            {
                // Each record is stamped with the local time at which the event is handled.
                _dataRecorder.RecordData(e.ChannelData, DateTime.Now);
            }
        }

     
        // 更新图表
        private void UpdatePlot()
        {
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                // Series are rebuilt from scratch on each call, so visibility changes show at the
                // next update; each series binds directly to its channel's point list.
                PlotModel.Series.Clear();

                byte colorIndex = 0;
                // 添加可见通道的数据系列
                foreach (var channel in Channels.Where(c => c.IsVisible))
                {
                    var series = new LineSeries
                    {
                        Title           = channel.Name,
                        Color           = OxyColor.FromRgb((byte)(255 + colorIndex * 20), (byte)(50 + colorIndex * 20), (byte)(colorIndex * 20)),
                        StrokeThickness = 1.5,
                        ItemsSource     = channel.DataPoints,
                        DataFieldX      = "X",
                        DataFieldY      = "Y"
                    };
                    PlotModel.Series.Add(series);
                    colorIndex++;
                }

                // The axes stay, with the zoom and offset set on them (ApplyZoomAndOffset, the wheel).
                PlotModel.Axes[0].Maximum = _start_x + 50;

                // Maximum was just set so the right edge sits 50 counts past the newest point:
                // after drawing at X = 100 it is 150. Passing true makes OxyPlot reread the bound
                // point lists before redrawing.
                PlotModel.InvalidatePlot(true);
            });
        }

        // The boxes are applied to the drawn axes when they change; an offset pans by its change.
        partial void OnXZoomFactorChanged(double value) => ApplyZoomAndOffset(0, 0);
        partial void OnYZoomFactorChanged(double value) => ApplyZoomAndOffset(0, 0);
        partial void OnXOffsetChanged(double oldValue, double newValue) => ApplyZoomAndOffset(newValue - oldValue, 0);
        partial void OnYOffsetChanged(double oldValue, double newValue) => ApplyZoomAndOffset(0, newValue - oldValue);

        // 应用缩放和偏移
        private void ApplyZoomAndOffset(double xPan, double yPan)
        {
            // Both zoom factors are passed on every call, so a change to either box reapplies both
            // factors before the pan.
            if (PlotModel.Axes.Count >= 2)
            {
                var xAxis = (LinearAxis)PlotModel.Axes[0];
                var yAxis = (LinearAxis)PlotModel.Axes[1];

                // 缩放
                xAxis.Zoom(XZoomFactor);
                yAxis.Zoom(YZoomFactor);

                // 平移
                xAxis.Pan(xPan);
                yAxis.Pan(yPan);
                // Passing false redraws without rereading the series data, since only the axes
                // changed.
                PlotModel.InvalidatePlot(false);
            }
        }

        [RelayCommand]
        private async Task Start()
        {
            StatusMessage = "启动数据采集...";
            await _pipeService.StartAsync();
        }

        [RelayCommand]
        private async Task Stop()
        {
            StatusMessage = "停止数据采集...";
            await _pipeService.StopAsync();
        }

        [RelayCommand]
        private void StartRecording()
        {
            // From here on, OnDataReceived passes each pipe event to the recorder until
            // StopRecording.
            _dataRecorder.StartRecording(null);
            StatusMessage = "开始记录数据...";
        }

        [RelayCommand]
        private void StopRecording()
        {
            _dataRecorder.StopRecording();
            StatusMessage = "停止记录数据";
        }

        [RelayCommand]
        private async Task Playback()
        {
            var dialog = new OpenFileDialog { Filter = "CSV|*.csv" };
            // ShowDialog returns a nullable bool, so both cancel and close leave early.
            if (dialog.ShowDialog() != true) return;
            if (!await _dataPlayer.LoadPlaybackFile(dialog.FileName))
            {
                StatusMessage = "回放文件无效";
                return;
            }
            // Playback runs at the default speed of one record per second, and the polling thread
            // draws played records instead of pipe data while IsPlaying is true.
            _dataPlayer.StartPlayback();
            StatusMessage = "回放数据...";
        }

        [RelayCommand]
        private void SelectAll()
        {
            // UpdatePlot rebuilds the series at once, so the change shows without waiting for the
            // next poll.
            foreach (var channel in Channels) channel.IsVisible = true;
            UpdatePlot();
        }

        [RelayCommand]
        private void DeselectAll()
        {
            foreach (var channel in Channels) channel.IsVisible = false;
            UpdatePlot();
        }
        // 鼠标事件处理
        public void OnPlotMouseDown(System.Windows.Point position)
        {
            _zoomController.StartZoomSelection(position);
        }

        public void UpdateMouseCoordinates(double x, double y)
        {
            // Overwrites any status set by the commands; the point (12.345, -3.21) shows as X:
            // 12.3, Y: -3.2.
            StatusMessage = $"X: {x:F1}, Y: {y:F1}";
        }

        // 缩放方法
        public void ZoomInAtCenter() => _zoomController.ZoomInAtCenter(1.2);
        /// <summary>
        /// Both directions pass the same step of 1.2 to the zoom controller.
        /// </summary>
        public void ZoomOutAtCenter() => _zoomController.ZoomOutAtCenter(1.2);

        public void Dispose()
        {
            _pipeService?.Dispose();
            _dataRecorder?.Dispose();
        }
    }

    /// <summary>
    /// Holds a hue, saturation and value; the constructor stores them as given, with no range
    /// check.
    /// </summary>
    public struct HsvColor
    {
        public double H {get; set;}
        public double S {get; set;}
        public double V {get; set;}

        public HsvColor(double h, double s, double v)
        {
            H = h;
            S = s;
            V = v;
        }
    }
}
