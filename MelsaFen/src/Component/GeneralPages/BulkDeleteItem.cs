using System.ComponentModel;

namespace MelsaFen.Component.GeneralPages
{
    /// <summary>Toplu silme listesindeki bir satır (marka / kategori / alt kategori).</summary>
    public sealed class BulkDeleteItem : INotifyPropertyChanged
    {
        private bool _isSelected;

        public int Id { get; set; }
        public string Name { get; set; }

        /// <summary>"Tümünü seç" koddan değiştirdiği için liste kutusuna bildirilir.</summary>
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected == value) return;
                _isSelected = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSelected)));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
