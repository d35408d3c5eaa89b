/*
 * Shows placeholder text over WPF TextBoxes through an adorner instead of writing it into Text, so
 * Text holds only real input. Attach stores the placeholder in the box's Tag and keeps one
 * PlaceholderAdorner per box in a private attached property. UpdateAdorner rereads Tag and shows
 * the adorner only while Text is empty, running on each TextChanged. Brushes come from theme
 * resources, with frozen fallbacks. WpfWin32Owner separately turns a WPF Window into a WinForms
 * IWin32Window, trying the window's own handle first and then the foreground window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using WpfBrushes = System.Windows.Media.Brushes;

namespace MelsaFen.Component.GeneralPages
{
    /// <summary>WPF adorner tabanlı TextBox placeholder helper'ı.</summary>
    public static class WpfWatermark
    {
        /// <summary>
        /// Holds the adorner for each TextBox. A non-null value stops EnsureAdorner from adding a
        /// second adorner, and it makes a repeat Attach only update the text.
        /// </summary>
        private static readonly DependencyProperty AdornerProperty =
            DependencyProperty.RegisterAttached(
                "__WpfWatermarkAdorner",
                typeof(PlaceholderAdorner),
                typeof(WpfWatermark));

        /// <summary>
        /// Frozen so these shared static brushes can't be modified and may be used from any thread;
        /// they are used only when the theme keys aren't found.
        /// </summary>
        private static readonly SolidColorBrush PlaceholderBrushFallback = CreateFrozen(108, 112, 134);
        private static readonly SolidColorBrush NormalBrushFallback = CreateFrozen(205, 214, 244);

        private static SolidColorBrush CreateFrozen(byte r, byte g, byte b)
        {
            var brush = new SolidColorBrush(Color.FromRgb(r, g, b));
            brush.Freeze();
            return brush;
        }

        /// <summary>
        /// TryFindResource searches upward from the TextBox, so the brush follows the resources in
        /// scope for that box; a missing key or a null box gives the fallback.
        /// </summary>
        private static Brush PlaceholderBrushFor(TextBox txt)
        {
            return txt?.TryFindResource("TextMutedBrush") as Brush ?? PlaceholderBrushFallback;
        }

        private static Brush NormalBrushFor(TextBox txt)
        {
            return txt?.TryFindResource("TextPrimaryBrush") as Brush ?? NormalBrushFallback;
        }

        public static void Attach(TextBox txt, string watermark)
        {
            if (txt == null || string.IsNullOrEmpty(watermark))
                return;

            // Tag is overwritten here and read back by EnsureAdorner and UpdateAdorner as the
            // placeholder text.
            txt.Tag = watermark;
            txt.Foreground = NormalBrushFor(txt);

            // A box whose Text already equals the placeholder is emptied, so the placeholder isn't
            // kept as input.
            if (txt.Text == watermark)
                txt.Text = string.Empty;

            var existing = (PlaceholderAdorner)txt.GetValue(AdornerProperty);
            if (existing != null)
            {
                existing.SetText(watermark);
                UpdateAdorner(txt);
                return;
            }

            // Keeps the adorner's visibility in step with Text; this line is reached only while no
            // adorner is stored for the box.
            txt.TextChanged += (_, __) => UpdateAdorner(txt);
            // The adorner layer is usually found only once the box is in a loaded visual tree, so
            // creation waits for Loaded. The local handler removes itself so it runs once.
            if (txt.IsLoaded)
                EnsureAdorner(txt);
            else
            {
                void onLoaded(object _, RoutedEventArgs e)
                {
                    txt.Loaded -= onLoaded;
                    EnsureAdorner(txt);
                }
                txt.Loaded += onLoaded;
            }
        }

        /// <summary>
        /// Text never contains the placeholder, so it is returned as is; a null box gives an empty
        /// string.
        /// </summary>
        public static string GetActualText(TextBox txt) => txt?.Text ?? string.Empty;

        /// <summary>
        /// Null becomes an empty string, which, for a box set up by Attach, shows the placeholder
        /// again through the TextChanged handler.
        /// </summary>
        public static void SetBoundValue(TextBox txt, string value)
        {
            if (txt == null)
                return;
            txt.Text = value ?? string.Empty;
            txt.Foreground = NormalBrushFor(txt);
        }

        private static void EnsureAdorner(TextBox txt)
        {
            // With no adorner layer, no adorner is created, and later UpdateAdorner calls then do
            // nothing.
            var layer = AdornerLayer.GetAdornerLayer(txt);
            if (layer == null)
                return;
            if ((PlaceholderAdorner)txt.GetValue(AdornerProperty) != null)
            {
                UpdateAdorner(txt);
                return;
            }

            var tag = txt.Tag as string ?? string.Empty;
            var a = new PlaceholderAdorner(txt, tag, PlaceholderBrushFor(txt));
            txt.SetValue(AdornerProperty, a);
            layer.Add(a);
            UpdateAdorner(txt);
        }

        private static void UpdateAdorner(TextBox txt)
        {
            var a = (PlaceholderAdorner)txt.GetValue(AdornerProperty);
            if (a == null)
                return;
            // The text is reapplied from Tag on every update, so a changed Tag shows up. Hidden
            // keeps the adorner in layout instead of collapsing it.
            a.SetText(txt.Tag as string ?? string.Empty);
            a.Visibility = string.IsNullOrEmpty(txt.Text)
                ? Visibility.Visible
                : Visibility.Hidden;
        }
    }

    /// <summary>TextBox placeholder gösterir; TextBox.Text sıfırlama gerektirmez.</summary>
    internal sealed class PlaceholderAdorner : Adorner
    {
        private readonly TextBlock _txt;

        public PlaceholderAdorner(TextBox tb, string text, Brush brush) : base(tb)
        {
            // Not hit-testable, so clicks over the placeholder reach the TextBox underneath.
            IsHitTestVisible = false;
            // Font and padding are copied once here, so later font changes on the box aren't
            // picked up. Horizontal padding gets 2 extra: a box padding of 4 gives 6 left and
            // right.
            _txt = new TextBlock
            {
                Text = text ?? string.Empty,
                Foreground = brush,
                FontFamily = tb.FontFamily,
                FontSize = tb.FontSize,
                FontStyle = FontStyles.Italic,
                Padding = new Thickness(tb.Padding.Left + 2, tb.Padding.Top, tb.Padding.Right + 2, tb.Padding.Bottom),
                VerticalAlignment = VerticalAlignment.Center,
                IsHitTestVisible = false
            };
            AddVisualChild(_txt);
        }

        public void SetText(string s)
        {
            _txt.Text = s ?? string.Empty;
        }

        /// <summary>
        /// There is exactly one visual child, the TextBlock, so GetVisualChild ignores the index.
        /// </summary>
        protected override int VisualChildrenCount => 1;
        protected override Visual GetVisualChild(int index) => _txt;

        /// <summary>
        /// Measure and arrange both size the TextBlock to the box's RenderSize, so the vertically
        /// centred placeholder covers the whole box.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            var size = AdornedElement.RenderSize;
            _txt.Measure(size);
            return size;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            var size = AdornedElement.RenderSize;
            _txt.Arrange(new Rect(size));
            return size;
        }
    }

    /// <summary>WPF pencereleri için WinForms IWin32Window Owner yardımı.</summary>
    public static class WpfWin32Owner
    {
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern IntPtr GetForegroundWindow();

        /// <summary>
        /// WPF penceresinin handle'ı üzerinden IWin32Window döndürür; handle alınamazsa
        /// ön plandaki pencereyi, o da yoksa null döndürür.
        /// </summary>
        public static System.Windows.Forms.IWin32Window FromWindow(Window w)
        {
            if (w == null) return null;
            IntPtr hwnd = IntPtr.Zero;
            try
            {
                // The handle lookup must run on the window's dispatcher thread, so calls from
                // other threads are marshalled with Invoke; any exception leaves hwnd at zero.
                if (w.Dispatcher.CheckAccess())
                    hwnd = TryGetWindowHandle(w);
                else
                    w.Dispatcher.Invoke(() => { hwnd = TryGetWindowHandle(w); });
            }
            catch { /* yoksay */ }

            // A found handle goes through NativeWindow.FromHandle. Only when none was found does
            // the foreground window stand in, and only while w is visible.
            if (hwnd != IntPtr.Zero)
                return System.Windows.Forms.NativeWindow.FromHandle(hwnd);
            try
            {
                if (w.IsVisible)
                {
                    var fg = GetForegroundWindow();
                    if (fg != IntPtr.Zero)
                        return System.Windows.Forms.NativeWindow.FromHandle(fg);
                }
            }
            catch { /* yoks say */ }
            // Every failure path, including swallowed exceptions, ends here with null.
            return null;
        }

        /// <summary>
        /// PresentationSource exists only once the window has been shown.
        /// WindowInteropHelper.EnsureHandle creates the HWND even for a window not yet shown, so it
        /// serves as the second attempt.
        /// </summary>
        private static IntPtr TryGetWindowHandle(Window w)
        {
            // En güvenilir yol: PresentationSource üzerinden HwndSource.
            try
            {
                var ps = PresentationSource.FromVisual(w) as System.Windows.Interop.HwndSource;
                if (ps != null && ps.Handle != IntPtr.Zero)
                    return ps.Handle;
            }
            catch { /* yoksay */ }
            // İkinci alternatif: WindowInteropHelper ile handle.
            try
            {
                var hwz = new System.Windows.Interop.WindowInteropHelper(w);
                hwz.EnsureHandle();
                if (hwz.Handle != IntPtr.Zero)
                    return hwz.Handle;
            }
            catch { /* yoksay */ }
            return IntPtr.Zero;
        }
    }
}
