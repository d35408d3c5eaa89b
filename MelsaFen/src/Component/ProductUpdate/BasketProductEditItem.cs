/*
 * A price-edit form for one basket row: the constructor fills the read-only barcode and the two
 * editable prices from the caller's strings and keeps the owning BasketProductUpdate. On load,
 * control texts go through TranslateHelper. Pressing edit parses both prices and hands them back
 * through UpdateSelectedStockListItem before closing, while the KeyPress handlers limit typing to
 * digits, control keys and one separator.
 */
using MetroFramework.Forms;
using System;
using System.Globalization;
using System.Windows.Forms;
using MelsaFen.Component.ProductUpdate;
using MelsaFen.utils;

namespace MelsaFen.Component.ProductUpdate
{
    public partial class BasketProductEditItem : MetroForm
    {
        /// <summary>
        /// Receives the edited prices; set only in the constructor.
        /// </summary>
        BasketProductUpdate _basketProductUpdate;
        public BasketProductEditItem(string barcode, string buyingPrice, string salesPrice,BasketProductUpdate basketProductUpdate)
        {
            InitializeComponent();
            PageConfigurationHelper.SetDefaultConfigs(this);
            barcodeTextBox.Text = barcode;
            newBuyingPrice.Text = buyingPrice;
            newSalesPrice.Text = salesPrice;
            _basketProductUpdate = basketProductUpdate;
        }

        private void BasketProductEditItem_Load(object sender, EventArgs e)
        {
            TranslateHelper.Translate(this.Controls);
            // Each container's child collection is passed in its own call.
            TranslateHelper.Translate(this.groupOfOptions.Controls);
            TranslateHelper.Translate(panel2.Controls);
        }

        private void cancelButton_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void editRowButton_Click(object sender, EventArgs e)
        {
            // The text is read in the current culture, with a single typed separator taken as the decimal one.
            // An empty field or a lone separator is refused, so the basket is not updated and Close is not reached.
            double buyingPrice, salesPrice;
            if (!TryParsePrice(newBuyingPrice.Text, out buyingPrice))
            {
                newBuyingPrice.Focus();
                return;
            }
            if (!TryParsePrice(newSalesPrice.Text, out salesPrice))
            {
                newSalesPrice.Focus();
                return;
            }
            // Arguments go in buying-then-sales order.
            _basketProductUpdate.UpdateSelectedStockListItem(buyingPrice, salesPrice);
            this.Close();
        }

        /// <summary>
        /// Returns false for empty or unparsable text. Under a culture whose decimal separator is a
        /// comma, "12.5" has one separator, becomes "12,5" and parses as 12.5.
        /// </summary>
        private static bool TryParsePrice(string text, out double value)
        {
            NumberFormatInfo format = CultureInfo.CurrentCulture.NumberFormat;
            string trimmed = text.Trim();
            // Splitting on both characters gives one more part than there are separators, so this
            // holds for zero or one separator.
            if (trimmed.Split('.', ',').Length - 1 <= 1)
            {
                string separator = format.NumberDecimalSeparator;
                trimmed = trimmed.Replace(".", separator).Replace(",", separator);
                return double.TryParse(trimmed, NumberStyles.Float, format, out value);
            }
            // Two or more separators can only come from text not typed through the KeyPress
            // filters, such as the constructor's values. The culture's group separator is then
            // allowed, so under that culture "1.234,5" reads as 1234.5.
            return double.TryParse(trimmed, NumberStyles.Float | NumberStyles.AllowThousands, format, out value);
        }

        private void newBuyingPrice_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Marking the key handled drops it from the box.
            if (!Char.IsControl(e.KeyChar) && !Char.IsDigit(e.KeyChar) && (e.KeyChar != '.' && e.KeyChar != ','))
            {
                e.Handled = true;
            }

            // Either separator is refused once the box already holds a '.' or ','.
            if (e.KeyChar == '.' || e.KeyChar == ',')
            {
                if ((sender as MetroFramework.Controls.MetroTextBox).Text.IndexOf('.') > -1 || (sender as MetroFramework.Controls.MetroTextBox).Text.IndexOf(',') > -1)
                {
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Same filtering rules as the buying-price handler.
        /// </summary>
        private void newSalesPrice_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (!Char.IsControl(e.KeyChar) && !Char.IsDigit(e.KeyChar) && (e.KeyChar != '.' && e.KeyChar != ','))
            {
                e.Handled = true;
            }

            if (e.KeyChar == '.' || e.KeyChar == ',')
            {
                if ((sender as MetroFramework.Controls.MetroTextBox).Text.IndexOf('.') > -1 || (sender as MetroFramework.Controls.MetroTextBox).Text.IndexOf(',') > -1)
                {
                    e.Handled = true;
                }
            }
        }
    }
}
