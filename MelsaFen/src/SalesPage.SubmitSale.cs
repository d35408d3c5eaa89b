/*
 * Runs checkout for the active cart tab. It checks the cart, turns the selected payment radio into
 * PAYMENTHISTORY rows under a new transaction id, and asks PosIntegrationConfig which device
 * provider handles the cash side and the card side. The rows are grouped into one or more provider
 * tasks that run in order. Each task sends the basket to its device and waits for a result, and
 * any failure shows a message and returns with the cart kept. Only after every task has completed
 * or been skipped does it link on-credit accounts, call submitSales and reset the page to cash.
 */
using MelsaFen.Business;
using MelsaFen.Component.SalesPages;
using MelsaFen.Component.SaleOnCreditPages;
using MelsaFen.Data.utils;
using MelsaFen.utils;
using MetroFramework.Forms;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using MelsaFen.Component.GeneralPages;
using MelsaFen.CustomerDisplay;
using System.Threading.Tasks;

namespace MelsaFen
{
    public partial class SalesPage : MetroForm
    {
        /// <summary>
        /// Every return after the guard passes through the finally block, so the in-progress flag
        /// and the depth counter are always restored. Returns inside the main sale branch also skip
        /// the reset to cash and the barcode refocus at the end.
        /// </summary>
        private async Task SubmitSaleAsync()
        {
            // A second call while the first is awaiting a dialog or a device would start another
            // sale on the same cart, so this guard logs and drops it. It returns before the try,
            // so it leaves the flag and the counter unchanged.
            if (_saleInProgress)
            {
                Logger.Info("SubmitSale", "reentry-blocked");
                return;
            }
            _saleInProgress = true;
            // Incremented here and decremented in finally, so it returns to its earlier value on
            // every exit after this point. Its value is written to the log at both ends.
            Interlocked.Increment(ref _saleOperationDepth);
            try
            {
                Logger.Info("SubmitSale", "b d=" + _saleOperationDepth.ToString());
                // Printer settings are read from the database only while printerType is still
                // null. Later sales reuse the cached fields.
                if (printerType == null)
                {
                    printerType = dbo.GetPrintType();
                    printerName = dbo.GetPrinterName();
                    printControl = dbo.GetPrintControl();
                    printerTitle = dbo.GetPrintTitle();
                    printerSubTitle = dbo.GetPrintSubTitle();
                }
                // In wireless cloud mode, a document type of 9008 lets the sale through without
                // grid rows or cart lines. This flag is tested again in each empty-cart check
                // below.
                bool wtWireless = TokenIntegrationHelper.IsWirelessCloudMode() && _wpfView != null
                    && _wpfView.GetTokenWirelessDocumentType() == 9008;
                // The sale runs only if the grid has rows, on-credit is selected, the provider
                // line-item check finds goods, or the wireless flag is set. Otherwise control goes
                // straight to the page reset after this block.
                if (salesGrid.Rows.Count > 0 || onCreditRadio.Checked || HasCartLineItemsForOdeal(this) || wtWireless)
                {
                    // Even with grid rows or on-credit checked, an empty cartList on the selected
                    // tab stops the sale unless the wireless flag is set.
                    if (cart[selectedPage].cartList.Count == 0 && !wtWireless)
                    {
                        MelsaFen.utils.GardatixMessageBox.GardatixMessageBox.Show(this, "\n\n" + TranslateHelper.checkAndTranslate("Sepetiniz boş. Lütfen önce ürün ekleyiniz."), TranslateHelper.checkAndTranslate("Uyarı!"), MessageBoxButtons.OK, MessageBoxIcon.Exclamation, true);
                        FocusSalesBarcodeInput();
                        return;
                    }
                    // Whichever single-payment radio is checked fills this one row. The partial
                    // branch takes its whole list from the dialog instead.
                    PAYMENTHISTORY paymenthistory = new PAYMENTHISTORY();
                    List<PAYMENTHISTORY> paymentHistories = new List<PAYMENTHISTORY>();
                    // The new id is taken before any dialog opens, so a cancelled sale still uses
                    // one up. The Token and Hugin paths may later replace it with the id their
                    // device returns.
                    long transactionId = dbo.NewTransactionId();
                    // saleType stays 0 for cash and for the wireless unpaid case. accountId stays
                    // -1 unless the partial or on-credit dialog supplies one.
                    int saleType = 0;
                    int accountId = -1;
                    WpfPartialPaymentWindow partialWindow = null;
                    // Radios are tested in a fixed order and the first checked one wins: partial,
                    // on-credit, credit card, food card, cash, then the wireless unpaid option.
                    if (partialRadio.Checked)
                    {
                        saleType = 4;
                        Logger.Info("partial payment page on salespage", "Onclick sales button on salespage");
                        // The dialog gets the total and hands back its window through out, so its
                        // results can be read after it closes. Any result other than true cancels
                        // the sale.
                        bool? partialResult = WpfPartialPaymentWindow.ShowDialogFromWinForms(this, totalAmountlabel2, out partialWindow);
                        FocusSalesBarcodeInput();
                        if (partialResult != true)
                            return;
                        // A null result list becomes an empty one. An empty list makes
                        // paymentHistories.Count zero, which skips every device task below.
                        paymentHistories = partialWindow.PaymentHistoryResult ?? new List<PAYMENTHISTORY>();
                        // Rows from the dialog are stamped with this sale's transaction id, so
                        // they match the rows the single-payment branches build.
                        StampPaymentTransactionIds(paymentHistories, transactionId);
                        // This account id is used later for the pending collection receipts and
                        // for CommitOnCreditAccountLinks.
                        accountId = partialWindow.SelectedAccountId;
                    }
                    else if (onCreditRadio.Checked)
                    {
                        saleType = 3;
                        // On-credit needs a positive account id from the dialog. A zero or
                        // negative id is treated like a cancel.
                        bool? onCreditResult = WpfOnCreditAddWindow.ShowDialogFromWinForms(this, totalAmountlabel2, out int accountMasterId);
                        FocusSalesBarcodeInput();
                        if (onCreditResult != true || accountMasterId <= 0)
                            return;
                        // The whole total goes into a single row with TYPE 3, alongside saleType
                        // 3.
                        paymenthistory.TRANSACTIONID = transactionId;
                        paymenthistory.TYPE = (byte)3;
                        paymenthistory.VALUE = totalAmountlabel2;
                        paymentHistories.Add(paymenthistory);
                        accountId = accountMasterId;
                    }
                    else if (creditCardRadio.Checked)
                    {
                        // Card and food card each record the full total as one row. They differ
                        // only in saleType (1 and 7) and row TYPE (1 and 4).
                        saleType = 1;
                        paymenthistory.TRANSACTIONID = transactionId;
                        paymenthistory.TYPE = (byte)1;
                        paymenthistory.VALUE = totalAmountlabel2;
                        paymentHistories.Add(paymenthistory);
                    }
                    else if (foodCardRadio.Checked)
                    {
                        saleType = 7;
                        paymenthistory.TRANSACTIONID = transactionId;
                        paymenthistory.TYPE = (byte)4;
                        paymenthistory.VALUE = totalAmountlabel2;
                        paymentHistories.Add(paymenthistory);
                    }
                    else if (cashRadio.Checked)
                    {
                        // Cash keeps saleType at 0 and records the total under TYPE 0.
                        paymenthistory.TRANSACTIONID = transactionId;
                        paymenthistory.TYPE = (byte)0;
                        paymenthistory.VALUE = totalAmountlabel2;
                        paymentHistories.Add(paymenthistory);
                    }
                    else if (TokenIntegrationHelper.IsWirelessCloudMode() && _wpfView != null && _wpfView.IsTokenWirelessUnpaidSelected)
                    {
                        // The wireless unpaid selection records the same row as cash, and is
                        // reached only when no payment radio is checked.
                        paymenthistory.TRANSACTIONID = transactionId;
                        paymenthistory.TYPE = (byte)0;
                        paymenthistory.VALUE = totalAmountlabel2;
                        paymentHistories.Add(paymenthistory);
                    }
                    else
                    {
                        // With no payment choice at all, a warning is shown and nothing is
                        // recorded.
                        MelsaFen.utils.GardatixMessageBox.GardatixMessageBox.Show(this, "\n\n" + TranslateHelper.checkAndTranslate("Lütfen ödeme tipini seçiniz."), TranslateHelper.checkAndTranslate("Uyarı!"), MessageBoxButtons.OK, MessageBoxIcon.Exclamation, true);
                        FocusSalesBarcodeInput();
                        return;
                    }
                    // PendingCollections exists only for a partial sale. In every other branch
                    // this is null, so the pending receipt steps below are skipped.
                    var pendingCollections = partialWindow?.PendingCollections;
                    // The outer test lets on-credit through without grid rows. This check stops
                    // the sale unless the grid, the provider line-item check or the wireless flag
                    // shows goods.
                    if (!HasCartLineItemsForOdeal(this) && salesGrid.Rows.Count == 0 && !wtWireless)
                    {
                        MelsaFen.utils.GardatixMessageBox.GardatixMessageBox.Show(this, "\n\n" + TranslateHelper.checkAndTranslate("Sepette ürün yok. Lütfen ürün ekleyiniz!"), TranslateHelper.checkAndTranslate("Uyarı!"), MessageBoxButtons.OK, MessageBoxIcon.Exclamation, true);
                        FocusSalesBarcodeInput();
                        return;
                    }
                    // These flags describe the payment mix and drive both route resolution and
                    // task grouping. Cash and on-credit amounts at or below 0.0001 are ignored.
                    bool hasDevicePayment = PaymentTypeCodes.HasDevicePayment(paymentHistories);
                    bool hasCash = paymentHistories.Exists((PAYMENTHISTORY p) => p.TYPE == PaymentTypeCodes.Cash && p.VALUE > 0.0001);
                    bool hasCariLine = paymentHistories.Exists((PAYMENTHISTORY p) => p.TYPE == PaymentTypeCodes.OnCredit && p.VALUE > 0.0001);
                    // Resolution takes the cash and device flags and yields pr, whose CashProvider
                    // and CardProvider name the device for each side. A false result ends the sale
                    // here.
                    if (!PosIntegrationConfig.TryResolvePaymentRoute(hasCash, hasDevicePayment, out var pr, out var requiresOdealPosPath, null, this))
                        return;
                    bool hasCartItems = salesGrid.Rows.Count > 0 || HasCartLineItemsForOdeal(this) || wtWireless;
                    // Cash and device amounts are summed separately because the split route below
                    // sends each side to its own provider. Rows of other types are in neither sum.
                    // For example, a cash row of 50 and a device row of 30 give cashTotal 50 and
                    // deviceTotal 30.
                    double cashTotal = 0.0;
                    double deviceTotal = 0.0;
                    if (paymentHistories != null)
                    {
                        foreach (PAYMENTHISTORY item in paymentHistories)
                        {
                            if (item != null)
                            {
                                if (item.TYPE == PaymentTypeCodes.Cash)
                                {
                                    cashTotal += item.VALUE;
                                }
                                else if (PaymentTypeCodes.IsDevicePayment(item.TYPE))
                                {
                                    deviceTotal += item.VALUE;
                                }
                            }
                        }
                    }
                    // This becomes true only when a device confirms a payment, and it later forces
                    // printControlValue to 0.
                    bool paidOnDevice = false;
                    if (paymentHistories.Count > 0 && hasCartItems)
                    {
                        // One task carries everything when cash and device payments both exist and
                        // route to the same provider, provided that provider is not None.
                        bool sameProviderForAll = hasCash && hasDevicePayment && pr.CashProvider == pr.CardProvider && pr.CashProvider != PosProviderKind.None;
                        // Each task holds the provider, the rows to send, the amount, and whether
                        // it is the card-side payment.
                        List<Tuple<PosProviderKind, List<PAYMENTHISTORY>, double, bool>> paymentTasks = new List<Tuple<PosProviderKind, List<PAYMENTHISTORY>, double, bool>>();
                        // A single task is built for the same provider on both sides, cash only,
                        // or device only. Mixed cash and device payments on different providers go
                        // to the split branch.
                        if (sameProviderForAll || (hasCash && !hasDevicePayment) || (!hasCash && hasDevicePayment))
                        {
                            // The single task uses the card provider when any device payment
                            // exists, otherwise the cash provider. It sends every row with the
                            // full sale total.
                            PosProviderKind posProviderKind = (hasDevicePayment ? pr.CardProvider : pr.CashProvider);
                            if (sameProviderForAll)
                            {
                                posProviderKind = pr.CashProvider;
                            }
                            // A None provider queues nothing. That leaves the list empty for the
                            // on-credit fallback below, or lets the sale commit with no device
                            // contact.
                            if (posProviderKind != PosProviderKind.None)
                            {
                                paymentTasks.Add(Tuple.Create(posProviderKind, paymentHistories, totalAmountlabel2, hasDevicePayment));
                            }
                        }
                        else
                        {
                            // On the split route, cash collapses into one rounded row. For
                            // example, cash rows of 20.004 and 30 give a single row of 50.00,
                            // while the task amount keeps the unrounded 50.004.
                            if (cashTotal > 0.0001 && pr.CashProvider != PosProviderKind.None)
                            {
                                List<PAYMENTHISTORY> cashPayments = new List<PAYMENTHISTORY>
                                {
                                    new PAYMENTHISTORY
                                    {
                                        TYPE = (byte)0,
                                        VALUE = Math.Round(cashTotal, 2),
                                        TRANSACTIONID = transactionId
                                    }
                                };
                                paymentTasks.Add(Tuple.Create(pr.CashProvider, cashPayments, cashTotal, false));
                            }
                            if (deviceTotal > 0.0001 && pr.CardProvider != PosProviderKind.None)
                            {
                                // Device rows are copied one by one, keeping each row's TYPE,
                                // rounding values to two places and setting the current
                                // transaction id.
                                List<PAYMENTHISTORY> devicePayments = new List<PAYMENTHISTORY>();
                                foreach (PAYMENTHISTORY item2 in paymentHistories)
                                {
                                    if (item2 != null && PaymentTypeCodes.IsDevicePayment(item2.TYPE) && item2.VALUE > 0.0001)
                                    {
                                        devicePayments.Add(new PAYMENTHISTORY
                                        {
                                            TYPE = item2.TYPE,
                                            VALUE = Math.Round(item2.VALUE, 2),
                                            TRANSACTIONID = transactionId
                                        });
                                    }
                                }
                                // If deviceTotal is positive but no single row passed the 0.0001
                                // filter, one TYPE 1 row carrying the rounded sum is sent instead.
                                if (devicePayments.Count == 0)
                                {
                                    devicePayments.Add(new PAYMENTHISTORY
                                    {
                                        TYPE = (byte)1,
                                        VALUE = Math.Round(deviceTotal, 2),
                                        TRANSACTIONID = transactionId
                                    });
                                }
                                // The card task is queued after the cash task, so the cash device
                                // is contacted first.
                                paymentTasks.Add(Tuple.Create(pr.CardProvider, devicePayments, deviceTotal, true));
                            }
                        }
                        // Sales with only on-credit produce no task above. Even so, when a device
                        // integration is enabled, the full payment list is sent to one device with
                        // the card flag false.
                        if (paymentTasks.Count == 0 && hasCariLine)
                        {
                            PosProviderKind cariProvider = PosProviderKind.None;
                            // The store primary is used only if one of the three integrations is
                            // enabled. A primary of None or Odeal falls back to the first enabled
                            // of Hugin, Token and Ingenico, in that order, so Odeal is never
                            // chosen here.
                            if (PosIntegrationConfig.IsHuginEnabled() || PosIntegrationConfig.IsTokenEnabled() || PosIntegrationConfig.IsIngenicoEnabled())
                            {
                                cariProvider = PosIntegrationConfig.GetStorePrimary();
                            }
                            if (cariProvider == PosProviderKind.None || cariProvider == PosProviderKind.Odeal)
                            {
                                if (PosIntegrationConfig.IsHuginEnabled())
                                    cariProvider = PosProviderKind.Hugin;
                                else if (PosIntegrationConfig.IsTokenEnabled())
                                    cariProvider = PosProviderKind.Token;
                                else if (PosIntegrationConfig.IsIngenicoEnabled())
                                    cariProvider = PosProviderKind.Ingenico;
                            }
                            if (cariProvider == PosProviderKind.Hugin || cariProvider == PosProviderKind.Token || cariProvider == PosProviderKind.Ingenico)
                                paymentTasks.Add(Tuple.Create(cariProvider, paymentHistories, totalAmountlabel2, false));
                        }
                        // Tasks run one after another, and each failure branch returns before the
                        // commit. So submitSales runs only after every task has completed or been
                        // skipped.
                        foreach (Tuple<PosProviderKind, List<PAYMENTHISTORY>, double, bool> cpTask in paymentTasks)
                        {
                            PosProviderKind prov = cpTask.Item1;
                            List<PAYMENTHISTORY> payHist = cpTask.Item2;
                            double cpTotal = cpTask.Item3;
                            bool cpCard = cpTask.Item4;
                            if (prov == PosProviderKind.Odeal)
                            {
                                // Customer display updates sit in empty catches, so a display
                                // error never stops a payment.
                                try
                                {
                                    CustomerDisplayService.Instance.PublishPaymentWaiting("Ödeal", cpTotal, cpCard, "Ödeme cihazına gönderiliyor…");
                                }
                                catch
                                {
                                }
                                // A null basket id means the send failed. The literal SKIP moves
                                // the loop to the next task without a wait and without setting
                                // paidOnDevice.
                                string basketId = await OdealIntegrationHelper.ProcessOdealPaymentAsync(payHist, cart[selectedPage].cartList, cpTotal, OdealIntegrationHelper.ExternalDeviceKey);
                                if (basketId == null)
                                {
                                    try
                                    {
                                        CustomerDisplayService.Instance.PublishPaymentResult("Ödeal", "FAILED", cpTotal, cpCard);
                                    }
                                    catch
                                    {
                                    }
                                    // The helper's last error is cut to 400 characters plus an
                                    // ellipsis, and it is left out of the dialog when empty.
                                    string basketErr = OdealIntegrationHelper.LastBasketPostError ?? "";
                                    if (basketErr.Length > 400)
                                        basketErr = basketErr.Substring(0, 400) + "…";
                                    string dlg = "\n\nYazarkasaya (Ödeal) sepet gönderimi başarısız!";
                                    if (basketErr.Length > 0)
                                        dlg += "\n\n" + basketErr;
                                    MelsaFen.utils.GardatixMessageBox.GardatixMessageBox.Show(this, dlg, "Uyarı!", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, true);
                                    return;
                                }
                                if (!(basketId != "SKIP"))
                                    continue;
                                // The modal wait dialog reports the device outcome, and only a
                                // PollResult of COMPLETED counts as paid.
                                OdealPaymentWaitDialog odealWait = new OdealPaymentWaitDialog(basketId, cpCard, cpTotal);
                                try
                                {
                                    odealWait.ShowDialog(this);
                                    if (odealWait.PollResult != "COMPLETED")
                                    {
                                        // Any other result deletes the posted basket and returns,
                                        // leaving the cart untouched so another payment type can
                                        // be chosen. Only the message wording changes for
                                        // CANCELLED.
                                        await OdealIntegrationHelper.DeleteBasketAsync(basketId);
                                        string cancelMsg = odealWait.PollResult == "CANCELLED" ? "Cihaz ödemeyi iptal etti. Sepetiniz korundu — başka bir ödeme yöntemi seçebilirsiniz." : "Ödeme tamamlanmadı. Sepetiniz korundu — başka bir ödeme yöntemi seçebilirsiniz.";
                                        MelsaFen.utils.GardatixMessageBox.GardatixMessageBox.Show(this, "\n\n" + cancelMsg, "İptal", MessageBoxButtons.OK, MessageBoxIcon.Asterisk, true);
                                        return;
                                    }
                                    paidOnDevice = true;
                                }
                                finally
                                {
                                    // Disposed in finally, so the dialog is released on both the
                                    // paid path and the cancel path.
                                    odealWait?.Dispose();
                                }
                            }
                            else if (prov == PosProviderKind.Token)
                            {
                                // Before sending, Token checks a local limit against the cart and
                                // the full sale total, and a block ends the sale.
                                if (TryShowTokenLocalLimitBlock(this, cart[selectedPage].cartList, totalAmountlabel2))
                                    return;
                                // The amount is copied so the wireless basket options can change
                                // it by ref without touching the task's cpTotal. A false result
                                // cancels the sale.
                                double cpTokenTotalToken = cpTotal;
                                bool cpTokenWirelessUnpaid = _wpfView != null && _wpfView.IsTokenWirelessUnpaidSelected;
                                if (!TryApplyTokenWirelessBasketOptions(cpTokenWirelessUnpaid, ref cpTokenTotalToken))
                                    return;
                                try
                                {
                                    CustomerDisplayService.Instance.PublishPaymentWaiting("Beko", cpTokenTotalToken, cpCard, "Ödeme cihazına gönderiliyor…");
                                }
                                catch
                                {
                                }
                                // As with Odeal, null means failure and SKIP continues. Any other
                                // value is passed to the wait step as the id to wait on.
                                string tokMid = await TokenIntegrationHelper.ProcessTokenPaymentAsync(payHist, cart[selectedPage].cartList, cpTokenTotalToken);
                                if (tokMid == null)
                                {
                                    try
                                    {
                                        CustomerDisplayService.Instance.PublishPaymentResult("Beko", "FAILED", cpTokenTotalToken, cpCard);
                                    }
                                    catch
                                    {
                                    }
                                    // The raw error is searched, ignoring case, for four known
                                    // device phrases (receipt limit, section limit, no assigned
                                    // basket, not on the sales screen) or a wireless pass-through
                                    // error. Those are shown sanitized, and everything else goes
                                    // through the device error formatter.
                                    string tokErrRaw = TokenIntegrationHelper.LastBasketPostError ?? "";
                                    bool tokLimitAccount = tokErrRaw.IndexOf("Fiş limiti aşıldı", StringComparison.OrdinalIgnoreCase) >= 0;
                                    bool tokLimitKismi = tokErrRaw.IndexOf("Kısım limiti aşıldı", StringComparison.OrdinalIgnoreCase) >= 0;
                                    bool tokNoHeldSpecialBasket = tokErrRaw.IndexOf("atanmış bir sepet", StringComparison.OrdinalIgnoreCase) >= 0;
                                    bool tokOffScreen = tokErrRaw.IndexOf("satış ekranında değil", StringComparison.OrdinalIgnoreCase) >= 0;
                                    string tokAlert = tokLimitAccount || tokLimitKismi || tokNoHeldSpecialBasket || tokOffScreen || IsTokenWirelessPassThroughError(tokErrRaw)
                                        ? UserFacingAlert.SanitizeMessage(tokErrRaw)
                                        : UserFacingAlert.FormatTokenDeviceError(tokErrRaw);
                                    // Title precedence is the assigned basket first, then the
                                    // section limit, then the receipt limit, else a generic
                                    // warning.
                                    string tokTitle = tokNoHeldSpecialBasket ? "Açık Sepet" : (tokLimitKismi ? "Kısım Limiti" : (tokLimitAccount ? "Fiş Limiti" : "Uyarı"));
                                    MelsaFen.utils.GardatixMessageBox.GardatixMessageBox.Show(this, tokAlert, tokTitle, MessageBoxButtons.OK, MessageBoxIcon.Exclamation, true);
                                    return;
                                }
                                if (!(tokMid != "SKIP"))
                                    continue;
                                // The helper waits for the device and records the sale, returning
                                // the id to use from then on. Null or a non-positive value means
                                // the payment was not made.
                                long? tokenTransId = await TokenIntegrationHelper.AwaitPaymentAndRecordSaleAsync(this, transactionId, tokMid, cpCard, cpTokenTotalToken);
                                if (!tokenTransId.HasValue || tokenTransId.Value <= 0)
                                {
                                    string tokFail = UserFacingAlert.FormatTokenDeviceError(TokenIntegrationHelper.LastBasketPostError ?? "Ödeme tamamlanmadı.");
                                    // The basket-kept hint is added only when the text contains
                                    // neither the cancelled phrase nor the hint itself, so it
                                    // never appears twice.
                                    if (tokFail.IndexOf("İptal Edildi", StringComparison.OrdinalIgnoreCase) < 0 && tokFail.IndexOf("Sepetiniz korundu", StringComparison.OrdinalIgnoreCase) < 0)
                                        tokFail = tokFail.TrimEnd() + "\n\nSepetiniz korundu — başka bir ödeme yöntemi seçebilirsiniz.";
                                    MelsaFen.utils.GardatixMessageBox.GardatixMessageBox.Show(this, tokFail, "Uyarı", MessageBoxButtons.OK, MessageBoxIcon.Asterisk, true);
                                    return;
                                }
                                // The device's id replaces the local one. Both the full list and
                                // this task's list are restamped, so the commit and any later task
                                // use it.
                                transactionId = tokenTransId.Value;
                                StampPaymentTransactionIds(paymentHistories, transactionId);
                                StampPaymentTransactionIds(payHist, transactionId);
                                paidOnDevice = true;
                                try
                                {
                                    // Pending collections from the partial dialog are sent as
                                    // separate receipts only when a real account is set. Their
                                    // errors are logged and swallowed, since the device has
                                    // already confirmed the payment.
                                    if (accountId > 0 && pendingCollections != null && pendingCollections.Count > 0)
                                    {
                                        await TokenIntegrationHelper.SendPendingCariCollectionsAsTokenInfoReceiptsAsync(this, accountId, transactionId, pendingCollections);
                                    }
                                }
                                catch (Exception ex2)
                                {
                                    try
                                    {
                                        Logger.Error("TokenCariPendingCollection2", ex2.Message);
                                    }
                                    catch
                                    {
                                    }
                                }
                            }
                            else if (prov == PosProviderKind.Hugin)
                            {
                                try
                                {
                                    CustomerDisplayService.Instance.PublishPaymentWaiting("Hugin", cpTotal, cpCard, "Ödeme cihazına gönderiliyor…");
                                }
                                catch
                                {
                                }
                                // Hugin follows the Token pattern without the limit check or the
                                // wireless options, and it also hands the rows and the cart to the
                                // wait step.
                                string hugMid = await HuginIntegrationHelper.ProcessHuginPaymentAsync(payHist, cart[selectedPage].cartList, cpTotal);
                                if (hugMid == null)
                                {
                                    try
                                    {
                                        CustomerDisplayService.Instance.PublishPaymentResult("Hugin", "FAILED", cpTotal, cpCard);
                                    }
                                    catch
                                    {
                                    }
                                    // Hugin and Ingenico errors use the WPF themed box. After it
                                    // closes, the window order is restored with its errors
                                    // ignored.
                                    string hugErr = HuginIntegrationHelper.FormatCashierError(HuginIntegrationHelper.LastBasketPostError ?? "");
                                    ThemedMessageBox.ShowFromWinForms(this, hugErr, "Uyarı", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation, true, null, null);
                                    try { ReassertMainHiddenAndSalesInFront(); } catch { }
                                    return;
                                }
                                if (!(hugMid != "SKIP"))
                                    continue;
                                long? hugTransId = await HuginIntegrationHelper.AwaitPaymentAndRecordSaleAsync(this, transactionId, hugMid, payHist, cart[selectedPage].cartList, cpTotal, cpCard, TokenRefScope.Market, null);
                                if (!hugTransId.HasValue || hugTransId.Value <= 0)
                                {
                                    string hugFail = HuginIntegrationHelper.FormatCashierError(HuginIntegrationHelper.LastBasketPostError ?? "Ödeme tamamlanmadı.");
                                    ThemedMessageBox.ShowFromWinForms(this, hugFail, "Uyarı", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk, true, null, null);
                                    try { ReassertMainHiddenAndSalesInFront(); } catch { }
                                    return;
                                }
                                // Hugin uses the same id swap as Token but sends no pending
                                // collection receipts.
                                transactionId = hugTransId.Value;
                                StampPaymentTransactionIds(paymentHistories, transactionId);
                                StampPaymentTransactionIds(payHist, transactionId);
                                paidOnDevice = true;
                            }
                            else if (prov == PosProviderKind.Ingenico)
                            {
                                try
                                {
                                    CustomerDisplayService.Instance.PublishPaymentWaiting("Ingenico", cpTotal, cpCard, "Ödeme cihazına gönderiliyor…");
                                }
                                catch
                                {
                                }
                                // Ingenico has no separate wait step. Any id that is neither null
                                // nor SKIP counts as paid at once, and transactionId keeps its
                                // local value.
                                string ingMid = await IngenicoIntegrationHelper.ProcessIngenicoPaymentAsync(payHist, cart[selectedPage].cartList, cpTotal);
                                if (ingMid == null)
                                {
                                    try
                                    {
                                        CustomerDisplayService.Instance.PublishPaymentResult("Ingenico", "FAILED", cpTotal, cpCard);
                                    }
                                    catch
                                    {
                                    }
                                    // Here a missing error text gets a default message, and the
                                    // text is cut to 400 characters.
                                    string ingErr = IngenicoIntegrationHelper.LastBasketPostError ?? "Ödeme tamamlanmadı.";
                                    if (ingErr.Length > 400)
                                        ingErr = ingErr.Substring(0, 400) + "…";
                                    ThemedMessageBox.ShowFromWinForms(this, "\n\nIngenico (ÖKC) satış başarısız!\n\n" + ingErr, "Uyarı", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation, true, null, null);
                                    try { ReassertMainHiddenAndSalesInFront(); } catch { }
                                    return;
                                }
                                if (!(ingMid != "SKIP"))
                                    continue;
                                paidOnDevice = true;
                                try
                                {
                                    // This is the same pending receipt step as Token, keyed on the
                                    // local transactionId.
                                    if (accountId > 0 && pendingCollections != null && pendingCollections.Count > 0)
                                    {
                                        await IngenicoIntegrationHelper.SendPendingCariCollectionsAsIngenicoReceiptsAsync(this, accountId, transactionId, pendingCollections);
                                    }
                                }
                                catch (Exception ex3)
                                {
                                    try
                                    {
                                        Logger.Error("IngenicoCariPendingCollection2", ex3.Message);
                                    }
                                    catch
                                    {
                                    }
                                }
                            }
                        }
                    }
                    // providerCode takes the card provider's numeric enum value if one is set,
                    // otherwise the cash provider's, otherwise 0.
                    int providerCode = 0;
                    if (pr.CardProvider != PosProviderKind.None)
                        providerCode = (int)pr.CardProvider;
                    else if (pr.CashProvider != PosProviderKind.None)
                        providerCode = (int)pr.CashProvider;
                    int printControlValue = printControl;
                    // For example, a provider code of 2 with a device row, or any device-confirmed
                    // payment, sends 0 to submitSales instead of the configured printControl. A
                    // sale that no device confirmed and that has no device row keeps the
                    // configured value.
                    if ((providerCode >= 1 && providerCode <= 4) & hasDevicePayment || paidOnDevice)
                    {
                        printControlValue = 0;
                    }
                    // Account links are committed before the cart is submitted and use the final
                    // transactionId, so a device-issued id is the one stored.
                    CommitOnCreditAccountLinks(dbo, transactionId, totalAmountlabel2, accountId, pendingCollections);
                    // submitSales receives the restamped payment rows along with the printer
                    // settings. The remainder box is cleared and the list refreshed afterwards.
                    cart[selectedPage].submitSales(transactionId, saleType, printControlValue, printerName, printerType, printerTitle, printerSubTitle, otherPrice, paymentHistories);
                    remainderTextBox.Text = "";
                    updateListView();
                    // Extra sale tabs are closed once their sale is done, while tab 0 always stays
                    // open.
                    if (selectedPage != 0)
                    {
                        removeNewSalesPage(selectedPage);
                    }
                }
                // This is reached after a completed sale or when there was nothing to sell. It
                // restores window order, puts the page back on cash and moves focus to the barcode
                // input.
                ReassertMainHiddenAndSalesInFront();
                cashRadio.Checked = true;
                try
                {
                    // The WPF view is set to the same cash selection, and its errors are ignored
                    // so the reset carries on.
                    _wpfView?.SetActivePaymentType(0);
                }
                catch
                {
                }
                FocusSalesBarcodeInput();
                // Window order and barcode focus are applied again through BeginInvoke, so they
                // run after the messages already queued on the UI thread.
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
                // The counter is logged before the decrement, so the end line shows the depth held
                // during this sale.
                Logger.Info("SubmitSale", "e d=" + _saleOperationDepth.ToString());
                Interlocked.Decrement(ref _saleOperationDepth);
                // Clearing the flag last reopens the guard at the top for the next submit.
                _saleInProgress = false;
            }
        }
    }
}
