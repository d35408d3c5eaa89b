/*
 * Estimates whether product quantities are actually maintained, by counting the products visible
 * in the current mode and how many of them have a non-zero quantity. Evaluate reuses one
 * process-wide snapshot for five minutes unless Invalidate clears it first. Compute catches
 * exceptions and reports its conclusion and counts in SummaryTr. The orchestrator reads
 * TracksStock to choose which stock questions to suggest.
 */
using System;
using System.Collections.Generic;
using MelsaFen.Data.utils;
using MelsaFen.DataAccess;

namespace MelsaFen.Analytics
{
    /// <summary>Heuristics: does this register really use stock quantities?</summary>
    internal static class AnalyticsStockUsage
    {
        /// <summary>
        /// The counts cover only products that passed the filters in Compute, and NonZeroRatio is 0
        /// when there are no active products.
        /// </summary>
        public sealed class StockUsageSnapshot
        {
            public bool TracksStock { get; set; }
            public int ActiveProducts { get; set; }
            public int NonZeroQtyProducts { get; set; }
            public double NonZeroRatio { get; set; }
            public string SummaryTr { get; set; }
        }

        /// <summary>
        /// The snapshot is shared by all callers and is not keyed by mode, so a snapshot computed
        /// in one mode is still served after a mode switch until it expires or Invalidate runs.
        /// </summary>
        private static readonly object Gate = new object();
        private static StockUsageSnapshot _cache;
        private static DateTime _cacheUtc = DateTime.MinValue;
        private static readonly TimeSpan Ttl = TimeSpan.FromMinutes(5);

        public static StockUsageSnapshot Evaluate()
        {
            lock (Gate)
            {
                if (_cache != null && (DateTime.UtcNow - _cacheUtc) < Ttl)
                    return _cache;
            }

            // Compute runs outside the lock, so concurrent callers that miss can each compute, and
            // the last to finish is stored.
            StockUsageSnapshot snap = Compute();
            lock (Gate)
            {
                _cache = snap;
                _cacheUtc = DateTime.UtcNow;
            }
            return snap;
        }

        public static void Invalidate()
        {
            lock (Gate)
            {
                _cache = null;
                _cacheUtc = DateTime.MinValue;
            }
        }

        private static StockUsageSnapshot Compute()
        {
            var snap = new StockUsageSnapshot { TracksStock = false, SummaryTr = "Stok kullanımı değerlendirilemedi." };
            try
            {
                // Uses a new DBOperations because Evaluate receives none from its callers.
                List<BARCODEDIMENSION> prods = AnalyticsCatalog.LoadProducts(new DBOperations());
                int active = 0, nonZero = 0;
                foreach (BARCODEDIMENSION p in prods)
                {
                    if (p == null || string.IsNullOrEmpty(p.BARCODE) || string.IsNullOrEmpty(p.NAME))
                        continue;
                    // These three fixed barcodes are excluded from the count.
                    if (p.BARCODE == "%İ" || p.BARCODE == "%M" || p.BARCODE == "-İ")
                        continue;
                    if (!AnalyticsCatalog.IsVisibleInCurrentMode(p.BARCODE, p.CATID))
                        continue;
                    active++;
                    // Negative quantities also count as non-zero, since the absolute value is
                    // compared.
                    if (Math.Abs(p.QUANTITY) > 0.001) nonZero++;
                }
                snap.ActiveProducts = active;
                snap.NonZeroQtyProducts = nonZero;
                snap.NonZeroRatio = active > 0 ? (double)nonZero / active : 0;
                // If almost nothing is > 0, the quantity column is most likely unused.
                snap.TracksStock = active >= 10 && (snap.NonZeroRatio >= 0.08 || nonZero >= 30);
                // Example: 200 active products with 20 non-zero give 0.10, enough by ratio. 500
                // with 30 give 0.06 but reach the count of 30. Nine products, all non-zero, still
                // fail the minimum of 10.
                if (snap.TracksStock)
                    snap.SummaryTr = string.Format("Stok takibi aktif görünüyor ({0}/{1} üründe miktar > 0).", nonZero, active);
                else if (active == 0)
                    snap.SummaryTr = DataServiceFactory.UseRemote
                        ? "Ürün listesi ana kasadan alınamadı veya boş."
                        : "Aktif ürün bulunamadı.";
                else
                    snap.SummaryTr = string.Format(
                        "Stok miktarları düzenli girilmiyor ({0}/{1} üründe miktar > 0).",
                        nonZero, active);
            }
            catch (Exception ex)
            {
                // An exception leaves TracksStock false and appends its message to the summary.
                snap.SummaryTr = "Stok kullanımı değerlendirilemedi: " + ex.Message;
            }
            return snap;
        }
    }
}
