/*
 * Drives a version-information panel that shows either a legacy view with up to four text lines or
 * a major-release view with a hero section and a grid of feature cards. The host calls
 * SetVersionData or SetMajorReleaseData to fill it, and listens to three events for the enter,
 * close and minimize buttons. Styling uses theme resource keys, so most brushes follow runtime
 * theme changes.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using MelsaFen.utils;

namespace MelsaFen.Component.GeneralPages
{
    public partial class WpfVersionInformationView : UserControl
    {
        /// <summary>
        /// Raised by the enter button, carrying whether the hide-next checkbox was ticked.
        /// </summary>
        public event EventHandler<VersionInfoEventArgs> EnterClicked;
        public event EventHandler CloseRequested;
        public event EventHandler MinimizeRequested;

        public WpfVersionInformationView()
        {
            InitializeComponent();
            // Theme preparation runs after InitializeComponent so the named XAML elements already
            // exist.
            WpfToolWindowTheme.PrepareLoginView(this);
        }

        public void ApplyTheme(bool isDark)
        {
            // The isDark argument is not read; theming is re-applied through the same call as the
            // constructor, and any exception it throws is discarded rather than passed to the
            // caller.
            try { WpfToolWindowTheme.PrepareLoginView(this); } catch { }
        }

        /// <summary>
        /// Büyük Versiyon (Major Release) moda geçer: legacy metin listesini gizler,
        /// hero + kart listesi populate edilir.
        /// </summary>
        public void SetMajorReleaseData(string version,
                                        string heroBadgeText,
                                        string heroTitleText,
                                        string heroSubtitleText,
                                        System.Collections.Generic.IEnumerable<VersionReleaseNotesProvider.FeatureCard> features,
                                        string footerText)
        {
            // Legacy yolu gizle
            legacyHeader.Visibility = Visibility.Collapsed;
            legacyContent.Visibility = Visibility.Collapsed;
            // Only the legacy header and content are collapsed here; SetVersionData never restores
            // them, so once this runs the panel stays in major-release mode.
            majorContent.Visibility = Visibility.Visible;

            // A blank badge falls back to the fixed prefix joined with the version, e.g. version
            // "5.0" gives the prefix followed by " · 5.0"; a blank title also gets a fixed
            // default.
            heroBadge.Text = string.IsNullOrWhiteSpace(heroBadgeText) ? ("BÜYÜK GÜNCELLEME · " + version) : heroBadgeText;
            heroTitle.Text = string.IsNullOrWhiteSpace(heroTitleText) ? "TrendPOS Yeni Arayüzüyle Yayında!" : heroTitleText;
            heroSubtitle.Text = heroSubtitleText ?? "";
            heroFooter.Text = footerText ?? "";
            // The footer text is still assigned when blank, but the element collapses so it takes
            // no space.
            heroFooter.Visibility = string.IsNullOrWhiteSpace(footerText) ? Visibility.Collapsed : Visibility.Visible;

            // Clearing first keeps repeated calls from piling up cards; a null sequence leaves the
            // grid empty.
            featureGrid.Children.Clear();
            if (features != null)
            {
                foreach (var card in features)
                {
                    // Cards are added in the order the sequence yields them.
                    featureGrid.Children.Add(BuildFeatureCard(card.Icon, card.Title, card.Description));
                }
            }
        }

        /// <summary>
        /// Builds one card as a bordered stack of icon, title and description; null texts become a
        /// bullet or empty strings.
        /// </summary>
        private Border BuildFeatureCard(string icon, string title, string description)
        {
            var border = new Border
            {
                CornerRadius = new System.Windows.CornerRadius(10),
                Padding = new System.Windows.Thickness(12, 10, 12, 10),
                Margin = new System.Windows.Thickness(4),
                BorderThickness = new System.Windows.Thickness(1)
            };
            // SetResourceReference keeps the brush tied to the resource key, so it updates when
            // the theme dictionary changes, unlike a direct assignment.
            border.SetResourceReference(Border.BackgroundProperty, "Surface1Brush");
            border.SetResourceReference(Border.BorderBrushProperty, "OverlayBrush");

            var stack = new StackPanel { Orientation = Orientation.Vertical };

            var iconTb = new TextBlock
            {
                Text = icon ?? "•",
                FontSize = 22,
                Margin = new System.Windows.Thickness(0, 0, 0, 4)
            };
            stack.Children.Add(iconTb);

            var titleTb = new TextBlock
            {
                Text = title ?? "",
                FontSize = 13,
                FontWeight = FontWeights.Bold,
                TextWrapping = System.Windows.TextWrapping.Wrap,
                Margin = new System.Windows.Thickness(0, 0, 0, 3)
            };
            titleTb.SetResourceReference(TextBlock.ForegroundProperty, "TextPrimaryBrush");
            stack.Children.Add(titleTb);

            var descTb = new TextBlock
            {
                Text = description ?? "",
                FontSize = 11,
                TextWrapping = System.Windows.TextWrapping.Wrap,
                LineHeight = 16
            };
            descTb.SetResourceReference(TextBlock.ForegroundProperty, "TextMutedBrush");
            stack.Children.Add(descTb);

            border.Child = stack;
            return border;
        }

        /// <summary>
        /// Fills the legacy view; the title is the version followed by a fixed suffix.
        /// </summary>
        public void SetVersionData(string version, string text1, string text2, string text3, string text4, bool isCritical = false)
        {
            txtTitle.Text = version + " Versiyon İçeriği";
            lbl1.Text = text1;
            // Blank or whitespace lines collapse, so only the supplied lines take space.
            lbl1.Visibility = string.IsNullOrWhiteSpace(text1) ? Visibility.Collapsed : Visibility.Visible;
            lbl2.Text = text2;
            lbl2.Visibility = string.IsNullOrWhiteSpace(text2) ? Visibility.Collapsed : Visibility.Visible;
            lbl3.Text = text3;
            lbl3.Visibility = string.IsNullOrWhiteSpace(text3) ? Visibility.Collapsed : Visibility.Visible;
            lbl4.Text = text4;
            lbl4.Visibility = string.IsNullOrWhiteSpace(text4) ? Visibility.Collapsed : Visibility.Visible;

            if (isCritical)
            {
                // If the resource is missing, a fixed light-red brush is used, which will not
                // follow later theme changes.
                var dangerBrush = TryFindResource("ModalDangerBrush") as Brush ?? new SolidColorBrush(Color.FromRgb(255, 100, 100));
                lbl1.Foreground = dangerBrush;
                lbl2.Foreground = dangerBrush;
                lbl3.Foreground = dangerBrush;
                lbl4.Foreground = dangerBrush;
                txtTitle.Foreground = dangerBrush;
                // Critical notices hide the option to skip the panel next time.
                chkHideNext.Visibility = Visibility.Collapsed;
            }
            else
            {
                // Re-binding to the resource key replaces any direct brush left by an earlier
                // critical call.
                lbl1.SetResourceReference(TextBlock.ForegroundProperty, "TextPrimaryBrush");
                lbl2.SetResourceReference(TextBlock.ForegroundProperty, "TextPrimaryBrush");
                lbl3.SetResourceReference(TextBlock.ForegroundProperty, "TextPrimaryBrush");
                lbl4.SetResourceReference(TextBlock.ForegroundProperty, "TextPrimaryBrush");
                txtTitle.SetResourceReference(TextBlock.ForegroundProperty, "TextPrimaryBrush");
                chkHideNext.Visibility = Visibility.Visible;
            }
        }

        private void btnMinimize_Click(object sender, RoutedEventArgs e)
        {
            // With no subscriber, nothing happens; the host decides what minimizing means.
            MinimizeRequested?.Invoke(this, EventArgs.Empty);
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            CloseRequested?.Invoke(this, EventArgs.Empty);
        }

        private void btnEnter_Click(object sender, RoutedEventArgs e)
        {
            // An indeterminate (null) checkbox state counts as not hidden.
            bool isHide = chkHideNext.IsChecked ?? false;
            EnterClicked?.Invoke(this, new VersionInfoEventArgs(isHide));
        }
    }
}
