/*
 * Chooses the IDataService that callers use. When DesktopClientRuntime.IsTerminal is true, callers
 * get a lazily created RemoteApiDataService; otherwise they get one LocalDataService that forwards
 * each call to the matching local DBOperations method. The choice is re-evaluated on every read of
 * Current, so it follows the runtime flag. Once the remote instance is created, it is kept and
 * reused.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelsaFen.Data.utils;
using MelsaFen.DesktopClient;
using MelsaFen.utils;

namespace MelsaFen.DataAccess
{
    /// <summary>
    /// Veri kaynağı seçimi: eşleşmiş ek kasada ana kasanın REST API'si, diğer her durumda yerel SDF.
    /// </summary>
    public static class DataServiceFactory
    {
        /// <summary>
        /// Created once during type initialization and shared by all callers, together with its
        /// single DBOperations instance.
        /// </summary>
        private static readonly IDataService Local = new LocalDataService();
        private static RemoteApiDataService _remote;

        /// <summary>DesktopClientRuntime eşleşmiş bir ek kasayla etkinleştirildiyse true.</summary>
        public static bool UseRemote => DesktopClientRuntime.IsTerminal;

        public static IDataService Current
        {
            get
            {
                if (!UseRemote)
                    return Local;
                // Created on first remote use and cached in _remote for later reads.
                return _remote ?? (_remote = new RemoteApiDataService());
            }
        }

        /// <summary>Yerel SDF: DBOperations'ın yerel yolları.</summary>
        private sealed class LocalDataService : IDataService
        {
            private readonly DBOperations _db = new DBOperations();

            public BARCODEDIMENSION GetProduct(string barcode) => _db.GetProductLocal(barcode);
            public BARCODEDIMENSION GetBarcodeScalesProduct(string barcodePrefix) => _db.GetBarcodeScalesProductLocal(barcodePrefix);
            public List<BARCODEDIMENSION> GetQuickSalesProducts() => _db.FastSalesLocal();
            /// <summary>
            /// Runs the full local name search, then keeps the first take results (20 by default)
            /// in the order GetProductByName returns them.
            /// </summary>
            public List<BARCODEDIMENSION> SearchProducts(string name, int take = 20) => _db.GetProductByName(name).Take(take).ToList();
            public long NewTransactionId() => _db.NewTransactionIdLocal();
            public void CommitSale(List<SALESFACT> salesfact, List<PAYMENTHISTORY> phl) => _db.AddSalesfactListLocal(salesfact, phl);
            /// <summary>
            /// Writes the static DBOperations.activeUser, so the active user applies process-wide,
            /// not per service instance.
            /// </summary>
            public void SetActiveUser(int userId) => DBOperations.activeUser = userId;
            public UNITDIMENSION GetKgUnit() => _db.GetKGLocal();
            public UNITDIMENSION GetBarcodeScalesUnit() => _db.GetBarcodeScalesLocal();
            public string GetSetting(string key) => _db.GetSettingLocal(key);
            public List<ReportAccounts> GetAccountsReport(int filteredType, string filteredName, int filteredStatus, string filteredPhone, int filteredTotal)
                => _db.GetAccountsReportLocal(filteredType, filteredName, filteredStatus, filteredPhone, filteredTotal);
            /// <summary>
            /// invoiceId defaults to -1 when the caller has no invoice to link.
            /// </summary>
            public void AddAccountHistory(int accountId, DateTime timestamp, int type, int paymentStatus, double price, string note, long transactionId, int invoiceId = -1)
                => _db.AddAccountHistoryLocal(accountId, timestamp, type, paymentStatus, price, note, transactionId, invoiceId);
            public List<COMPANY> GetCompanies() => _db.GetAllCompanyLocal();
        }
    }
}
