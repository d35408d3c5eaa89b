/*
 * Lets the user set a per-guest cover charge, a service percentage and a flat discount on a bill,
 * with a live tr-TR formatted breakdown of the net total. Each of the three text boxes re-runs
 * Recompute on every edit, and the Loaded handler runs it once so the preview is filled before any
 * typing. Save parses the same text again with ParseTr into the public properties and sets
 * DialogResult true; Cancel sets it false and leaves the properties at zero.
 */
using System;
using System.Globalization;
using System.Windows;
using MelsaFen.utils;

namespace MelsaFen.Component.RestaurantPages
{
    public partial class WpfChargesDialog : Window
    {
        private static readonly CultureInfo TR = CultureInfo.GetCultureInfo("tr-TR");
        private readonly double _gross;
        private readonly int _guestCount;

        public double CoverPerGuest { get; private set; }
        public double ServicePercent { get; private set; }
        public double DiscountTotal { get; private set; }

        public WpfChargesDialog(double grossTotal, int guestCount,
            double initialCover, double initialServicePct, double initialDiscount)
        {
            WpfToolWindowTheme.MergePresetDictionariesBeforeInitializeComponent(this);
            InitializeComponent();
            // Any exception from theme preparation is swallowed so it cannot stop the dialog from
            // being constructed.
            try
            {
                WpfToolWindowTheme.Prepare(this, false);
            }
            catch
            {
            }

            // Gross is clamped to zero or more and guest count to at least 1, so a zero or
            // negative count still multiplies the cover by 1.
            _gross = Math.Max(0, grossTotal);
            _guestCount = Math.Max(1, guestCount);

            txtCover.Text = initialCover.ToString("0.##", TR);
            txtService.Text = initialServicePct.ToString("0.##", TR);
            txtDiscount.Text = initialDiscount.ToString("0.##", TR);

            // Handlers are attached after the initial text is set, so those assignments do not
            // trigger Recompute; the Loaded handler does the first one.
            txtCover.TextChanged += (s, e) => Recompute();
            txtService.TextChanged += (s, e) => Recompute();
            txtDiscount.TextChanged += (s, e) => Recompute();

            Loaded += (s, e) =>
            {
                Recompute();
                txtCover.Focus();
                txtCover.SelectAll();
            };
        }

        private void Recompute()
        {
            double cover = ParseTr(txtCover.Text);
            double service = ParseTr(txtService.Text);
            double discount = ParseTr(txtDiscount.Text);

            // Example: cover 25 with 4 guests gives 100.00, and 10% service on a gross of 350
            // gives 35.00; with a discount of 20 the net is 350 + 100 + 35 - 20 = 465. Discount is
            // not rounded, and a net below zero shows as 0.
            double coverTotal = Math.Round(cover * _guestCount, 2, MidpointRounding.AwayFromZero);
            double serviceAmt = Math.Round(_gross * (service / 100.0), 2, MidpointRounding.AwayFromZero);
            double net = _gross + coverTotal + serviceAmt - discount;
            if (net < 0) net = 0;

            lblGrossPreview.Text = "₺ " + _gross.ToString("N2", TR);
            lblCoverPreview.Text = "₺ " + coverTotal.ToString("N2", TR) +
                $" ({_guestCount} kişi × ₺{cover.ToString("N2", TR)})";
            lblServicePreview.Text = "₺ " + serviceAmt.ToString("N2", TR) +
                $" ({service.ToString("0.##", TR)}%)";
            lblDiscountPreview.Text = "₺ " + discount.ToString("N2", TR);
            lblNetPreview.Text = "₺ " + net.ToString("N2", TR);
        }

        /// <summary>
        /// Returns 0 for empty or unparsable text and never a negative value. It tries tr-TR first
        /// (skipped when the text has a dot but no comma, so the dot reads as a decimal point),
        /// then retries with commas turned to dots under the invariant culture.
        /// </summary>
        private static double ParseTr(string s)
        {
            if (string.IsNullOrWhiteSpace(s)) return 0;
            s = s.Replace(" ", "").Replace("₺", "").Trim();
            double v;
            // Example: "1.250,5" parses under tr-TR as 1250.5, while "12.5" skips tr-TR (which
            // would read the dot as a group separator and give 125) and becomes 12.5 through the
            // invariant retry. NumberStyles.Any accepts a leading minus, which Math.Max turns into
            // 0.
            if (!(s.IndexOf('.') >= 0 && s.IndexOf(',') < 0) &&
                double.TryParse(s, System.Globalization.NumberStyles.Any, TR, out v))
                return Math.Max(0, v);
            if (double.TryParse(s.Replace(',', '.'), System.Globalization.NumberStyles.Any,
                    CultureInfo.InvariantCulture, out v))
                return Math.Max(0, v);
            return 0;
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // Values are parsed again from the text, not taken from the preview, so cover stays
            // per guest and none of the three is rounded.
            CoverPerGuest = ParseTr(txtCover.Text);
            ServicePercent = ParseTr(txtService.Text);
            DiscountTotal = ParseTr(txtDiscount.Text);
            DialogResult = true;
            Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
