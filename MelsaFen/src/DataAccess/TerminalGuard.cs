using System;
using System.Windows;
using System.Windows.Forms;
using MelsaFen.DesktopClient;
using MelsaFen.utils;

namespace MelsaFen.DataAccess
{
    /// <summary>
    /// Ek kasada (eşleşmiş terminal) yalnızca ana kasada yapılabilecek işlemleri durdurur.
    /// </summary>
    public static class TerminalGuard
    {
        public static bool IsTerminal => DesktopClientRuntime.IsTerminal;

        /// <summary>
        /// Terminalse kullanıcıya sebebiyle birlikte bildirir ve true döner (çağıran işlemi bırakır);
        /// ana kasada hiçbir şey göstermez, false döner.
        /// </summary>
        public static bool Block(IWin32Window owner, string reason)
        {
            if (!IsTerminal)
                return false;

            ThemedMessageBox.ShowFromWinForms(owner,
                "Bu işlem ek kasada yapılamaz, ana kasada yapın.\n\n" + reason,
                "Ek kasa",
                MessageBoxButton.OK,
                MessageBoxImage.Warning);
            return true;
        }

        /// <summary>Terminalse işlemi InvalidOperationException ile durdurur.</summary>
        public static void ThrowIfTerminal(string reason)
        {
            if (IsTerminal)
                throw new InvalidOperationException("Bu işlem ek kasada yapılamaz, ana kasada yapın: " + reason);
        }
    }
}
