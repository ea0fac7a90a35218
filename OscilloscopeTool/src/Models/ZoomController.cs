/*
 * Changes the visible ranges of a plot's bottom and left linear axes: zoom in or out about the
 * centre, about a point, to a screen rectangle or to fit data, plus undo and reset. Each zoom
 * pushes the current ranges onto a history stack and then goes through ApplyZoom, which sets both
 * axes, invalidates the plot and raises ZoomChanged. Axis Actual values lag until the plot
 * redraws, so the last applied range is kept in _pending and reported as the current state until
 * the model's Updated event clears it. ResetZoom returns to the ranges read once in the
 * constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OxyPlot;
using OxyPlot.Axes;

namespace OscilloscopeTool.Models {
    // 缩放逻辑实现
    public class ZoomController
    {
        private readonly OxyPlot.PlotModel _plotModel;
        private readonly LinearAxis _xAxis;
        private readonly LinearAxis _yAxis;

        // 缩放历史记录
        private readonly Stack<ZoomState> _zoomHistory = new Stack<ZoomState>();
        private ZoomState _initialState;

        // 区域选择缩放
        private bool _isSelectingZoom;
        private OxyRect _zoomRectangle;

        /// <summary>
        /// Raised after every applied zoom, undo and reset included, with the range just set.
        /// </summary>
        public event EventHandler<ZoomState> ZoomChanged;

        // The range the last zoom set. The axes report it as Actual only once the plot has
        // updated, so until then it is the current state.
        private ZoomState _pending;

        public ZoomController(OxyPlot.PlotModel plotModel)
        {
            _plotModel = plotModel;
            // First throws if no bottom axis exists; a bottom axis that isn't a LinearAxis gives
            // null.
            _xAxis = plotModel.Axes.First(a => a.Position == AxisPosition.Bottom) as LinearAxis;
            _yAxis = plotModel.Axes.First(a => a.Position == AxisPosition.Left) as LinearAxis;
            // After each update the axes hold the drawn range, so GetCurrentState reads them
            // again.
            _plotModel.Updated += (s, e) => _pending = null;

            SaveInitialState();
        }

        // 开始区域选择
        public void StartZoomSelection(System.Windows.Point position)
        {
            // 将 Point 转换为 ScreenPoint
            var screenPoint = new ScreenPoint(position.X, position.Y);
            StartZoomSelection(screenPoint);
        }

        // 重载版本，接受 ScreenPoint
        public void StartZoomSelection(ScreenPoint position)
        {
            _isSelectingZoom = true;
            _zoomRectangle = new OxyRect(position, position);
        }

        // 保存初始状态
        private void SaveInitialState()
        {
            _initialState = new ZoomState
            {
                XMin = _xAxis.ActualMinimum,
                XMax = _xAxis.ActualMaximum,
                YMin = _yAxis.ActualMinimum,
                YMax = _yAxis.ActualMaximum
            };
        }

        private void SetupMouseEvents()
        {
        }

        // 鼠标位置区域缩放
        public void ZoomAtPosition(ScreenPoint position, double factor)
         {
            // Saved first so UndoZoom returns to the range before this zoom.
            SaveCurrentState();

            // 将屏幕坐标转换为数据坐标
            double dataX = _xAxis.InverseTransform(position.X);
            double dataY = _yAxis.InverseTransform(position.Y);

            // 计算新的轴范围
            double xRange = (_xAxis.ActualMaximum - _xAxis.ActualMinimum) * factor;
            double yRange = (_yAxis.ActualMaximum - _yAxis.ActualMinimum) * factor;

            // With X from 0 to 100, the cursor at 40 and factor 0.5, newXMin is 40 − 40×0.5 = 20
            // and newXMax is 20 + 50 = 70, so the point under the cursor keeps its place; a factor
            // below 1 zooms in, above 1 out.
            double newXMin = dataX - (dataX - _xAxis.ActualMinimum) * factor;
            double newXMax = newXMin + xRange;
            double newYMin = dataY - (dataY - _yAxis.ActualMinimum) * factor;
            double newYMax = newYMin + yRange;

            ApplyZoom(newXMin, newXMax, newYMin, newYMax);
        }
        // 中心区域缩放
        public void ZoomInAtCenter(double factor = 1.2)
        {
            SaveCurrentState();

            double centerX = (_xAxis.ActualMaximum + _xAxis.ActualMinimum) / 2;
            double centerY = (_yAxis.ActualMaximum + _yAxis.ActualMinimum) / 2;

            // Dividing zooms in: with 1.2, X from 0 to 120 becomes 10 to 110, a width of 100 about
            // the same centre 60.
            double xRange = (_xAxis.ActualMaximum - _xAxis.ActualMinimum) / factor;
            double yRange = (_yAxis.ActualMaximum - _yAxis.ActualMinimum) / factor;

            ApplyZoom(
                centerX - xRange / 2, centerX + xRange / 2,
                centerY - yRange / 2, centerY + yRange / 2
            );
        }

        public void ZoomOutAtCenter(double factor = 1.2)
        {
            SaveCurrentState();

            double centerX = (_xAxis.ActualMaximum + _xAxis.ActualMinimum) / 2;
            double centerY = (_yAxis.ActualMaximum + _yAxis.ActualMinimum) / 2;

            // Multiplying widens: with 1.2, X from 0 to 100 becomes -10 to 110.
            double xRange = (_xAxis.ActualMaximum - _xAxis.ActualMinimum) * factor;
            double yRange = (_yAxis.ActualMaximum - _yAxis.ActualMinimum) * factor;

            ApplyZoom(
                centerX - xRange / 2, centerX + xRange / 2,
                centerY - yRange / 2, centerY + yRange / 2
            );
        }

        // 拖拽区域缩放
        public void ZoomToRectangle(OxyRect rect)
        {
            SaveCurrentState();

            double xMin = _xAxis.InverseTransform(rect.Left);
            double xMax = _xAxis.InverseTransform(rect.Right);
            // Screen Y grows downward, so the rectangle's bottom edge gives the smaller data
            // value.
            double yMin = _yAxis.InverseTransform(rect.Bottom);
            double yMax = _yAxis.InverseTransform(rect.Top);

            ApplyZoom(xMin, xMax, yMin, yMax);
        }

        // 应用缩放
        private void ApplyZoom(double xMin, double xMax, double yMin, double yMax)
        {
             // Zoom only records the range; the plot shows it after InvalidatePlot, and the Actual
             // values stay the old ones until then, so the range set here is reported and kept.
             _xAxis.Zoom(xMin, xMax);
            _yAxis.Zoom(yMin, yMax);
            _pending = new ZoomState { XMin = xMin, XMax = xMax, YMin = yMin, YMax = yMax };

            // Passing true also refreshes the series data before the redraw.
            _plotModel.InvalidatePlot(true);
            ZoomChanged?.Invoke(this, GetCurrentState());
        }
        // 重置缩放
        public void ResetZoom()
        {
            if (_initialState != null)
            {
                ApplyZoom(
                    _initialState.XMin, _initialState.XMax,
                    _initialState.YMin, _initialState.YMax
                );
                // History is dropped and the reset pushed nothing, so UndoZoom returns false until
                // the next zoom.
                _zoomHistory.Clear();
            }
        }

        // 撤销上一次缩放
        public bool UndoZoom()
        {
            if (_zoomHistory.Count > 0)
            {
                // Undo pushes nothing, so repeated undos step back one zoom at a time.
                var previousState = _zoomHistory.Pop();
                ApplyZoom(
                    previousState.XMin, previousState.XMax,
                    previousState.YMin, previousState.YMax
                );
                return true;
            }
            return false;
        }

        // 自动适应数据范围
        public void ZoomToFitData(Dictionary<string, double[]> channelData)
        {
            // An empty dictionary leaves the view and the history unchanged.
            if (!channelData.Any()) return;
            SaveCurrentState();

            double minY = double.MaxValue;
            double maxY = double.MinValue;
            int maxX = 0;

            foreach (var channel in channelData.Values)
            {
                // Empty channels are skipped; if all are empty the state has been pushed but no
                // zoom is applied.
                if (channel.Length == 0) continue;

                maxX = Math.Max(maxX, channel.Length);
                minY = Math.Min(minY, channel.Min());
                maxY = Math.Max(maxY, channel.Max());
            }

            if (maxX > 0)
            {
                // X is the sample index: values from -2 to 8 in channels of up to 500 samples give
                // padding 1 and a view of X 0 to 500, Y -3 to 9.
                double padding = (maxY - minY) * 0.1;
                ApplyZoom(0, maxX, minY - padding, maxY + padding);
            }
        }

        // 保存当前状态到历史记录
        private void SaveCurrentState()
        {
            _zoomHistory.Push(GetCurrentState());
            if (_zoomHistory.Count > 50)
            {
                // 限制历史记录大小
                var items = _zoomHistory.Take(25).Reverse();
                _zoomHistory.Clear();
                foreach (var item in items)
                    _zoomHistory.Push(item);
            }
        }

        private ZoomState GetCurrentState()
        {
            // Before a redraw this is the range last applied, so a second zoom in the same frame
            // pushes that range to the history rather than the stale axes.
            return _pending ?? new ZoomState
            {
                XMin = _xAxis.ActualMinimum,
                XMax = _xAxis.ActualMaximum,
                YMin = _yAxis.ActualMinimum,
                YMax = _yAxis.ActualMaximum
            };
        }
    }
}
