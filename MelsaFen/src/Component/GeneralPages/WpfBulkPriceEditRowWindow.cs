using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MelsaFen.utils;

namespace MelsaFen.Component.GeneralPages
{
    /// <summary>
    /// Toplu fiyat listesindeki bir satırın yeni alış / satış fiyatı (WPF): BasketProductEditItem'ın eşi.
    /// Onayda NewBuying / NewSales dolar ve DialogResult true olur.
    /// </summary>
    public class WpfBulkPriceEditRowWindow : Window
    {
        private readonly TextBox _txtBuying = WpfBulkPriceRuleWindow.NumberBox();
        private readonly TextBox _txtSales = WpfBulkPriceRuleWindow.NumberBox();

        public double NewBuying { get; private set; }
        public double NewSales { get; private set; }

        public WpfBulkPriceEditRowWindow(string barcode, string newBuyingText, string newSalesText)
        {
            Title = TranslateHelper.checkAndTranslate("Güncelleme");
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            WpfToolWindowTheme.Prepare(this, true);

            _txtBuying.Text = newBuyingText;
            _txtSales.Text = newSalesText;
            var grid = new Grid { Margin = new Thickness(12), Width = 320 };
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            AddRow(grid, 0, "Barkod", new TextBox { Text = barcode, IsReadOnly = true, Margin = new Thickness(4) });
            AddRow(grid, 1, "Yeni Alış Fiyatı", _txtBuying);
            AddRow(grid, 2, "Yeni Satış Fiyatı", _txtSales);
            grid.RowDefinitions.Add(new RowDefinition());
            var buttons = WpfBulkPriceRuleWindow.Buttons(this, "Düzenle", BtnEdit_Click);
            Grid.SetRow(buttons, 3);
            Grid.SetColumnSpan(buttons, 2);
            grid.Children.Add(buttons);
            Content = grid;
            PreviewKeyDown += (s, e) => { if (e.Key == Key.Escape) { Close(); e.Handled = true; } };
            Loaded += (s, e) => _txtBuying.Focus();
        }

        private void BtnEdit_Click(object sender, RoutedEventArgs e)
        {
            // Boş ya da yarım giriş (ör. "12,") kabul edilmez; pencere açık kalır.
            if (_txtBuying.Text.Trim() == "" || _txtSales.Text.Trim() == ""
                || !Formatter.TryParseCashInput(_txtBuying.Text, out double buying)
                || !Formatter.TryParseCashInput(_txtSales.Text, out double sales))
            {
                ThemedMessageBox.Show(this, TranslateHelper.checkAndTranslate("Lütfen geçerli bir fiyat giriniz."),
                    TranslateHelper.checkAndTranslate("Uyarı!"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            NewBuying = buying;
            NewSales = sales;
            DialogResult = true;
        }

        private static void AddRow(Grid grid, int row, string label, UIElement input)
        {
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            var text = new TextBlock { Text = TranslateHelper.checkAndTranslate(label), VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(4) };
            Grid.SetRow(text, row);
            Grid.SetRow(input, row);
            Grid.SetColumn(input, 1);
            grid.Children.Add(text);
            grid.Children.Add(input);
        }
    }
}
