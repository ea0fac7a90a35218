/*
 * Entry point that opens the main form only when the licence check allows it.
 */
using System;
using System.Windows.Forms;

namespace ProConvert
{
    static class Program
    {
        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // Check returns -1 for a missing licence and 0 for an expired one; any other value is
            // passed to Form1.
            int data = ClassProduct.Check();
            if (data == -1)
            {
                MessageBox.Show("缺少许可证文件，请联系产品供应商。");
                // No message loop has started yet, so Main simply returns after the dialog.
                Application.Exit();
            }
            else if (data == 0)
            {
                MessageBox.Show("许可证已到期，请联系产品供应商。");
                Application.Exit();
            }
            else
            { 
                Application.Run(new Form1(data));  
            }
        }
    }
}
