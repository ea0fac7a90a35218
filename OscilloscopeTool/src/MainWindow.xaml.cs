/*
 * Creates the oscilloscope view model as the window's data context, disposes it when the window
 * closes, and passes plot mouse input to it as click position, pointer coordinates and centered
 * zoom.
 */
using System.Windows;
using System.Windows.Input;
using OscilloscopeTool.ViewModels;

namespace OscilloscopeTool;

public partial class MainWindow : Window
{
    private readonly OscilloscopeViewModel _viewModel;

    public MainWindow()
    {
        InitializeComponent();
        
        // Initialize ViewModel
        _viewModel = new OscilloscopeViewModel();
        DataContext = _viewModel;

        // Register dispose on closed
        Closed += (s, e) => _viewModel.Dispose();
    }

    private void PlotView_MouseDown(object sender, MouseButtonEventArgs e)
    {
        if (e.ChangedButton == MouseButton.Left)
        {
            // Pass position to viewmodel
            var pos = e.GetPosition((IInputElement)sender);
            _viewModel.OnPlotMouseDown(pos);
        }
    }

    private void PlotView_MouseMove(object sender, MouseEventArgs e)
    {
        var pos = e.GetPosition((IInputElement)sender);
        _viewModel.UpdateMouseCoordinates(pos.X, pos.Y);
    }

    private void PlotView_MouseWheel(object sender, MouseWheelEventArgs e)
    {
        // A positive delta is a wheel rotation away from the user; zero falls through to zoom out.
        if (e.Delta > 0)
        {
            _viewModel.ZoomInAtCenter();
        }
        else
        {
            _viewModel.ZoomOutAtCenter();
        }
        // Stops the wheel event from routing any further.
        e.Handled = true;
    }
}
