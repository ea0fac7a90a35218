// Stand-in for Extended.Wpf.Toolkit (not served): the two controls that Lunacher's
// CustomInputDialog uses, as plain WPF controls that only keep their values.
using System.Windows.Controls;

namespace Xceed.Wpf.Toolkit
{
    /// <summary>A message box whose Content holds the dialog's own controls.</summary>
    public class MessageBox : ContentControl
    {
        public string Caption { get; set; }
        public string Text { get; set; }
        public object OkButtonContent { get; set; }
    }

    /// <summary>A number box.</summary>
    public class DoubleUpDown : Control
    {
        public double? Value { get; set; }
        public double? Minimum { get; set; }
        public double? Maximum { get; set; }
        public string FormatString { get; set; }
        public string Watermark { get; set; }
    }
}
