/*
 * WPF window that merges the preset theme dictionaries before InitializeComponent so its XAML can
 * resolve them, then applies the tool-window theme and ignores any error; the close button just
 * closes it.
 */
using System.Windows;

namespace MelsaFen.Component.RestaurantPages
{
    public partial class WpfRestaurantHomeWindow : Window
    {
        public WpfRestaurantHomeWindow()
        {
            utils.WpfToolWindowTheme.MergePresetDictionariesBeforeInitializeComponent(this);
            InitializeComponent();
            try
            {
                utils.WpfToolWindowTheme.Prepare(this, true);
            }
            catch { }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
