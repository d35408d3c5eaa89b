/*
 * Runs the return dialog, which has two modes chosen by the tab control: tab 0 returns a single
 * product by barcode and quantity, and tab 1 reverses a whole receipt by its transaction number.
 * The return button, and Enter through KeyDown, both go to btnReturnProduct1_Click. That handler
 * routes tab 0 to returnProduct, which goes through the cart, and tab 1 to returnTransaction.
 * returnTransaction reads the receipt's sales lines and payment history through dbo, writes
 * negated copies of them, and then notifies whichever device integration the ACTIVE_INTEGRATION
 * setting selects. The numericUpDownAmount box is shared by both modes: it holds the quantity on
 * tab 0 and the receipt number on tab 1.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Threading.Tasks;
using System.Net.Http;
using MetroFramework.Forms;
using MelsaFen.utils;
using MelsaFen.Data.utils;
using MetroFramework;
using GardatixMessageBox = MelsaFen.utils.GardatixMessageBox;


namespace MelsaFen
{
    public partial class ReturnProduct : MetroForm
    {
        /// <summary>
        /// Taken from the constructor and passed unchanged to cart.returnProduct when a single
        /// product is returned.
        /// </summary>
        int otherPrice;
        DBOperations dbo = new DBOperations();
        /// <summary>
        /// The product-return path uses this cart: AddToCart loads the scanned barcode, then
        /// returnProduct applies the quantity.
        /// </summary>
        utils.Cart cart = new utils.Cart();

        /// <summary>
        /// InitializeComponent has to run first, so that the controls exist before the default page
        /// settings and key handling are applied to them.
        /// </summary>
        public ReturnProduct(int otherPrice)
        {
            this.InitializeComponent();
            PageConfigurationHelper.SetDefaultConfigs(this);
            // With KeyPreview on, the form's KeyPress and KeyDown handlers see Escape and Enter
            // even while a text box has focus.
            this.KeyPreview = true;
            this.otherPrice = otherPrice;
        }

        /// <summary>
        /// Escape closes the dialog from any control without returning anything.
        /// </summary>
        private void ReturnProduct_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == (char)Keys.Escape)
            {
                this.Close();
            }
        }

        /// <summary>
        /// Resets the dialog to product mode each time it loads: tab 0 is selected, both boxes are
        /// cleared and the barcode box gets focus.
        /// </summary>
        private void returnProduct_Load(object sender, EventArgs e)
        {
            TranslateHelper.Translate(this.Controls);
            TranslateHelper.Translate(metroTabControl1.Controls);

            // Nineteen digits is the length of long.MaxValue (9223372036854775807), the widest
            // receipt number that Convert.ToInt64 in returnTransaction can accept.
            numericUpDownAmount.MaxLength = 19;

            this.BackColor = ColorTranslator.FromHtml("#0195AE");

            metroTabControl1.SelectedIndex = 0;
            txtreturnProduct.Text = "";
            numericUpDownAmount.Text = "";
            txtreturnProduct.Focus();
            PageConfigurationHelper.RecursiveRoundButtons(this);
        }

        private void btnCancel1_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Tab index 1 means receipt return and any other index means product return. The receipt
        /// path is awaited inside try/catch, so exceptions from returnTransaction end up as a
        /// message box here.
        /// </summary>
        private async void btnReturnProduct1_Click(object sender, EventArgs e)
        {
            if (metroTabControl1.SelectedIndex == 1)
            {
                try
                {
                    // Exceptions that reach this point include Convert.ToInt64 failures, for
                    // example nineteen 9s, which exceed long.MaxValue and throw OverflowException.
                    await returnTransaction();
                }
                catch (Exception ex)
                {
                    GardatixMessageBox.GardatixMessageBox.Show(this, ex.Message + "\n" + TranslateHelper.checkAndTranslate("Fiş iade edilemedi. Lütfen tekrar deneyiniz."), TranslateHelper.checkAndTranslate(string.Format("Uyarı!")), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
            }
            else
            {
                // The trimmed barcode has to pass BarcodeFiltering.checkBarcode. If it fails, the
                // user is asked to scan the numeric barcode and nothing is returned.
                if (BarcodeFiltering.checkBarcode(txtreturnProduct.Text.Trim()))
                {
                    string activeIntegration = dbo.GetSetting("ACTIVE_INTEGRATION");
                    int pInt = 0;
                    // A missing or non-numeric setting leaves pInt at 0, so no warning is shown.
                    // Any positive value counts as an active integration.
                    int.TryParse(activeIntegration, out pInt);
                    if (pInt > 0)
                    {
                        // This warning is informational only. After OK, the return still goes
                        // ahead locally, and the matching refund has to be done by hand on the
                        // device.
                        GardatixMessageBox.GardatixMessageBox.Show(this,
                                "⚠\uFE0F LÜTFEN DİKKAT!\n\nÜrün stoklarınıza eklenecektir.\nFakat sisteminizde Yazar Kasa (POS) kullanıldığı için Mali 'Gider Pusulası' kesilmesi ZORUNLUDUR.\n\nLütfen POS Cihazınız üzerinden İADE/İPTAL adımına girerek işlemi cihazdan da el ile gerçekleştiriniz.",
                                "Gider Pusulası Uyarısı",
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Asterisk);
                    }

                    // Runs synchronously. It either closes the form on success or leaves it open
                    // with an error message.
                    returnProduct();
                }
                else
                {
                    GardatixMessageBox.GardatixMessageBox.Show(this, "\n\n" + TranslateHelper.checkAndTranslate("Lütfen sadece ürün üzerindeki sayılardan oluşan barkodu okutunuz."), TranslateHelper.checkAndTranslate("Uyarı!"), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
            }
        }

        /// <summary>
        /// KeyData equals Keys.Enter only when no modifier key is held, so Shift+Enter or
        /// Ctrl+Enter does nothing here.
        /// </summary>
        private void ReturnProduct_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyData == Keys.Enter)
            {
                // The click handler is async void, so this call returns at its first incomplete
                // await and the receipt path carries on afterwards.
                btnReturnProduct1_Click(sender, e);
            }
        }

        /// <summary>
        /// Blocks typed characters other than digits and control keys such as Backspace. Decimal
        /// points are blocked too, so quantities arrive as whole numbers.
        /// </summary>
        private void NumericUpDownAmount_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (!char.IsControl(e.KeyChar)
                && !char.IsDigit(e.KeyChar))
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Needs both the barcode and the quantity. If either is empty, the barcode box is cleared
        /// and refocused. Any exception shows a message and closes the dialog.
        /// </summary>
        void returnProduct()
        {

            try
            {
                if (txtreturnProduct.Text.Trim() != "" && numericUpDownAmount.Text != "")
                {
                    // The barcode is upper-cased and trimmed before lookup. A false result is
                    // reported as an unknown barcode, and only the barcode box is cleared.
                    if (cart.AddToCart(this, txtreturnProduct.Text.ToUpper().Trim(), true, 0))
                    {
                        double soldAmount = Convert.ToDouble(numericUpDownAmount.Text);

                        // Quantities up to 999 are accepted. For example, 1000 is rejected and
                        // both boxes are cleared so the user starts over.
                        if (soldAmount < 1000)
                        {
                            // The form closes only after cart.returnProduct returns. If it throws,
                            // the catch below shows the error and also closes the form.
                            cart.returnProduct(soldAmount, otherPrice);
                            this.Close();
                        }
                        else
                        {
                            GardatixMessageBox.GardatixMessageBox.Show(this, "\n\n" + TranslateHelper.checkAndTranslate("Girmiş olduğunuz Adet Miktarı Çok Fazla!"), TranslateHelper.checkAndTranslate(string.Format("Uyarı!")), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                            txtreturnProduct.Text = string.Empty;
                            numericUpDownAmount.Text = string.Empty;
                            txtreturnProduct.Focus();
                        }
                    }
                    else
                    {
                        GardatixMessageBox.GardatixMessageBox.Show(this, "\n\n" + TranslateHelper.checkAndTranslate("Girmiş olduğunuz ürün barkodu bulunamadı!"), TranslateHelper.checkAndTranslate(string.Format("Uyarı!")), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        txtreturnProduct.Text = string.Empty;
                        txtreturnProduct.Focus();
                    }
                }
                else
                {
                    GardatixMessageBox.GardatixMessageBox.Show(this, "\n\n" + TranslateHelper.checkAndTranslate("Boş alanlar var! Lütfen boş alanları doldurunuz."), TranslateHelper.checkAndTranslate(string.Format("Uyarı!")), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    txtreturnProduct.Text = string.Empty;
                    txtreturnProduct.Focus();
                }
            }
            catch (Exception ex)
            {
                GardatixMessageBox.GardatixMessageBox.Show(this, ex.Message + "\n" + TranslateHelper.checkAndTranslate("Ürün iade edilemedi. Lütfen tekrar deneyiniz."), TranslateHelper.checkAndTranslate(string.Format("Uyarı!")), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                this.Close();
            }
        }

        /// <summary>
        /// Reverses every line of one receipt. The steps are: look it up by transaction id, check
        /// its payment types, ask for confirmation, write negated sales lines plus one payment row,
        /// then notify the active device integration.
        /// </summary>
        async Task returnTransaction()
        {
            if (numericUpDownAmount.Text.Trim() != "")
            {
                // The receipt number is read from numericUpDownAmount, because receipt mode reuses
                // that box.
                long transactionId = Convert.ToInt64(numericUpDownAmount.Text);
                List<SALESFACT> salesfacts = dbo.GetReturnedTransactionItems(transactionId);
                List<PAYMENTHISTORY> checkpaymentResult = dbo.GetPaymentHistory(transactionId);
                // Both flags start true and are cleared by payment types 2 and 3 respectively.
                // Together they decide which of the three outcomes below applies.
                bool paymentWithAccount = true;
                bool paymentWithCreditCard = true;

                // An empty list of sales lines means the transaction id matched nothing, and the
                // receipt is reported as not found.
                if (salesfacts.Count != 0)
                {
                    foreach (PAYMENTHISTORY result in checkpaymentResult)
                    {
                        if (result.TYPE == 2)
                        {
                            paymentWithAccount = false;
                        }
                        else if (result.TYPE == 3)
                        {
                            paymentWithCreditCard = false;
                        }
                    }

                    // salesfacts is known to be non-empty here, so salesfacts[0] is safe.
                    // ReturnedAccountCheck is given only the first line's barcode and the
                    // transaction id.
                    if (paymentWithAccount && dbo.ReturnedAccountCheck(salesfacts[0].BARCODE, transactionId))
                    {
                        // A receipt with a type 3 payment is refused as a whole and goes to the
                        // item-by-item message further down.
                        if (paymentWithCreditCard)
                        {
                            if (GardatixMessageBox.GardatixMessageBox.Show(this, TranslateHelper.checkAndTranslate("Bu fişteki tüm ürünleri iade etmek/iptal etmek istediğinize emin misiniz?"), TranslateHelper.checkAndTranslate("İptal Onayı"), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                            {
                                // Each reversal line copies the original's prices and KDV under
                                // the same transaction id, negates its quantity and stamps the
                                // current time.
                                List<SALESFACT> newSalesfacts = new List<SALESFACT>();
                                double totalSalesfactsPrice = 0;
                                foreach (SALESFACT item in salesfacts)
                                {
                                    SALESFACT salesfact = new SALESFACT();
                                    salesfact.TRANSACTIONID = transactionId;
                                    salesfact.BARCODE = item.BARCODE;
                                    salesfact.TIMESTAMP = DateTime.Now;
                                    salesfact.QUANTITY = -item.QUANTITY;
                                    salesfact.SALESPRICE = item.SALESPRICE;
                                    salesfact.BUYINGPRICE = item.BUYINGPRICE;
                                    salesfact.KDV = item.KDV;
                                    newSalesfacts.Add(salesfact);

                                    // The total comes out negative. For example, lines of 2 × 10
                                    // and 1 × 5 give -20 + -5 = -25.
                                    totalSalesfactsPrice = totalSalesfactsPrice + (salesfact.QUANTITY * salesfact.SALESPRICE);
                                }

                                List<PAYMENTHISTORY> newCheckpaymentResult = new List<PAYMENTHISTORY>();
                                PAYMENTHISTORY checkpayment = new PAYMENTHISTORY();
                                checkpayment.TRANSACTIONID = transactionId;
                                // The reversal is recorded as a single type 2 payment carrying
                                // that negative total. Type 2 is also the type that sends a
                                // receipt to the already-returned branch on a later attempt.
                                checkpayment.TYPE = 2;
                                checkpayment.VALUE = totalSalesfactsPrice;
                                newCheckpaymentResult.Add(checkpayment);

                                // Both lists are written before any device call, so a failed
                                // device notification still leaves the local cancellation
                                // recorded. The failure messages say so.
                                dbo.AddSalesfactList(newSalesfacts, newCheckpaymentResult);

                                // GetSetting is read again for each comparison: "1", then "3",
                                // then "2". Any other value gets only the plain success message.
                                if (dbo.GetSetting("ACTIVE_INTEGRATION") == "1") // a.1. ödeal entegrasyon iade işlemi
                                {
                                    string refCode = MelsaFen.utils.OdealIntegrationHelper.GetRefCode(transactionId);

                                    // If no reference code is found, no device call is made and no
                                    // message is shown. The dialog just closes.
                                    if (!string.IsNullOrEmpty(refCode))
                                    {
                                        HttpResponseMessage response = await MelsaFen.utils.OdealIntegrationHelper.CancelPaymentAsync(refCode);

                                        if (response != null && response.IsSuccessStatusCode)
                                        {
                                            GardatixMessageBox.GardatixMessageBox.Show(this, "Ödeal işlemi başarıyla cihazdan ve sistemden iptal edildi.", "Başarılı", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                                        }
                                        else
                                        {
                                            GardatixMessageBox.GardatixMessageBox.Show(this, "Garnerix sisteminde iptal edildi, ancak Ödeal cihaz bağlantısında sorun oluştu. (Reddedilmiş olabilir)", "Uyarı", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                                        }
                                    }
                                }
                                else if (dbo.GetSetting("ACTIVE_INTEGRATION") == "3") // a.2. HUGIN entegrasyon iade işlemi
                                {
                                    // Builds the device basket from the original lines rather than
                                    // the negated ones. Lines with zero or negative quantity are
                                    // skipped. The product name falls back to the barcode when
                                    // GetProduct returns null.
                                    List<BARCODEDIMENSION> huginDims = new List<BARCODEDIMENSION>();
                                    foreach (SALESFACT sf in salesfacts)
                                    {
                                        if (sf.QUANTITY <= 0) continue;
                                        BARCODEDIMENSION pr = dbo.GetProduct(sf.BARCODE);
                                        huginDims.Add(new BARCODEDIMENSION {
                                            BARCODE = sf.BARCODE, NAME = pr != null ? pr.NAME : sf.BARCODE,
                                            QUANTITY = sf.QUANTITY, SALESPRICE = sf.SALESPRICE, KDV = sf.KDV
                                        });
                                    }
                                    // hasManual is true when any payment on the receipt has type
                                    // 1. It is passed to the refund call along with the positive
                                    // total.
                                    bool hasManual = checkpaymentResult.Exists(p => p.TYPE == 1);
                                    // Math.Abs turns the negative total back into a positive
                                    // amount, so -25 is sent as 25.
                                    if (await MelsaFen.utils.HuginIntegrationHelper.ProcessHuginRefundAsync(transactionId, huginDims, Math.Abs(totalSalesfactsPrice), hasManual, true))
                                    {
                                        MelsaFen.utils.ThemedMessageBox.ShowFromWinForms(
                                            this,
                                            "Fiş iptali Hugin S1'e iletildi. Cihazdan iptal / iade fişi çıkabilir.",
                                            "Başarılı", System.Windows.MessageBoxButton.OK,
                                            System.Windows.MessageBoxImage.Asterisk);
                                    }
                                    else
                                    {
                                        // LastBasketPostError may be null. It is shown under the
                                        // warning only when it has text.
                                        string hErr = MelsaFen.utils.HuginIntegrationHelper.LastBasketPostError ?? "";
                                        MelsaFen.utils.ThemedMessageBox.ShowFromWinForms(
                                            this,
                                            "Fenrira iptal kaydedildi.\n" +
                                            "Hugin iptali gönderilemedi — cihazdan manuel yapınız." +
                                            (string.IsNullOrEmpty(hErr) ? "" : "\n\n" + hErr),
                                            "Uyarı", System.Windows.MessageBoxButton.OK,
                                            System.Windows.MessageBoxImage.Exclamation);
                                    }
                                }
                                else if (dbo.GetSetting("ACTIVE_INTEGRATION") == "2") // a.3. TOKEN entegrasyon iade işlemi
                                {
                                    List<BARCODEDIMENSION> tokenDims = new List<BARCODEDIMENSION>();
                                    foreach (SALESFACT sf in salesfacts)
                                    {
                                        // Same basket rules as the setting "3" branch: original
                                        // lines only, non-positive quantities skipped, barcode
                                        // used as the name when no product is found.
                                        if (sf.QUANTITY <= 0) continue;
                                        BARCODEDIMENSION pr = dbo.GetProduct(sf.BARCODE);
                                        tokenDims.Add(new BARCODEDIMENSION
                                        {
                                            BARCODE = sf.BARCODE,
                                            NAME = pr != null ? pr.NAME : sf.BARCODE,
                                            QUANTITY = sf.QUANTITY,
                                            SALESPRICE = sf.SALESPRICE,
                                            KDV = sf.KDV
                                        });
                                    }
                                    bool hasManualtoken = checkpaymentResult.Exists(p => p.TYPE == 1);

                                    if (await MelsaFen.utils.TokenIntegrationHelper.ProcessTokenRefundAsync(transactionId, tokenDims,
                                                                 Math.Abs(totalSalesfactsPrice), hasManualtoken, true))
                                    {
                                        GardatixMessageBox.GardatixMessageBox.Show(this,
                                            "Fiş iptali ÖKC'ye iletildi. Cihazdan iptal / iade fişi çıkabilir.",
                                            "Başarılı",
                                            MessageBoxButtons.OK,
                                            MessageBoxIcon.Asterisk);
                                    }
                                    else
                                    {
                                        string tErr = MelsaFen.utils.TokenIntegrationHelper.LastBasketPostError ?? "";
                                        GardatixMessageBox.GardatixMessageBox.Show(this,
                                            "Fenrira iptal kaydedildi.\n" +
                                            "ÖKC iptali gönderilemedi — cihazdan manuel yapınız." +
                                            (string.IsNullOrEmpty(tErr) ? "" : "\n\n" + tErr),
                                            "Uyarı",
                                            MessageBoxButtons.OK,
                                            MessageBoxIcon.Exclamation);
                                    }
                                }

                                else
                                {
                                    // No integration is configured, so the local records written
                                    // above are the whole cancellation.
                                    GardatixMessageBox.GardatixMessageBox.Show(this, "Fiş başarıyla iptal edildi.", "Başarılı", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                                }
                                // Reached only after Yes. Answering No leaves the dialog open with
                                // the receipt number still entered.
                                this.Close();
                            }
                        }
                        else
                        {
                            // This is the type 3 case. Only the receipt-number box is cleared, so
                            // another receipt can be entered.
                            GardatixMessageBox.GardatixMessageBox.Show(this, "\n" + TranslateHelper.checkAndTranslate("Cari fişler bütün olarak iade edilemez! Cari fişte bulunan ürünleri tek tek iade etmeniz gerekmektedir. Önce Cari ekranına giderek iade eden kişiyi seçmeli, ardından iade edilecek ürüne ait fişi seçerek fiş detaylarından ürünü seçip iade butonuna basmalısınız."), TranslateHelper.checkAndTranslate(string.Format("Uyarı!")), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                            numericUpDownAmount.Text = string.Empty;
                            numericUpDownAmount.Focus();
                        }
                    }
                    else
                    {
                        // Reached when the receipt has a type 2 payment or ReturnedAccountCheck
                        // returns false.
                        GardatixMessageBox.GardatixMessageBox.Show(this, "\n\n" + TranslateHelper.checkAndTranslate("Girmiş olduğunuz fiş daha önceden iade edilmiş! İade edilmiş fişi tekrar iade edemezsiniz!"), TranslateHelper.checkAndTranslate(string.Format("Uyarı!")), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        numericUpDownAmount.Text = string.Empty;
                        numericUpDownAmount.Focus();
                    }
                }
                else
                {
                    GardatixMessageBox.GardatixMessageBox.Show(this, "\n\n" + TranslateHelper.checkAndTranslate("Girmiş olduğunuz fiş bulunamadı!"), TranslateHelper.checkAndTranslate(string.Format("Uyarı!")), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    numericUpDownAmount.Text = string.Empty;
                    numericUpDownAmount.Focus();
                }
            }
            else
            {
                // An empty receipt number clears and focuses txtreturnProduct, which is hidden in
                // receipt mode, rather than the receipt box.
                GardatixMessageBox.GardatixMessageBox.Show(this, "\n\n" + TranslateHelper.checkAndTranslate("Boş alanlar var! Lütfen boş alanları doldurunuz."), TranslateHelper.checkAndTranslate(string.Format("Uyarı!")), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                txtreturnProduct.Text = string.Empty;
                txtreturnProduct.Focus();
            }
        }

        /// <summary>
        /// Repurposes the same two inputs for each tab: receipt mode hides the barcode box and
        /// label2 and relabels numericUpDownAmount as the receipt number. Product mode restores
        /// both.
        /// </summary>
        private void metroTabControl1_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (metroTabControl1.SelectedIndex == 1)
            {
                label1.Text = "İade Fiş";
                label1.Visible = true;
                txtreturnProduct.Visible = false;
                label2.Visible = false;
                numericUpDownAmount.WaterMark = "İade Fiş Numarası";
                numericUpDownAmount.Text = "";
                numericUpDownAmount.Focus();
            }
            else
            {
                label1.Text = "İade Barkod";
                label1.Visible = true;
                txtreturnProduct.Visible = true;
                label2.Text = "Ürün Miktarı";
                label2.Visible = true;
                numericUpDownAmount.WaterMark = "İade Ürün Miktarı";
                txtreturnProduct.Text = "";
                numericUpDownAmount.Text = "";
                txtreturnProduct.Focus();
            }
            // Re-runs translation over the form's controls, because the label and watermark texts
            // were just reset to their source strings.
            TranslateHelper.Translate(this.Controls);
        }
    }
}
