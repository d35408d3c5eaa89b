/*
 * Turns a restaurant order into a recorded sale, either for the whole bill or for a chosen subset
 * of its items. When DataServiceFactory.UseRemote is set, both public methods hand the order id
 * and payments to RemoteRestaurantClient.Checkout. Otherwise WriteSaleAndPayments builds sales
 * rows grouped by barcode, adds cover/service and discount rows on a full checkout, books payments
 * net of change, and deducts recipe stock, all under one new transaction id. A full checkout then
 * closes the order through CloseOrderSafe. A partial checkout removes the paid items and then
 * either closes the order or keeps it open with a reduced gross.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using MelsaFen.Business;
using MelsaFen.Component.RestaurantPages;
using MelsaFen.DataAccess;

namespace MelsaFen.utils.Restaurant {
    public static class RestaurantCheckoutHelper {

        /// <summary>
        /// Settles every active item of the order, with the order discount, cover and service
        /// applied. The sale is written before the order is closed, so a close failure surfaces
        /// only after the sale already exists.
        /// </summary>
        public static CheckoutResult CompleteOrder(RestOrder order, IList<RestOrderItem> items, IList<PaymentEntry> payments) {
            if (DataServiceFactory.UseRemote) {
                if (order == null) throw new ArgumentNullException("order");
                // The remote call gets a null item list here, while the partial path passes the
                // selected ids.
                return RemoteRestaurantClient.Checkout(order.Id, payments, null);
            }
            var core = WriteSaleAndPayments(order, items, payments, true);
            CloseOrderSafe(order, core.TotalPaid, payments, order.DiscountTotal);
            core.OrderClosed = true;
            // Counts only non-cancelled, non-gratis items, the same filter WriteSaleAndPayments
            // uses for billing.
            core.PaidItemCount = items == null ? 0 : items.Count(i => !i.Cancelled && !i.IsGratis);
            core.RemainingItemCount = 0;
            return core;
        }

        /// <summary>
        /// Bills only the items whose ids are in paidItemIds. No order discount, cover or service
        /// is applied, and the order stays open while other active items remain.
        /// </summary>
        public static CheckoutResult CompletePartialItems(RestOrder order, IList<RestOrderItem> allItems, IList<string> paidItemIds, IList<PaymentEntry> payments) {
            if (DataServiceFactory.UseRemote) {
                if (order == null) throw new ArgumentNullException("order");
                return RemoteRestaurantClient.Checkout(order.Id, payments, paidItemIds);
            }

            if (order == null) throw new ArgumentNullException("order");
            if (payments == null || payments.Count == 0) throw new InvalidOperationException("Ödeme listesi boş.");
            if (paidItemIds == null || paidItemIds.Count == 0) throw new InvalidOperationException("Ödenecek ürün seçilmedi.");

            // Id matching against the selection ignores case.
            var idSet = new HashSet<string>(paidItemIds, StringComparer.OrdinalIgnoreCase);
            var billable = (allItems ?? new List<RestOrderItem>())
                .Where(i => i != null && !i.Cancelled && !i.IsGratis && idSet.Contains(i.Id))
                .ToList();
            if (billable.Count == 0) throw new InvalidOperationException("Seçilen ürünler adisyonda bulunamadı.");

            // Captured before any removal, so it reflects the items left on the order after this
            // payment.
            var remaining = (allItems ?? new List<RestOrderItem>())
                .Where(i => i != null && !i.Cancelled && !i.IsGratis && !idSet.Contains(i.Id))
                .ToList();

            // The sale is written first; a failure when removing an item afterwards is logged, the
            // item stays visible, and the checkout stops with an error so it is not billed again unnoticed.
            var core = WriteSaleAndPayments(order, billable, payments, false);

            var notRemoved = new List<string>();
            foreach (var it in billable) {
                try { RestaurantDataHelper.RemoveOrderItem(order.Id, it.Id); }
                catch (Exception ex) {
                    Logger.Error("CompletePartialItems.Remove", it.Id + ": " + ex.Message);
                    notRemoved.Add(it.Id);
                }
            }

            // Removes the paid items from the caller's list in place. Items whose database removal
            // failed stay in the list, so the caller still shows them.
            foreach (var it in billable) {
                if (notRemoved.Contains(it.Id)) continue;
                var dbItem = allItems.FirstOrDefault(x => x.Id == it.Id);
                if (dbItem != null) allItems.Remove(dbItem);
            }

            if (notRemoved.Count > 0)
                throw new InvalidOperationException("Satış kaydedildi ama bazı ürünler adisyondan silinemedi. Tekrar ödeme almadan önce yenileyin.");

            // The order gross is reset to the sum of the unpaid lines. For example, with 120 on
            // the order and 45 paid, it becomes 75.
            var remainingGross = remaining.Sum(i => i.LineTotal);
            order.GrossTotal = remainingGross;

            // With nothing left, the order is closed, and the payment summary records a discount
            // of 0 because none was applied.
            if (remaining.Count == 0) {
                CloseOrderSafe(order, core.TotalPaid, payments, 0);
                core.OrderClosed = true;
            } else {
                core.OrderClosed = false;
                // Reopening the header is best effort. A failure is only logged, and the sale and
                // removals stand.
                try {
                    order.Status = RestOrderStatus.Open;
                    RestaurantDataHelper.UpdateOrderHeader(order);
                } catch (Exception ex) {
                    Logger.Error("CompletePartialItems.UpdateHeader", ex.Message);
                }
            }

            core.PaidItemCount = billable.Count;
            core.RemainingItemCount = remaining.Count;
            // Replaces the note built by WriteSaleAndPayments with one that also carries the item
            // counts.
            core.Note = string.Format("PARTIAL TX:{0} | paidItems={1} | remain={2} | paid={3:0.##}",
                core.TransactionId, billable.Count, remaining.Count, core.TotalPaid);
            return core;
        }

        /// <summary>
        /// Shared by both checkout paths. It filters the items again, so cancelled, gratis and null
        /// entries are never billed, and an empty result throws before anything is written.
        /// </summary>
        private static CheckoutResult WriteSaleAndPayments(RestOrder order, IList<RestOrderItem> billableSource, IList<PaymentEntry> payments, bool applyOrderDiscount) {
            var billable = (billableSource ?? new List<RestOrderItem>())
                .Where(i => i != null && !i.Cancelled && !i.IsGratis)
                .ToList();
            if (billable.Count == 0) throw new InvalidOperationException("Adisyonda satışa dönüştürülecek kalem yok.");

            var dbOps = new DBOperations();
            // One id ties together every sales row and payment row written below.
            long transactionId = dbOps.NewTransactionId();
            double gross = billable.Sum(i => i.LineTotal);
            // The discount is capped at the gross. A discount total of 250 on a gross of 200 gives
            // 200.
            double discount = applyOrderDiscount ? Math.Min(order.DiscountTotal, gross) : 0;

            var sales = new List<MelsaFen.Data.utils.SALESFACT>();
            // Items are merged by trimmed barcode, ignoring case, so repeated orders of one
            // product become a single row.
            foreach (var grp in billable.GroupBy(i => (i.Barcode ?? "").Trim(), StringComparer.OrdinalIgnoreCase)) {
                string barcode = grp.Key;
                if (string.IsNullOrEmpty(barcode)) barcode = grp.First().Barcode ?? "";
                double qty = grp.Sum(i => i.Quantity);
                double lineTotal = grp.Sum(i => i.LineTotal);
                // The unit price is the group's line total over its quantity, rounded to 4 places.
                // Lines of qty 2 for 30 and qty 1 for 12 give 42 / 3 = 14. A near-zero quantity
                // falls back to the first item's unit price.
                double unitPrice = qty > 0.0001 ? Math.Round(lineTotal / qty, 4, MidpointRounding.AwayFromZero) : grp.First().UnitPrice;
                // Takes the first positive VAT rate in the group, or 0 if none; the product lookup
                // may then fill it in.
                double kdv = grp.Select(i => i.Kdv).FirstOrDefault(k => k > 0);
                var sale = new MelsaFen.Data.utils.SALESFACT {
                    TRANSACTIONID = transactionId,
                    BARCODE = barcode,
                    TIMESTAMP = DateTime.Now,
                    QUANTITY = qty,
                    SALESPRICE = unitPrice,
                    BUYINGPRICE = 0,
                    KDV = kdv
                };
                // Product lookup failures are swallowed, leaving the buying price at 0 and the VAT
                // as taken from the items.
                try {
                    var product = dbOps.GetProduct(barcode);
                    if ((object)product != null) {
                        sale.BUYINGPRICE = product.BUYINGPRICE;
                        if (sale.KDV <= 0) sale.KDV = product.KDV;
                    }
                }
                catch { }
                sales.Add(sale);
            }

            if (applyOrderDiscount && order != null) {
                // The guest count is floored at 1. A fee of 10 with 0 guests gives a cover of 10,
                // and a 10% service on a gross of 200 adds 20, for an extra row of 30.
                var cover = Math.Round(order.CoverFeePerGuest * Math.Max(1, order.GuestCount), 2, MidpointRounding.AwayFromZero);
                var service = Math.Round(gross * (order.ServicePercent / 100.0), 2, MidpointRounding.AwayFromZero);
                var extra = cover + service;
                if (extra > 0.0001) {
                    sales.Add(new MelsaFen.Data.utils.SALESFACT {
                        TRANSACTIONID = transactionId,
                        BARCODE = "%M",
                        TIMESTAMP = DateTime.Now,
                        QUANTITY = 1,
                        SALESPRICE = Math.Round(extra, 2, MidpointRounding.AwayFromZero),
                        BUYINGPRICE = 0,
                        KDV = 0
                    });
                }
                // The discount is written as a negative-priced row, so the rows' sum is the amount
                // due.
                if (discount > 0.0001) {
                    sales.Add(new MelsaFen.Data.utils.SALESFACT {
                        TRANSACTIONID = transactionId,
                        BARCODE = "%İ",
                        TIMESTAMP = DateTime.Now,
                        QUANTITY = 1,
                        SALESPRICE = -Math.Round(discount, 2, MidpointRounding.AwayFromZero),
                        BUYINGPRICE = 0,
                        KDV = 0
                    });
                }
            }

            var pays = new List<MelsaFen.Data.utils.PAYMENTHISTORY>();
            double totalPaid = 0;
            // Cash handed over beyond the bill (the sales rows' sum) is change given back: the
            // cash is booked less the change.
            double change = payments.Sum(p => p.Amount) - sales.Sum(s => s.QUANTITY * s.SALESPRICE);
            foreach (var p in payments) {
                // Types other than 1 and 4 are stored as 0, and only those type-0 entries absorb
                // change.
                byte type = 0;
                if (p.Type == 1) type = 1;
                else if (p.Type == 4) type = 4;
                double amount = p.Amount;
                // Change under half a cent is ignored.
                if (type == 0 && change > 0.005) {
                    double back = Math.Min(change, amount);
                    amount -= back;
                    change -= back;
                }
                pays.Add(new MelsaFen.Data.utils.PAYMENTHISTORY {
                    TRANSACTIONID = transactionId,
                    TYPE = type,
                    VALUE = Math.Round(amount, 2, MidpointRounding.AwayFromZero)
                });
                // The unrounded amount is added, so TotalPaid can differ from the stored rounded
                // values by fractions of a cent.
                totalPaid += amount;
            }

            dbOps.AddSalesfactList(sales, pays);

            // Stock is deducted after the sale is written. A deduction failure is logged and
            // yields no warnings but does not undo the sale.
            List<string> stockWarnings;
            try {
                var barcodeQty = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase);
                foreach (var it in billable) {
                    // Quantities are keyed by the untrimmed barcode, unlike the sales grouping
                    // above, and blank barcodes are skipped.
                    if (string.IsNullOrWhiteSpace(it.Barcode)) continue;
                    double cur;
                    barcodeQty.TryGetValue(it.Barcode, out cur);
                    barcodeQty[it.Barcode] = cur + it.Quantity;
                }
                stockWarnings = RecipeStore.DeductForSale(barcodeQty);
            }
            catch (Exception ex) {
                MelsaFen.Business.Logger.Error("RestaurantCheckoutHelper.RecipeDeduct", ex.Message);
                stockWarnings = new List<string>();
            }

            return new CheckoutResult {
                TransactionId = transactionId,
                TotalPaid = totalPaid,
                StockWarnings = stockWarnings,
                Note = string.Format("TX:{0} | gross={1:0.##} | disc={2:0.##} | paid={3:0.##}", transactionId, gross, discount, totalPaid)
            };
        }

        /// <summary>
        /// Tries to close with the payment summary, then retries once with the plain text CLOSED.
        /// Only a second failure throws. The in-memory order is marked closed only after a close
        /// call succeeds.
        /// </summary>
        private static void CloseOrderSafe(RestOrder order, double totalPaid, IList<PaymentEntry> payments, double discountToApply) {
            string payJson = SummarizePayments(payments, order, discountToApply, totalPaid);
            try {
                RestaurantDataHelper.CloseOrder(order.Id, totalPaid, payJson);
                order.Status = RestOrderStatus.Closed;
                order.ClosedAt = DateTime.Now;
            }
            catch (Exception ex) {
                Logger.Error("RestaurantCheckoutHelper.CloseOrder", ex.Message);
                try {
                    RestaurantDataHelper.CloseOrder(order.Id, totalPaid, "CLOSED");
                    order.Status = RestOrderStatus.Closed;
                    order.ClosedAt = DateTime.Now;
                }
                catch (Exception ex2) {
                    Logger.Error("RestaurantCheckoutHelper.CloseOrder.retry", ex2.Message);
                    throw new InvalidOperationException("Satış kaydedildi ama adisyon kapatılamadı (masa dolu kalabilir). Tekrar deneyin veya yenileyin.", ex2);
                }
            }
        }

        /// <summary>
        /// Builds JSON by string formatting. Invariant culture keeps the decimal point a dot, and
        /// doubled braces emit literal braces. Type 1 becomes CARD, 4 becomes FOOD, and anything
        /// else becomes CASH. Amounts are the raw payment amounts before change is removed. Cover
        /// and service are the per-guest fee and the percentage, not computed amounts.
        /// </summary>
        private static string SummarizePayments(IList<PaymentEntry> payments, RestOrder order, double discount, double totalPaid) {
            var parts = new List<string>();
            foreach (var p in payments) {
                parts.Add(string.Format(CultureInfo.InvariantCulture, "{{\"type\":\"{0}\",\"amount\":{1:0.##}}}",
                    (p.Type == 1 ? "CARD" : (p.Type == 4 ? "FOOD" : "CASH")), p.Amount));
            }
            return string.Format(CultureInfo.InvariantCulture, "{{\"payments\":[{0}],\"cover\":{1:0.##},\"service\":{2:0.##},\"discount\":{3:0.##},\"paid\":{4:0.##}}}",
                string.Join(",", parts), order.CoverFeePerGuest, order.ServicePercent, discount, totalPaid);
        }

        /// <summary>
        /// OrderClosed defaults to true and StockWarnings to an empty list. The partial path
        /// overrides OrderClosed when items remain.
        /// </summary>
        public class CheckoutResult {
            public long TransactionId { get; set; }
            public double TotalPaid { get; set; }
            public string Note { get; set; }
            public int PaidItemCount { get; set; }
            public int RemainingItemCount { get; set; }
            public bool OrderClosed { get; set; } = true;
            public List<string> StockWarnings { get; set; } = new List<string>();
        }
    }
}
