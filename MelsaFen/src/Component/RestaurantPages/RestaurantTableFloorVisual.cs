/*
 * Builds one table's tile for a WPF floor plan. The tile holds a ring of rotated chair shapes, a
 * round gradient tabletop and a centered text stack, plus an optional move badge in edit mode.
 * Build gets the label from ExtractTableNumber and hands it back through the out parameter, so
 * callers can reuse it without parsing the name again. Whether an open order exists decides the
 * colors and the text: the net total and seat count when there is one, the chair count when there
 * is not. A reservation's start time is added whenever one is passed.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using MelsaFen.utils.Restaurant;

namespace MelsaFen.Component.RestaurantPages
{
    /// <summary>
    /// Masa planı için masayı, sandalyeleri ve adisyon özetini gösteren yuvarlak bir görsel çizer.
    /// </summary>
    internal static class RestaurantTableFloorVisual
    {
        /// <summary>
        /// Every size in Build is a fraction of this value, so changing it scales the whole tile.
        /// </summary>
        public const double TileSize = 128d;

        public static FrameworkElement Build(RestTable table,
                                             RestOrder openOrder,
                                             RestReservation reservation,
                                             bool editMode,
                                             out string displayName)
        {
            displayName = ExtractTableNumber(table?.Name);
            // Capacity is clamped to 1..12, so a table always shows at least one chair and never
            // more than twelve: 0 becomes 1 and 20 becomes 12. A null table gets 4.
            int cap = table != null ? Math.Max(1, Math.Min(table.Capacity, 12)) : 4;
            bool hasOrder = openOrder != null;
            // GuestCount is clamped into 0..cap, so 6 guests at a 4-seat table show as 4/4.
            int occupiedSeats = hasOrder ? Math.Max(0, Math.Min(openOrder.GuestCount, cap)) : 0;

            // The tabletop gradient runs from status at its origin out to topStatus at the rim.
            Color status = hasOrder ? Color.FromRgb(245, 158, 11)
                                    : Color.FromRgb(45, 212, 191);
            Color topStatus = hasOrder ? Color.FromRgb(180, 83, 9)
                                       : Color.FromRgb(15, 118, 110);
            Color chairOccupied = Color.FromRgb(100, 116, 139);
            // Empty chairs get a different color when an order is open.
            Color chairEmpty = hasOrder ? Color.FromRgb(251, 113, 133)
                                        : Color.FromRgb(148, 163, 184);

            double size = TileSize;
            Canvas c = new Canvas { Width = size, Height = size, ClipToBounds = false,
                                    IsHitTestVisible = true };
            double cx = size / 2, cy = size / 2;
            // This radius sizes the tabletop disc, 35.84 on a 128 tile. Chairs sit farther out on
            // tableRadius, at 48.64.
            double stoolRingRadius = size * 0.28;
            double tableRadius = size * 0.38;
            double stoolW = size * 0.16;
            double stoolH = size * 0.12;

            for (int i = 0; i < cap; i++)
            {
                // Starting at -π/2 puts seat 0 at the top, and with y pointing down the seats go
                // clockwise. With cap 4 the angles are -90°, 0°, 90° and 180°: top, right, bottom,
                // left.
                double ang = -Math.PI / 2 + (2 * Math.PI) * i / cap;
                double sx = cx + Math.Cos(ang) * tableRadius;
                double sy = cy + Math.Sin(ang) * tableRadius;

                // The first occupiedSeats chairs, counted clockwise from the top, are drawn as
                // occupied.
                bool occupied = i < occupiedSeats;

                // Rotating by the angle plus 90° lays each chair's long side along the ring. At
                // the top seat (-90°) the rotation is 0, so the chair lies flat.
                Border b = new Border
                {
                    Width = stoolW, Height = stoolH,
                    CornerRadius = new CornerRadius(stoolH * 0.35),
                    Background = new SolidColorBrush(occupied ? chairOccupied : chairEmpty),
                    BorderBrush = new SolidColorBrush(Color.FromArgb(0x66, 0xFF, 0xFF, 0xFF)),
                    BorderThickness = new Thickness(1),
                    Opacity = occupied ? 1.0 : 0.75,
                    RenderTransformOrigin = new Point(0.5, 0.5),
                    RenderTransform = new RotateTransform(ang * 180 / Math.PI + 90),
                    Effect = new DropShadowEffect
                    {
                        BlurRadius = 6, ShadowDepth = 1, Opacity = 0.35,
                        Color = Colors.Black
                    }
                };
                // Canvas offsets set the top-left corner, so half the size is subtracted to center
                // the chair on (sx, sy). The rotation turns around that same center.
                Canvas.SetLeft(b, sx - stoolW / 2);
                Canvas.SetTop(b, sy - stoolH / 2);
                c.Children.Add(b);
            }

            // Putting the gradient origin up and to the left of center gives the disc a lit
            // highlight.
            Ellipse ds = new Ellipse
            {
                Width = stoolRingRadius * 2,
                Height = stoolRingRadius * 2,
                Fill = new RadialGradientBrush(Color.FromArgb(0xFF, status.R, status.G, status.B),
                                               Color.FromArgb(0xFF, topStatus.R, topStatus.G, topStatus.B))
                {
                    GradientOrigin = new Point(0.35, 0.30),
                    Center = new Point(0.5, 0.5),
                    RadiusX = 0.75, RadiusY = 0.75
                },
                Stroke = new SolidColorBrush(Color.FromArgb(0x88, 0xFF, 0xFF, 0xFF)),
                StrokeThickness = 2,
                Effect = new DropShadowEffect { BlurRadius = 14, ShadowDepth = 3,
                                                 Opacity = 0.45, Color = Colors.Black }
            };
            Canvas.SetLeft(ds, cx - stoolRingRadius);
            Canvas.SetTop(ds, cy - stoolRingRadius);
            c.Children.Add(ds);

            // A width of 1.7 times the disc radius (about 61 of 72 units) keeps the wrapped text
            // inside the tabletop.
            StackPanel sp = new StackPanel
            {
                Width = stoolRingRadius * 1.7,
                HorizontalAlignment = HorizontalAlignment.Center
            };
            sp.Children.Add(new TextBlock
            {
                Text = displayName,
                FontSize = cap >= 8 ? 16 : 20,
                FontWeight = FontWeights.Bold,
                Foreground = Brushes.White,
                HorizontalAlignment = HorizontalAlignment.Center,
                TextAlignment = TextAlignment.Center,
                Effect = new DropShadowEffect { BlurRadius = 4, ShadowDepth = 0, Opacity = 0.5 }
            });
            if (hasOrder)
            {
                // The tr-TR culture with N0 prints no decimals and uses dot group separators, so a
                // total of 1234 shows as ₺1.234.
                sp.Children.Add(new TextBlock
                {
                    Text = string.Format(CultureInfo.GetCultureInfo("tr-TR"),
                                         "₺{0:N0}",
                                         openOrder.ComputeNetTotal()),
                    FontSize = 10, FontWeight = FontWeights.SemiBold,
                    Foreground = new SolidColorBrush(Color.FromRgb(255, 247, 237)),
                    HorizontalAlignment = HorizontalAlignment.Center
                });
                sp.Children.Add(new TextBlock
                {
                    Text = occupiedSeats + "/" + cap,
                    FontSize = 9,
                    Foreground = new SolidColorBrush(Color.FromArgb(0xDD, 0xFF, 0xFF, 0xFF)),
                    HorizontalAlignment = HorizontalAlignment.Center
                });
            }
            else
            {
                sp.Children.Add(new TextBlock
                {
                    Text = cap + " sandalye",
                    FontSize = 9,
                    Foreground = new SolidColorBrush(Color.FromArgb(0xCC, 0xFF, 0xFF, 0xFF)),
                    HorizontalAlignment = HorizontalAlignment.Center
                });
            }
            if (reservation != null)
            {
                sp.Children.Add(new TextBlock
                {
                    Text = "📅 " + reservation.StartsAt.ToString("HH:mm"),
                    FontSize = 8,
                    FontWeight = FontWeights.SemiBold,
                    Foreground = Brushes.White,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    Margin = new Thickness(0, 2, 0, 0)
                });
            }
            // A Canvas does not center its children. Measuring with unbounded space gives the
            // stack's natural size, so it can be placed centered on (cx, cy). Without this call
            // DesiredSize would still be zero, and the text would start at the center instead of
            // around it.
            sp.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            double spW = sp.DesiredSize.Width;
            double spH = sp.DesiredSize.Height;
            Canvas.SetLeft(sp, cx - spW / 2);
            Canvas.SetTop(sp, cy - spH / 2);
            c.Children.Add(sp);

            if (editMode)
            {
                Border move = new Border
                {
                    Background = new SolidColorBrush(Color.FromArgb(0xE6, 0x3B, 0x82, 0xF6)),
                    CornerRadius = new CornerRadius(8),
                    Padding = new Thickness(6, 2, 6, 2),
                    Child = new TextBlock
                    {
                        Text = "✥ taşı",
                        FontSize = 9, FontWeight = FontWeights.Bold,
                        Foreground = Brushes.White
                    }
                };
                // The badge is pinned 4 units inside the top-left corner, over the chairs.
                Canvas.SetLeft(move, 4); Canvas.SetTop(move, 4);
                c.Children.Add(move);
            }

            // ClipToBounds is false, so shadows and the chairs' edges may draw past the 128
            // square.
            return c;
        }

        /// <summary>
        /// Verilen masa adından sayıyı çıkarır ("Masa 5" → "5", "Bahçe 12" → "12").
        /// </summary>
        public static string ExtractTableNumber(string fullName)
        {
            // A null name is treated as empty and yields "?".
            string t = (fullName ?? "").Trim();
            if (string.IsNullOrEmpty(t)) return "?";
            // Sondan geriye doğru rakam aralığı
            int end = t.Length - 1;
            while (end >= 0 && char.IsDigit(t[end])) end--;
            // This takes the trailing run of digits. For "Masa 12" the scan stops at the space and
            // gives "12". Runs longer than three digits are rejected here.
            string digits = t.Substring(end + 1);
            if (!string.IsNullOrEmpty(digits) && digits.Length <= 3) return digits;
            // Aksi halde son token'ı kullan
            string[] parts = t.Split(new[] { ' ', '-', '_', '.' }, StringSplitOptions.RemoveEmptyEntries);
            // Failing that, the last token of a name with at least two parts is used when it is at
            // most three characters, so "Bar-VIP" gives "VIP".
            if (parts.Length >= 2)
            {
                string last = parts[parts.Length - 1];
                if (last.Length <= 3) return last;
            }
            // As a last resort the name is cut to five characters. "Terrace" gives "Terra", and
            // "Masa 1234" gives "Masa " with its trailing space.
            if (t.Length > 5) return t.Substring(0, 5);
            return t;
        }
    }
}
