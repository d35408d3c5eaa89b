/*
 * Shows a borderless, top-most dialog with the amount and polls the payment device on a WinForms
 * timer through the subclass's PollOnceAsync. Polling continues until a result arrives, the user
 * cancels or the deadline passes. Every ending goes through Finish, which records the result once,
 * publishes it to the customer display, stops the timer and closes the form, with OK only for
 * COMPLETED. The three bool flags keep ticks from overlapping, stop polls from finishing once a
 * cancel starts, and block every other way of closing.
 */
using System;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;
using Timer = System.Windows.Forms.Timer;

namespace MelsaFen.Component.GeneralPages
{
    /// <summary>
    /// Bulut / USB ödeme cihazı bekleme penceresi (Hugin penceresiyle aynı koyu desen): sonuç gelene
    /// kadar cihaz durumunu periyodik sorgular. PollResult: COMPLETED, CANCELLED, USER_CANCEL, TIMEOUT
    /// veya alt sınıfın verdiği başka bir sonuç.
    /// </summary>
    public abstract class PosPollingWaitDialog : Form
    {
        private static readonly Color BackDark = Color.FromArgb(22, 28, 42);
        private static readonly Color TextWhite = Color.FromArgb(230, 235, 245);
        private static readonly Color TextGray = Color.FromArgb(140, 150, 170);

        /// <summary>Sorgu aralığı (ms) ve en uzun bekleme (sn); süre dolunca sonuç TIMEOUT.</summary>
        public static int PollIntervalMs { get; set; } = 2000;
        /// <summary>
        /// PollIntervalMs is read in the constructor and TimeoutSeconds when the dialog is shown.
        /// Later changes do not reach a dialog that has already passed those points.
        /// </summary>
        public static int TimeoutSeconds { get; set; } = 300;

        private readonly string _provider;
        private Label _lblStatus;
        private Button _btnCancel;
        private Timer _pollTimer;
        private DateTime _deadlineUtc;
        private bool _polling;
        private bool _cancelling;
        private bool _allowClose;

        protected readonly bool IsCard;
        protected readonly double Amount;

        /// <summary>
        /// Stays WAITING until Finish sets the final result.
        /// </summary>
        public string PollResult { get; private set; } = "WAITING";
        public string ErrorDetail { get; private set; } = "";

        protected PosPollingWaitDialog(string provider, string title, string instruction, bool isCard, double amount)
        {
            _provider = provider;
            IsCard = isCard;
            Amount = amount;
            Text = provider;
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.CenterScreen;
            Size = new Size(480, 300);
            BackColor = BackDark;
            TopMost = true;
            ShowInTaskbar = false;
            Controls.Add(MakeLabel(title, new Font("Segoe UI", 11F, FontStyle.Bold), isCard ? Color.FromArgb(64, 148, 255) : Color.FromArgb(50, 200, 100), 18, 28));
            Controls.Add(MakeLabel(instruction, new Font("Segoe UI", 9F, FontStyle.Italic), Color.FromArgb(200, 180, 100), 56, 40));
            Controls.Add(MakeLabel(string.Format("₺ {0:N2}", amount), new Font("Segoe UI", 22F, FontStyle.Bold), TextWhite, 104, 48));
            _lblStatus = MakeLabel("Ödeme bekleniyor…", new Font("Segoe UI", 9F), TextGray, 162, 44);
            Controls.Add(_lblStatus);
            _btnCancel = new Button
            {
                Text = "İptal",
                Size = new Size(120, 36),
                FlatStyle = FlatStyle.Flat,
                ForeColor = TextWhite,
                BackColor = Color.FromArgb(50, 58, 78),
                Location = new Point(180, 236)
            };
            _btnCancel.FlatAppearance.BorderSize = 0;
            _btnCancel.Click += BtnCancel_Click;
            Controls.Add(_btnCancel);
            // The interval is clamped to at least 100 ms, so a PollIntervalMs of 50 gives 100.
            _pollTimer = new Timer { Interval = Math.Max(100, PollIntervalMs) };
            _pollTimer.Tick += async (s, e) => await PollTickAsync();
            Shown += async (s, e) =>
            {
                // The deadline is counted from when the dialog appears. With the default 300
                // seconds, no poll starts more than five minutes after showing.
                _deadlineUtc = DateTime.UtcNow.AddSeconds(TimeoutSeconds);
                // A customer display failure is ignored so it cannot keep polling from starting.
                try { PublishToCustomerDisplay(null); }
                catch { }
                _pollTimer.Start();
                // The first poll runs at once rather than after the first timer interval.
                await PollTickAsync();
            };
            // Closing is refused until Finish sets _allowClose, so any other close request leaves
            // the dialog open.
            FormClosing += (s, e) => { if (!_allowClose) e.Cancel = true; };
        }

        private static Label MakeLabel(string text, Font font, Color color, int top, int height)
        {
            return new Label
            {
                Text = text,
                Font = font,
                ForeColor = color,
                BackColor = BackDark,
                AutoSize = false,
                TextAlign = ContentAlignment.MiddleCenter,
                Location = new Point(16, top),
                Size = new Size(448, height)
            };
        }

        /// <summary>Müşteri ekranına bekleme (result null) ya da sonuç yayınlar; ayrı metotta, ekran hatası pencereyi bozmasın.</summary>
        private void PublishToCustomerDisplay(string result)
        {
            if (result == null)
                MelsaFen.CustomerDisplay.CustomerDisplayService.Instance.PublishPaymentWaiting(_provider, Amount, IsCard, _provider + " bekleniyor…");
            else
                MelsaFen.CustomerDisplay.CustomerDisplayService.Instance.PublishPaymentResult(_provider, result, Amount, IsCard);
        }

        /// <summary>Tek sorgu: kesin sonuç ya da beklemeye devam için null.</summary>
        protected abstract Task<string> PollOnceAsync();

        /// <summary>Kullanıcı iptali; cihazda ödeme yine de tamamlandıysa "COMPLETED" dönebilir.</summary>
        protected virtual Task<string> CancelAsync() { return Task.FromResult("USER_CANCEL"); }

        protected void SetStatus(string text)
        {
            if (_lblStatus != null && !_lblStatus.IsDisposed) _lblStatus.Text = text ?? "";
        }

        private async Task PollTickAsync()
        {
            // A tick that fires while a poll is still awaited, during a cancel, or after Finish
            // does nothing, so slow polls do not overlap.
            if (_polling || _cancelling || _allowClose) return;
            _polling = true;
            try
            {
                // The deadline is checked only at the start of a tick, so TIMEOUT can arrive up to
                // one interval plus one poll late.
                if (DateTime.UtcNow > _deadlineUtc)
                {
                    Finish("TIMEOUT", "Ödeme zaman aşımına uğradı.");
                    return;
                }
                string r = await PollOnceAsync();
                // A null or empty answer means keep waiting. A result that arrives after Cancel
                // was pressed is dropped, and the cancel path decides instead.
                if (!string.IsNullOrEmpty(r) && !_cancelling)
                    Finish(r, r == "COMPLETED" ? null : "Ödeme cihazda tamamlanmadı (" + r + ").");
            }
            catch (Exception ex)
            {
                // Poll errors only update the status text. The timer keeps running, so the
                // deadline still ends the wait.
                SetStatus("Bağlantı hatası, yeniden deneniyor: " + ex.Message);
            }
            finally
            {
                _polling = false;
            }
        }

        private async void BtnCancel_Click(object sender, EventArgs e)
        {
            if (_cancelling || _allowClose) return;
            _cancelling = true;
            _btnCancel.Enabled = false;
            SetStatus("İptal ediliyor…");
            string r;
            // A failing CancelAsync counts as a plain user cancel.
            try { r = await CancelAsync(); }
            catch { r = "USER_CANCEL"; }
            Finish(r, r == "COMPLETED" ? null : "Kullanıcı iptal etti.");
        }

        private void Finish(string result, string error)
        {
            // Only the first call takes effect, so a late poll or cancel result cannot overwrite
            // PollResult.
            if (_allowClose || IsDisposed) return;
            _allowClose = true;
            PollResult = result;
            ErrorDetail = error ?? "";
            try { _pollTimer.Stop(); } catch { }
            // The customer display only sees COMPLETED or FAILED, whatever the exact result.
            try { PublishToCustomerDisplay(result == "COMPLETED" ? "COMPLETED" : "FAILED"); }
            catch { }
            DialogResult = result == "COMPLETED" ? DialogResult.OK : DialogResult.Cancel;
            Close();
        }

        protected override void Dispose(bool disposing)
        {
            // The poll timer is disposed together with the form.
            if (disposing) { try { _pollTimer?.Dispose(); } catch { } }
            base.Dispose(disposing);
        }
    }
}
