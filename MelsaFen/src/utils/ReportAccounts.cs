/*
 * Holds one row of an account report: each property reads and writes its private field directly,
 * with no checks or logic.
 */
using System;

namespace MelsaFen.utils
{
    /// <summary>
    /// Unset members keep their defaults: 0 for numbers, null for strings and DateTime.MinValue for
    /// dates.
    /// </summary>
    public class ReportAccounts
    {
        private int id;
        private string name;
        private int type;
        private string phone;
        private DateTime timestamp;
        private double limit;

        private int status;
        /// <summary>
        /// The account-history fields sit alongside the account fields, so one instance can carry
        /// an account together with one history entry.
        /// </summary>
        private int accounthistorytype;
        private double accounthistoryprice;

        public int ID
        {
            get { return id; }
            set { id = value; }
        }

        public string NAME
        {
            get { return name; }
            set { name = value; }
        }

        public int TYPE
        {
            get { return type; }
            set { type = value; }
        }

        public string PHONE
        {
            get { return phone; }
            set { phone = value; }
        }

        public DateTime TIMESTAMP
        {
            get { return timestamp; }
            set { timestamp = value; }
        }

        public double LIMIT
        {
            get { return limit; }
            set { limit = value; }
        }

        public int STATUS
        {
            get { return status; }
            set { status = value; }
        }

        public int ACCOUNTHISTORYTYPE
        {
            get { return accounthistorytype; }
            set { accounthistorytype = value; }
        }

        public double ACCOUNTHISTORYPRICE
        {
            get { return accounthistoryprice; }
            set { accounthistoryprice = value; }
        }

        /// <summary>
        /// An auto-property, unlike the others, but it behaves the same way.
        /// </summary>
        public string BranchName { get; set; }
    }
}
