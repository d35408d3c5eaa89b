/*
 * Runs a chat-style analytics window: a side column of favorite, recent and grouped guided-topic
 * chips, and a chat column where each question adds a user bubble and then a response card. A
 * topic either asks its question straight away or first adds a period-picker card, whose pills
 * fill the topic template with the chosen period. Every query goes through the orchestrator on a
 * background task with a 90-second cap while a loading overlay is shown. Each response card keeps
 * its controls in a CardContext, so period pills, chart or table drill clicks and rebinding can
 * update that same card in place. Side lists are rebuilt after answers and favorite toggles so
 * they follow the orchestrator's favorite and recent lists.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using MelsaFen.Analytics;
using Color = System.Windows.Media.Color;
using KeyEventHandler = System.Windows.Input.KeyEventHandler;

namespace MelsaFen.Component.AnalyticsPages
{
    /// <summary>
    /// Ana Ekran Analytics — TAM WPF panel.
    /// Chat-benzeri deneyim: Soru balonu → cevap kartı → grafik. Premium dark tasarım.
    /// </summary>
    public partial class WpfAnalyticsChatWindow : Window
    {
        /// <summary>
        /// One orchestrator handles every ask, drill, favorite check and recent list in this
        /// window. It is created once in the constructor and called from thread-pool tasks through
        /// RunAnalyticsAsync.
        /// </summary>
        private readonly AnalyticsOrchestrator _orch;
        /// <summary>
        /// Culture used for the elapsed-ms label, the extra-row count and numeric table cells. With
        /// tr-TR, "N2" turns 1234.5 into "1.234,50".
        /// </summary>
        private static readonly CultureInfo Tr = CultureInfo.GetCultureInfo("tr-TR");

        /// <summary>
        /// Pill labels shared by the picker card and each card's period strip. The label text
        /// itself is substituted for {period} in templates, so renaming a label changes the
        /// question sent to the orchestrator. BuildPeriodStrip also matches it against
        /// CardContext.ActivePeriod, ignoring case.
        /// </summary>
        private static readonly string[] Periods =
        {
            "Bugün", "Bu hafta", "Bu ay", "Son 7 gün", "Son 30 gün", "Geçen ay", "Son 12 ay"
        };

        /// <summary>
        /// One catalog entry. Group is only compared with the previous entry's group, so a header
        /// is inserted each time the group changes during enumeration.
        /// </summary>
        private sealed class GuidedTopic
        {
            public string Group;
            public string Title;
            public string Hint;
            /// <summary>
            /// For entries with NeedsPeriod true the template contains {period}, which
            /// ComposeQuestion replaces. Other templates are sent as written.
            /// </summary>
            public string Template;
            /// <summary>Dönem seçimi gerekli mi (Açık soru / ayar örnekleri false).</summary>
            public bool NeedsPeriod;
        }

        /// <summary>
        /// Per-card state captured by the closures of one response card's buttons and chart. It
        /// holds references to the card's regions so BindCardBody can overwrite their contents
        /// after a period change without rebuilding the card. It is also stored on the card's Tag.
        /// </summary>
        private sealed class CardContext
        {
            /// <summary>
            /// Set only when the card came from the period picker. When it is null,
            /// RefreshCardPeriod infers a template from the last response's intent id.
            /// </summary>
            public string BaseTemplate;
            /// <summary>
            /// Label highlighted in the period strip. RefreshCardPeriod updates it before running
            /// the new query, so the rebuilt strip marks the new period.
            /// </summary>
            public string ActivePeriod;
            /// <summary>
            /// Rewritten to the composed question on each period refresh. The favorite button keeps
            /// using the question string the card was created with.
            /// </summary>
            public string AskedQuestion;
            public ContentControl PeriodStripHost;
            public TextBlock SummaryBlock;
            public Border ChartHost;
            public AnalyticsChartView ChartView;
            public ContentControl TableHost;
            public StackPanel InsightsHost;
            public StackPanel ActionsHost;
            public TextBlock MsBlock;
            public Border DrillPanel;
            public StackPanel DrillInner;
            public TextBlock DrillTitle;
            /// <summary>
            /// Replaced on every BindCardBody. Excel export and template inference read it, so both
            /// follow the most recent period refresh.
            /// </summary>
            public AnalyticsResponse LastResponse;
        }

        /// <summary>
        /// Theme dictionaries are merged before InitializeComponent and the window is prepared
        /// after it. EnableModelessKeyboardInterop lets this WPF window receive keyboard input when
        /// it is shown modeless from a Windows Forms host.
        /// </summary>
        public WpfAnalyticsChatWindow()
        {
            utils.WpfToolWindowTheme.MergePresetDictionariesBeforeInitializeComponent(this);
            InitializeComponent();
            utils.WpfToolWindowTheme.Prepare(this, true);
            System.Windows.Forms.Integration.ElementHost.EnableModelessKeyboardInterop(this);
            _orch = new AnalyticsOrchestrator(new DBOperations());
        }

        /// <summary>
        /// Fills the side chip lists and adds the welcome card once the window has loaded, so the
        /// chat column starts with one card.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            RebuildSideLists();
            AppendWelcome();
        }

        /// <summary>
        /// Lazy iterator, so the stock check runs each time enumeration starts, which is every
        /// BuildGuidedTopics call. With stock tracking the stock group yields three entries;
        /// without it, or if the check throws, it yields two, both asking the ordering question.
        /// </summary>
        private IEnumerable<GuidedTopic> BuildTopics()
        {
            bool tracks = false;
            // Any exception from the stock evaluation is swallowed and leaves tracks false, so the
            // catalog falls back to the velocity-only stock entries.
            try { tracks = AnalyticsStockUsage.Evaluate().TracksStock; } catch { /* fallback */ }

            // Entries of one group must stay adjacent. BuildGuidedTopics adds a header whenever
            // the group differs from the previous entry, so splitting a group would print its
            // header twice.
            yield return T("Özet", "Bugün işler nasıl?", "Günün hızlı KPI’si", "Bugün işler nasıl?", false);
            yield return T("Özet", "Dün nasıl geçti?", "Dünkü ciro / fiş", "Dün cirosunu grafikle göster", false);
            yield return T("Özet", "Ciro özeti", "Dönem seç → KPI", "{period} cirosunu grafikle göster", true);
            yield return T("Özet", "Kâr / marj", "Dönemlik kâr", "{period} kârım ne kadar?", true);
            yield return T("Özet", "Ortalama fiş", "Ciro ÷ fiş adedi", "{period} cirosunu grafikle göster", true);

            yield return T("Ürün & kategori", "En çok kazandıran kategori", "Ciroya göre", "{period} en çok kazandıran kategori hangisi?", true);
            yield return T("Ürün & kategori", "Kategori payı (pasta)", "Oran görünümü", "{period} kategori payını pasta grafik göster", true);
            yield return T("Ürün & kategori", "En çok satan 5 ürün", "Kısa liste", "{period} en çok satan 5 ürün", true);
            yield return T("Ürün & kategori", "En çok satan 10 ürün", "Top 10", "{period} en çok satan 10 ürün", true);
            yield return T("Ürün & kategori", "En çok satan 20 ürün", "Geniş liste", "{period} en çok satan 20 ürün", true);
            yield return T("Ürün & kategori", "En çok kâr getiren ürünler", "Marja göre Top 10", "{period} en çok kâr getiren 10 ürün", true);
            yield return T("Ürün & kategori", "Zarar eden ürünler", "Negatif kâr", "{period} zarar eden ürünler", true);

            yield return T("Trend & yoğunluk", "Saatlik yoğunluk", "Hangi saatler?", "{period} saatlik satış dağılımı", true);
            yield return T("Trend & yoğunluk", "Günlük satış trendi", "Line chart", "{period} günlük satış trendi", true);
            yield return T("Trend & yoğunluk", "Son 12 ay satış trendi", "Aylık çizgi", "Son 12 ay satış trendi", false);
            yield return T("Trend & yoğunluk", "Bu yıl aylık trend", "Ocak → bugün", "Bu yıl aylık satış trendi", false);

            yield return T("Karşılaştırma", "Geçen aya göre neden düştüm?", "Kırılımlı Δ", "Geçen aya göre neden düştüm?", false);
            yield return T("Karşılaştırma", "Geçen haftaya göre", "Haftalık Δ", "Geçen haftaya göre ciroyu karşılaştır", false);
            yield return T("Karşılaştırma", "Bu ay vs geçen ay", "Aylık karşılaştır", "Bu ay ile geçen ayı karşılaştır", false);
            yield return T("Karşılaştırma", "Bu yıl vs geçen yıl", "Yıllık", "Geçen yıl ile bu yılı karşılaştır", false);

            // Same title and question in both modes; only the hint text changes with stock
            // tracking.
            yield return T("Stok & sipariş", "Ne sipariş vermeliyim?",
                tracks ? "Hız + stok" : "Satış hızına göre",
                "Ne sipariş vermeliyim?", false);
            if (tracks)
            {
                yield return T("Stok & sipariş", "Kritik stok", "Bitecek ürünler", "Hangi ürünlerin stoğu bitecek?", false);
                yield return T("Stok & sipariş", "Stok durumu", "Takip aktif mi?", "Stok durumu nasıl?", false);
            }
            else
            {
                yield return T("Stok & sipariş", "Sipariş listesi (hız)", "Stok girilmiyor varsayımı", "Ne sipariş vermeliyim?", false);
            }
        }

        /// <summary>
        /// Short factory that keeps the catalog lines compact; it only copies its arguments into a
        /// new GuidedTopic.
        /// </summary>
        private static GuidedTopic T(string group, string title, string hint, string template, bool needsPeriod)
            => new GuidedTopic { Group = group, Title = title, Hint = hint, Template = template, NeedsPeriod = needsPeriod };

        /// <summary>
        /// Called on load, after every answer or period refresh, and after a favorite toggle. The
        /// orchestrator's lists are re-read each time. The recent list gets no empty hint, so it
        /// shows nothing when empty.
        /// </summary>
        private void RebuildSideLists()
        {
            BuildChipList(FavoritesPanel, _orch.FavoriteQuestions, "Henüz favori yok — ★ ile ekleyin");
            BuildChipList(RecentPanel, _orch.RecentQuestions, null);
            BuildGuidedTopics();
        }

        /// <summary>Gruplu guided cevap konuları — dönem gerekiyorsa önce dönem seçimi.</summary>
        private void BuildGuidedTopics()
        {
            // Cleared first so repeated rebuilds replace the chips instead of appending
            // duplicates.
            SuggestionsPanel.Children.Clear();
            // Null when the resource is missing, which leaves the buttons with their default
            // style.
            var chipStyle = TryFindResource("AnaChipBtn") as Style;
            string lastGroup = null;
            foreach (var g in BuildTopics())
            {
                // Ordinal comparison against the previous group. The first entry always differs
                // from the initial null, so the first group also gets a header.
                if (!string.Equals(g.Group, lastGroup, StringComparison.Ordinal))
                {
                    lastGroup = g.Group;
                    // The header for the first group gets no top margin; every other header gets
                    // 10 to separate it from the chips above.
                    SuggestionsPanel.Children.Add(new TextBlock
                    {
                        Text = lastGroup,
                        FontWeight = FontWeights.SemiBold,
                        FontSize = 11,
                        Margin = new Thickness(0, lastGroup == "Özet" ? 0 : 10, 0, 8),
                        Foreground = BrushOr("AccentBlueBrush", Color.FromRgb(0x40, 0x94, 0xFF)),
                    });
                }

                var topic = g;
                var btn = new Button
                {
                    Style = chipStyle,
                    Tag = topic,
                    Content = new StackPanel
                    {
                        Children =
                        {
                            new TextBlock { Text = topic.Title, TextWrapping = TextWrapping.Wrap, FontSize = 12.5, FontWeight = FontWeights.SemiBold },
                            new TextBlock
                            {
                                Text = topic.Hint,
                                FontSize = 10.5,
                                Opacity = 0.65,
                                Margin = new Thickness(0, 3, 0, 0),
                                Foreground = BrushOr("TextMutedBrush", Colors.Gray),
                            },
                        },
                    },
                };
                // The handler reads the topic back from the button's Tag rather than from the loop
                // variable.
                btn.Click += (s, ev) => OnTopicClicked((GuidedTopic)((Button)s).Tag);
                SuggestionsPanel.Children.Add(btn);
            }
        }

        /// <summary>
        /// Turns each stored question into a chip that re-asks it verbatim with a user bubble. No
        /// template or period is passed, so the resulting card shows a period strip only when its
        /// intent id passes LooksPeriodAware. A null or empty list shows the hint, or nothing if
        /// the hint is empty.
        /// </summary>
        private void BuildChipList(Panel panel, IList<string> items, string emptyHint)
        {
            panel.Children.Clear();
            var chipStyle = TryFindResource("AnaChipBtn") as Style;
            if (items == null || items.Count == 0)
            {
                if (!string.IsNullOrEmpty(emptyHint))
                {
                    panel.Children.Add(new TextBlock
                    {
                        Text = emptyHint,
                        TextWrapping = TextWrapping.Wrap,
                        FontSize = 11,
                        Margin = new Thickness(0, 0, 0, 8),
                        Foreground = BrushOr("TextMutedBrush", System.Windows.Media.Colors.Gray),
                    });
                }
                return;
            }
            foreach (var q in items)
            {
                var btn = new Button
                {
                    Tag = q,
                    Style = chipStyle,
                    Content = new TextBlock
                    {
                        Text = q,
                        TextWrapping = TextWrapping.Wrap,
                        FontSize = 12.5,
                        FontWeight = FontWeights.SemiBold,
                    },
                };
                // The question text is recovered from Tag. baseTemplate stays null, so a later
                // period refresh falls back to InferTemplateFromIntent.
                btn.Click += (s, ev) => AskQuestion((string)((Button)s).Tag, true);
                panel.Children.Add(btn);
            }
        }

        /// <summary>Kartta konu seçimi: dönemli konular → önce dönem kartı; diğerleri direkt sorgu.</summary>
        private void OnTopicClicked(GuidedTopic topic)
        {
            // Topics without a period are asked immediately with no baseTemplate. Period topics
            // only add a picker card here; nothing is queried until a pill is pressed.
            if (topic == null) return;
            if (!topic.NeedsPeriod)
            {
                AskQuestion(topic.Template, true);
                return;
            }
            AppendPeriodPickerCard(topic);
        }

        // ------------------------------------------------------------------
        // Welcome
        // ------------------------------------------------------------------

        private void AppendWelcome()
        {
            // MakeCard returns the card at opacity 0, so the AnimateIn call below is what makes it
            // visible.
            var card = MakeCard();
            var inner = new StackPanel();

            inner.Children.Add(new TextBlock
            {
                Text = "Merhaba — serbest soru kapalı. Soldaki katalogdan seçin, dönemini belirleyin, grafikten içeri inin.",
                TextWrapping = TextWrapping.Wrap,
                FontSize = 15,
                FontWeight = FontWeights.SemiBold,
                Foreground = BrushOr("TextPrimaryBrush", Colors.White),
                Margin = new Thickness(0, 0, 0, 10),
            });

            inner.Children.Add(Bullet("Özet · Ürün & kategori · Trend · Karşılaştırma · Stok gruplarından seçim yapın."));
            inner.Children.Add(Bullet("Kategori / ürün çubuğuna tıklayınca aynı kart içinde detay açılır."));
            inner.Children.Add(Bullet("Dönem haplarıyla Bugün · Hafta · Ay geçişi; Excel ve favori kullanılabilir."));

            card.Child = inner;
            ChatPanel.Children.Add(card);
            AnimateIn(card);
        }

        /// <summary>Dönem seçim kartı — kullanıcı zaman aralığını kendisi belirler.</summary>
        private void AppendPeriodPickerCard(GuidedTopic topic)
        {
            // Each pill's closure captures this topic and its own period label. Pressing one asks
            // the composed question with baseTemplate and activePeriod, so the answer card
            // highlights that pill and can re-query other periods. The picker card stays in the
            // chat and can be pressed again; each press appends a new bubble and card.
            var card = MakeCard();
            var inner = new StackPanel();

            inner.Children.Add(new TextBlock
            {
                Text = topic.Title,
                FontSize = 16,
                FontWeight = FontWeights.Bold,
                Foreground = BrushOr("TextPrimaryBrush", Colors.White),
            });
            inner.Children.Add(new TextBlock
            {
                Text = "Hangi dönem için bakalım?",
                FontSize = 13,
                Margin = new Thickness(0, 6, 0, 14),
                Foreground = BrushOr("TextMutedBrush", System.Windows.Media.Colors.Gray),
            });

            var strip = new WrapPanel();
            var pillStyle = TryFindResource("AnaPeriodPill") as Style;
            foreach (var p in Periods)
            {
                var period = p;
                var btn = new Button { Content = period, Style = pillStyle, Tag = period };
                btn.Click += (s, ev) =>
                {
                    var q = ComposeQuestion(topic.Template, period);
                    AskQuestion(q, true, baseTemplate: topic.Template, activePeriod: period);
                };
                strip.Children.Add(btn);
            }

            inner.Children.Add(strip);
            card.Child = inner;
            ChatPanel.Children.Add(card);
            AnimateIn(card);
            ScrollToEnd();
        }

        /// <summary>
        /// Builds the question text. For ("{period} en çok satan 10 ürün", "Bu ay") it returns "Bu
        /// ay en çok satan 10 ürün". An empty template returns the period alone, and a null period
        /// becomes "Bugün" in placeholder templates. A template without a placeholder gets the
        /// period prepended with a space.
        /// </summary>
        private static string ComposeQuestion(string template, string period)
        {
            if (string.IsNullOrEmpty(template)) return period ?? "";
            if (template.IndexOf("{period}", StringComparison.OrdinalIgnoreCase) >= 0)
                return template.Replace("{period}", period ?? "Bugün");
            return (period ?? "") + " " + template;
        }

        // ------------------------------------------------------------------
        // Ask & response cards
        // ------------------------------------------------------------------

        private async void AskQuestion(string q, bool showUserBubble, string baseTemplate = null, string activePeriod = null)
        {
            if (string.IsNullOrWhiteSpace(q)) return;
            if (showUserBubble)
                AppendUserBubble(q);
            SetLoading(true);
            AnalyticsResponse resp = null;
            try
            {
                // ConfigureAwait(true) resumes on the UI thread, which the following WPF element
                // updates require.
                resp = await RunAnalyticsAsync(() => _orch.Ask(q)).ConfigureAwait(true);
            }
            finally
            {
                SetLoading(false);
            }
            AppendResponseCard(resp, q, baseTemplate, activePeriod);
            // Rebuilt after each ask so the recent and favorite chips reflect the orchestrator's
            // current lists.
            RebuildSideLists();
        }

        /// <summary>
        /// Backend çağrısı max ~90 sn içinde cevap veya açık hata.
        /// </summary>
        private async Task<AnalyticsResponse> RunAnalyticsAsync(Func<AnalyticsResponse> work)
        {
            try
            {
                var askTask = Task.Run(work);
                var winner = await Task.WhenAny(askTask, Task.Delay(TimeSpan.FromSeconds(90))).ConfigureAwait(true);
                if (winner != askTask)
                    return AnalyticsResponse.Fail("Analiz zaman aşımına uğradı (90 sn).\n" +
                        "Ek kullanıcıda ana kasa ağı / 8443 erişimini kontrol edin.");
                // WhenAny returned this task, so it has completed and Result does not block. If it
                // faulted, Result throws an AggregateException, which the catch turns into a
                // failure response.
                return askTask.Result;
            }
            catch (Exception ex)
            {
                // For the AggregateException from Result, the inner exception's message is shown;
                // any other exception uses its own message.
                return AnalyticsResponse.Fail((ex as AggregateException)?.InnerException?.Message ?? ex.Message);
            }
        }

        /// <summary>
        /// One shared overlay for asks, period refreshes and drills. Each of them sets it on before
        /// awaiting and off in finally.
        /// </summary>
        private void SetLoading(bool on)
        {
            LoadingOverlay.Visibility = on ? Visibility.Visible : Visibility.Collapsed;
        }

        // ------------------------------------------------------------------
        // Visual helpers — card / bubble / animation
        // ------------------------------------------------------------------

        private Brush BrushOr(string key, Color fallback)
            => TryFindResource(key) as Brush ?? new SolidColorBrush(fallback);

        /// <summary>
        /// Bot cards sit on the left with an 80-unit right margin, while user bubbles sit on the
        /// right with a 120-unit left margin. Cards start at opacity 0 and rely on AnimateIn to
        /// appear.
        /// </summary>
        private Border MakeCard()
        {
            return new Border
            {
                Background = BrushOr("Surface1Brush", Color.FromRgb(0x24, 0x2A, 0x3A)),
                BorderBrush = BrushOr("OverlayBrush", Color.FromArgb(60, 0, 0, 0)),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(16),
                Padding = new Thickness(18),
                Margin = new Thickness(0, 8, 80, 14), // bot kartlar sol tarafta
                HorizontalAlignment = HorizontalAlignment.Left,
                MaxWidth = 900,
                Opacity = 0,
            };
        }

        /// <summary>
        /// Fades the element in over 280 ms and slides it up 18 units over 320 ms, both eased out.
        /// The fade holds its final opacity of 1 after it ends. The element's RenderTransform is
        /// replaced by the new translate transform.
        /// </summary>
        private void AnimateIn(UIElement el)
        {
            var fade = new DoubleAnimation(0, 1, TimeSpan.FromMilliseconds(280))
            {
                EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseOut }
            };
            el.BeginAnimation(UIElement.OpacityProperty, fade);

            var translate = new TranslateTransform(0, 18);
            el.RenderTransform = translate;
            var slide = new DoubleAnimation(18, 0, TimeSpan.FromMilliseconds(320))
            {
                EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseOut }
            };
            translate.BeginAnimation(TranslateTransform.YProperty, slide);
        }

        /// <summary>
        /// Right-aligned accent bubble; the corner radius order is top-left, top-right,
        /// bottom-right, bottom-left, so only the bottom-right corner is tight. Empty text adds
        /// nothing.
        /// </summary>
        private void AppendUserBubble(string text)
        {
            if (string.IsNullOrEmpty(text)) return;
            var bubble = new Border
            {
                Background = BrushOr("AccentBlueBrush", Color.FromRgb(0x40, 0x94, 0xFF)),
                CornerRadius = new CornerRadius(16, 16, 4, 16),
                Padding = new Thickness(14, 10, 14, 10),
                Margin = new Thickness(120, 8, 0, 8),
                HorizontalAlignment = HorizontalAlignment.Right,
                MaxWidth = 640,
                Opacity = 0,
                Child = new TextBlock
                {
                    Text = text,
                    TextWrapping = TextWrapping.Wrap,
                    Foreground = BrushOr("TextOnBrightAccentBrush", Colors.White),
                    FontSize = 14,
                },
            };
            ChatPanel.Children.Add(bubble);
            AnimateIn(bubble);
            ScrollToEnd();
        }

        /// <summary>
        /// Builds the card skeleton once: top links, optional period strip, summary, chart host,
        /// table host, drill panel, insights, actions and ms label. All data-dependent content is
        /// then filled by BindCardBody, which a period refresh reuses on the same elements.
        /// </summary>
        private void AppendResponseCard(AnalyticsResponse resp, string askedQuestion, string baseTemplate, string activePeriod)
        {
            if (resp == null) return;

            var ctx = new CardContext
            {
                AskedQuestion = askedQuestion,
                BaseTemplate = baseTemplate,
                ActivePeriod = activePeriod,
                LastResponse = resp,
            };

            var card = MakeCard();
            var inner = new StackPanel();

            // Üst satır: favori + dışa aktar
            var topRow = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 8) };

            if (!string.IsNullOrEmpty(askedQuestion))
            {
                // The star label reflects favorite state at card creation. The click toggles it,
                // re-reads the state for the label and rebuilds the side lists.
                bool isFav = _orch.IsFavorite(askedQuestion);
                var favBtn = MakeLinkButton(isFav ? "★ Favorilerden çıkar" : "☆ Favorilere ekle");
                favBtn.Click += (s, ev) =>
                {
                    _orch.ToggleFavorite(askedQuestion);
                    bool nowFav = _orch.IsFavorite(askedQuestion);
                    favBtn.Content = nowFav ? "★ Favorilerden çıkar" : "☆ Favorilere ekle";
                    RebuildSideLists();
                };
                topRow.Children.Add(favBtn);
            }

            if (resp.Ok)
            {
                var exportBtn = MakeLinkButton("Excel’e aktar");
                // Exports ctx.LastResponse, so after a period refresh the newest data is exported.
                // The button exists only if the first response succeeded.
                exportBtn.Click += (s, ev) => AnalyticsExport.TryExport(ctx.LastResponse ?? resp, this);
                topRow.Children.Add(exportBtn);
            }

            inner.Children.Add(topRow);

            // The period strip appears when the intent id contains one of the keywords or when the
            // card came from a template, that is, from the period picker.
            bool looksPeriodAware =
                LooksPeriodAware(resp.IntentId) ||
                !string.IsNullOrEmpty(baseTemplate);

            if (resp.Ok && looksPeriodAware)
            {
                inner.Children.Add(new TextBlock
                {
                    Text = "Dönem",
                    FontSize = 11,
                    FontWeight = FontWeights.SemiBold,
                    Margin = new Thickness(0, 0, 0, 6),
                    Foreground = BrushOr("TextMutedBrush", System.Windows.Media.Colors.Gray),
                });

                ctx.PeriodStripHost = new ContentControl
                {
                    Content = BuildPeriodStrip(ctx),
                    Margin = new Thickness(0, 0, 0, 6)
                };
                inner.Children.Add(ctx.PeriodStripHost);
            }

            // Shows the summary if present. Otherwise a successful response shows an empty string
            // and a failed one shows its error, or "Hata" when the error is null. BindCardBody
            // sets the same text again.
            ctx.SummaryBlock = new TextBlock
            {
                Text = resp.Summary ?? (resp.Ok ? "" : resp.Error ?? "Hata"),
                TextWrapping = TextWrapping.Wrap,
                FontSize = 15,
                FontWeight = FontWeights.SemiBold,
                Foreground = BrushOr("TextPrimaryBrush", Colors.White),
                Margin = new Thickness(0, 4, 0, 10),
            };
            inner.Children.Add(ctx.SummaryBlock);

            // Bar drill requests from this chart open the inline panel of this same card.
            ctx.ChartView = new AnalyticsChartView { Height = 300, AnimateOnBind = true };
            ctx.ChartView.DrillRequested += (t) => ExpandInlineDrill(ctx, t);

            // Collapsed until BindCardBody finds a chart with at least one series.
            ctx.ChartHost = new Border
            {
                Background = BrushOr("MantelBgBrush", Color.FromRgb(0x1E, 0x24, 0x32)),
                CornerRadius = new CornerRadius(12),
                Padding = new Thickness(10),
                Margin = new Thickness(0, 0, 0, 10),
                Visibility = Visibility.Collapsed,
            };
            var chartInner = new StackPanel();
            // This title must remain the first child of chartInner, because BindCardBody finds it
            // by index 0 rather than by its Name.
            chartInner.Children.Add(new TextBlock
            {
                Name = "ChartTitle",
                FontSize = 13,
                Margin = new Thickness(2, 0, 0, 6),
                Foreground = BrushOr("TextMutedBrush", System.Windows.Media.Colors.Gray),
            });
            chartInner.Children.Add(ctx.ChartView);

            // The drill hint is based on the first response's drill targets only and is not
            // updated by later refreshes.
            if (resp.DrillTargets != null && resp.DrillTargets.Count > 0)
            {
                chartInner.Children.Add(new TextBlock
                {
                    Text = "İpucu: çubuğa veya satıra tıklayın — detay aynı kartta açılır",
                    FontSize = 11,
                    Opacity = 0.7,
                    Margin = new Thickness(2, 8, 0, 0),
                    Foreground = BrushOr("AccentBlueBrush", Color.FromRgb(0x40, 0x94, 0xFF)),
                });
            }

            ctx.ChartHost.Child = chartInner;
            inner.Children.Add(ctx.ChartHost);

            // Its content is a table grid set by BindCardBody, or null when the response has no
            // rows.
            ctx.TableHost = new ContentControl { Margin = new Thickness(0, 0, 0, 6) };
            inner.Children.Add(ctx.TableHost);

            // ---------------- Inline drill panel ----------------
            ctx.DrillTitle = new TextBlock
            {
                FontSize = 14,
                FontWeight = FontWeights.SemiBold,
                Foreground = BrushOr("TextPrimaryBrush", Colors.White),
                Margin = new Thickness(0, 0, 0, 8),
            };
            ctx.DrillInner = new StackPanel();

            var closeBtn = MakeLinkButton("Kapat ✕");
            closeBtn.HorizontalAlignment = HorizontalAlignment.Right;
            closeBtn.Click += (s, ev) => CollapseInlineDrill(ctx);

            var drillTop = new DockPanel { Margin = new Thickness(0, 0, 0, 4) };
            DockPanel.SetDock(closeBtn, Dock.Right);
            drillTop.Children.Add(closeBtn);
            drillTop.Children.Add(ctx.DrillTitle);

            var drillStack = new StackPanel();
            drillStack.Children.Add(drillTop);
            drillStack.Children.Add(ctx.DrillInner);

            // Starts collapsed, transparent and at zero MaxHeight. ExpandInlineDrill makes it
            // visible and animates MaxHeight and opacity, and ClipToBounds hides content beyond
            // the growing height.
            ctx.DrillPanel = new Border
            {
                Background = BrushOr("MantelBgBrush", Color.FromRgb(0x1A, 0x20, 0x2E)),
                BorderBrush = BrushOr("AccentBlueBrush", Color.FromRgb(0x40, 0x94, 0xFF)),
                BorderThickness = new Thickness(1.5),
                CornerRadius = new CornerRadius(12),
                Padding = new Thickness(14),
                Margin = new Thickness(0, 4, 0, 12),
                Visibility = Visibility.Collapsed,
                Opacity = 0,
                MaxHeight = 0,
                Child = drillStack,
                ClipToBounds = true,
            };
            inner.Children.Add(ctx.DrillPanel);
            // ------------------------------------------------

            ctx.InsightsHost = new StackPanel();
            inner.Children.Add(ctx.InsightsHost);

            ctx.ActionsHost = new StackPanel();
            inner.Children.Add(ctx.ActionsHost);

            ctx.MsBlock = new TextBlock
            {
                FontSize = 10,
                Opacity = 0.55,
                Margin = new Thickness(0, 8, 0, 0),
                Foreground = BrushOr("TextMutedBrush", System.Windows.Media.Colors.Gray),
            };
            inner.Children.Add(ctx.MsBlock);

            // The body is bound before the card joins the visual tree; the same method later
            // rebinds it on period refreshes.
            BindCardBody(ctx, resp);

            card.Child = inner;
            // The context is stored on the card's Tag as well as in the closures.
            card.Tag = ctx;
            ChatPanel.Children.Add(card);
            AnimateIn(card);
            ScrollToEnd();
        }

        /// <summary>
        /// Case-insensitive substring test on the intent id. "TopProducts" lowercases to
        /// "topproducts", which contains "top", so it returns true. An id containing none of the
        /// listed fragments, or an empty id, returns false.
        /// </summary>
        private static bool LooksPeriodAware(string intentId)
        {
            if (string.IsNullOrEmpty(intentId)) return false;
            string id = intentId.ToLowerInvariant();
            return id.Contains("top") ||
                   id.Contains("category") ||
                   id.Contains("product") ||
                   id.Contains("revenue") ||
                   id.Contains("profit") ||
                   id.Contains("today") ||
                   id.Contains("hourly") ||
                   id.Contains("daily") ||
                   id.Contains("loss") ||
                   id.Contains("order") ||
                   id.Contains("period");
        }

        /// <summary>
        /// Builds a fresh strip on each call. The pill equal to ActivePeriod, ignoring case, gets
        /// the accent background and full opacity; the others get 0.85. Every pill re-queries this
        /// card through RefreshCardPeriod.
        /// </summary>
        private FrameworkElement BuildPeriodStrip(CardContext ctx)
        {
            var strip = new WrapPanel();
            var pillStyle = TryFindResource("AnaPeriodPill") as Style;
            var active = ctx.ActivePeriod;
            foreach (var p in Periods)
            {
                var period = p;
                bool isActive = string.Equals(period, active, StringComparison.OrdinalIgnoreCase);
                var btn = new Button { Content = period, Style = pillStyle, Opacity = isActive ? 1.0 : 0.85 };
                if (isActive)
                {
                    btn.Background = BrushOr("AccentBlueBrush", Color.FromRgb(0x40, 0x94, 0xFF));
                    btn.Foreground = BrushOr("TextOnBrightAccentBrush", Colors.White);
                }
                btn.Click += async (s, ev) => await RefreshCardPeriod(ctx, period);
                strip.Children.Add(btn);
            }
            return strip;
        }

        /// <summary>
        /// Re-asks the card's question for a new period and rebinds the card without adding a user
        /// bubble. The template is the stored base template or one inferred from the previous
        /// response. For example, intent "HourlySales" with period "Son 7 gün" gives "Son 7 gün
        /// saatlik satış dağılımı". The open drill panel is collapsed and the strip rebuilt before
        /// the new data is bound.
        /// </summary>
        private async Task RefreshCardPeriod(CardContext ctx, string period)
        {
            if (ctx == null) return;
            var baseTemplate = ctx.BaseTemplate;
            if (string.IsNullOrEmpty(baseTemplate))
                baseTemplate = InferTemplateFromIntent(ctx.LastResponse);
            var q = ComposeQuestion(baseTemplate, period);
            ctx.ActivePeriod = period;
            ctx.AskedQuestion = q;

            SetLoading(true);
            AnalyticsResponse resp = null;
            try
            {
                resp = await RunAnalyticsAsync(() => _orch.Ask(q)).ConfigureAwait(true);
            }
            finally
            {
                SetLoading(false);
            }

            // Closes the drill panel, whose content belongs to the previous period, before the new
            // data is bound.
            CollapseInlineDrill(ctx);

            if (ctx.PeriodStripHost != null)
                ctx.PeriodStripHost.Content = BuildPeriodStrip(ctx);

            BindCardBody(ctx, resp);
            RebuildSideLists();
        }

        /// <summary>
        /// Exact, case-sensitive matches on the intent id. Null, unknown, TodayOverview and
        /// PeriodRevenue ids all fall back to the revenue chart template.
        /// </summary>
        private static string InferTemplateFromIntent(AnalyticsResponse resp)
        {
            var id = resp?.IntentId ?? "";
            switch (id)
            {
                case "TopCategories": return "{period} en çok kazandıran kategori hangisi?";
                case "TopProducts": return "{period} en çok satan 10 ürün";
                case "HourlySales": return "{period} saatlik satış dağılımı";
                case "DailyTrend": return "{period} günlük satış trendi";
                case "LossProducts": return "{period} zarar eden ürünler";
                case "ProfitOverview": return "{period} kârım ne kadar?";
                case "TodayOverview":
                case "PeriodRevenue":
                    return "{period} cirosunu grafikle göster";
                default:
                    return "{period} cirosunu grafikle göster";
            }
        }

        /// <summary>
        /// Overwrites every data region of an existing card from one response. The chart host is
        /// hidden when there is no series; the table is replaced or cleared; insight and action
        /// lists are cleared and refilled with section titles. Null context or response leaves the
        /// card unchanged.
        /// </summary>
        private void BindCardBody(CardContext ctx, AnalyticsResponse resp)
        {
            if (ctx == null || resp == null) return;
            ctx.LastResponse = resp;

            ctx.SummaryBlock.Text = resp.Summary ?? (resp.Ok ? "" : resp.Error ?? "Hata");

            bool hasChart = resp.Chart != null && resp.Chart.Series != null && resp.Chart.Series.Count > 0;
            ctx.ChartHost.Visibility = hasChart ? Visibility.Visible : Visibility.Collapsed;
            if (hasChart)
            {
                var stack = ctx.ChartHost.Child as StackPanel;
                if (stack != null && stack.Children.Count > 0)
                {
                    var title = stack.Children[0] as TextBlock;
                    if (title != null) title.Text = resp.Chart.Title ?? "";
                }
                ctx.ChartView.AnimateOnBind = true;
                // The same chart view instance is rebound on every refresh; no new chart view is
                // created.
                ctx.ChartView.Bind(resp.Chart);
            }

            if (resp.Table != null && resp.Table.Count > 0)
                ctx.TableHost.Content = BuildTable(resp.Table, resp.DrillTargets, (t) => ExpandInlineDrill(ctx, t));
            else
                ctx.TableHost.Content = null;

            ctx.InsightsHost.Children.Clear();
            if (resp.Insights != null && resp.Insights.Count > 0)
            {
                ctx.InsightsHost.Children.Add(SectionTitle("Yorumlar"));
                foreach (var i in resp.Insights) ctx.InsightsHost.Children.Add(Bullet(i));
            }

            ctx.ActionsHost.Children.Clear();
            if (resp.Actions != null && resp.Actions.Count > 0)
            {
                ctx.ActionsHost.Children.Add(SectionTitle("Öneriler"));
                foreach (var a in resp.Actions) ctx.ActionsHost.Children.Add(Bullet("→ " + a));
            }

            // ElapsedMs is formatted with the Turkish culture and suffixed with " ms".
            ctx.MsBlock.Text = string.Format(Tr, "{0} ms", resp.ElapsedMs);
        }

        // ------------------------------------------------------------------
        // Inline drill-down — detayı kart içinde panel şeklinde aç
        // ------------------------------------------------------------------
        private async void ExpandInlineDrill(CardContext ctx, AnalyticsDrillTarget target)
        {
            if (ctx == null || target == null) return;
            SetLoading(true);
            AnalyticsResponse detail = null;
            try
            {
                detail = await RunAnalyticsAsync(() => _orch.Drill(target)).ConfigureAwait(true);
            }
            finally
            {
                SetLoading(false);
            }

            ctx.DrillInner.Children.Clear();
            // Uses the target's label, falling back to its key when the label is null.
            ctx.DrillTitle.Text = "Detay · " + (target.Label ?? target.Key);

            if (!string.IsNullOrEmpty(detail.Summary))
            {
                ctx.DrillInner.Children.Add(new TextBlock
                {
                    Text = detail.Summary,
                    TextWrapping = TextWrapping.Wrap,
                    FontSize = 13.5,
                    FontWeight = FontWeights.SemiBold,
                    Foreground = BrushOr("TextPrimaryBrush", Colors.White),
                    Margin = new Thickness(0, 0, 0, 10),
                });
            }

            if (detail.Chart != null && detail.Chart.Series != null && detail.Chart.Series.Count > 0)
            {
                var chart = new AnalyticsChartView { Height = 240, AnimateOnBind = true };
                chart.DrillRequested += (t) => ExpandInlineDrill(ctx, t);
                chart.Bind(detail.Chart);
                ctx.DrillInner.Children.Add(new Border
                {
                    Background = BrushOr("BaseBgBrush", Color.FromRgb(0x16, 0x1C, 0x28)),
                    CornerRadius = new CornerRadius(10),
                    Padding = new Thickness(8),
                    Margin = new Thickness(0, 0, 0, 10),
                    Child = chart,
                });
            }

            if (detail.Table != null && detail.Table.Count > 0)
            {
                ctx.DrillInner.Children.Add(BuildTable(detail.Table, detail.DrillTargets, (t) => ExpandInlineDrill(ctx, t)));
            }

            if (detail.Insights != null)
            {
                // Only the first three insights are shown in the drill panel.
                foreach (var i in detail.Insights.Take(3))
                    ctx.DrillInner.Children.Add(Bullet(i));
            }

            // Panel'i aç — height animate
            ctx.DrillPanel.Visibility = Visibility.Visible;
            // The panel is made visible and laid out first, so it has an ActualWidth for
            // EstimateDrillHeight to measure against.
            ctx.DrillPanel.UpdateLayout();
            double target_h = EstimateDrillHeight(ctx);

            var grow = new DoubleAnimation(0, target_h, TimeSpan.FromMilliseconds(380))
            {
                EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseOut }
            };
            var fadeIn = new DoubleAnimation(0, 1, TimeSpan.FromMilliseconds(320));
            // Both animations start from 0, so re-expanding an open panel collapses it visually
            // and grows it again.
            ctx.DrillPanel.BeginAnimation(FrameworkElement.MaxHeightProperty, grow);
            ctx.DrillPanel.BeginAnimation(UIElement.OpacityProperty, fadeIn);

            // Kenarlık parlaşması (kısa flash)
            var flash = new ColorAnimation(
                Color.FromRgb(0x40, 0x94, 0xFF),
                Color.FromRgb(0x64, 0xB4, 0xFF),
                TimeSpan.FromMilliseconds(400))
            {
                AutoReverse = true,
                EasingFunction = new SineEase()
            };
            // A new brush replaces the themed border brush on each expand. Its color goes to the
            // lighter blue over 400 ms and back over another 400 ms because of AutoReverse.
            var borderBrush = new SolidColorBrush(Color.FromRgb(0x40, 0x94, 0xFF));
            ctx.DrillPanel.BorderBrush = borderBrush;
            borderBrush.BeginAnimation(SolidColorBrush.ColorProperty, flash);

            // The short delay lets the first growth frames and layout apply before the panel is
            // scrolled into view.
            await Task.Delay(50).ConfigureAwait(true);
            ScrollIntoView(ctx.DrillPanel);
        }

        /// <summary>
        /// Derives the panel's animated target height from the inner content's measured height plus
        /// 56. Desired 300 gives 356. Desired 100 gives 156, which is below 180 and becomes 220.
        /// Desired 900 gives 956, which is capped at 720.
        /// </summary>
        private static double EstimateDrillHeight(CardContext ctx)
        {
            // Raises MaxHeight before measuring so the panel's starting MaxHeight of 0 does not
            // limit the measurement.
            ctx.DrillPanel.MaxHeight = 2000;
            // Uses the panel's laid-out width, or 800 when it has not been laid out yet.
            ctx.DrillPanel.Measure(new Size(
                ctx.DrillPanel.ActualWidth > 0 ? ctx.DrillPanel.ActualWidth : 800,
                2000));
            double measured = ctx.DrillInner.DesiredSize.Height + 56; // başlık + padding payı
            if (measured < 180) measured = 220;
            if (measured > 720) measured = 720; // pencere sığsın, içerik scroll'lanabilsin
            return measured;
        }

        /// <summary>
        /// No-op when the panel is not visible. Otherwise it fades out over 200 ms and shrinks from
        /// the current MaxHeight to 0 over 240 ms. When the shrink completes, the panel is
        /// collapsed and its content cleared. Both the close button and a period refresh use it.
        /// </summary>
        private void CollapseInlineDrill(CardContext ctx)
        {
            if (ctx == null || ctx.DrillPanel == null) return;
            if (ctx.DrillPanel.Visibility != Visibility.Visible) return;

            var shrink = new DoubleAnimation(ctx.DrillPanel.MaxHeight, 0, TimeSpan.FromMilliseconds(240))
            {
                EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseIn }
            };
            shrink.Completed += (s, e) =>
            {
                ctx.DrillPanel.Visibility = Visibility.Collapsed;
                ctx.DrillInner.Children.Clear();
            };
            var fadeOut = new DoubleAnimation(1, 0, TimeSpan.FromMilliseconds(200));
            ctx.DrillPanel.BeginAnimation(UIElement.OpacityProperty, fadeOut);
            ctx.DrillPanel.BeginAnimation(FrameworkElement.MaxHeightProperty, shrink);
        }

        /// <summary>
        /// Borderless, transparent, accent-colored text button. Its 14-unit right margin spaces
        /// neighboring links in a card's top row.
        /// </summary>
        private Button MakeLinkButton(string content)
        {
            return new Button
            {
                Content = content,
                HorizontalAlignment = HorizontalAlignment.Left,
                Margin = new Thickness(0, 0, 14, 0),
                Padding = new Thickness(0, 2, 0, 2),
                FontSize = 12,
                Cursor = System.Windows.Input.Cursors.Hand,
                Background = Brushes.Transparent,
                BorderThickness = new Thickness(0),
                Foreground = BrushOr("AccentBlueBrush", Color.FromRgb(0x40, 0x94, 0xFF)),
            };
        }

        /// <summary>
        /// Columns come from the first row's keys, each with an equal star width. Grid row 0 holds
        /// the headers, and up to 12 data rows follow in rows 1 through 12. Drill targets pair with
        /// rows by index, so row r is clickable only when drills[r] exists and is non-null. Keys
        /// absent from a later row show empty cells, and keys that appear only in later rows are
        /// not shown.
        /// </summary>
        private FrameworkElement BuildTable(List<Dictionary<string, object>> rows,
            List<AnalyticsDrillTarget> drills, Action<AnalyticsDrillTarget> onDrill)
        {
            var grid = new Grid { Margin = new Thickness(0, 4, 0, 10) };
            // Null or empty input returns an empty grid with no columns.
            if (rows == null || rows.Count == 0) return grid;

            var keys = rows[0].Keys.ToList();
            for (int i = 0; i < keys.Count; i++)
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            // With 15 rows, take is 12 and the last three are summarized as "+3 satır daha…".
            int take = Math.Min(rows.Count, 12);
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            for (int c = 0; c < keys.Count; c++)
            {
                var hdr = new TextBlock
                {
                    Text = keys[c],
                    FontWeight = FontWeights.Bold,
                    FontSize = 11,
                    Margin = new Thickness(4, 2, 4, 4),
                    Foreground = BrushOr("TextMutedBrush", System.Windows.Media.Colors.Gray),
                };
                Grid.SetRow(hdr, 0); Grid.SetColumn(hdr, c);
                grid.Children.Add(hdr);
            }

            bool hasDrill = drills != null && drills.Count > 0 && onDrill != null;

            for (int r = 0; r < take; r++)
            {
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                bool rowClickable = hasDrill && r < drills.Count && drills[r] != null;

                for (int c = 0; c < keys.Count; c++)
                {
                    rows[r].TryGetValue(keys[c], out var val);
                    var cell = new TextBlock
                    {
                        Text = FormatCell(val),
                        FontSize = 12,
                        Margin = new Thickness(4, 3, 4, 3),
                        TextTrimming = TextTrimming.CharacterEllipsis,
                        Foreground = BrushOr("TextPrimaryBrush", Colors.White),
                        Cursor = rowClickable ? System.Windows.Input.Cursors.Hand : System.Windows.Input.Cursors.Arrow,
                        ToolTip = rowClickable ? "Kart içinde detay aç" : null,
                    };
                    if (rowClickable)
                    {
                        var target = drills[r];
                        cell.MouseLeftButtonUp += (s, e) =>
                        {
                            // Marks the click handled so it does not bubble further to ancestor
                            // handlers.
                            e.Handled = true;
                            onDrill(target);
                        };
                    }
                    Grid.SetRow(cell, r + 1); Grid.SetColumn(cell, c);
                    grid.Children.Add(cell);
                }
            }

            if (rows.Count > take)
            {
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                var more = new TextBlock
                {
                    Text = string.Format(Tr, "+{0} satır daha…", rows.Count - take),
                    FontSize = 11,
                    Opacity = 0.6,
                    Margin = new Thickness(4, 4, 4, 0),
                    Foreground = BrushOr("TextMutedBrush", System.Windows.Media.Colors.Gray),
                };
                // The summary line goes at grid row take + 1, below the header row and the take
                // data rows, and spans all columns.
                Grid.SetRow(more, take + 1); Grid.SetColumnSpan(more, keys.Count);
                grid.Children.Add(more);
            }
            return grid;
        }

        /// <summary>
        /// Doubles, floats and decimals get two decimals with Turkish grouping, so 1234.5 becomes
        /// "1.234,50". Other values use Convert.ToString with the same culture, so an int 1234
        /// stays "1234". Null gives an empty string.
        /// </summary>
        private static string FormatCell(object val)
        {
            if (val == null) return "";
            if (val is double || val is float || val is decimal)
                return Convert.ToDouble(val).ToString("N2", Tr);
            return Convert.ToString(val, Tr) ?? "";
        }

        /// <summary>
        /// Accent section header used above the insight and action lists.
        /// </summary>
        private TextBlock SectionTitle(string t) => new TextBlock
        {
            Text = t,
            FontWeight = FontWeights.SemiBold,
            FontSize = 13,
            Margin = new Thickness(0, 8, 0, 4),
            Foreground = BrushOr("AccentBlueBrush", Color.FromRgb(0x40, 0x94, 0xFF)),
        };

        /// <summary>
        /// Prefixes a bullet mark. Action lines already carry an arrow, so they appear as a bullet
        /// followed by the arrow.
        /// </summary>
        private TextBlock Bullet(string t) => new TextBlock
        {
            Text = "• " + t,
            TextWrapping = TextWrapping.Wrap,
            FontSize = 13,
            Margin = new Thickness(0, 2, 0, 2),
            Foreground = BrushOr("TextPrimaryBrush", Colors.White),
        };

        // ------------------------------------------------------------------
        // Scroll helpers
        // ------------------------------------------------------------------

        private void ScrollToEnd()
        {
            // Forces a layout pass so a just-added child is counted in the scroll extent before
            // scrolling to the end.
            ChatScroll.UpdateLayout();
            ChatScroll.ScrollToEnd();
        }

        private void ScrollIntoView(FrameworkElement el)
        {
            if (el == null) return;
            // BringIntoView asks the enclosing scroll viewer to scroll the element into view.
            el.BringIntoView();
            ChatScroll.UpdateLayout();
        }
    }
}
