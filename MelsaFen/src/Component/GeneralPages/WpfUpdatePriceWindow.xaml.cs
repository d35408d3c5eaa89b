/*
 * Loads a product price list from the server for the first local company and shows each distinct
 * category as a checkbox. On confirmation, it raises local sales prices for products in the
 * checked categories and records each change. The constructor disables the update button.
 * Bg_DoWork runs the download on a BackgroundWorker and sends every UI change through
 * Dispatcher.Invoke. It re-enables the button only when the download succeeds. BtnUpdate_Click
 * then runs on the UI thread and joins the downloaded rows held in blist against local products by
 * barcode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelsaFen.Business;
using MelsaFen.Component.GeneralPages;
using MelsaFen.Data.utils;
using MelsaFen.Model.Api.Response;
using MelsaFen.utils;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using MelsaFen.Component;

namespace MelsaFen.Component.GeneralPages
{
    public partial class WpfUpdatePriceWindow : Window
    {
        /// <summary>
        /// Receives the exception message when downloadProductList fails.
        /// </summary>
        private string exMessage;
        private List<GetUpdateProductListResponse> blist2;
        /// <summary>
        /// Server rows stored by downloadProductList on the worker thread and read by the joins in
        /// BtnUpdate_Click; rows are appended to whatever the list already holds.
        /// </summary>
        private List<GetUpdateProductListResponse> blist = new List<GetUpdateProductListResponse>();
        private DBOperations dBOperations = new DBOperations();

        /// <summary>
        /// The update button stays disabled until Bg_DoWork reports a successful download, so the
        /// joins never run against an empty blist before loading.
        /// </summary>
        public WpfUpdatePriceWindow()
        {
            InitializeComponent();
            WpfToolWindowTheme.Prepare(this, true);
            // Placement waits for Loaded so the helper works on a window that already exists.
            Loaded += (_, __) => WpfWindowPlacementHelper.FitToWorkArea(this, 0.94, 0.92);
            blist2 = new List<GetUpdateProductListResponse>();
            btnUpdate.IsEnabled = false;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // DoWork runs on a pool thread, so downloadProductList and Bg_DoWork must marshal
            // every control access through Dispatcher.Invoke.
            var backgroundWorker = new BackgroundWorker();
            backgroundWorker.DoWork += Bg_DoWork;
            backgroundWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Returns true once the checkboxes are built and blist is filled. Any exception is caught,
        /// its message stored and false returned. This includes a NullReferenceException when
        /// GetAllCompany has no rows and FirstOrDefault yields null.
        /// </summary>
        private bool downloadProductList()
        {
            IEnumerable<IGrouping<string, GetUpdateProductListResponse>> usersGroupedByCountry;
            try
            {
                List<GetUpdateProductListResponse> list = UpdateDatabaseHelper.GetUpdateProducts(dBOperations.GetAllCompany().FirstOrDefault().ID);

                // Each distinct CATID becomes one checkbox. For example, rows with CATID A, A, B
                // give two checkboxes, A and B. The checkbox text is later compared with CATID to
                // filter rows.
                usersGroupedByCountry = list.GroupBy(u => u.CATID);

                // Invoke blocks until the UI thread has rebuilt the panel, so the checkboxes exist
                // before blist is filled and before true is returned.
                Dispatcher.Invoke(() =>
                {
                    panelCategories.Children.Clear();
                    foreach (IGrouping<string, GetUpdateProductListResponse> item in usersGroupedByCountry)
                    {
                        CheckBox cb = new CheckBox();
                        cb.Content = item.Key.ToString();
                        panelCategories.Children.Add(cb);
                    }
                });

                foreach (GetUpdateProductListResponse item in list)
                {
                    blist.Add(item);
                }

                return true;
            }
            catch (Exception exception)
            {
                exMessage = exception.Message;
                return false;
            }
        }

        /// <summary>
        /// On success it hides the status text and enables the update button. On failure it shows a
        /// translated error in the ModalDangerBrush resource, or red if that resource is missing.
        /// </summary>
        private void Bg_DoWork(object sender, DoWorkEventArgs e)
        {
            if (downloadProductList())
            {
                Dispatcher.Invoke(() =>
                {
                    txtStatus.Visibility = Visibility.Collapsed;
                    btnUpdate.IsEnabled = true;
                });
            }
            else
            {
                Dispatcher.Invoke(() =>
                {
                    txtStatus.Text = TranslateHelper.checkAndTranslate("Kategoriler yüklenemedi");
                    txtStatus.Foreground = TryFindResource("ModalDangerBrush") as Brush ?? new SolidColorBrush(Colors.Red);
                    txtStatus.Visibility = Visibility.Visible;
                });
            }
        }

        /// <summary>
        /// Unchecks the master box and every category box.
        /// </summary>
        private void BtnClear_Click(object sender, RoutedEventArgs e)
        {
            chkAllCategory.IsChecked = false;
            AllChecked(false);
        }

        private void ChkAllCategory_CheckedChanged(object sender, RoutedEventArgs e)
        {
            // IsChecked is a nullable bool, so an indeterminate state counts as unchecked.
            AllChecked(chkAllCategory.IsChecked == true);
        }

        /// <summary>
        /// Only CheckBox children are touched; any other element in the panel is skipped.
        /// </summary>
        private void AllChecked(bool isChecked)
        {
            foreach (var child in panelCategories.Children)
            {
                if (child is CheckBox checkBox)
                {
                    checkBox.IsChecked = isChecked;
                }
            }
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// The status text is shown and the button disabled before the confirmation prompt.
        /// Answering No reverts both.
        /// </summary>
        private void BtnUpdate_Click(object sender, RoutedEventArgs e)
        {
            Logger.Info("Update products from server on wpfpupdateprice", "Onclick updateProductsButton");
            int countUpdated = 0;
            txtStatus.Visibility = Visibility.Visible;
            txtStatus.Foreground = TryFindResource("TextPrimaryBrush") as Brush ?? new SolidColorBrush(Colors.Gray);
            txtStatus.Text = TranslateHelper.checkAndTranslate("Ürünler Güncelleniyor...");
            btnUpdate.IsEnabled = false;

            if (ThemedMessageBox.Show(
                this,
                string.Format(TranslateHelper.checkAndTranslate("Ürünlerin fiyatlarını güncellemek istiyor musunuz?")),
                string.Format(TranslateHelper.checkAndTranslate("Uyarı!")),
                MessageBoxButton.YesNo,
                MessageBoxImage.Warning
            ) == MessageBoxResult.Yes)
            {
                try
                {
                    // Local products are read once and reused for every selected category.
                    List<BARCODEDIMENSION> list = dBOperations.GetAllProducts();
                    blist2.Clear();
                    List<string> list2 = new List<string>();
                    // The checked boxes' text values are the CATID keys created in
                    // downloadProductList.
                    foreach (var child in panelCategories.Children)
                    {
                        if (child is CheckBox checkBox)
                        {
                            if (checkBox.IsChecked == true)
                            {
                                list2.Add(checkBox.Content.ToString());
                            }
                        }
                    }
                    foreach (string cat in list2)
                    {
                        Logger.Info("Select category from server on wpfpupdateprice", cat);
                        // Joins local products with server rows on BARCODE. A pair is kept only if
                        // its CATID equals cat, the server sales price is higher than the local
                        // one, and the local row has no UPDATEDDATE or the server date is later.
                        // For example, local 10.00 with no date against server 12.50 is selected
                        // and gets 12.50. Local 15.00 against server 12.00 is skipped, because
                        // prices are only raised.
                        IEnumerable<BARCODEDIMENSION> list3 = from a in (from b in list
                                                                         join c in blist on b.BARCODE equals c.BARCODE
                                                                         select new
                                                                         {
                                                                             A = b,
                                                                             B = c
                                                                         }).Where(a =>
                                                                         {
                                                                             if (cat == a.B.CATID && a.A != null && a.B.SALESPRICE > a.A.SALESPRICE)
                                                                             {
                                                                                 return !a.A.UPDATEDDATE.HasValue || a.B.UPDATEDDATE > a.A.UPDATEDDATE;
                                                                             }
                                                                             return false;
                                                                         })
                                                              select new BARCODEDIMENSION
                                                              {
                                                                  // Each new entity carries only the barcode and the
                                                                  // server's sales and buying prices.
                                                                  BARCODE = a.A.BARCODE,
                                                                  SALESPRICE = a.B.SALESPRICE,
                                                                  BUYINGPRICE = a.B.BUYINGPRICE
                                                              };
                        // ToList runs the lazy query once for the update. The query itself stays
                        // lazy and runs again later.
                        dBOperations.UpdateBarcodeDimensionEntity(list3.ToList());
                        DateTime dateNow = DateTime.Now;
                        // Repeats the predicate of list3, so each price change gets one history
                        // row. That row holds the local price as OLDVALUE and the server price as
                        // NEWVALUE, with TYPE 13 and the active user. All rows of a category share
                        // one timestamp.
                        IEnumerable<BARCODEVALUEHISTORY> history = from a in (from b in list
                                                                              join c in blist on b.BARCODE equals c.BARCODE
                                                                              select new
                                                                              {
                                                                                  A = b,
                                                                                  B = c
                                                                              }).Where(a =>
                                                                              {
                                                                                  if (cat == a.B.CATID && a.A != null && a.B.SALESPRICE > a.A.SALESPRICE)
                                                                                  {
                                                                                      return !a.A.UPDATEDDATE.HasValue || a.B.UPDATEDDATE > a.A.UPDATEDDATE;
                                                                                  }
                                                                                  return false;
                                                                              })
                                                                   select new BARCODEVALUEHISTORY
                                                                   {
                                                                       BARCODE = a.A.BARCODE,
                                                                       DATE = dateNow,
                                                                       TYPE = 13,
                                                                       OLDVALUE = a.A.SALESPRICE,
                                                                       NEWVALUE = a.B.SALESPRICE,
                                                                       USERID = DBOperations.activeUser
                                                                   };
                        dBOperations.BarcodeValueHistoryBulkInsert(history.ToList());
                        // Count enumerates the join again over the in-memory lists to add this
                        // category's changes to the total.
                        if (list3 != null)
                        {
                            countUpdated += list3.Count();
                        }
                    }
                    // The reported number is the sum over all selected categories.
                    ThemedMessageBox.Show(
                        this,
                         countUpdated + " " + string.Format(TranslateHelper.checkAndTranslate("ürün güncellendi.")),
                         string.Format(TranslateHelper.checkAndTranslate("Bilgi!")),
                         MessageBoxButton.OK,
                         MessageBoxImage.Information
                     );
                    txtStatus.Text = countUpdated + " " + string.Format(TranslateHelper.checkAndTranslate("ürün güncellendi."));
                    txtStatus.Visibility = Visibility.Visible;
                    btnUpdate.IsEnabled = true;
                }
                catch (Exception exception)
                {
                    // Categories handled before the failure have already been updated and logged,
                    // because each category is written separately. Pressing OK closes the window.
                    Logger.Error("Error update products from server on wpfupdateprice", exception.Message.ToString());
                    txtStatus.Visibility = Visibility.Collapsed;
                    btnUpdate.IsEnabled = true;
                    if (ThemedMessageBox.Show(
                        this,
                        string.Format(TranslateHelper.checkAndTranslate("Hata oluştu. Fiyat güncelleme işlemini tekrar deneyiniz.")) + "\n" + exception.Message,
                        string.Format(TranslateHelper.checkAndTranslate("Uyarı!")),
                        MessageBoxButton.OK,
                        MessageBoxImage.Error
                    ) == MessageBoxResult.OK)
                    {
                        Close();
                    }
                }
            }
            else
            {
                // Declining the prompt leaves prices untouched and restores the idle state.
                txtStatus.Visibility = Visibility.Collapsed;
                btnUpdate.IsEnabled = true;
            }
        }
    }
}
