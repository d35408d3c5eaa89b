/*
 * Builds sales report rows and a totals object from sales fact records, keeping separate totals
 * for regular, cari and paket rows. Compute loads the facts through DBOperations and a set of
 * transaction ids from local payment history, then passes both to ComputeFromFacts.
 * ComputeFromFacts walks the facts once: it classifies each row, adjusts the sign of its price,
 * adds it to the matching totals and emits one display row per fact. Receipt counts come from sets
 * of branch-qualified keys built by TxKey.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelsaFen.Data.utils;

namespace MelsaFen.utils
{
    /// <summary>Satış Raporu satır + toplam seti — UI veya başka güvenli okuma kaynağı.</summary>
    internal static class SalesReportComputation
    {
        internal static List<SalesReportRowVm> Compute(DBOperations dbo, DateTime startDate, DateTime endDate,
            int catid, int subcatid, int brandid, string name, int salesStatusid, int userid,
            out SalesReportTotalsVm totals)
        {
            // A null name becomes empty, so GetSalesFact always receives a string filter.
            name = name ?? "";
            IList<ReportSalesDimension> salesfact = dbo.GetSalesFact(startDate, endDate, catid, subcatid,
                brandid, name, salesStatusid, userid).ToList();

            // If loading fails, this set is empty and no row is classified as paket.
            HashSet<long> salesPaketTransactions = LoadLocalPaketTransactionIds();

            return ComputeFromFacts(salesfact, salesPaketTransactions, out totals);
        }

        internal static List<SalesReportRowVm> ComputeFromFacts(IList<ReportSalesDimension> salesfact,
            HashSet<long> paketServisTransactions, out SalesReportTotalsVm totals)
        {
            // Null inputs are treated as empty, which gives an empty row list and all-zero totals.
            List<SalesReportRowVm> salesreports = new List<SalesReportRowVm>();
            totals = new SalesReportTotalsVm();
            if (salesfact == null)
                salesfact = new List<ReportSalesDimension>();
            if (paketServisTransactions == null)
                paketServisTransactions = new HashSet<long>();

            // Keys are compared ordinally. allTxKeys holds distinct non-cari receipts with a
            // nonzero id, cariReceiptKeys holds distinct cari receipts, and paketReceiptKeys holds
            // distinct paket receipts.
            HashSet<string> allTxKeys = new HashSet<string>(StringComparer.Ordinal);
            HashSet<string> cariReceiptKeys = new HashSet<string>(StringComparer.Ordinal);
            HashSet<string> paketReceiptKeys = new HashSet<string>(StringComparer.Ordinal);

            double calculatedTotalprice = 0, calculatedTotalcash = 0, calculatedTotalcredit = 0, calculatedTotalfood = 0, calculatedTotalprofit = 0, calculatedTotalquantity = 0;
            double calculatedTotalCariQuantity = 0, calculatedTotalCariPrice = 0, calculatedTotalCariProfit = 0;
            double calculatedCariCash = 0, calculatedCariKk = 0;
            double calculatedTotalPaketQuantity = 0, calculatedTotalPaketPrice = 0, calculatedTotalPaketProfit = 0;
            double calculatedTotalPaketCash = 0, calculatedTotalPaketCredit = 0;
            foreach (ReportSalesDimension salesitem in salesfact)
            {
                double rowPrice = 0, rowProfit = 0;

                bool isIskontoSatir = !string.IsNullOrEmpty(salesitem.NAME) &&
                    (salesitem.NAME.IndexOf("İSKONTO", StringComparison.OrdinalIgnoreCase) >= 0 ||
                    salesitem.NAME.IndexOf("ISKONTO", StringComparison.OrdinalIgnoreCase) >= 0);
                // The negative-effect set is the discount set plus "%M". As a result, "%M" rows
                // are left out of quantities but keep their stored price sign and get normal
                // profit.
                bool isNegatifToplamEtki = salesitem.BARCODE == "%İ" || salesitem.BARCODE == "-İ" || salesitem.BARCODE == "-i" || salesitem.BARCODE == "%M" || isIskontoSatir;
                bool isEvalueSatir = salesitem.BARCODE == "%İ" || salesitem.BARCODE == "-İ" || salesitem.BARCODE == "-i" || isIskontoSatir;
                bool odemeVar = salesitem.CASHVALUE != 0 || salesitem.CREDITVALUE != 0 || salesitem.FOODVALUE != 0;
                // A row is cari when it has an on-sale value and no cash, credit or food value.
                // Paket additionally needs a non-cari row, a nonzero id, no branch name and an id
                // in the paket set, so branch rows are never paket.
                bool cari_satis_mi = salesitem.ONSALESVALUE != 0 && !odemeVar;
                bool paket_satis_mi = !cari_satis_mi && salesitem.TRANSACTIONID != 0 && string.IsNullOrWhiteSpace(salesitem.BranchName) && paketServisTransactions.Contains(salesitem.TRANSACTIONID);

                double satisFiyati = (double)salesitem.SALESPRICE;

                // Discount rows are forced negative whatever their stored sign. Afterwards, any
                // name containing Tahsilat is forced positive, and this second rule wins when both
                // apply. For example, price 5 on a discount row becomes -5, and with quantity 2
                // rowPrice is -10.
                if (isEvalueSatir)
                    satisFiyati = -1 * Math.Abs(satisFiyati);
                if (!string.IsNullOrEmpty(salesitem.NAME) && salesitem.NAME.IndexOf("Tahsilat", StringComparison.OrdinalIgnoreCase) >= 0)
                    satisFiyati = Math.Abs(satisFiyati);

                rowPrice = satisFiyati * salesitem.QUANTITY;

                // Each row's quantity goes to the cari total or to the overall total, and paket
                // rows also add to the paket total. Negative-effect rows add 0.
                if (cari_satis_mi)
                {
                    calculatedTotalCariQuantity += isNegatifToplamEtki ? 0 : salesitem.QUANTITY;
                }
                else if (paket_satis_mi)
                {
                    calculatedTotalPaketQuantity += isNegatifToplamEtki ? 0 : salesitem.QUANTITY;
                    calculatedTotalquantity += isNegatifToplamEtki ? 0 : salesitem.QUANTITY;
                }
                else
                {
                    calculatedTotalquantity += isNegatifToplamEtki ? 0 : salesitem.QUANTITY;
                }

                // Cari rows are kept out of the overall price, and the paket price is a subset of
                // the overall price. Profit below follows the same split.
                if (!cari_satis_mi)
                {
                    calculatedTotalprice += rowPrice;
                    if (paket_satis_mi)
                        calculatedTotalPaketPrice += rowPrice;
                }
                else
                    calculatedTotalCariPrice += rowPrice;

                // Discount rows count their full negative price as profit. A buying price at or
                // below 0.001 gives zero profit. For example, price 12, buying price 8 and
                // quantity 3 give a profit of 12.
                if (isEvalueSatir)
                {
                    rowProfit = satisFiyati * salesitem.QUANTITY;
                }
                else if (salesitem.BUYINGPRICE <= 0.001)
                {
                    rowProfit = 0;
                }
                else
                {
                    rowProfit = (satisFiyati - salesitem.BUYINGPRICE) * salesitem.QUANTITY;
                }

                if (!cari_satis_mi)
                {
                    calculatedTotalprofit += rowProfit;
                    if (paket_satis_mi)
                        calculatedTotalPaketProfit += rowProfit;
                }
                else
                    calculatedTotalCariProfit += rowProfit;

                if (!cari_satis_mi)
                {
                    // With no transaction id, the payment method is taken from the row name: food
                    // keywords first, then credit-card keywords, otherwise cash. Food amounts have
                    // no paket counterpart; only cash and credit do.
                    if (salesitem.TRANSACTIONID == 0)
                    {
                        double p = rowPrice;
                        string lowerName = (salesitem.NAME != null) ? salesitem.NAME.ToLower(System.Globalization.CultureInfo.CurrentCulture) : "";
                        bool isFood = lowerName.Contains("yemek") || (salesitem.NAME != null && salesitem.NAME.IndexOf("Food", StringComparison.OrdinalIgnoreCase) >= 0);
                        bool isKk = !isFood && (lowerName.Contains("k.kart") || lowerName.Contains("kredi") || lowerName.Contains("kartı") || (salesitem.NAME != null && salesitem.NAME.IndexOf("K.Kart", StringComparison.OrdinalIgnoreCase) >= 0));
                        if (isFood) calculatedTotalfood += p;
                        else if (isKk)
                        {
                            calculatedTotalcredit += p;
                            if (paket_satis_mi) calculatedTotalPaketCredit += p;
                        }
                        else
                        {
                            calculatedTotalcash += p;
                            if (paket_satis_mi) calculatedTotalPaketCash += p;
                        }
                    }
                    else
                    {
                        string txKey = TxKey(salesitem);
                        if (!allTxKeys.Contains(txKey)) allTxKeys.Add(txKey);
                        // The row price is split in proportion to the cash, credit and food
                        // values. Cash and food are rounded to 2 decimals, and credit takes the
                        // remainder so the three parts add up to rowPrice. For example, rowPrice
                        // 10 with values 30/60/10 gives cash 3.00, food 1.00 and credit 6.00.
                        double oranToplam = salesitem.CASHVALUE + salesitem.CREDITVALUE + salesitem.FOODVALUE;
                        if (Math.Abs(oranToplam) > 0.001)
                        {
                            double cashAmount = (rowPrice * (salesitem.CASHVALUE / oranToplam));
                            double foodAmount = (rowPrice * (salesitem.FOODVALUE / oranToplam));
                            double cashRounded = Math.Round(cashAmount, 2, MidpointRounding.AwayFromZero);
                            double foodRounded = Math.Round(foodAmount, 2, MidpointRounding.AwayFromZero);
                            double creditRounded = Math.Round(rowPrice - cashRounded - foodRounded, 2, MidpointRounding.AwayFromZero);
                            calculatedTotalcash += cashRounded;
                            calculatedTotalfood += foodRounded;
                            calculatedTotalcredit += creditRounded;
                            if (paket_satis_mi)
                            {
                                calculatedTotalPaketCash += cashRounded;
                                calculatedTotalPaketCredit += creditRounded;
                            }
                        }
                        else
                        {
                            // When all payment values are zero, the whole row counts as cash.
                            calculatedTotalcash += rowPrice;
                            if (paket_satis_mi)
                                calculatedTotalPaketCash += rowPrice;
                        }
                    }
                }
                else
                {
                    // Cash and credit values are taken only from the first row seen for each cari
                    // receipt key, so later rows of the same receipt add nothing.
                    string txKey = TxKey(salesitem);
                    if (!cariReceiptKeys.Contains(txKey))
                    {
                        cariReceiptKeys.Add(txKey);
                        calculatedCariCash += salesitem.CASHVALUE;
                        calculatedCariKk += salesitem.CREDITVALUE;
                    }
                }

                if (paket_satis_mi)
                {
                    string fk = TxKey(salesitem);
                    if (!paketReceiptKeys.Contains(fk)) paketReceiptKeys.Add(fk);
                }

                DateTime dt = salesitem.TIMESTAMP;
                string fisNoSatir = salesitem.TRANSACTIONID.ToString();
                // For rows without a branch, the displayed receipt number is replaced by a stored
                // token-sale ReceiptNo when one exists and is not blank. Any lookup failure keeps
                // the transaction id.
                if (string.IsNullOrWhiteSpace(salesitem.BranchName))
                {
                    try
                    {
                        var tokRe = TokenSaleRefStore.GetForRefundLookup(salesitem.TRANSACTIONID);
                        if (tokRe != null && !string.IsNullOrWhiteSpace(tokRe.ReceiptNo))
                            fisNoSatir = tokRe.ReceiptNo.Trim();
                    }
                    catch { }
                }
                // DisplaySalesPrice holds the sign-adjusted unit price, and IsNegativeAmount
                // follows the sign of rowPrice.
                salesreports.Add(new SalesReportRowVm()
                {
                    TransactionId = salesitem.TRANSACTIONID,
                    FisNoDisplay = fisNoSatir,
                    Barcode = salesitem.BARCODE,
                    Name = salesitem.NAME,
                    Quantity = salesitem.QUANTITY,
                    Timestamp = dt,
                    BuyingPrice = salesitem.BUYINGPRICE,
                    DisplaySalesPrice = satisFiyati,
                    Price = rowPrice,
                    Profit = rowProfit,
                    IsNegativeAmount = rowPrice < 0,
                    BranchName = salesitem.BranchName
                });
            }

            totals.TotalCash = calculatedTotalcash;
            totals.TotalCredit = calculatedTotalcredit;
            totals.TotalFood = calculatedTotalfood;
            totals.TotalPrice = calculatedTotalprice;
            totals.TotalProfit = calculatedTotalprofit;
            totals.TotalQuantity = calculatedTotalquantity;
            // The counts are distinct keys, not rows, so a receipt with five item rows counts
            // once.
            totals.TransactionCount = allTxKeys.Count;
            totals.TotalCariQuantity = calculatedTotalCariQuantity;
            totals.CariReceiptCount = cariReceiptKeys.Count;
            totals.TotalCariCash = calculatedCariCash;
            totals.TotalCariKK = calculatedCariKk;
            totals.TotalCariPrice = calculatedTotalCariPrice;
            totals.TotalCariProfit = calculatedTotalCariProfit;
            totals.TotalPaketServisQuantity = calculatedTotalPaketQuantity;
            totals.PaketReceiptCount = paketReceiptKeys.Count;
            totals.TotalPaketServisPrice = calculatedTotalPaketPrice;
            totals.TotalPaketServisProfit = calculatedTotalPaketProfit;
            totals.TotalPaketCash = calculatedTotalPaketCash;
            totals.TotalPaketCredit = calculatedTotalPaketCredit;

            return salesreports;
        }

        /// <summary>
        /// The key combines the trimmed branch name and the id, so the same id in two branches
        /// counts as two receipts. For example, branch "A" with id 42 gives "A|42", and no branch
        /// gives "42".
        /// </summary>
        private static string TxKey(ReportSalesDimension s)
        {
            if (s == null) return "0";
            string b = (s.BranchName ?? "").Trim();
            return b.Length == 0 ? s.TRANSACTIONID.ToString() : b + "|" + s.TRANSACTIONID;
        }

        /// <summary>
        /// Reads the distinct transaction ids of PAYMENTHISTORY rows with TYPE 5 or 6. The ids are
        /// fetched in full before being added, so any failure returns an empty set.
        /// </summary>
        private static HashSet<long> LoadLocalPaketTransactionIds()
        {
            HashSet<long> set = new HashSet<long>();
            try
            {
                using (StockDatabaseEntities MyDatabase = new StockDatabaseEntities())
                {
                    List<long> ids = MyDatabase.PAYMENTHISTORY
                        .Where(p => p.TYPE == 5 || p.TYPE == 6)
                        .Select(p => p.TRANSACTIONID)
                        .Distinct()
                        .ToList();
                    foreach (long id in ids)
                        set.Add(id);
                }
            }
            catch { }
            return set;
        }
    }
}
