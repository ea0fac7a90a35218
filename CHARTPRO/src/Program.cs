/*
 * Starts the WinForms app and opens the main window with the first command-line argument as the
 * CSV path, or null when none is given.
 */
using System;
using System.Windows.Forms;

namespace CHARTPRO
{
    static class Program
    {
        /// <summary>
        /// 入口：可带一个 CSV 文件路径
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Form1(args.Length > 0 ? args[0] : null));
        }
    }
}
