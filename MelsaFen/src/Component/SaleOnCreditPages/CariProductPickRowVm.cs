/*
 * Represents one selectable credit-sale product line for a list, raising a change notification
 * only when the selection flag flips, and deriving culture-formatted display strings from its
 * numbers.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace MelsaFen.Component.SaleOnCreditPages
{
    public sealed class CariProductPickRowVm : INotifyPropertyChanged
    {
        private bool _isSelected;

        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                // Equal assignments return early, so listeners hear only real changes.
                if (_isSelected == value)
                {
                    return;
                }

                _isSelected = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSelected)));
            }
        }

        public long TransactionId { get; set; }
        public string SlipNo { get; set; }
        public string SaleDate { get; set; }
        public string Barcode { get; set; }
        public string Name { get; set; }
        public double Quantity { get; set; }
        public double UnitGrossPrice { get; set; }
        public int VatPercent { get; set; }

        /// <summary>
        /// Rounds half away from zero to two places, so 3 × 0.125 = 0.375 becomes 0.38.
        /// </summary>
        public double LineTotal => Math.Round(Quantity * UnitGrossPrice, 2, MidpointRounding.AwayFromZero);

        /// <summary>
        /// Keeps at most two decimals and drops trailing zeros, so 2.50 shows as 2.5 and 3 as 3.
        /// </summary>
        public string QuantityText => Quantity.ToString("0.##", CultureInfo.CurrentCulture);
        public string VatText => "%" + VatPercent;
        public string UnitPriceText => UnitGrossPrice.ToString("0.00", CultureInfo.CurrentCulture);
        public string LineTotalText => LineTotal.ToString("0.00", CultureInfo.CurrentCulture);
    }
}
