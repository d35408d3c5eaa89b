using MetroFramework.Forms;
using System;
using System.Windows.Forms;
using MelsaFen.Component.ProductUpdate;
using MelsaFen.utils;

namespace MelsaFen.Component.ProductUpdate
{
    public partial class BasketProductEditItem : MetroForm
    {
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
            // The labels and tiles sit inside groupOfOptions and panel2, so each container's own
            // collection is passed too.
            TranslateHelper.Translate(this.Controls);
            TranslateHelper.Translate(this.groupOfOptions.Controls);
            TranslateHelper.Translate(panel2.Controls);
        }

        private void cancelButton_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void editRowButton_Click(object sender, EventArgs e)
        {
            // double.Parse reads the text in the current culture. An empty field or a lone
            // separator makes it throw, so the basket is not updated and Close is not reached.
            _basketProductUpdate.UpdateSelectedStockListItem(double.Parse(newBuyingPrice.Text.Trim()), double.Parse(newSalesPrice.Text.Trim()));
            this.Close();
        }

        private void newBuyingPrice_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Control characters pass so Backspace and similar editing keys still work; letters
            // and other symbols are dropped.
            if (!Char.IsControl(e.KeyChar) && !Char.IsDigit(e.KeyChar) && (e.KeyChar != '.' && e.KeyChar != ','))
            {
                e.Handled = true;
            }

            if (e.KeyChar == '.' || e.KeyChar == ',')
            {
                // Once either separator is present, both '.' and ',' are refused, so the field
                // holds at most one separator.
                if ((sender as MetroFramework.Controls.MetroTextBox).Text.IndexOf('.') > -1 || (sender as MetroFramework.Controls.MetroTextBox).Text.IndexOf(',') > -1)
                {
                    e.Handled = true;
                }
            }
        }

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
