/*
 * A dialog for editing one product's sales price. The constructor fills the read-only name and
 * barcode boxes and the price box, and keeps the starting price and the owning
 * OnlineProductUpdate. While the user types, the price box's key filter limits input to digits and
 * one separator. On confirm, the typed price is checked and passed to the owner's
 * UpdateSelectedStockListItem before the dialog closes; Cancel closes without calling the owner.
 */
using MetroFramework.Controls;
using MetroFramework.Forms;
using System;
using System.ComponentModel;
using System.Windows.Forms;
using MelsaFen.Business;
using MelsaFen.Model;
using MelsaFen.utils;
using MelsaFen.utils.GardatixMessageBox;

namespace MelsaFen.Component.ProductUpdate
{
    public partial class OnlineProductUpdateEditItem : MetroForm
    {
        private OnlineProductUpdate _onlineProductUpdate;
        Formatter formatter = new Formatter();

        /// <summary>
        /// Holds the price as it was passed in, so the doubling check compares against the original
        /// suggestion even after the box is edited.
        /// </summary>
        String _salesPrice = "0";

        public OnlineProductUpdateEditItem(String name, String barcode, String salesPrice, OnlineProductUpdate onlineProductUpdate)
        {
            InitializeComponent();


            productNameTextBox.Text = name;

            barcodeTextBox.Text = barcode;

            newSalesPrice.Text = salesPrice;

            _onlineProductUpdate = onlineProductUpdate;
            _salesPrice = salesPrice;

        }
        private void editRowButton_Click(object sender, EventArgs e)
        {
            try
            {
                // A lone separator is refused before any parsing, and the click then does nothing.
                if (newSalesPrice.Text.Trim() == "." || newSalesPrice.Text.Trim() == ",")
                    return;

                if (formatter.formatCurrency(newSalesPrice.Text) == 0)
                    return;

                Double salesPriceAmount = Convert.ToDouble(_salesPrice);

                // Asks for confirmation when the new price is more than twice the original. For
                // example, original 10 and entered 25 gives 20 < 25, so the warning appears;
                // answering No leaves the dialog open.
                if ((salesPriceAmount * 2) < formatter.formatCurrency(newSalesPrice.Text))
                    if (GardatixMessageBox.Show(this, "\n\n" + string.Format(TranslateHelper.checkAndTranslate("Ürün için tavsiye edilen fiyata %100'den fazla artış yapılmaktadır. Onaylıyor musunuz?")), string.Format(TranslateHelper.checkAndTranslate("Uyarı!")), MessageBoxButtons.YesNo, MessageBoxIcon.Warning, false) == DialogResult.No)
                        return;


                _onlineProductUpdate.UpdateSelectedStockListItem(formatter.formatCurrency(newSalesPrice.Text));

                Close();

            }
            catch (Exception ex)
            {
                Logger.Error(":OnlineProductPriceUpdate:editRowButton_Click", ex.Message);
            }
        }

        private void newSalesPrice_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (!char.IsControl(e.KeyChar)
                          && !char.IsDigit(e.KeyChar)
                          && (e.KeyChar != '.') && (e.KeyChar != ','))
            {
                e.Handled = true;
            }

            if (e.KeyChar == '.' || e.KeyChar == ',')
            {
                // Only one separator of either kind is allowed, so with '.' present a ',' is
                // refused too.
                if (((sender as MetroTextBox).Text.IndexOf('.') > -1) || ((sender as MetroTextBox).Text.IndexOf(',') > -1))
                {
                    e.Handled = true;
                }
            }

            // Runs for every key, control keys included, so even Backspace at 8 characters clears
            // the box and shows the warning.
            if ((sender as MetroTextBox).Text.Length >= 8)
            {
                e.Handled = true;
                (sender as MetroTextBox).Text = "";
                GardatixMessageBox.Show(this, "\n\n" + string.Format(TranslateHelper.checkAndTranslate("Bu alana barkod okutmadığınızdan emin olunuz!")), string.Format(TranslateHelper.checkAndTranslate("Uyarı!")), MessageBoxButtons.OK, MessageBoxIcon.Warning, true);

                barcodeTextBox.Focus();
            }

        }

        private void cancelButton_Click(object sender, EventArgs e)
        {
            this.Close();
        }
    }
}
