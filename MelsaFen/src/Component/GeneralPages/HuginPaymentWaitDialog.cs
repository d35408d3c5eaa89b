/*
 * Shows a borderless, always-on-top modal window that hands a Hugin document (items, payments and
 * optional extra fields) to HuginIntegrationHelper.FinalizeDocumentAsync when it is first shown.
 * While that call runs, it animates a spinner and status dots. A null result with a paper problem
 * switches it to paper-wait mode, where a button either reruns finalization or resumes the partly
 * printed document, and this loop can repeat. Every outcome, including the Cancel button, goes
 * through Finish, which records PollResult and ErrorDetail, publishes the result to the customer
 * display, sets DialogResult and is the only path that lets the form close. The async handlers and
 * timers share the _cts token and the _paperMode, _retryFinalize and _allowClose flags.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using MelsaFen.utils;
using Timer = System.Windows.Forms.Timer;

namespace MelsaFen.Component.GeneralPages
{
    /// <summary>Hugin S1: JSON belge cihaza gidince aktif belge fişi hazırlanana kadar bekler.</summary>
    public class HuginPaymentWaitDialog : Form
    {
        private static readonly Color BackDark = Color.FromArgb(22, 28, 42);
        private static readonly Color AccentBlue = Color.FromArgb(64, 148, 255);
        private static readonly Color AccentGreen = Color.FromArgb(50, 200, 100);
        private static readonly Color TextWhite = Color.FromArgb(230, 235, 245);
        private static readonly Color TextGray = Color.FromArgb(140, 150, 170);

        private readonly string _documentId;
        /// <summary>
        /// Items and payments are passed unchanged to FinalizeDocumentAsync, both on first show and
        /// on a paper retry.
        /// </summary>
        private readonly IList<JObject> _items;
        private readonly IList<JObject> _payments;
        private readonly JObject _extraFields;
        private readonly bool _isCreditCard;
        private readonly bool _isOpenAccount;
        /// <summary>
        /// _amount is only displayed and published to the customer display. The device calls in
        /// this class never receive it.
        /// </summary>
        private readonly double _amount;
        /// <summary>
        /// Form width in pixels. Every horizontal centering calculation and the rounded region use
        /// it, so changing it keeps the layout consistent.
        /// </summary>
        private const int W = 480;

        private Label _lblTitle;
        private Label _lblSubtitle;
        private Label _lblAmount;
        private Label _lblStatus;
        private Label _lblInstruction;
        private Label _lblWarning;
        private Button _btnCancel;
        private Button _btnPaperOk;
        private Panel _spinnerPanel;
        private int _angle;
        private int _dotCount;
        /// <summary>
        /// Only Finish sets _allowClose. Until then the FormClosing handler cancels every close
        /// attempt.
        /// </summary>
        private bool _allowClose;
        /// <summary>
        /// Stops the Shown handler from starting a second finalize call if Shown is raised again.
        /// </summary>
        private bool _started;
        /// <summary>
        /// In paper mode the dot animation stops overwriting the paper message, and the spinner arc
        /// turns orange.
        /// </summary>
        private bool _paperMode;
        /// <summary>
        /// Chooses what the paper button does: true reruns the full FinalizeDocumentAsync, and
        /// false calls ResumeDocumentAsync on the partially finalized document.
        /// </summary>
        private bool _retryFinalize;
        private Timer _spinTimer;
        private Timer _dotTimer;
        /// <summary>
        /// One token source serves the whole dialog. The Cancel button cancels it and OnFormClosed
        /// disposes it, so an instance cannot be reused after closing.
        /// </summary>
        private readonly CancellationTokenSource _cts = new CancellationTokenSource();

        /// <summary>
        /// Starts as WAITING and becomes COMPLETED, CANCELLED or USER_CANCEL once Finish runs. The
        /// dot timer animates only while it is WAITING.
        /// </summary>
        public string PollResult
        {
            get { return _pollResult; }
            private set { _pollResult = value; }
        }
        /// <summary>
        /// Empty on success. Otherwise it holds the helper's last basket error, an exception
        /// message or the user-cancel text.
        /// </summary>
        public string ErrorDetail { get; private set; }
        private string _pollResult = "WAITING";
        private string _statusRoot = "Ödeme bekleniyor";

        public HuginPaymentWaitDialog(string documentId, IList<JObject> items, IList<JObject> payments,
            bool isCreditCard, double amount, JObject extraFields = null)
        {
            _documentId = documentId;
            _items = items;
            _payments = payments;
            _extraFields = extraFields;
            _isCreditCard = isCreditCard;
            _amount = amount;
            // Any payment whose type equals OPEN_ACCOUNT, ignoring case, switches the dialog to
            // open-account texts. Null entries or missing type fields cast to null and simply
            // don't match.
            _isOpenAccount = payments != null && payments.Any(p =>
                string.Equals((string)p?["type"], "OPEN_ACCOUNT", StringComparison.OrdinalIgnoreCase));
            BuildUi();
        }

        private void BuildUi()
        {
            Text = "Hugin S1";
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.CenterScreen;
            Size = new Size(W, 400);
            BackColor = BackDark;
            TopMost = true;
            DoubleBuffered = true;
            ControlBox = false;
            ShowInTaskbar = false;
            // Clips the window to rounded corners. The height 400 must match the Size set just
            // above.
            ApplyRoundedRegion(400);

            // Open account is checked first, so a list holding both open-account and card payments
            // shows the open-account texts.
            string title, subtitle, dotsText;
            if (_isOpenAccount)
            {
                title = "HUGIN — AÇIK HESAP";
                subtitle = "Cihazda açık satış fişi basılıyor";
                dotsText = "Açık hesap fişi bekleniyor";
            }
            else if (_isCreditCard)
            {
                title = "HUGIN — KART ÖDEMESİ";
                subtitle = "S1’de kartı tamamlayın — PC Link açık olsun";
                dotsText = "Cihaz bekleniyor";
            }
            else
            {
                title = "HUGIN — NAKİT ÖDEME";
                subtitle = "S1’de ödemeyi tamamlayın — PC Link açık olsun";
                dotsText = "Ödeme bekleniyor";
            }

            // The title colour depends only on _isCreditCard, so an open-account title is blue or
            // green according to the card flag.
            _lblTitle = MakeLabel(title, new Font("Segoe UI", 11F, FontStyle.Bold), _isCreditCard ? AccentBlue : AccentGreen, 18);
            _lblSubtitle = MakeLabel(subtitle, new Font("Segoe UI", 9F), TextGray, 44);
            _lblInstruction = new Label
            {
                Text = _isOpenAccount
                    ? "Açık hesap belgesi cihaza iletildi. Fiş basılınca pencere otomatik kapanır."
                    : _isCreditCard
                        ? "Belge Hugin S1’e gönderildi. Kartı okutun; işlem bitince pencere kapanır."
                        : "Belge Hugin S1’e gönderildi. Nakit fiş basılınca pencere otomatik kapanır.",
                Font = new Font("Segoe UI", 8.5F, FontStyle.Italic),
                ForeColor = Color.FromArgb(200, 180, 100),
                Location = new Point(24, 68),
                Size = new Size(W - 48, 40),
                AutoSize = false,
                TextAlign = ContentAlignment.TopCenter,
                BackColor = BackDark
            };

            _spinnerPanel = new Panel
            {
                Size = new Size(90, 90),
                BackColor = BackDark,
                Location = new Point((W - 90) / 2, 112)
            };
            _spinnerPanel.Paint += SpinnerPanel_Paint;

            // Formats the amount with two decimals and group separators in the current thread
            // culture; for example, 1234.5 shows as ₺ 1,234.50 under en-US.
            _lblAmount = MakeLabel(string.Format("₺ {0:N2}", _amount),
                new Font("Segoe UI", 22F, FontStyle.Bold), TextWhite, 210);
            _lblStatus = MakeLabel(dotsText + "...", new Font("Segoe UI", 9F), TextGray, 252);
            _lblWarning = MakeLabel("ℹ İptal uygulamadan veya cihazdan yapılabilir.",
                new Font("Segoe UI", 8F, FontStyle.Bold), Color.FromArgb(180, 200, 220), 282);
            _btnCancel = new Button
            {
                Text = "İptal",
                Size = new Size(120, 36),
                FlatStyle = FlatStyle.Flat,
                ForeColor = TextWhite,
                BackColor = Color.FromArgb(50, 58, 78),
                Font = new Font("Segoe UI Semibold", 9.5F),
                Location = new Point((W - 120) / 2, 348),
                Cursor = Cursors.Hand
            };
            _btnCancel.FlatAppearance.BorderSize = 0;
            _btnCancel.Click += BtnCancel_Click;

            _btnPaperOk = new Button
            {
                Text = "Kağıt Takıldı — Tamam",
                Size = new Size(220, 36),
                FlatStyle = FlatStyle.Flat,
                ForeColor = Color.White,
                BackColor = AccentGreen,
                Font = new Font("Segoe UI Semibold", 9.5F),
                Location = new Point((W - 220) / 2, 310),
                Cursor = Cursors.Hand,
                Visible = false
            };
            _btnPaperOk.FlatAppearance.BorderSize = 0;
            _btnPaperOk.Click += BtnPaperOk_Click;

            _spinTimer = new Timer { Interval = 35 };
            // Each 35 ms tick advances the arc by 9 degrees, which makes a full turn every 40
            // ticks (about 1.4 s), and repaints the panel.
            _spinTimer.Tick += (s, e) => { _angle = (_angle + 9) % 360; _spinnerPanel.Invalidate(); };

            // Stored so the dot timer always rebuilds the status from the same root instead of
            // appending to its own output.
            _statusRoot = dotsText;
            _dotTimer = new Timer { Interval = 550 };
            _dotTimer.Tick += (s, e) =>
            {
                if (_pollResult != "WAITING" || _paperMode) return;
                // The dot count cycles 0, 1, 2, 3, so the status reads root, root., root..,
                // root... and starts again.
                _dotCount = (_dotCount + 1) % 4;
                SafeSetLabel(_lblStatus, _statusRoot + new string('.', _dotCount));
                RecenterLabel(_lblStatus);
            };

            Controls.AddRange(new Control[] { _lblTitle, _lblSubtitle, _lblInstruction, _spinnerPanel, _lblAmount, _lblStatus, _lblWarning, _btnPaperOk, _btnCancel });
            Shown += HuginPaymentWaitDialog_Shown;
            // Blocks every close, whether from code or from the keyboard, until Finish sets
            // _allowClose.
            FormClosing += (s, e) => { if (!_allowClose) e.Cancel = true; };
        }

        /// <summary>
        /// Builds four quarter arcs of radius 18 at the corners of a W by height rectangle.
        /// CloseAllFigures joins them with straight edges.
        /// </summary>
        private void ApplyRoundedRegion(int height)
        {
            var path = new GraphicsPath();
            int r = 18;
            path.AddArc(0, 0, r * 2, r * 2, 180, 90);
            path.AddArc(W - r * 2, 0, r * 2, r * 2, 270, 90);
            path.AddArc(W - r * 2, height - r * 2, r * 2, r * 2, 0, 90);
            path.AddArc(0, height - r * 2, r * 2, r * 2, 90, 90);
            path.CloseAllFigures();
            Region = new Region(path);
        }

        private Label MakeLabel(string text, Font font, Color color, int top)
        {
            var lbl = new Label
            {
                Text = text,
                Font = font,
                ForeColor = color,
                AutoSize = true,
                BackColor = BackDark,
                Location = new Point(0, top)
            };
            RecenterLabel(lbl);
            return lbl;
        }

        /// <summary>
        /// Centres a label within W but never closer than 8 px to the left edge; for example, a 200
        /// px wide label lands at x = 140, and a 470 px one at 8.
        /// </summary>
        private void RecenterLabel(Label lbl)
        {
            if (lbl == null || lbl.IsDisposed) return;
            lbl.Left = Math.Max(8, (W - lbl.PreferredWidth) / 2);
        }

        /// <summary>
        /// Turns null into an empty string and ignores disposed labels or setter exceptions, so
        /// late status updates never throw.
        /// </summary>
        private void SafeSetLabel(Label lbl, string text)
        {
            try
            {
                if (lbl == null || lbl.IsDisposed) return;
                lbl.Text = text ?? "";
            }
            catch { }
        }

        /// <summary>
        /// Draws a 270-degree arc of a 48 px circle centred in the panel, starting at the
        /// timer-driven _angle. It is orange in paper mode and blue otherwise.
        /// </summary>
        private void SpinnerPanel_Paint(object sender, PaintEventArgs e)
        {
            e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
            int s = 48;
            var rect = new Rectangle((_spinnerPanel.Width - s) / 2, (_spinnerPanel.Height - s) / 2, s, s);
            using (var pen = new Pen(_paperMode ? Color.FromArgb(255, 150, 60) : AccentBlue, 4f))
            {
                pen.StartCap = LineCap.Round;
                pen.EndCap = LineCap.Round;
                e.Graphics.DrawArc(pen, rect, _angle, 270);
            }
        }

        /// <summary>
        /// This is an async void handler, so all exceptions from the helper are caught here and
        /// turned into a Finish call. ConfigureAwait(true) resumes on the UI thread, so Finish and
        /// the label changes touch controls directly.
        /// </summary>
        private async void HuginPaymentWaitDialog_Shown(object sender, EventArgs e)
        {
            if (_started) return;
            _started = true;
            _spinTimer.Start();
            _dotTimer.Start();
            try
            {
                // Customer display errors are swallowed so that they cannot stop the device call
                // that follows.
                MelsaFen.CustomerDisplay.CustomerDisplayService.Instance.PublishPaymentWaiting(
                    "Hugin", _amount, _isCreditCard, "Hugin S1 bekleniyor…");
            }
            catch { }
            try
            {
                var doc = await HuginIntegrationHelper.FinalizeDocumentAsync(_documentId, _items, _payments, _cts.Token, _extraFields).ConfigureAwait(true);
                // A non-null document means the device finished. Null means either a paper problem
                // (partial finalize or paper-out error) or a failure carrying LastBasketPostError.
                if (doc != null)
                    Finish("COMPLETED", null);
                else if (ShouldWaitForPaper())
                    EnterPaperMode();
                else
                    Finish("CANCELLED", HuginIntegrationHelper.LastBasketPostError);
            }
            catch (OperationCanceledException)
            {
                // Reached when the Cancel button has cancelled _cts. Finish has normally already
                // run by then, so its _allowClose or IsDisposed check makes this call do nothing.
                Finish("USER_CANCEL", "Kullanıcı iptal etti.");
            }
            catch (Exception ex)
            {
                Finish("CANCELLED", ex.Message);
            }
        }

        /// <summary>
        /// Reads static state left by the helper's last call. It is only meaningful right after
        /// FinalizeDocumentAsync or ResumeDocumentAsync returns, before any other helper call
        /// changes it.
        /// </summary>
        private static bool ShouldWaitForPaper()
        {
            return HuginIntegrationHelper.LastWasPartialFinalize ||
                   HuginIntegrationHelper.IsPaperOutError(HuginIntegrationHelper.LastBasketPostError);
        }

        private void EnterPaperMode()
        {
            _paperMode = true;
            // After a partial finalize the document is resumed later. Otherwise, when the
            // paper-out error came from the basket post, the whole finalize is retried.
            _retryFinalize = !HuginIntegrationHelper.LastWasPartialFinalize;
            // Only the dots stop; the spin timer keeps running, so the orange arc still turns.
            try { _dotTimer.Stop(); } catch { }
            _spinnerPanel.Invalidate();
            SafeSetLabel(_lblInstruction, "Cihazda kâğıt yok. Kâğıdı takın, kırmızı uyarı kapanınca aşağıdaki butona basın — fiş kaldığı yerden devam eder.");
            if (_lblInstruction != null) _lblInstruction.ForeColor = Color.FromArgb(255, 170, 70);
            SafeSetLabel(_lblStatus, "Kâğıt bekleniyor");
            RecenterLabel(_lblStatus);
            if (_lblStatus != null) _lblStatus.ForeColor = Color.FromArgb(255, 170, 70);
            SafeSetLabel(_lblWarning, "ℹ Durum sorgusu atılmaz. Kâğıt takıldıktan sonra Tamam’a basın.");
            RecenterLabel(_lblWarning);
            if (_lblWarning != null) _lblWarning.ForeColor = Color.FromArgb(255, 150, 80);
            if (_btnPaperOk != null) { _btnPaperOk.Visible = true; _btnPaperOk.Enabled = true; }
            // Moves Cancel down to make room for the paper button, which sits at y = 310.
            if (_btnCancel != null) _btnCancel.Location = new Point((W - 120) / 2, 352);
        }

        private async void BtnPaperOk_Click(object sender, EventArgs e)
        {
            // Both buttons stay disabled while the device call runs, so Cancel is unavailable
            // during a retry. Cancel comes back only if paper mode is entered again, and
            // EnterPaperMode re-enables the paper button.
            if (_btnPaperOk != null) _btnPaperOk.Enabled = false;
            if (_btnCancel != null) _btnCancel.Enabled = false;
            _paperMode = false;
            SafeSetLabel(_lblStatus, "Aktif belge devam…");
            RecenterLabel(_lblStatus);
            if (_lblStatus != null) _lblStatus.ForeColor = TextGray;
            try { _dotTimer.Start(); } catch { }
            try
            {
                JObject doc;
                // The branch follows the flag set by the last EnterPaperMode, which reflects the
                // helper's state at that moment.
                if (_retryFinalize)
                    doc = await HuginIntegrationHelper.FinalizeDocumentAsync(_documentId, _items, _payments, _cts.Token, _extraFields).ConfigureAwait(true);
                else
                    doc = await HuginIntegrationHelper.ResumeDocumentAsync(_documentId, _cts.Token, true).ConfigureAwait(true);
                if (doc != null)
                    Finish("COMPLETED", null);
                else if (ShouldWaitForPaper())
                {
                    if (_btnCancel != null) _btnCancel.Enabled = true;
                    EnterPaperMode();
                }
                else
                    Finish("CANCELLED", HuginIntegrationHelper.LastBasketPostError);
            }
            catch (OperationCanceledException)
            {
                Finish("USER_CANCEL", "Kullanıcı iptal etti.");
            }
            catch (Exception ex)
            {
                Finish("CANCELLED", ex.Message);
            }
        }

        private void BtnCancel_Click(object sender, EventArgs e)
        {
            if (_btnCancel != null) _btnCancel.Enabled = false;
            if (_btnPaperOk != null) _btnPaperOk.Enabled = false;
            SafeSetLabel(_lblStatus, "İptal ediliyor…");
            RecenterLabel(_lblStatus);
            try { _cts.Cancel(); } catch { }
            Finish("USER_CANCEL", "Kullanıcı iptal etti.");
        }

        /// <summary>
        /// This is the single exit point and may be called from any thread. Off the UI thread it
        /// reposts itself with BeginInvoke. The _allowClose check makes only the first call count,
        /// so Cancel followed by a late OperationCanceledException keeps USER_CANCEL.
        /// </summary>
        private void Finish(string result, string error)
        {
            if (IsDisposed) return;
            if (InvokeRequired)
            {
                try { BeginInvoke(new Action(() => Finish(result, error))); }
                catch { }
                return;
            }
            if (_allowClose) return;
            _pollResult = result;
            ErrorDetail = error ?? "";
            _allowClose = true;
            try { _spinTimer.Stop(); } catch { }
            try { _dotTimer.Stop(); } catch { }
            try
            {
                // The customer display sees only COMPLETED or FAILED, so CANCELLED and USER_CANCEL
                // both map to FAILED.
                string ev = result == "COMPLETED" ? "COMPLETED" : "FAILED";
                MelsaFen.CustomerDisplay.CustomerDisplayService.Instance.PublishPaymentResult("Hugin", ev, _amount, _isCreditCard);
            }
            catch { }
            // Setting DialogResult on a modal form ends ShowDialog. Only COMPLETED gives OK, and
            // every other result gives Cancel.
            try { DialogResult = result == "COMPLETED" ? DialogResult.OK : DialogResult.Cancel; }
            catch { }
            try { Close(); }
            catch { }
        }

        /// <summary>
        /// Timers and the token source are released after the close that Finish allowed. A
        /// cancelled but still running helper call is no longer awaited by anything that reads
        /// them.
        /// </summary>
        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            try { _cts.Dispose(); } catch { }
            try { _spinTimer?.Dispose(); } catch { }
            try { _dotTimer?.Dispose(); } catch { }
            base.OnFormClosed(e);
        }
    }
}
