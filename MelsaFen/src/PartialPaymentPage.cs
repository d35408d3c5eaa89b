/*
 * Collects a sale's total split across cash, credit card and, on the second tab, an on-credit
 * amount, and turns a valid split into PAYMENTHISTORY records for the caller. The total comes in
 * through the constructor. The three amount boxes' TextChanged handlers feed into each other: each
 * writes the remainder into the next box and shows or hides warningLabel when the entries exceed
 * the total. completeSalesBtn_Click checks the entries, fills ph under one new transaction id,
 * sets DialogResult to OK and closes; PaymentHistory then hands those records out. Switching tabs
 * resizes the form, shows or hides the on-credit row and empties all three boxes.
 */
using MetroFramework.Forms;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using MelsaFen.utils;
using MelsaFen.Component.SaleOnCreditPages;
using MelsaFen.Data.utils;
using GardatixMessageBox = MelsaFen.utils.GardatixMessageBox;

namespace MelsaFen
{
    public partial class PartialPaymentPage : MetroForm
    {
        /// <summary>
        /// The sale total passed in by the caller; every remainder, warning and final check is
        /// measured against it.
        /// </summary>
        private double totalprice;
        DBOperations dbo = new DBOperations();
        /// <summary>
        /// Stays empty until completeSalesBtn_Click succeeds; records are added only just before
        /// the dialog closes with OK.
        /// </summary>
        List<PAYMENTHISTORY> ph = new List<PAYMENTHISTORY>();
        /// <summary>
        /// Parses the boxes' text into doubles for every check and remainder below.
        /// </summary>
        Formatter f = new Formatter();

        public PartialPaymentPage(double totalprice)
        {
            InitializeComponent();
            PageConfigurationHelper.SetDefaultConfigs(this, true, true);
            KeyPreview = true;
            this.totalprice = totalprice;
    }

        /// <summary>
        /// Returns the field itself, so the caller sees the records added on completion.
        /// </summary>
        public List<PAYMENTHISTORY> PaymentHistory()
        {
            return ph;
        }

        private void completeSalesBtn_Click(object sender, EventArgs e)
        {
            // An empty box counts as 0, so leaving one method blank is allowed.
            double cashValue = cashOrOnCreditTextBox.Text == "" ? 0 : f.formatCurrency(cashOrOnCreditTextBox.Text);
            double cardValue = creditCardTextBox.Text == "" ? 0 : f.formatCurrency(creditCardTextBox.Text);
            double onCreditValue = onCreditTextBox.Text == "" ? 0 : f.formatCurrency(onCreditTextBox.Text);
            // On the first tab the on-credit box is left out of the sum, so only cash and card
            // must add up to the total there.
            double inputtedMoneyValue = metroTabControl1.SelectedIndex == 0 ? cashValue + cardValue : cashValue + cardValue + onCreditValue;
            if (cashValue < 0 || cardValue < 0 || onCreditValue < 0)
            {
                GardatixMessageBox.GardatixMessageBox.Show(this, "\n\n" + TranslateHelper.checkAndTranslate("Girilen tutarlar negatif olamaz!"), TranslateHelper.checkAndTranslate("Uyarı!"), MessageBoxButtons.OK, MessageBoxIcon.Warning, true);
                cashOrOnCreditTextBox.Focus();
                return;
            }


            // At least two of the three amounts must be positive. For example, 100 in cash alone
            // is refused with the two-methods message.
            if ((cashValue > 0 && cardValue > 0) || (cashValue > 0 && onCreditValue > 0) || (cardValue > 0 && onCreditValue > 0))
            {
                // The sum must match the total to the cent. Otherwise the greater or smaller warning
                // is shown and the dialog stays open.
                if (Math.Round(inputtedMoneyValue, 2) == Math.Round(totalprice, 2))
                {
                    // One id is shared by every record written for this sale.
                    long transactionId = dbo.NewTransactionId();
                    // A second-tab split with no on-credit amount also lands here. Example: total
                    // 100 with cash 60 and card 40 gives a TYPE 0 record of 60 and a TYPE 1 record
                    // of 40.
                    if (metroTabControl1.SelectedIndex == 0 || onCreditValue <= 0)
                    {
                        if (cashValue > 0)
                        {
                            PAYMENTHISTORY p1 = new PAYMENTHISTORY();
                            p1.TRANSACTIONID = transactionId;
                            p1.TYPE = 0;
                            p1.VALUE = cashValue;
                            ph.Add(p1);
                        }
                        if (cardValue > 0)
                        {
                            PAYMENTHISTORY p2 = new PAYMENTHISTORY();
                            p2.TRANSACTIONID = transactionId;
                            p2.TYPE = 1;
                            p2.VALUE = cardValue;
                            ph.Add(p2);
                        }
                    }
                    else if (metroTabControl1.SelectedIndex == 1 && onCreditValue > 0)
                    {
                        // If the on-credit dialog is not confirmed, the method returns before any
                        // record is added, and the form stays open with its entries.
                        bool? result = WpfOnCreditAddWindow.ShowDialogFromWinForms(this, totalprice);
                        if (result != true)
                        {
                            return;
                        }

                        // A single TYPE 3 record carries the whole total, not just the on-credit
                        // share; the cash and card parts go to the account history below instead.
                        PAYMENTHISTORY p3 = new PAYMENTHISTORY();
                        p3.TRANSACTIONID = transactionId;
                        p3.TYPE = 3;
                        p3.VALUE = totalprice;
                        ph.Add(p3);

                        // Example: total 100 with cash 30, card 20 and on-credit 50 gives one TYPE
                        // 3 record of 100 and two account entries of -30 and -20, passing 0 for
                        // cash and 1 for card.
                        int accountId = dbo.GetLastAccountForOnSales();
                        if (cashValue > 0)
                        {
                            dbo.AddAccountHistory(accountId, DateTime.Now, (byte)2, 0, -cashValue, "", -1, -1);
                        }
                        if (cardValue > 0)
                        {
                            dbo.AddAccountHistory(accountId, DateTime.Now, (byte)2, 1,-cardValue , "", -1, -1);
                        }
                    }


                    // An OK result is what signals to the caller that ph now holds the records.
                    DialogResult = DialogResult.OK;
                    Close();
                }
                else if (inputtedMoneyValue > totalprice)
                {
                    GardatixMessageBox.GardatixMessageBox.Show(this, "\n\n" + string.Format(TranslateHelper.checkAndTranslate("Girilen ödeme miktarları toplamı, satışın toplam tutarından büyük olamaz!")), string.Format(TranslateHelper.checkAndTranslate("Uyarı!")), MessageBoxButtons.OK, MessageBoxIcon.Warning, true);
                    cashOrOnCreditTextBox.Focus();
                }
                else if (inputtedMoneyValue < totalprice)
                {
                    GardatixMessageBox.GardatixMessageBox.Show(this, "\n\n" + string.Format(TranslateHelper.checkAndTranslate("Girilen ödeme miktarları toplamı, satışın toplam tutarından küçük olamaz!")), string.Format(TranslateHelper.checkAndTranslate("Uyarı!")), MessageBoxButtons.OK, MessageBoxIcon.Warning, true);
                    cashOrOnCreditTextBox.Focus();
                }
            }
            else
            {
                GardatixMessageBox.GardatixMessageBox.Show(this, "\n\n" + string.Format(TranslateHelper.checkAndTranslate("Parçalı Ödeme Sistemini kullanabilmek için, en az 2 farklı ödeme yöntemi ile ödeme girişi yapmış olmanız gerekmektedir.")), string.Format(TranslateHelper.checkAndTranslate("Uyarı!")), MessageBoxButtons.OK, MessageBoxIcon.Warning, true);
                cashOrOnCreditTextBox.Focus();
            }
        }

        private void CurrencyTextBox_KeyPress(object sender, KeyPressEventArgs e)
        {
            // This first filter lets through only digits, '.', ',' and control keys.
            if (!Char.IsControl(e.KeyChar) && !Char.IsDigit(e.KeyChar) && e.KeyChar != '.' && e.KeyChar != ',')
            {
                e.Handled = true;
            }

            if (e.KeyChar == '.' || e.KeyChar == ',')
            {
                // A second separator is refused whether or not it matches the first, so "12,5"
                // also blocks a following '.'.
                if ((sender as MetroFramework.Controls.MetroTextBox).Text.IndexOf('.') > -1 || (sender as MetroFramework.Controls.MetroTextBox).Text.IndexOf(',') > -1)
                {
                    e.Handled = true;
                }
            }

            // Once the box holds 7 characters, every key except Backspace is refused, including
            // other control keys. For example, after "1234,56" the user can only delete.
            if (e.KeyChar != Convert.ToChar(Keys.Back))
            {
                if ((sender as MetroFramework.Controls.MetroTextBox).Text.Length > 6)
                {
                    e.Handled = true;
                }
            }
        }

        private void metroTabControl1_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The first tab shrinks the form to 273 pixels high and raises the button into the
            // space left by the hidden on-credit row.
            if (metroTabControl1.SelectedIndex == 0)
            {
                this.Size = new Size(462, 273);

                completeSalesBtn.Location = new Point(240, 219);

                metroLabel6.Visible = false;
                metroLabel4.Visible = false;
                onCreditTextBox.Visible = false;

                // Both tabs empty all three boxes, so a split entered in one layout is not carried
                // into the other.
                cashOrOnCreditTextBox.Text = "";
                creditCardTextBox.Text = "";
                onCreditTextBox.Text = "";
            }
            else if (metroTabControl1.SelectedIndex == 1)
            {
                this.Size = new Size(462, 350);

                completeSalesBtn.Location = new Point(240, 285);

                metroLabel6.Visible = true;
                metroLabel4.Visible = true;
                onCreditTextBox.Visible = true;

                cashOrOnCreditTextBox.Text = "";
                creditCardTextBox.Text = "";
                onCreditTextBox.Text = "";
            }
        }

        private void PartialPaymentPage_Load(object sender, EventArgs e)
        {
            // Starts in the compact first-tab layout, because the designer sizes the form with the
            // on-credit row showing.
            this.Size = new Size(462, 273);

            completeSalesBtn.Location = new Point(240, 219);

            metroLabel6.Visible = false;
            metroLabel4.Visible = false;
            onCreditTextBox.Visible = false;

            // The tab pages sit inside metroTabControl1, so their captions need this second call.
            TranslateHelper.Translate(Controls, null);
            TranslateHelper.Translate(metroTabControl1.Controls, null);
        }

        private void ShowWarning()
        {
            warningLabel.ForeColor = Color.Red;
            warningLabel.Visible = true;
            // The total is shown with two decimals, e.g. 100 appears as "100.00".
            warningLabel.Text = string.Format(TranslateHelper.checkAndTranslate("Toplam, {0} TL 'den büyük olamaz."), totalprice.ToString("0.00"));
        }

        private void HideWarning()
        {
            warningLabel.ForeColor = Color.Black;
            warningLabel.Visible = false;
        }

        private void cashOrOnCreditTextBox_TextChanged(object sender, EventArgs e)
        {
            // Emptying the cash box empties the other two boxes as well.
            if (cashOrOnCreditTextBox.Text.Equals(""))
            {
                cashOrOnCreditTextBox.Text = "";
                creditCardTextBox.Text = "";
                onCreditTextBox.Text = "";
            }
            else if (!cashOrOnCreditTextBox.Text.Equals(""))
            {
                HideWarning();
                // A cash amount above the total clears the card box and shows the warning.
                if (f.formatCurrency(cashOrOnCreditTextBox.Text) > totalprice)
                {
                    creditCardTextBox.Text = "";
                    ShowWarning();
                }
            }
            else
            {
                HideWarning();
            }

            if (!cashOrOnCreditTextBox.Text.Equals(""))
            {
                // Example with total 100 and cash "60": on the first tab the card box becomes
                // "40.00"; on the second, the card box is emptied and the on-credit box gets
                // "40.00". Cash 120 gives dif -20, which empties the card box and shows the
                // warning.
                double dif = totalprice - f.formatCurrency(cashOrOnCreditTextBox.Text);
                if (metroTabControl1.SelectedIndex != 0 && dif >= 0)
                {
                    // The card box is cleared before the remainder is written because clearing it
                    // runs creditCardTextBox_TextChanged, which empties the on-credit box; in the
                    // reverse order the remainder would be wiped.
                    creditCardTextBox.Text = "";
                    onCreditTextBox.Text = dif.ToString("0.00");
                }
                else if (metroTabControl1.SelectedIndex == 0 && dif >= 0)
                {
                    // Writing here runs creditCardTextBox_TextChanged, which turns an exact "0.00"
                    // remainder into an empty box.
                    creditCardTextBox.Text = dif.ToString("0.00");
                }
                else
                {
                    creditCardTextBox.Text = "";
                    ShowWarning();
                }
            }
        }

        private void creditCardTextBox_TextChanged(object sender, EventArgs e)
        {
            // The on-credit box is emptied first so the remainder below is always rebuilt from
            // cash and card. Emptying it also runs onCreditTextBox_TextChanged, which hides the
            // warning.
            onCreditTextBox.Text = "";
            // Because the on-credit box was just emptied, this sum covers only the newly entered
            // cash and card amounts.
            double sum = f.formatCurrency(onCreditTextBox.Text) + f.formatCurrency(cashOrOnCreditTextBox.Text) + f.formatCurrency(creditCardTextBox.Text);

            if (creditCardTextBox.Text.Equals(""))
            {
                creditCardTextBox.Text = "";
                onCreditTextBox.Text = "";
            }
            else if (!creditCardTextBox.Text.Equals(""))
            {
                if (sum > totalprice)
                {
                    onCreditTextBox.Text = "";
                    ShowWarning();
                }
                else
                {
                    HideWarning();
                }
            }
            else
            {
                HideWarning();
            }

            // Only the second tab gets a remainder here. Example: total 100, cash 30 and card 20
            // put "50.00" into the on-credit box.
            if (metroTabControl1.SelectedIndex != 0)
            {
                if (!creditCardTextBox.Text.Equals("") && !creditCardTextBox.Text.Equals(""))
                {
                    double dif = totalprice - f.formatCurrency(cashOrOnCreditTextBox.Text) - f.formatCurrency(creditCardTextBox.Text);

                    if (dif >= 0)
                    {
                        onCreditTextBox.Text = dif.ToString("0.00");
                    }
                    else if (sum > totalprice)
                    {
                        onCreditTextBox.Text = "";
                    }
                }
            }
            // A zero remainder is shown as an empty box rather than "0.00".
            if (creditCardTextBox.Text == "0.00") creditCardTextBox.Text = "";

        }

        private void onCreditTextBox_TextChanged(object sender, EventArgs e)
        {
            // The warning is raised only on the second tab, when the on-credit amount alone or all
            // three amounts together exceed the total; an empty box or the first tab hides it.
            if (!onCreditTextBox.Text.Equals("") && metroTabControl1.SelectedIndex != 0)
            {
                double sum = f.formatCurrency(onCreditTextBox.Text) + f.formatCurrency(cashOrOnCreditTextBox.Text) + f.formatCurrency(creditCardTextBox.Text);

                if (f.formatCurrency(onCreditTextBox.Text) > totalprice || sum > totalprice)
                {
                    ShowWarning();
                }
            }
            else
            {
                HideWarning();
            }
            // For example, cash 60 and card 40 of a total of 100 leave a "0.00" remainder here,
            // which becomes an empty box.
            if (onCreditTextBox.Text == "0.00") onCreditTextBox.Text = "";   
        }
    }
}
