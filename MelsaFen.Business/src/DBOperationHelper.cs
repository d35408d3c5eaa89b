/*
 * Turns every value of an enum into an OR-joined SQL condition on a TYPE column.
 */
using System;
using System.Data.SqlServerCe;
using MelsaFen.Props;

namespace MelsaFen.Business
{
    public class DBOperationHelper
    {
        public static string createEnumValues<T>()
        {
            string qu = "";
            Array colVal = System.Enum.GetValues(typeof(T));
            int barcodeTypeCounter = 0;
            // Each value is unboxed as an int; for example, values 0, 1, 2 give ' TYPE=0 or
            // TYPE=1 or  TYPE=2'.
            foreach (int i in colVal)
            {
                barcodeTypeCounter++;
                if (colVal.Length > barcodeTypeCounter)
                    qu += " TYPE=" + i + " or ";
                else
                    qu += " TYPE=" + i;
            }
            return qu;
        }
    }
}
