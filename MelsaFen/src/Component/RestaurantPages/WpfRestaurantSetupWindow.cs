/*
 * Builds one generic list window per restaurant setup key, where every screen is the same ListBox
 * and button bar driven by delegates. Create picks a factory; the private constructor builds the
 * bar and the list, and the factory then assigns _load, _add, _edit and _delete. Rows are
 * key/value pairs: the key encodes kind and id (for example "T:5" or "O:2:7") and the value is the
 * display text. Every button and double-click runs through Run, which logs and shows any exception
 * and then always reloads the list from _load.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using MelsaFen.Business;
using MelsaFen.utils;
using MelsaFen.utils.Restaurant;

namespace MelsaFen.Component.RestaurantPages
{
    /// <summary>
    /// Restoran kenar menüsü kurulum anahtarları için sade liste penceresi (Ekle / Düzenle / Sil): alan ve masalar,
    /// menü kategorileri, ürün seçenek grupları, reçete malzemeleri, saatlik kampanyalar, rol yetkileri, mutfak yazıcıları.
    /// Her satır ilgili yardımcının (RestaurantDataHelper, RestaurantMenuFilter, RestaurantModifierHelper, RecipeStore,
    /// CampaignPricing, RestaurantStaffPermissions, RestaurantPrinterHelper) kayıtlı verisidir.
    /// </summary>
    public class WpfRestaurantSetupWindow : Window
    {
        /// <summary>
        /// Reload sets DisplayMemberPath to Value, so the list shows row text while SelectedKey
        /// reads the Key.
        /// </summary>
        private readonly ListBox _list = new ListBox { Margin = new Thickness(8) };
        private readonly StackPanel _buttons = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(8) };
        /// <summary>
        /// These stay null when a screen does not support an action; Permissions sets only _load
        /// and _edit, so its Ekle and Sil do nothing.
        /// </summary>
        private Func<List<KeyValuePair<string, string>>> _load;
        private Action _add;
        private Action<string> _edit, _delete;
        /// <summary>
        /// Invariant culture keeps keys and numbers independent of the Windows locale.
        /// </summary>
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        private WpfRestaurantSetupWindow(string title)
        {
            Title = title;
            Width = 720;
            Height = 560;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // A failing theme setup is ignored and the window still opens.
            try { WpfToolWindowTheme.Prepare(this, true); } catch { }
            var buttons = _buttons;
            AddButton(buttons, "Ekle", () => _add?.Invoke());
            // Düzenle with nothing selected does nothing.
            AddButton(buttons, "Düzenle", () => { if (SelectedKey != null) _edit?.Invoke(SelectedKey); });
            AddButton(buttons, "Sil", () =>
            {
                // Deletion needs a selection, a delete delegate and a Yes answer; the list reloads
                // afterwards through Run.
                if (SelectedKey != null && _delete != null &&
                    ThemedMessageBox.Show(this, "Seçili kayıt silinsin mi?", Title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    _delete(SelectedKey);
            });
            AddButton(buttons, "Kapat", Close);
            // Double-click does the same as Düzenle, including Run's error handling and reload.
            _list.MouseDoubleClick += (s, e) => { if (SelectedKey != null) Run(() => _edit?.Invoke(SelectedKey)); };
            var root = new DockPanel();
            DockPanel.SetDock(buttons, Dock.Bottom);
            root.Children.Add(buttons);
            root.Children.Add(_list);
            Content = root;
            // The first load waits for Loaded because factories assign _load only after the
            // constructor returns.
            Loaded += (s, e) => Reload();
        }

        /// <summary>
        /// Null when nothing is selected.
        /// </summary>
        private string SelectedKey => _list.SelectedItem is KeyValuePair<string, string> kv ? kv.Key : null;

        private void AddButton(Panel parent, string text, Action click)
        {
            var b = new Button { Content = text, Margin = new Thickness(4), Padding = new Thickness(14, 6, 14, 6) };
            b.Click += (s, e) => Run(click);
            parent.Children.Add(b);
        }

        /// <summary>
        /// Reload runs even after an exception, so the list shows whatever the failed action had
        /// already saved.
        /// </summary>
        private void Run(Action action)
        {
            try { action(); }
            catch (Exception ex)
            {
                Logger.Error("WpfRestaurantSetupWindow", Title + ": " + ex.Message);
                ThemedMessageBox.Show(this, ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            Reload();
        }

        private void Reload()
        {
            _list.DisplayMemberPath = "Value";
            // With no _load the list is empty.
            _list.ItemsSource = _load != null ? _load() : null;
        }

        /// <summary>
        /// A null default becomes an empty string for the prompt.
        /// </summary>
        private string Ask(string prompt, string def = "") => PromptInputDialog.Show(this, prompt, Title, def ?? "");

        private string Pick(string prompt, IEnumerable<string> items, string def = "") => PromptSelectDialog.Show(this, prompt, Title, items, def);

        private static double Num(string s, double def)
        {
            double v;
            // Commas become dots before parsing, so "12,5" gives 12.5; a null, empty or
            // unparseable answer gives def, e.g. "abc" with def 4 gives 4.
            return double.TryParse((s ?? "").Replace(',', '.'), NumberStyles.Any, Inv, out v) ? v : def;
        }

        /// <summary>
        /// Keys go through invariant conversion, so an int id 12 becomes "12", which the handlers
        /// read back with int.Parse and Inv.
        /// </summary>
        private static KeyValuePair<string, string> Row(object key, string text) =>
            new KeyValuePair<string, string>(Convert.ToString(key, Inv), text);

        /// <summary>Kenar menüsü anahtarının penceresi; tanınmayan anahtarda null.</summary>
        public static Window Create(string key)
        {
            // Keys match the restaurant side menu entries; any other key gives null.
            switch (key)
            {
                case "rst_setup_tables": return Tables();
                case "rst_setup_menu": return MenuCategories();
                case "rst_setup_modifiers": return Modifiers();
                case "rst_setup_recipes": return Ingredients();
                case "rst_campaigns": return Campaigns();
                case "rst_perms": return Permissions();
                case "rst_setup_printers": return Printers();
            }
            return null;
        }

        /// <summary>Alanlar "A:id", masalar "T:id" satırlarıdır; masa eklerken alan seçilir.</summary>
        private static Window Tables()
        {
            var w = new WpfRestaurantSetupWindow("Alan & Masalar");
            w._load = () =>
            {
                var rows = new List<KeyValuePair<string, string>>();
                // Areas come in SortOrder, and each area row is followed by its own tables,
                // indented.
                foreach (var a in RestaurantDataHelper.GetAreas().OrderBy(a => a.SortOrder))
                {
                    rows.Add(Row("A:" + a.Id, "📍 " + a.Name));
                    rows.AddRange(RestaurantDataHelper.GetTablesByArea(a.Id)
                        .Select(t => Row("T:" + t.Id, "      🪑 " + t.Name + "  (" + t.Capacity + " kişi)")));
                }
                return rows;
            };
            w._add = () =>
            {
                var areas = RestaurantDataHelper.GetAreas();
                // With no areas only an area can be added, without asking; otherwise any answer
                // other than Masa or Alan ends here.
                var kind = areas.Count == 0 ? "Alan" : w.Pick("Ne eklensin?", new[] { "Masa", "Alan" }, "Masa");
                if (kind == "Alan")
                {
                    var name = w.Ask("Alan adı:");
                    if (!string.IsNullOrWhiteSpace(name)) RestaurantDataHelper.AddArea(name);
                    return;
                }
                if (kind != "Masa") return;
                // The area is matched by name, so with duplicate names the first one wins; the
                // first area is the default choice.
                var areaName = w.Pick("Alan:", areas.Select(a => a.Name), areas[0].Name);
                var area = areas.FirstOrDefault(a => a.Name == areaName);
                var tname = w.Ask("Masa adı:");
                // Nothing is added when the area is not found or the table name is blank; an
                // unparseable guest count becomes 4.
                if (area == null || string.IsNullOrWhiteSpace(tname)) return;
                RestaurantDataHelper.AddTable(area.Id, tname, (int)Num(w.Ask("Kişi sayısı:", "4"), 4));
            };
            w._edit = k =>
            {
                // Key "A:3" gives id 3 and kind 'A'; any other kind letter is treated as a table.
                int id = int.Parse(k.Substring(2), Inv);
                if (k[0] == 'A')
                {
                    var name = w.Ask("Alan adı:", RestaurantDataHelper.GetAreas().First(a => a.Id == id).Name);
                    if (!string.IsNullOrWhiteSpace(name)) RestaurantDataHelper.RenameArea(id, name);
                    return;
                }
                // A null table name cancels the edit; an unparseable guest count becomes 0.
                var t = RestaurantDataHelper.GetTables().First(x => x.Id == id);
                var tname = w.Ask("Masa adı:", t.Name);
                if (tname == null) return;
                RestaurantDataHelper.UpdateTable(id, tname, (int)Num(w.Ask("Kişi sayısı:", t.Capacity.ToString(Inv)), 0));
            };
            w._delete = k =>
            {
                int id = int.Parse(k.Substring(2), Inv);
                // The kind letter chooses between deleting an area and deleting a table.
                if (k[0] == 'A') RestaurantDataHelper.DeleteArea(id); else RestaurantDataHelper.DeleteTable(id);
            };
            return w;
        }

        /// <summary>Menüde gösterilecek kategoriler (✓), kategori rengi ve ürün resimleri; Düzenle seçimi açar/kapatır.</summary>
        private static Window MenuCategories()
        {
            var w = new WpfRestaurantSetupWindow("Menü Kategorileri");
            w._load = () =>
            {
                var enabled = RestaurantMenuFilter.GetEnabledCategoryIds();
                // Only categories with a positive CATID that are not deleted are listed; ✓ marks
                // those enabled for the menu, and the category's first colour follows the name.
                return new DBOperations().GetAllCategories(null, false).Where(c => c.CATID > 0 && !c.DELETED)
                    .Select(c => Row(c.CATID, (enabled.Contains(c.CATID) ? "✓ " : "   ") + c.NAME + "   " +
                                              RestaurantCategoryStyleStore.Get(c.CATID).Color1)).ToList();
            };
            w._edit = k =>
            {
                int id = int.Parse(k, Inv);
                var ids = RestaurantMenuFilter.GetEnabledCategoryIds();
                // Remove returns false when the id is absent, so each Düzenle flips one category:
                // with enabled ids {2, 5}, editing 5 leaves {2} and editing 7 gives {2, 7}.
                if (!ids.Remove(id)) ids.Add(id);
                RestaurantMenuFilter.SaveEnabledCategoryIds(ids);
                // After saving, the selection is marked as configured.
                RestaurantMenuFilter.MarkMenuSelectionConfigured();
            };
            w._add = () =>
            {
                // On this screen Ekle sets the colour of the selected category instead of adding a
                // row; nothing happens without a selection.
                var key = w.SelectedKey;
                if (key == null) return;
                var style = RestaurantCategoryStyleStore.Get(int.Parse(key, Inv));
                var color = w.Ask("Kategori rengi (#RRGGBB):", style.Color1);
                if (string.IsNullOrWhiteSpace(color)) return;
                // Both colours get the same value and the gradient is turned off; only a blank
                // answer is rejected.
                RestaurantCategoryStyleStore.Set(int.Parse(key, Inv), new RestaurantCategoryStyleStore.CatStyle { Color1 = color.Trim(), Color2 = color.Trim(), Gradient = false });
            };
            // Seçili kategorinin menü ürünleri listelenir; seçilenin resmi WpfProductImageDialog ile atanır / kırpılır.
            w.AddButton(w._buttons, "🖼 Ürün resmi", () =>
            {
                // This extra button is added after Kapat because the constructor has already built
                // the bar; it needs a selected category.
                var key = w.SelectedKey;
                if (key == null) return;
                var products = RestaurantMenuFilter.GetMenuProducts(int.Parse(key, Inv), "");
                var name = w.Pick("Ürün:", products.Select(p => p.NAME), products.Select(p => p.NAME).FirstOrDefault());
                // The product is matched by name, so duplicate names resolve to the first; with no
                // match no dialog opens.
                var product = products.FirstOrDefault(p => p.NAME == name);
                if (product != null) new WpfProductImageDialog(product.BARCODE, product.NAME) { Owner = w }.ShowDialog();
            });
            return w;
        }

        /// <summary>Seçenek grupları "G:id", seçenekler "O:grup:id"; Ekle grup ya da seçilen gruba seçenek ekler.</summary>
        private static Window Modifiers()
        {
            var w = new WpfRestaurantSetupWindow("Modifier Grupları");
            w._load = () =>
            {
                var rows = new List<KeyValuePair<string, string>>();
                // The map relates each product key to its group ids; a group row lists the keys
                // whose list contains that group.
                var map = RestaurantModifierHelper.GetProductMap();
                foreach (var g in RestaurantModifierHelper.GetGroups().OrderBy(g => g.SortOrder))
                {
                    var products = map.Where(p => p.Value.Contains(g.Id)).Select(p => p.Key).ToList();
                    rows.Add(Row("G:" + g.Id, "🧂 " + g.Name + "  (en az " + g.MinSelect + ", en çok " + g.MaxSelect + ")  ürünler: " + string.Join(", ", products)));
                    // Extra prices show up to two decimals, e.g. 2.5 as "+2.5".
                    rows.AddRange(g.Options.Select(o => Row("O:" + g.Id + ":" + o.Id, "      • " + o.Name + string.Format(Inv, "  +{0:0.##}", o.ExtraPrice))));
                }
                return rows;
            };
            w._add = () =>
            {
                var key = w.SelectedKey;
                // With a group row selected, Ekle adds an option to it; with an option or nothing
                // selected, it adds a new group.
                if (key != null && key.StartsWith("G:"))
                {
                    var name = w.Ask("Seçenek adı:");
                    if (!string.IsNullOrWhiteSpace(name))
                        RestaurantModifierHelper.AddOption(int.Parse(key.Substring(2), Inv), name, Num(w.Ask("Ek fiyat:", "0"), 0));
                    return;
                }
                // An unparseable minimum or maximum falls back to 0 and 1.
                var gname = w.Ask("Grup adı (seçenek eklemek için önce grubu seçin):");
                if (!string.IsNullOrWhiteSpace(gname))
                    RestaurantModifierHelper.AddGroup(gname, (int)Num(w.Ask("En az seçim:", "0"), 0), (int)Num(w.Ask("En çok seçim:", "1"), 1));
            };
            w._edit = k =>
            {
                // Key "O:2:7" splits into kind O, group 2 and option 7; the group is looked up
                // from the second part for both kinds.
                var p = k.Split(':');
                var g = RestaurantModifierHelper.GetGroups().First(x => x.Id == int.Parse(p[1], Inv));
                if (p[0] == "O")
                {
                    var o = g.Options.First(x => x.Id == int.Parse(p[2], Inv));
                    var name = w.Ask("Seçenek adı:", o.Name);
                    // A null name skips the update; an unparseable price keeps the old one.
                    if (name != null) RestaurantModifierHelper.UpdateOption(g.Id, o.Id, name, Num(w.Ask("Ek fiyat:", o.ExtraPrice.ToString(Inv)), o.ExtraPrice));
                    return;
                }
                var gname = w.Ask("Grup adı:", g.Name);
                if (gname == null) return;
                RestaurantModifierHelper.UpdateGroup(g.Id, gname, (int)Num(w.Ask("En az seçim:", g.MinSelect.ToString(Inv)), g.MinSelect),
                    (int)Num(w.Ask("En çok seçim:", g.MaxSelect.ToString(Inv)), g.MaxSelect));
                // The last prompt toggles this group for one product barcode; a blank answer
                // leaves assignments unchanged.
                var barcode = w.Ask("Bu grubu kullanacak ürün barkodu (boş: değiştirme):");
                if (string.IsNullOrWhiteSpace(barcode)) return;
                var ids = RestaurantModifierHelper.GetGroupIdsForProduct(barcode.Trim());
                // Present is removed, absent is added, so each entry of the same barcode flips the
                // assignment.
                if (!ids.Remove(g.Id)) ids.Add(g.Id);
                RestaurantModifierHelper.SetGroupsForProduct(barcode.Trim(), ids);
            };
            w._delete = k =>
            {
                var p = k.Split(':');
                // Options are deleted by group and option id, groups by group id alone.
                if (p[0] == "O") RestaurantModifierHelper.DeleteOption(int.Parse(p[1], Inv), int.Parse(p[2], Inv));
                else RestaurantModifierHelper.DeleteGroup(int.Parse(p[1], Inv));
            };
            return w;
        }

        /// <summary>Reçete malzemeleri "I:id"; ürün reçeteleri "R:barkod" (malzeme satırları "id=miktar; …").</summary>
        private static Window Ingredients()
        {
            var w = new WpfRestaurantSetupWindow("Reçete & Maliyet");
            w._load = () =>
            {
                var ings = RecipeStore.LoadIngredients();
                // Ingredient rows show stock and pack data with up to two decimals and flag
                // critical ones.
                var rows = ings.Select(i => Row("I:" + i.Id, string.Format(Inv, "🥕 #{0} {1}  stok {2:0.##} {3}  paket {4:0.##} {3} = ₺{5:0.##}{6}",
                    i.Id, i.Name, i.StockQty, i.Unit, i.PackQty, i.PackPrice, i.IsCritical ? "  ⚠ kritik" : ""))).ToList();
                // Recipe rows show lines as "id=qty", the computed cost and a suggested price from
                // that cost and the target food cost percent.
                rows.AddRange(RecipeStore.LoadRecipes().Select(r => Row("R:" + r.Barcode, string.Format(Inv, "🧾 {0}: {1}  maliyet ₺{2:0.##}  önerilen ₺{3:0.##}",
                    r.Barcode, string.Join("; ", r.Lines.Select(l => l.IngredientId + "=" + l.Qty.ToString(Inv))),
                    RecipeStore.ComputeCost(r, ings), RecipeStore.SuggestPrice(RecipeStore.ComputeCost(r, ings), r.TargetFoodCostPercent)))));
                return rows;
            };
            // Shared by add and edit: a blank name aborts before any field changes, and the
            // changed object is saved with SaveIngredient.
            Action<RecipeIngredient> editIng = i =>
            {
                var name = w.Ask("Malzeme adı:", i.Name);
                if (string.IsNullOrWhiteSpace(name)) return;
                i.Name = name;
                // A null unit choice keeps the current unit; empty or unparseable numeric answers
                // keep current values through Num.
                i.Unit = w.Pick("Birim:", new[] { "g", "kg", "ml", "l", "adet", "dilim", "porsiyon" }, i.Unit) ?? i.Unit;
                i.PackQty = Num(w.Ask("Paket miktarı:", i.PackQty.ToString(Inv)), i.PackQty);
                i.PackPrice = Num(w.Ask("Paket alış fiyatı:", i.PackPrice.ToString(Inv)), i.PackPrice);
                i.StockQty = Num(w.Ask("Stok:", i.StockQty.ToString(Inv)), i.StockQty);
                i.CriticalQty = Num(w.Ask("Kritik eşik:", i.CriticalQty.ToString(Inv)), i.CriticalQty);
                RecipeStore.SaveIngredient(i);
            };
            Action<ProductRecipe> editRecipe = r =>
            {
                var lines = w.Ask("Malzeme satırları (malzemeId=miktar; …):",
                    string.Join("; ", r.Lines.Select(l => l.IngredientId + "=" + l.Qty.ToString(Inv))));
                if (lines == null) return;
                // Entries are split on ';' then '=': "3=150; 5=0,5; x" gives ingredient 3 with qty
                // 150 and ingredient 5 with qty 0.5, while entries without exactly one '=' or with
                // an id of 0 or less are dropped.
                r.Lines = lines.Split(';').Select(x => x.Split('=')).Where(x => x.Length == 2)
                    .Select(x => new RecipeLine { IngredientId = (int)Num(x[0], 0), Qty = Num(x[1], 0) }).Where(l => l.IngredientId > 0).ToList();
                r.TargetFoodCostPercent = Num(w.Ask("Hedef gıda maliyeti %:", r.TargetFoodCostPercent.ToString(Inv)), r.TargetFoodCostPercent);
                RecipeStore.SaveRecipe(r);
            };
            w._add = () =>
            {
                // Any answer other than Malzeme goes to the recipe branch, which needs a non-blank
                // barcode.
                if (w.Pick("Ne eklensin?", new[] { "Malzeme", "Ürün reçetesi" }, "Malzeme") == "Malzeme")
                    editIng(new RecipeIngredient());
                else
                {
                    var barcode = w.Ask("Ürün barkodu:");
                    if (!string.IsNullOrWhiteSpace(barcode)) editRecipe(new ProductRecipe { Barcode = barcode.Trim() });
                }
            };
            w._edit = k =>
            {
                // Keys starting with "I:" edit an ingredient; other keys are recipe keys whose
                // barcode follows the two-character prefix.
                if (k.StartsWith("I:")) editIng(RecipeStore.LoadIngredients().First(i => i.Id == int.Parse(k.Substring(2), Inv)));
                else editRecipe(RecipeStore.GetRecipe(k.Substring(2)));
            };
            w._delete = k =>
            {
                if (k.StartsWith("I:")) RecipeStore.DeleteIngredient(int.Parse(k.Substring(2), Inv));
                else RecipeStore.DeleteRecipe(k.Substring(2));
            };
            return w;
        }

        /// <summary>Saatlik kampanyalar: gün numaraları (0 = Pazar), saat aralığı, kapsam ve fiyat türü.</summary>
        private static Window Campaigns()
        {
            var w = new WpfRestaurantSetupWindow("Saatlik Kampanya");
            // Rows show an active or paused marker, days, times, scope and the category ids or
            // barcodes that belong to that scope.
            w._load = () => CampaignPricing.LoadAll().Select(c => Row(c.Id, string.Format(Inv, "{0} {1}  günler {2}  {3}-{4}  {5} {6}  {7} {8:0.##}",
                c.Enabled ? "🏷" : "⏸", c.Name, string.Join(",", c.DaysOfWeek), c.StartTime, c.EndTime, c.Scope,
                c.Scope == "Category" ? string.Join(",", c.CategoryIds) : c.Scope == "Product" ? string.Join(",", c.Barcodes) : "", c.PriceType, c.Value))).ToList();
            Action<RestCampaign> edit = c =>
            {
                var name = w.Ask("Kampanya adı:", c.Name);
                // A blank name aborts before any field is changed.
                if (string.IsNullOrWhiteSpace(name)) return;
                c.Name = name;
                // Only the answer Kapalı disables the campaign.
                c.Enabled = w.Pick("Durum:", new[] { "Açık", "Kapalı" }, c.Enabled ? "Açık" : "Kapalı") != "Kapalı";
                // Days outside 0 to 6 or unparseable are dropped, e.g. "1,2,9,x" keeps 1 and 2.
                c.DaysOfWeek = (w.Ask("Günler (0=Pazar … 6=Cumartesi, virgülle):", string.Join(",", c.DaysOfWeek)) ?? "")
                    .Split(',').Select(x => (int)Num(x, -1)).Where(x => x >= 0 && x <= 6).ToList();
                c.StartTime = w.Ask("Başlangıç (SS:dd):", c.StartTime) ?? c.StartTime;
                c.EndTime = w.Ask("Bitiş (SS:dd):", c.EndTime) ?? c.EndTime;
                c.Scope = w.Pick("Kapsam:", new[] { "All", "Category", "Product" }, c.Scope) ?? c.Scope;
                // Category ids or barcodes are asked only for their own scope; the other list is
                // kept as it was.
                if (c.Scope == "Category")
                    c.CategoryIds = (w.Ask("Kategori id'leri (virgülle):", string.Join(",", c.CategoryIds)) ?? "")
                        .Split(',').Select(x => (int)Num(x, 0)).Where(x => x > 0).ToList();
                if (c.Scope == "Product")
                    c.Barcodes = (w.Ask("Barkodlar (virgülle):", string.Join(",", c.Barcodes)) ?? "")
                        .Split(',').Select(x => x.Trim()).Where(x => x.Length > 0).ToList();
                c.PriceType = w.Pick("Fiyat türü:", new[] { "PercentOff", "FixedOff", "FixedPrice" }, c.PriceType) ?? c.PriceType;
                c.Value = Num(w.Ask("Değer:", c.Value.ToString(Inv)), c.Value);
                // Saving reloads all campaigns, removes any with this Id and appends this one, so
                // an edited campaign moves to the end of the stored list.
                var all = CampaignPricing.LoadAll();
                all.RemoveAll(x => x.Id == c.Id);
                all.Add(c);
                CampaignPricing.SaveAll(all);
            };
            // New campaigns get a fresh Guid in "N" format (32 hex digits, no hyphens) as their
            // id.
            w._add = () => edit(new RestCampaign { Id = Guid.NewGuid().ToString("N") });
            w._edit = k => edit(CampaignPricing.LoadAll().First(c => c.Id == k));
            w._delete = k =>
            {
                // Deletion removes every campaign whose Id equals the key and saves the rest.
                var all = CampaignPricing.LoadAll();
                all.RemoveAll(x => x.Id == k);
                CampaignPricing.SaveAll(all);
            };
            return w;
        }

        /// <summary>Kasiyer ve garson rollerinin işlem izinleri (Admin her şeyi yapar); Düzenle izni açar/kapatır.</summary>
        private static Window Permissions()
        {
            var w = new WpfRestaurantSetupWindow("Garson Yetkileri");
            var roles = new[] { "Kasiyer", "Garson" };
            // One row per role and action, keyed "Role:action", with ✓ when CanForRole allows it.
            w._load = () => roles.SelectMany(r => RestaurantStaffPermissions.AllActions.Select(a => Row(r + ":" + a,
                (RestaurantStaffPermissions.CanForRole(r, a) ? "✓ " : "   ") + r + " · " + RestaurantStaffPermissions.ActionLabels[a]))).ToList();
            w._edit = k =>
            {
                var p = k.Split(':');
                var store = RestaurantStaffPermissions.Load();
                List<string> allow;
                // A role missing from the stored data is first seeded with ActionsForRole before
                // the toggle.
                if (!store.Roles.TryGetValue(p[0], out allow) || allow == null)
                    store.Roles[p[0]] = allow = RestaurantStaffPermissions.ActionsForRole(p[0]);
                // The action is removed case-insensitively; if nothing was removed it is added.
                if (allow.RemoveAll(a => string.Equals(a, p[1], StringComparison.OrdinalIgnoreCase)) == 0) allow.Add(p[1]);
                RestaurantStaffPermissions.Save(store);
            };
            return w;
        }

        /// <summary>Mutfak / bar / adisyon yazıcıları ve yazdıracakları kategoriler.</summary>
        private static Window Printers()
        {
            var w = new WpfRestaurantSetupWindow("Mutfak Yazıcıları");
            w._load = () =>
            {
                var map = RestaurantPrinterHelper.GetCategoryMap();
                // Each row lists the printer's category ids, found by scanning the category map
                // for this printer's id.
                return RestaurantPrinterHelper.GetPrinters().Select(p => Row(p.Id, string.Format(Inv, "🖨 {0}  «{1}»  {2}  {3} mm  kategoriler: {4}",
                    p.Name, p.Endpoint, p.Role, p.PaperWidthMm, string.Join(",", map.Where(m => m.Value.Contains(p.Id)).Select(m => m.Key))))).ToList();
            };
            // Fills the printer in place and returns false on a blank name, before any field is
            // changed, so the caller stops.
            Func<RestPrinter, bool> ask = p =>
            {
                var name = w.Ask("Yazıcı adı:", p.Name);
                if (string.IsNullOrWhiteSpace(name)) return false;
                p.Name = name;
                var installed = RestaurantPrinterHelper.GetInstalledPrinterNames();
                // Installed Windows printers are offered as a list when any exist, otherwise the
                // name is typed; a null answer keeps the endpoint.
                p.Endpoint = (installed.Count > 0 ? w.Pick("Windows yazıcısı:", installed, p.Endpoint) : w.Ask("Windows yazıcı adı:", p.Endpoint)) ?? p.Endpoint;
                RestPrinterRole role;
                // An unparseable role choice keeps the current role.
                if (Enum.TryParse(w.Pick("Rol:", Enum.GetNames(typeof(RestPrinterRole)), p.Role.ToString()), out role)) p.Role = role;
                // Paper width is picked from 80 or 58; an unparseable answer keeps the current
                // width.
                p.PaperWidthMm = (int)Num(w.Pick("Kâğıt (mm):", new[] { "80", "58" }, p.PaperWidthMm.ToString(Inv)), p.PaperWidthMm);
                return true;
            };
            // Rewrites which categories send to this printer: every category in the answer or
            // already in the map has the printer id removed, then re-added only if wanted.
            Action<int> cats = id =>
            {
                var map = RestaurantPrinterHelper.GetCategoryMap();
                var current = string.Join(",", map.Where(m => m.Value.Contains(id)).Select(m => m.Key));
                var text = w.Ask("Bu yazıcıya gidecek kategori id'leri (virgülle):", current);
                if (text == null) return;
                var wanted = text.Split(',').Select(x => (int)Num(x, 0)).Where(x => x > 0).ToList();
                // For example, printer 2 on categories 1 and 3 with the answer "3,4": category 1
                // loses it, category 3 keeps it and category 4 gains it.
                foreach (var catId in wanted.Union(map.Keys).ToList())
                {
                    var ids = RestaurantPrinterHelper.GetPrintersForCategory(catId);
                    ids.Remove(id);
                    if (wanted.Contains(catId)) ids.Add(id);
                    RestaurantPrinterHelper.SetPrintersForCategory(catId, ids);
                }
            };
            w._add = () =>
            {
                var p = new RestPrinter();
                if (!ask(p)) return;
                // The new printer is added first so that its returned Id can be used for the
                // category assignment.
                cats(RestaurantPrinterHelper.AddPrinter(p.Name, p.ConnectionType, p.Endpoint, p.Role, p.PaperWidthMm).Id);
            };
            w._edit = k =>
            {
                var p = RestaurantPrinterHelper.GetPrinters().First(x => x.Id == int.Parse(k, Inv));
                if (!ask(p)) return;
                // The printer is saved first, then the category prompt follows.
                RestaurantPrinterHelper.UpdatePrinter(p.Id, p.Name, p.ConnectionType, p.Endpoint, p.Role, p.PaperWidthMm);
                cats(p.Id);
            };
            // The row key is the printer id.
            w._delete = k => RestaurantPrinterHelper.DeletePrinter(int.Parse(k, Inv));
            return w;
        }
    }
}
