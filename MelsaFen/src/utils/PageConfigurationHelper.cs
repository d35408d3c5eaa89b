/*
 * Applies shared window setup to forms: icon, auto-maximize for large forms, theme colors and,
 * when the stored language is "AR", right-to-left mirroring of the layout. The language is read
 * once, in the static constructor, from the LANGUAGE setting and stays "TR" when the setting is
 * empty or the database call fails. The other helpers draw circular title buttons and clip buttons
 * to rounded regions, recursing through nested containers.
 */
using MetroFramework.Forms;
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Windows.Forms;
using MelsaFen.Props;

namespace MelsaFen.utils
{
    public class PageConfigurationHelper
    {

        /// <summary>
        /// Created once in the static constructor and kept for the life of the process.
        /// </summary>
        static DBOperations dbo;
        static string choosenLanguage = "TR";
        /// <summary>
        /// Matched against GetType().Name exactly, so only these type names are walked into during
        /// mirroring; a subclass with another name is not.
        /// </summary>
        static ArrayList RTLControls = new ArrayList() { "Panel", "GroupBox", "MetroPanel" };
        
        /// <summary>
        /// Runs once, before the first static member is used. Any error is swallowed, which leaves
        /// the default language in place.
        /// </summary>
        static PageConfigurationHelper()
        {
            try
            {
                dbo = new DBOperations();
                string lang = dbo.GetSetting("LANGUAGE");
                if (!string.IsNullOrEmpty(lang))
                {
                    choosenLanguage = lang;
                }
            }
            catch
            {
                // Veritabanı hatalarını yoksay.
            }
        }

        /// <summary>
        /// Each step runs on its own: icon and theme errors are swallowed so they cannot stop the
        /// form from opening.
        /// </summary>
        public static void SetDefaultConfigs(Form page, bool addMacButtons = true, bool allowAutoMaximize = true)
        {

            #region Default Configs

            try
            {
                // Falls back to MelsaFen.ico in the startup folder; if neither file exists, the
                // form keeps its current icon.
                string iconPath = AppIconFile.GetPath();
                if (!System.IO.File.Exists(iconPath))
                {
                    iconPath = System.IO.Path.Combine(System.Windows.Forms.Application.StartupPath, "MelsaFen.ico");
                }
                if (System.IO.File.Exists(iconPath))
                {
                    page.Icon = new System.Drawing.Icon(iconPath);
                }
            }
            catch { }

            // Uses the form's current size, so an 800×600 form stays normal while a 1024×768 form
            // opens maximized.
            if (allowAutoMaximize && page.Width >= 1024 && page.Height >= 600)
            {
                page.WindowState = FormWindowState.Maximized;
            }

            // Tema uygulaması

            try
            {
                // Metro forms get the full theme. Other forms get a dark or system background and
                // then the panel-level theme.
                if (page is MetroFramework.Forms.MetroForm themeForm)
                {
                    ThemeHelper.ApplyTheme(themeForm);
                }
                else
                {
                    page.BackColor = ThemeHelper.IsDark ? ThemeHelper.DarkBackground : SystemColors.Control;
                    ThemeHelper.ApplyToPanel(page);
                }
            }
            catch { }

            // RightToLeft configures
            if (choosenLanguage == "AR")
            {
                // Sets right-to-left on the form itself. Only top-level children whose type name
                // is in RTLControls are then mirrored recursively; other direct children keep
                // their positions here.
                page.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
                page.RightToLeftLayout = true;

                foreach (Control item in page.Controls)
                {
                    if (RTLControls.IndexOf(item.GetType().Name) > -1)
                    {
                        RightToLeftLayoutPanel(item);
                    }
                }
            }

            #endregion

        }


        /// <summary>
        /// Places three 16px circles right to left at form.Width minus 30, 55 and 80, with y = 8.
        /// The anchor keeps them at the top-right when the form resizes. The width is read at call
        /// time, so call this after the form's size is set. BringToFront keeps them above controls
        /// that were added earlier.
        /// </summary>
        public static void AddMacStyleButtons(Form form)
        {
            // Kırmızı Çarpı Butonu (Kapatma)
            Button closeButton = CreateCircularButton(Color.Red, (s, e) => form.Close());
            closeButton.Location = new Point(form.Width - 30, 8);
            closeButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            form.Controls.Add(closeButton);
            closeButton.BringToFront();

            // Yeşil Maximize Butonu
            Button maximizeButton = CreateCircularButton(Color.Green, (s, e) =>
            {
                // Toggles between maximized and normal on each click.
                if (form.WindowState == FormWindowState.Maximized)
                    form.WindowState = FormWindowState.Normal;
                else
                    form.WindowState = FormWindowState.Maximized;
            });
            maximizeButton.Location = new Point(form.Width - 55, 8);
            maximizeButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            form.Controls.Add(maximizeButton);
            maximizeButton.BringToFront();

            // Mavi Minimize Butonu
            Button minimizeButton = CreateCircularButton(Color.Blue, (s, e) =>
            {
                form.WindowState = FormWindowState.Minimized;
            });
            minimizeButton.Location = new Point(form.Width - 80, 8);
            minimizeButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            form.Controls.Add(minimizeButton);
            minimizeButton.BringToFront();
        }

        // Daire şeklinde buton oluştur
        static Button CreateCircularButton(Color color, EventHandler action)
        {
            // The flat style with no border leaves only the back color, and the elliptical Region
            // below clips both painting and clicks to the circle.
            Button button = new Button
            {
                Size = new Size(16, 16),
                BackColor = color,
                FlatStyle = FlatStyle.Flat,
                FlatAppearance = { BorderSize = 0 },
                Text = "",
                Cursor = Cursors.Hand
            };
            button.Click += action;

            // Yuvarlak buton yapma
            GraphicsPath path = new GraphicsPath();
            path.AddEllipse(0, 0, 16, 16);
            button.Region = new Region(path);

            return button;
        }

        #region round metodlari

        // Kontrole yuvarlak köşeli bölge uygular
        public static void RoundRegion(Control control, int radius)
        {
            // Builds a path from four quarter arcs of diameter 2×radius, clockwise from the
            // top-left corner. For 100×40 with radius 10, the arcs sit at (0,0), (80,0), (80,20)
            // and (0,20), each 20×20. The region uses the current size, so call this after the
            // control is sized. A radius of 0 gives a plain rectangle.
            Rectangle r = new Rectangle(0, 0, control.Width, control.Height);
            int d = radius * 2;
            Size size = new Size(d, d);
            Rectangle arc = new Rectangle(r.Location, size);
            GraphicsPath path = new GraphicsPath();
            
            if (radius == 0)
            {
                control.Region = new Region(r);
                return;
            }

            path.AddArc(arc, 180, 90);
            arc.X = r.Right - d;
            path.AddArc(arc, 270, 90);
            arc.Y = r.Bottom - d;
            path.AddArc(arc, 0, 90);
            arc.X = r.Left;
            path.AddArc(arc, 90, 90);
            path.CloseFigure();
            
            control.Region = new Region(path);
        }

        public static void RecursiveRoundButtons(Control parent, int radius = 10)
        {
            foreach (Control control in parent.Controls)
            {
                // Only Button, MetroButton and MetroTile controls larger than 25px in both
                // dimensions are rounded; smaller ones keep square corners.
                if ((control is Button || control is MetroFramework.Controls.MetroButton || control is MetroFramework.Controls.MetroTile) && control.Width > 25 && control.Height > 25)
                {
                    RoundRegion(control, radius);
                } 
                // Recurses into any control with children, so buttons nested in panels are also
                // reached.
                if (control.HasChildren) RecursiveRoundButtons(control, radius);
            }
        }
        #endregion

        /// <summary>
        /// Mirrors children of containers named in RTLControls first, then mirrors each child
        /// inside its parent with x = parentWidth − childWidth − x. For example, a 100px child at x
        /// = 20 in a 400px parent moves to x = 280. A child that throws while being updated is
        /// skipped and the loop goes on.
        /// </summary>
        public static void RightToLeftLayoutPanel(Control control)
        {
            foreach (Control item in control.Controls)
            {
                if (RTLControls.IndexOf(item.GetType().Name) > -1)
                {
                    RightToLeftLayoutPanel(item);
                }

                try
                {
                    item.RightToLeft = RightToLeft.Yes;
                    item.Location = new Point(control.Size.Width - item.Size.Width - item.Location.X, item.Location.Y);
                }
                catch
                {
                    // Kontrol eklenemediyse pas geç.
                }
            }
        }

    }
}
