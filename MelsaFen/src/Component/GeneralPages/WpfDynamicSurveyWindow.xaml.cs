/*
 * Presents a sequence of surveys one at a time in a modal window, building each survey's question
 * controls at runtime and posting the answers through DynamicSurveyHelper. The constructor keeps
 * only surveys that have questions, and ShowDialogFromWinForms does not show the window when none
 * remain; otherwise it attaches the window to a WinForms owner. BuildCurrentSurveyUi fills the
 * panel for _surveyIndex and records each input control in _answerControls, tagged with its
 * question number. BtnSave_Click groups those controls by tag to check and collect the answers,
 * sends them, then advances the index. Moving past the last survey calls FinishAllSurveys, which
 * clears MainPage.surveys and closes the window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Interop;
using System.Windows.Forms.Integration;
using MelsaFen.Business;
using static MelsaFen.Model.Api.Response.DynamicSurveyResponse;
using MelsaFen.utils;

namespace MelsaFen.Component.GeneralPages
{
    public partial class WpfDynamicSurveyWindow : Window
    {
        /// <summary>
        /// Filtered copy of the caller's list. _surveyIndex points into it, and reaching its end
        /// ends the whole flow.
        /// </summary>
        private readonly List<Survey> _snapshot = new List<Survey>();
        private readonly string _companyId;
        private int _surveyIndex;
        /// <summary>
        /// Every input control on screen for the current survey. Each Tag is the question number as
        /// an int, which is the key BtnSave_Click groups on. The list is rebuilt whenever the
        /// survey changes.
        /// </summary>
        private readonly List<FrameworkElement> _answerControls = new List<FrameworkElement>();

        public WpfDynamicSurveyWindow(List<Survey> surveys, string companyId)
        {
            InitializeComponent();
            WpfToolWindowTheme.Prepare(this);
            // Lets this WPF window receive keyboard input correctly when it is opened from a
            // WinForms host.
            ElementHost.EnableModelessKeyboardInterop(this);
            _companyId = companyId ?? "";
            if (surveys != null)
            {
                foreach (Survey s in surveys)
                {
                    // Surveys that are null or have no questions are dropped here, so every survey
                    // kept has at least one question.
                    if (s != null && s.Questions != null && s.Questions.Count > 0)
                        _snapshot.Add(s);
                }
            }
        }

        public static void ShowDialogFromWinForms(
            System.Windows.Forms.IWin32Window winFormsOwner, 
            List<Survey> surveys, 
            string companyId)
        {
            Program.EnsureWpfApplicationForHybridHost();
            var w = new WpfDynamicSurveyWindow(surveys, companyId);
            // With nothing to answer, no window is shown and MainPage.surveys is left as it is.
            if (w._snapshot.Count == 0)
                return;
            WpfThemeRuntime.ApplyCurrentModalColorsToWindow(w);
            // With a live WinForms handle, the window is owned by that form through its native
            // handle. Otherwise it is centred on the screen.
            if (winFormsOwner != null && winFormsOwner.Handle != IntPtr.Zero)
            {
                WindowInteropHelper helper = new WindowInteropHelper(w);
                helper.Owner = winFormsOwner.Handle;
            }
            else
            {
                w.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }

            // Icon loading does not block the dialog: a missing file is skipped and any exception
            // is swallowed, so the dialog still opens.
            try
            {
                string icoPath = AppIconFile.GetPath();
                if (System.IO.File.Exists(icoPath))
                {
                    var uri = new Uri(System.IO.Path.GetFullPath(icoPath), UriKind.Absolute);
                    w.Icon = BitmapFrame.Create(uri);
                }
            }
            catch { }

            w.ShowDialog();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Colours are applied again once the window has loaded. A failure keeps the default
            // look and does not stop the load.
            try { WpfThemeRuntime.ApplyCurrentModalColorsToWindow(this); } catch { }
            txtTitle.Text = TranslateHelper.checkAndTranslate("MelsaFen - Anketler");
            this.Title = txtTitle.Text;
            btnSave.Content = TranslateHelper.checkAndTranslate("Kaydet");
            _surveyIndex = 0;
            BuildCurrentSurveyUi();
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Escape closes without saving. Unlike finishing every survey, this does not clear
            // MainPage.surveys.
            if (e.Key == Key.Escape)
            {
                e.Handled = true;
                Close();
            }
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void BuildCurrentSurveyUi()
        {
            panelQuestions.Children.Clear();
            _answerControls.Clear();

            // An index outside the list ends the flow instead of showing an empty page.
            if (_surveyIndex < 0 || _surveyIndex >= _snapshot.Count)
            {
                FinishAllSurveys();
                return;
            }

            Survey survey = _snapshot[_surveyIndex];
            txtProgress.Text = string.Format("{0} / {1}", _surveyIndex + 1, _snapshot.Count);

            // The brushes are looked up in the window's resources. FindResource throws if a key is
            // missing.
            Brush txtPrimary = (Brush)FindResource("TextPrimaryBrush");
            Brush inputBg = (Brush)FindResource("InputBgBrush");
            Brush inputBorder = (Brush)FindResource("InputBorderBrush");

            int qNum = 1;
            foreach (SurveyQuestion q in survey.Questions ?? Enumerable.Empty<SurveyQuestion>())
            {
                // Long question text is broken into lines of at most 80 characters, on top of the
                // TextBlock's own wrapping.
                string questionText = InsertNewLines(q.QuestionText ?? "", 80);
                // Numbering restarts for each survey. The first label has no top margin, and later
                // ones get 18 to separate them from the answers above.
                var qLabel = new TextBlock
                {
                    Text = string.Format("{0}- {1}", qNum, questionText),
                    TextWrapping = TextWrapping.Wrap,
                    FontSize = 14,
                    FontWeight = FontWeights.SemiBold,
                    Foreground = txtPrimary,
                    Margin = new Thickness(0, qNum == 1 ? 0 : 18, 0, 10),
                    MaxWidth = 760
                };
                panelQuestions.Children.Add(qLabel);

                // Options are separated by semicolons and trimmed, and empty ones are dropped. For
                // example, "Yes; No;;" yields ["Yes", "No"].
                string[] answers = (q.PossibleAnswers ?? "")
                    .Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(a => a.Trim())
                    .Where(a => a.Length > 0)
                    .ToArray();

                var wrap = new WrapPanel
                {
                    Margin = new Thickness(8, 0, 0, 0),
                    MaxWidth = 760
                };

                // Type 1 gets radio buttons, type 2 gets check boxes, and any other type gets one
                // free-text box. A type 1 or 2 question with no options adds no controls, so the
                // save step has nothing to check for it.
                if (q.QuestionType == 1)
                {
                    // The group name joins the survey id and the question number, so radio buttons
                    // of different questions do not uncheck each other.
                    var groupName = "SurveyQ_" + survey.SurveyId + "_" + q.QuestionNumber;
                    foreach (string answer in answers)
                    {
                        var rb = new RadioButton
                        {
                            Content = answer,
                            GroupName = groupName,
                            Tag = (int)q.QuestionNumber,
                            Margin = new Thickness(0, 4, 16, 4),
                            Foreground = txtPrimary,
                            FontSize = 13
                        };
                        wrap.Children.Add(rb);
                        _answerControls.Add(rb);
                    }
                }
                else if (q.QuestionType == 2)
                {
                    foreach (string answer in answers)
                    {
                        var cb = new CheckBox
                        {
                            Content = answer,
                            Tag = (int)q.QuestionNumber,
                            Margin = new Thickness(0, 4, 16, 4),
                            Foreground = txtPrimary,
                            FontSize = 13
                        };
                        wrap.Children.Add(cb);
                        _answerControls.Add(cb);
                    }
                }
                else
                {
                    var tb = new TextBox
                    {
                        Tag = (int)q.QuestionNumber,
                        MinHeight = 88,
                        MaxWidth = 740,
                        TextWrapping = TextWrapping.Wrap,
                        AcceptsReturn = true,
                        VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                        FontSize = 13,
                        Foreground = txtPrimary,
                        Background = inputBg,
                        BorderBrush = inputBorder,
                        Margin = new Thickness(8, 0, 0, 0)
                    };
                    // For a text question, the first listed option is shown only as a tooltip.
                    if (answers.Length > 0)
                        tb.SetValue(ToolTipService.ToolTipProperty, answers[0]);
                    wrap.Children.Add(tb);
                    _answerControls.Add(tb);
                }

                panelQuestions.Children.Add(wrap);
                qNum++;
            }
        }

        /// <summary>
        /// Breaks text at spaces into lines of at most maxLineLength characters. For example, with
        /// a limit of 10 and "aaaa bbbb cccc": aaaa brings current to 5 and bbbb to 10, which is
        /// not over the limit. cccc would bring it to 15, so a line break goes in first, giving
        /// "aaaa bbbb " and then "cccc". Runs of spaces collapse to one. A single word longer than
        /// the limit still gets a break before it, even at the very start.
        /// </summary>
        private static string InsertNewLines(string text, int maxLineLength)
        {
            if (string.IsNullOrEmpty(text) || text.Length <= maxLineLength)
                return text ?? "";
            string[] words = text.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            var sb = new System.Text.StringBuilder();
            int current = 0;
            foreach (string word in words)
            {
                if (current + word.Length + 1 > maxLineLength)
                {
                    sb.AppendLine();
                    current = 0;
                }
                sb.Append(word + " ");
                current += word.Length + 1;
            }
            // TrimEnd removes only the final trailing space; earlier lines keep theirs before the
            // line break.
            return sb.ToString().TrimEnd();
        }

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            // byQuestion is a lazy query, so the controls are grouped afresh from _answerControls
            // in each of the two passes below.
            Survey survey = _snapshot[_surveyIndex];
            var byQuestion = _answerControls.GroupBy(c => Convert.ToInt32(c.Tag));
            foreach (var group in byQuestion)
            {
                bool answered = false;
                foreach (FrameworkElement c in group)
                {
                    if (c is RadioButton rb && rb.IsChecked == true)
                    {
                        answered = true;
                        break;
                    }
                    if (c is CheckBox cb && cb.IsChecked == true)
                    {
                        answered = true;
                        break;
                    }
                    if (c is TextBox tb && !string.IsNullOrWhiteSpace(tb.Text))
                    {
                        answered = true;
                        break;
                    }
                }
                // Every question that has at least one control needs a checked option or non-blank
                // text. The first unanswered one stops the save with a warning, and nothing is
                // sent.
                if (!answered)
                {
                    ThemedMessageBox.Show(
                        this,
                        TranslateHelper.checkAndTranslate("Tüm soruları cevapladığınızdan emin olunuz!"),
                        TranslateHelper.checkAndTranslate("Uyarı"),
                        MessageBoxButton.OK,
                        MessageBoxImage.Warning);
                    return;
                }
            }

            // The second pass turns each checked radio button, each checked box and each non-blank
            // text into its own SurveyResult, so a check-box question yields one row per ticked
            // option. The tag is narrowed back to Int16 for QuestionNumber.
            var results = new List<SurveyResult>();
            foreach (var group in byQuestion)
            {
                foreach (FrameworkElement c in group)
                {
                    if (c is RadioButton rb && rb.IsChecked == true)
                    {
                        results.Add(new SurveyResult
                        {
                            SurveyId = survey.SurveyId,
                            QuestionNumber = Convert.ToInt16(group.Key),
                            QuestionType = 1,
                            Answer = rb.Content?.ToString() ?? "",
                            Date = DateTime.Now
                        });
                    }
                    else if (c is CheckBox cb && cb.IsChecked == true)
                    {
                        results.Add(new SurveyResult
                        {
                            SurveyId = survey.SurveyId,
                            QuestionNumber = Convert.ToInt16(group.Key),
                            QuestionType = 2,
                            Answer = cb.Content?.ToString() ?? "",
                            Date = DateTime.Now
                        });
                    }
                    else if (c is TextBox tb && !string.IsNullOrWhiteSpace(tb.Text))
                    {
                        results.Add(new SurveyResult
                        {
                            SurveyId = survey.SurveyId,
                            QuestionNumber = Convert.ToInt16(group.Key),
                            QuestionType = 3,
                            Answer = tb.Text.Trim(),
                            Date = DateTime.Now
                        });
                    }
                }
            }

            // The status byte only chooses which message to show: 3 shows an information box, 0,
            // 4, 1 and 2 show warnings, and any other value shows an error.
            byte status = DynamicSurveyHelper.SendAnswerForSurveyHelper(_companyId, results);
            if (status == 3)
            {
                ThemedMessageBox.Show(
                    this,
                    TranslateHelper.checkAndTranslate("Cevaplarınız başarıyla kaydedildi!"),
                    TranslateHelper.checkAndTranslate("Bilgi!"),
                    MessageBoxButton.OK,
                    MessageBoxImage.Information);
            }
            else if (status == 0 || status == 4)
            {
                ThemedMessageBox.Show(
                    this,
                    TranslateHelper.checkAndTranslate("Cevaplar kaydedilemedi, anketi daha sonra tekrar cevaplayınız."),
                    TranslateHelper.checkAndTranslate("Mesaj"),
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);
            }
            else if (status == 1)
            {
                ThemedMessageBox.Show(
                    this,
                    TranslateHelper.checkAndTranslate("Market kayıt işlemleriniz henüz tamamlanmamış olabilir veya kayıt esnasında hatalı bir işlem yapılmış. Lütfen destek ekibiyle iletişime geçiniz."),
                    TranslateHelper.checkAndTranslate("Mesaj"),
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);
            }
            else if (status == 2)
            {
                ThemedMessageBox.Show(
                    this,
                    TranslateHelper.checkAndTranslate("Anketi daha önce cevapladınız."),
                    TranslateHelper.checkAndTranslate("Mesaj"),
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);
            }
            else
            {
                ThemedMessageBox.Show(
                    this,
                    TranslateHelper.checkAndTranslate("Bir hata oluştu, lütfen tekrar deneyiniz."),
                    TranslateHelper.checkAndTranslate("Hata"),
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }

            // The next survey is shown whatever the status was, so a failed send is not retried in
            // this window.
            _surveyIndex++;
            if (_surveyIndex < _snapshot.Count)
            {
                BuildCurrentSurveyUi();
            }
            else
            {
                FinishAllSurveys();
            }
        }

        private void FinishAllSurveys()
        {
            // Any exception while clearing the shared list is ignored, so the window still closes.
            try { MainPage.surveys?.Clear(); } catch { }
            Close();
        }
    }
}
