/*
 * Validates a current-account history entry and saves it, sending type-2 entries that have a cash
 * or card choice through a POS provider first. SaveAsync checks the amount, type and payment
 * choice, then asks PosIntegrationConfig which provider applies. For a provider, it builds the
 * customer name, tax id and reference document from the account and its newest type-1 history row,
 * sends the amount to the device and waits for the outcome, saving only after a confirmed payment.
 * A "SKIP" reply or no provider leads to the direct save at the end, where types 2 and 4 are
 * stored negated. TryRecordCariProductPayments then stores any sale lines against the saved
 * history row.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using MelsaFen.Business;
using MelsaFen.Component.GeneralPages;
using MelsaFen.Data.utils;
using MelsaFen.utils;
using MelsaFen.utils.GardatixMessageBox;

namespace MelsaFen.Component.SaleOnCreditPages
{
    /// <summary>
    /// Cari hesap işlem kaydı + ödeme yöntemi (POS) akışı.
    /// </summary>
    internal static class CariAddAccountHistorySaveHelper
    {
        /// <returns>true: kaydedildi, false: iptal veya hata.</returns>
        public static async Task<bool> SaveAsync(
            IWin32Window owner,
            DBOperations dbo,
            int accountId,
            int historyId,
            DateTime updatedDate,
            int selectedType,
            double pricePositive,
            string note,
            string customerName,
            bool cashSelected,
            bool creditSelected,
            IList<OdealIntegrationHelper.OdealCariSaleLine> odealSaleLines = null)
        {
            // This is an exact comparison with zero, so any other value, including a negative one,
            // passes on to the later steps.
            if (pricePositive == 0d)
            {
                GardatixMessageBox.Show(owner, string.Format(TranslateHelper.checkAndTranslate("Lütfen girilen tutarı kontrol edin!")),
                    string.Format(TranslateHelper.checkAndTranslate("Uyarı!")),
                    MessageBoxButtons.OK, MessageBoxIcon.Exclamation, true);
                return false;
            }

            // A type of zero or below means no transaction type was chosen, so nothing is saved
            // and false is returned.
            if (selectedType <= 0)
            {
                GardatixMessageBox.Show(owner, string.Format(TranslateHelper.checkAndTranslate("Lütfen işlem türünü seçin!")),
                    string.Format(TranslateHelper.checkAndTranslate("Uyarı!")),
                    MessageBoxButtons.OK, MessageBoxIcon.Exclamation, true);
                return false;
            }

            // Type 2 needs a cash or card choice; the device branch below depends on this flag to
            // pick cash or card.
            if (selectedType == 2 && !(cashSelected || creditSelected))
            {
                GardatixMessageBox.Show(owner, string.Format(TranslateHelper.checkAndTranslate("Lütfen ödeme şekli seçin!")),
                    string.Format(TranslateHelper.checkAndTranslate("Uyarı!")),
                    MessageBoxButtons.OK, MessageBoxIcon.Exclamation, true);
                return false;
            }

            // posKind stays None for every type except 2, which leaves the provider block skipped
            // and sends control straight to the direct save.
            var posKind = PosProviderKind.None;
            if (selectedType == 2 && (cashSelected || creditSelected))
            {
                // creditSelected tells the resolver whether a card payment is wanted; posAbort set
                // to true ends the method with false and no message from this method.
                posKind = PosIntegrationConfig.ResolveForSale(creditSelected, out var posAbort, null, owner);
                if (posAbort)
                    return false;
            }

            var odealActive = posKind == PosProviderKind.Odeal;
            var tokenActive = posKind == PosProviderKind.Token;
            var huginActive = posKind == PosProviderKind.Hugin;
            var ingenicoActive = posKind == PosProviderKind.Ingenico;
            // posKind can only be set when selectedType is 2, so in practice this block runs
            // whenever the resolver returned one of these four kinds.
            if ((odealActive || tokenActive || huginActive || ingenicoActive) && selectedType == 2)
            {
                var isCreditCard = creditSelected;
                // Used only in user-facing messages; any kind not matched by the first three tests
                // gets the last label.
                string integrationName = odealActive ? "Ödeal" : huginActive ? "Hugin S1" : ingenicoActive ? "Ingenico GMP3" : "Token (Beko)";

                try
                {
                    // Defaults used when the lookup below finds nothing: empty tax id and document
                    // number, and today's date formatted with the invariant culture so the
                    // day-month-year text does not depend on the machine's locale.
                    var taxId = "";
                    var documentNo = "";
                    var documentDate = DateTime.Now.ToString("dd-MM-yyyy", CultureInfo.InvariantCulture);
                    var resolvedCustomerName = customerName ?? "";

                    // Every failure in this lookup is swallowed, so a database error leaves the
                    // defaults in place and the payment still goes to the device.
                    try
                    {
                        var curAcc = dbo.GetAccounts(accountId);
                        if (curAcc != null && curAcc.Count > 0)
                        {
                            taxId = curAcc[0].VKN ?? "";
                            var accCompany = (curAcc[0].NAME ?? "").Trim();
                            var accContact = (curAcc[0].CONTACT ?? "").Trim();
                            // Example: with an empty customerName, NAME "Store" and CONTACT
                            // "Manager", the name becomes "Store Manager"; a name that already
                            // contains a space, or that equals the contact ignoring case, is kept
                            // unchanged.
                            if (string.IsNullOrWhiteSpace(resolvedCustomerName)) resolvedCustomerName = accCompany;
                            if (!string.IsNullOrEmpty(accContact) && resolvedCustomerName.IndexOf(' ') < 0 &&
                                !string.Equals(resolvedCustomerName, accContact, StringComparison.OrdinalIgnoreCase))
                                resolvedCustomerName = (resolvedCustomerName + " " + accContact).Trim();
                        }

                        var hist = dbo.GetAccountHistory(accountId, -1);
                        if (hist != null)
                        {
                            // Picks the newest non-deleted type-1 row with a positive
                            // TRANSACTIONID; its timestamp and id become the reference document
                            // date and number.
                            var lastSale = hist
                                .Where(h => h != null && !h.DELETED && h.TYPE == 1 &&
                                            h.TRANSACTIONID.HasValue && h.TRANSACTIONID.Value > 0L)
                                .OrderByDescending(h => h.TIMESTAMP)
                                .FirstOrDefault();
                            if (lastSale != null)
                            {
                                documentDate = lastSale.TIMESTAMP.ToString("dd-MM-yyyy", CultureInfo.InvariantCulture);
                                // The transaction id is the fallback document number; the stored
                                // receipt numbers below replace it when present.
                                documentNo = lastSale.TRANSACTIONID.Value.ToString(CultureInfo.InvariantCulture);

                                try
                                {
                                    // Each store lookup has its own catch so one failing does not
                                    // stop the other; if both return a receipt number, the second
                                    // one wins because it runs last.
                                    var tokenRef = TokenSaleRefStore.GetForRefundLookup(lastSale.TRANSACTIONID.Value);
                                    if (tokenRef != null && !string.IsNullOrWhiteSpace(tokenRef.ReceiptNo))
                                        documentNo = tokenRef.ReceiptNo.Trim();
                                }
                                catch { }

                                try
                                {
                                    var huginRef = HuginSaleRefStore.GetForRefundLookup(lastSale.TRANSACTIONID.Value);
                                    if (huginRef != null && !string.IsNullOrWhiteSpace(huginRef.ReceiptNo))
                                        documentNo = huginRef.ReceiptNo.Trim();
                                }
                                catch { }
                            }
                        }
                    }
                    catch { }

                    // An empty list is treated the same as null, so later calls see null whenever
                    // there are no lines.
                    IList<OdealIntegrationHelper.OdealCariSaleLine> linesForOdeal = null;
                    if (odealSaleLines != null && odealSaleLines.Count > 0)
                        linesForOdeal = odealSaleLines;

                    string refCode;
                    if (huginActive)
                    {
                        // A null result means the basket was not sent (handled further down),
                        // "SKIP" bypasses the wait and the save here, and any other value is the
                        // reference the wait step uses.
                        refCode = await HuginIntegrationHelper.SendCurrentAccountPaymentAsync(
                            resolvedCustomerName, pricePositive, isCreditCard,
                            string.IsNullOrWhiteSpace(taxId) ? null : taxId,
                            documentNo, documentDate);
                        if (refCode != null && refCode != "SKIP")
                        {
                            var ok = await HuginIntegrationHelper.AwaitChargeAccountAsync(
                                owner, refCode, pricePositive, isCreditCard,
                                resolvedCustomerName, string.IsNullOrWhiteSpace(taxId) ? null : taxId, documentNo, documentDate);
                            if (ok)
                            {
                                // The amount is stored negated, e.g. 150.0 becomes -150.0; accType
                                // is 1 for card and 0 for cash, and historyId -1 means a new row
                                // instead of an update.
                                double basePrice = pricePositive * -1d;
                                int accType = isCreditCard ? 1 : 0;
                                if (historyId == -1)
                                    dbo.AddAccountHistory(accountId, updatedDate, selectedType, accType, basePrice, note ?? "", -1L, -1);
                                else
                                    dbo.UpdateAccountHistory(historyId, accountId, updatedDate, selectedType, basePrice, note ?? "", -1, -1);
                                // For a new row the hint is -1, so the helper looks up the latest
                                // history id for the account instead.
                                TryRecordCariProductPayments(accountId, historyId, linesForOdeal);

                                ThemedMessageBox.ShowFromWinForms(owner, "Ödeme başarılı! Cari hesaba kaydedildi.", "Başarılı", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk, true, null, null);
                                return true;
                            }

                            // Any result other than true from the wait step ends here with no
                            // database write.
                            ThemedMessageBox.ShowFromWinForms(owner, "İşlem iptal edildi veya tamamlanamadı.", "İptal", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation, true, null, null);
                            return false;
                        }
                    }
                    else if (ingenicoActive)
                    {
                        // There is no separate wait step here: any non-null result other than
                        // "SKIP" is treated as paid and saved at once.
                        refCode = await IngenicoIntegrationHelper.ProcessIngenicoCariCollectionAsync(
                            resolvedCustomerName,
                            taxId,
                            pricePositive,
                            isCreditCard,
                            documentDate,
                            documentNo);
                        if (refCode != null && refCode != "SKIP")
                        {
                            double basePrice = pricePositive * -1d;
                            int accType = isCreditCard ? 1 : 0;
                            if (historyId == -1)
                                dbo.AddAccountHistory(accountId, updatedDate, selectedType, accType, basePrice, note ?? "", -1L, -1);
                            else
                                dbo.UpdateAccountHistory(historyId, accountId, updatedDate, selectedType, basePrice, note ?? "", -1, -1);
                            TryRecordCariProductPayments(accountId, historyId, linesForOdeal);
                            ThemedMessageBox.ShowFromWinForms(owner, "Ödeme başarılı! Cari hesaba kaydedildi.", "Başarılı", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk, true, null, null);
                            return true;
                        }
                    }
                    else if (odealActive)
                    {
                        // Unlike the other branches, this one passes the caller's customerName
                        // rather than the resolved name, skips the tax id and document data, and
                        // is the only one that sends the sale lines to the device.
                        refCode = await OdealIntegrationHelper.SendCurrentAccountPaymentAsync(
                            customerName ?? "", "Müşterisi", "", "GİRDİ", "MERKEZİ", pricePositive, isCreditCard, "", linesForOdeal);
                    }
                    else
                    {
                        refCode = await TokenIntegrationHelper.SendCurrentAccountPaymentAsync(
                            resolvedCustomerName, "", "", "GİRDİ", "MERKEZİ", pricePositive, isCreditCard, documentNo, taxId,
                            documentDate, documentNo);
                    }

                    // A null reference means the basket could not be sent; the provider's
                    // LastBasketPostError text is appended when it is not blank, and nothing is
                    // saved.
                    if (refCode == null)
                    {
                        var postErr = huginActive
                            ? HuginIntegrationHelper.LastBasketPostError
                            : ingenicoActive
                            ? IngenicoIntegrationHelper.LastBasketPostError
                            : tokenActive
                                ? TokenIntegrationHelper.LastBasketPostError
                                : OdealIntegrationHelper.LastBasketPostError;
                        var failMsg = integrationName + " cihazına sepet gönderilemedi. Lütfen bağlantınızı kontrol edin.";
                        if (!string.IsNullOrWhiteSpace(postErr)) failMsg += "\n\nDetay: " + postErr;
                        if (huginActive || ingenicoActive)
                            ThemedMessageBox.ShowFromWinForms(owner, failMsg, "Hata", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error, true, null, null);
                        else
                            GardatixMessageBox.Show(owner, "\n\n" + failMsg, "Hata", MessageBoxButtons.OK, MessageBoxIcon.Error, true);
                        return false;
                    }
                    // A "SKIP" reply skips both the device wait and the save inside this block;
                    // control leaves the try and reaches the direct save below, which records the
                    // entry without device confirmation.
                    if (refCode != "SKIP")
                    {
                        if (odealActive)
                        {
                            // The dialog is modal, and PollResult "COMPLETED" is the only success;
                            // any other result deletes the basket, and a failure of that delete is
                            // caught by the outer handler.
                            using (var waitDlg = new OdealPaymentWaitDialog(refCode, isCreditCard, pricePositive))
                            {
                                waitDlg.ShowDialog(owner);

                                if (waitDlg.PollResult == "COMPLETED")
                                {
                                    double basePrice = pricePositive * -1d;
                                    int accType = isCreditCard ? 1 : 0;
                                    if (historyId == -1)
                                        dbo.AddAccountHistory(accountId, updatedDate, selectedType, accType, basePrice, note ?? "", -1L, -1);
                                    else
                                        dbo.UpdateAccountHistory(historyId, accountId, updatedDate, selectedType, basePrice, note ?? "", -1, -1);
                                    TryRecordCariProductPayments(accountId, historyId, linesForOdeal);

                                    GardatixMessageBox.Show(owner, "\n\nÖdeme başarılı! Cari hesaba kaydedildi.", "Başarılı", MessageBoxButtons.OK, MessageBoxIcon.Asterisk, true);
                                    return true;
                                }
                                else
                                {
                                    await OdealIntegrationHelper.DeleteBasketAsync(refCode);
                                    GardatixMessageBox.Show(owner, "\n\nİşlem iptal edildi veya tamamlanamadı.", "İptal", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, true);
                                    return false;
                                }
                            }
                        }

                        _ = TokenIntegrationHelper.IsHubWireBasketId(refCode);
                        // Only the tokenActive case gets here, since every other provider branch
                        // has already returned or fallen through. A fresh transaction id is taken
                        // before the wait and handed to the sale-recording call; success needs a
                        // positive id back.
                        long tkSaleTxnCari = dbo.NewTransactionId();
                        var paidTxn = await TokenIntegrationHelper.AwaitPaymentAndRecordSaleAsync(
                            owner, tkSaleTxnCari, refCode, isCreditCard, pricePositive);
                        if (paidTxn.HasValue && paidTxn.Value > 0)
                        {
                            double basePrice = pricePositive * -1d;
                            int accType = isCreditCard ? 1 : 0;
                            if (historyId == -1)
                                dbo.AddAccountHistory(accountId, updatedDate, selectedType, accType, basePrice, note ?? "", -1L, -1);
                            else
                                dbo.UpdateAccountHistory(historyId, accountId, updatedDate, selectedType, basePrice, note ?? "", -1, -1);
                            TryRecordCariProductPayments(accountId, historyId, linesForOdeal);

                            GardatixMessageBox.Show(owner, "\n\nÖdeme başarılı! Cari hesaba kaydedildi.", "Başarılı", MessageBoxButtons.OK, MessageBoxIcon.Asterisk, true);
                            return true;
                        }
                        else
                        {
                            // The basket is deleted only in hub mode, and errors from that delete
                            // are ignored so the cancel message is always shown.
                            if (TokenIntegrationHelper.IsWiredIntegrationHubMode())
                            {
                                try
                                {
                                    await TokenIntegrationHelper.DeleteBasketAsync(refCode);
                                }
                                catch { }
                            }
                            GardatixMessageBox.Show(owner, "\n\nİşlem iptal edildi veya tamamlanamadı.", "İptal", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, true);
                            return false;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any exception in the provider block, including one from the database write
                    // after a device success, is logged under a tag built from the active kind and
                    // reported as a failure with false.
                    Logger.Error("Cari" + (odealActive ? "Odeal" : huginActive ? "Hugin" : ingenicoActive ? "Ingenico" : "Token") + "Payment", ex.Message);
                    GardatixMessageBox.Show(owner, "\n\n" + integrationName + " işlemi sırasında hata: " + ex.Message, "Hata", MessageBoxButtons.OK, MessageBoxIcon.Error, true);
                    return false;
                }
            }

            // Reached for types other than 2, for type 2 with no provider, and after a "SKIP"
            // reply. Types 2 and 4 are stored negative, e.g. 200 becomes -200; other types keep
            // the positive amount.
            var basePriceNormal = pricePositive;
            if (selectedType == 2 || selectedType == 4)
                basePriceNormal = basePriceNormal * -1d;

            // accountType follows creditSelected for every type, not only type 2.
            int accountType = creditSelected ? 1 : 0;
            if (historyId == -1)
                dbo.AddAccountHistory(accountId, updatedDate, selectedType, accountType, basePriceNormal, note ?? "", -1L, -1);
            else
                dbo.UpdateAccountHistory(historyId, accountId, updatedDate, selectedType, basePriceNormal, note ?? "", -1, -1);

            // Sale lines are stored only for type 2 entries that came with at least one line.
            if (selectedType == 2 && odealSaleLines != null && odealSaleLines.Count > 0)
                TryRecordCariProductPayments(accountId, historyId, odealSaleLines);

            return true;
        }

        /// <summary>
        /// Stores sale lines against a history row: a positive hint is used as is, otherwise the
        /// latest history id for the account is fetched with argument 2. Errors are only logged, so
        /// a payment already saved still makes SaveAsync return true.
        /// </summary>
        private static void TryRecordCariProductPayments(int accountId, int historyIdHint, IList<OdealIntegrationHelper.OdealCariSaleLine> lines)
        {
            if (lines == null || lines.Count == 0) return;
            try
            {
                int aid = historyIdHint > 0 ? historyIdHint : CariProductPaymentStore.GetLatestHistoryId(accountId, 2);
                CariProductPaymentStore.AddPayments(accountId, aid, lines);
            }
            catch (Exception ex)
            {
                Logger.Error("CariProductPaymentRecord", ex.Message);
            }
        }
    }
}
