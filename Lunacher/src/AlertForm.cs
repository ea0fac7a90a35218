using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace Lunacher
{
    /// <summary>
    /// 非模态提示窗：图片加文字，按 ShowWay 的方式出现
    /// </summary>
    public class AlertForm : Window
    {
        public enum ShowWay
        {
            Fade
        }

        /// <summary>
        /// 提示图片路径（文件不存在时只显示文字）
        /// </summary>
        public string picture_path;

        /// <summary>
        /// Shows the alert without blocking. The width is fixed to popupWidth and the height
        /// follows the content.
        /// </summary>
        public void Show(string message, string caption, ShowWay showWay, int iconWidth, int iconHeight, int fontSize, int roundRadius, int popupWidth)
        {
            StackPanel panel = new StackPanel { Margin = new Thickness(20) };
            // File.Exists is false for a null or empty path, so the alert then shows only text.
            if (File.Exists(picture_path))
            {
                // new Uri needs an absolute path here; a relative path that File.Exists accepts
                // throws UriFormatException.
                panel.Children.Add(new Image { Source = new BitmapImage(new Uri(picture_path)), Width = iconWidth, Height = iconHeight });
            }
            panel.Children.Add(new TextBlock { Text = message, FontSize = fontSize, TextWrapping = TextWrapping.Wrap, HorizontalAlignment = HorizontalAlignment.Center });

            Title = caption;
            Width = popupWidth;
            SizeToContent = SizeToContent.Height;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            Topmost = true;
            Content = new Border { Child = panel, CornerRadius = new CornerRadius(roundRadius), Background = Brushes.White };
            if (showWay == ShowWay.Fade)
            {
                // Opacity is set to zero before Show so the window never appears at full opacity
                // before the 0.5 s fade to 1.
                Opacity = 0;
                BeginAnimation(OpacityProperty, new DoubleAnimation(1, TimeSpan.FromSeconds(0.5)));
            }
            Show();
        }
    }
}
