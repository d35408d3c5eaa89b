/*
 * Shows the pending mobile notifications from MobileNotifyStore as cards and lets the cashier act
 * on each one. The card's buttons depend on the notification type. A payment request opens the
 * table's order window with checkout. A kitchen request prints the items the kitchen has not had
 * yet. A receipt request prints the bill. Every card can also be marked done or dismissed. Each
 * status change is followed by MobileNotifyHub.RaiseChanged, and a Reload rebuilds the whole list
 * from the store. Orders are re-read by id every time, and the payment, open-order and kitchen
 * paths refuse orders that are no longer Open.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using MelsaFen.Business;
using MelsaFen.utils;
using MelsaFen.utils.Restaurant;

namespace MelsaFen.Component.RestaurantPages
{
    /// <summary>
    /// Mobil (WelsaVia) bildirimler: Kasaya bildir (PaymentRequest) · Mutfak bildir (KitchenPrint).
    /// Her bildirim ilgili masadaki AÇIK adisyonu açar; orada Hızlı Ödeme acilir (kasa)
    /// veya mutfak bildirimliyse direkt KOT yazdirilir.
    /// </summary>
    public partial class WpfMobileNotifiesWindow : Window
    {
        public WpfMobileNotifiesWindow()
        {
            // Called before InitializeComponent, as its name requires, so the XAML is loaded with
            // the preset dictionaries already merged.
            WpfToolWindowTheme.MergePresetDictionariesBeforeInitializeComponent(this);
            InitializeComponent();
            // A theme preparation failure is swallowed, so the window still opens with its default
            // look.
            try { WpfToolWindowTheme.Prepare(this, true); } catch { }
            // The first fill waits for Loaded so that ListPanel and lblEmpty exist. After that,
            // only the refresh button and the actions below reload the list.
            Loaded += (s, e) => Reload();
        }

        private void btnRefresh_Click(object sender, RoutedEventArgs e) => Reload();

        /// <summary>
        /// Rebuilds every card from scratch. The empty label is driven by the raw count, so a list
        /// that holds only null entries shows neither cards nor the label.
        /// </summary>
        private void Reload()
        {
            ListPanel.Children.Clear();
            var list = MobileNotifyStore.GetPending();
            lblEmpty.Visibility = list.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
            foreach (var n in list)
            {
                if (n == null) continue;
                ListPanel.Children.Add(BuildCard(n));
            }
        }

        /// <summary>
        /// Builds a three-row card: a header with the kind and location, an info line with time,
        /// total, requester and note, and a row of action buttons. Each button closure captures
        /// this notification.
        /// </summary>
        private FrameworkElement BuildCard(MobileNotifyItem n)
        {
            // Unknown types are shown as their raw Type text, and a null type shows "Bildirim".
            string kind = n.Type == "KitchenPrint" ? "Mutfak bildir"
                : n.Type == "PaymentRequest" ? "Kasaya bildir"
                : n.Type == "ReceiptPrint" ? "Fiş bildir"
                : (n.Type ?? "Bildirim");
            // Example: AreaName "Bahçe" and TableName "5" give "Bahçe · 5". With no area the table
            // name stands alone, or the location is empty when that is null too.
            string location = !string.IsNullOrWhiteSpace(n.AreaName)
                ? (n.AreaName + " · " + n.TableName) : (n.TableName ?? "");
            // CreatedAt is converted to local time before formatting. The tr-TR culture makes a
            // total of 1234.5 read "1.234,50 ₺".
            string tStr = n.CreatedAt.ToLocalTime().ToString("HH:mm", CultureInfo.GetCultureInfo("tr-TR"));
            string totStr = n.NetTotal.ToString("N2", CultureInfo.GetCultureInfo("tr-TR")) + " ₺";

            var card = new Border
            {
                Background = TryBrush("Surface1Brush", Brushes.WhiteSmoke),
                CornerRadius = new CornerRadius(10),
                Padding = new Thickness(12),
                Margin = new Thickness(0, 0, 0, 10),
                BorderBrush = TryBrush("SurfaceBorderBrush", Brushes.Transparent),
                BorderThickness = new Thickness(1)
            };
            var grid = new Grid();
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var header = new TextBlock
            {
                Text = kind + "  ·  " + location,
                FontWeight = FontWeights.Bold,
                FontSize = 14,
                Foreground = TryBrush("TextPrimaryBrush", Brushes.Black)
            };
            Grid.SetRow(header, 0);
            grid.Children.Add(header);

            var info = new TextBlock
            {
                Text = tStr + "  ·  " + totStr
                    + (string.IsNullOrWhiteSpace(n.RequestedByUser) ? "" : "  ·  " + n.RequestedByUser)
                    + (string.IsNullOrWhiteSpace(n.Note) ? "" : "\n" + n.Note),
                FontSize = 12,
                Margin = new Thickness(0, 4, 0, 8),
                TextWrapping = TextWrapping.Wrap,
                Foreground = TryBrush("TextMutedBrush", Brushes.Gray)
            };
            Grid.SetRow(info, 1);
            grid.Children.Add(info);

            var actions = new StackPanel { Orientation = Orientation.Horizontal };
            Grid.SetRow(actions, 2);
            // The primary buttons are chosen by Type. Every card then ends with the muted "Tamam"
            // (done) and "Kapat" (dismissed) buttons.
            if (n.Type == "PaymentRequest")
            {
                actions.Children.Add(MakeBtn("Aç / Ödeme", () => OpenPayment(n), false));
            }
            else if (n.Type == "KitchenPrint")
            {
                actions.Children.Add(MakeBtn("Yazdır KOT", () => PrintKitchen(n), false));
                actions.Children.Add(MakeBtn("Adisyonu aç", () => OpenOrderOnly(n), false));
            }
            else if (n.Type == "ReceiptPrint")
            {
                actions.Children.Add(MakeBtn("Hesap fişi", () => PrintReceipt(n), false));
                actions.Children.Add(MakeBtn("Adisyonu aç", () => OpenOrderOnly(n), false));
            }
            else
            {
                actions.Children.Add(MakeBtn("Aç", () => OpenOrderOnly(n), false));
            }
            actions.Children.Add(MakeBtn("Tamam", () => MarkDone(n), true));
            actions.Children.Add(MakeBtn("Kapat", () => MarkDismissed(n), true));
            grid.Children.Add(actions);

            card.Child = grid;
            return card;
        }

        /// <summary>
        /// Muted buttons take the surface background with primary text, and the others take the
        /// accent blue with white text. Any exception thrown by the action is logged and shown in a
        /// message box instead of leaving the click handler.
        /// </summary>
        private Button MakeBtn(string text, Action onClick, bool muted = false)
        {
            var b = new Button
            {
                Content = text,
                Margin = new Thickness(0, 0, 8, 0),
                Padding = new Thickness(12, 6, 12, 6),
                Cursor = Cursors.Hand,
                BorderThickness = new Thickness(0),
                FontWeight = FontWeights.SemiBold
            };
            b.Background = muted
                ? TryBrush("SurfaceBgBrush", Brushes.Gainsboro)
                : TryBrush("AccentBlueBrush", Brushes.DodgerBlue);
            b.Foreground = muted
                ? TryBrush("TextPrimaryBrush", Brushes.Black)
                : Brushes.White;
            b.Click += (s, e) =>
            {
                try { onClick(); }
                catch (Exception ex) { Logger.Error("WpfMobileNotifiesWindow", ex.Message); ThemedMessageBox.Show(this, ex.Message, "Bildirim", MessageBoxButton.OK, MessageBoxImage.Error); }
            };
            return b;
        }

        /// <summary>
        /// The status is set to "acked" and announced before the modal order window opens. If the
        /// order is no longer open, OpenOrderWindow has already dismissed the notification, so the
        /// method stops.
        /// </summary>
        private void OpenPayment(MobileNotifyItem n)
        {
            MobileNotifyStore.UpdateStatus(n.Id, "acked");
            MobileNotifyHub.RaiseChanged();

            if (!OpenOrderWindow(n, autoCheckout: true)) return;

            // Hızlı Ödeme kapatıldıysa tamam; adisyon hâlâ açıksa kasa bildirimi okunmuş sayılır.
            MobileNotifyStore.UpdateStatus(n.Id, "done");
            MobileNotifyHub.RaiseChanged();
            Reload();
        }

        /// <summary>
        /// Unlike OpenPayment, the status stays "acked" after the window closes, unless
        /// OpenOrderWindow dismissed it because the order was closed.
        /// </summary>
        private void OpenOrderOnly(MobileNotifyItem n)
        {
            MobileNotifyStore.UpdateStatus(n.Id, "acked");
            MobileNotifyHub.RaiseChanged();
            OpenOrderWindow(n, autoCheckout: false);
            Reload();
        }

        /// <summary>Bildirimdeki siparişi doğrulayıp siparişi bildirimin masa bilgisiyle açar.
        /// true → açıldı, false → adisyon artık açık değil (kayıt dismissed yapıldı).</summary>
        private bool OpenOrderWindow(MobileNotifyItem n, bool autoCheckout)
        {
            // The order is re-read instead of trusting the notification, because the table may
            // have been paid or closed since the notification was sent.
            RestOrder order = RestaurantDataHelper.GetOrderById(n.OrderId);
            if (order == null || order.Status != RestOrderStatus.Open)
            {
                ThemedMessageBox.Show(this, "Açık adisyon bulunamadı (kapatılmış olabilir).", "Bildirim",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                MobileNotifyStore.UpdateStatus(n.Id, "dismissed");
                MobileNotifyHub.RaiseChanged();
                Reload();
                return false;
            }
            // Alan/masa önce kayıtlı listeden aranır; bulunamazsa siparişin verisinden oluşturulur.
            RestArea area = (RestaurantDataHelper.GetAreas() ?? new List<RestArea>())
                .FirstOrDefault(a => a != null && a.Id == order.AreaId)
                ?? new RestArea { Id = order.AreaId, Name = n.AreaName ?? "" };

            RestTable table = (RestaurantDataHelper.GetTables() ?? new List<RestTable>())
                .FirstOrDefault(t => t != null && t.Id == order.TableId)
                ?? new RestTable { Id = order.TableId, Name = n.TableName ?? "", AreaId = order.AreaId };

            var win = new WpfTableOrderWindow(area, table, order);
            win.Owner = this;
            // Set before ShowDialog so the order window already knows to open checkout when it
            // shows.
            win.AutoOpenCheckout = autoCheckout;
            win.ShowDialog();
            return true;
        }

        /// <summary>
        /// Prints a kitchen ticket for the order's items still pending for the kitchen. When the
        /// notification names items, only those are printed. The items are marked sent only after a
        /// print counted as successful.
        /// </summary>
        private void PrintKitchen(MobileNotifyItem n)
        {
            RestOrder order = RestaurantDataHelper.GetOrderById(n.OrderId);
            if (order == null || order.Status != RestOrderStatus.Open)
            {
                ThemedMessageBox.Show(this, "Açık adisyon bulunamadı.", "KOT",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                MobileNotifyStore.UpdateStatus(n.Id, "dismissed");
                MobileNotifyHub.RaiseChanged();
                Reload();
                return;
            }
            var items = (RestaurantDataHelper.GetOrderItems(order.Id) ?? new List<RestOrderItem>())
                .Where(i => i != null && i.HasPendingKitchen)
                .ToList();
            if (n.ItemIds != null && n.ItemIds.Count > 0)
            {
                // The ids are matched case-insensitively. Example: ItemIds ["a1","B2"] with
                // pending items a1, b2 and c3 prints a1 and b2. Ids that are already sent or
                // unknown simply drop out.
                var wanted = new HashSet<string>(n.ItemIds, StringComparer.OrdinalIgnoreCase);
                items = items.Where(i => wanted.Contains(i.Id)).ToList();
            }
            // Nothing left to send counts as handled, so the notification is closed as "done"
            // without printing.
            if (items.Count == 0)
            {
                ThemedMessageBox.Show(this, "Mutfağa gönderilecek kalem yok (hepsi gönderilmiş olabilir).", "KOT",
                    MessageBoxButton.OK, MessageBoxImage.Information);
                MobileNotifyStore.UpdateStatus(n.Id, "done");
                MobileNotifyHub.RaiseChanged();
                Reload();
                return;
            }

            // Unlike OpenOrderWindow, no fallback area or table is built here, so a missing one
            // reaches the printer as null.
            RestArea area = (RestaurantDataHelper.GetAreas() ?? new List<RestArea>())
                .FirstOrDefault(a => a != null && a.Id == order.AreaId);
            RestTable table = (RestaurantDataHelper.GetTables() ?? new List<RestTable>())
                .FirstOrDefault(t => t != null && t.Id == order.TableId);
            string def = "";
            // The PRINTNAME setting is the default printer name. A failed read leaves it empty.
            try { def = new DBOperations().GetSetting("PRINTNAME") ?? ""; } catch { }
            string waiter = n.RequestedByUser ?? "";
            List<int> ok;
            // A print exception returns early without changing the request status.
            // Only what the kitchen has not had yet is sent, as the table window's send does.
            try { ok = KitchenTicketPrinter.Print(area, table, order, KitchenTicketPrinter.PendingSlip(items), waiter, def); }
            catch (Exception ex)
            {
                ThemedMessageBox.Show(this, "KOT yazdırılamadı:\n" + ex.Message, "KOT",
                    MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            // The print counts as successful when the printer returned at least one entry, or when
            // a default printer name is set even though the list is empty. Only when both are
            // missing does it warn and leave everything unchanged.
            bool anyOk = false;
            if (ok != null && ok.Count > 0) anyOk = true;
            if (!anyOk && !string.IsNullOrWhiteSpace(def)) anyOk = true;
            if (!anyOk)
            {
                ThemedMessageBox.Show(this, "Mutfak yazıcısı tanımlı değil.", "KOT",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            // Marking the items after the success check means a failed or skipped print leaves
            // them pending for the next attempt.
            foreach (var it in items)
                RestaurantDataHelper.MarkItemSentToKitchen(order.Id, it.Id, true);

            MobileNotifyStore.UpdateStatus(n.Id, "done");
            MobileNotifyHub.RaiseChanged();
            ThemedMessageBox.Show(this, "KOT yazdırıldı.", "KOT", MessageBoxButton.OK, MessageBoxImage.Information);
            Reload();
        }

        /// <summary>
        /// Prints the bill for the whole order. There is no Open check here, so the bill of a
        /// closed order can be printed again. When the order is missing, the notification status is
        /// left unchanged.
        /// </summary>
        private void PrintReceipt(MobileNotifyItem n)
        {
            RestOrder order = RestaurantDataHelper.GetOrderById(n.OrderId);
            if (order == null)
            {
                ThemedMessageBox.Show(this, "Adisyon bulunamadı.", "Fiş",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            // All items are passed without any kitchen or id filtering.
            List<RestOrderItem> items = RestaurantDataHelper.GetOrderItems(order.Id) ?? new List<RestOrderItem>();
            RestArea area = (RestaurantDataHelper.GetAreas() ?? new List<RestArea>())
                .FirstOrDefault(a => a != null && a.Id == order.AreaId);
            RestTable table = (RestaurantDataHelper.GetTables() ?? new List<RestTable>())
                .FirstOrDefault(t => t != null && t.Id == order.TableId);
            try
            {
                string def = "";
                try { def = new DBOperations().GetSetting("PRINTNAME") ?? ""; } catch { }
                ReceiptTicketPrinter.PrintResult pr =
                    ReceiptTicketPrinter.Print(area, table, order, items, n.RequestedByUser ?? "", def, false);
                // At least one job must reach a printer. Otherwise the printer's LastError, or a
                // generic message, is shown and the status stays as it was.
                if (pr == null || pr.SentToPrinterCount == 0)
                {
                    ThemedMessageBox.Show(this, "Hesap fişi yazdırılamadı:\n"
                        + (pr != null && !string.IsNullOrWhiteSpace(pr.LastError)
                            ? pr.LastError
                            : "Adisyon/varsayılan yazıcı bulunamadı."), "Fiş",
                        MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                MobileNotifyStore.UpdateStatus(n.Id, "done");
                MobileNotifyHub.RaiseChanged();
                Reload();
            }
            catch (Exception ex)
            {
                ThemedMessageBox.Show(this, "Fiş yazdırılamadı:\n" + ex.Message, "Fiş",
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Closes the notification as handled without touching the order.
        /// </summary>
        private void MarkDone(MobileNotifyItem n)
        {
            MobileNotifyStore.UpdateStatus(n.Id, "done");
            MobileNotifyHub.RaiseChanged();
            Reload();
        }

        /// <summary>
        /// Closes the notification as not acted on, the same status OpenOrderWindow and
        /// PrintKitchen set for orders that are no longer open.
        /// </summary>
        private void MarkDismissed(MobileNotifyItem n)
        {
            MobileNotifyStore.UpdateStatus(n.Id, "dismissed");
            MobileNotifyHub.RaiseChanged();
            Reload();
        }

        /// <summary>
        /// Returns the application resource under the key only when it is a Brush. A missing key, a
        /// resource of another type, no running Application, or any lookup exception all give the
        /// fallback.
        /// </summary>
        private static Brush TryBrush(string key, Brush fallback)
        {
            try
            {
                if (Application.Current?.TryFindResource(key) is Brush b) return b;
            }
            catch { }
            return fallback;
        }
    }
}
