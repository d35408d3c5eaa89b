/*
 * A cash-entry dialog that keeps a running total. Denomination tiles and the custom amount box all
 * add to the total through increaseTotal, which also records the addition for a one-step undo.
 * Enter, Ctrl+Z, Escape and F1 go through the form's KeyDown handler to the same handlers the
 * buttons use. Confirming closes the form only when the total is positive. Cancelling zeroes the
 * total and the public totalAmountlabel1 before closing, so that label holds the confirmed total
 * as text.
 */
using System;
using System.Windows.Forms;
using MelsaFen.utils;
using MelsaFen.utils.GardatixMessageBox;

namespace MelsaFen.Component.SalesPages
{
    public partial class AddCashPage : MetroFramework.Forms.MetroForm
    {
        Formatter formatter = new Formatter();
        /// <summary>
        /// Running sum of all additions, starting at 0; cancel resets it to 0.
        /// </summary>
        double totalAmount;
        /// <summary>
        /// Only the most recent addition is kept. Undo subtracts it and then sets it to 0, so a
        /// second undo does nothing: add 50 and 20 for 70, undo gives 50, undo again stays 50.
        /// </summary>
        double lastAmount;
        string choosenLanguage = TranslateHelper.choosenLanguage;

        public AddCashPage()
        {
            InitializeComponent();
            PageConfigurationHelper.SetDefaultConfigs(this, false, true);

            // For Arabic the currency symbol button is hidden entirely, so the Load handler's
            // image choice has no visible effect.
            if (choosenLanguage == "AR")
            {
                remainderPageButton.Visible = false;
            }

            // Lets the form's KeyDown see keys before the focused text box, so the shortcuts work
            // while typing a custom amount.
            KeyPreview = true;
        }

        private void AddCashPage_Load(object sender, EventArgs e)
        {
            PageConfigurationHelper.AddMacStyleButtons(this);
            customAmountTextBox.Focus();
            TranslateHelper.Translate(Controls, this);
            TranslateHelper.Translate(metroPanel1.Controls, null);

            if (choosenLanguage == "EN")
            {
                remainderPageButton.Image = Properties.Resources.euro;
            }
            else
            {
                remainderPageButton.Image = Properties.Resources.turkishlira;
            }
        }

        private void addCashButton_Click(object sender, EventArgs e)
        {
            // A total of 0, from nothing added or everything undone, shows a warning and keeps the
            // form open.
            if (totalAmount > 0)
            {
                Close();
            }
            else
            {
                GardatixMessageBox.Show(this, "\n\n" + string.Format(TranslateHelper.checkAndTranslate("Miktar girilmemiş! Lütfen eklemek istediğiniz para miktarını giriniz veya üstüne tıklayınız."), new object[] { }), string.Format(TranslateHelper.checkAndTranslate("Uyarı!"), new object[] { }), MessageBoxButtons.OK, MessageBoxIcon.Exclamation, true);
                customAmountTextBox.Focus();
            }
        }

        private void add5Button_Click(object sender, EventArgs e)
        {
            increaseTotal(5);
        }

        private void add10Button_Click(object sender, EventArgs e)
        {
            increaseTotal(10);
        }

        private void add20Button_Click(object sender, EventArgs e)
        {
            increaseTotal(20);
        }

        private void add30Button_Click(object sender, EventArgs e)
        {
            increaseTotal(30);
        }

        private void add40Button_Click(object sender, EventArgs e)
        {
            increaseTotal(40);
        }

        private void add50Button_Click(object sender, EventArgs e)
        {
            increaseTotal(50);
        }

        private void add60Button_Click(object sender, EventArgs e)
        {
            increaseTotal(60);
        }

        private void add70Button_Click(object sender, EventArgs e)
        {
            increaseTotal(70);
        }

        private void add80Button_Click(object sender, EventArgs e)
        {
            increaseTotal(80);
        }

        private void add90Button_Click(object sender, EventArgs e)
        {
            increaseTotal(90);
        }

        private void add100Button_Click(object sender, EventArgs e)
        {
            increaseTotal(100);
        }

        private void add200Button_Click(object sender, EventArgs e)
        {
            increaseTotal(200);
        }
        /// <summary>
        /// Shared by every add path. It remembers the amount for undo and shows the total with two
        /// decimals, so 5 then 10.5 displays "15.50".
        /// </summary>
        private void increaseTotal(double amount)
        {
            lastAmount = amount;
            totalAmount += amount;
            totalAmountlabel1.Text = totalAmount.ToString("0.00");
        }

        private void addAmountButton_Click(object sender, EventArgs e)
        {
            // An empty box adds nothing but still gets focus back. Otherwise the text is converted
            // by formatter.formatCurrency and the box is cleared for the next entry.
            if (!customAmountTextBox.Text.Equals(""))
            {
                increaseTotal(formatter.formatCurrency(customAmountTextBox.Text));
                customAmountTextBox.Clear();
            }

            customAmountTextBox.Focus();
        }

        private void undoButton_Click(object sender, EventArgs e)
        {
            totalAmount -= lastAmount;
            lastAmount = 0;
            totalAmountlabel1.Text = totalAmount.ToString("0.00");
        }

        private void customAmountTextBox_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Blocks everything except control keys (such as Backspace), digits and the two
            // decimal separators.
            if (!char.IsControl(e.KeyChar) && !char.IsDigit(e.KeyChar) && e.KeyChar != '.' && e.KeyChar != ',')
            {
                e.Handled = true;
            }

            if (e.KeyChar == '.' || e.KeyChar == ',')
            {
                // Only one separator of either kind is allowed: with "12," already typed, a '.' is
                // rejected.
                if (((MetroFramework.Controls.MetroTextBox)sender).Text.IndexOf('.') > -1 ||
                      ((MetroFramework.Controls.MetroTextBox)sender).Text.IndexOf(',') > -1)
                {
                    e.Handled = true;
                }
            }
        }

        private void AddCashPage_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter confirms directly. A custom amount still in the box is not added unless F1 or
            // the Ekle button was used first.
            if (e.KeyCode == Keys.Enter)
            {
                addCashButton_Click(sender, e);
            }
            else if (e.KeyCode == Keys.Z && e.Control)
            {
                undoButton_Click(sender, e);
            }
            else if (e.KeyCode == Keys.Escape)
            {
                btnCancel1_Click(sender, e);
            }
            else if (e.KeyCode == Keys.F1)
            {
                addAmountButton_Click(sender, e);
            }
        }

        private void btnCancel1_Click(object sender, EventArgs e)
        {
            // Zeroed before closing so a cancelled page leaves both the field and the label at
            // zero.
            totalAmount = 0;
            totalAmountlabel1.Text = "0.00";
            Close();
        }
    }
}
