/*
 * Tracks whether the application uses a dark or light theme, persisted under the APP_THEME
 * setting, and repaints WinForms and MetroFramework controls to match. The flag is read lazily on
 * first use of IsDark and then cached. SetTheme and ToggleTheme change the cache and write it
 * back, while ReloadFromDatabase forces a fresh read. ApplyTheme, ApplyToForm and ApplyToPanel set
 * the outer surface, then walk the whole control tree recursively and pick colors by control type.
 * CreateToggleButton builds a ready-made switch, and the two classes at the end supply a fixed
 * dark palette for context menus.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using MetroFramework;
using MetroFramework.Controls;
using MetroFramework.Forms;
using MelsaFen.Business;

namespace MelsaFen.utils
{
    public static class ThemeHelper
    {
        // === Renk Tanımları - Dark Tema ===
        public static readonly Color DarkBackground = Color.FromArgb(30, 30, 30);
        public static readonly Color DarkSurface = Color.FromArgb(45, 45, 48);
        public static readonly Color DarkCard = Color.FromArgb(55, 55, 60);
        public static readonly Color DarkText = Color.FromArgb(230, 230, 230);
        public static readonly Color DarkTextSecondary = Color.FromArgb(160, 160, 165);
        public static readonly Color DarkAccent = Color.FromArgb(0, 122, 204);

        // === Renk Tanımları - Light Tema ===
        public static readonly Color LightBackground = Color.White;
        public static readonly Color LightSurface = Color.FromArgb(245, 247, 250);
        public static readonly Color LightCard = Color.White;
        public static readonly Color LightText = Color.FromArgb(33, 33, 33);
        public static readonly Color LightTextSecondary = Color.FromArgb(100, 100, 100);
        public static readonly Color LightAccent = Color.FromArgb(1, 149, 174);

        // === Tema Durumu (DB'den okunur) ===
        private static bool _isDark = false;
        /// <summary>
        /// _loaded guards _isDark: until it is true, _isDark holds only its initial false, not the
        /// stored choice.
        /// </summary>
        private static bool _loaded = false;

        public static bool IsDark
        {
            // The first access triggers the database read; later accesses return the cached flag.
            get { if (!_loaded) LoadFromDb(); return _isDark; }
        }

        public static MetroThemeStyle CurrentMetroTheme
        {
            get { return IsDark ? MetroThemeStyle.Dark : MetroThemeStyle.Light; }
        }

        // === Tema Yönetimi ===
        private static void LoadFromDb()
        {
            try
            {
                var dbo = new DBOperations();
                string val = dbo.GetSetting("APP_THEME");
                // Only "DARK", in any letter case, selects dark; a missing value, any other text
                // or a failed read all mean light.
                _isDark = string.Equals(val, "DARK", StringComparison.OrdinalIgnoreCase);
            }
            catch
            {
                _isDark = false;
            }
            // Set even after a failed read, so the settings store is not queried again on every
            // IsDark access; ReloadFromDatabase is the way to re-read.
            _loaded = true;
        }

        public static void SetTheme(bool dark)
        {
            // The in-memory theme changes before the write, so if the update throws, the app still
            // switches for this session and the error is only logged.
            _isDark = dark;
            _loaded = true;
            try
            {
                var dbo = new DBOperations();
                dbo.UpdateSetting("APP_THEME", dark ? "DARK" : "LIGHT");
            }
            catch (Exception ex)
            {
                Logger.Error("ThemeHelper.SetTheme", ex.Message);
            }
        }

        public static void ReloadFromDatabase()
        {
            _loaded = false;
            LoadFromDb();
        }

        public static void ToggleTheme()
        {
            // Loading first makes the flip start from the stored theme rather than from the
            // initial false.
            if (!_loaded) LoadFromDb();
            SetTheme(!_isDark);
        }

        // === Form'a Tema Uygula (MetroForm) ===
        public static void ApplyTheme(MetroForm form)
        {
            try
            {
                form.Theme = CurrentMetroTheme;
                // Dark uses the Blue accent and light uses Teal, the same pairing applied to
                // MetroTextBox and MetroTabControl below.
                form.Style = IsDark ? MetroColorStyle.Blue : MetroColorStyle.Teal;

                // Form'un tüm kontrollerini güncelle
                form.Refresh();
                ApplyToControls(form.Controls);
            }
            catch (Exception ex)
            {
                Logger.Error("ThemeHelper.ApplyTheme", ex.Message);
            }
        }

        // === Form'a Tema Uygula (normal Form) ===
        public static void ApplyToForm(Form form)
        {
            try
            {
                // Plain forms get DarkSurface or LightCard as background; unlike ApplyTheme, any
                // exception here is swallowed without logging.
                form.BackColor = IsDark ? DarkSurface : LightCard;
                ApplyToControls(form.Controls);
            }
            catch { }
        }

        // === UserControl veya Panel'e tema uygula ===
        public static void ApplyToPanel(Control container)
        {
            try
            {
                // Only a Panel container gets a new background; other containers such as a
                // UserControl keep theirs, and only their children are themed.
                if (container is Panel)
                    container.BackColor = IsDark ? DarkSurface : LightCard;
                ApplyToControls(container.Controls);
            }
            catch { }
        }

        // === Alt kontrolleri recursive olarak uygula ===
        private static void ApplyToControls(Control.ControlCollection controls)
        {
            // Branch order matters: each control takes only the first matching type, so Metro
            // types are tested before the plain WinForms types they may share a base with.
            // Whatever branch runs, the recursion at the end still descends into the control's
            // children.
            foreach (Control ctrl in controls)
            {
                if (ctrl is MetroLabel)
                {
                    ((MetroLabel)ctrl).Theme = CurrentMetroTheme;
                }
                else if (ctrl is MetroTextBox)
                {
                    ((MetroTextBox)ctrl).Theme = CurrentMetroTheme;
                    ((MetroTextBox)ctrl).Style = IsDark ? MetroColorStyle.Blue : MetroColorStyle.Teal;
                }
                else if (ctrl is MetroCheckBox)
                {
                    ((MetroCheckBox)ctrl).Theme = CurrentMetroTheme;
                }
                else if (ctrl is MetroRadioButton)
                {
                    ((MetroRadioButton)ctrl).Theme = CurrentMetroTheme;
                }
                else if (ctrl is MetroTile)
                {
                    ((MetroTile)ctrl).Theme = CurrentMetroTheme;
                }
                else if (ctrl is MetroButton)
                {
                    var btn = (MetroButton)ctrl;
                    btn.Theme = CurrentMetroTheme;
                    // UseCustomBackColor makes the Transparent BackColor take effect in place of
                    // the Metro theme's own color.
                    btn.UseCustomBackColor = true;
                    btn.BackColor = Color.Transparent;
                }
                else if (ctrl is Button)
                {
                    var btn = (Button)ctrl;
                    // Buttons with FlatStyle.System are left alone.
                    if (btn.FlatStyle == FlatStyle.Flat || btn.FlatStyle == FlatStyle.Popup || btn.FlatStyle == FlatStyle.Standard)
                    {
                        // Accordion butonları: yalnızca yazı ve hover renkleri güncellenir
                        if (btn.Tag != null && btn.Tag.ToString() == "AccordionBtn")
                        {
                            btn.ForeColor = IsDark ? Color.White : Color.Black;
                            btn.FlatAppearance.MouseOverBackColor = IsDark ? Color.FromArgb(50, 50, 55) : Color.FromArgb(220, 220, 225);
                            btn.FlatAppearance.MouseDownBackColor = IsDark ? Color.FromArgb(70, 70, 75) : Color.FromArgb(200, 200, 210);
                        }
                        else
                        {
                            // Other buttons are forced to flat style with a transparent back and a
                            // 1-pixel border, so the parent's themed background shows through.
                            btn.FlatStyle = FlatStyle.Flat;
                            btn.BackColor = Color.Transparent;
                            btn.ForeColor = IsDark ? DarkText : LightText;
                            btn.FlatAppearance.BorderColor = IsDark ? Color.FromArgb(80, 80, 85) : Color.FromArgb(200, 200, 205);
                            btn.FlatAppearance.BorderSize = 1;
                            btn.FlatAppearance.MouseOverBackColor = IsDark ? Color.FromArgb(70, 70, 75) : Color.FromArgb(240, 240, 245);
                        }
                    }
                }
                else if (ctrl is MetroProgressBar)
                {
                    ((MetroProgressBar)ctrl).Theme = CurrentMetroTheme;
                }
                else if (ctrl is MetroTabControl)
                {
                    ((MetroTabControl)ctrl).Theme = CurrentMetroTheme;
                    ((MetroTabControl)ctrl).Style = IsDark ? MetroColorStyle.Blue : MetroColorStyle.Teal;
                }
                else if (ctrl is Panel)
                {
                    ctrl.BackColor = IsDark ? DarkSurface : LightCard;
                }
                else if (ctrl is GroupBox)
                {
                    ctrl.ForeColor = IsDark ? DarkText : LightText;
                    // GroupBoxes use LightSurface rather than LightCard in light mode, which sets
                    // them apart from card-colored panels.
                    ctrl.BackColor = IsDark ? DarkSurface : LightSurface;
                }
                else if (ctrl is Label && !(ctrl is MetroLabel))
                {
                    ctrl.ForeColor = IsDark ? DarkText : LightText;
                }
                else if (ctrl is NumericUpDown)
                {
                    ctrl.BackColor = IsDark ? DarkCard : LightCard;
                    ctrl.ForeColor = IsDark ? DarkText : LightText;
                    // The single border is set only in dark mode; a later light pass leaves the
                    // border style as it is.
                    if (IsDark) ((NumericUpDown)ctrl).BorderStyle = BorderStyle.FixedSingle;
                }
                else if (ctrl is ComboBox && !(ctrl is MetroComboBox))
                {
                    // MetroComboBox is excluded here and matches no other branch, so it keeps its
                    // look and only its children are visited.
                    ctrl.BackColor = IsDark ? DarkCard : LightCard;
                    ctrl.ForeColor = IsDark ? DarkText : LightText;
                }
                else if (ctrl is TextBox && !(ctrl is MetroTextBox))
                {
                    ctrl.BackColor = IsDark ? DarkCard : LightCard;
                    ctrl.ForeColor = IsDark ? DarkText : LightText;
                    if (IsDark) ((TextBox)ctrl).BorderStyle = BorderStyle.FixedSingle;
                }
                else if (ctrl is TabControl && !(ctrl is MetroTabControl))
                {
                    ctrl.BackColor = IsDark ? DarkSurface : LightSurface;
                }
                else if (ctrl is TabPage)
                {
                    ctrl.BackColor = IsDark ? DarkSurface : LightSurface;
                    ctrl.ForeColor = IsDark ? DarkText : LightText;
                }
                else if (ctrl is CheckBox && !(ctrl is MetroCheckBox))
                {
                    ctrl.ForeColor = IsDark ? DarkText : LightText;
                }
                else if (ctrl is RadioButton && !(ctrl is MetroRadioButton))
                {
                    ctrl.ForeColor = IsDark ? DarkText : LightText;
                }
                else if (ctrl is DataGridView)
                {
                    var dgv = (DataGridView)ctrl;
                    if (IsDark)
                    {
                        dgv.BackgroundColor = DarkSurface;
                        dgv.DefaultCellStyle.BackColor = DarkCard;
                        dgv.DefaultCellStyle.ForeColor = DarkText;
                        dgv.ColumnHeadersDefaultCellStyle.BackColor = DarkBackground;
                        dgv.ColumnHeadersDefaultCellStyle.ForeColor = DarkText;
                        // Header visual styles must be off for the custom header colors to show;
                        // the light branch turns them back on so headers use the system look.
                        dgv.EnableHeadersVisualStyles = false;
                        dgv.GridColor = Color.FromArgb(70, 70, 75);
                    }
                    else
                    {
                        dgv.BackgroundColor = LightSurface;
                        dgv.DefaultCellStyle.BackColor = LightCard;
                        dgv.DefaultCellStyle.ForeColor = LightText;
                        dgv.EnableHeadersVisualStyles = true;
                    }
                }

                // Recursive alt kontroller
                if (ctrl.HasChildren)
                    ApplyToControls(ctrl.Controls);
            }
        }

        // === Dark/Light Toggle Butonu Oluştur ===
        public static Button CreateToggleButton(Action onToggled = null)
        {
            var btn = new Button();
            // 44×28 with an 11-point Segoe UI font, sized to hold one glyph.
            btn.Size = new Size(44, 28);
            btn.FlatStyle = FlatStyle.Flat;
            btn.FlatAppearance.BorderSize = 1;
            btn.FlatAppearance.BorderColor = Color.FromArgb(120, 120, 125);
            btn.Cursor = Cursors.Hand;
            btn.Font = new Font("Segoe UI", 11F, FontStyle.Regular);
            btn.TextAlign = ContentAlignment.MiddleCenter;
            // Styled once from the current theme so the glyph is right before any click.
            UpdateToggleButtonVisual(btn);

            // A click flips and persists the theme and restyles only this button, then calls
            // onToggled so the caller can reapply the theme to open forms; without that callback
            // nothing else is repainted.
            btn.Click += (s, ev) =>
            {
                ToggleTheme();
                UpdateToggleButtonVisual(btn);
                if (onToggled != null) onToggled();
            };

            return btn;
        }

        private static void UpdateToggleButtonVisual(Button btn)
        {
            // These colors are fixed here and do not use the palette fields above.
            if (IsDark)
            {
                btn.Text = "☀"; // Güneş = light moda geç
                btn.BackColor = Color.FromArgb(55, 55, 60);
                btn.ForeColor = Color.FromArgb(255, 193, 7);
                btn.FlatAppearance.BorderColor = Color.FromArgb(80, 80, 85);
            }
            else
            {
                btn.Text = "🌙"; // Ay = dark moda geç
                btn.BackColor = Color.FromArgb(240, 240, 245);
                btn.ForeColor = Color.FromArgb(60, 60, 100);
                btn.FlatAppearance.BorderColor = Color.FromArgb(200, 200, 210);
            }
        }
    }

    // === Dark Tema Context Menu Renderer ===
    public class FenriraMenuRenderer : ToolStripProfessionalRenderer
    {
        /// <summary>
        /// Uses the fixed dark color table whatever IsDark says, and turns off rounded menu
        /// corners.
        /// </summary>
        public FenriraMenuRenderer() : base(new FenriraColorTable()) { RoundedEdges = false; }
        protected override void OnRenderMenuItemBackground(ToolStripItemRenderEventArgs e)
        {
            // A selected item gets a white overlay at alpha 50 across its whole rectangle,
            // lightening the dark background in place of the table's selection colors; unselected
            // items fall back to the base renderer.
            if (e.Item.Selected)
            {
                Rectangle rc = new Rectangle(Point.Empty, e.Item.Size);
                e.Graphics.FillRectangle(new SolidBrush(Color.FromArgb(50, 255, 255, 255)), rc);
            }
            else
            {
                base.OnRenderMenuItemBackground(e);
            }
        }
    }

    /// <summary>
    /// Returns the same dark colors on every read, whatever the current theme; the image margin
    /// gradient uses one color at all three stops so it matches the drop-down background.
    /// </summary>
    public class FenriraColorTable : ProfessionalColorTable
    {
        public override Color ToolStripDropDownBackground { get { return Color.FromArgb(28, 30, 36); } }
        public override Color ImageMarginGradientBegin { get { return Color.FromArgb(28, 30, 36); } }
        public override Color ImageMarginGradientMiddle { get { return Color.FromArgb(28, 30, 36); } }
        public override Color ImageMarginGradientEnd { get { return Color.FromArgb(28, 30, 36); } }
        public override Color MenuBorder { get { return Color.FromArgb(20, 20, 25); } }
        public override Color MenuItemBorder { get { return Color.Transparent; } }
        public override Color MenuItemSelected { get { return Color.FromArgb(50, 55, 65); } }
        public override Color MenuItemSelectedGradientBegin { get { return Color.FromArgb(50, 55, 65); } }
        public override Color MenuItemSelectedGradientEnd { get { return Color.FromArgb(50, 55, 65); } }
        public override Color MenuItemPressedGradientBegin { get { return Color.FromArgb(40, 45, 50); } }
        public override Color MenuItemPressedGradientEnd { get { return Color.FromArgb(40, 45, 50); } }
    }
}
