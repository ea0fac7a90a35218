/*
 * Shows unhandled UI-thread exceptions in an error message box instead of letting them crash the
 * application.
 */
using System.Windows;

namespace OscilloscopeTool;

public partial class App : Application
{
    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);
        
        DispatcherUnhandledException += (s, args) =>
        {
            MessageBox.Show($"应用程序错误: {args.Exception.Message}", "错误", MessageBoxButton.OK, MessageBoxImage.Error);
            // Marking the exception handled keeps the process running.
            args.Handled = true;
        };
    }
}
