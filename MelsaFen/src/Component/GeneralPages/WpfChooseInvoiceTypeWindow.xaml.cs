/*
 * Asks which kind of invoice to create and reports the choice through ResultKind. Once loaded, the
 * normal option is preselected. OK or Enter maps the checked radio button to 0, 1 or 2 and sets
 * DialogResult true, while Cancel or Escape sets -1 and false. Callers read ResultKind after
 * ShowDialog returns.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MelsaFen.Component.GeneralPages
{
    public partial class WpfChooseInvoiceTypeWindow : Window
    {
        /// <summary>0 normal, 1 irsaliye, 2 e-fatura, -1 iptal</summary>
        public int ResultKind { get; private set; } = -1;

        public WpfChooseInvoiceTypeWindow()
        {
            InitializeComponent();
            MelsaFen.utils.WpfToolWindowTheme.Prepare(this, true);
            Loaded += (_, __) =>
            {
                MelsaFen.utils.WpfWindowPlacementHelper.FitToWorkArea(this, 0.94, 0.92);
                // Preselecting the normal option means OK normally has a checked option to report.
                RbNormal.IsChecked = true;
            };
        }

        // 1. Buton (OK): mevcut seçimi onayla ve dialog sonucunu True yap.
        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            // If no option is checked, the result falls back to 0, the normal invoice.
            if (RbNormal.IsChecked == true) ResultKind = 0;
            else if (RbWaybill.IsChecked == true) ResultKind = 1;
            else if (RbEInvoice.IsChecked == true) ResultKind = 2;
            else ResultKind = 0;
            DialogResult = true;
            Close();
        }

        // 2. Buton (İptal): işlemi iptal et ve DialogResult = false yap.
        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            ResultKind = -1;
            DialogResult = false;
            Close();
        }

        // PreviewKeyDown: Escape (İptal) ve Enter (OK) tuşları.
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // This runs in the preview phase, so Escape and Enter act whichever control has focus,
            // and Handled stops that control from also receiving the key.
            if (e.Key == Key.Escape)
            {
                BtnCancel_Click(sender, e);
                e.Handled = true;
            }
            else if (e.Key == Key.Enter)
            {
                BtnOk_Click(sender, e);
                e.Handled = true;
            }
        }
    }
}
