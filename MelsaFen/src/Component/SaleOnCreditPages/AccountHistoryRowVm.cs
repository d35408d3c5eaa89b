/*
 * Carries one account-history grid row: preformatted text for display, plus the raw timestamp, id,
 * type and linked record id that the history window reads back when editing or opening details.
 */
using System;

namespace MelsaFen.Component.SaleOnCreditPages
{
    public sealed class AccountHistoryRowVm
    {
        public DateTime Timestamp { get; set; }
        public string TimestampDisplay { get; set; }
        public string TypeText { get; set; }
        public string Note { get; set; }
        public string SlipNoDisplay { get; set; }
        public string DebtDisplay { get; set; }
        public string CreditDisplay { get; set; }
        public int Id { get; set; }
        public int Type { get; set; }
        public object LinkValue { get; set; }
    }
}
