/*
 * Holds one record of a barcode, a date, an integer type and an old and a new double value, as
 * plain get/set properties over private fields.
 */
using System;

namespace MelsaFen.utils
{
    class productInformation
    {
        /// <summary>
        /// Setters store values unchanged with no checks, so the defaults (0 and DateTime.MinValue)
        /// remain until assigned.
        /// </summary>
        private long barcode;
        private DateTime date;
        private int type;
        private double oldvalue;
        private double newvalue;

        public long Barcode
        {
            get
            {
                return barcode;
            }

            set
            {
                barcode = value;
            }
        }

        public DateTime Date
        {
            get
            {
                return date;
            }

            set
            {
                date = value;
            }
        }

        public int Type
        {
            get
            {
                return type;
            }

            set
            {
                type = value;
            }
        }

        /// <summary>
        /// Oldvalue and Newvalue are independent, and nothing here relates or compares them.
        /// </summary>
        public double Oldvalue
        {
            get
            {
                return oldvalue;
            }

            set
            {
                oldvalue = value;
            }
        }

        public double Newvalue
        {
            get
            {
                return newvalue;
            }

            set
            {
                newvalue = value;
            }
        }
    }
}
