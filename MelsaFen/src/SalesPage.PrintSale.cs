/*
 * Completes a sale when the print button is clicked. It reads the payment type from the checked
 * radio buttons and builds payment history records that share a new transaction id. When the
 * resolved route is the token integration, it sends the basket to the payment device and waits for
 * the result. It then commits on-credit links and submits the current cart page. A reentry flag
 * and an interlocked depth counter guard the async handler and are released in finally. Only a
 * completed or exception-caught run resets the screen to cash and refocuses the barcode input;
 * early returns skip that reset.
 */
using MetroFramework.Forms;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.Management;
using System.Reflection;
using System.Security.Cryptography;
using System.Threading;
using System.Timers;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Interop;


using System.Windows.Threading;
using MelsaFen.Component.SaleOnCreditPages;
using MelsaFen.Component.SalesPages;
using MelsaFen.Component.StockPages;
using MelsaFen.Data.utils;
using MelsaFen.Props;
using MelsaFen.utils;
using MelsaFen.utils.GardatixMessageBox;
using System.Net.Http.Headers;
using System.Net.Http;
using System.Windows.Media.Animation;
using System.Printing;
using System.CodeDom;
using System.Windows.Controls.Primitives;
using ZXing.Rendering;
using System.Drawing.Imaging;
using Ionic.Zlib;
using Newtonsoft.Json.Linq;
using static MelsaFen.SalesPage;
using MelsaFen.CustomerDisplay;
using MelsaFen.Business;

namespace MelsaFen
{
    public partial class SalesPage : MetroForm
    {
        /// <summary>
        /// Static, so a single list is shared by every SalesPage instance.
        /// </summary>
        public static ArrayList sendingBarcodes = new ArrayList();

        /// <summary>
        /// Brings the sales screen to the front, then focuses the WPF barcode box; any exception
        /// from the view is swallowed so a focus failure never escapes to the caller.
        /// </summary>
        private void RefocusSalesScreen()
        {
            ReassertMainHiddenAndSalesInFront();
            try { _wpfView?.FocusBarcode(); } catch { }
        }

        private void RefocusSalesScreenAfterSale()
        {
            ReassertMainHiddenAndSalesInFront();
            try { _wpfView?.FocusBarcode(); } catch { }
        }

        /// <summary>
        /// An async void event handler, so exceptions raised after an await inside the inner try
        /// are caught by the catch below rather than lost.
        /// </summary>
        private async void printerButton_Click(object sender, EventArgs e)
        {
            // The flag is set before the first await, so a second click while a sale is awaiting
            // the device or a dialog only logs and returns.
            if (_saleInProgress) { MelsaFen.Business.Logger.Info("PrintSale", "reentry-blocked"); return; }
            _saleInProgress = true;
            // Paired with the decrement in finally, so the depth is restored on every exit path.
            Interlocked.Increment(ref _saleOperationDepth);
            try
            {
                try
                {


            #region Print Sales

            // Printer settings are read from the database only while printerType is still null,
            // then kept in fields for later sales.
            if (printerType == null)
            {

                printerType = dbo.GetPrintType();
                printerName = dbo.GetPrinterName();
                printControl = dbo.GetPrintControl();
                printerTitle = dbo.GetPrintTitle();
                printerSubTitle = dbo.GetPrintSubTitle();

            }

            // Proceeds when the grid has rows or the cart has line items for Odeal; otherwise
            // nothing is recorded.
            if (salesGrid.Rows.Count > 0 || SalesPage.HasCartLineItemsForOdeal(this))
            {
                PAYMENTHISTORY payment = new PAYMENTHISTORY();
                List<PAYMENTHISTORY> paymentHistory = new List<PAYMENTHISTORY>();
                // Drawn before the payment type is known; every payment record is stamped with it,
                // and the token path may replace it with the device's id.
                long transactionId = dbo.NewTransactionId();
                int pType = 0;
                int onCreditAccountId = -1;
                // Filled only by the partial-payment window; used later for token info receipts
                // and by CommitOnCreditAccountLinks.
                List<Tuple<int, double, string>> partialCollectionIntentsSnapshot = null;

                #region CEK
                // The checks run in a fixed order (partial, on credit, credit card, food card,
                // cash, wireless unpaid), so the first checked option wins; pType becomes 4, 3, 1,
                // 7 or stays 0.
                if (partialRadio.Checked)
                {
                    pType = 4;
                    bool? partialResult = WpfPartialPaymentWindow.ShowDialogFromWinForms(this, totalAmountlabel2, out WpfPartialPaymentWindow pw);
                    FocusSalesBarcodeInput();
                    // GetValueOrDefault treats a null dialog result as false, so both cancel and
                    // close end the sale with nothing recorded.
                    if (!partialResult.GetValueOrDefault())
                    {
                        return;
                    }
                    // A null result becomes an empty list, and StampPaymentTransactionIds then
                    // sets the transaction id on each record the window returned.
                    paymentHistory = pw.PaymentHistoryResult ?? new List<PAYMENTHISTORY>();
                    SalesPage.StampPaymentTransactionIds(paymentHistory, transactionId);
                    onCreditAccountId = pw.SelectedAccountId;
                    partialCollectionIntentsSnapshot = pw.PendingCollections;
                }//end PARTIAL
                else if (onCreditRadio.Checked)
                {
                    pType = 3;
                    bool? onCreditResult = WpfOnCreditAddWindow.ShowDialogFromWinForms(this, totalAmountlabel2, out int selectedAccountId);
                    FocusSalesBarcodeInput();
                    // A confirmed dialog with no account (id 0 or less) is treated like a cancel.
                    if (!onCreditResult.GetValueOrDefault() || selectedAccountId <= 0)
                    {
                        return;
                    }
                    payment.TRANSACTIONID = transactionId;
                    payment.TYPE = 3;
                    payment.VALUE = totalAmountlabel2;
                    paymentHistory.Add(payment);
                    onCreditAccountId = selectedAccountId;
                }//end ON CREDIT
                else if (creditCardRadio.Checked)
                {
                    pType = 1;
                    payment.TRANSACTIONID = transactionId;
                    payment.TYPE = 1;
                    payment.VALUE = totalAmountlabel2;
                    paymentHistory.Add(payment);

                }//end CREDIT CARD
                else if (foodCardRadio.Checked)
                {
                    // The sale type passed to submitSales is 7, while the payment record itself
                    // uses type 4.
                    pType = 7;
                    payment.TRANSACTIONID = transactionId;
                    payment.TYPE = 4;
                    payment.VALUE = totalAmountlabel2;
                    paymentHistory.Add(payment);

                }// end FOOD CARD
                else if (cashRadio.Checked)
                {
                    payment.TRANSACTIONID = transactionId;
                    payment.TYPE = 0;
                    payment.VALUE = totalAmountlabel2;
                    paymentHistory.Add(payment);

                }
                else if (TokenIntegrationHelper.IsWirelessCloudMode() && _wpfView != null && _wpfView.IsTokenWirelessUnpaidSelected)
                {
                    payment.TRANSACTIONID = transactionId;
                    payment.TYPE = 0;
                    payment.VALUE = totalAmountlabel2;
                    paymentHistory.Add(payment);
                }
                else
                {

                    // Shown when no payment option applies; returning here ends the sale before
                    // any integration or database commit.
                    GardatixMessageBox.Show(this, "\n\n" + TranslateHelper.checkAndTranslate("Lütfen ödeme tipini seçiniz."),
                        TranslateHelper.checkAndTranslate("Uyarı!"), MessageBoxButtons.OK,
                        MessageBoxIcon.Warning, true);
                    FocusSalesBarcodeInput();
                    return;

                }//end

                string _actStr = dbo.GetSetting("ACTIVE_INTEGRATION");
                int activeIntegration = 0;
                if (!string.IsNullOrEmpty(_actStr))
                    int.TryParse(_actStr, out activeIntegration);
                // The route depends on whether any payment record needs a device; if pairing is
                // blocked, the sale stops here.
                PosProviderKind bekoPaymentRoute = PosIntegrationConfig.ResolveForSale(PaymentTypeCodes.HasDevicePayment(paymentHistory), out bool _bekoPairingBlocked, null, this);
                if (_bekoPairingBlocked) return;
                // The resolved route replaces the value parsed from the setting, and this cast
                // value is what the comparisons with 2 below test.
                activeIntegration = (int)bekoPaymentRoute;
                if (activeIntegration == 2 && paymentHistory.Count > 0)
                {
                    bool tokenPaymentHasCreditCard = paymentHistory.Exists(p => p.TYPE == PaymentTypeCodes.CreditCard);
                    // A local limit check that may show its own block message; when it does, the
                    // sale ends without contacting the device.
                    if (TryShowTokenLocalLimitBlock(this, cart[selectedPage].cartList, totalAmountlabel2))
                    {
                        return;
                    }
                    // Starts at the full total and may be changed by reference by the wireless
                    // basket options before it is charged.
                    double tokenChargePurchase = totalAmountlabel2;
                    bool sendWithoutPayment = _wpfView != null && _wpfView.IsTokenWirelessUnpaidSelected;
                    if (!TryApplyTokenWirelessBasketOptions(sendWithoutPayment, ref tokenChargePurchase))
                    {
                        return;
                    }
                    // Customer display updates are wrapped so a display error cannot interrupt the
                    // payment.
                    try { CustomerDisplayService.Instance.PublishPaymentWaiting("Beko", tokenChargePurchase, tokenPaymentHasCreditCard, "Ödeme cihazına gönderiliyor…"); } catch { }
                    // A null result means the basket post failed; "SKIP" bypasses the wait for
                    // device payment; any other string is the basket JSON used for that wait.
                    string tokenBasketJson = await TokenIntegrationHelper.ProcessTokenPaymentAsync(paymentHistory, cart[selectedPage].cartList, tokenChargePurchase);
                    if (tokenBasketJson == null)
                        {
                            // BURASI SERVERDAN GELEN SEBEP
                            try { CustomerDisplayService.Instance.PublishPaymentResult("Beko", "FAILED", tokenChargePurchase, tokenPaymentHasCreditCard); } catch { }
                            string _lastBasketError = TokenIntegrationHelper.LastBasketPostError ?? "";
                        // Limit aşımı varsa localizeable bilgi mesajı — başarısız ödeme değil, uyarı.
                        bool isReceiptLimit = _lastBasketError.IndexOf("Fiş limiti aşıldı", StringComparison.OrdinalIgnoreCase) >= 0;
                        bool isPartLimit    = _lastBasketError.IndexOf("Kısım limiti aşıldı", StringComparison.OrdinalIgnoreCase) >= 0;
                        bool isOpenBasket   = _lastBasketError.IndexOf("atanmış bir sepet", StringComparison.OrdinalIgnoreCase) >= 0;
                        bool isNotOnSalesScreen = _lastBasketError.IndexOf("satış ekranında değil", StringComparison.OrdinalIgnoreCase) >= 0;
                            bool _isWirelessPassThrough = SalesPage.IsTokenWirelessPassThroughError(_lastBasketError);
                            string display = (isReceiptLimit || isPartLimit || isOpenBasket || isNotOnSalesScreen || _isWirelessPassThrough)
                                ? MelsaFen.utils.UserFacingAlert.SanitizeMessage(_lastBasketError)
                                : MelsaFen.utils.UserFacingAlert.FormatTokenDeviceError(_lastBasketError);
                            // Open basket takes precedence over part limit, then receipt limit,
                            // for the dialog title.
                            string _warnTitle = isOpenBasket ? "Açık Sepet" : (isPartLimit ? "Kısım Limiti" : (isReceiptLimit ? "Fiş Limiti" : "Uyarı"));
                        GardatixMessageBox.Show(this,
                            display,
                            _warnTitle,
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Warning, true);
                        return;
                    }
                if (tokenBasketJson != "SKIP")
                    {

                    bool paymentHasCreditCard = paymentHistory.Exists(p => p.TYPE == PaymentTypeCodes.CreditCard);
                    // Waits for the device and records the sale; a null or non-positive id counts
                    // as failure, and the cart is left untouched.
                    long? tokenMobileTransactionId = await TokenIntegrationHelper.AwaitPaymentAndRecordSaleAsync(
                        this, transactionId, tokenBasketJson, paymentHasCreditCard, totalAmountlabel2);
                    if (!tokenMobileTransactionId.HasValue || tokenMobileTransactionId.Value <= 0)
                    {
                        string failureMessage = MelsaFen.utils.UserFacingAlert.FormatTokenDeviceError(
                            TokenIntegrationHelper.LastBasketPostError ?? "Ödeme tamamlanmadı.");
                        // The note is appended only when the message does not already say
                        // cancelled or basket kept, so it is not shown twice.
                        if (failureMessage.IndexOf("İptal Edildi", StringComparison.OrdinalIgnoreCase) < 0
                            && failureMessage.IndexOf("Sepetiniz korundu", StringComparison.OrdinalIgnoreCase) < 0)
                        {
                            failureMessage = failureMessage.TrimEnd() + "\n\nSepetiniz korundu — başka bir ödeme yöntemi seçebilirsiniz.";
                        }
                        GardatixMessageBox.Show(this, failureMessage,
                            "Uyarı", MessageBoxButtons.OK, MessageBoxIcon.Information, true);
                        return;
                    }

                    // From here on the device's id is the transaction id, and the payment records
                    // are restamped so they match what the device recorded.
                    transactionId = tokenMobileTransactionId.Value;
                    SalesPage.StampPaymentTransactionIds(paymentHistory, transactionId);
                    try
                    {
                        // Runs only for a partial payment with a chosen account and at least one
                        // pending collection. Failures are logged and do not stop the sale from
                        // being submitted.
                        if (onCreditAccountId > 0 && partialCollectionIntentsSnapshot != null && partialCollectionIntentsSnapshot.Count > 0)
                        {
                            await TokenIntegrationHelper.SendPendingCariCollectionsAsTokenInfoReceiptsAsync(
                                this, onCreditAccountId, transactionId, partialCollectionIntentsSnapshot);
                        }
                    }
                    catch (Exception tkPendingEx)
                    {
                        try { MelsaFen.Business.Logger.Error("TokenCariPendingCollection", tkPendingEx.Message); } catch { }
                    }
                }
                    tokenBasketJson = null;
                }
                // True only on the token route with a credit card record; showToken is then 0,
                // otherwise 1.
                bool isToken = (activeIntegration == 2
                                && paymentHistory.Exists(p => p.TYPE == PaymentTypeCodes.CreditCard));


                int showToken = isToken ? 0 : 1;
                // Uses the final transaction id, so on the token path the links point at the
                // device's id rather than the one drawn at the start.
                SalesPage.CommitOnCreditAccountLinks(dbo, transactionId, totalAmountlabel2, onCreditAccountId, partialCollectionIntentsSnapshot);

                cart[selectedPage].submitSales(transactionId, pType, showToken, printerName, printerType, printerTitle, printerSubTitle, otherPrice, paymentHistory);

                remainderTextBox.Text = "";

                updateListView();

                // Page 0 is kept after a sale; any other cart page is closed once it has been
                // submitted.
                if (selectedPage != 0)
                {
                    removeNewSalesPage(selectedPage);
                }

                paymentHistory = null;
                payment = null;
                partialCollectionIntentsSnapshot = null;
            } //end if 
            #endregion

            #endregion  



                }
                catch (Exception ex)      
                {
                    // Any exception from the sale is shown translated and logged; execution then
                    // falls through to the screen reset below.
                    GardatixMessageBox.Show(this, "\n\n" + TranslateHelper.checkAndTranslate(ex.Message),
                         String.Format(TranslateHelper.checkAndTranslate("Uyarı!")), MessageBoxButtons.OK,
                         MessageBoxIcon.Warning, true);
                    MelsaFen.Business.Logger.Error(":PrinterButton", ex.Message);
                
                }

                ReassertMainHiddenAndSalesInFront();
                // Resets the payment choice to cash on both the WinForms radio and the WPF view
                // (type 0) for the next sale.
                cashRadio.Checked = true;
                try { _wpfView?.SetActivePaymentType(0); } catch { }
                FocusSalesBarcodeInput();
                // Queued through BeginInvoke, so the front-window and barcode focus step runs
                // again after the current message handling finishes.
                BeginInvoke(new MethodInvoker(() =>
                {
                    ReassertMainHiddenAndSalesInFront();
                    try
                    {
                        _wpfView?.FocusBarcode();
                    }
                    catch
                    {
                    }
                }));

            }
            finally
            {
                // Runs on every exit, including the early returns above, so the reentry guard and
                // depth counter are always released.
                Interlocked.Decrement(ref _saleOperationDepth);
                _saleInProgress = false;
            }
        }
    }
}
