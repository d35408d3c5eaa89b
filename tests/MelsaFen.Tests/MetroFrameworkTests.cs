using System.Drawing;
using System.Windows.Forms;
using MetroFramework;
using MetroFramework.Controls;
using MetroFramework.Forms;
using Xunit;

namespace MelsaFen.Tests
{
    /// <summary>MetroFramework stand-in (stubs/MetroFramework); needs the display xvfb-run gives.</summary>
    public class MetroFrameworkTests
    {
        [Fact]
        public void MetroTile_OnMetroForm_ClicksAndDrawsInItsStyleColour()
        {
            using (var form = new MetroForm { Text = "Kaydet?", Resizable = false, Movable = false, Size = new Size(300, 150) })
            {
                var tile = new MetroTile { Text = "Kaydet", Style = MetroColorStyle.Green, DialogResult = DialogResult.OK, Location = new Point(20, 60), Size = new Size(90, 45) };
                int clicks = 0;
                tile.Click += (s, e) => clicks++;
                form.Controls.Add(tile);
                form.Show();

                tile.PerformClick();

                Assert.Equal(1, clicks);
                Assert.Equal(DialogResult.OK, form.DialogResult);
                using (var bmp = new Bitmap(tile.Width, tile.Height))
                {
                    tile.DrawToBitmap(bmp, new Rectangle(Point.Empty, tile.Size));
                    Assert.Equal(Color.FromArgb(0, 177, 89).ToArgb(), bmp.GetPixel(3, 3).ToArgb());
                }
            }
        }
    }
}
