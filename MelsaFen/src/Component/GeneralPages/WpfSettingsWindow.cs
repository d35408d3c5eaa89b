/*
 * Switches this settings window between its pages and keeps each page's controls in step with
 * stored settings. LoadFormIntoHost collapses every page container, shows the one matching a tag
 * and calls that page's loader. Each loader reads values through a DBOperations instance, mostly
 * by setting key, and maps them onto radio buttons, combo indexes and text boxes. The matching
 * save handlers write those controls back under the same keys with the same value mappings. The
 * printer and label pages also redraw a live preview whenever their loaders or text fields change.
 */
using MetroFramework.Forms;
using System;
using System.Drawing.Printing;
using System.Windows;
using System.Windows.Input;
using System.Linq;
using System.Windows.Controls;
using MelsaFen.Data;
using WinFormsApp = System.Windows.Forms.Application;
using WinFormsCursor = System.Windows.Forms.Cursor;
using WinFormsCursors = System.Windows.Forms.Cursors;

namespace MelsaFen.Component.GeneralPages
{
    public partial class WpfSettingsWindow : System.Windows.Window
    {
        /// <summary>
        /// Shows one settings page chosen by tag. Every page container is collapsed first, so at
        /// most one is visible afterwards, and an unknown tag leaves them all collapsed. Any
        /// exception raised while a page loads is caught at the bottom and shown as an error box,
        /// so a half-loaded page can stay visible.
        /// </summary>
        private void LoadFormIntoHost(string formTag)
        {
            try
            {
                // Containers without a null check are dereferenced directly, so if one were null
                // the exception would land in the catch below and no page would be shown.
                pnlMultiPrice.Visibility = Visibility.Collapsed;
                if (scrStockTools != null) scrStockTools.Visibility = Visibility.Collapsed;
                pnlQuickSales.Visibility = Visibility.Collapsed;
                pnlLanguage.Visibility = Visibility.Collapsed;
                pnlBarcode.Visibility = Visibility.Collapsed;
                scrollPrinterSettings.Visibility = Visibility.Collapsed;
                pnlLabelSettings.Visibility = Visibility.Collapsed;
                pnlOdealSettings.Visibility = Visibility.Collapsed;
                pnlLicensePanel.Visibility = Visibility.Collapsed;
                if (scrAppMode != null) scrAppMode.Visibility = Visibility.Collapsed;
                if (scrThemeGallery != null) scrThemeGallery.Visibility = Visibility.Collapsed;
                if (pnlKdvRates != null) pnlKdvRates.Visibility = Visibility.Collapsed;
                if (scrMobileAccess != null) scrMobileAccess.Visibility = Visibility.Collapsed;
                if (scrCustomerDisplay != null) scrCustomerDisplay.Visibility = Visibility.Collapsed;
                if (HostPanel != null) HostPanel.Visibility = Visibility.Collapsed;

                // This one instance is passed to every page loader used during this call.
                DBOperations dbo = new DBOperations();

                switch (formTag)
                {
                    case "MultiPrice":
                        pnlMultiPrice.Visibility = Visibility.Visible;
                        // Only the exact value "1" selects on. Any other stored value, including
                        // an empty one, selects off.
                        string multiPriceStatus = dbo.GetSetting("MULTISALESPRICESTATUS");
                        if (multiPriceStatus == "1") radMultiPriceOn.IsChecked = true;
                        else radMultiPriceOff.IsChecked = true;
                        break;

                    // "Pagination" is an alias that opens the same stock tools page.
                    case "StockTools":
                    case "Pagination":
                        scrStockTools.Visibility = Visibility.Visible;
                        ApplyStockExportAdminVisibility();
                        string pagination = dbo.GetSetting("STOCKPAGEPAGINATION");
                        // Pagination defaults to on: an empty value counts as on, and only a value
                        // other than "" or "1" selects off.
                        if (pagination == "" || pagination == "1")
                        {
                            radPaginationOn.IsChecked = true;
                        }
                        else
                        {
                            radPaginationOff.IsChecked = true;
                        }
                        break;

                    case "QuickSales":
                        pnlQuickSales.Visibility = Visibility.Visible;
                        // The box is ticked only when the status is exactly "1".
                        chkQuickSalesActive.IsChecked = (dbo.QuickSalesStatusControl() == "1");
                        // Only 25, 30, 35 and 40 have their own options. Any other count, for
                        // example 22 or 0, falls back to the 20 option, the same default that
                        // btnSaveQuickSales_Click starts from.
                        int qsCount = dbo.GetQuickSalesMaxCount();
                        if (qsCount == 25) optQuickSales25.IsChecked = true;
                        else if (qsCount == 30) optQuickSales30.IsChecked = true;
                        else if (qsCount == 35) optQuickSales35.IsChecked = true;
                        else if (qsCount == 40) optQuickSales40.IsChecked = true;
                        else optQuickSales20.IsChecked = true;
                        break;

                    case "Language":
                        pnlLanguage.Visibility = Visibility.Visible;
                        // The combo indexes are fixed as 0 for TR, 1 for EN and 2 for AR, and
                        // btnSaveLanguage_Click maps them back the same way. Empty or unknown
                        // codes display as TR.
                        string lang = dbo.GetSetting("LANGUAGE");
                        if (lang == "TR") cmbLanguage.SelectedIndex = 0;
                        else if (lang == "EN") cmbLanguage.SelectedIndex = 1;
                        else if (lang == "AR") cmbLanguage.SelectedIndex = 2;
                        else cmbLanguage.SelectedIndex = 0;
                        break;

                    case "Barcode":
                        pnlBarcode.Visibility = Visibility.Visible;
                        break;

                    case "License":
                        pnlLicensePanel.Visibility = Visibility.Visible;
                        LoadLicenseQrPanel(dbo);
                        break;

                    case "MobileAccess":
                        // A null container breaks out early, which leaves every page collapsed.
                        if (scrMobileAccess == null) break;
                        scrMobileAccess.Visibility = Visibility.Visible;
                        InitMobileAccessPanel(dbo);
                        break;

                    case "CustomerDisplay":
                        if (scrCustomerDisplay == null) break;
                        scrCustomerDisplay.Visibility = Visibility.Visible;
                        InitCustomerDisplayPanel(dbo);
                        break;

                    // The printer tab's tag is "PointOfSale" (WpfSettingsWindow.Layout.cs); "Printer" stays as an alias.
                    case "PointOfSale":
                    case "Printer":
                        scrollPrinterSettings.Visibility = Visibility.Visible;
                        InitPrinterSettings(dbo);
                        break;

                    case "Labels":
                        pnlLabelSettings.Visibility = Visibility.Visible;
                        InitLabelSettings(dbo);
                        break;

                    case "Odeal":
                        pnlOdealSettings.Visibility = Visibility.Visible;
                        InitOdealSettings(dbo);
                        break;

                    case "AppMode":
                        if (scrAppMode == null) break;
                        scrAppMode.Visibility = Visibility.Visible;
                        // The comparison is ordinal and exact, so only "RESTAURANT" in that casing
                        // selects the restaurant option. Every other value shows market mode.
                        if (string.Equals(MelsaFen.utils.Restaurant.RestaurantMode.CurrentMode,
                            "RESTAURANT", StringComparison.Ordinal))
                            radAppModeRestaurant.IsChecked = true;
                        else
                            radAppModeMarket.IsChecked = true;
                        // The flag that guards the KDV page also guards app mode. Non-admins can
                        // see the current mode but cannot change or save it.
                        bool appModeAdmin = MelsaFen.utils.KdvRatesAccess.CanManage;
                        radAppModeMarket.IsEnabled = appModeAdmin;
                        radAppModeRestaurant.IsEnabled = appModeAdmin;
                        btnSaveAppMode.IsEnabled = appModeAdmin;
                        RefreshCancelPasswordPanel(appModeAdmin);
                        // Özellikler — YouTube player
                        if (chkYouTubePlayerEnabled != null)
                        {
                            // The handlers are detached while IsChecked is set from the stored
                            // feature state, so loading does not run ChkYouTubePlayer_Changed as
                            // if the user had toggled the box. Removing a handler that was never
                            // added does nothing, so the first visit works too.
                            chkYouTubePlayerEnabled.Checked   -= ChkYouTubePlayer_Changed;
                            chkYouTubePlayerEnabled.Unchecked -= ChkYouTubePlayer_Changed;
                            chkYouTubePlayerEnabled.IsChecked  = WpfYouTubePlayerWindow.IsFeatureEnabled();
                            chkYouTubePlayerEnabled.Checked   += ChkYouTubePlayer_Changed;
                            chkYouTubePlayerEnabled.Unchecked += ChkYouTubePlayer_Changed;
                        }
                        break;

                    case "Theme":
                        if (scrThemeGallery == null) break;
                        scrThemeGallery.Visibility = Visibility.Visible;
                        BuildThemeGalleryTiles();
                        break;

                    case "KdvRates":
                        // Non-admins get an information box and are sent on to the quick sales tab
                        // through the tab click handler. The break keeps the KDV panel hidden.
                        if (!MelsaFen.utils.KdvRatesAccess.CanManage)
                        {
                            MelsaFen.utils.ThemedMessageBox.Show(this,
                                "KDV listesini yalnızca Administrator hesabıyla giriş yapılmış oturum düzenleyebilir.",
                                "Yetki", MessageBoxButton.OK, MessageBoxImage.Information);
                            Tab_Click(btnTabQuickSales, null);
                            break;
                        }
                        pnlKdvRates.Visibility = Visibility.Visible;
                        ReloadKdvRatesListUi(dbo);
                        break;
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is shown. Controls already filled before the failure
                // keep their values.
                MelsaFen.utils.ThemedMessageBox.Show(this, "Sayfa yüklenirken hata oluştu:\n" + ex.Message, "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void btnSaveMultiPrice_Click(object sender, RoutedEventArgs e)
        {
            DBOperations db = new DBOperations();
            // Comparing the nullable IsChecked with true treats an unset radio as off, so the
            // stored value is always "1" or "0".
            db.UpdateSetting("MULTISALESPRICESTATUS", radMultiPriceOn.IsChecked == true ? "1" : "0");
            MelsaFen.utils.ThemedMessageBox.Show(this, "Ayar kaydedildi. Satış ekranına döndüğünüzde çoklu fiyat seçimi güncellenir.", "Bilgi", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void btnSavePagination_Click(object sender, RoutedEventArgs e)
        {
            DBOperations db = new DBOperations();
            // The value uses the same "1"/"0" encoding that the loader reads, where only a
            // non-empty value other than "1" means off.
            db.UpdateSetting("STOCKPAGEPAGINATION", radPaginationOn.IsChecked == true ? "1" : "0");

            // Açık stok (WPF) penceresi müşteri paneli gibi modeless; grid'i anında yeniden düzenle — restart gerektirmez.
            try
            {
                // Application.Current can be null when no WPF Application object exists, and then
                // no open stock window is updated. Otherwise each open WpfStockWindow re-applies
                // the saved value at once. Errors here are ignored, so the confirmation is still
                // shown.
                var wpfApp = System.Windows.Application.Current;
                if (wpfApp != null)
                    foreach (Window w in wpfApp.Windows)
                        if (w is Component.StockPages.WpfStockWindow sw)
                            sw.ApplyPaginationSettingFromDatabase();
            }
            catch { }

            MelsaFen.utils.ThemedMessageBox.Show(this, "Ayar kaydedildi. Açık stok penceresi varsa hemen güncellenir; aksi halde stok ekranına dönünce uygulanır.", "Bilgi", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// Import errors surface as an error box carrying the exception message, and the window
        /// stays open.
        /// </summary>
        private void btnStockImportSettings_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Program.EnsureWpfApplicationForHybridHost();
                MelsaFen.utils.ExcelImportHelper.ImportFromExcel(this);
            }
            catch (Exception ex)
            {
                MelsaFen.utils.ThemedMessageBox.Show(this, ex.Message, "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void btnStockExportSettings_Click(object sender, RoutedEventArgs e)
        {
            // The admin check runs before any dialog. The export then runs only when the password
            // window returns true and reports Verified, so cancelling or a failed check both end
            // quietly.
            if (!MelsaFen.utils.KdvRatesAccess.CanManage)
            {
                MelsaFen.utils.ThemedMessageBox.Show(this, "Stok dışa aktarma yalnızca «Administrator» hesabıyla giriş yapılmış oturumda kullanılabilir.", "Yetki",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            Program.EnsureWpfApplicationForHybridHost();
            var confirm = new WpfStockSensitivePasswordWindow("Dışa aktarma için şifre giriniz.")
            {
                Owner = this
            };
            if (confirm.ShowDialog() != true || !confirm.Verified)
                return;

            MelsaFen.utils.Export.AllProductsAfterPasswordVerified(null);
        }

        private void btnStockResetSettings_Click(object sender, RoutedEventArgs e)
        {
            Program.EnsureWpfApplicationForHybridHost();
            // The stock reset dialog is given this WPF window, wrapped by
            // WpfWin32Owner.FromWindow, as its owner.
            CrudWpfOperations.ShowStockReset(WpfWin32Owner.FromWindow(this));
        }

        private void btnSaveQuickSales_Click(object sender, RoutedEventArgs e)
        {
            DBOperations db = new DBOperations();
            db.UpdateSetting("QUICKSALESSTATUS", chkQuickSalesActive.IsChecked == true ? "1" : "0");
            // The count starts at 20, the same fallback the loader uses. The first checked option
            // in the 25 to 40 chain decides the value.
            int count = 20;
            if (optQuickSales25.IsChecked == true) count = 25;
            else if (optQuickSales30.IsChecked == true) count = 30;
            else if (optQuickSales35.IsChecked == true) count = 35;
            else if (optQuickSales40.IsChecked == true) count = 40;
            // Status and count are written separately, so the status is already saved if this call
            // fails.
            db.SetQuickSalesMaxCount(count);
            MelsaFen.utils.ThemedMessageBox.Show(this, "Hızlı Satış ayarları kaydedildi.", "Bilgi", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void btnSaveLanguage_Click(object sender, RoutedEventArgs e)
        {
            // With no selection nothing is saved and no restart happens.
            if (cmbLanguage.SelectedIndex != -1)
            {
                DBOperations db = new DBOperations();
                // Index 1 maps to EN, index 2 to AR, and index 0 stays TR, which mirrors the
                // loader's mapping.
                string selectedLang = "TR";
                if (cmbLanguage.SelectedIndex == 1) selectedLang = "EN";
                else if (cmbLanguage.SelectedIndex == 2) selectedLang = "AR";

                db.UpdateSetting("LANGUAGE", selectedLang);
                // Both the setting and ChangeUnitName receive the new code before the restart, so
                // both writes finish before the process ends.
                db.ChangeUnitName(selectedLang);
                MelsaFen.utils.ThemedMessageBox.Show(this, "Uygulama dili değiştirildi. Değişikliklerin aktif olabilmesi için uygulama yeniden başlatılıyor.", "Bilgi", MessageBoxButton.OK, MessageBoxImage.Information);
                // A new instance is started from the executable path first. Only then does this
                // one exit, which carries out the restart promised in the message.
                System.Diagnostics.Process.Start(WinFormsApp.ExecutablePath);
                WinFormsApp.Exit();
            }
        }

        /// <summary>
        /// Fills the license page from the first company record. A label lists its fields, and a QR
        /// image encodes the whole record. With no record, or on any failure, the QR is cleared and
        /// a message takes the label's place.
        /// </summary>
        private void LoadLicenseQrPanel(DBOperations dbo)
        {
            try
            {
                Data.utils.COMPANY company = dbo.GetAllCompany().FirstOrDefault();
                if (company == null)
                {
                    if (lblLicenseInfo != null) lblLicenseInfo.Text = "Firma kaydı bulunamadı.";
                    if (imgLicenseQr != null) imgLicenseQr.Source = null;
                    return;
                }

                if (lblLicenseInfo != null)
                    lblLicenseInfo.Text = "Firma: " + company.COMPANYNAME + "\nAd: " + company.CONTACTNAME + "\n" +
                                       "Soyad: " + company.CONTACTSURNAME + "\nTelefon: " + company.CONTACTMOBILE + "\n" +
                                       "Adres: " + company.COMPANYADRESS + "\nKurulum Yapan: " + company.INSTALLER + "\n" +
                                       "Kayıt Tarihi: " + company.REGISTRATIONDATE;

                if (lblLicenseSupport != null)
                {
                    try
                    {
                        string support = "0850 000 00 00".Trim();
                        lblLicenseSupport.Text = string.IsNullOrEmpty(support) ? "Destek: 0850 000 00 00" : "Destek: " + support;
                        // The support line is hidden when the chosen language is AR. If anything
                        // here throws, the catch still sets a fallback text.
                        lblLicenseSupport.Visibility = MelsaFen.utils.TranslateHelper.choosenLanguage == "AR"
                            ? Visibility.Collapsed : Visibility.Visible;
                    }
                    catch
                    {
                        lblLicenseSupport.Text = "Destek: 0850 000 00 00";
                    }
                }

                if (imgLicenseQr != null)
                {
                    // The QR payload is the complete company record serialized as JSON. It is
                    // encoded as UTF-8 with ECI disabled and drawn at 300 by 300 pixels.
                    string qrText = Newtonsoft.Json.JsonConvert.SerializeObject(company);
                    var encodingOptions = new ZXing.QrCode.QrCodeEncodingOptions
                    {
                        DisableECI = true,
                        CharacterSet = "UTF-8",
                        Width = 300,
                        Height = 300
                    };
                    var writer = new ZXing.BarcodeWriter();
                    writer.Format = ZXing.BarcodeFormat.QR_CODE;
                    writer.Options = encodingOptions;

                    // The bitmap is disposed when this block ends, so the image source built from
                    // it has to stay valid without it.
                    using (var bitmap = writer.Write(qrText))
                    {
                        imgLicenseQr.Source = BitmapToImageSource(bitmap);
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures do not open a dialog. The QR is cleared and the info label shows the
                // error as formatted by LicenseHelper.FormatUserError.
                if (imgLicenseQr != null) imgLicenseQr.Source = null;
                if (lblLicenseInfo != null) lblLicenseInfo.Text = "QR oluşturulamadı: " + MelsaFen.utils.LicenseHelper.FormatUserError(ex);
            }
        }

        private void btnSaveLicense_Click(object sender, RoutedEventArgs e)
        {
            // When the terminal guard reports a block, no license check runs.
            if (MelsaFen.DataAccess.TerminalGuard.Block(null, "Lisans girişi.")) return;

            try
            {
                DBOperations dbo = new DBOperations();
                // The expected key is derived from the first company record, first through
                // Hash.GetIDs and then through HashHelper.CreateLicenseKey. Input is trimmed and
                // upper-cased before the exact comparison, so case and surrounding spaces are
                // ignored.
                string hashed = MelsaFen.utils.Hash.GetIDs(dbo.GetAllCompany().FirstOrDefault());
                string keyy = txtNewLicense.Text.Trim().ToUpper();

                if (keyy == Business.HashHelper.CreateLicenseKey(hashed))
                {
                    // Only a key that matches is stored, and the upper-cased form is what gets
                    // saved.
                    dbo.EnterLicense(keyy);
                    MelsaFen.utils.ThemedMessageBox.Show(this, "Lisansınız başarıyla güncellendi.", "Bilgi", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else
                {
                    MelsaFen.utils.ThemedMessageBox.Show(this, "Girilen lisans anahtarı geçersizdir. Lütfen kontrol edin.", "Uyarı!", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
            catch (Exception ex)
            {
                MelsaFen.utils.ThemedMessageBox.Show(this, MelsaFen.utils.LicenseHelper.FormatUserError(ex), "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void InitPrinterSettings(DBOperations dbo)
        {
            txtPrintTitle.Text = dbo.GetPrintTitle();
            txtPrintSubTitle.Text = dbo.GetPrintSubTitle();

            // The list is cleared first so that repeat visits do not add the installed printers
            // twice. If the stored printer is not installed, nothing is selected, and saving then
            // keeps the stored name because the save skips a null selection.
            cmbPrinterSelect.Items.Clear();
            foreach (string printer in PrinterSettings.InstalledPrinters)
            {
                cmbPrinterSelect.Items.Add(printer);
            }
            cmbPrinterSelect.SelectedItem = dbo.GetPrinterName();

            // Stored values map as 1 for always, 2 for never and 3 for button. Any other value
            // leaves the radios as they were, and saving writes "3" whenever neither of the first
            // two is checked.
            int printControl = dbo.GetPrintControl();
            if (printControl == 1) optPrintAlways.IsChecked = true;
            else if (printControl == 2) optPrintNever.IsChecked = true;
            else if (printControl == 3) optPrintWithButton.IsChecked = true;

            string printType = dbo.GetPrintType();
            // Only the exact text "POS-58" selects that option. Every other value, including
            // empty, shows POS-80.
            if (printType == "POS-58") optPrintPos58.IsChecked = true;
            else optPrintPos80.IsChecked = true;

            txtScaleBegin.Text = dbo.GetScalesBeginCount();
            txtScaleEnd.Text = dbo.GetScalesEndCount();

            string scaleType = dbo.GetScalesType();
            if (!string.IsNullOrEmpty(scaleType))
            {
                // The scale type is stored 1-based while the combo index is 0-based, so "2"
                // selects index 1. Out-of-range numbers leave the selection unchanged. A
                // non-numeric value makes Convert.ToInt32 throw, which skips the fields below and
                // lands in LoadFormIntoHost's catch.
                int index = Convert.ToInt32(scaleType) - 1;
                if (index >= 0 && index < cmbScaleType.Items.Count)
                    cmbScaleType.SelectedIndex = index;
            }

            string stickerType = dbo.GetPrintStickerType();
            // Only "1" selects the new label layout. Saving writes "1" or "0" the same way.
            if (stickerType == "1") optPrintNewLabel.IsChecked = true;
            else optPrintOldLabel.IsChecked = true;

            string headerFont = dbo.GetSetting("PRINT_HEADER_FONTSIZE");
            // Blank values show defaults: header 16, body 12, footer 12, and 32 characters per
            // line.
            txtPrintHeaderFont.Text = string.IsNullOrWhiteSpace(headerFont) ? "16" : headerFont;
            string bodyFont = dbo.GetSetting("PRINT_BODY_FONTSIZE");
            txtPrintBodyFont.Text = string.IsNullOrWhiteSpace(bodyFont) ? "12" : bodyFont;
            string footerFont = dbo.GetSetting("PRINT_FOOTER_FONTSIZE");
            txtPrintFooterFont.Text = string.IsNullOrWhiteSpace(footerFont) ? "12" : footerFont;
            string lineChar = dbo.GetSetting("PRINT_CHAR_PER_LINE");
            txtPrintLineChar.Text = string.IsNullOrWhiteSpace(lineChar) ? "32" : lineChar;
            chkPackageServiceReceipt.IsChecked = (dbo.GetSetting("PACKAGESERVICERCEIPT") == "1");
            // The cash drawer box is ticked only for "1" and is skipped if the control is absent.
            if (chkCashDrawer != null)
                chkCashDrawer.IsChecked = dbo.GetSetting("CASH_DRAWER_ENABLED") == "1";

            // The preview is refreshed once after every field is filled, so it matches the loaded
            // values rather than the last single edit.
            Preview_TextChanged(null, null);
        }

        /// <summary>
        /// Redraws the receipt preview from the title and font text boxes, then cascades into the
        /// label preview. It returns early if any of the three guarded preview labels is null.
        /// </summary>
        private void Preview_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (lblPreviewTitle == null || lblPreviewSubTitle == null || lblPreviewBody1 == null) return;

            lblPreviewTitle.Text = string.IsNullOrWhiteSpace(txtPrintTitle.Text) ? "ANA BAŞLIK" : txtPrintTitle.Text;
            lblPreviewSubTitle.Text = string.IsNullOrWhiteSpace(txtPrintSubTitle.Text) ? "ALT BAŞLIK" : txtPrintSubTitle.Text;

            // Each size falls back to its default when the text does not parse or lies outside 8
            // to 30. For example, "40" gives a header of 16, while "9" stays 9.
            double f1 = 16; if (!double.TryParse(txtPrintHeaderFont.Text, out f1) || f1 < 8 || f1 > 30) f1 = 16;
            double f2 = 12; if (!double.TryParse(txtPrintBodyFont.Text, out f2) || f2 < 8 || f2 > 30) f2 = 12;
            double f3 = 12; if (!double.TryParse(txtPrintFooterFont.Text, out f3) || f3 < 8 || f3 > 30) f3 = 12;

            lblPreviewTitle.FontSize = f1;
            // The subtitle is 4 points smaller than the header only when the header is above 10:
            // 16 gives 12, and 10 stays 10.
            lblPreviewSubTitle.FontSize = f1 > 10 ? f1 - 4.0 : f1;
            lblPreviewBody1.FontSize = f2;
            lblPreviewBody1Price.FontSize = f2;
            lblPreviewBody2.FontSize = f2;
            lblPreviewBody2Price.FontSize = f2;
            // Totals are 2 points larger than the body, except at the minimum body size of 8,
            // which gives 9: a body of 12 gives totals of 14.
            lblPreviewTotalTitle.FontSize = f2 > 8 ? f2 + 2.0 : f2 + 1.0;
            lblPreviewTotal.FontSize = f2 > 8 ? f2 + 2.0 : f2 + 1.0;
            lblPreviewFooter.FontSize = f3;

            // Casting the null to RoutedEventArgs selects the RoutedEventArgs overload rather than
            // the TextChanged or SelectionChanged ones.
            LabelPreview_Changed(null, (RoutedEventArgs)null);
        }

        private void btnSavePrinterSettings_Click(object sender, RoutedEventArgs e)
        {
            DBOperations db = new DBOperations();
            // Titles are stored trimmed and upper-cased, so "  abc " is saved as "ABC".
            db.SetPrintTitle(txtPrintTitle.Text.Trim().ToUpper());
            db.SetPrintSubTitle(txtPrintSubTitle.Text.Trim().ToUpper());

            // With no printer selected, the stored printer name is left unchanged.
            if (cmbPrinterSelect.SelectedItem != null)
                db.SetPrintName(cmbPrinterSelect.SelectedItem.ToString());

            if (optPrintPos58.IsChecked == true) db.SetPrintType("POS-58");
            else db.SetPrintType("POS-80");

            if (optPrintAlways.IsChecked == true) db.SetPrintControl("1");
            else if (optPrintNever.IsChecked == true) db.SetPrintControl("2");
            else db.SetPrintControl("3");

            // The combo index is stored 1-based, so index 0 saves "1", matching the loader's minus
            // one. With no selection, the stored type stays as it was.
            if (cmbScaleType.SelectedIndex != -1) db.SetScalesType((cmbScaleType.SelectedIndex + 1).ToString());
            db.SetPrintStickerType(optPrintNewLabel.IsChecked == true ? "1" : "0");

            int scaleBegin, scaleEnd;
            // The scale counts are saved only when both parse as integers and their sum is at most
            // 13. For example, 7 and 5 give 12 and both are saved, while 7 and 7 give 14, which
            // shows a warning and saves neither. Empty or non-numeric input is skipped silently.
            // Everything else below is still saved and the success message still appears.
            if (!string.IsNullOrEmpty(txtScaleBegin.Text) && !string.IsNullOrEmpty(txtScaleEnd.Text) &&
                int.TryParse(txtScaleBegin.Text, out scaleBegin) && int.TryParse(txtScaleEnd.Text, out scaleEnd))
            {
                if (scaleBegin + scaleEnd <= 13)
                {
                    db.SetScalesBeginCount(scaleBegin.ToString());
                    db.SetScalesEndCount(scaleEnd.ToString());
                }
                else
                {
                    MelsaFen.utils.ThemedMessageBox.Show(this, "Baştan ve sondan alınacak barkod sayılarının toplamı 13'ten fazla olamaz!", "Uyarı", MessageBoxButton.OK, MessageBoxImage.None);
                }
            }

            // Font and line fields are stored exactly as typed. Only the preview applies the 8 to
            // 30 fallback.
            db.UpdateSetting("PRINT_HEADER_FONTSIZE", txtPrintHeaderFont.Text);
            db.UpdateSetting("PRINT_BODY_FONTSIZE", txtPrintBodyFont.Text);
            db.UpdateSetting("PRINT_FOOTER_FONTSIZE", txtPrintFooterFont.Text);
            db.UpdateSetting("PRINT_CHAR_PER_LINE", txtPrintLineChar.Text);
            db.UpdateSetting("PACKAGESERVICERCEIPT", chkPackageServiceReceipt.IsChecked == true ? "1" : "0");
            // An absent cash drawer control is saved as "0".
            db.UpdateSetting("CASH_DRAWER_ENABLED", chkCashDrawer != null && chkCashDrawer.IsChecked == true ? "1" : "0");

            // Invalidate runs after every print setting has been written.
            MelsaFen.utils.PrintFontSettings.Invalidate();
            MelsaFen.utils.ThemedMessageBox.Show(this, "Yazıcı ve terazi ayarları kaydedildi.", "Bilgi", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void btnTestCashDrawer_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The selected printer is saved before the test, so the drawer test uses the
                // current choice. Its name stays stored even if the rest of the page is never
                // saved.
                if (cmbPrinterSelect.SelectedItem != null)
                    new DBOperations().SetPrintName(cmbPrinterSelect.SelectedItem.ToString());

                // The Boolean that TryOpen returns decides between the sent-command message and
                // the could-not-send warning. An exception shows a third message.
                bool ok = MelsaFen.utils.CashDrawerHelper.TryOpen(true);
                MelsaFen.utils.ThemedMessageBox.Show(this,
                    ok ? "Açma komutu yazıcıya gönderildi." + "\n" + "Çekmece açılmadıysa kabloyu (RJ11), yazıcı sürücüsünü ve çekmece modelini kontrol edin."
                       : "Komut gönderilemedi." + "\n" + "Yazıcı seçili mi? Yazıcı açık ve Windows’ta görünür mü?",
                    "Para çekmecesi", MessageBoxButton.OK,
                    ok ? MessageBoxImage.Information : MessageBoxImage.Warning);
            }
            catch (Exception ex)
            {
                MelsaFen.utils.ThemedMessageBox.Show(this, "Test başarısız:\n" + ex.Message, "Para çekmecesi", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Loads the label page. Blank sizes get defaults: header 12, product 10, price 12, barcode
        /// height 50, width 40 and height 30. Each hide box is ticked only for "1".
        /// </summary>
        private void InitLabelSettings(DBOperations dbo)
        {
            string headerFont = dbo.GetSetting("LABEL_HEADER_FONTSIZE");
            txtLabelHeaderFont.Text = string.IsNullOrWhiteSpace(headerFont) ? "12" : headerFont;

            string productFont = dbo.GetSetting("LABEL_PRODUCT_FONTSIZE");
            txtLabelProductFont.Text = string.IsNullOrWhiteSpace(productFont) ? "10" : productFont;

            string priceFont = dbo.GetSetting("LABEL_PRICE_FONTSIZE");
            txtLabelPriceFont.Text = string.IsNullOrWhiteSpace(priceFont) ? "12" : priceFont;

            string barcodeHeight = dbo.GetSetting("LABEL_BARCODE_HEIGHT");
            txtLabelBarcodeHeight.Text = string.IsNullOrWhiteSpace(barcodeHeight) ? "50" : barcodeHeight;

            if (chkHideLabelHeader != null) chkHideLabelHeader.IsChecked = (dbo.GetSetting("LABEL_HIDE_HEADER") == "1");
            if (chkHideLabelProduct != null) chkHideLabelProduct.IsChecked = (dbo.GetSetting("LABEL_HIDE_PRODUCT") == "1");
            if (chkHideLabelPrice != null) chkHideLabelPrice.IsChecked = (dbo.GetSetting("LABEL_HIDE_PRICE") == "1");
            if (chkHideLabelBarcode != null) chkHideLabelBarcode.IsChecked = (dbo.GetSetting("LABEL_HIDE_BARCODE") == "1");

            string lblWidth = dbo.GetSetting("LABEL_WIDTH");
            txtLabelWidth.Text = string.IsNullOrWhiteSpace(lblWidth) ? "40" : lblWidth;

            string lblHeight = dbo.GetSetting("LABEL_HEIGHT");
            txtLabelHeight.Text = string.IsNullOrWhiteSpace(lblHeight) ? "30" : lblHeight;

            string yerliUretim = dbo.GetSetting("LABEL_YERLI_URETIM");
            // This box defaults to ticked when no value is stored, and only a stored value other
            // than "1" clears it.
            chkLabelYerliUretim.IsChecked = string.IsNullOrEmpty(yerliUretim) || yerliUretim == "1";

            string textAlign = dbo.GetSetting("LABEL_TEXT_ALIGN");
            int alignIndex = 0;
            // A failed TryParse sets the index to 0, and values outside 0 to 2 are reset to 0, so
            // "5" or "x" both select the first alignment.
            if (!string.IsNullOrEmpty(textAlign)) int.TryParse(textAlign, out alignIndex);
            if (alignIndex < 0 || alignIndex > 2) alignIndex = 0;
            if (cmbLabelTextAlign != null) cmbLabelTextAlign.SelectedIndex = alignIndex;

            string vertAlign = dbo.GetSetting("LABEL_VERTICAL_ALIGN");
            int vertAlignIndex = 0;
            // Vertical alignment follows the same rules: unparsable or out-of-range values select
            // index 0.
            if (!string.IsNullOrEmpty(vertAlign)) int.TryParse(vertAlign, out vertAlignIndex);
            if (vertAlignIndex < 0 || vertAlignIndex > 2) vertAlignIndex = 0;
            if (cmbLabelVerticalAlign != null) cmbLabelVerticalAlign.SelectedIndex = vertAlignIndex;

            string orientation = dbo.GetSetting("LABEL_ORIENTATION");
            if (rbLabelLandscape != null && rbLabelPortrait != null)
            {
                // Only "1" selects landscape. Empty or any other value shows portrait.
                if (orientation == "1") rbLabelLandscape.IsChecked = true;
                else rbLabelPortrait.IsChecked = true; // Varsayılan dikey
            }

            // The label preview is redrawn once after every label field has been loaded.
            LabelPreview_Changed(null, (RoutedEventArgs)null);
        }

        /// <summary>
        /// Adapts TextChanged events to the shared RoutedEventArgs preview handler. The cast is
        /// needed: without it, a null argument would not single out that overload.
        /// </summary>
        private void LabelPreview_Changed(object sender, TextChangedEventArgs e) => LabelPreview_Changed(sender, (RoutedEventArgs)null);

        /// <summary>
        /// Does the same for SelectionChanged, so combo changes redraw the label preview through
        /// the same handler.
        /// </summary>
        private void LabelPreview_Changed(object sender, SelectionChangedEventArgs e) => LabelPreview_Changed(sender, (RoutedEventArgs)null);
    }
}
