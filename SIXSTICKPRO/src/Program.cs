/*
 * Starts the Windows Forms app with Form1 and the command-line arguments, after routing unhandled
 * exceptions from the UI thread and from every other thread to two handlers. Both handlers append
 * the exception to ErrorLog.txt in the working directory, pass the same text to LogUploader, write
 * a console notice and end the app.
 */
using System;
using System.IO;
using System.Net.NetworkInformation;
using System.Windows.Forms;

namespace SIXSTICKPRO
{
    static class Program
    {
        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // 设置全局异常处理
            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
            // With CatchException mode set above, UI-thread exceptions reach this handler instead
            // of the default error dialog.
            Application.ThreadException += new System.Threading.ThreadExceptionEventHandler(Application_ThreadException);
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            ApplicationConfiguration.Initialize();
            Application.Run(new Form1(args));
        }

        private static void Application_ThreadException(object sender, System.Threading.ThreadExceptionEventArgs e)
        {
            SaveExceptionToFile(e.Exception);
            ShowErrorMessage();
        }

        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            SaveExceptionToFile(e.ExceptionObject as Exception);
            ShowErrorMessage();
            // Exit code 1 marks the abnormal end; this handler receives exceptions from any
            // thread.
            Environment.Exit(1);
        }

        private static void SaveExceptionToFile(Exception ex)
        {
            try
            {
                string logPath = "ErrorLog.txt";
                string logMessage = $"[{DateTime.Now}]\r\n" +
                                    $"异常类型: {ex.GetType().Name}\r\n" +
                                    $"错误信息: {ex.Message}\r\n" +
                                    $"堆栈跟踪: {ex.StackTrace}\r\n" +
                                    $"----------------------------------------\r\n";

                // Appends, so earlier entries are kept; the file is created if it does not exist.
                File.AppendAllText(logPath, logMessage);

                string serverUrl = @"http://errorlog.example/upload/ERROR.php";
                LogUploader uploader = new LogUploader(serverUrl, null);

                try
                {
                    if (string.IsNullOrWhiteSpace(logMessage)) return;

                    // 处理消息循环
                    Application.DoEvents();
                    // Upload errors are caught here and written to the console, so the exit below
                    // still runs.
                    uploader.UploadLog(logMessage);
                }
                catch (Exception ex2)
                {
                    Console.WriteLine("上传出错: " + ex2.Message);
                }

                // Reached after the upload attempt whether or not it threw, so the app closes
                // after every logged exception, including those from the UI-thread handler.
                Application.Exit();
            }
            catch
            {
                // 忽略日志记录异常
            }
        }

        private static void ShowErrorMessage()
        {
            Console.WriteLine("程序发生错误，错误信息已记录在ErrorLog.txt中", "系统错误");
        }
    }
}
