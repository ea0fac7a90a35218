namespace SIXSTICKPRO
{
    /// <summary>
    /// 应用程序的界面初始化（.NET 6 以上由 SDK 生成，net48 没有）
    /// </summary>
    internal static class ApplicationConfiguration
    {
        public static void Initialize()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
        }
    }
}
