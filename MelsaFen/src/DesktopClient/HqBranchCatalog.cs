using System;
using System.Collections.Generic;
using System.Linq;
using MelsaFen.Business;
using MelsaFen.DataAccess;
using MelsaFen.utils;

namespace MelsaFen.DesktopClient
{
    /// <summary>
    /// HQ şube kataloğu: bağlı şubeler, pencerede seçilen şube ve "Genel" (tüm şubeler) raporları.
    /// </summary>
    public static class HqBranchCatalog
    {
        private static HqBranchEntry _windowOverride;

        /// <summary>Bu kasa şubeleri olan bir HQ ise true.</summary>
        public static bool IsActive => DesktopClientRuntime.IsHqMode;

        public static List<HqBranchEntry> Branches()
        {
            return DesktopClientRuntime.Config?.GetBranches() ?? new List<HqBranchEntry>();
        }

        /// <summary>Pencerede seçilen şube; null "Genel" görünüm (etkin şube) demektir.</summary>
        public static void ApplyWindowOverride(HqBranchEntry branch)
        {
            _windowOverride = branch;
        }

        /// <summary>Uzak çağrıların gideceği ayar: pencerede seçili şube, yoksa çalışan eşleşme, yoksa kayıtlı ayar.</summary>
        public static DesktopClientConfig EffectiveClientConfig()
        {
            if (_windowOverride != null)
                return _windowOverride.ToClientConfig();
            return DesktopClientRuntime.Config ?? DesktopClientConfig.Load();
        }

        public static List<ReportSalesDimension> GetSalesFact(HqBranchEntry branch, DateTime startDate, DateTime endDate, int catid,
            int subcatid, int brandid, string name, int salesStatus, int userid)
        {
            var rows = RemoteDbClient.GetSalesFact(startDate, endDate, catid, subcatid, brandid, name, salesStatus, userid, branch?.ToClientConfig());
            foreach (var r in rows)
                r.BranchName = branch?.DisplayName;
            return rows;
        }

        public static List<ReportSalesDimension> GetSalesFactAll(DateTime startDate, DateTime endDate, int catid, int subcatid,
            int brandid, string name, int salesStatus, int userid)
        {
            return EachBranch(b => GetSalesFact(b, startDate, endDate, catid, subcatid, brandid, name, salesStatus, userid));
        }

        public static List<ReportAccounts> GetAccountsAll(int filteredType, string filteredName, int filteredStatus, string filteredPhone, int filteredTotal)
        {
            return EachBranch(b =>
            {
                var rows = RemoteDbClient.GetAccountsReport(filteredType, filteredName, filteredStatus, filteredPhone, filteredTotal, b.ToClientConfig());
                rows.ForEach(r => r.BranchName = b.DisplayName);
                return rows;
            });
        }

        public static List<ReportInvoices> GetInvoicesAll(string invoiceno, string companyname)
        {
            return EachBranch(b =>
            {
                var rows = RemoteDbClient.GetInvoices(invoiceno, companyname, b.ToClientConfig());
                rows.ForEach(r => r.BranchName = b.DisplayName);
                return rows;
            });
        }

        /// <summary>Şubelerin sonuçlarını birleştirir; ulaşılamayan şube loglanır, diğerleri listelenir.</summary>
        private static List<T> EachBranch<T>(Func<HqBranchEntry, List<T>> query)
        {
            var all = new List<T>();
            foreach (var b in Branches().Where(x => x != null))
            {
                try { all.AddRange(query(b)); }
                catch (Exception ex) { Logger.Error("HqBranchCatalog", (b.DisplayName ?? b.BranchId) + ": " + ex.Message); }
            }
            return all;
        }
    }
}
