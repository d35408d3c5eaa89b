/*
 * Shows a read-only grid of one product's value-change history, optionally narrowed to
 * price-related records. The constructor loads the history rows for the trimmed barcode through
 * DBOperations and filters them with IsPriceHistoryType when requested. It then projects each
 * record through MapRow into preformatted strings, using DescribeType for a Turkish label and
 * FormatNum for the old and new values. Pressing Escape or the close button closes the window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using MelsaFen.Data.utils;
using MelsaFen.utils;

namespace MelsaFen.Component.StockPages
{
    public partial class WpfProductValueHistoryWindow : Window
    {
        public WpfProductValueHistoryWindow(string barcode, string productName, bool priceChangesOnly = false)
        {
            InitializeComponent();
            WpfToolWindowTheme.Prepare(this, true);
            // Fitting to the work area is deferred to the Loaded event rather than done in the
            // constructor.
            Loaded += delegate {
                WpfWindowPlacementHelper.FitToWorkArea(this, 0.92, 0.88, 980, 720);
            };

            // A null barcode becomes an empty string, and the trimmed value is used both in the
            // header and for the database lookup.
            string b = (barcode ?? "").Trim();
            Title = priceChangesOnly ? "Ürün fiyat geçmişi" : "Ürün geçmişi";
            txtHeader.Text = string.IsNullOrEmpty(productName)
                ? "Barkod: " + b
                : productName.Trim() + "  ·  " + b;
            if (priceChangesOnly)
            {
                txtHeader.Text += "  —  sadece fiyat kayıtları";
            }

            var dbOps = new DBOperations();
            List<BARCODEVALUEHISTORY> raw = dbOps.ProductBarcodeValueHistoryAll(b);
            if (priceChangesOnly)
            {
                // Keeps only the price-related type codes, so changes such as name, category or
                // stock quantity (6 and 15) are dropped.
                raw = raw.Where(delegate(BARCODEVALUEHISTORY h) {
                    return IsPriceHistoryType(h.TYPE);
                }).ToList();
            }
            // The count is checked after filtering, so in price-only mode this note also appears
            // when a product has history but none of it is price-related.
            if (raw.Count == 0)
            {
                txtHeader.Text += "  —  Bu barkod için geçmiş kaydı yok (yeni ürün veya tablo boş olabilir).";
            }

            // The list is built once here; the grid gets a finished list of display rows rather
            // than the database entities.
            gridHistory.ItemsSource = raw.Select(MapRow).ToList();
        }

        /// <summary>
        /// Codes 3, 9, 12–14 and 16–22 count as price records, including the bulk-increase codes 20
        /// and 21. A new price code must be added here as well as in DescribeType.
        /// </summary>
        private static bool IsPriceHistoryType(short type)
        {
            switch (type)
            {
                case 3:
                case 9:
                case 12:
                case 13:
                case 14:
                case 16:
                case 17:
                case 18:
                case 19:
                case 20:
                case 21:
                case 22:
                    return true;
                default:
                    return false;
            }
        }

        private static string FormatNum(double? v)
        {
            if (!v.HasValue)
                return "—";
            // Keeps up to four decimals, drops trailing zeros and uses the Turkish comma, so 12.5
            // prints as "12,5" and 3.0 as "3".
            return v.Value.ToString("0.####", System.Globalization.CultureInfo.GetCultureInfo("tr-TR"));
        }

        private static HistoryRowViewModel MapRow(BARCODEVALUEHISTORY h)
        {
            string who = "";
            // Any exception while reading the related user is swallowed and leaves the name empty,
            // which is then shown as a dash.
            try
            {
                if (h.USER != null && !string.IsNullOrEmpty(h.USER.USERNAME))
                    who = h.USER.USERNAME.Trim();
            }
            catch { }
            return new HistoryRowViewModel
            {
                DateDisplay = h.DATE.ToString("dd.MM.yyyy HH:mm:ss", System.Globalization.CultureInfo.GetCultureInfo("tr-TR")),
                TypeDescription = DescribeType(h.TYPE),
                OldDisplay = FormatNum(h.OLDVALUE),
                NewDisplay = FormatNum(h.NEWVALUE),
                UserName = string.IsNullOrEmpty(who) ? "—" : who
            };
        }

        /// <summary>
        /// Several codes share a label (3 and 14, 6 and 15, 9 and 16). An unlisted code still gets
        /// a row, for example 23 becomes "Kayıt (23)".
        /// </summary>
        private static string DescribeType(short type)
        {
            switch (type)
            {
                case 1:
                    return "Barkod";
                case 2:
                    return "Ürün adı";
                case 3:
                case 14:
                    return "Satış fiyatı";
                case 4:
                    return "Kategori";
                case 5:
                    return "Alt kategori";
                case 6:
                case 15:
                    return "Miktar / stok";
                case 7:
                    return "Marka";
                case 8:
                    return "KDV";
                case 9:
                case 16:
                    return "Alış fiyatı";
                case 10:
                    return "Birim";
                case 11:
                    return "Kritik stok";
                case 12:
                    return "Satış fiyatı 2";
                case 13:
                    return "Satış fiyatı (sunucu)";
                case 17:
                    return "Satış fiyatı 3";
                case 18:
                    return "Satış fiyatı 4";
                case 19:
                    return "Satış fiyatı 5";
                case 20:
                    return "Toplu zam — alış";
                case 21:
                    return "Toplu zam — satış";
                case 22:
                    return "Online satış fiyatı";
                default:
                    return "Kayıt (" + type + ")";
            }
        }

        /// <summary>
        /// Grid row model whose properties are all preformatted text, so the grid does no
        /// formatting of its own.
        /// </summary>
        public class HistoryRowViewModel
        {
            public string DateDisplay { get; set; }
            public string TypeDescription { get; set; }
            public string OldDisplay { get; set; }
            public string NewDisplay { get; set; }
            public string UserName { get; set; }
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Escape closes the window and is marked handled; every other key goes to the base
            // handler.
            if (e.Key == Key.Escape)
            {
                Close();
                e.Handled = true;
                return;
            }
            base.OnKeyDown(e);
        }
    }
}
