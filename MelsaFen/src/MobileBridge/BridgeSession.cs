/*
 * Holds an authenticated bridge user's identity, expiry and permission flags. HasPermission maps a
 * permission name onto those flags: an empty name is always granted, admins are granted every
 * name, and unknown names are denied. HasPermission does not read ExpiresUtc.
 */
using System;

namespace MelsaFen.MobileBridge
{
    internal sealed class BridgeSession
    {
        public int UserId { get; set; }
        public string Username { get; set; }
        public bool IsAdmin { get; set; }
        public string Role { get; set; }
        public DateTime ExpiresUtc { get; set; }

        public bool CanViewStock { get; set; }
        public bool CanViewReports { get; set; }
        public bool CanViewAccounts { get; set; }
        public bool CanViewInvoices { get; set; }
        public bool CanManageCategories { get; set; }
        public bool CanManageUsers { get; set; }

        public bool HasPermission(string permission)
        {
            // A null or empty permission name means nothing is required, so it returns true even
            // for non-admins.
            if (string.IsNullOrEmpty(permission)) return true;
            if (IsAdmin) return true;

            switch (permission)
            {
                case "CanViewStock": return CanViewStock;
                case "CanViewReports": return CanViewReports;
                case "CanViewAccounts": return CanViewAccounts;
                case "CanViewInvoices": return CanViewInvoices;
                // Units, brands, categories and sub-categories all depend on the single
                // CanManageCategories flag, so granting it allows all four.
                case "CanManageUnits":
                case "CanManageBrands":
                case "CanManageCategories":
                case "CanManageSubCategories": return CanManageCategories;
                case "CanManageUsers": return CanManageUsers;
                // Names match case-sensitively, so "canviewstock" or any unlisted name is denied
                // for non-admins.
                default: return false;
            }
        }
    }
}
