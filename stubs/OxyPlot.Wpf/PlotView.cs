// Stand-in for OxyPlot.Wpf's PlotView (the WPF renderer is not served and is not rebuilt): a plain
// control that holds the PlotModel bound to Model, so the view and its mouse events work; it draws
// nothing.
using System.Windows;
using System.Windows.Controls;

namespace OxyPlot.Wpf
{
    public class PlotView : Control
    {
        public static readonly DependencyProperty ModelProperty =
            DependencyProperty.Register(nameof(Model), typeof(PlotModel), typeof(PlotView));

        public PlotModel Model
        {
            get => (PlotModel)GetValue(ModelProperty);
            set => SetValue(ModelProperty, value);
        }
    }
}
