/*
 * Shows a borderless, always-on-top modal window for an Ingenico fiscal sale. It picks texts and
 * colours according to whether the payments include a card or a food card, and when first shown it
 * runs IngenicoIntegrationHelper.RunFiscalSale on a thread-pool thread. Progress messages from
 * that worker are marshalled to the UI thread with BeginInvoke and replace the status text. The
 * sale result goes to Finish, which fills PollResult, ErrorDetail and the receipt numbers,
 * publishes the outcome to the customer display and closes the form, which refuses to close before
 * then. The dialog offers no cancel control.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using MelsaFen.utils;

namespace MelsaFen.Component.GeneralPages
{
    /// <summary>Ingenico ödeme ekranı — Hugin ile aynı koyu popup deseni.</summary>
    public class IngenicoPaymentWaitDialog : Form
    {
        private static readonly Color BackDark = Color.FromArgb(22, 28, 42);
        private static readonly Color AccentBlue = Color.FromArgb(64, 148, 255);
        private static readonly Color AccentGreen = Color.FromArgb(50, 200, 100);
        private static readonly Color TextWhite = Color.FromArgb(230, 235, 245);
        private static readonly Color TextGray = Color.FromArgb(140, 150, 170);

        /// <summary>
        /// Connection data and payment and cart lists are handed to RunFiscalSale as they are,
        /// except that a null ip becomes an empty string.
        /// </summary>
        private readonly string _ip;
        private readonly int _port;
        private readonly List<Data.utils.PAYMENTHISTORY> _phl;
        private readonly List<Data.utils.BARCODEDIMENSION> _cart;
        private readonly double _amount;
        /// <summary>
        /// Both flags are computed once in the constructor. They only steer texts, colours and the
        /// card flag sent to the customer display.
        /// </summary>
        private readonly bool _hasCard;
        private readonly bool _hasFood;

        private Label _lblTitle;
        private Label _lblSubtitle;
        private Label _lblAmount;
        private Label _lblStatus;
        private Label _lblInstruction;
        private Panel _spinnerPanel;
        private int _angle;
        private int _dotCount;
        private bool _allowClose;
        private bool _started;
        private Timer _spinTimer;
        private Timer _dotTimer;

        /// <summary>
        /// After Finish this is only COMPLETED or CANCELLED. DialogResult is OK in both cases, so
        /// callers must read PollResult to tell them apart.
        /// </summary>
        public string PollResult { get; private set; } = "WAITING";
        public string ErrorDetail { get; private set; }
        /// <summary>
        /// ReceiptNo, ZNo and FisNo are set only on a successful sale. On failure they keep their
        /// defaults of null and 0.
        /// </summary>
        public string ReceiptNo { get; private set; }
        public ushort ZNo { get; private set; }
        public ushort FisNo { get; private set; }

        private string _statusRoot = "Ödeme bekleniyor";

        public IngenicoPaymentWaitDialog(string ip, int port, List<Data.utils.PAYMENTHISTORY> phl,
            List<Data.utils.BARCODEDIMENSION> cart, double amount)
        {
            _ip = ip ?? "";
            _port = port;
            _phl = phl;
            _cart = cart;
            _amount = amount;
            // A payment counts only if its value is above 0.0001, so zero or near-zero lines don't
            // change the mode; for example, a device payment of 0.00005 leaves _hasCard false.
            _hasCard = phl != null && phl.Exists(p => p != null && PaymentTypeCodes.IsDevicePayment(p.TYPE) && p.VALUE > 0.0001);
            // A food card is matched either by PaymentTypeCodes.FoodCard or by type 7. Food takes
            // priority over card in the texts below.
            _hasFood = phl != null && phl.Exists(p => p != null && (p.TYPE == PaymentTypeCodes.FoodCard || p.TYPE == 7) && p.VALUE > 0.0001);
            BuildUi();
        }

        private void BuildUi()
        {
            Text = "Ingenico ÖKC";
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.CenterScreen;
            Size = new Size(480, 360);
            BackColor = BackDark;
            TopMost = true;
            DoubleBuffered = true;
            ControlBox = false;
            ShowInTaskbar = false;
            ApplyRoundedRegion(360);

            // Priority order is food, then card, then cash.
            string title = _hasFood ? "INGENICO — YEMEK KARTI"
                : _hasCard ? "INGENICO — KART ÖDEMESİ" : "INGENICO — NAKİT ÖDEME";
            string subtitle = _hasFood ? "ÖKC’de yemek kartı uygulamasını / kartı tamamlayın"
                : _hasCard ? "Cihazda kartı / PIN işlemlerini tamamlayın" : "Mali fiş cihazdan basılıyor";
            _statusRoot = _hasFood ? "Yemek kartı bekleniyor"
                : _hasCard ? "Kart işlemi bekleniyor" : "Fiş oluşturuluyor";

            _lblTitle = MakeLabel(title, new Font("Segoe UI", 11F, FontStyle.Bold),
                (_hasCard || _hasFood) ? AccentBlue : AccentGreen, 18);
            _lblSubtitle = MakeLabel(subtitle, new Font("Segoe UI", 9F), TextGray, 44);
            _lblInstruction = new Label
            {
                Text = (_hasCard || _hasFood)
                    ? "ÖKC ekranındaki adımları takip edin. Bu pencereyi kapatmayın."
                    : "Bağlantı kurulduysa fiş otomatik tamamlanır.",
                Font = new Font("Segoe UI", 9F),
                ForeColor = TextWhite,
                Location = new Point(24, 72),
                Size = new Size(432, 40),
                BackColor = Color.Transparent
            };

            // The amount always uses Turkish formatting whatever the machine culture; for example,
            // 1234.5 shows as 1.234,50 ₺.
            _lblAmount = MakeLabel(_amount.ToString("N2", System.Globalization.CultureInfo.GetCultureInfo("tr-TR")) + " ₺",
                new Font("Segoe UI", 22F, FontStyle.Bold), TextWhite, 120);
            _lblAmount.Size = new Size(432, 40);
            _lblAmount.TextAlign = ContentAlignment.MiddleCenter;

            _spinnerPanel = new Panel
            {
                Location = new Point((480 - 48) / 2, 175),
                Size = new Size(48, 48),
                BackColor = Color.Transparent
            };
            _spinnerPanel.Paint += SpinnerPanel_Paint;

            // The status starts at the root text. Worker messages later replace the root, so the
            // dots then animate after the latest message.
            _lblStatus = MakeLabel(_statusRoot, new Font("Segoe UI", 9.5F), TextGray, 235);
            _lblStatus.Size = new Size(432, 48);
            _lblStatus.TextAlign = ContentAlignment.TopCenter;

            Controls.Add(_lblTitle);
            Controls.Add(_lblSubtitle);
            Controls.Add(_lblInstruction);
            Controls.Add(_lblAmount);
            Controls.Add(_spinnerPanel);
            Controls.Add(_lblStatus);

            _spinTimer = new Timer { Interval = 40 };
            // Advances the arc 8 degrees every 40 ms, one full turn every 45 ticks (1.8 s).
            _spinTimer.Tick += (s, e) =>
            {
                _angle = (_angle + 8) % 360;
                _spinnerPanel.Invalidate();
            };
            _dotTimer = new Timer { Interval = 450 };
            _dotTimer.Tick += (s, e) =>
            {
                _dotCount = (_dotCount + 1) % 4;
                // Once Finish sets _allowClose, a tick that is still queued no longer changes the
                // status label.
                if (!_allowClose)
                    _lblStatus.Text = _statusRoot + new string('.', _dotCount);
            };

            Shown += async (s, e) =>
            {
                if (_started) return;
                _started = true;
                _spinTimer.Start();
                _dotTimer.Start();
                try
                {
                    MelsaFen.CustomerDisplay.CustomerDisplayService.Instance.PublishPaymentWaiting(
                        "Ingenico", _amount, _hasCard, "Ödeme cihazına gönderiliyor…");
                }
                catch { }

                IngenicoIntegrationHelper.SaleResult sale = null;
                try
                {
                    // The blocking sale runs on the thread pool so the UI keeps animating. The
                    // await resumes on the UI thread, so Finish runs there.
                    sale = await System.Threading.Tasks.Task.Run(() =>
                        IngenicoIntegrationHelper.RunFiscalSale(_ip, _port, _phl, _cart, _amount,
                            msg =>
                            {
                                try
                                {
                                    // The callback runs on the worker thread. Disposal is checked
                                    // before posting and again inside, and BeginInvoke failures
                                    // are swallowed so that progress reporting never aborts the
                                    // sale.
                                    if (IsDisposed) return;
                                    BeginInvoke(new Action(() =>
                                    {
                                        if (IsDisposed) return;
                                        // A null message keeps the previous status root.
                                        _statusRoot = msg ?? _statusRoot;
                                        _lblStatus.Text = _statusRoot;
                                    }));
                                }
                                catch { }
                            }));
                }
                catch (Exception ex)
                {
                    // Any exception from the sale becomes a failed SaleResult, so the same Finish
                    // path handles it.
                    sale = new IngenicoIntegrationHelper.SaleResult { Ok = false, Error = ex.Message };
                }

                Finish(sale);
            };

            FormClosing += (s, e) =>
            {
                if (!_allowClose)
                    e.Cancel = true;
            };
        }

        /// <summary>
        /// Has no repeat guard and is called once from the Shown handler. A null or non-Ok result
        /// counts as CANCELLED, with the sale's error or a default message.
        /// </summary>
        private void Finish(IngenicoIntegrationHelper.SaleResult sale)
        {
            try { _spinTimer?.Stop(); } catch { }
            try { _dotTimer?.Stop(); } catch { }
            _allowClose = true;
            if (sale != null && sale.Ok)
            {
                PollResult = "COMPLETED";
                ReceiptNo = sale.ReceiptNo ?? "";
                ZNo = sale.ZNo;
                FisNo = sale.FisNo;
                try
                {
                    MelsaFen.CustomerDisplay.CustomerDisplayService.Instance.PublishPaymentResult("Ingenico", "COMPLETED", _amount, _hasCard);
                }
                catch { }
            }
            else
            {
                PollResult = "CANCELLED";
                ErrorDetail = sale?.Error ?? "Ödeme tamamlanmadı.";
                try
                {
                    MelsaFen.CustomerDisplay.CustomerDisplayService.Instance.PublishPaymentResult("Ingenico", "FAILED", _amount, _hasCard);
                }
                catch { }
            }

            // OK is set for success and failure alike; on a modal form this ends ShowDialog.
            try { DialogResult = DialogResult.OK; } catch { }
            try { Close(); } catch { }
        }

        /// <summary>
        /// Fixed 432 px labels starting at x = 24 leave 24 px margins on the 480 px form, so text
        /// is not recentred when it changes.
        /// </summary>
        private Label MakeLabel(string text, Font font, Color color, int y)
        {
            return new Label
            {
                Text = text,
                Font = font,
                ForeColor = color,
                Location = new Point(24, y),
                Size = new Size(432, 24),
                BackColor = Color.Transparent
            };
        }

        /// <summary>
        /// The corner arcs use a 16 px box, which gives an 8 px radius. Exceptions are swallowed,
        /// so a failure leaves a rectangular window.
        /// </summary>
        private void ApplyRoundedRegion(int h)
        {
            try
            {
                int w = 480;
                using (var path = new GraphicsPath())
                {
                    path.AddArc(0, 0, 16, 16, 180, 90);
                    path.AddArc(w - 16, 0, 16, 16, 270, 90);
                    path.AddArc(w - 16, h - 16, 16, 16, 0, 90);
                    path.AddArc(0, h - 16, 16, 16, 90, 90);
                    path.CloseFigure();
                    Region = new Region(path);
                }
            }
            catch { }
        }

        /// <summary>
        /// Blue only when _hasCard is true, so a food payment that is not a device payment draws
        /// green even though its title is blue.
        /// </summary>
        private void SpinnerPanel_Paint(object sender, PaintEventArgs e)
        {
            e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
            using (var pen = new Pen(_hasCard ? AccentBlue : AccentGreen, 3f))
            {
                pen.StartCap = LineCap.Round;
                pen.EndCap = LineCap.Round;
                var rect = new Rectangle(4, 4, 40, 40);
                e.Graphics.DrawArc(pen, rect, _angle, 270);
            }
        }

        /// <summary>
        /// Timers are released only on explicit disposal. base.Dispose takes care of the child
        /// controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                try { _spinTimer?.Dispose(); } catch { }
                try { _dotTimer?.Dispose(); } catch { }
            }
            base.Dispose(disposing);
        }
    }
}
