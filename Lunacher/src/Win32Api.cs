using System.Runtime.InteropServices;

namespace Lunacher
{
    /// <summary>
    /// user32 调用：把外部程序的窗口嵌入到本窗口
    /// </summary>
    internal static class Win32Api
    {
        /// <summary>
        /// 返回原父窗口句柄，失败时为 0
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        public static extern nint SetParent(nint hWndChild, nint hWndNewParent);
    }
}
