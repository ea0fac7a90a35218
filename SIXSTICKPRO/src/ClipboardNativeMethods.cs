using System.Runtime.InteropServices;

namespace SIXSTICKPRO
{
    /// <summary>
    /// user32 剪贴板调用（只在 Windows 上可用）
    /// </summary>
    static class ClipboardNativeMethods
    {
        /// <summary>
        /// SetLastError lets Marshal.GetLastWin32Error report why a call failed. Every successful
        /// OpenClipboard needs a CloseClipboard, or other programs cannot open the clipboard.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool OpenClipboard(IntPtr hWndNewOwner);

        /// <summary>
        /// Valid only while this thread has the clipboard open; returns IntPtr.Zero on failure.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        public static extern IntPtr GetClipboardData(uint uFormat);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool CloseClipboard();
    }
}
