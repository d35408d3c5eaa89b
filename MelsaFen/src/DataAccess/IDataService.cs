/*
 * Declares the data operations used around sales: product lookup by barcode, scale barcode prefix,
 * quick-sale list or name search; issuing transaction ids and committing a sale's items with their
 * payments; units, settings, account reports, account history and companies.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using MelsaFen.Data;
using MelsaFen.Data.utils;
using MelsaFen.utils;

namespace MelsaFen.DataAccess
{
    public interface IDataService
    {
        BARCODEDIMENSION GetProduct(string barcode);
        BARCODEDIMENSION GetBarcodeScalesProduct(string barcodePrefix);
        List<BARCODEDIMENSION> GetQuickSalesProducts();
        List<BARCODEDIMENSION> SearchProducts(string name, int take = 20);
        long NewTransactionId();
        void CommitSale(List<SALESFACT> salesfact, List<PAYMENTHISTORY> phl);
        void SetActiveUser(int userId);
        UNITDIMENSION GetKgUnit();
        UNITDIMENSION GetBarcodeScalesUnit();
        string GetSetting(string key);
        List<ReportAccounts> GetAccountsReport(int filteredType, string filteredName, int filteredStatus, string filteredPhone, int filteredTotal);
        /// <summary>
        /// invoiceId is -1 when the caller gives none.
        /// </summary>
        void AddAccountHistory(int accountId, DateTime timestamp, int type, int paymentStatus, double price, string note, long transactionId, int invoiceId = -1);
        List<COMPANY> GetCompanies();
    }
}
