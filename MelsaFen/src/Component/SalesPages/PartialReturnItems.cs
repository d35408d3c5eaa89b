/*
 * Defines two row models whose values can be bound to a view through INotifyPropertyChanged. Only
 * the properties with backing fields raise the change event, so a view refreshes when they change;
 * the auto-properties change without notice.
 */
using MetroFramework.Controls;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace MelsaFen.Component.SalesPages
{
    public class DirectReturnItem : INotifyPropertyChanged
    {
        public string Barkod { get; set; }
        public string UrunAdi { get; set; }
        
        private double _miktar;
        public double Miktar 
        { 
            get => _miktar; 
            // The event is raised on every set, even when the new value equals the old one.
            set { _miktar = value; OnPropertyChanged("Miktar"); } 
        }

        private string _birimFiyat;
        public string BirimFiyat 
        { 
            get => _birimFiyat; 
            set { _birimFiyat = value; OnPropertyChanged("BirimFiyat"); } 
        }

        private string _toplamFiyat;
        public string ToplamFiyat 
        { 
            get => _toplamFiyat; 
            set { _toplamFiyat = value; OnPropertyChanged("ToplamFiyat"); } 
        }

        /// <summary>
        /// Setting this raises no event, so a bound view does not refresh when only this changes.
        /// </summary>
        public double NumericFiyat { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// With no subscribers, the null-conditional call does nothing instead of throwing.
        /// </summary>
        protected void OnPropertyChanged(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }

    public class TransactionItem : INotifyPropertyChanged
    {
        public string Barkod { get; set; }
        public string UrunAdi { get; set; }
        /// <summary>
        /// Like the other auto-properties in this class, this raises no change event; only
        /// IadeMiktar does.
        /// </summary>
        public double SatisMiktar { get; set; }
        public string BirimFiyat { get; set; }
        public string Kdv { get; set; }
        
        private double _iadeMiktar;
        public double IadeMiktar 
        { 
            get => _iadeMiktar; 
            set { _iadeMiktar = value; OnPropertyChanged("IadeMiktar"); } 
        }

        public double NumericFiyat { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }
}
