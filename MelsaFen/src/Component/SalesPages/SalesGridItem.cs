/*
 * Holds one sales-cart row as display text plus an index and a row brush. A shared Set helper
 * raises PropertyChanged only on real changes, so a bound grid refreshes when a row is edited in
 * place. Two event-argument classes carry row actions outward. One holds a barcode with a signed
 * quantity change. The other holds a list of barcodes to remove from quick sales, and that list is
 * never null.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace MelsaFen.Component.SalesPages
{
    /// <summary>
    /// Satış ekranı sepet satırı (WpfSalesView.xaml sütunlarına bağlanır). Satırlar yerinde
    /// güncellendiği için her değişiklik bildirilir.
    /// </summary>
    public class SalesGridItem : INotifyPropertyChanged
    {
        private int _index;
        /// <summary>
        /// Quantities, prices, VAT and totals are kept as text, so any code that computes with them
        /// must parse them first.
        /// </summary>
        private string _name, _quantity, _salesPrice, _kdv, _stockQuantity, _totalPrice, _barcode;
        private System.Windows.Media.Brush _rowBackground;

        public event PropertyChangedEventHandler PropertyChanged;

        public int Index { get { return _index; } set { Set(ref _index, value); } }
        public string Name { get { return _name; } set { Set(ref _name, value); } }
        public string Quantity { get { return _quantity; } set { Set(ref _quantity, value); } }
        public string SalesPrice { get { return _salesPrice; } set { Set(ref _salesPrice, value); } }
        public string Kdv { get { return _kdv; } set { Set(ref _kdv, value); } }
        public string StockQuantity { get { return _stockQuantity; } set { Set(ref _stockQuantity, value); } }
        public string TotalPrice { get { return _totalPrice; } set { Set(ref _totalPrice, value); } }
        public string Barcode { get { return _barcode; } set { Set(ref _barcode, value); } }
        public System.Windows.Media.Brush RowBackground { get { return _rowBackground; } set { Set(ref _rowBackground, value); } }

        /// <summary>
        /// Assigns and notifies only when EqualityComparer&lt;T&gt;.Default reports a difference,
        /// so setting the same text twice raises no event. CallerMemberName fills propertyName with
        /// the calling property's name.
        /// </summary>
        private void Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return;
            field = value;
            // The null-conditional invoke skips notification while no view has subscribed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>Satırdaki +/− düğmesi: barkod ve miktar değişimi (+1 / −1).</summary>
    public class CartQuantityChangeEventArgs : EventArgs
    {
        public string Barcode { get; private set; }
        public int Delta { get; private set; }

        public CartQuantityChangeEventArgs(string barcode, int delta)
        {
            Barcode = barcode;
            Delta = delta;
        }
    }

    /// <summary>Hızlı satıştan kaldırılması istenen barkodlar.</summary>
    public class QuickSalesBarcodesEventArgs : EventArgs
    {
        public List<string> Barcodes { get; private set; }

        public QuickSalesBarcodesEventArgs(List<string> barcodes)
        {
            // A null argument becomes an empty list, so handlers can iterate Barcodes without a
            // null check. A non-null list is stored as the same reference, not a copy.
            Barcodes = barcodes ?? new List<string>();
        }
    }
}
