/*
 * Changes a window's extended style through user32 so Windows treats it as an app window rather
 * than a tool window, then asks Windows to redraw the frame so the new style takes effect.
 */
using System;
using System.Runtime.InteropServices;

namespace MelsaFen.utils
{
    /// <summary>
    /// Pencere/ikon task bar'da görünür kalsın diye ek sarmalayıcı.
    /// </summary>
    public static class TaskbarAppWindowHelper
    {
        const int GWL_EXSTYLE = -20;
        const int WS_EX_TOOLWINDOW = 0x00000080;
        const int WS_EX_APPWINDOW = 0x00040000;
        const uint SWP_NOMOVE = 0x0002;
        const uint SWP_NOSIZE = 0x0001;
        const uint SWP_NOZORDER = 0x0004;
        const uint SWP_FRAMECHANGED = 0x0020;

        [DllImport("user32.dll", EntryPoint = "GetWindowLong")]
        private static extern int GetWindowLong32(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll", EntryPoint = "SetWindowLong")]
        private static extern int SetWindowLong32(IntPtr hWnd, int nIndex, int dwNewLong);

        [DllImport("user32.dll", EntryPoint = "SetWindowPos")]
        private static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, uint uFlags);

        /// <summary>
        /// HWND için stil güncelle: WS_EX_APPWINDOW zorla, WS_EX_TOOLWINDOW temizle.
        /// </summary>
        public static void EnsureAppWindowShowsInTaskbar(IntPtr handle)
        {
            // A zero handle returns without calling user32.
            if (handle == IntPtr.Zero)
                return;

            int exStyle = GetWindowLong32(handle, GWL_EXSTYLE);
            // Clears the tool-window bit and sets the app-window bit, keeping every other extended
            // style bit.
            exStyle &= ~WS_EX_TOOLWINDOW;
            exStyle |= WS_EX_APPWINDOW;
            SetWindowLong32(handle, GWL_EXSTYLE, exStyle);
            // NOMOVE, NOSIZE and NOZORDER leave position, size and order untouched, while
            // FRAMECHANGED applies the new style.
            SetWindowPos(handle, IntPtr.Zero, 0, 0, 0, 0, SWP_NOMOVE | SWP_NOSIZE | SWP_NOZORDER | SWP_FRAMECHANGED);
        }
    }
}
