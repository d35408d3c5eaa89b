/*
 * Dialog that edits one price-increase rule for basket products. The constructor prefills a sales
 * amount and a buying amount, the TL or percent choice for each, and a rounding choice. On a valid
 * edit, editRowButton_Click passes all values back through the BasketProductUpdate instance's
 * UpdateBasketPriceRule and closes. The KeyPress handlers limit both amount boxes to digits and a
 * single decimal separator. Cancel or Escape closes the dialog without passing anything back.
 */
using MetroFramework.Controls;
using MetroFramework.Forms;
using System;
using System.Windows.Forms;
using MelsaFen.utils;
using MelsaFen.utils.GardatixMessageBox;

namespace MelsaFen.Component.ProductUpdate {
    public partial class BasketProductEditRule : MetroForm {
        /// <summary>
        /// Caller's update screen; it receives the rule only when editRowButton_Click accepts the
        /// input.
        /// </summary>
        private BasketProductUpdate _basketProductUpdate;

        /// <summary>
        /// Each argument sets one control. selectRoundIndex selects an item in priceRound, which
        /// has two entries (0 and 1).
        /// </summary>
        public BasketProductEditRule(string salesPrice, bool salesPricePercent, bool salesPriceUnit, string buyingPrice, bool buyingPricePercent, bool buyimgPriceUnit, int selectRoundIndex, BasketProductUpdate basketProductUpdate) {
            InitializeComponent();
            PageConfigurationHelper.SetDefaultConfigs(this, true, true);
            salesPriceOrPercentTextBox.Text = salesPrice;
            salesPercentmetroRadioButton.Checked = salesPricePercent;
            salesUnitMetroRadioButton.Checked = salesPriceUnit;
            buyingPriceOrPercentTextBox.Text = buyingPrice;
            buyingPercentmetroRadioButton.Checked = buyingPricePercent;
            buyingUnitMetroRadioButton.Checked = buyimgPriceUnit;
            priceRound.SelectedIndex = selectRoundIndex;
            _basketProductUpdate = basketProductUpdate;
            salesPriceOrPercentTextBox.Focus();
        }

        /// <summary>
        /// KeyPreview lets the form's KeyDown see Escape even while a child control has focus.
        /// </summary>
        private void BasketProductEditRule_Load(object sender, EventArgs e) {
            TranslateHelper.Translate(groupBox1.Controls);
            TranslateHelper.Translate(groupBox2.Controls);
            TranslateHelper.Translate(metroPanel1.Controls);
            TranslateHelper.Translate(panel2.Controls);
            this.KeyPreview = true;
        }

        private void editRowButton_Click(object sender, EventArgs e) {
            // && binds tighter than ||, so the rounding check stands alone and is always required.
            // A side is complete when its text is non-empty and one of its radio buttons is
            // checked. The warning shows only if both sides are incomplete. Example: sales "10"
            // with percent checked and buying left empty passes.
            if ((salesPriceOrPercentTextBox.Text.Equals("") || (!salesPercentmetroRadioButton.Checked && !salesUnitMetroRadioButton.Checked)) && (buyingPriceOrPercentTextBox.Text.Equals("") || (!buyingPercentmetroRadioButton.Checked && !buyingUnitMetroRadioButton.Checked)) || priceRound.Text.Equals("")) {
                GardatixMessageBox.Show(this, "\n\n" + string.Format(TranslateHelper.checkAndTranslate("Fiyat arttırma için gerekli bilgileri giriniz.")), TranslateHelper.checkAndTranslate("Uyarı!"), MessageBoxButtons.OK, MessageBoxIcon.Exclamation, true);
            } else {
                // Both texts are trimmed. An incomplete side is still passed on, so the receiver
                // gets its empty text or unchecked flags as they are.
                _basketProductUpdate.UpdateBasketPriceRule(salesPriceOrPercentTextBox.Text.Trim(), salesPercentmetroRadioButton.Checked, salesUnitMetroRadioButton.Checked, buyingPriceOrPercentTextBox.Text.Trim(), buyingPercentmetroRadioButton.Checked, buyingUnitMetroRadioButton.Checked, priceRound.SelectedIndex);
                this.Close();
            }
        }

        /// <summary>
        /// Control keys pass. Any other key that is not a digit, '.' or ',' is dropped. A separator
        /// is also dropped if the text already holds either one, so "12.5" cannot become "12.5,".
        /// </summary>
        private void salesPriceOrPercentTextBox_KeyPress(object sender, KeyPressEventArgs e) {
            if (!char.IsControl(e.KeyChar) && !char.IsDigit(e.KeyChar) && (e.KeyChar != '.' && e.KeyChar != ',')) {
                e.Handled = true;
            }

            if (e.KeyChar == '.' || e.KeyChar == ',') {
                if ((sender as MetroTextBox).Text.IndexOf('.') > -1 || (sender as MetroTextBox).Text.IndexOf(',') > -1) {
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Same filter as the sales box.
        /// </summary>
        private void buyingPriceOrPercentTextBox_KeyPress(object sender, KeyPressEventArgs e) {
            if (!char.IsControl(e.KeyChar) && !char.IsDigit(e.KeyChar) && (e.KeyChar != '.' && e.KeyChar != ',')) {
                e.Handled = true;
            }

            if (e.KeyChar == '.' || e.KeyChar == ',') {
                if ((sender as MetroTextBox).Text.IndexOf('.') > -1 || (sender as MetroTextBox).Text.IndexOf(',') > -1) {
                    e.Handled = true;
                }
            }
        }

        private void cancelButton_Click(object sender, EventArgs e) {
            this.Close();
        }

        /// <summary>
        /// Escape acts like cancelButton: it closes without saving.
        /// </summary>
        private void BasketProductEditRule_KeyDown(object sender, KeyEventArgs e) {
            if (e.KeyCode == Keys.Escape) {
                this.Close();
            }
        }
    }
}
