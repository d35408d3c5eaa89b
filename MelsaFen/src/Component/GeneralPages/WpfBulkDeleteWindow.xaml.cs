/*
 * Shows a checklist of items sorted by name, lets the user tick some or all of them, and after a
 * confirmation deletes the ticked ids through a delegate that the caller supplies. Checkbox clicks
 * and the select-all box both lead to UpdateCount, which keeps the counter, the select-all state
 * and the delete button in step. The delete path asks for confirmation, tries a backup and runs
 * the delegate off the UI thread. On success it stores the count in DeletedCount and closes with
 * DialogResult true.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MelsaFen.Business;
using MelsaFen.utils;

namespace MelsaFen.Component.GeneralPages
{
    public partial class WpfBulkDeleteWindow : Window
    {
        private readonly ObservableCollection<BulkDeleteItem> _items =
            new ObservableCollection<BulkDeleteItem>();
        private readonly BulkDeleteTarget _target;
        /// <summary>
        /// Receives the selected ids and returns how many records it removed. It runs on a
        /// thread-pool thread. An InvalidOperationException from it is shown to the user as a
        /// refusal and is not logged.
        /// </summary>
        private readonly Func<List<int>, int> _deleteAction;

        public int DeletedCount { get; private set; }

        public WpfBulkDeleteWindow(
            BulkDeleteTarget target,
            IList<BulkDeleteItem> items,
            string title,
            Func<List<int>, int> deleteAction)
        {
            InitializeComponent();
            WpfToolWindowTheme.Prepare(this);
            _target = target;
            _deleteAction = deleteAction;
            txtTitle.Text = title ?? "Toplu Sil";

            // A null list leaves the window empty. Null names sort as empty strings, so those
            // items come first.
            if (items != null)
                foreach (var i in items.OrderBy(i => i.Name ?? ""))
                    _items.Add(i);

            lstItems.ItemsSource = _items;
            UpdateCount();
        }

        private void UpdateCount()
        {
            int total = _items.Count;
            int sel = _items.Count(i => i.IsSelected);
            txtCount.Text = sel + " / " + total + " seçili";
            // Select-all is ticked only when every item is selected. With 3 of 5 selected, the
            // counter reads 3 / 5, select-all shows unticked and delete stays enabled. An empty
            // list forces select-all off.
            chkSelectAll.IsChecked = total > 0 ? (bool?)(sel == total) : false;
            btnDelete.IsEnabled = sel > 0;
        }

        private void ChkSelectAll_Click(object sender, RoutedEventArgs e)
        {
            bool val = chkSelectAll.IsChecked == true;
            foreach (var i in _items) i.IsSelected = val;
            UpdateCount();
        }

        private void ItemCheckBox_Click(object sender, RoutedEventArgs e)
        {
            UpdateCount();
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private async void BtnDelete_Click(object sender, RoutedEventArgs e)
        {
            var selectedIds = _items
                .Where(i => i.IsSelected)
                .Select(i => i.Id)
                .ToList();

            if (selectedIds.Count == 0) return;

            var confirm = ThemedMessageBox.Show(
                this,
                selectedIds.Count + " adet kayıt silinecek. Bağlı ürünlerin atamaları temizlenir.\n\nDevam edilsin mi?",
                "Toplu Sil",
                MessageBoxButton.YesNo,
                MessageBoxImage.Warning);
            if (confirm != MessageBoxResult.Yes) return;

            // A failed backup attempt is only logged, and the deletion still goes ahead.
            try { BackupHelper.TryBackupStockDatabaseFile("bulk_delete_" + _target.ToString().ToLower()); }
            catch (Exception ex) { Logger.Error("BulkDelete:Backup", ex.Message); }

            SetBusy(true);
            txtStatus.Text = "Siliniyor...";

            try
            {
                int count = await Task.Run(() => _deleteAction(selectedIds));
                DeletedCount = count;
                txtStatus.Text = count + " kayıt silindi.";
                ThemedMessageBox.Show(this, count + " kayıt silindi.", "Tamamlandı",
                    MessageBoxButton.OK, MessageBoxImage.Information);
                // A true result tells the caller that DeletedCount holds the number the delegate
                // returned.
                DialogResult = true;
                Close();
            }
            catch (InvalidOperationException ex)
            {
                txtStatus.Text = ex.Message;
                ThemedMessageBox.Show(this, ex.Message, "İşlem Reddedildi",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            catch (Exception ex)
            {
                Logger.Error("BulkDelete:" + _target, ex.Message);
                txtStatus.Text = "Silme hatası: " + ex.Message;
                ThemedMessageBox.Show(this, "Silme hatası: " + ex.Message, "Hata",
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                // On success the window has already closed, so the controls are restored only when
                // it is still shown, which means after a refusal or an error.
                if (IsVisible) SetBusy(false);
            }
        }

        private void SetBusy(bool busy)
        {
            // Leaving busy mode re-enables delete only if some item is still selected.
            btnDelete.IsEnabled = !busy && _items.Any(i => i.IsSelected);
            chkSelectAll.IsEnabled = !busy;
            lstItems.IsEnabled = !busy;
            Cursor = busy ? Cursors.Wait : null;
        }
    }
}
