/*
 * Confirms Token payments, records each completed sale's Token reference, and sends refunds or
 * full receipt voids through either the wired USB hub or the cloud basket API. A sale passes
 * through AwaitPaymentAsync, then ResolveTransactionIdWithDeviceReceipt, then RecordCompletedSale,
 * which saves a TokenSaleRefEntry for the transaction. Refunds and cancellations later load that
 * entry and branch on its IsHub flag. The static fields _lastResolvedDeviceReceiptNo,
 * _lastPostedCloudBasketJson and _lastBasketPostError carry state between these calls, so the
 * resolve step has to run just before recording for the device receipt number to be attached.
 * Failures come back as false or null, and where the code sets one, a user-facing message is left
 * in _lastBasketPostError.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using MelsaFen.Component.GeneralPages;
using MelsaFen.Data;
using MelsaFen.Data.utils;

namespace MelsaFen.utils
{
    public static partial class TokenIntegrationHelper
    {
        /// <summary>
        /// Result holder with public fields; StatusCode is nullable so a missing status stays
        /// distinct from a real value.
        /// </summary>
        public sealed class TokenAuthTestResult
        {
            public bool Ok;

            public string Detail;

            public string TokenPreview;

            public int? StatusCode;
        }

        /// <summary>
        /// Result holder with public fields; StatusCode and ReceiptLimitTl are nullable so an
        /// absent value is not confused with zero.
        /// </summary>
        public sealed class TokenFiscalFetchResult
        {
            public bool Ok;

            public string Detail;

            public string TerminalId;

            public string Source;

            public string MapSummary;

            public Dictionary<int, int> Map;

            public int? StatusCode;

            public double? ReceiptLimitTl;

            public string SectionLimitsSummary;
        }

        public sealed class TokenWirelessSendOptions
        {
            public bool SendWithoutPayment;

            public int DocumentType;

            public string Note;

            public string CustomerTaxId;

            public string InfoSerialNo;

            public double TaxFreeAmountTl;
        }

        /// <summary>
        /// Sends each pending account collection as its own Token basket and waits for its payment
        /// before moving to the next one. It returns silently when integration is off, accountId is
        /// not positive, or the list is null or empty. In each tuple, Item1 equal to 1 marks a card
        /// payment, Item2 is the amount, and Item3 is not read here.
        /// </summary>
        public static async Task SendPendingCariCollectionsAsTokenInfoReceiptsAsync(IWin32Window owner, int accountId, long saleTransactionId, List<Tuple<int, double, string>> pendingCollections)
        {
            if (!IsTokenIntegrationActive() || accountId <= 0 || pendingCollections == null || pendingCollections.Count == 0)
            {
                return;
            }
            string custName = "";
            string taxId = "";
            // Lookup errors are swallowed, so the baskets still go out with an empty name and tax
            // id.
            try
            {
                DBOperations dbo = new DBOperations();
                List<ACCOUNTS> accounts = dbo.GetAccounts(accountId, null, -1, null);
                if (accounts != null && accounts.Count > 0)
                {
                    custName = (accounts[0].NAME ?? "").Trim();
                    string contact = (accounts[0].CONTACT ?? "").Trim();
                    // Contact is appended only to a one-word name, so NAME "Demo" with CONTACT
                    // "Shop" becomes "Demo Shop", while a name that already contains a space is
                    // left unchanged.
                    if (!string.IsNullOrEmpty(contact) && custName.IndexOf(' ') < 0)
                    {
                        custName = (custName + " " + contact).Trim();
                    }
                    taxId = accounts[0].VKN ?? "";
                }
            }
            catch
            {
            }
            // Default document number is the sale id as invariant text, or the literal "CARI" when
            // there is no sale id; a stored receipt number for that sale replaces it below.
            string docNo = saleTransactionId > 0 ? saleTransactionId.ToString(CultureInfo.InvariantCulture) : "CARI";
            try
            {
                TokenSaleRefEntry sr = TokenSaleRefStore.GetForRefundLookup(saleTransactionId);
                if (sr != null && !string.IsNullOrWhiteSpace(sr.ReceiptNo))
                {
                    docNo = sr.ReceiptNo.Trim();
                }
            }
            catch
            {
            }
            // One date in dd-MM-yyyy form is shared by every collection in this run.
            string docDate = DateTime.Now.ToString("dd-MM-yyyy", CultureInfo.InvariantCulture);
            foreach (Tuple<int, double, string> p in pendingCollections)
            {
                // Null entries and amounts at or below 0.0001 are treated as nothing to collect.
                if (p == null || p.Item2 <= 0.0001)
                {
                    continue;
                }
                bool isCard = p.Item1 == 1;
                // Collections are awaited one at a time with the captured context kept, so the
                // payment dialogs that follow open on the caller's thread.
                string basketId = await ProcessTokenCariCollectionAsync(custName, taxId, p.Item2, isCard, docDate, docNo).ConfigureAwait(continueOnCapturedContext: true);
                // A failed basket is logged with the current error text, and the loop moves on, so
                // one failure does not stop the remaining collections.
                if (string.IsNullOrEmpty(basketId) || basketId == "SKIP")
                {
                    Log("cari_pending_fail", "tutar=" + p.Item2.ToString() + " err=" + LastBasketPostError);
                    continue;
                }
                if (basketId != "SKIP")
                {
                    try
                    {
                        // The payment result is not checked here; only exceptions are logged.
                        await AwaitPaymentAsync(owner, basketId, isCard, p.Item2).ConfigureAwait(continueOnCapturedContext: true);
                    }
                    catch (Exception pex2)
                    {
                        Log("cari_pending_wait_ex", pex2.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Gives the stored basket id for the transaction, or falls back to the transaction id as
        /// text when no reference is stored.
        /// </summary>
        public static string GetRefCode(long transactionId)
        {
            TokenSaleRefEntry sr = TokenSaleRefStore.GetForRefundLookup(transactionId);
            return sr?.BasketId ?? transactionId.ToString();
        }

        /// <summary>
        /// TID = adisyon numarası. ÖKC fiş/belge no ayrı (rapordaki 5700404 örneği); ödeme sonrası TID başka sayıya çekilmez.
        /// </summary>
        public static long ResolveTransactionIdWithDeviceReceipt(long provisionalTransactionId)
        {
            // Reset first so a receipt number left from an earlier sale cannot attach to this one
            // when the device reports none.
            _lastResolvedDeviceReceiptNo = 0L;
            long devReceipt = TokenWiredHubHelper.TakeLastCompletedReceiptNo();
            if (devReceipt > 0)
            {
                _lastResolvedDeviceReceiptNo = devReceipt;
                if (devReceipt != provisionalTransactionId)
                {
                    Log("tid_resolve", "adisyon=" + provisionalTransactionId.ToString() + " (ÖKC fiş no=" + devReceipt.ToString() + " ayrı tutulur, TID değiştirilmez)");
                }
            }
            // The id is always returned unchanged; the only effect is stashing the device receipt
            // number for the RecordCompletedSale call that follows.
            return provisionalTransactionId;
        }

        /// <summary>
        /// Market-scope shortcut with no restaurant order id.
        /// </summary>
        public static void RecordCompletedSale(long transactionId, string basketId, bool isCard, double totalAmount)
        {
            RecordCompletedSale(TokenRefScope.Market, transactionId, basketId, isCard, totalAmount, null);
        }

        public static void RecordCompletedSale(TokenRefScope scope, long transactionId, string basketId, bool isCard, double totalAmount, string restOrderId)
        {
            // Non-positive ids, blank basket ids and the "SKIP" marker save nothing.
            if (transactionId <= 0 || string.IsNullOrWhiteSpace(basketId) || basketId == "SKIP")
            {
                return;
            }
            string wireCaptured = TokenWiredHubHelper.PeekLastSuccessfulWireBasketJson();
            // Receipt number choice: after a resolve that stashed 812, the entry gets "812"; with
            // nothing stashed and tid 1234, it gets "1234".
            string receiptNo = _lastResolvedDeviceReceiptNo > 0
                ? _lastResolvedDeviceReceiptNo.ToString(CultureInfo.InvariantCulture)
                : transactionId.ToString(CultureInfo.InvariantCulture);
            // Cleared after use so the next recorded sale does not inherit this receipt number.
            _lastResolvedDeviceReceiptNo = 0L;
            // Both the wire basket JSON and the last cloud basket JSON are kept; a later refund
            // uses whichever fits its IsHub route.
            var entry = new TokenSaleRefEntry
            {
                BasketId = basketId,
                IsHub = IsHubWireBasketId(basketId),
                WireBasketJson = wireCaptured,
                CloudBasketJson = _lastPostedCloudBasketJson ?? "",
                ReceiptNo = receiptNo,
                TotalAmount = totalAmount,
                IsCard = isCard,
                SavedUtc = DateTime.UtcNow,
                RestOrderId = restOrderId ?? ""
            };
            // Stored per scope and transaction id; refund lookups read it back by transaction id.
            TokenSaleRefStore.Save(scope, transactionId, entry);
            Log("sale_ref", scope.ToString() + " tid=" + transactionId.ToString() + " receiptNo=" + receiptNo + " basket=" + basketId + " hub=" + entry.IsHub.ToString() + (string.IsNullOrEmpty(restOrderId) ? "" : " order=" + restOrderId));
        }

        /// <summary>
        /// Shows a modal wait dialog and returns an already-finished task, so the caller is blocked
        /// until the dialog closes. A blank or "SKIP" basket counts as paid without showing
        /// anything.
        /// </summary>
        public static Task<bool> AwaitPaymentAsync(IWin32Window owner, string basketId, bool isCreditCard, double totalAmount)
        {
            if (string.IsNullOrWhiteSpace(basketId) || basketId == "SKIP")
            {
                return Task.FromResult(result: true);
            }
            bool isHub = IsHubWireBasketId(basketId);
            using (TokenPaymentWaitDialog wait = new TokenPaymentWaitDialog(basketId, isCreditCard, totalAmount, isHub))
            {
                if (owner != null)
                {
                    wait.ShowDialog(owner);
                }
                else
                {
                    wait.ShowDialog();
                }
                // Any result other than "COMPLETED" fails. A closed sales screen, reported by the
                // dialog or by the hub hint, gets its own message, and the hint is taken.
                // CANCELLED and USER_CANCEL get a message that depends on wireless cloud mode.
                // Anything else gets a generic not-completed text.
                if (wait.PollResult != "COMPLETED")
                {
                    if (wait.PollResult == "SCREEN_CLOSED" || TokenWiredHubHelper.PeekSalesScreenClosedHint())
                    {
                        TokenWiredHubHelper.TakeSalesScreenClosedHint();
                        _lastBasketPostError = "Cihaz satış ekranında değil. ÖKC’de satış ekranını (TokenX Connect kablolu) açıp tekrar deneyin.";
                    }
                    else
                    {
                        _lastBasketPostError = wait.PollResult == "CANCELLED" || wait.PollResult == "USER_CANCEL" ? IsWirelessCloudMode() ? "İptal Edildi." : "Ödeme cihazda iptal / reddedildi." : "Ödeme tamamlanmadı.";
                    }
                    return Task.FromResult(result: false);
                }
            }
            return Task.FromResult(result: true);
        }

        /// <summary>
        /// Reads the receipt number from fiscal JSON, trying receiptNo, then ReceiptNo, then
        /// lastReceiptNo. A numeric value comes back as its text, and blank or unparsable input
        /// yields an empty string.
        /// </summary>
        private static string ExtractReceiptNoFromFiscal(string fiscalJson)
        {
            if (string.IsNullOrWhiteSpace(fiscalJson))
            {
                return "";
            }
            try
            {
                JObject jo = JObject.Parse(fiscalJson);
                return ((string)jo["receiptNo"] ?? (string)jo["ReceiptNo"] ?? (string)jo["lastReceiptNo"] ?? "").Trim();
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Returns null when payment did not complete; otherwise it returns the transaction id and
        /// records the sale when that id is positive.
        /// </summary>
        public static async Task<long?> AwaitPaymentAndRecordSaleAsync(IWin32Window owner, long transactionId, string basketId, bool isCreditCard, double totalAmount)
        {
            if (!await AwaitPaymentAsync(owner, basketId, isCreditCard, totalAmount).ConfigureAwait(continueOnCapturedContext: false))
            {
                return null;
            }
            // This must run between payment and recording so the device receipt number reaches the
            // saved entry.
            long effectiveTid = ResolveTransactionIdWithDeviceReceipt(transactionId);
            if (effectiveTid > 0)
            {
                RecordCompletedSale(TokenRefScope.Market, effectiveTid, basketId, isCreditCard, totalAmount, null);
            }
            return effectiveTid;
        }

        /// <summary>
        /// Inactive integration counts as success without sending anything. Otherwise the refund
        /// needs at least 0.01 in amount, at least one item, and a stored sale reference with a
        /// basket id, and it is routed by that reference's IsHub flag.
        /// </summary>
        public static async Task<bool> ProcessTokenRefundAsync(long transactionId, List<BARCODEDIMENSION> returnItems, double refundAmount, bool isCardPayment, bool isFullReceiptVoid)
        {
            if (!IsTokenIntegrationActive())
            {
                return true;
            }
            if (refundAmount < 0.01 || returnItems == null || returnItems.Count == 0)
            {
                _lastBasketPostError = "İade tutarı veya kalemler geçersiz.";
                return false;
            }
            TokenSaleRefEntry saleRef = TokenSaleRefStore.GetForRefundLookup(transactionId);
            if (saleRef == null || string.IsNullOrWhiteSpace(saleRef.BasketId))
            {
                _lastBasketPostError = "Bu satış için Token sepet kaydı bulunamadı (market veya restoran ref dosyası). Satış Token entegrasyonu açıkken ve ödeme tamamlandıktan sonra yapılmış olmalıdır.";
                return false;
            }
            // One payment row carries the whole refund amount, with TYPE 1 for card and 0 for
            // cash.
            List<PAYMENTHISTORY> phl = new List<PAYMENTHISTORY>
            {
                new PAYMENTHISTORY
                {
                    TRANSACTIONID = transactionId,
                    TYPE = (byte)(isCardPayment ? 1 : 0),
                    VALUE = refundAmount
                }
            };
            if (saleRef.IsHub)
            {
                return await ProcessHubRefundAsync(saleRef, returnItems, phl, refundAmount, isCardPayment, isFullReceiptVoid).ConfigureAwait(continueOnCapturedContext: false);
            }
            return await ProcessCloudRefundAsync(saleRef, returnItems, phl, refundAmount, isCardPayment, isFullReceiptVoid).ConfigureAwait(continueOnCapturedContext: false);
        }

        /// <summary>
        /// Hub refund: the DLL must exist and the hub must start with the configured company name
        /// before a refund basket tied to the original basket and its wire JSON is sent.
        /// </summary>
        private static async Task<bool> ProcessHubRefundAsync(TokenSaleRefEntry saleRef, List<BARCODEDIMENSION> returnItems, List<PAYMENTHISTORY> phl, double refundAmount, bool isCardPayment, bool isFullReceiptVoid)
        {
            if (!TokenWiredHubHelper.IsDllPresent())
            {
                _lastBasketPostError = "TokenHub\\IntegrationHub.dll bulunamadı.";
                return false;
            }
            if (!TokenWiredHubHelper.TryEnsureHubReady(Get("TOKEN_HUB_COMPANY_NAME").Trim()))
            {
                _lastBasketPostError = TokenWiredHubHelper.LastError ?? "USB Integration Hub başlatılamadı.";
                return false;
            }
            if (!TokenWiredHubHelper.TrySendRefundBasket(saleRef.BasketId, saleRef.WireBasketJson, returnItems, phl, refundAmount, isFullReceiptVoid, out string refundBasketId) || string.IsNullOrEmpty(refundBasketId))
            {
                // A message that is already set is kept; only an empty one is filled from the
                // hub's LastError or a generic text.
                if (string.IsNullOrEmpty(_lastBasketPostError))
                {
                    _lastBasketPostError = TokenWiredHubHelper.LastError ?? "ÖKC iade sepeti gönderilemedi.";
                }
                return false;
            }
            if (isCardPayment)
            {
                // A card refund waits on an ownerless modal dialog and fails unless the device
                // reports COMPLETED.
                using (TokenPaymentWaitDialog wait = new TokenPaymentWaitDialog(refundBasketId, isCreditCard: true, refundAmount, isHub: true))
                {
                    wait.ShowDialog();
                    if (wait.PollResult != "COMPLETED")
                    {
                        _lastBasketPostError = "Kart iadesi cihazda tamamlanmadı.";
                        return false;
                    }
                }
            }
            else
            {
                // A cash refund waits 800 ms and reads the sale signal once. Only an unexpected
                // non-null signal is logged, and the refund still counts as successful.
                await Task.Delay(800).ConfigureAwait(continueOnCapturedContext: false);
                string sig = TokenWiredHubHelper.TryConsumeWireSaleSignal(refundBasketId);
                if (sig != "COMPLETED" && sig != null && sig != "CANCELLED")
                {
                    Log("refund_hub", "nakit iade sinyal=" + (sig ?? "null"));
                }
            }
            Log("refund_ok", "hub tid-ref " + saleRef.BasketId + " refund=" + refundBasketId);
            return true;
        }

        /// <summary>
        /// Cloud refund: it needs an access token, a base URL with trailing slashes removed,
        /// context headers and the fiscal section map for the current terminal before it posts a
        /// return basket.
        /// </summary>
        private static async Task<bool> ProcessCloudRefundAsync(TokenSaleRefEntry saleRef, List<BARCODEDIMENSION> returnItems, List<PAYMENTHISTORY> phl, double refundAmount, bool isCardPayment, bool isFullReceiptVoid)
        {
            string token = await ObtainAccessTokenAsync(force: false).ConfigureAwait(continueOnCapturedContext: true);
            if (string.IsNullOrEmpty(token))
            {
                return false;
            }
            string baseUrl = Get("TOKEN_API_BASEURL").Trim().TrimEnd('/');
            if (string.IsNullOrEmpty(baseUrl))
            {
                _lastBasketPostError = "TOKEN_API_BASEURL boş.";
                return false;
            }
            if (!HasIntegrationContextHeader(out _, out _, out _))
            {
                _lastBasketPostError = BuildMissingContextHeaderMessage();
                return false;
            }
            try
            {
                // An exception while refreshing fiscal parameters is tolerated only when a map for
                // this terminal is already present.
                if (!await EnsureFiscalParametersAsync(token, baseUrl, force: false).ConfigureAwait(continueOnCapturedContext: true) || !HasFiscalMapForCurrentTerminal())
                {
                    _lastBasketPostError = "İade için mali kısım listesi alınamadı. Ayarlar → «Mali kısımları çek». " + (string.IsNullOrEmpty(LastFiscalError) ? "" : LastFiscalError);
                    return false;
                }
            }
            catch (Exception fex)
            {
                Log("fiscal_warn", fex.Message);
                if (!HasFiscalMapForCurrentTerminal())
                {
                    _lastBasketPostError = "İade için mali kısım listesi yok: " + fex.Message;
                    return false;
                }
            }
            // The refund gets a fresh GUID written under both key spellings, so it never reuses
            // the original sale's basket id.
            JObject body = BuildBasketPayload(returnItems, phl, refundAmount, isReturn: true);
            string refundId = Guid.NewGuid().ToString();
            body["basketID"] = refundId;
            body["basketId"] = refundId;
            // Only a full void links the refund to the original receipt number, and only when one
            // was stored.
            if (isFullReceiptVoid && !string.IsNullOrEmpty(saleRef.ReceiptNo))
            {
                body["receiptNo"] = saleRef.ReceiptNo;
                body["relatedReceiptNo"] = saleRef.ReceiptNo;
            }
            string json = body.ToString(Formatting.None);
            // Kept as the last posted cloud JSON, the same field RecordCompletedSale reads.
            _lastPostedCloudBasketJson = json;
            Log("refund_cloud", "tid-basket=" + saleRef.BasketId + " new=" + refundId + " void=1");
            // Candidate endpoint paths are all handed to PostBasketUrlsAsync.
            string[] urls = new string[4]
            {
                baseUrl + "/v1/instant-basket",
                baseUrl + "/v1/basket/instant",
                baseUrl + "/v1/baskets/instant",
                baseUrl + "/v1/basket"
            };
            string method = Get("TOKEN_BASKET_MODE");
            // Any mode other than "multi" (case-insensitive), including an empty setting, sets the
            // async flag.
            bool async = !string.Equals(method, "multi", StringComparison.OrdinalIgnoreCase);
            string bid = await PostBasketUrlsAsync(token, refundId, json, async, urls).ConfigureAwait(continueOnCapturedContext: true);
            if (bid == null)
            {
                if (string.IsNullOrEmpty(_lastBasketPostError))
                {
                    _lastBasketPostError = "Bulut iade sepeti gönderilemedi.";
                }
                return false;
            }
            if (isCardPayment)
            {
                using (TokenPaymentWaitDialog wait = new TokenPaymentWaitDialog(bid, isCreditCard: true, refundAmount, isHub: false))
                {
                    wait.ShowDialog();
                    if (wait.PollResult != "COMPLETED")
                    {
                        _lastBasketPostError = "Kart iadesi Token/cihazda tamamlanmadı.";
                        return false;
                    }
                }
            }
            else
            {
                // A cash refund polls at most 10 times, 700 ms apart, and stops early on
                // COMPLETED, NOT_FOUND or CANCELLED. The method returns true whatever the last
                // status was.
                for (int a = 0; a < 10; a++)
                {
                    string st = await PollTokenBasketAsync(bid).ConfigureAwait(continueOnCapturedContext: false);
                    if (st == "COMPLETED" || st == "NOT_FOUND")
                    {
                        break;
                    }
                    if (st == "CANCELLED")
                    {
                        Log("refund_cloud_poll", "nakit iade CANCELLED");
                        break;
                    }
                    await Task.Delay(700).ConfigureAwait(continueOnCapturedContext: false);
                }
            }
            return true;
        }

        /// <summary>
        /// Voids a recorded sale as a full refund of one placeholder line priced at the absolute
        /// total with zero KDV, so a stored total of -150.5 refunds 150.5. The lookup here runs
        /// before the integration-active check, so a missing record fails even when integration is
        /// off, and a zero total is later rejected by the 0.01 minimum.
        /// </summary>
        public static Task<bool> CancelCompletedSaleAsync(long transactionId)
        {
            TokenSaleRefEntry sale = TokenSaleRefStore.GetForRefundLookup(transactionId);
            if (sale == null)
            {
                _lastBasketPostError = "Token satış kaydı bulunamadı.";
                return Task.FromResult(result: false);
            }
            bool isCardPayment = sale.IsCard;
            List<BARCODEDIMENSION> items = new List<BARCODEDIMENSION>
            {
                new BARCODEDIMENSION
                {
                    BARCODE = "8690000000017",
                    NAME = "Fiş iptali",
                    QUANTITY = 1.0,
                    SALESPRICE = Math.Abs(sale.TotalAmount),
                    KDV = 0.0
                }
            };
            return ProcessTokenRefundAsync(transactionId, items, Math.Abs(sale.TotalAmount), isCardPayment, isFullReceiptVoid: true);
        }
    }
}
