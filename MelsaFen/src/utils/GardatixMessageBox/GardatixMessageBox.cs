/*
 * Shows message boxes that callers request with WinForms arguments, but draws them as a themed WPF
 * dialog. The full Show overload cleans the text through UserFacingAlert and maps the WinForms
 * buttons and icon to their WPF equivalents. It then hands everything to
 * ThemedMessageBox.ShowFromWinForms and converts the WPF result back into a DialogResult. The
 * short overload only supplies default values before calling the full one.
 */
using System.Windows.Forms;

namespace MelsaFen.utils.GardatixMessageBox
{
    public static class GardatixMessageBox
    {
        // WinForms imzası; tüm mesajlar WPF penceresinde gösterilir.
        public static DialogResult Show(IWin32Window owner, string message, string title,
                                        MessageBoxButtons buttons, MessageBoxIcon icon, bool systemSound = true)
        {
            // Supplies the defaults for callers that don't choose them: first button, height 250
            // and width 600. The caller's sound choice is kept.
            return Show(owner, message, title, buttons, icon, MessageBoxDefaultButton.Button1, 250, 600, systemSound);
        }

        public static DialogResult Show(IWin32Window owner, string message, string title,
                                        MessageBoxButtons buttons, MessageBoxIcon icon,
                                        MessageBoxDefaultButton defaultbutton, int height, int width,
                                        bool systemSound)
        {
            // Mesaj ve başlık gösterilmeden önce temizlenir.
            string safeMessage = UserFacingAlert.SanitizeMessage(message);
            // NormalizeCaption receives the original WinForms icon, not the mapped WPF image, so
            // the caption is normalized against the caller's own icon value.
            string safeTitle = UserFacingAlert.NormalizeCaption(title, icon);
            // From here on only WPF enums are used, so any WinForms option without a WPF
            // counterpart has already been collapsed by MapButtons and MapIcon.
            var wpfResult = ThemedMessageBox.ShowFromWinForms(
                owner, safeMessage, safeTitle,
                MapButtons(buttons), MapIcon(icon),
                systemSound);
            // The original button set travels along so that a result with no direct match can fall
            // back to a value that fits what the caller asked for.
            return MapResult(wpfResult, buttons);
        }

        private static System.Windows.MessageBoxButton MapButtons(MessageBoxButtons buttons)
        {
            // WPF offers only OK, OKCancel, YesNo and YesNoCancel. AbortRetryIgnore and
            // RetryCancel therefore show a single OK button, and such callers get DialogResult.OK
            // back, never Retry or Abort.
            switch (buttons)
            {
                case MessageBoxButtons.OKCancel:    return System.Windows.MessageBoxButton.OKCancel;
                case MessageBoxButtons.YesNo:       return System.Windows.MessageBoxButton.YesNo;
                case MessageBoxButtons.YesNoCancel: return System.Windows.MessageBoxButton.YesNoCancel;
                case MessageBoxButtons.AbortRetryIgnore:
                case MessageBoxButtons.RetryCancel:
                case MessageBoxButtons.OK:
                default:
                    return System.Windows.MessageBoxButton.OK;
            }
        }

        private static System.Windows.MessageBoxImage MapIcon(MessageBoxIcon icon)
        {
            // In WinForms, Hand, Error and Stop share one numeric value, as do Exclamation/Warning
            // and Asterisk/Information. Each group lands on one WPF image, and None or any unknown
            // value shows no image.
            if (icon == MessageBoxIcon.Hand || icon == MessageBoxIcon.Error || icon == MessageBoxIcon.Stop)
                return System.Windows.MessageBoxImage.Hand;
            if (icon == MessageBoxIcon.Exclamation || icon == MessageBoxIcon.Warning)
                return System.Windows.MessageBoxImage.Exclamation;
            if (icon == MessageBoxIcon.Question)
                return System.Windows.MessageBoxImage.Question;
            if (icon == MessageBoxIcon.Asterisk || icon == MessageBoxIcon.Information)
                return System.Windows.MessageBoxImage.Asterisk;
            return System.Windows.MessageBoxImage.None;
        }

        private static DialogResult MapResult(System.Windows.MessageBoxResult r, MessageBoxButtons buttons)
        {
            switch (r)
            {
                case System.Windows.MessageBoxResult.Yes:    return DialogResult.Yes;
                case System.Windows.MessageBoxResult.No:     return DialogResult.No;
                case System.Windows.MessageBoxResult.Cancel: return DialogResult.Cancel;
                case System.Windows.MessageBoxResult.OK:     return DialogResult.OK;
                // Any other result, such as MessageBoxResult.None when the dialog closes without a
                // choice, reads as No for yes/no button sets and as OK for every other set.
                default:
                    if (buttons == MessageBoxButtons.YesNo || buttons == MessageBoxButtons.YesNoCancel)
                        return DialogResult.No;
                    return DialogResult.OK;
            }
        }
    }
}
