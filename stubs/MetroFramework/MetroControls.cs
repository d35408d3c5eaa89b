// Replacement for the controls of the MetroFramework WinForms library (MetroFramework.dll), which
// no package registry serves. Each is the WinForms control it extends plus only the members the
// program calls: the Metro colours (Style, Theme, UseCustom*Color) and the Metro font sizes.
using System.Drawing;
using System.Windows.Forms;
using MetroFramework.Drawing;
using MetroFramework.Interfaces;

namespace MetroFramework.Controls
{
    /// <summary>
    /// Clickable tile: a flat button filled with its Style colour (or BackColor when
    /// UseCustomBackColor), with TileImage at TileImageAlign when UseTileImage, and its text at
    /// TextAlign in the TileTextFontSize/Weight font, white unless UseCustomForeColor.
    /// </summary>
    public class MetroTile : Button, IMetroControl
    {
        private MetroColorStyle style = MetroColorStyle.Blue;
        private MetroThemeStyle theme = MetroThemeStyle.Light;
        private Image tileImage;
        private ContentAlignment tileImageAlign = ContentAlignment.TopLeft;
        private MetroTileTextSize tileTextFontSize = MetroTileTextSize.Medium;
        private MetroTileTextWeight tileTextFontWeight = MetroTileTextWeight.Regular;
        private bool useTileImage, useCustomBackColor, useCustomForeColor, pressed;
        private Control activeControl;

        public MetroTile()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.SupportsTransparentBackColor, true);
            TextAlign = ContentAlignment.BottomLeft;
        }

        public MetroColorStyle Style { get => style; set => MetroPaint.Set(this, ref style, value); }
        public MetroThemeStyle Theme { get => theme; set => MetroPaint.Set(this, ref theme, value); }
        public Image TileImage { get => tileImage; set => MetroPaint.Set(this, ref tileImage, value); }
        public ContentAlignment TileImageAlign { get => tileImageAlign; set => MetroPaint.Set(this, ref tileImageAlign, value); }
        public bool UseTileImage { get => useTileImage; set => MetroPaint.Set(this, ref useTileImage, value); }
        public MetroTileTextSize TileTextFontSize { get => tileTextFontSize; set => MetroPaint.Set(this, ref tileTextFontSize, value); }
        public MetroTileTextWeight TileTextFontWeight { get => tileTextFontWeight; set => MetroPaint.Set(this, ref tileTextFontWeight, value); }
        public bool UseCustomBackColor { get => useCustomBackColor; set => MetroPaint.Set(this, ref useCustomBackColor, value); }
        public bool UseCustomForeColor { get => useCustomForeColor; set => MetroPaint.Set(this, ref useCustomForeColor, value); }
        /// <summary>A tile is always drawn in its style colour; kept for the designer code that sets it.</summary>
        public bool UseStyleColors { get; set; }
        public bool UseSelectable { get => GetStyle(ControlStyles.Selectable); set => SetStyle(ControlStyles.Selectable, value); }

        /// <summary>A control shown inside the tile (null for none).</summary>
        public Control ActiveControl
        {
            get => activeControl;
            set
            {
                if (activeControl != null) Controls.Remove(activeControl);
                activeControl = value;
                if (value != null) Controls.Add(value);
            }
        }

        protected override void OnMouseDown(MouseEventArgs e) { pressed = true; Invalidate(); base.OnMouseDown(e); }
        protected override void OnMouseUp(MouseEventArgs e) { pressed = false; Invalidate(); base.OnMouseUp(e); }

        protected override void OnPaint(PaintEventArgs e)
        {
            Color back = !Enabled ? MetroPaint.DisabledBack : useCustomBackColor ? BackColor : MetroPaint.StyleColor(style);
            Color fore = !Enabled ? MetroPaint.DisabledFore : useCustomForeColor ? ForeColor : Color.White;
            if (pressed && back.A == 255) back = ControlPaint.Dark(back, 0.1f);
            using (var b = new SolidBrush(back))
                e.Graphics.FillRectangle(b, ClientRectangle);
            if (useTileImage && tileImage != null)
                e.Graphics.DrawImage(tileImage, MetroPaint.Align(ClientRectangle, tileImage.Size, tileImageAlign, 5));
            TextRenderer.DrawText(e.Graphics, Text, MetroPaint.GetFont((int)tileTextFontSize, tileTextFontWeight),
                Rectangle.Inflate(ClientRectangle, -5, -5), fore, MetroPaint.TextFlags(TextAlign));
            if (Focused && ShowFocusCues)
                ControlPaint.DrawBorder(e.Graphics, ClientRectangle, ControlPaint.Dark(back, 0.3f), ButtonBorderStyle.Solid);
        }
    }

    /// <summary>
    /// Flat button in the theme's button colour, turning to its Style colour while hovered or
    /// pressed, or always when UseStyleColors; BackColor is used instead when UseCustomBackColor.
    /// </summary>
    public class MetroButton : Button, IMetroControl
    {
        private MetroColorStyle style = MetroColorStyle.Blue;
        private MetroThemeStyle theme = MetroThemeStyle.Light;
        private bool displayFocus, useCustomBackColor, useStyleColors, hot;

        public MetroButton()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.SupportsTransparentBackColor, true);
        }

        public MetroColorStyle Style { get => style; set => MetroPaint.Set(this, ref style, value); }
        public MetroThemeStyle Theme { get => theme; set => MetroPaint.Set(this, ref theme, value); }
        public bool DisplayFocus { get => displayFocus; set => MetroPaint.Set(this, ref displayFocus, value); }
        public bool UseCustomBackColor { get => useCustomBackColor; set => MetroPaint.Set(this, ref useCustomBackColor, value); }
        public bool UseStyleColors { get => useStyleColors; set => MetroPaint.Set(this, ref useStyleColors, value); }
        public bool UseSelectable { get => GetStyle(ControlStyles.Selectable); set => SetStyle(ControlStyles.Selectable, value); }

        protected override void OnMouseEnter(System.EventArgs e) { hot = true; Invalidate(); base.OnMouseEnter(e); }
        protected override void OnMouseLeave(System.EventArgs e) { hot = false; Invalidate(); base.OnMouseLeave(e); }

        protected override void OnPaint(PaintEventArgs e)
        {
            bool accent = hot || useStyleColors;
            Color back = !Enabled ? MetroPaint.DisabledBack : useCustomBackColor ? BackColor : accent ? MetroPaint.StyleColor(style) : MetroPaint.ButtonColor(theme);
            Color fore = !Enabled ? MetroPaint.DisabledFore : accent && !useCustomBackColor ? Color.White : MetroPaint.ForeColor(theme);
            using (var b = new SolidBrush(back))
                e.Graphics.FillRectangle(b, ClientRectangle);
            ControlPaint.DrawBorder(e.Graphics, ClientRectangle, MetroPaint.BorderColor(theme), ButtonBorderStyle.Solid);
            if (Image != null)
                e.Graphics.DrawImage(Image, MetroPaint.Align(ClientRectangle, Image.Size, ImageAlign, 0));
            TextRenderer.DrawText(e.Graphics, Text, MetroPaint.GetFont(11, MetroLabelWeight.Bold), ClientRectangle, fore,
                TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
            if (displayFocus && Focused)
                ControlPaint.DrawFocusRectangle(e.Graphics, Rectangle.Inflate(ClientRectangle, -2, -2));
        }
    }

    /// <summary>
    /// Text box in the Metro font, showing WaterMark (WaterMarkFont, WaterMarkColor) while empty
    /// and unfocused, with an extra CustomButton (hidden unless made visible) inside it.
    /// </summary>
    public class MetroTextBox : TextBox, IMetroControl
    {
        private MetroColorStyle style = MetroColorStyle.Blue;
        private MetroThemeStyle theme = MetroThemeStyle.Light;
        private MetroTextBoxSize fontSize = MetroTextBoxSize.Small;
        private MetroTextBoxWeight fontWeight = MetroTextBoxWeight.Regular;
        private string waterMark = "";
        private Color waterMarkColor = Color.FromArgb(109, 109, 109);
        private Font waterMarkFont;

        /// <summary>
        /// This box is itself a WinForms TextBox, whereas the MetroFramework text box is a control
        /// that hosts an inner text box, so TextBox members are reached directly here.
        /// </summary>
        public MetroTextBox()
        {
            CustomButton = new MetroButton { Visible = false, Size = new Size(25, 25) };
            Controls.Add(CustomButton);
            Font = MetroPaint.GetFont((int)fontSize, fontWeight);
        }

        public MetroButton CustomButton { get; }

        /// <summary>The accent colour, which the custom button takes on.</summary>
        public MetroColorStyle Style { get => style; set { style = value; CustomButton.Style = value; } }

        public MetroThemeStyle Theme
        {
            get => theme;
            set
            {
                theme = value;
                BackColor = MetroPaint.BackColor(value);
                ForeColor = MetroPaint.ForeColor(value);
                CustomButton.Theme = value;
            }
        }

        public MetroTextBoxSize FontSize { get => fontSize; set { fontSize = value; Font = MetroPaint.GetFont((int)value, fontWeight); } }
        public MetroTextBoxWeight FontWeight { get => fontWeight; set { fontWeight = value; Font = MetroPaint.GetFont((int)fontSize, value); } }
        public string WaterMark { get => waterMark; set => MetroPaint.Set(this, ref waterMark, value ?? ""); }
        public Color WaterMarkColor { get => waterMarkColor; set => MetroPaint.Set(this, ref waterMarkColor, value); }
        public Font WaterMarkFont { get => waterMarkFont ?? Font; set => MetroPaint.Set(this, ref waterMarkFont, value); }
        public bool UseSelectable { get => GetStyle(ControlStyles.Selectable); set => SetStyle(ControlStyles.Selectable, value); }

        protected override void OnTextChanged(System.EventArgs e) { base.OnTextChanged(e); Invalidate(); }
        protected override void OnGotFocus(System.EventArgs e) { base.OnGotFocus(e); Invalidate(); }
        protected override void OnLostFocus(System.EventArgs e) { base.OnLostFocus(e); Invalidate(); }

        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);
            if (m.Msg == 0x000F && TextLength == 0) // WM_PAINT
                MetroPaint.DrawCue(this, waterMark, WaterMarkFont, waterMarkColor, 0);
        }
    }

    /// <summary>Label in the Metro font (FontSize, FontWeight) and the theme's text colour unless UseCustomForeColor.</summary>
    public class MetroLabel : Label, IMetroControl
    {
        private MetroThemeStyle theme = MetroThemeStyle.Light;
        private MetroLabelSize fontSize = MetroLabelSize.Medium;
        private MetroLabelWeight fontWeight = MetroLabelWeight.Light;
        private bool useCustomForeColor, wrapToLine;

        public MetroLabel() { Font = MetroPaint.GetFont((int)fontSize, fontWeight); }

        public MetroThemeStyle Theme { get => theme; set => MetroPaint.Set(this, ref theme, value); }
        public MetroLabelSize FontSize { get => fontSize; set { fontSize = value; Font = MetroPaint.GetFont((int)value, fontWeight); } }
        public MetroLabelWeight FontWeight { get => fontWeight; set { fontWeight = value; Font = MetroPaint.GetFont((int)fontSize, value); } }
        public bool UseCustomForeColor { get => useCustomForeColor; set => MetroPaint.Set(this, ref useCustomForeColor, value); }

        public override Color ForeColor
        {
            get => useCustomForeColor ? base.ForeColor : MetroPaint.ForeColor(theme);
            set => base.ForeColor = value;
        }

        /// <summary>When set, an auto-sized label keeps its width and grows downwards to wrap its text.</summary>
        public bool WrapToLine { get => wrapToLine; set { wrapToLine = value; PerformLayout(); } }

        public override Size GetPreferredSize(Size proposedSize)
        {
            if (!wrapToLine || Width <= 0) return base.GetPreferredSize(proposedSize);
            Size text = TextRenderer.MeasureText(Text, Font, new Size(Width, int.MaxValue), TextFormatFlags.WordBreak);
            return new Size(Width, text.Height + Padding.Vertical);
        }
    }

    /// <summary>Combo box in the Metro font that shows PromptText while nothing is chosen.</summary>
    public class MetroComboBox : ComboBox
    {
        private MetroComboBoxSize fontSize = MetroComboBoxSize.Medium;
        private string promptText = "";

        /// <summary>
        /// The box, its arrow and its list are drawn by the system here, whereas the MetroFramework
        /// combo box paints them itself in theme colours.
        /// </summary>
        public MetroComboBox() { Font = MetroPaint.GetFont((int)fontSize, MetroLabelWeight.Regular); }

        public MetroComboBoxSize FontSize { get => fontSize; set { fontSize = value; Font = MetroPaint.GetFont((int)value, MetroLabelWeight.Regular); } }
        public string PromptText { get => promptText; set => MetroPaint.Set(this, ref promptText, value ?? ""); }
        public bool UseSelectable { get => GetStyle(ControlStyles.Selectable); set => SetStyle(ControlStyles.Selectable, value); }

        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);
            if (m.Msg == 0x000F && SelectedIndex < 0 && string.IsNullOrEmpty(Text)) // WM_PAINT
                MetroPaint.DrawCue(this, promptText, Font, MetroPaint.DisabledFore, SystemInformation.VerticalScrollBarWidth);
        }
    }

    /// <summary>Radio button in the Metro font and the theme's colours unless UseCustomBack/ForeColor.</summary>
    public class MetroRadioButton : RadioButton, IMetroControl
    {
        private MetroThemeStyle theme = MetroThemeStyle.Light;
        private MetroCheckBoxSize fontSize = MetroCheckBoxSize.Small;
        private MetroCheckBoxWeight fontWeight = MetroCheckBoxWeight.Regular;
        private bool useCustomBackColor, useCustomForeColor;

        public MetroRadioButton() { Font = MetroPaint.GetFont((int)fontSize, fontWeight); }

        /// <summary>Accent colour; the system-drawn check mark keeps its own colour.</summary>
        public MetroColorStyle Style { get; set; } = MetroColorStyle.Blue;
        public MetroThemeStyle Theme { get => theme; set => MetroPaint.Set(this, ref theme, value); }
        public MetroCheckBoxSize FontSize { get => fontSize; set { fontSize = value; Font = MetroPaint.GetFont((int)value, fontWeight); } }
        public MetroCheckBoxWeight FontWeight { get => fontWeight; set { fontWeight = value; Font = MetroPaint.GetFont((int)fontSize, value); } }
        public bool UseCustomBackColor { get => useCustomBackColor; set => MetroPaint.Set(this, ref useCustomBackColor, value); }
        public bool UseCustomForeColor { get => useCustomForeColor; set => MetroPaint.Set(this, ref useCustomForeColor, value); }
        public bool UseSelectable { get => GetStyle(ControlStyles.Selectable); set => SetStyle(ControlStyles.Selectable, value); }

        public override Color BackColor { get => useCustomBackColor ? base.BackColor : MetroPaint.BackColor(theme); set => base.BackColor = value; }
        public override Color ForeColor { get => useCustomForeColor ? base.ForeColor : MetroPaint.ForeColor(theme); set => base.ForeColor = value; }
    }

    /// <summary>Check box in the Metro font and the theme's text colour.</summary>
    public class MetroCheckBox : CheckBox, IMetroControl
    {
        private MetroThemeStyle theme = MetroThemeStyle.Light;
        private MetroCheckBoxSize fontSize = MetroCheckBoxSize.Small;
        private MetroCheckBoxWeight fontWeight = MetroCheckBoxWeight.Regular;

        public MetroCheckBox() { Font = MetroPaint.GetFont((int)fontSize, fontWeight); }

        public MetroThemeStyle Theme { get => theme; set => MetroPaint.Set(this, ref theme, value); }
        public MetroCheckBoxSize FontSize { get => fontSize; set { fontSize = value; Font = MetroPaint.GetFont((int)value, fontWeight); } }
        public MetroCheckBoxWeight FontWeight { get => fontWeight; set { fontWeight = value; Font = MetroPaint.GetFont((int)fontSize, value); } }
        public bool UseSelectable { get => GetStyle(ControlStyles.Selectable); set => SetStyle(ControlStyles.Selectable, value); }

        /// <summary>
        /// The box and its check mark are drawn by the system here, not in an accent colour as on
        /// the MetroFramework check box.
        /// </summary>
        public override Color ForeColor { get => MetroPaint.ForeColor(theme); set => base.ForeColor = value; }
    }

    /// <summary>
    /// Data grid: without UseCustomBackColor/UseCustomForeColor it takes the light theme's
    /// colours; UseStyleColors gives the column headers and the selection the accent colour.
    /// </summary>
    public class MetroGrid : DataGridView
    {
        private bool useCustomBackColor, useCustomForeColor, useStyleColors;

        public MetroGrid() { ApplyColors(); }

        public bool UseCustomBackColor { get => useCustomBackColor; set { useCustomBackColor = value; ApplyColors(); } }
        public bool UseCustomForeColor { get => useCustomForeColor; set { useCustomForeColor = value; ApplyColors(); } }
        public bool UseStyleColors { get => useStyleColors; set { useStyleColors = value; ApplyColors(); } }

        /// <summary>
        /// Background, cell text, header and selection colours always come from the light theme and
        /// the blue style here, whereas the MetroFramework grid has Style and Theme properties and
        /// takes its colours from them.
        /// </summary>
        private void ApplyColors()
        {
            if (!useCustomBackColor) BackgroundColor = MetroPaint.BackColor(MetroThemeStyle.Light);
            if (!useCustomForeColor) DefaultCellStyle.ForeColor = MetroPaint.ForeColor(MetroThemeStyle.Light);
            if (useStyleColors)
            {
                EnableHeadersVisualStyles = false;
                ColumnHeadersDefaultCellStyle.BackColor = MetroPaint.StyleColor(MetroColorStyle.Blue);
                DefaultCellStyle.SelectionBackColor = MetroPaint.StyleColor(MetroColorStyle.Blue);
            }
        }
    }

    /// <summary>
    /// Panel with the light theme's background unless UseCustomBackColor; the scroll-bar settings
    /// of the Metro panel are kept, the system scroll bars are shown.
    /// </summary>
    public class MetroPanel : Panel
    {
        private bool useCustomBackColor;

        public bool UseCustomBackColor { get => useCustomBackColor; set => MetroPaint.Set(this, ref useCustomBackColor, value); }
        public override Color BackColor { get => useCustomBackColor ? base.BackColor : MetroPaint.BackColor(MetroThemeStyle.Light); set => base.BackColor = value; }
        public bool HorizontalScrollbarBarColor { get; set; } = true;
        public bool HorizontalScrollbarHighlightOnWheel { get; set; }
        public int HorizontalScrollbarSize { get; set; } = 10;
        public bool VerticalScrollbarBarColor { get; set; } = true;
        public bool VerticalScrollbarHighlightOnWheel { get; set; }
        public int VerticalScrollbarSize { get; set; } = 10;
    }

    /// <summary>Tab page; the scroll-bar settings of the Metro tab page are kept, the system scroll bars are shown.</summary>
    public class MetroTabPage : TabPage
    {
        public bool HorizontalScrollbarBarColor { get; set; } = true;
        public bool HorizontalScrollbarHighlightOnWheel { get; set; }
        public int HorizontalScrollbarSize { get; set; } = 10;
        public bool VerticalScrollbarBarColor { get; set; } = true;
        public bool VerticalScrollbarHighlightOnWheel { get; set; }
        public int VerticalScrollbarSize { get; set; } = 10;
    }

    /// <summary>Tab control that draws its tabs itself: the theme's colours, the chosen tab underlined in the Style colour.</summary>
    public class MetroTabControl : TabControl, IMetroControl
    {
        private MetroColorStyle style = MetroColorStyle.Blue;
        private MetroThemeStyle theme = MetroThemeStyle.Light;
        private MetroTabControlSize fontSize = MetroTabControlSize.Medium;

        public MetroTabControl()
        {
            DrawMode = TabDrawMode.OwnerDrawFixed;
            Font = MetroPaint.GetFont((int)fontSize, MetroLabelWeight.Light);
        }

        public MetroColorStyle Style { get => style; set => MetroPaint.Set(this, ref style, value); }
        public MetroThemeStyle Theme { get => theme; set => MetroPaint.Set(this, ref theme, value); }
        public MetroTabControlSize FontSize { get => fontSize; set { fontSize = value; Font = MetroPaint.GetFont((int)value, MetroLabelWeight.Light); } }
        public bool UseSelectable { get => GetStyle(ControlStyles.Selectable); set => SetStyle(ControlStyles.Selectable, value); }

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            Rectangle r = GetTabRect(e.Index);
            bool selected = e.Index == SelectedIndex;
            using (var b = new SolidBrush(MetroPaint.BackColor(theme)))
                e.Graphics.FillRectangle(b, r);
            TextRenderer.DrawText(e.Graphics, TabPages[e.Index].Text, Font, r, selected ? MetroPaint.StyleColor(style) : MetroPaint.ForeColor(theme),
                TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
            if (selected)
                using (var b = new SolidBrush(MetroPaint.StyleColor(style)))
                    e.Graphics.FillRectangle(b, r.Left, r.Bottom - 3, r.Width, 3);
            base.OnDrawItem(e);
        }
    }

    /// <summary>Progress bar; ProgressBarStyle chooses blocks, continuous or marquee, Theme its background.</summary>
    public class MetroProgressBar : ProgressBar, IMetroControl
    {
        private MetroThemeStyle theme = MetroThemeStyle.Light;

        /// <summary>
        /// Style here is the inherited WinForms ProgressBarStyle, which this property only
        /// forwards, and the bar is drawn by the system. On the MetroFramework progress bar, Style
        /// is a MetroColorStyle and the bar is painted in that accent colour.
        /// </summary>
        public ProgressBarStyle ProgressBarStyle { get => Style; set => Style = value; }
        public MetroThemeStyle Theme { get => theme; set { theme = value; BackColor = MetroPaint.BackColor(value); } }
    }
}
