/*
 * Verifies the owner's or installer's phone with a one-time code sent through
 * RegistrationOtpService. On load it starts a one-second timer and sends the first code; the user
 * then types digits and presses verify. The _busy flag, set only through SetBusy, blocks
 * overlapping send and verify calls and keeps resend disabled while a request runs. Each tick
 * refreshes the resend button from SecondsUntilResend and CanSend. If a send reports
 * ServiceUnavailable, input is disabled and the timer stopped. A successful verify sets Verified
 * and closes with DialogResult true.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using MelsaFen.utils;
using MelsaFen.utils.Register;

namespace MelsaFen.Component.GeneralPages
{
    public partial class WpfOtpVerifyWindow : Window
    {
        /// <summary>
        /// Chooses the title text and is passed to every service call.
        /// </summary>
        private readonly RegistrationOtpService.Target _target;
        private readonly string _companyId;
        private readonly string _fullName;
        /// <summary>
        /// Normalized once here, so the hint text and every service call use the same 10-digit
        /// form.
        /// </summary>
        private readonly string _phone10;
        /// <summary>
        /// Created in Window_Loaded and stopped, unhooked and nulled in Window_Closing.
        /// </summary>
        private DispatcherTimer _timer;
        /// <summary>
        /// True while a send or verify is being awaited; SetBusy is the only writer.
        /// </summary>
        private bool _busy;
        /// <summary>
        /// Set when closing starts, so BtnVerify_Click can tell after its await that the window is
        /// gone.
        /// </summary>
        private bool _closed;

        /// <summary>Kod doğrulandıysa true.</summary>
        public bool Verified { get; private set; }

        public WpfOtpVerifyWindow(RegistrationOtpService.Target target, string companyId, string fullName, string phone10)
        {
            InitializeComponent();
            WpfToolWindowTheme.Prepare(this);
            // Lets this WPF window receive keyboard input when it is opened from a Windows Forms
            // host.
            System.Windows.Forms.Integration.ElementHost.EnableModelessKeyboardInterop(this);

            _target = target;
            _companyId = companyId ?? "";
            _fullName = fullName ?? "";
            _phone10 = TurkishGsmInput.NormalizeTo10Digits(phone10);

            txtTitle.Text = target == RegistrationOtpService.Target.Owner
                ? "İşletme sahibi telefonunu doğrulayın"
                : "Kurulumcu telefonunu doğrulayın";
            txtHint.Text = PhoneDisplayFormat.Format(_phone10) + " numarasına 6 haneli doğrulama kodu gönderiliyor. Kod gelmezse 60 saniye sonra tekrar isteyebilirsiniz.";
        }

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Failures to activate or focus are swallowed, so they cannot stop the timer from
            // starting or the first code from being sent.
            try
            {
                Activate();
                Focus();
            }
            catch
            {
                // ignore
            }

            _timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
            _timer.Tick += Timer_Tick;
            _timer.Start();

            txtCode.Focus();
            // The first code is sent automatically. ConfigureAwait(true) brings the continuation
            // back to the UI thread, which SetBusy needs to touch controls.
            await SendCodeAsync().ConfigureAwait(true);
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            _closed = true;
            if (_timer != null)
            {
                _timer.Stop();
                _timer.Tick -= Timer_Tick;
                _timer = null;
            }
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                DialogResult = false;
                Close();
                e.Handled = true;
            }
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            UpdateResendButton();
        }

        private void UpdateResendButton()
        {
            if (btnResend == null)
            {
                return;
            }

            if (_busy)
            {
                btnResend.IsEnabled = false;
                return;
            }

            // With 42 seconds left the button is disabled and reads "Tekrar Gönder (42)". At 0,
            // CanSend decides between an enabled "Tekrar Gönder" and a disabled "Hak doldu".
            int left = RegistrationOtpService.SecondsUntilResend(_target, _phone10);
            if (left > 0)
            {
                btnResend.IsEnabled = false;
                btnResend.Content = "Tekrar Gönder (" + left + ")";
            }
            else
            {
                bool can = RegistrationOtpService.CanSend(_target, _phone10);
                btnResend.IsEnabled = can;
                btnResend.Content = can ? "Tekrar Gönder" : "Hak doldu";
            }
        }

        private async Task SendCodeAsync()
        {
            // Disables the code box, verify and resend before the await, so none of them can start
            // a second request.
            SetBusy(true, "Kod gönderiliyor…");
            RegistrationOtpService.OtpResult r = await RegistrationOtpService
                .SendCodeAsync(_target, _companyId, _fullName, _phone10)
                .ConfigureAwait(true);
            // Passing r.Success colors the status text green on success and red on failure.
            SetBusy(false, r.Message, r.Success);

            // When the service is unavailable, only the cancel button stays usable and is
            // relabeled as close. The timer is stopped because a later tick would otherwise
            // replace the "Servis yok" label and could enable resend again.
            if (r.ServiceUnavailable)
            {
                if (txtCode != null)
                {
                    txtCode.IsEnabled = false;
                }

                if (btnVerify != null)
                {
                    btnVerify.IsEnabled = false;
                }

                if (btnResend != null)
                {
                    btnResend.IsEnabled = false;
                    btnResend.Content = "Servis yok";
                }

                if (btnCancel != null)
                {
                    btnCancel.Content = "Kapat";
                }

                if (_timer != null)
                {
                    _timer.Stop();
                }

                return;
            }

            // Refreshes now instead of waiting up to a second for the next tick.
            UpdateResendButton();
        }

        private async void BtnResend_Click(object sender, RoutedEventArgs e)
        {
            if (_busy)
            {
                return;
            }

            // Clears the old code so it cannot be verified against the new one.
            txtCode.Clear();
            await SendCodeAsync().ConfigureAwait(true);
            txtCode.Focus();
        }

        private async void BtnVerify_Click(object sender, RoutedEventArgs e)
        {
            if (_busy)
            {
                return;
            }

            // The text is read before SetBusy disables the box.
            string code = txtCode.Text;
            SetBusy(true, "Kod doğrulanıyor…");
            RegistrationOtpService.OtpResult r = await RegistrationOtpService
                .VerifyCodeAsync(_target, _companyId, _fullName, _phone10, code)
                .ConfigureAwait(true);
            // The window may have closed during the await through Escape or Cancel; returning here
            // leaves DialogResult and the controls alone.
            if (_closed)
            {
                return;
            }

            if (r.Success)
            {
                Verified = true;
                SetBusy(false, r.Message, true);
                DialogResult = true;
                Close();
            }
            else
            {
                SetBusy(false, r.Message, false);
                // On failure the whole code is selected, so the next typing replaces it.
                txtCode.SelectAll();
                txtCode.Focus();
                UpdateResendButton();
            }
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void Code_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Rejects the whole input if any character is not a digit. Text arriving by other
            // routes, such as a paste, is cleaned in Code_TextChanged instead.
            for (int i = 0; i < e.Text.Length; i++)
            {
                if (!char.IsDigit(e.Text, i))
                {
                    e.Handled = true;
                    return;
                }
            }
        }

        private void Code_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Example: "12a34" becomes "1234", and a caret at 5 is clamped to 4. Setting Text
            // raises TextChanged again, but the text then equals its digits, so it does not loop.
            string digits = TurkishIdentityValidator.OnlyDigits(txtCode.Text);
            if (txtCode.Text != digits)
            {
                int caret = txtCode.SelectionStart;
                txtCode.Text = digits;
                txtCode.SelectionStart = Math.Min(caret, digits.Length);
            }

            if (btnVerify != null)
            {
                // Verify needs at least 4 digits and no request in progress.
                btnVerify.IsEnabled =
                    !_busy &&
                    digits.Length >= 4;
            }
        }

        private void SetBusy(bool busy, string status, System.Nullable<bool> success = null)
        {
            _busy = busy;
            if (txtStatus != null) {
                txtStatus.Text = status ?? "";
                // A null success gives the muted brush, true gives green and false gives the
                // danger color. If the resource is not found, the old foreground stays.
                object brushKey = !success.HasValue ? (object)"TextMutedBrush" : (success.Value ? "AccentGreenBrush" : "DangerColor");
                Brush b = TryFindResource(brushKey) as Brush;
                if (b != null) txtStatus.Foreground = b;
            }

            if (txtCode != null) txtCode.IsEnabled = !busy;
            if (btnVerify != null)
            {
                // Uses the same 4-digit rule as Code_TextChanged, so the button state agrees once
                // busy ends.
                btnVerify.IsEnabled = !busy && TurkishIdentityValidator.OnlyDigits(txtCode == null ? "" : txtCode.Text).Length >= 4;
            }
            UpdateResendButton();
        }
    }
}
