/*
 * Draws an AnalyticsChart on a Canvas as cards, bars, a line or a donut pie, rebuilding every
 * child element on each Bind and each size change. Bind stores the chart and calls Redraw. Redraw
 * clears the canvas, stops if there is no series or the control is too small, and picks a draw
 * routine from the chart type. Each routine pairs XAxis labels with series values, limited to the
 * shorter list. Bar routines use up to three series; the others use only the first. Bars, bar
 * labels, pie slices and pie legend rows go through MakeClickable, so a left click raises
 * DrillRequested with the drill target at the same index.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using MelsaFen.Analytics;

namespace MelsaFen.Component.AnalyticsPages
{
    /// <summary>
    /// AnalyticsChart içeriğini Canvas üzerinde çizer.
    /// Veriyle bağlanıp yeniden boyutlandırılabilir, etkileşimli bir bileşendir.
    /// </summary>
    public class AnalyticsChartView : Canvas
    {
        /// <summary>
        /// All numbers are formatted with this culture, so decimals use a comma; Compact turns 1500
        /// into "1,5K".
        /// </summary>
        private static readonly CultureInfo Tr = CultureInfo.GetCultureInfo("tr-TR");

        /// <summary>
        /// Stays null until Bind is called, and Redraw draws nothing while it is null; click
        /// handlers read drill targets from whichever chart is bound when the click happens.
        /// </summary>
        private AnalyticsChart _chart;

        /// <summary>Drilldown hedefi tıklandığında tetiklenir.</summary>
        public event Action<AnalyticsDrillTarget> DrillRequested;

        /// <summary>
        /// Only the bar chart reads this flag. Redraw clears it after every pass that reaches the
        /// type dispatch, so it must be set before Bind, and later resizes redraw without
        /// animation.
        /// </summary>
        public bool AnimateOnBind { get; set; }

        public AnalyticsChartView()
        {
            // Redraw works from ActualWidth and ActualHeight, which stay zero until layout runs;
            // ClipToBounds hides anything drawn past the edges.
            MinHeight = 220;
            Height = 280;
            ClipToBounds = true;
            // Redrawing on every size change is what produces the first real drawing and keeps all
            // geometry matched to the current size.
            SizeChanged += (s, e) => Redraw();
        }

        public void Bind(AnalyticsChart chart)
        {
            // If the control has not been laid out yet, Redraw exits early and the chart first
            // appears on the following SizeChanged.
            _chart = chart;
            Redraw();
        }

        private void RaiseDrill(int index)
        {
            // Bounds and nulls are checked again at click time against the currently bound chart;
            // a missing index or a null target raises nothing.
            if (_chart == null || _chart.DrillTargets == null) return;
            if (index < 0 || index >= _chart.DrillTargets.Count) return;
            var t = _chart.DrillTargets[index];
            if (t == null) return;
            if (DrillRequested != null) DrillRequested(t);
        }

        /// <summary>Belirtilen öğeyi, index'indeki drilldown hedefini açacak şekilde tıklanabilir yapar.</summary>
        private void MakeClickable(UIElement el, int index)
        {
            // An element whose index has no drill target gets neither a hand cursor nor a handler,
            // so it stays inert.
            if (_chart == null || _chart.DrillTargets == null) return;
            if (index < 0 || index >= _chart.DrillTargets.Count) return;

            var fe = el as FrameworkElement;
            if (fe != null) fe.Cursor = Cursors.Hand;
            el.MouseLeftButtonUp += (s, e) =>
            {
                // Marking the event handled stops it from bubbling to parent elements in the usual
                // way.
                e.Handled = true;
                RaiseDrill(index);
            };
        }

        private void Redraw()
        {
            // Old elements and their click handlers are discarded before each drawing, so nothing
            // survives a resize or rebind.
            Children.Clear();
            if (_chart == null || _chart.Series == null || _chart.Series.Count == 0) return;
            // Below 40 pixels in either direction nothing is drawn, and AnimateOnBind stays set,
            // so the animation still plays on the first draw that gets through.
            if (ActualWidth < 40 || ActualHeight < 40) return;

            // A missing type or any unrecognised value falls back to the bar chart, and the
            // comparison ignores case.
            var type = (_chart.Type ?? "bar").ToLowerInvariant();
            switch (type)
            {
                case "card": DrawCard(); break;
                case "line": DrawLine(); break;
                case "pie": DrawPie(); break;
                default: DrawBar(); break;
            }
            // Clearing the flag here makes the bar animation play once per Bind rather than on
            // every resize.
            AnimateOnBind = false;
        }

        #region Card

        private void DrawCard()
        {
            // Only the first series is shown: one card per label and value pair.
            var s = _chart.Series[0];
            var xs = _chart.XAxis ?? new List<string>();
            int n = Math.Min(xs.Count, s.Data != null ? s.Data.Count : 0);
            if (n == 0) return;

            const double pad = 10;
            // Cards share the width evenly, with a 10 pixel gap before, between and after them.
            // For a 400 pixel control and 3 cards, w is (400 − 40) / 3 = 120, and the cards start
            // at x = 10, 140 and 270.
            double w = (ActualWidth - pad * (n + 1)) / n;
            double cardH = ActualHeight - 20;
            var accents = new Color[] {
                Color.FromRgb(0x40,0x94,0xFF),
                Color.FromRgb(0x50,0xC8,0x8C),
                Color.FromRgb(0xFF,0xAA,0x46),
            };
            var textPrimary = BrushC("TextPrimaryBrush", Colors.White);
            var textMuted = BrushC("TextMutedBrush", Color.FromRgb(0x8C, 0x96, 0xAA));
            var surface1 = BrushC("Surface1Brush", Color.FromRgb(0x28, 0x30, 0x44));

            for (int i = 0; i < n; i++)
            {
                double x = pad + i * (w + pad);
                // Accent colors repeat every three cards.
                var accent = accents[i % accents.Length];
                var card = new Border
                {
                    Width = Math.Max(40, w),
                    Height = cardH,
                    Background = surface1,
                    CornerRadius = new CornerRadius(14),
                    BorderBrush = new SolidColorBrush(Color.FromArgb(90, accent.R, accent.G, accent.B)),
                    BorderThickness = new Thickness(1.5),
                    Effect = SoftShadow(0.25),
                    Child = new DockPanel
                    {
                        Margin = new Thickness(14, 12, 14, 12)
                    }
                };
                // The panel is taken back from the card so the accent strip can be docked at the
                // top, with the text stack filling the remaining space.
                var dp = (DockPanel)card.Child;
                var bar = new Border
                {
                    Height = 4,
                    CornerRadius = new CornerRadius(2),
                    Background = new SolidColorBrush(accent),
                    Margin = new Thickness(0, 0, 0, 12),
                    HorizontalAlignment = HorizontalAlignment.Stretch
                };
                DockPanel.SetDock(bar, Dock.Top);
                dp.Children.Add(bar);

                dp.Children.Add(new StackPanel
                {
                    VerticalAlignment = VerticalAlignment.Center,
                    Children =
                    {
                        new TextBlock
                        {
                            Text = xs[i],
                            Foreground = textMuted,
                            FontSize = 12,
                            TextWrapping = TextWrapping.Wrap
                        },
                        new TextBlock
                        {
                            Text = FormatVal(s.Data[i], _chart.Unit),
                            Foreground = textPrimary,
                            FontSize = 22,
                            FontWeight = FontWeights.Bold,
                            Margin = new Thickness(0, 8, 0, 0)
                        }
                    }
                });

                Canvas.SetLeft(card, x);
                Canvas.SetTop(card, 8);
                Children.Add(card);
            }
        }

        #endregion

        #region Bar

        private void DrawBar()
        {
            var series = _chart.Series;
            var xs = _chart.XAxis ?? new List<string>();
            int n = xs.Count;
            if (n == 0 || series[0].Data == null) return;
            // The label count drives the layout, capped by the first series' length; other series
            // may be shorter and are checked per bar.
            n = Math.Min(n, series[0].Data.Count);

            double leftPad = 52, rightPad = 12, topPad = 28, bottomPad = 52;
            double plotW = Math.Max(10, ActualWidth - leftPad - rightPad);
            double plotH = Math.Max(10, ActualHeight - topPad - bottomPad);

            // The scale starts at 1 so all-zero data cannot cause a division by zero. It uses
            // absolute values, so negative bars scale against the same maximum.
            double max = 1;
            foreach (var sr in series)
            {
                if (sr.Data == null) continue;
                foreach (var v in sr.Data.Take(n)) max = Math.Max(max, Math.Abs(v));
            }

            var colors = new[] {
                Color.FromRgb(0x40,0x94,0xFF), // mavi
                Color.FromRgb(0x50,0xC8,0x8C), // yeşil
                Color.FromRgb(0xFF,0xAA,0x46), // turuncu
            };
            var grid = Color.FromArgb(28, 120, 130, 150);
            var textMuted = BrushC("TextMutedBrush", Color.FromRgb(0x8C, 0x96, 0xAA));
            var textPrimary = BrushC("TextPrimaryBrush", Colors.White);

            // Izgara + Y etiketleri
            for (int i = 0; i <= 4; i++)
            {
                // Five grid lines split the plot into quarters, labelled from max at the top down
                // to 0 at the bottom; with max 800 the labels read 800, 600, 400, 200, 0.
                double y = topPad + plotH * i / 4.0;
                Children.Add(HLine(leftPad, y, leftPad + plotW, grid));
                double val = max * (1 - i / 4.0);
                var lbl = new TextBlock { Text = Compact(val), FontSize = 9, Foreground = textMuted, Width = leftPad - 6, TextAlignment = TextAlignment.Right };
                Canvas.SetLeft(lbl, 0); Canvas.SetTop(lbl, y - 7);
                Children.Add(lbl);
            }

            // At most three series are drawn, matching the three colors; each label gets groupW of
            // the plot, and 70% of that width is shared by its bars.
            int seriesCount = Math.Min(series.Count, 3);
            double groupW = plotW / n;
            double barW = groupW * 0.7 / seriesCount;

            for (int i = 0; i < n; i++)
            {
                for (int s = 0; s < seriesCount; s++)
                {
                    if (series[s].Data == null || i >= series[s].Data.Count) continue;
                    double v = series[s].Data[i];
                    double h = Math.Abs(v) / max * plotH;
                    // Bars are centred within their group. With plotW 300, n 3 and two series,
                    // groupW is 100 and barW is 35, so series 1 of label 1 starts at 52 + 100 + 15
                    // + 35 = 202.
                    double x = leftPad + i * groupW + (groupW - barW * seriesCount) / 2 + s * barW;
                    // Positive bars rise from the plot bottom to their height; negative bars start
                    // at the plot bottom, extend downward and take their own color.
                    double y = v >= 0 ? topPad + plotH - h : topPad + plotH;
                    var col = v >= 0 ? colors[s % colors.Length] : Color.FromRgb(0xFF, 0x64, 0x6E);
                    // The minimum width and height keep zero and tiny values visible and
                    // clickable.
                    var rect = new Border
                    {
                        Width = Math.Max(4, barW - 2),
                        Height = Math.Max(3, h),
                        CornerRadius = new CornerRadius(4, 4, 2, 2),
                        Background = Gradient(col),
                        Effect = SoftShadow(0.18),
                        RenderTransformOrigin = new Point(0.5, 1),
                        RenderTransform = new ScaleTransform(1, AnimateOnBind ? 0.02 : 1)
                    };
                    Canvas.SetLeft(rect, x); Canvas.SetTop(rect, y);
                    Children.Add(rect);
                    // The bar and the axis label under its group both open the drill target at the
                    // label's index.
                    MakeClickable(rect, i);
                    if (AnimateOnBind)
                    {
                        // The transform is anchored at the bar's bottom edge, so each bar grows
                        // upward from 2% of its height. Each later index starts 35 ms later and
                        // runs 45 ms longer, giving a left-to-right wave.
                        var st = (ScaleTransform)rect.RenderTransform;
                        var anim = new System.Windows.Media.Animation.DoubleAnimation(0.02, 1, TimeSpan.FromMilliseconds(420 + i * 45))
                        {
                            EasingFunction = new System.Windows.Media.Animation.QuadraticEase { EasingMode = System.Windows.Media.Animation.EasingMode.EaseOut },
                            BeginTime = TimeSpan.FromMilliseconds(i * 35)
                        };
                        st.BeginAnimation(ScaleTransform.ScaleYProperty, anim);
                    }

                    // Value labels appear only for a single series with at most 12 groups, placed
                    // 16 pixels above the bar's top edge.
                    if (seriesCount == 1 && n <= 12)
                    {
                        var val = new TextBlock
                        {
                            Text = Compact(v), FontSize = 9, FontWeight = FontWeights.SemiBold,
                            Foreground = textPrimary, Width = groupW, TextAlignment = TextAlignment.Center
                        };
                        Canvas.SetLeft(val, leftPad + i * groupW); Canvas.SetTop(val, y - 16);
                        Children.Add(val);
                    }
                }
                // Axis labels are trimmed to the group width with an ellipsis, and the full text
                // is shown as a tooltip.
                var xl = new TextBlock
                {
                    Text = xs[i], FontSize = 10, Foreground = textMuted,
                    Width = groupW, TextAlignment = TextAlignment.Center,
                    TextTrimming = TextTrimming.CharacterEllipsis, ToolTip = xs[i]
                };
                Canvas.SetLeft(xl, leftPad + i * groupW); Canvas.SetTop(xl, topPad + plotH + 8);
                Children.Add(xl);
                MakeClickable(xl, i);
            }

            // Lejant (birden çok seri varsa)
            if (seriesCount > 1)
            {
                // Legend entries sit 100 pixels apart in the top padding; a series without a name
                // shows as "Seri" plus its 1-based number.
                double lx = leftPad;
                for (int s = 0; s < seriesCount; s++)
                {
                    var sp = new StackPanel { Orientation = Orientation.Horizontal };
                    sp.Children.Add(new System.Windows.Shapes.Ellipse
                    {
                        Width = 8, Height = 8,
                        Margin = new Thickness(0, 3, 6, 0),
                        Fill = new SolidColorBrush(colors[s % colors.Length])
                    });
                    sp.Children.Add(new TextBlock { Text = series[s].Name ?? ("Seri " + (s + 1)), FontSize = 11, Foreground = textMuted });
                    Canvas.SetLeft(sp, lx);
                    Canvas.SetTop(sp, 4);
                    Children.Add(sp);
                    lx += 100;
                }
            }
        }
        #endregion

        #region Line

        private void DrawLine()
        {
            // Only the first series is plotted.
            var s = _chart.Series[0];
            var xs = _chart.XAxis ?? new List<string>();
            int n = Math.Min(xs.Count, s.Data != null ? s.Data.Count : 0);
            if (n < 1) return;

            double leftPad = 52, rightPad = 12, topPad = 24, bottomPad = 44;
            double plotW = Math.Max(10, ActualWidth - leftPad - rightPad);
            double plotH = Math.Max(10, ActualHeight - topPad - bottomPad);

            // The scale always includes zero: max is at least 1, minV is at most 0, and range is
            // at least 0.01. Data −5, 10, 20 gives max 20, minV −5 and range 25, so the grid
            // labels step down from 20 by 6.25 to −5.
            double max = Math.Max(1, s.Data.Take(n).DefaultIfEmpty(1).Max());
            double minV = Math.Min(0, s.Data.Take(n).DefaultIfEmpty(0).Min());
            double range = Math.Max(0.01, max - minV);

            var color = Color.FromRgb(0x40, 0xB4, 0xFF);
            var grid = Color.FromArgb(28, 120, 130, 150);
            var textMuted = BrushC("TextMutedBrush", Color.FromRgb(0x8C, 0x96, 0xAA));

            for (int i = 0; i <= 4; i++)
            {
                double y = topPad + plotH * i / 4.0;
                Children.Add(HLine(leftPad, y, leftPad + plotW, grid));
                double val = max - range * i / 4.0;
                var lbl = new TextBlock { Text = Compact(val), FontSize = 9, Foreground = textMuted, Width = leftPad - 6, TextAlignment = TextAlignment.Right };
                Canvas.SetLeft(lbl, 0); Canvas.SetTop(lbl, y - 7);
                Children.Add(lbl);
            }

            var pts = new Point[n];
            for (int i = 0; i < n; i++)
            {
                // Points are spread evenly from the left edge to the right edge of the plot, and a
                // single point sits in the middle.
                double x = leftPad + (n == 1 ? plotW / 2 : i * plotW / (n - 1));
                // minV maps to the plot bottom and max to the top; with the range above, the value
                // 10 sits 15/25 of plotH above the bottom.
                double y = topPad + plotH - ((s.Data[i] - minV) / range) * plotH;
                pts[i] = new Point(x, y);
            }

            // Doldurma
            var area = new System.Windows.Media.PathFigure { StartPoint = new Point(pts[0].X, topPad + plotH), IsClosed = true };
            // The fill starts on the baseline under the first point, rises to it, follows every
            // point, drops to the baseline under the last point, and IsClosed runs it back along
            // the baseline. The path has no stroke, so only its filled shape shows.
            area.Segments.Add(new System.Windows.Media.LineSegment(pts[0], false));
            for (int i = 1; i < n; i++) area.Segments.Add(new System.Windows.Media.LineSegment(pts[i], true));
            area.Segments.Add(new System.Windows.Media.LineSegment(new Point(pts[n - 1].X, topPad + plotH), false));
            var ag = new System.Windows.Media.PathGeometry();
            ag.Figures.Add(area);
            // The gradient runs from more opaque at the top to nearly transparent at the bottom.
            Children.Add(new System.Windows.Shapes.Path
            {
                Data = ag,
                Fill = new System.Windows.Media.LinearGradientBrush(
                    Color.FromArgb(90, color.R, color.G, color.B),
                    Color.FromArgb(10, color.R, color.G, color.B), 90)
            });

            // Çizgi
            var linePath = new System.Windows.Media.PathFigure { StartPoint = pts[0], IsClosed = false };
            // With a single point, this figure has no segments and the fill has no area, so only
            // the marker and its label appear.
            for (int i = 1; i < n; i++) linePath.Segments.Add(new System.Windows.Media.LineSegment(pts[i], true));
            var lg = new System.Windows.Media.PathGeometry();
            lg.Figures.Add(linePath);
            Children.Add(new System.Windows.Shapes.Path
            {
                Data = lg,
                Stroke = new SolidColorBrush(color),
                StrokeThickness = 2.8,
                StrokeLineJoin = System.Windows.Media.PenLineJoin.Round,
                StrokeStartLineCap = System.Windows.Media.PenLineCap.Round,
                StrokeEndLineCap = System.Windows.Media.PenLineCap.Round
            });

            // Noktalar + etiketler (arayı bozmamak için n>=20'de seyreltilir)
            int step = Math.Max(1, n / 10);
            for (int i = 0; i < n; i++)
            {
                // With step = max(1, n / 10), 25 points give step 2, so every second point gets a
                // marker and a label; the last point is always marked, and up to 19 points all are
                // marked.
                bool drawPoint = i % step == 0 || i == n - 1;
                if (drawPoint)
                {
                    Children.Add(new System.Windows.Shapes.Ellipse
                    {
                        Width = 7, Height = 7,
                        Fill = BrushC("BaseBgBrush", Color.FromRgb(0x16, 0x1C, 0x28)),
                        Stroke = new SolidColorBrush(color), StrokeThickness = 2
                    });
                    // The last child is the ellipse just added; it is centred on the point by
                    // offsetting half its 7 pixel size.
                    Canvas.SetLeft(Children[Children.Count - 1], pts[i].X - 3.5);
                    Canvas.SetTop(Children[Children.Count - 1], pts[i].Y - 3.5);
                    var xl = new TextBlock { Text = xs[i], FontSize = 9, Foreground = textMuted };
                    Canvas.SetLeft(xl, pts[i].X - 14); Canvas.SetTop(xl, topPad + plotH + 8);
                    Children.Add(xl);
                }
            }
        }
        #endregion

        #region Pie

        private void DrawPie()
        {
            var s = _chart.Series[0];
            var xs = _chart.XAxis ?? new List<string>();
            int n = Math.Min(xs.Count, s.Data != null ? s.Data.Count : 0);
            if (n == 0) return;

            // Slices and percentages use absolute values, so a negative entry counts by its
            // magnitude; a total under 0.01 becomes 1 so the division below never divides by zero.
            double total = s.Data.Take(n).Select(Math.Abs).Sum();
            if (total < 0.01) total = 1;

            // The pie takes the left part of the control, and the legend starts at 64% of the
            // width; the radius is 34% of the smaller side.
            double cx = ActualWidth * 0.34, cy = ActualHeight / 2.0;
            double r = Math.Min(ActualWidth, ActualHeight) * 0.34;
            // −90 degrees points straight up because the screen y axis points down, and slices
            // then proceed clockwise.
            double startAngle = -90;

            var palette = new[] {
                Color.FromRgb(0x40,0x94,0xFF),
                Color.FromRgb(0x50,0xC8,0x8C),
                Color.FromRgb(0xFF,0xB4,0x46),
                Color.FromRgb(0xFF,0x64,0x78),
                Color.FromRgb(0xB4,0x8C,0xFF),
                Color.FromRgb(0x46,0xD2,0xD2),
                Color.FromRgb(0xFF,0x8C,0xC8),
                Color.FromRgb(0x78,0xC8,0xFF),
            };
            var textPrimary = BrushC("TextPrimaryBrush", Colors.White);
            var textMuted = BrushC("TextMutedBrush", Color.FromRgb(0x8C, 0x96, 0xAA));

            // Arkaplan halkası
            Children.Add(new System.Windows.Shapes.Ellipse
            {
                Width = r * 2, Height = r * 2,
                Fill = BrushC("MantelBgBrush", Color.FromRgb(0x1C, 0x22, 0x30))
            });
            // The background disc is drawn first, so any skipped sliver shows the disc instead of
            // a hole.
            Canvas.SetLeft(Children[Children.Count - 1], cx - r);
            Canvas.SetTop(Children[Children.Count - 1], cy - r);

            for (int i = 0; i < n; i++)
            {
                // Each sweep is the value's share of 360 degrees; data 30 and 10 give 270 and 90.
                double sweep = Math.Abs(s.Data[i]) / total * 360;
                // Slivers under 0.15 degrees are not drawn but still advance the angle, so later
                // slices keep their positions.
                if (sweep < 0.15) { startAngle += sweep; continue; }
                var slice = CreateSlice(cx, cy, r, startAngle, sweep, palette[i % palette.Length]);
                Children.Add(slice);
                MakeClickable(slice, i);
                startAngle += sweep;
            }

            // Delik (donut)
            double inner = r * 0.52;
            // Drawn after the slices, the hole covers their inner 52% of the radius and turns the
            // pie into a ring; the total text is added afterwards so it sits on top.
            Children.Add(new System.Windows.Shapes.Ellipse
            {
                Width = inner * 2, Height = inner * 2,
                Fill = BrushC("BaseBgBrush", Color.FromRgb(0x16, 0x1C, 0x28))
            });
            Canvas.SetLeft(Children[Children.Count - 1], cx - inner);
            Canvas.SetTop(Children[Children.Count - 1], cy - inner);

            // Merkez toplam
            var txTotal = new TextBlock
            {
                Text = FormatVal(total, _chart.Unit),
                FontSize = 13, FontWeight = FontWeights.Bold,
                Foreground = textPrimary,
                TextAlignment = TextAlignment.Center,
                Width = inner * 1.6
            };
            Canvas.SetLeft(txTotal, cx - inner * 0.8);
            Canvas.SetTop(txTotal, cy - 10);
            Children.Add(txTotal);

            // Sağ açıklama listesi
            var legend = new StackPanel { Orientation = Orientation.Vertical };
            // Only the first eight entries get a legend row, matching the eight palette colors.
            for (int i = 0; i < Math.Min(n, 8); i++)
            {
                // Percentages use the same absolute total as the slices: data 30 and 10 give 75
                // and 25, shown as "%75" and "%25".
                double pct = Math.Abs(s.Data[i]) / total * 100;
                var row = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 3, 0, 3) };
                row.Children.Add(new Border
                {
                    Width = 10, Height = 10,
                    CornerRadius = new CornerRadius(2),
                    Margin = new Thickness(0, 2, 8, 0),
                    Background = new SolidColorBrush(palette[i % palette.Length])
                });
                row.Children.Add(new TextBlock
                {
                    Text = string.Format(Tr, "{0}  ·  %{1:N0}", Trunc(xs[i], 18), pct),
                    Foreground = textMuted, FontSize = 11
                });
                MakeClickable(row, i);
                legend.Children.Add(row);
            }
            Canvas.SetLeft(legend, ActualWidth * 0.64);
            Canvas.SetTop(legend, Math.Max(16, cy - n * 10));
            Children.Add(legend);
        }

        private static System.Windows.Shapes.Path CreateSlice(double cx, double cy, double r, double startDeg, double sweepDeg, Color color)
        {
            // A full 360 degree arc would end on its own start point, where WPF draws no arc, so a
            // single-slice pie is capped just short of a full turn.
            if (sweepDeg >= 360) sweepDeg = 359.99;
            double a1 = startDeg * Math.PI / 180.0;
            double a2 = (startDeg + sweepDeg) * Math.PI / 180.0;
            var p0 = new Point(cx + r * Math.Cos(a1), cy + r * Math.Sin(a1));
            var p1 = new Point(cx + r * Math.Cos(a2), cy + r * Math.Sin(a2));
            // Sweeps over 180 degrees need the large-arc flag; otherwise the arc would take the
            // shorter way to p1.
            bool big = sweepDeg > 180;
            // The figure goes from the centre to the starting edge, along the clockwise arc, and
            // closes back to the centre.
            var fig = new System.Windows.Media.PathFigure { StartPoint = new Point(cx, cy), IsClosed = true };
            fig.Segments.Add(new System.Windows.Media.LineSegment(p0, true));
            fig.Segments.Add(new System.Windows.Media.ArcSegment(p1, new Size(r, r), 0, big, System.Windows.Media.SweepDirection.Clockwise, true));
            var g = new System.Windows.Media.PathGeometry();
            g.Figures.Add(fig);
            return new System.Windows.Shapes.Path
            {
                Data = g,
                Fill = new SolidColorBrush(color),
                Stroke = new SolidColorBrush(Color.FromArgb(40, 0, 0, 0)),
                StrokeThickness = 1
            };
        }
        #endregion

        #region Helpers

        private static System.Windows.Shapes.Line HLine(double x1, double y, double x2, Color c)
        {
            return new System.Windows.Shapes.Line { X1 = x1, Y1 = y, X2 = x2, Y2 = y, Stroke = new SolidColorBrush(c), StrokeThickness = 1 };
        }

        private static System.Windows.Media.Effects.DropShadowEffect SoftShadow(double opacity = 0.25)
        {
            // A direction of 270 puts the shadow straight below the element.
            return new System.Windows.Media.Effects.DropShadowEffect
            {
                Color = Colors.Black,
                BlurRadius = 12,
                ShadowDepth = 2,
                Opacity = opacity,
                Direction = 270
            };
        }

        private static System.Windows.Media.LinearGradientBrush Gradient(Color c)
        {
            // The top color is the base lightened by 30 on red and green and 20 on blue, each
            // capped at 255, and it fades to the base color at the bottom.
            return new System.Windows.Media.LinearGradientBrush(
                Color.FromArgb(255, (byte)Math.Min(255, c.R + 30), (byte)Math.Min(255, c.G + 30), (byte)Math.Min(255, c.B + 20)),
                c, 90);
        }

        /// <summary>
        /// Tema kaynaklarındaki fırçayı okur; bulunmazsa düz renk döndürür.
        /// </summary>
        private System.Windows.Media.Brush BrushC(string key, Color fallback)
        {
            try
            {
                // Lookup checks the hosting window's resources first, then the application's; the
                // window step is skipped until the control is in a window.
                var w = Window.GetWindow(this);
                if (w != null)
                {
                    var b = w.TryFindResource(key) as System.Windows.Media.Brush;
                    if (b != null) return b;
                }
                if (Application.Current != null)
                {
                    var b = Application.Current.TryFindResource(key) as System.Windows.Media.Brush;
                    if (b != null) return b;
                }
            }
            catch { }
            // A missing key, a non-brush resource or any exception during lookup all produce a new
            // solid brush of the fallback color.
            return new SolidColorBrush(fallback);
        }

        private static string FormatVal(double v, string unit)
        {
            // Currency values are compacted with the sign in front. Percentages keep one decimal,
            // so 12.34 becomes "%12,3". Any other unit is ignored and the value is only compacted.
            if (unit == "₺") return "₺" + Compact(v);
            if (unit == "%") return "%" + v.ToString("N1", Tr);
            return Compact(v);
        }

        private static string Compact(double v)
        {
            double a = Math.Abs(v);
            // The thresholds use the magnitude, so negatives shrink too: 1 500 000 gives "1,5M",
            // −2 500 gives "-2,5K", and 999 stays "999".
            if (a >= 1000000) return (v / 1000000).ToString("0.#", Tr) + "M";
            if (a >= 1000) return (v / 1000).ToString("0.#", Tr) + "K";
            return v.ToString("N0", Tr);
        }

        private static string Trunc(string s, int n)
        {
            if (string.IsNullOrEmpty(s)) return "";
            // Longer strings keep n − 1 characters plus an ellipsis, so the result is exactly n
            // characters; with n = 18, that is 17 characters followed by "…".
            return s.Length > n ? s.Substring(0, n - 1) + "…" : s;
        }
        #endregion
    }
}
