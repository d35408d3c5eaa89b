/*
 * Runs the stock-reset dialog. It turns the checked radio button into an integer choice and hands
 * it to OnSaveAction, leaving the caller to do the work. The caller is expected to call SetBusy to
 * lock the controls during processing and CloseDialog to dismiss the window. While busy, both the
 * cancel button and window closing are blocked. The four purge options appear only when
 * KdvRatesAccess.CanManage is true.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MelsaFen.utils;

namespace MelsaFen.Component.GeneralPages
{
    public partial class WpfStockResetWindow
    {
        // =====================================================
        // Events
        // =====================================================

        private bool _busy;

        public Action<int> OnSaveAction { get; set; }

        public WpfStockResetWindow()
        {
            InitializeComponent();
            WpfToolWindowTheme.Prepare(this, true);
            Loaded += OnWindowLoaded;
            Closing += OnWindowClosing;
        }

        private void OnWindowLoaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribing makes the sizing and purge-visibility setup run once, even if Loaded
            // is raised again.
            Loaded -= OnWindowLoaded;
            WpfWindowPlacementHelper.FitToWorkArea(this, 0.94, 0.92);

            if (KdvRatesAccess.CanManage)
            {
                rbPurgeAll.Visibility = Visibility.Visible;
                rbPurgeCategories.Visibility = Visibility.Visible;
                rbPurgeSubCategories.Visibility = Visibility.Visible;
                rbPurgeBrands.Visibility = Visibility.Visible;
            }
        }

        private void OnWindowClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Cancelling here stops the user from closing the window, for example with the
            // title-bar button, while an operation is running.
            if (_busy) e.Cancel = true;
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            if (_busy) return;
            Close();
        }

        private void BtnAction_Click(object sender, RoutedEventArgs e)
        {
            if (_busy) return;

            // Codes are 3 to 6 for the purge options, 1 and 2 for rbFiyat and rbHerIkisi, and 0
            // otherwise, which covers rbMiktar or no selection. Purge options are tested first and
            // only when visible, so a hidden purge button can never produce 3 to 6.
            int choice = 0;
            if (rbPurgeAll.Visibility == Visibility.Visible && rbPurgeAll.IsChecked == true) choice = 3;
            else if (rbPurgeCategories.Visibility == Visibility.Visible && rbPurgeCategories.IsChecked == true) choice = 4;
            else if (rbPurgeSubCategories.Visibility == Visibility.Visible && rbPurgeSubCategories.IsChecked == true) choice = 5;
            else if (rbPurgeBrands.Visibility == Visibility.Visible && rbPurgeBrands.IsChecked == true) choice = 6;
            else if (rbFiyat.IsChecked == true) choice = 1;
            else if (rbHerIkisi.IsChecked == true) choice = 2;

            // The window stays open after this call. Closing it is left to the caller through
            // CloseDialog.
            OnSaveAction?.Invoke(choice);
        }

        public void SetBusy(bool busy, string status = null)
        {
            _busy = busy;
            btnAction.IsEnabled = !busy;
            btnCancel.IsEnabled = !busy;
            rbMiktar.IsEnabled = !busy;
            rbFiyat.IsEnabled = !busy;
            rbHerIkisi.IsEnabled = !busy;
            rbPurgeAll.IsEnabled = !busy;
            rbPurgeCategories.IsEnabled = !busy;
            rbPurgeSubCategories.IsEnabled = !busy;
            rbPurgeBrands.IsEnabled = !busy;
            btnAction.Content = busy ? "İşleniyor…" : "Onayla";
            txtBusy.Text = busy
                ? (string.IsNullOrWhiteSpace(status) ? "Yedek alınıyor ve veriler güncelleniyor…" : status)
                : "";
            // Setting null clears the local cursor so the window falls back to its inherited
            // cursor.
            Cursor = busy ? Cursors.Wait : null;
        }

        public void CloseDialog()
        {
            // _busy is cleared before Close because OnWindowClosing would otherwise cancel the
            // close.
            _busy = false;
            Close();
        }
    }
}
