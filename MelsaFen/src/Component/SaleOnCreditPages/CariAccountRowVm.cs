/*
 * Holds one row of the credit customer account list as plain settable properties, keeping the
 * balance both as display text and as a number.
 */
using System;

namespace MelsaFen.Component.SaleOnCreditPages
{
    /// <summary>WPF veresiye cari listesi satırı.</summary>
    public sealed class CariAccountRowVm
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string TypeName { get; set; }
        public string Phone { get; set; }
        public string DateDisplay { get; set; }
        public string BalanceDisplay { get; set; }
        /// <summary>
        /// Numeric form of the balance; BalanceDisplay carries its text form.
        /// </summary>
        public double BalanceValue { get; set; }
        public int Type { get; set; }
        public string BranchName { get; set; }
    }
}
