// Replacement for the MetroFramework WinForms library (MetroFramework.dll), which no package
// registry serves. Written from the program's calls only: the enums it names, the colours and
// fonts the controls draw with, and the small shared pieces the controls and MetroForm use.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using MetroFramework.Interfaces;

namespace MetroFramework
{
    /// <summary>Accent colour of a control or form (see MetroPaint.StyleColor).</summary>
    public enum MetroColorStyle { Blue, Green, Red, Teal, White, Orange }

    /// <summary>Light or dark background for forms and controls.</summary>
    public enum MetroThemeStyle { Light, Dark }

    // The size enums carry their text height in pixels as their value.
    public enum MetroTileTextSize { Small = 12, Medium = 14, Tall = 18 }
    public enum MetroLabelSize { Small = 12, Medium = 14, Tall = 18 }
    public enum MetroTextBoxSize { Small = 12, Medium = 14, Tall = 18 }
    public enum MetroCheckBoxSize { Small = 12, Medium = 14 }
    public enum MetroComboBoxSize { Medium = 14, Tall = 18 }
    public enum MetroTabControlSize { Medium = 14, Tall = 18 }

    public enum MetroTileTextWeight { Regular, Bold }
    public enum MetroLabelWeight { Light, Regular, Bold }
    public enum MetroTextBoxWeight { Regular, Bold }
    public enum MetroCheckBoxWeight { Light, Regular, Bold }
}

namespace MetroFramework.Interfaces
{
    /// <summary>A control that follows a light or dark theme.</summary>
    public interface IMetroControl
    {
        MetroThemeStyle Theme { get; set; }
    }
}

namespace MetroFramework.Components
{
    /// <summary>Hands a form's theme on to every themed control under it.</summary>
    public static class MetroStyleManager
    {
        public static void ApplyTheme(Control root, MetroThemeStyle theme)
        {
            foreach (Control c in root.Controls)
            {
                if (c is IMetroControl m) m.Theme = theme;
                ApplyTheme(c, theme);
            }
        }
    }
}

namespace MetroFramework.Drawing
{
    /// <summary>Colours, fonts and layout helpers shared by the Metro controls.</summary>
    public static class MetroPaint
    {
        private static readonly Dictionary<string, Font> fonts = new Dictionary<string, Font>();

        public static Color StyleColor(MetroColorStyle style)
        {
            switch (style)
            {
                case MetroColorStyle.Green: return Color.FromArgb(0, 177, 89);
                case MetroColorStyle.Red: return Color.FromArgb(209, 17, 65);
                case MetroColorStyle.Teal: return Color.FromArgb(0, 170, 173);
                case MetroColorStyle.White: return Color.White;
                case MetroColorStyle.Orange: return Color.FromArgb(243, 119, 53);
                default: return Color.FromArgb(0, 174, 219);
            }
        }

        public static Color BackColor(MetroThemeStyle theme) => theme == MetroThemeStyle.Dark ? Color.FromArgb(17, 17, 17) : Color.White;
        public static Color ForeColor(MetroThemeStyle theme) => theme == MetroThemeStyle.Dark ? Color.FromArgb(220, 220, 220) : Color.FromArgb(17, 17, 17);
        public static Color ButtonColor(MetroThemeStyle theme) => theme == MetroThemeStyle.Dark ? Color.FromArgb(51, 51, 51) : Color.FromArgb(238, 238, 238);
        public static Color BorderColor(MetroThemeStyle theme) => theme == MetroThemeStyle.Dark ? Color.FromArgb(85, 85, 85) : Color.FromArgb(153, 153, 153);
        public static readonly Color DisabledBack = Color.FromArgb(204, 204, 204);
        public static readonly Color DisabledFore = Color.FromArgb(136, 136, 136);

        /// <summary>Segoe UI at the given pixel height; the weight is Light, Regular or Bold.</summary>
        public static Font GetFont(int pixels, object weight)
        {
            string key = pixels + "/" + weight;
            lock (fonts)
            {
                if (!fonts.TryGetValue(key, out Font f))
                {
                    string w = weight.ToString();
                    f = new Font(w == "Light" ? "Segoe UI Light" : "Segoe UI", pixels, w == "Bold" ? FontStyle.Bold : FontStyle.Regular, GraphicsUnit.Pixel);
                    fonts[key] = f;
                }
                return f;
            }
        }

        /// <summary>Stores a property value and repaints the control.</summary>
        public static void Set<T>(Control control, ref T field, T value)
        {
            field = value;
            control.Invalidate();
        }

        public static TextFormatFlags TextFlags(ContentAlignment align)
        {
            int a = (int)align;
            TextFormatFlags f = TextFormatFlags.WordBreak | TextFormatFlags.EndEllipsis;
            f |= (a & 0x007) != 0 ? TextFormatFlags.Top : (a & 0x070) != 0 ? TextFormatFlags.VerticalCenter : TextFormatFlags.Bottom;
            f |= (a & 0x111) != 0 ? TextFormatFlags.Left : (a & 0x222) != 0 ? TextFormatFlags.HorizontalCenter : TextFormatFlags.Right;
            return f;
        }

        /// <summary>Places an item of the given size inside bounds (less a margin) by alignment.</summary>
        public static Rectangle Align(Rectangle bounds, Size size, ContentAlignment align, int margin)
        {
            bounds.Inflate(-margin, -margin);
            int a = (int)align;
            int x = (a & 0x111) != 0 ? bounds.Left : (a & 0x222) != 0 ? bounds.Left + (bounds.Width - size.Width) / 2 : bounds.Right - size.Width;
            int y = (a & 0x007) != 0 ? bounds.Top : (a & 0x070) != 0 ? bounds.Top + (bounds.Height - size.Height) / 2 : bounds.Bottom - size.Height;
            return new Rectangle(new Point(x, y), size);
        }

        /// <summary>
        /// Draws a grey hint (watermark or prompt) over an empty, unfocused edit control, after its
        /// own painting; rightInset keeps it clear of a drop-down arrow.
        /// </summary>
        public static void DrawCue(Control control, string text, Font font, Color color, int rightInset)
        {
            if (string.IsNullOrEmpty(text) || control.Focused) return;
            using (Graphics g = control.CreateGraphics())
            {
                Rectangle r = control.ClientRectangle;
                r.Width -= rightInset;
                TextRenderer.DrawText(g, text, font, r, color, TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
            }
        }
    }
}
