/*
 * Declares user32 SendMessage for platform invoke; CharSet.Auto binds it to the Unicode entry
 * point on current Windows.
 */
namespace AldaTia.Utilities.Helpers
{
    #region List of usings
    using System;
    using System.Runtime.InteropServices;
    #endregion

    /// <summary>
    /// Win32 API 呼び出し
    /// </summary>
    public static class NativeHelper
    {
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);
    }
}
