/*
 * Installs process-wide exception handlers and then runs the main form. Any exception that reaches
 * a handler is appended as a timestamped block to a local log file and is also sent to a remote
 * logging endpoint through LogUploader. Exceptions on the UI thread are logged and the application
 * keeps running. Exceptions from other threads are logged and then end the process with exit code
 * 1. Every failure while logging or uploading is swallowed, so the handlers themselves never
 * throw.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Windows.Forms;

namespace CALDARIA
{
    internal static class Program
    {
        /// <summary>
        ///  The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // 添加全局异常捕获
            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
            // Because the mode above is CatchException, exceptions raised on the UI message loop
            // come here instead of terminating the program.
            Application.ThreadException += Application_ThreadException;
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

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
            // ExceptionObject is not always an Exception. In that case ex is null, building the
            // message throws, and the outer catch drops it, so nothing is logged.
            SaveExceptionToFile(e.ExceptionObject as Exception);
            ShowErrorMessage();
            // Ends the process with code 1 once the error has been logged.
            Environment.Exit(1);
        }

        private static void SaveExceptionToFile(Exception ex)
        {
            try
            {
                string filePath = "KAC_ErrorLog.txt";
                string errorMessage = $"[{DateTime.Now}]\r\n" +
                                     $"异常类型: {ex.GetType().Name}\r\n" +
                                     $"错误信息: {ex.Message}\r\n" +
                                     $"堆栈跟踪: {ex.StackTrace}\r\n" +
                                     "----------------------------------------\r\n";
                // The relative path resolves against the current working directory, and
                // AppendAllText creates the file on first use.
                File.AppendAllText(filePath, errorMessage);

                try
                {
                    LogUploader uploader = new LogUploader("http://www.errorlog.example/P2PSPEAK/ERROR.php", null);

                    try
                    {
                        if (string.IsNullOrWhiteSpace(errorMessage))
                        {
                            return;
                        }

                        Application.DoEvents(); // 防止UI卡顿

                        uploader.UploadLog(errorMessage);
                    }
                    catch (Exception ex_upload_longti)
                    {
                        Console.WriteLine("上传出错: " + ex_upload_longti.Message, "错误");
                    }
                }
                catch
                {
                }

            }
            catch
            {
            }
        }

        private static void ShowErrorMessage()
        {
            Console.WriteLine("程序发生错误，错误信息已记录在ErrorLog.txt中", "系统错误");
        }
    }
}
