/*
 * Sizes and centers WPF windows inside the screen's work area, which excludes the taskbar.
 * FitToWorkArea does the work; the other methods are presets that pass fixed ratios and caps,
 * restore a maximized window so fitting applies, or lift the size limits in order to maximize.
 */
using System;
using System.Windows;

namespace MelsaFen.utils
{
    /// <summary>
    /// Yan menü modülleri (rapor, sipariş, stok vb.) ayarlar penceresine yakın boyutta;
    /// görev çubuğu ve pencere kenarlarına taşmaz.
    /// </summary>
    public static class WpfWindowPlacementHelper
    {
        public static void FitToWorkArea(
            Window window,
            double widthRatio = 0.94,
            double heightRatio = 0.92,
            double? maxWidthCap = null,
            double? maxHeightCap = null)
        {
            if (window == null) return;
            // A maximized window is left untouched; FitModuleWindowCentered restores the normal
            // state first so the window can still be fitted.
            if (window.WindowState == WindowState.Maximized) return;

            var w = SystemParameters.WorkArea;
            window.MaxWidth = w.Width;
            window.MaxHeight = w.Height;
            // A manual startup location is needed so the Left and Top computed below are honored
            // instead of the window placing itself.
            window.WindowStartupLocation = WindowStartupLocation.Manual;

            var targetW = w.Width * widthRatio;
            var targetH = w.Height * heightRatio;
            if (maxWidthCap.HasValue)
                targetW = Math.Min(targetW, maxWidthCap.Value);
            if (maxHeightCap.HasValue)
                targetH = Math.Min(targetH, maxHeightCap.Value);

            var cw = window.Width;
            var ch = window.Height;
            // An unset size (NaN, as with Auto) or a non-positive size is treated as the target
            // size.
            if (double.IsNaN(cw) || cw <= 0) cw = targetW;
            if (double.IsNaN(ch) || ch <= 0) ch = targetH;

            var minW = window.MinWidth > 0 ? window.MinWidth : 280;
            var minH = window.MinHeight > 0 ? window.MinHeight : 200;

            // The minimum wins over the target. Example: with a 1920×1040 work area at the origin
            // and FitSettingsStyle, the targets are min(1804.8, 1100) and min(956.8, 860). A
            // 1200-wide window with unset height then becomes 1100×860, placed at Left 410 and Top
            // 90.
            var newW = Math.Max(minW, Math.Min(cw, targetW));
            var newH = Math.Max(minH, Math.Min(ch, targetH));

            window.Width = newW;
            window.Height = newH;
            window.Left = w.Left + (w.Width - newW) / 2;
            window.Top = w.Top + (w.Height - newH) / 2;
        }

        /// <summary>Ayarlar penceresi ile aynı ölçü mantığı (1100×860 üst sınır).</summary>
        public static void FitSettingsStyle(Window window)
        {
            FitToWorkArea(window, 0.94, 0.92, 1100, 860);
        }

        /// <summary>Menüden açılan modüller: çalışma alanına uygun, ortada.</summary>
        public static void FitModuleWindowCentered(Window window, double maxWidthCap = 1280, double maxHeightCap = 860)
        {
            if (window == null) return;
            window.WindowState = WindowState.Normal;
            FitToWorkArea(window, 0.94, 0.92, maxWidthCap, maxHeightCap);
        }

        /// <summary>
        /// Belirli modüller için tam ekran: MaxWidth/Height sınırı kaldırılır, pencere büyütülür.
        /// </summary>
        public static void MaximizeModuleToWorkArea(Window window)
        {
            if (window == null) return;
            // Lifts the MaxWidth and MaxHeight set by FitToWorkArea, which would otherwise limit
            // the maximized size.
            window.MaxWidth = double.PositiveInfinity;
            window.MaxHeight = double.PositiveInfinity;
            window.WindowState = WindowState.Maximized;
        }
    }
}
