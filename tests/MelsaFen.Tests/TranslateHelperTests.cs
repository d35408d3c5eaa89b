/*
 * Tests the language switch: Restart saves LANGUAGE and renames the barcode scale unit, then
 * reruns the static constructors of TranslateHelper and PageConfigurationHelper so that they read
 * the new setting. Each test builds a fresh form with Page, translates or lays it out, and checks
 * texts, menu items, right-to-left layout and the unit name. Dispose switches back to TR after
 * every test, so other tests on the shared database start in Turkish.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using MelsaFen.utils;
using Xunit;

namespace MelsaFen.Tests
{
    /// <summary>
    /// The language window's save (LANGUAGE + ChangeUnitName), then the restart: TranslateHelper and
    /// PageConfigurationHelper read LANGUAGE once, in their static constructors, which are run again here.
    /// </summary>
    [Collection("StockDatabase")]
    public class TranslateHelperTests : IClassFixture<FreshStockDatabase>, IDisposable
    {
        private readonly DBOperations _db = new DBOperations();

        /// <summary>
        /// When the database already holds seven or more units, the loop adds nothing.
        /// </summary>
        public TranslateHelperTests(FreshStockDatabase fx)
        {
            // Unit 7 is the barcode scale unit ChangeUnitName renames.
            for (int i = _db.GetAllUnits().Count + 1; i <= 7; i++) _db.AddUnit(i < 7 ? "BIRIM" + i : "BARKODLUTERAZI");
        }

        /// <summary>
        /// The setting has to be saved before the type initializers run, because they read LANGUAGE
        /// only once.
        /// </summary>
        private void Restart(string language)
        {
            _db.UpdateSetting("LANGUAGE", language);
            _db.ChangeUnitName(language);
            // Without rerunning the type initializers, the helpers would keep the language they
            // read when first used.
            typeof(TranslateHelper).TypeInitializer.Invoke(null, null);
            typeof(PageConfigurationHelper).TypeInitializer.Invoke(null, null);
        }

        public void Dispose() => Restart("TR");

        /// <summary>A form as the designer builds it: title, a button in a panel, a text with no entry, three menu levels.</summary>
        private static Form Page(out MenuStrip menu)
        {
            var page = new Form { Text = "Satış Ekranı", Width = 400, Height = 300 };
            var panel = new Panel { Width = 300, Height = 100 };
            panel.Controls.Add(new Button { Text = "Kaydet", Location = new Point(10, 10), Width = 80 });
            menu = new MenuStrip();
            var top = new ToolStripMenuItem("Ayarlar");
            var mid = new ToolStripMenuItem("Hata");
            mid.DropDownItems.Add("İptal");
            top.DropDownItems.Add(mid);
            menu.Items.Add(top);
            page.Controls.AddRange(new Control[] { panel, new Label { Text = "Çeviri yok" }, menu });
            return page;
        }

        [Fact]
        public void English_FormTextsAndThreeMenuLevels_TextWithoutEntryStays()
        {
            Restart("EN");
            using (var page = Page(out var menu))
            {
                // This call covers the form's title and its direct controls, so the panel's button
                // needs the second call below.
                TranslateHelper.Translate(page.Controls, page);
                TranslateHelper.Translate(page.Controls[0].Controls);
                var mid = (ToolStripMenuItem)((ToolStripMenuItem)menu.Items[0]).DropDownItems[0];
                // The label text has no translation entry, so it keeps its Turkish text.
                Assert.Equal(new[] { "Sales Screen", "Save", "Çeviri yok" }, new[] { page.Text, page.Controls[0].Controls[0].Text, page.Controls[1].Text });
                Assert.Equal(new[] { "Settings", "Error", "Cancel" }, new[] { menu.Items[0].Text, mid.Text, mid.DropDownItems[0].Text });
                // A format string with no entry comes back unchanged with its placeholder, so
                // string.Format still fills it.
                Assert.Equal("Çeviri yok: 3", string.Format(TranslateHelper.checkAndTranslate("Çeviri yok: {0}"), 3));
                // ChangeUnitName("EN") renamed unit 7 from BARKODLUTERAZI.
                Assert.Equal("BARCODESCALE", _db.GetBarcodeScalesLocal()?.NAME);
            }
        }

        [Fact]
        public void Arabic_TextsRightToLeftLayoutAndUnitName()
        {
            Restart("AR");
            using (var page = Page(out var menu))
            {
                TranslateHelper.Translate(page.Controls, page);
                PageConfigurationHelper.SetDefaultConfigs(page, false, false);
                var button = page.Controls[0].Controls[0];
                Assert.Equal(new[] { "شاشة البيع", "الإعدادات" }, new[] { page.Text, menu.Items[0].Text });
                Assert.Equal(RightToLeft.Yes, page.RightToLeft);
                Assert.True(page.RightToLeftLayout);
                Assert.Equal(RightToLeft.Yes, button.RightToLeft);
                // Mirrored inside the 300-wide panel, the 80-wide button at left 10 moves to 300 -
                // 80 - 10 = 210.
                Assert.Equal(300 - 80 - 10, button.Left);
                var unit = _db.GetBarcodeScalesLocal();
                Assert.Equal(7, unit?.UNITID);
                Assert.Equal("مقياس الباركود", unit.NAME);
            }
        }

        [Fact]
        public void Turkish_NothingChanges()
        {
            Restart("TR");
            using (var page = Page(out var menu))
            {
                // Under TR, the layout step leaves direction and positions as the designer set
                // them.
                PageConfigurationHelper.SetDefaultConfigs(page, false, false);
                TranslateHelper.Translate(page.Controls, page);
                Assert.Equal(new[] { "Satış Ekranı", "Ayarlar" }, new[] { page.Text, menu.Items[0].Text });
                Assert.Equal(RightToLeft.No, page.RightToLeft);
                // The button keeps its designer Left of 10, not the mirrored 210.
                Assert.Equal(10, page.Controls[0].Controls[0].Left);
                // Turkish needs no lookup, so checkAndTranslate returns the text unchanged,
                // trailing space included.
                Assert.Equal("Destek Hattı: ", TranslateHelper.checkAndTranslate("Destek Hattı: "));
            }
        }
    }
}
