/*
 * Looks up a product's sales price by barcode in a small themed tool window and shows it with two
 * decimals. Pressing Enter in the barcode box runs the same search as the search button, and
 * Escape closes the window. Each search checks the barcode format, queries the database, then
 * shows either the price or a warning. The barcode box then gets focus again for the next entry.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MelsaFen.utils;

namespace MelsaFen.Component.SalesPages
{
    public partial class WpfSeePriceWindow : Window
    {
        public WpfSeePriceWindow()
        {
            InitializeComponent();
            WpfToolWindowTheme.Prepare(this);
            Loaded += (_, __) =>
            {
                // Deferred to Loaded so the window's actual size is known when it is fitted to the
                // screen work area.
                WpfWindowPlacementHelper.FitToWorkArea(this);
            };
            txtPrice.Text = (0).ToString("0.00");
            txtBarcode.Focus();
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                // Null sender and args are passed; btnClose_Click uses neither.
                btnClose_Click(null, null);
                e.Handled = true;
            }
        }

        private void txtBarcode_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                btnSearch_Click(null, null);
                e.Handled = true;
            }
        }

        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            DBOperations db = new DBOperations();
            string barcode = txtBarcode.Text.Trim();
            // The format check runs before the empty check, so an empty entry reaches the
            // missing-barcode message only if checkBarcode accepts it.
            if (BarcodeFiltering.checkBarcode((barcode)))
            {
                if (!String.IsNullOrEmpty(barcode))
                {
                    Data.utils.BARCODEDIMENSION p = db.GetProduct(barcode);
                    if (p != null)
                    {
                        txtPrice.Text = p.SALESPRICE.ToString("0.00");
                    }
                    else
                    {
                        // Resets the shown price so a previous product's price is not left on
                        // screen.
                        txtPrice.Text = "0.00";
                        ThemedMessageBox.Show(this, "Girmiş olduğunuz ürünün fiyatı sistemde kayıtlı değildir!",
                            "Uyarı", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    }

                    // Cleared and refocused on both the found and not-found paths so the next
                    // barcode can be scanned at once.
                    txtBarcode.Text = String.Empty;
                    txtBarcode.Focus();
                    return;
                }

                ThemedMessageBox.Show(this, "Ürün barkodu girilmemiş! Lütfen fiyatını sorgulamak istediğiniz ürünün barkod numarasını giriniz.", 
                    "Uyarı", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                txtBarcode.Focus();
                return;
            }

            ThemedMessageBox.Show(this, "Lütfen sadece ürün üzerindeki sayılardan oluşan barkodu okutunuz.", 
                "Uyarı", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            txtBarcode.Focus();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
