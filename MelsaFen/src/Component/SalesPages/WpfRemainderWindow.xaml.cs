/*
 * Works out change for a fixed total. The received amount is typed, or built up by clicking coin
 * and note tiles that each add their value. Every text change reparses the input and shows either
 * how much more is owed, an exact match, or the change to give back, coloured through theme
 * brushes. Tile images come from RemainderPage's resources and are converted from System.Drawing
 * images into frozen WPF bitmaps. A denomination whose image is missing gets no tile.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using MelsaFen.utils;
using WinForms = System.Windows.Forms;

namespace MelsaFen.Component.SalesPages
{
    /// <summary>
    /// Para üstü hesaplama penceresi — XAML + WPF pencere teması (MetroFramework yok).
    /// </summary>
    public partial class WpfRemainderWindow : Window
    {
        /// <summary>
        /// The fixed amount that every received value is compared against.
        /// </summary>
        private readonly double _totalPrice;

        public WpfRemainderWindow(double totalPrice)
        {
            InitializeComponent();
            WpfToolWindowTheme.Prepare(this);
            // Lets keyboard input reach this WPF window when it runs modelessly inside a WinForms
            // message loop.
            WinForms.Integration.ElementHost.EnableModelessKeyboardInterop(this);
            _totalPrice = totalPrice;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Captions are translated at load time, not in XAML, so they pass through
            // TranslateHelper.
            Title = TranslateHelper.checkAndTranslate("Para Üstü");
            LblReceivedCaption.Text = TranslateHelper.checkAndTranslate("Alınan Para:");

            // Any failure while loading the icon is ignored, and the window keeps its default
            // icon.
            try
            {
                var iconPath = AppIconFile.TryFindIconFile();
                if (!string.IsNullOrEmpty(iconPath) && System.IO.File.Exists(iconPath))
                    Icon = System.Windows.Media.Imaging.BitmapFrame.Create(new Uri(System.IO.Path.GetFullPath(iconPath), UriKind.Absolute));
            }
            catch { }

            // Images are read from the resource set of the RemainderPage type, keyed by tile name.
            var rm = new System.ComponentModel.ComponentResourceManager(typeof(RemainderPage));
            AddCoinTile(rm, "kurus1.TileImage", 0.01, 108);
            AddCoinTile(rm, "kurus5.TileImage", 0.05, 108);
            AddCoinTile(rm, "kurus10.TileImage", 0.1, 108);
            AddCoinTile(rm, "kurus25.TileImage", 0.25, 108);
            AddCoinTile(rm, "kurus50.TileImage", 0.5, 108);
            AddCoinTile(rm, "lira1.TileImage", 1, 108);

            // Tiles appear in the order they are added, so notes run from 200 down to 5.
            AddNoteTile(rm, "lira200.TileImage", 200);
            AddNoteTile(rm, "lira100.TileImage", 100);
            AddNoteTile(rm, "lira50.TileImage", 50);
            AddNoteTile(rm, "lira20.TileImage", 20);
            AddNoteTile(rm, "lira10.TileImage", 10);
            AddNoteTile(rm, "lira5.TileImage", 5);

            TxtReceived.Focus();
        }

        /// <summary>
        /// The source image is disposed here and is round-tripped through PNG bytes into a
        /// BitmapImage. OnLoad decodes it at once, so the stream is not needed later. Freeze makes
        /// the result read-only and shareable across threads.
        /// </summary>
        private static System.Windows.Media.ImageSource? ToImageSource(System.Drawing.Image? img)
        {
            if (img == null)
                return null;
            byte[] bytes;
            using (img)
            using (var ms = new System.IO.MemoryStream())
            {
                img.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                bytes = ms.ToArray();
            }

            var w = new System.Windows.Media.Imaging.BitmapImage();
            w.BeginInit();
            w.StreamSource = new System.IO.MemoryStream(bytes);
            w.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
            w.EndInit();
            w.Freeze();
            return w;
        }

        private void AddCoinTile(System.ComponentModel.ComponentResourceManager cm, string resourceKey, double amount, int size)
        {
            // A missing key or a non-image resource produces null, and no tile is added.
            var src = ToImageSource(cm.GetObject(resourceKey) as System.Drawing.Image);
            if (src == null)
                return;

            var btn = new Button
            {
                Width = size,
                Height = size,
                Margin = new Thickness(4),
                Padding = new Thickness(4),
                Background = System.Windows.Media.Brushes.Transparent,
                BorderThickness = new Thickness(0),
                Cursor = Cursors.Hand,
                Content = new System.Windows.Controls.Image
                {
                    Source = src,
                    Stretch = System.Windows.Media.Stretch.Uniform
                }
            };
            // Each tile captures its own amount, so every click adds that denomination once.
            btn.Click += (_, __) => AddToReceived(amount);
            PanelCoins.Children.Add(btn);
        }

        private void AddNoteTile(System.ComponentModel.ComponentResourceManager cm, string resourceKey, double amount)
        {
            var src = ToImageSource(cm.GetObject(resourceKey) as System.Drawing.Image);
            if (src == null)
                return;

            var img = new System.Windows.Controls.Image
            {
                Source = src,
                Stretch = System.Windows.Media.Stretch.Uniform,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch,
                VerticalAlignment = System.Windows.VerticalAlignment.Stretch
            };
            // The note image stretches with its button, so high-quality scaling is requested for
            // resizing.
            System.Windows.Media.RenderOptions.SetBitmapScalingMode(img, System.Windows.Media.BitmapScalingMode.HighQuality);

            var btn = new Button
            {
                Margin = new Thickness(6),
                Padding = new Thickness(4),
                MinWidth = 96,
                MinHeight = 72,
                Background = System.Windows.Media.Brushes.Transparent,
                BorderThickness = new Thickness(0),
                HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch,
                VerticalAlignment = System.Windows.VerticalAlignment.Stretch,
                Cursor = Cursors.Hand,
                Content = img
            };
            btn.Click += (_, __) => AddToReceived(amount);
            PanelNotes.Children.Add(btn);
        }

        private void AddToReceived(double delta)
        {
            // When the current text does not parse, clicks start counting from 0.
            double current = Formatter.TryParseCashInput(TxtReceived.Text, out double c) ? c : 0;
            // "0.##" drops trailing zeros and rounds to two decimals. 20 + 0.5 shows as "20,5"
            // under a Turkish culture, and 0.1 + 0.2 shows as "0,3" despite the floating-point
            // residue.
            TxtReceived.Text = (current + delta).ToString("0.##", System.Globalization.CultureInfo.CurrentCulture);
            // Moving the caret to the end keeps further typing appended after the clicked total.
            TxtReceived.CaretIndex = TxtReceived.Text.Length;
            TxtReceived.Focus();
        }

        private void TxtReceived_TextChanged(object sender, TextChangedEventArgs e)
        {
            // A lone separator is treated as no input yet, which clears the result line.
            if (string.IsNullOrWhiteSpace(TxtReceived.Text) || TxtReceived.Text == "." || TxtReceived.Text == ",")
            {
                LblRemainder.Text = "";
                return;
            }

            // Despite its name, this variable holds the amount received. Unparsable text just
            // blanks the result.
            if (!Formatter.TryParseCashInput(TxtReceived.Text, out double remainder))
            {
                LblRemainder.Text = "";
                return;
            }

            // Example: total 47.50. Receiving 40 gives -7.50, shown as "7.50" followed by the owed
            // text. Receiving 50 gives 2.50 in change.
            var diff = Math.Round(remainder - _totalPrice, 2);
            if (diff < 0)
            {
                LblRemainder.Text = (diff * -1).ToString("0.00") + TranslateHelper.checkAndTranslate("TL daha alınacak.");
                // A resource reference is used so the colour follows theme changes.
                LblRemainder.SetResourceReference(System.Windows.Controls.TextBlock.ForegroundProperty, "AccentRedBrush");
            }
            else if (Math.Abs(diff) < 0.0001)
            {
                LblRemainder.Text = TranslateHelper.checkAndTranslate("Para üstü tam alındı.");
                LblRemainder.SetResourceReference(System.Windows.Controls.TextBlock.ForegroundProperty, "AccentGreenBrush");
            }
            else
            {
                LblRemainder.Text = diff.ToString("0.00") + TranslateHelper.checkAndTranslate("TL para üstü verilecek.");
                LblRemainder.ClearValue(System.Windows.Controls.TextBlock.ForegroundProperty);
                LblRemainder.SetResourceReference(System.Windows.Controls.TextBlock.ForegroundProperty, "TextPrimaryBrush");
            }
        }

        /// <summary>
        /// Every character is checked. A separator is allowed only when the text before the caret
        /// has none, and the text after the caret is not examined.
        /// </summary>
        private void TxtReceived_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            foreach (char ch in e.Text)
            {
                if (char.IsDigit(ch))
                    continue;
                if (ch == '.' || ch == ',')
                {
                    string cur = TxtReceived.Text ?? "";
                    int pos = TxtReceived.SelectionStart;
                    // Guards Substring against a caret position beyond the text.
                    string before = pos <= cur.Length ? cur.Substring(0, pos) : cur;
                    if (before.IndexOf('.') >= 0 || before.IndexOf(',') >= 0)
                        e.Handled = true;
                    continue;
                }

                e.Handled = true;
            }
        }

        /// <summary>
        /// Escape closes without setting DialogResult.
        /// </summary>
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Close();
                e.Handled = true;
            }
        }
    }
}
