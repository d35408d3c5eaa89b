using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using MelsaFen.Business;
using MelsaFen.Data.utils;
using MelsaFen.DataAccess;
using MelsaFen.utils;
using MelsaFen.utils.Restaurant;

namespace MelsaFen.Component.RestaurantPages
{
    /// <summary>
    /// Masa adisyonu: solda menü (kategori, arama, kampanya fiyatı, ürün seçenekleri), sağda kalemler ve işlemler
    /// (mutfağa gönder, ikram, iptal, kuver/servis, taşı/birleştir/böl, hesap fişi, paket, ödeme).
    /// Yetkiler RestaurantAuth, iptaller iptal şifresiyle; ek kasada işlemler RestaurantDataHelper üzerinden ana kasaya gider.
    /// </summary>
    public class WpfTableOrderWindow : Window
    {
        private readonly RestArea _area;
        private readonly RestTable _table;
        private RestOrder _order;
        private List<RestOrderItem> _items = new List<RestOrderItem>();
        private List<RestCampaign> _campaigns = new List<RestCampaign>();
        private int _catId;

        private readonly TextBlock _lblHeader = new TextBlock { FontSize = 18, FontWeight = FontWeights.Bold, Margin = new Thickness(8) };
        private readonly TextBlock _lblTotals = new TextBlock { FontSize = 16, Margin = new Thickness(8) };
        private readonly WrapPanel _cats = new WrapPanel();
        private readonly WrapPanel _products = new WrapPanel();
        private readonly TextBox _txtSearch = new TextBox { Margin = new Thickness(4), MinWidth = 200 };
        private readonly DataGrid _grid = new DataGrid
        {
            AutoGenerateColumns = false, IsReadOnly = true, SelectionMode = DataGridSelectionMode.Extended, Margin = new Thickness(4)
        };

        /// <summary>Açılışta ödeme penceresi de açılsın (mobil ödeme isteği).</summary>
        public bool AutoOpenCheckout { get; set; }

        public WpfTableOrderWindow(RestArea area, RestTable table, RestOrder order)
        {
            _area = area;
            _table = table;
            _order = order;
            Title = "Adisyon — " + (area != null ? area.Name + " / " : "") + (table != null ? table.Name : "Gel-al");
            Width = 1200;
            Height = 760;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            try { WpfToolWindowTheme.Prepare(this, true); } catch { }

            foreach (var c in new[] { Tuple.Create("Durum", "StatusBadge"), Tuple.Create("Ürün", "Name"), Tuple.Create("Adet", "QuantityDisplay"),
                         Tuple.Create("Fiyat", "UnitPriceDisplay"), Tuple.Create("Tutar", "LineTotalDisplay"), Tuple.Create("Not", "Note") })
                _grid.Columns.Add(new DataGridTextColumn { Header = c.Item1, Binding = new Binding(c.Item2) });

            var actions = new WrapPanel { Margin = new Thickness(4) };
            AddButton(actions, "+1", () => ChangeQuantity(1));
            AddButton(actions, "-1", () => ChangeQuantity(-1));
            AddButton(actions, "Not", EditNote);
            AddButton(actions, "🍳 Mutfağa gönder", SendToKitchen);
            AddButton(actions, "🔔 Hazır", () => SetKitchenStatus(KitchenItemStatus.Ready, RestaurantStaffPermissions.MarkReady));
            AddButton(actions, "✅ Servis", () => SetKitchenStatus(KitchenItemStatus.Served, RestaurantStaffPermissions.MarkServed));
            AddButton(actions, "🎁 İkram", ToggleGratis);
            AddButton(actions, "❌ Kalem iptal", CancelItem);
            AddButton(actions, "Kişi", EditGuests);
            AddButton(actions, "Kuver / servis / indirim", EditCharges);
            AddButton(actions, "Taşı / birleştir", MoveOrMerge);
            AddButton(actions, "Böl", Split);
            AddButton(actions, "🧾 Hesap fişi", PrintBill);
            AddButton(actions, "🛵 Paket", Takeaway);
            AddButton(actions, "Adisyon iptal", CancelOrder);
            AddButton(actions, "💳 ÖDEME", Checkout).FontWeight = FontWeights.Bold;

            var right = new DockPanel();
            DockPanel.SetDock(actions, Dock.Bottom);
            DockPanel.SetDock(_lblTotals, Dock.Bottom);
            right.Children.Add(actions);
            right.Children.Add(_lblTotals);
            right.Children.Add(_grid);

            var left = new DockPanel();
            var search = new StackPanel { Orientation = Orientation.Horizontal };
            search.Children.Add(new TextBlock { Text = "Ara:", Margin = new Thickness(4), VerticalAlignment = VerticalAlignment.Center });
            search.Children.Add(_txtSearch);
            _txtSearch.TextChanged += (s, e) => LoadProducts();
            DockPanel.SetDock(search, Dock.Top);
            DockPanel.SetDock(_cats, Dock.Top);
            left.Children.Add(search);
            left.Children.Add(_cats);
            left.Children.Add(new ScrollViewer { Content = _products, VerticalScrollBarVisibility = ScrollBarVisibility.Auto });

            var body = new Grid();
            body.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5, GridUnitType.Star) });
            body.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(6, GridUnitType.Star) });
            Grid.SetColumn(right, 1);
            body.Children.Add(left);
            body.Children.Add(right);

            var root = new DockPanel();
            DockPanel.SetDock(_lblHeader, Dock.Top);
            root.Children.Add(_lblHeader);
            root.Children.Add(body);
            Content = root;

            Loaded += (s, e) =>
            {
                try { _campaigns = CampaignPricing.LoadAll(); } catch { }
                LoadCategories();
                Reload();
                if (AutoOpenCheckout && _order != null) Checkout();
            };
        }

        private static Button AddButton(Panel parent, string text, Action click)
        {
            var b = new Button { Content = text, Margin = new Thickness(3), Padding = new Thickness(10, 6, 10, 6) };
            b.Click += (s, e) =>
            {
                try { click(); }
                catch (Exception ex)
                {
                    Logger.Error("WpfTableOrderWindow", text + ": " + ex.Message);
                    ThemedMessageBox.Show(Window.GetWindow(b), ex.Message, "Adisyon", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            };
            parent.Children.Add(b);
            return b;
        }

        private static string UserName =>
            MainPage.user != null && MainPage.user.Count > 0 ? MainPage.user[0].USERNAME ?? "" : "";

        private static string DefaultPrinter
        {
            get
            {
                try { return new DBOperations().GetSetting("PRINTNAME") ?? ""; } catch { return ""; }
            }
        }

        // ---------------- menü ----------------
        private void LoadCategories()
        {
            _cats.Children.Clear();
            var cats = RestaurantMenuFilter.GetMenuCategories().Where(c => c.CATID > 0 && !c.DELETED).ToList();
            AddButton(_cats, "Tümü", () => { _catId = 0; LoadProducts(); });
            foreach (var c in cats)
            {
                int id = c.CATID;
                var b = AddButton(_cats, c.NAME, () => { _catId = id; LoadProducts(); });
                try { b.Background = RestaurantCategoryStyleStore.BuildBrush(RestaurantCategoryStyleStore.Get(id), false); } catch { }
            }
            LoadProducts();
        }

        private void LoadProducts()
        {
            string search = (_txtSearch.Text ?? "").Trim();
            List<BARCODEDIMENSION> rows;
            if (DataServiceFactory.UseRemote)
                rows = RemoteRestaurantClient.GetMenuProducts(_catId, search);
            else
            {
                rows = RestaurantMenuFilter.GetMenuProducts(_catId, search);
                if (rows.Count == 0) rows = RestaurantMenuFilter.SearchProductsForCurrentMode(_catId, search);
            }
            _products.Children.Clear();
            foreach (var p in rows.Take(200))
            {
                var product = p;
                var price = CampaignPricing.Resolve(_campaigns, p.BARCODE, p.CATID, p.SALESPRICE);
                var label = p.NAME + "\n" + string.Format(CultureInfo.GetCultureInfo("tr-TR"), "₺ {0:N2}", price.Price) +
                            (price.Applied ? " 🏷" : "");
                var b = AddButton(_products, label, () => AddProduct(product));
                b.Width = 150;
                b.Height = 64;
            }
        }

        private void AddProduct(BARCODEDIMENSION p)
        {
            if (!EnsureOrder()) return;
            var camp = CampaignPricing.Resolve(_campaigns, p.BARCODE, p.CATID, p.SALESPRICE);
            double price = camp.Price;
            string name = p.NAME, modJson = null;
            var groups = RestaurantModifierHelper.GetGroupsForProduct(p.BARCODE);
            if (groups != null && groups.Count > 0)
            {
                var dlg = new WpfModifierPickDialog(p.NAME, price, groups) { Owner = this };
                if (dlg.ShowDialog() != true) return;
                price += dlg.TotalExtraPrice;
                modJson = dlg.SelectionJson;
            }
            RestaurantDataHelper.AddOrderItem(_order.Id, new RestOrderItem
            {
                Barcode = p.BARCODE,
                Name = name,
                Quantity = 1,
                UnitPrice = price,
                Kdv = p.KDV,
                ModifierJson = modJson,
                CampaignName = camp.CampaignName,
                AddedByUserId = DBOperations.activeUser
            });
            Reload();
        }

        /// <summary>Masada açık adisyon yoksa ilk üründe açılır (masasız pencere gel-al adisyonu açar).</summary>
        private bool EnsureOrder()
        {
            if (_order != null) return true;
            if (!RestaurantAuth.Require(this, RestaurantStaffPermissions.OpenTable)) return false;
            _order = _table == null || _table.Id <= 0
                ? RestaurantDataHelper.OpenNewWalkInOrder(UserName, "")
                : RestaurantDataHelper.OpenNewOrder(_area != null ? _area.Id : _table.AreaId, _table.Id, UserName, 1);
            return _order != null;
        }

        // ---------------- adisyon ----------------
        private void Reload()
        {
            if (_order != null)
            {
                _order = RestaurantDataHelper.GetOrderById(_order.Id) ?? _order;
                _items = RestaurantDataHelper.GetOrderItems(_order.Id) ?? new List<RestOrderItem>();
            }
            _grid.ItemsSource = null;
            _grid.ItemsSource = _items;
            var tr = CultureInfo.GetCultureInfo("tr-TR");
            _lblHeader.Text = Title + (_order != null ? "   ·   " + _order.GuestCount + " kişi   ·   " + _order.Id : "   ·   (boş masa)");
            _lblTotals.Text = _order == null ? "" : string.Format(tr, "Ara toplam ₺ {0:N2}   Kuver ₺ {1:N2}/kişi   Servis %{2:0.##}   İndirim ₺ {3:N2}   TOPLAM ₺ {4:N2}",
                _order.GrossTotal, _order.CoverFeePerGuest, _order.ServicePercent, _order.DiscountTotal, _order.ComputeNetTotal());
        }

        private List<RestOrderItem> Selected()
        {
            return _grid.SelectedItems.OfType<RestOrderItem>().ToList();
        }

        private RestOrderItem SelectedOne()
        {
            var it = _grid.SelectedItem as RestOrderItem;
            if (it == null)
                ThemedMessageBox.Show(this, "Önce bir kalem seçin.", "Adisyon", MessageBoxButton.OK, MessageBoxImage.Information);
            return it;
        }

        private void ChangeQuantity(int delta)
        {
            var it = SelectedOne();
            if (it == null || it.Cancelled) return;
            double q = it.Quantity + delta;
            if (q > 0.0001)
                RestaurantDataHelper.UpdateOrderItemQuantity(_order.Id, it.Id, q);
            else if (!it.SentToKitchen)
                RestaurantDataHelper.RemoveOrderItem(_order.Id, it.Id);
            else
            {
                ThemedMessageBox.Show(this, "Mutfağa gönderilmiş kalem için «Kalem iptal» kullanın.", "Adisyon",
                    MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            Reload();
        }

        private void EditNote()
        {
            var it = SelectedOne();
            if (it == null) return;
            var note = PromptInputDialog.Show(this, "Kalem notu:", it.Name, it.Note ?? "");
            if (note == null) return;
            RestaurantDataHelper.UpdateOrderItemNote(_order.Id, it.Id, note.Trim());
            Reload();
        }

        /// <summary>Mutfağa yalnız bekleyen miktar gider (sonradan eklenen adet dahil); basılamazsa kalemler beklemede kalır.</summary>
        private void SendToKitchen()
        {
            if (_order == null || !RestaurantAuth.Require(this, RestaurantStaffPermissions.SendKitchen)) return;
            var pending = _items.Where(i => i.HasPendingKitchen).ToList();
            if (pending.Count == 0)
            {
                ThemedMessageBox.Show(this, "Mutfağa gönderilecek yeni kalem yok.", "Mutfak", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            var slip = KitchenTicketPrinter.PendingSlip(pending);
            string def = DefaultPrinter;
            var printed = KitchenTicketPrinter.Print(_area, _table, _order, slip, UserName, def);
            if (printed.Count == 0 && string.IsNullOrWhiteSpace(def))
            {
                ThemedMessageBox.Show(this, "Mutfak yazıcısı tanımlı değil.", "Mutfak", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            foreach (var it in pending)
                RestaurantDataHelper.MarkItemSentToKitchen(_order.Id, it.Id, true);
            Reload();
        }

        private void SetKitchenStatus(KitchenItemStatus status, string action)
        {
            var sel = Selected().Where(i => !i.Cancelled).ToList();
            if (_order == null || sel.Count == 0 || !RestaurantAuth.Require(this, action)) return;
            RestaurantDataHelper.MarkItemsKitchenStatus(_order.Id, sel.Select(i => i.Id), status);
            Reload();
        }

        private void ToggleGratis()
        {
            var it = SelectedOne();
            if (it == null || it.Cancelled || !RestaurantAuth.RequireOrAdminApproval(this, RestaurantStaffPermissions.Gratis)) return;
            RestaurantDataHelper.SetItemGratis(_order.Id, it.Id, !it.IsGratis);
            Reload();
        }

        /// <summary>İptal: yetki + iptal şifresi; mutfağa gitmiş kalem için "HAZIRLAMAYIN" fişi basılır.</summary>
        private void CancelItem()
        {
            var it = SelectedOne();
            if (it == null || it.Cancelled) return;
            if (!RestaurantAuth.RequireOrAdminApproval(this, RestaurantStaffPermissions.CancelItem)) return;
            if (!RestaurantAuth.RequireCancelPassword(this, "Kalem iptali")) return;
            var reason = PromptInputDialog.Show(this, "İptal nedeni:", it.Name, "");
            if (reason == null) return;
            RestaurantDataHelper.SetItemCancelled(_order.Id, it.Id, true, reason);
            if (it.SentToKitchen)
            {
                try { KitchenTicketPrinter.PrintCancellation(_area, _table, _order, new List<RestOrderItem> { it }, UserName, DefaultPrinter, reason); }
                catch (Exception ex)
                {
                    ThemedMessageBox.Show(this, "İptal fişi yazdırılamadı:\n" + ex.Message, "Mutfak", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
            Reload();
        }

        private void EditGuests()
        {
            if (_order == null) return;
            var s = PromptInputDialog.Show(this, "Kişi sayısı:", "Kişi", _order.GuestCount.ToString(CultureInfo.InvariantCulture));
            int n;
            if (s == null || !int.TryParse(s.Trim(), out n) || n < 1) return;
            RestaurantDataHelper.UpdateOrderGuestCount(_order.Id, n);
            Reload();
        }

        private void EditCharges()
        {
            if (_order == null || !RestaurantAuth.Require(this, RestaurantStaffPermissions.Charges)) return;
            var dlg = new WpfChargesDialog(_order.GrossTotal, _order.GuestCount, _order.CoverFeePerGuest, _order.ServicePercent, _order.DiscountTotal) { Owner = this };
            if (dlg.ShowDialog() != true) return;
            RestaurantDataHelper.UpdateOrderCharges(_order.Id, dlg.CoverPerGuest, dlg.ServicePercent, dlg.DiscountTotal);
            Reload();
        }

        private void MoveOrMerge()
        {
            if (_order == null || !RestaurantAuth.Require(this, RestaurantStaffPermissions.SplitMove)) return;
            var dlg = new WpfMoveTableDialog(_order, _area, _table) { Owner = this };
            if (dlg.ShowDialog() != true) return;
            if (dlg.ChosenAction == "MOVE")
                RestaurantDataHelper.MoveOrderToTable(_order.Id, dlg.TargetAreaId, dlg.TargetTableId);
            else if (dlg.ChosenAction == "MERGE")
                RestaurantDataHelper.MergeOrders(_order.Id, dlg.TargetOrderId);
            else
                return;
            Close();
        }

        private void Split()
        {
            if (_order == null || !RestaurantAuth.Require(this, RestaurantStaffPermissions.SplitMove)) return;
            var dlg = new WpfSplitBillDialog(_items, _table != null ? _table.Id : -1) { Owner = this };
            if (dlg.ShowDialog() != true || dlg.SelectedItemIds.Count == 0) return;
            RestaurantDataHelper.SplitOrderToTable(_order.Id, dlg.SelectedItemIds, dlg.TargetAreaId, dlg.TargetTableId, UserName);
            Reload();
        }

        private void PrintBill()
        {
            if (_order == null) return;
            var r = ReceiptTicketPrinter.Print(_area, _table, _order, _items, UserName, DefaultPrinter, false);
            if (r == null || r.SentToPrinterCount == 0)
                ThemedMessageBox.Show(this, "Hesap fişi yazdırılamadı:\n" + (r != null && !string.IsNullOrWhiteSpace(r.LastError)
                    ? r.LastError : "Adisyon yazıcısı tanımlı değil."), "Fiş", MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        private void Takeaway()
        {
            if (!EnsureOrder()) return;
            var info = WpfTakeawayInfoDialog.Show(this, TakeawayInfoStore.Get(_order.Id));
            if (info == null) return;
            TakeawayInfoStore.Save(_order.Id, info);
            if (!string.IsNullOrWhiteSpace(info.CustomerName))
                RestaurantDataHelper.UpdateOrderCustomerName(_order.Id, info.CustomerName);
            TakeawayTicketPrinter.Print(_order, _items.Where(i => !i.Cancelled).ToList(), info, UserName, DefaultPrinter);
            Reload();
        }

        private void CancelOrder()
        {
            if (_order == null || !RestaurantAuth.RequireOrAdminApproval(this, RestaurantStaffPermissions.CancelOrder)) return;
            if (!RestaurantAuth.RequireCancelPassword(this, "Adisyon iptali")) return;
            var reason = PromptInputDialog.Show(this, "Adisyon iptal nedeni:", "Adisyon iptal", "");
            if (reason == null) return;
            RestaurantDataHelper.CancelOrder(_order.Id, reason);
            Close();
        }

        /// <summary>Ödeme: tamamı ya da seçilen kalemler; satış SALESFACT / PAYMENTHISTORY'ye yazılır.</summary>
        private void Checkout()
        {
            if (_order == null || !RestaurantAuth.Require(this, RestaurantStaffPermissions.Checkout)) return;
            var billable = _items.Where(i => !i.Cancelled && !i.IsGratis).ToList();
            if (billable.Count == 0)
            {
                ThemedMessageBox.Show(this, "Ödenecek kalem yok.", "Ödeme", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            var tr = CultureInfo.GetCultureInfo("tr-TR");
            string breakdown = string.Format(tr, "Ara toplam ₺ {0:N2}\nKuver ₺ {1:N2} × {2}\nServis %{3:0.##}\nİndirim ₺ {4:N2}",
                _order.GrossTotal, _order.CoverFeePerGuest, Math.Max(1, _order.GuestCount), _order.ServicePercent, _order.DiscountTotal);
            var dlg = new WpfRestaurantPaymentDialog(_order.ComputeNetTotal(), breakdown, billable) { Owner = this };
            if (dlg.ShowDialog() != true || dlg.Payments.Count == 0) return;
            var result = dlg.IsItemBasedPayment && dlg.SelectedItemIds.Count > 0
                ? RestaurantCheckoutHelper.CompletePartialItems(_order, _items, dlg.SelectedItemIds, dlg.Payments)
                : RestaurantCheckoutHelper.CompleteOrder(_order, _items, dlg.Payments);
            if (result.StockWarnings != null && result.StockWarnings.Count > 0)
                ThemedMessageBox.Show(this, string.Join("\n", result.StockWarnings), "Stok uyarısı", MessageBoxButton.OK, MessageBoxImage.Warning);
            if (result.OrderClosed)
                Close();
            else
                Reload();
        }
    }
}
