/*
 * Shows a themed help window and, once it has loaded, tries to set its icon from the application
 * icon file, keeping the default icon when no file exists or loading fails.
 */
using System;
using System.IO;
using System.Windows;
using MelsaFen.utils;

namespace MelsaFen.Component.GeneralPages
{
    public partial class WpfBasketProductUpdateHelpWindow : Window
    {
        public WpfBasketProductUpdateHelpWindow()
        {
            InitializeComponent();
            WpfToolWindowTheme.Prepare(this, true);
            Loaded += (_, __) => TrySetWindowIcon();
        }

        private void TrySetWindowIcon()
        {
            try
            {
                string p = AppIconFile.TryFindIconFile();
                if (string.IsNullOrEmpty(p) || !File.Exists(p))
                    return;
                // GetFullPath makes a relative path absolute, which the absolute Uri requires.
                Icon = System.Windows.Media.Imaging.BitmapFrame.Create(new Uri(System.IO.Path.GetFullPath(p), UriKind.Absolute));
            }
            catch
            {
            }
        }
    }
}
