/*
 * Shows one day's restaurant reservations in a list and edits one reservation at a time in a side
 * form. On load it caches areas and tables from RestaurantDataHelper, then Reload fills the list
 * from ReservationStore for the date in dpDate. Each row is a Border whose Tag carries its
 * RestReservation. Selecting a row calls LoadFormFor, which makes that record _editing; ResetForm
 * clears _editing and disables the form, and the New button re-enables it with _editing still null
 * so Save creates a record. Save validates the fields, checks table conflicts, writes through
 * ReservationStore.Upsert, then reloads both list and form.
 */
using MetroFramework.Forms;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using MelsaFen.Business;
using MelsaFen.utils;
using MelsaFen.utils.Restaurant;

namespace MelsaFen.Component.RestaurantPages
{
    public partial class WpfReservationsWindow : Window
    {
        /// <summary>
        /// Cached once in InitWindow; used for the area combo and for turning ids into names in
        /// list rows. A null result from the helper becomes an empty list, so the lookups never see
        /// null.
        /// </summary>
        private List<RestArea> _areas = new List<RestArea>();
        /// <summary>
        /// Cached table list; RebindTablesForSelectedArea filters it by area and ResolveTableName
        /// searches it.
        /// </summary>
        private List<RestTable> _tables = new List<RestTable>();
        /// <summary>
        /// The record the form is bound to, or null when the form is blank or holds a new entry.
        /// Save updates this instance in place when it is set.
        /// </summary>
        private RestReservation _editing;
        /// <summary>
        /// True while the form is filled from code, so cbArea_SelectionChanged does not rebind
        /// tables in the middle of a fill.
        /// </summary>
        private bool _suppressFormEvents;

        public WpfReservationsWindow()
        {
            // Theme dictionaries are merged before InitializeComponent so resources named in the
            // markup already exist when it is parsed. Theme failures are swallowed and the window
            // opens unthemed.
            try { WpfToolWindowTheme.MergePresetDictionariesBeforeInitializeComponent(this); } catch { }
            InitializeComponent();
            try { WpfToolWindowTheme.Prepare(this, true); } catch { }
            // Data loading waits for Loaded, so the named controls are built and the window exists
            // as an owner for error dialogs.
            Loaded += (s, e) => InitWindow();
        }

        private void InitWindow()
        {
            try
            {
                _areas = RestaurantDataHelper.GetAreas() ?? new List<RestArea>();
                _tables = RestaurantDataHelper.GetTables() ?? new List<RestTable>();

                dpDate.SelectedDate = DateTime.Today;
                // Only active areas are offered, in SortOrder.
                cbArea.ItemsSource = _areas.Where(a => a.Active).OrderBy(a => a.SortOrder).ToList();

                // Reload runs before ResetForm because ResetForm copies dpDate's date into the
                // form date picker.
                Reload();
                ResetForm();
            }
            catch (Exception ex)
            {
                Logger.Error("WpfReservationsWindow.Init", ex.Message);
                ThemedMessageBox.Show(this, "Ekran açılırken hata: " + ex.Message, "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void Reload()
        {
            try
            {
                // With no date picked, today is used.
                var day = dpDate.SelectedDate ?? DateTime.Today;
                var all = ReservationStore.GetForDate(day);
                // The list holds ready-built Border elements, not the records themselves;
                // lstReservations_SelectionChanged reads each record back from the Border's Tag.
                lstReservations.ItemsSource = all.Select(BuildListItem).ToList();
                // Load errors are only logged, so a failed reload leaves the previous list on
                // screen.
                lblCount.Text = all.Count + " kayıt";
                lblEmpty.Visibility = all.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
            }
            catch (Exception ex) { Logger.Error("WpfReservationsWindow.Reload", ex.Message); }
        }

        private Border BuildListItem(RestReservation r)
        {
            var container = new StackPanel { Orientation = Orientation.Vertical };

            // Üst satır: saat + durum chip + müşteri
            var line1 = new DockPanel { LastChildFill = true };

            // The time badge and the status chip share the status colour from StatusBgBrush.
            var timeBox = new Border
            {
                Background = StatusBgBrush(r),
                CornerRadius = new CornerRadius(6),
                Padding = new Thickness(6, 2, 6, 2),
                Margin = new Thickness(0, 0, 8, 0),
                Child = new TextBlock { Text = r.StartsAt.ToString("HH:mm"), Foreground = Brushes.White, FontWeight = FontWeights.Bold, FontSize = 12 }
            };
            // DockPanel docks children in the order they are added, so the left badge and right
            // chip go in before the customer name, which fills the remaining middle space.
            DockPanel.SetDock(timeBox, Dock.Left);
            line1.Children.Add(timeBox);

            var chip = new Border
            {
                Background = StatusBgBrush(r),
                CornerRadius = new CornerRadius(4),
                Padding = new Thickness(5, 1, 5, 1),
                Margin = new Thickness(0, 0, 0, 0),
                HorizontalAlignment = HorizontalAlignment.Right,
                Child = new TextBlock { Text = r.StatusLabel, Foreground = Brushes.White, FontSize = 10, FontWeight = FontWeights.SemiBold }
            };
            DockPanel.SetDock(chip, Dock.Right);
            line1.Children.Add(chip);

            // Theme brushes are used when present, with fixed fallback colours otherwise.
            var custText = TryFindResource("TextPrimaryBrush") as Brush ?? Brushes.White;
            var mutedText = TryFindResource("TextMutedBrush") as Brush
                            ?? new SolidColorBrush(Color.FromRgb(168, 174, 182));
            var cust = new TextBlock
            {
                Text = string.IsNullOrWhiteSpace(r.CustomerName) ? "(isim yok)" : r.CustomerName,
                FontWeight = FontWeights.SemiBold,
                FontSize = 14,
                Foreground = custText,
                VerticalAlignment = VerticalAlignment.Center,
                TextTrimming = TextTrimming.CharacterEllipsis,
            };
            line1.Children.Add(cust);

            container.Children.Add(line1);

            // Alt satır: kişi sayısı + alan/masa
            string areaName = ResolveAreaName(r.AreaId);
            string tableName = ResolveTableName(r.TableId);
            // A table name is appended only when the record has a table, e.g. area "Terrace" and
            // table "T4" give "Terrace / T4"; with no table the area name stands alone.
            if (!string.IsNullOrEmpty(tableName)) areaName = areaName + " / " + tableName;

            container.Children.Add(new TextBlock
            {
                Text = "👥 " + r.GuestCount + " kişi  ·  " + areaName + (string.IsNullOrWhiteSpace(r.Phone) ? "" : "  ·  ☎ " + r.Phone),
                Foreground = mutedText,
                FontSize = 11,
                Margin = new Thickness(0, 4, 0, 0),
                TextTrimming = TextTrimming.CharacterEllipsis
            });

            var brushBg = TryFindResource("SurfaceBgBrush") as Brush ?? new SolidColorBrush(Color.FromRgb(31, 35, 42));
            var brushBorder = TryFindResource("Surface1Brush") as Brush ?? new SolidColorBrush(Color.FromArgb(34, 255, 255, 255));

            var outer = new Border
            {
                Background = brushBg,
                CornerRadius = new CornerRadius(10),
                Padding = new Thickness(12, 10, 12, 10),
                BorderBrush = brushBorder,
                BorderThickness = new Thickness(1),
                Child = container,
                Tag = r,
                Cursor = System.Windows.Input.Cursors.Hand,
            };
            outer.Effect = new System.Windows.Media.Effects.DropShadowEffect
            {
                BlurRadius = 6,
                Opacity = 0.18,
                ShadowDepth = 1,
                Color = System.Windows.Media.Colors.Black
            };
            return outer;
        }

        private Brush StatusBgBrush(RestReservation r)
        {
            // A new brush is made on each call, so the badge and chip of one row get separate
            // instances of the same colour.
            switch (r.Status)
            {
                case ReservationStatus.Confirmed: return new SolidColorBrush(Color.FromRgb(46, 134, 222));
                case ReservationStatus.Seated:    return new SolidColorBrush(Color.FromRgb(16, 185, 129));
                case ReservationStatus.NoShow:    return new SolidColorBrush(Color.FromRgb(107, 114, 128));
                case ReservationStatus.Cancelled: return new SolidColorBrush(Color.FromRgb(231, 76, 60));
                // Any status not listed above gets the amber colour.
                default: return new SolidColorBrush(Color.FromRgb(245, 158, 11));
            }
        }

        private string ResolveAreaName(int areaId)
        {
            // An area id not in the cache gives a dash instead of failing.
            var a = _areas.FirstOrDefault(x => x.Id == areaId);
            return a == null ? "—" : a.Name;
        }

        private string ResolveTableName(int tableId)
        {
            // Zero or a negative id means no table and gives an empty string, which BuildListItem
            // treats as no table part.
            if (tableId <= 0) return "";
            var t = _tables.FirstOrDefault(x => x.Id == tableId);
            // A table id missing from the cache shows as "#" plus the id, e.g. 17 gives "#17".
            return t == null ? "#" + tableId : t.Name;
        }

        // ---------- Form ----------

        private void ResetForm()
        {
            // Clearing _editing first means RebindTablesForSelectedArea below keeps only active
            // tables.
            _editing = null;
            _suppressFormEvents = true;
            try
            {
                lblFormTitle.Text = "Rezervasyon Detayı";
                lblFormHint.Text = "Soldan bir kayıt seçin veya ‘Yeni Rezervasyon’ ile başlayın.";

                txtCustomer.Text = "";
                txtPhone.Text = "";
                // The new form date follows the day shown in the list.
                dpFormDate.SelectedDate = dpDate.SelectedDate ?? DateTime.Today;
                txtTime.Text = "19:00";
                txtDuration.Text = "120";
                txtGuests.Text = "2";
                cbArea.ItemsSource = _areas.Where(a => a.Active).OrderBy(a => a.SortOrder).ToList();
                cbArea.SelectedIndex = _areas.Count > 0 ? 0 : -1;
                // The table combo is rebound by hand because _suppressFormEvents stops the area
                // change event from doing it.
                RebindTablesForSelectedArea();
                cbStatus.SelectedIndex = 0;
                txtNotes.Text = "";

                bdConflictWarn.Visibility = Visibility.Collapsed;
                btnDelete.Visibility = Visibility.Collapsed;
                // The form stays disabled until a row is chosen or New is pressed.
                gridDetail.IsEnabled = false;
            }
            finally { _suppressFormEvents = false; }
        }

        private void LoadFormFor(RestReservation r)
        {
            // _editing must be set before RebindTablesForSelectedArea so an inactive table already
            // on this record stays in the combo.
            _editing = r;
            _suppressFormEvents = true;
            try
            {
                lblFormTitle.Text = "Rezervasyon · " + r.StartsAt.ToString("dd.MM.yyyy HH:mm");
                lblFormHint.Text = "Oluşturulma: " + r.CreatedAt.ToString("dd.MM.yyyy HH:mm")
                                   + (string.IsNullOrEmpty(r.CreatedByUser) ? "" : " · " + r.CreatedByUser);

                txtCustomer.Text = r.CustomerName ?? "";
                txtPhone.Text = r.Phone ?? "";
                dpFormDate.SelectedDate = r.StartsAt.Date;
                txtTime.Text = r.StartsAt.ToString("HH:mm");
                txtDuration.Text = r.DurationMinutes.ToString(CultureInfo.InvariantCulture);
                txtGuests.Text = r.GuestCount.ToString(CultureInfo.InvariantCulture);
                // An inactive area is still listed when it is this record's own area, so
                // SelectedValue below can find it.
                cbArea.ItemsSource = _areas.Where(a => a.Active || a.Id == r.AreaId).OrderBy(a => a.SortOrder).ToList();
                cbArea.SelectedValue = r.AreaId;
                RebindTablesForSelectedArea();
                // The table is selected only after the combo is rebound for the record's area; if
                // the id is not in that area's list, the fallback to the placeholder applies.
                cbTable.SelectedValue = r.TableId;
                cbStatus.SelectedValue = ((int)r.Status).ToString();
                txtNotes.Text = r.Notes ?? "";

                btnDelete.Visibility = Visibility.Visible;
                gridDetail.IsEnabled = true;
                bdConflictWarn.Visibility = Visibility.Collapsed;
            }
            finally { _suppressFormEvents = false; }
        }

        private void RebindTablesForSelectedArea()
        {
            int areaId = 0;
            // With no area selected, or a value that is not an int, areaId stays 0.
            if (cbArea.SelectedValue != null) int.TryParse(cbArea.SelectedValue.ToString(), out areaId);

            // Row 0, "(masa atama)", stands for no table, so choosing it makes Save store TableId
            // 0 and skip the conflict check.
            var filtered = new List<RestTable>
            {
                new RestTable { Id = 0, Name = "(masa atama)", AreaId = areaId }
            };
            // Tables of the selected area that are active, or that are the edited record's own
            // table, sorted by Id.
            filtered.AddRange(_tables.Where(t => (t.Active || (_editing != null && t.Id == _editing.TableId)) && t.AreaId == areaId).OrderBy(t => t.Id));

            cbTable.ItemsSource = filtered;
            // If nothing is selected after rebinding, the placeholder row is chosen.
            if (cbTable.SelectedIndex < 0) cbTable.SelectedIndex = 0;
        }

        private void dpDate_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            Reload();
        }

        private void btnToday_Click(object sender, RoutedEventArgs e)
        {
            // If the date was already today the picker may raise no change event, so Reload is
            // called directly as well.
            dpDate.SelectedDate = DateTime.Today;
            Reload();
        }

        private void btnNew_Click(object sender, RoutedEventArgs e)
        {
            ResetForm();
            // ResetForm leaves the form disabled; it is enabled here for a new entry while
            // _editing stays null.
            gridDetail.IsEnabled = true;
            lblFormTitle.Text = "Yeni Rezervasyon";
            lblFormHint.Text = "Müşteri ve zaman bilgisini doldurun, kaydedin.";
            // Clearing the list selection raises SelectionChanged with no item, which the handler
            // ignores, so the blank form stays.
            lstReservations.SelectedIndex = -1;
        }

        private void lstReservations_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only rows built by BuildListItem carry a reservation in Tag; a null selection does
            // nothing.
            if (lstReservations.SelectedItem is Border b && b.Tag is RestReservation r)
                LoadFormFor(r);
        }

        private void cbArea_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Ignores combo changes made by ResetForm or LoadFormFor.
            if (_suppressFormEvents) return;
            RebindTablesForSelectedArea();
        }

        private void btnCancelEdit_Click(object sender, RoutedEventArgs e)
        {
            ResetForm();
            lstReservations.SelectedIndex = -1;
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            if (_editing == null) return;
            if (ThemedMessageBox.Show(this,
                    "'" + (_editing.CustomerName ?? "?") + "' rezervasyonunu silmek istiyor musunuz?",
                    "Sil", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                return;

            try
            {
                // The form is reset before reloading so it no longer points at the deleted record.
                ReservationStore.Delete(_editing.Id);
                ResetForm();
                Reload();
            }
            catch (Exception ex)
            {
                Logger.Error("WpfReservationsWindow.Delete", ex.Message);
                ThemedMessageBox.Show(this, "Silinemedi: " + ex.Message, "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(txtCustomer.Text))
                {
                    ThemedMessageBox.Show(this, "Müşteri adı zorunludur.", "Uyarı", MessageBoxButton.OK, MessageBoxImage.Warning);
                    txtCustomer.Focus();
                    return;
                }

                DateTime baseDate = dpFormDate.SelectedDate ?? DateTime.Today;
                DateTime parsedStart;
                if (!TryParseTime(txtTime.Text, baseDate, out parsedStart))
                {
                    ThemedMessageBox.Show(this, "Saat formatı geçersiz. Örnek: 19:30", "Uyarı", MessageBoxButton.OK, MessageBoxImage.Warning);
                    txtTime.Focus();
                    return;
                }

                int duration;
                // A blank, non-numeric or under-15 duration becomes 120, e.g. "10" is saved as 120
                // minutes.
                if (!int.TryParse((txtDuration.Text ?? "").Trim(), out duration) || duration < 15) duration = 120;

                int guests;
                // Guest counts below 1 or not numeric become 1, e.g. "0" is saved as 1.
                if (!int.TryParse((txtGuests.Text ?? "").Trim(), out guests) || guests < 1) guests = 1;

                // Combo values that fail to parse leave these defaults: no area, no table, status
                // 1.
                int areaId = 0, tableId = 0, statusInt = 1;
                if (cbArea.SelectedValue != null) int.TryParse(cbArea.SelectedValue.ToString(), out areaId);
                if (cbTable.SelectedValue != null) int.TryParse(cbTable.SelectedValue.ToString(), out tableId);
                if (cbStatus.SelectedValue != null) int.TryParse(cbStatus.SelectedValue.ToString(), out statusInt);

                // Çakışma uyarısı (sadece masa atanmışsa). Kullanıcı Yes derse yine de kaydet.
                if (tableId > 0)
                {
                    // Conflicts are checked only for an assigned table; the edited record's Id is
                    // passed, or null for a new one.
                    var conflict = ReservationStore.FindConflict(tableId, parsedStart, duration,
                                                                 _editing != null ? _editing.Id : null);
                    if (conflict != null)
                    {
                        // The warning stays visible in the form; answering No returns before
                        // anything is saved.
                        bdConflictWarn.Visibility = Visibility.Visible;
                        lblConflictWarn.Text = "⚠ Bu masa için aynı saatte başka rezervasyon var: "
                            + conflict.StartsAt.ToString("HH:mm") + " - " + conflict.EndsAt.ToString("HH:mm")
                            + " · " + (conflict.CustomerName ?? "?");
                        if (ThemedMessageBox.Show(this,
                                lblConflictWarn.Text + "\n\nYine de kaydedilsin mi?",
                                "Çakışma", MessageBoxButton.YesNo, MessageBoxImage.Warning)
                            != MessageBoxResult.Yes)
                            return;
                    }
                    else bdConflictWarn.Visibility = Visibility.Collapsed;
                }

                bool isNew = _editing == null;
                // A new record gets CreatedAt now; an existing one is changed in place, so a
                // failed Upsert can leave _editing holding values that were not stored.
                var r = _editing ?? new RestReservation { CreatedAt = DateTime.Now };
                r.CustomerName = txtCustomer.Text.Trim();
                r.Phone = (txtPhone.Text ?? "").Trim();
                r.AreaId = areaId;
                r.TableId = tableId;
                r.StartsAt = parsedStart;
                r.DurationMinutes = duration;
                r.GuestCount = guests;
                r.Notes = (txtNotes.Text ?? "").Trim();
                r.Status = (ReservationStatus)statusInt;
                if (isNew)
                {
                    try
                    {
                        // The creator name is taken from the first logged-in user entry, and any
                        // failure here is ignored so saving goes on.
                        if (MainPage.user != null && MainPage.user.Count > 0)
                            r.CreatedByUser = MainPage.user[0].USERNAME ?? "";
                    }
                    catch { }
                }

                ReservationStore.Upsert(r);

                // Form date'i değiştiyse list'i o tarihe sync et
                if (r.StartsAt.Date != (dpDate.SelectedDate ?? DateTime.Today).Date)
                    dpDate.SelectedDate = r.StartsAt.Date;

                Reload();
                // Reload rebuilds every row and drops the list selection, so the form is bound to
                // the saved record again directly.
                _editing = r;
                LoadFormFor(r);
            }
            catch (Exception ex)
            {
                Logger.Error("WpfReservationsWindow.Save", ex.Message);
                ThemedMessageBox.Show(this, "Kaydedilemedi: " + ex.Message, "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Kullanıcıdan gelen saat stringini reservation tarihine bağlar.
        /// Kabul edilen formatlar: "19:30", "19.30", "1930".
        /// </summary>
        private static bool TryParseTime(string text, DateTime baseDate, out DateTime result)
        {
            // On failure result holds baseDate at its own time of day.
            result = baseDate;
            if (string.IsNullOrWhiteSpace(text)) return false;
            // Dots become colons so "19.30" is read like "19:30".
            string s = text.Trim().Replace(".", ":");

            DateTime parsed;
            // The exact formats are tried first; the general invariant and Turkish culture parses
            // are fallbacks for other shapes.
            if (DateTime.TryParseExact(s, new[] { "H:mm", "HH:mm", "H:m", "Hmm", "HHmm" },
                                       CultureInfo.InvariantCulture, DateTimeStyles.None, out parsed)
                || DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.None, out parsed)
                || DateTime.TryParse(s, CultureInfo.GetCultureInfo("tr-TR"), DateTimeStyles.None, out parsed))
            {
                // Only hour and minute are kept and moved onto baseDate with seconds zeroed, e.g.
                // "1930" on 5 March gives 5 March 19:30:00.
                result = new DateTime(baseDate.Year, baseDate.Month, baseDate.Day, parsed.Hour, parsed.Minute, 0);
                return true;
            }
            return false;
        }
    }
}
