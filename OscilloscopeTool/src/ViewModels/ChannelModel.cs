/*
 * Holds one channel's samples in an observable collection, so bindings see each appended point,
 * plus toolkit-generated observable name, color and visibility, which default to empty, white and
 * visible.
 */
using System.Collections.ObjectModel;
using System.Windows.Media;
using CommunityToolkit.Mvvm.ComponentModel;

namespace OscilloscopeTool.ViewModels;

public partial class ChannelModel : ObservableObject
{
    public ObservableCollection<DataPoint> DataPoints { get; } = new();

    public void AddDataPoint(int _start_x, double value)
    {
        DataPoints.Add(new DataPoint(_start_x, value));
    }

    [ObservableProperty] private string _name = string.Empty;
    [ObservableProperty] private Color _color = Colors.White;
    [ObservableProperty] private bool _isVisible = true;
}
