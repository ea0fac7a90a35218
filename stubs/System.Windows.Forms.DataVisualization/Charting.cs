// Stand-in for System.Windows.Forms.DataVisualization.Charting (not served; Mono's copy throws on
// BeginInit and DataBindXY and draws nothing). Only the members that CHARTPRO and
// SIXSTICKPRO's C_CHART call: the chart keeps its areas, series and points and draws each series
// as a plain line (or columns) scaled to the data or to AxisY.Minimum/Maximum; styling is only kept.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Linq;

namespace System.Windows.Forms.DataVisualization.Charting
{
    public enum GradientStyle { None, TopBottom }
    public enum ChartHatchStyle { None }
    public enum ChartDashStyle { NotSet, Solid }
    public enum AxisEnabled { Auto, True, False }
    public enum BorderSkinStyle { None, Emboss }
    public enum ScrollBarButtonStyles { None, All }
    public enum DateTimeIntervalType { Auto, Milliseconds }
    public enum TextOrientation { Auto }
    public enum SeriesChartType { Line, Spline, Column }
    public enum MarkerStyle { None, Square }
    public enum ChartValueType { Auto, String }

    public class Chart : Control, ISupportInitialize
    {
        public Chart()
        {
            DoubleBuffered = true;
            Series.Owner = this;
        }

        public Collection<ChartArea> ChartAreas { get; } = new Collection<ChartArea>();
        public SeriesCollection Series { get; } = new SeriesCollection();
        public Collection<Legend> Legends { get; } = new Collection<Legend>();
        public GradientStyle BackGradientStyle { get; set; }
        public Color BorderlineColor { get; set; }
        public ChartDashStyle BorderlineDashStyle { get; set; }
        public int BorderlineWidth { get; set; }
        public BorderSkin BorderSkin { get; } = new BorderSkin();
        public void BeginInit() { }
        public void EndInit() { }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Rectangle area = Rectangle.Inflate(ClientRectangle, -30, -20);
            var points = Series.SelectMany(s => s.Points).ToList();
            if (points.Count == 0 || area.Width <= 0 || area.Height <= 0) return;
            Axis y = ChartAreas.Count > 0 ? ChartAreas[0].AxisY : new Axis();
            double yMin = double.IsNaN(y.Minimum) ? points.Min(p => p.YValues[0]) : y.Minimum;
            double yMax = double.IsNaN(y.Maximum) ? points.Max(p => p.YValues[0]) : y.Maximum;
            e.Graphics.DrawRectangle(Pens.Black, area);
            e.Graphics.SetClip(area);
            foreach (Series s in Series)
            {
                int n = s.Points.Count;
                if (n == 0) continue;
                // Points are placed by their order, as for text X values.
                PointF[] at = s.Points.Select((p, i) => new PointF(
                    area.Left + (n == 1 ? 0 : area.Width * i / (float)(n - 1)),
                    area.Bottom - (float)(yMax == yMin ? 0.5 : (p.YValues[0] - yMin) / (yMax - yMin)) * area.Height)).ToArray();
                using (var pen = new Pen(s.Color, Math.Max(1, s.BorderWidth)))
                {
                    if (s.ChartType == SeriesChartType.Column)
                        foreach (PointF p in at) e.Graphics.DrawLine(pen, p.X, area.Bottom, p.X, p.Y);
                    else if (n > 1)
                        e.Graphics.DrawLines(pen, at);
                    if (s.MarkerStyle != MarkerStyle.None)
                        foreach (PointF p in at) e.Graphics.DrawRectangle(Pens.Black, p.X - 1, p.Y - 1, 2, 2);
                }
            }
        }
    }

    /// <summary>Adding, removing or rebinding a series redraws the chart.</summary>
    public class SeriesCollection : Collection<Series>
    {
        internal Chart Owner;

        protected override void InsertItem(int index, Series item)
        {
            base.InsertItem(index, item);
            item.Points.Changed = () => Owner.Invalidate();
            Owner.Invalidate();
        }

        protected override void RemoveItem(int index)
        {
            base.RemoveItem(index);
            Owner.Invalidate();
        }

        protected override void ClearItems()
        {
            base.ClearItems();
            Owner.Invalidate();
        }
    }

    public class BorderSkin { public BorderSkinStyle SkinStyle { get; set; } }

    public class Legend { public string Name { get; set; } }

    public class ChartArea
    {
        public string Name { get; set; }
        public Color BackColor { get; set; }
        public Color BackSecondaryColor { get; set; }
        public GradientStyle BackGradientStyle { get; set; }
        public ChartHatchStyle BackHatchStyle { get; set; }
        public ChartDashStyle BorderDashStyle { get; set; }
        public int BorderWidth { get; set; }
        public Color BorderColor { get; set; }
        public Axis AxisX { get; } = new Axis();
        public Axis AxisY { get; } = new Axis();
        public Cursor CursorX { get; } = new Cursor();
        public Cursor CursorY { get; } = new Cursor();
    }

    public class Axis
    {
        public int LineWidth { get; set; }
        public Color LineColor { get; set; }
        public AxisEnabled Enabled { get; set; }
        public List<StripLine> StripLines { get; } = new List<StripLine>();
        public Grid MajorGrid { get; } = new Grid();
        public AxisScaleView ScaleView { get; } = new AxisScaleView();
        public AxisScrollBar ScrollBar { get; } = new AxisScrollBar();
        public double Interval { get; set; }
        public string Title { get; set; }
        public bool IsLabelAutoFit { get; set; }
        public int LabelAutoFitMinFontSize { get; set; }
        public LabelStyle LabelStyle { get; } = new LabelStyle();
        public TextOrientation TextOrientation { get; set; }
        public bool IsStartedFromZero { get; set; }
        public double Minimum { get; set; } = double.NaN;
        public double Maximum { get; set; } = double.NaN;
    }

    public class Grid { public bool Enabled { get; set; } }

    public class LabelStyle
    {
        public int Angle { get; set; }
        public bool IsEndLabelVisible { get; set; }
        public bool Enabled { get; set; }
    }

    public class AxisScaleView
    {
        public bool Zoomable { get; set; }
        public double SmallScrollSize { get; set; }
        public double SmallScrollMinSize { get; set; }
        public DateTimeIntervalType SizeType { get; set; }
        public double MinSize { get; set; }
        public DateTimeIntervalType MinSizeType { get; set; }
        public DateTimeIntervalType SmallScrollMinSizeType { get; set; }
        public DateTimeIntervalType SmallScrollSizeType { get; set; }
    }

    public class AxisScrollBar
    {
        public bool IsPositionedInside { get; set; }
        public double Size { get; set; }
        public ScrollBarButtonStyles ButtonStyle { get; set; }
    }

    public class Cursor
    {
        public bool IsUserEnabled { get; set; }
        public bool IsUserSelectionEnabled { get; set; }
    }

    public class StripLine
    {
        public string Text { get; set; }
        public Color BackColor { get; set; }
        public double Interval { get; set; }
        public double IntervalOffset { get; set; }
        public double StripWidth { get; set; }
        public Color ForeColor { get; set; }
        public StringAlignment TextAlignment { get; set; }
    }

    public class Series
    {
        public string Name { get; set; }
        public string ChartArea { get; set; }
        public string Legend { get; set; }
        public string ToolTip { get; set; }
        public SeriesChartType ChartType { get; set; }
        public Color Color { get; set; }
        public int BorderWidth { get; set; } = 1;
        public bool IsValueShownAsLabel { get; set; }
        public Color LabelForeColor { get; set; }
        public Color LabelBackColor { get; set; }
        public MarkerStyle MarkerStyle { get; set; }
        public int MarkerSize { get; set; }
        public Color MarkerColor { get; set; }
        public ChartValueType XValueType { get; set; }
        public DataPointCollection Points { get; } = new DataPointCollection();
    }

    public class DataPointCollection : Collection<DataPoint>
    {
        internal Action Changed;

        /// <summary>One point per X value; a text X becomes the point's AxisLabel.</summary>
        public void DataBindXY(IEnumerable xValue, params IEnumerable[] yValues)
        {
            Clear();
            var ys = yValues.Select(v => v.Cast<object>().ToArray()).ToArray();
            int i = 0;
            foreach (object x in xValue)
            {
                var point = new DataPoint { YValues = ys.Select(y => Convert.ToDouble(y[i])).ToArray() };
                if (x is string label) point.AxisLabel = label;
                else point.XValue = Convert.ToDouble(x);
                Add(point);
                i++;
            }
            Changed?.Invoke();
        }
    }

    public class DataPoint
    {
        public double XValue { get; set; }
        public double[] YValues { get; set; } = new double[1];
        public string AxisLabel { get; set; } = "";
        public void SetValueY(params object[] yValue) => YValues = yValue.Select(Convert.ToDouble).ToArray();
    }
}
