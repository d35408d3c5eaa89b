/*
 * Drives two settings areas of the window: a label layout tab and the POS payment provider
 * settings. For labels, LabelPreview_Changed reads the text boxes and applies bounded values to a
 * live preview, and btnSaveLabelSettings_Click writes the raw inputs through
 * DBOperations.UpdateSetting, then calls LabelFontSettings.Invalidate. For POS, InitOdealSettings
 * fills every provider control from PosIntegrationConfig, PosLocalConfig and PosPaymentSettings.
 * SyncPosPanelsFromCheckboxes then derives panel visibility, the config picker items and the
 * legacy combo from the four enable checkboxes. The shared field _initialOdealDeviceKey, set at
 * load, lets a later save tell whether the device key changed, and the _suppress… flags stop
 * handlers from reacting while this code sets controls itself.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using MelsaFen.Business;
using MelsaFen.Model;
using MelsaFen.utils;
using MelsaFen.Data;
using MessageBoxButton = System.Windows.MessageBoxButton;
using MessageBoxImage = System.Windows.MessageBoxImage;
using Visibility = System.Windows.Visibility;
using SelectionChangedEventArgs = System.Windows.Controls.SelectionChangedEventArgs;

namespace MelsaFen.Component.GeneralPages
{
    /// <summary>WPF Ayarlar – etiket sekmesi</summary>
    public partial class WpfSettingsWindow : Window
    {
        #region Label Preview
        /// <summary>
        /// Rebuilds the whole preview from the current control values on every change, so it can be
        /// wired to any input on the tab. It writes no settings; saving is done separately by
        /// btnSaveLabelSettings_Click.
        /// </summary>
        private void LabelPreview_Changed(object sender, RoutedEventArgs e)
        {
            // These three preview blocks are used without further null checks below. The handler
            // can fire before they exist, and then it does nothing.
            if (lblLabelMarketName == null || lblLabelProductName == null || lblLabelPrice == null)
                return;

            // Each size starts at its default. If the text box is null, the short-circuit keeps
            // that default. A failed TryParse sets the out value to 0, which the range check then
            // resets to the default. For example, "4" for the header gives 12, and "80" for the
            // price (above 72) also gives 12.
            double headerFs = 12;
            if (txtLabelHeaderFont != null && (!double.TryParse(txtLabelHeaderFont.Text, out headerFs) || headerFs < 6 || headerFs > 36))
                headerFs = 12;
            double productFs = 10;
            if (txtLabelProductFont != null && (!double.TryParse(txtLabelProductFont.Text, out productFs) || productFs < 6 || productFs > 36))
                productFs = 10;
            double priceFs = 12;
            if (txtLabelPriceFont != null && (!double.TryParse(txtLabelPriceFont.Text, out priceFs) || priceFs < 6 || priceFs > 72))
                priceFs = 12;
            // The barcode height is only a size hint for the preview. It is scaled and clamped
            // separately below, never applied directly.
            double barcodeH = 50;
            if (txtLabelBarcodeHeight != null && (!double.TryParse(txtLabelBarcodeHeight.Text, out barcodeH) || barcodeH < 8 || barcodeH > 120))
                barcodeH = 50;

            // An empty or whitespace title shows a fixed placeholder so the header line keeps its
            // height in the preview.
            lblLabelMarketName.Text = (txtPrintTitle != null && !string.IsNullOrWhiteSpace(txtPrintTitle.Text)) ? txtPrintTitle.Text : "MARKET ADI";
            lblLabelMarketName.FontSize = headerFs;
            lblLabelProductName.FontSize = productFs;
            lblLabelPrice.FontSize = priceFs;
            // Each hide checkbox does two things: it collapses its preview part and disables the
            // matching size box, because a size for a hidden part has no effect. A null checkbox
            // counts as not hidden.
            bool hideH = chkHideLabelHeader != null && chkHideLabelHeader.IsChecked == true;
            bool hideP = chkHideLabelProduct != null && chkHideLabelProduct.IsChecked == true;
            bool hideR = chkHideLabelPrice != null && chkHideLabelPrice.IsChecked == true;
            bool hideB = chkHideLabelBarcode != null && chkHideLabelBarcode.IsChecked == true;
            if (txtLabelHeaderFont != null) txtLabelHeaderFont.IsEnabled = !hideH;
            if (txtLabelProductFont != null) txtLabelProductFont.IsEnabled = !hideP;
            if (txtLabelPriceFont != null) txtLabelPriceFont.IsEnabled = !hideR;
            if (txtLabelBarcodeHeight != null) txtLabelBarcodeHeight.IsEnabled = !hideB;
            lblLabelMarketName.Visibility = hideH ? Visibility.Collapsed : Visibility.Visible;
            lblLabelProductName.Visibility = hideP ? Visibility.Collapsed : Visibility.Visible;
            lblLabelPrice.Visibility = hideR ? Visibility.Collapsed : Visibility.Visible;
            if (brdLabelBarcode != null) brdLabelBarcode.Visibility = hideB ? Visibility.Collapsed : Visibility.Visible;
            if (lblLabelBarcodeText != null) lblLabelBarcodeText.Visibility = hideB ? Visibility.Collapsed : Visibility.Visible;

            // Index 0 or no selection means left, 1 means center and 2 means right. Any other
            // index falls through to left.
            int alignIdx = cmbLabelTextAlign != null && cmbLabelTextAlign.SelectedIndex >= 0 ? cmbLabelTextAlign.SelectedIndex : 0;
            TextAlignment tAlign = alignIdx == 2 ? TextAlignment.Right : (alignIdx == 1 ? TextAlignment.Center : TextAlignment.Left);
            lblLabelMarketName.TextAlignment = tAlign;
            lblLabelProductName.TextAlignment = tAlign;
            // The price is only ever centered or right-aligned. With index 0 (left), the price
            // stays right while the header and product name go left.
            lblLabelPrice.TextAlignment = alignIdx == 1 ? TextAlignment.Center : TextAlignment.Right;

            // This uses the same index scheme as the text alignment: 0 top, 1 center, 2 bottom. It
            // moves the whole content panel, not each line.
            int vIdx = cmbLabelVerticalAlign != null && cmbLabelVerticalAlign.SelectedIndex >= 0 ? cmbLabelVerticalAlign.SelectedIndex : 0;
            if (pnlLabelPreviewContent != null)
                pnlLabelPreviewContent.VerticalAlignment = vIdx == 2 ? VerticalAlignment.Bottom : (vIdx == 1 ? VerticalAlignment.Center : VerticalAlignment.Top);

            if (brdLabelBarcode != null)
            {
                // The barcode block is 85% of the requested height, clamped to 24..90. For
                // example, 50 gives 42.5, 120 gives 102 which is capped at 90, and 8 gives 6.8
                // which is raised to 24.
                double bh = Math.Max(24, Math.Min(90, barcodeH * 0.85));
                brdLabelBarcode.Height = bh;
            }
            if (lblLabelBarcodeBars != null)
            {
                // The bar glyphs scale with the same input. With 50, the font size is 27.5 (within
                // 14..48) and the line height is 35 (within 16..56).
                lblLabelBarcodeBars.FontSize = Math.Max(14, Math.Min(48, barcodeH * 0.55));
                lblLabelBarcodeBars.LineHeight = Math.Max(16, Math.Min(56, barcodeH * 0.7));
            }
            // The date font follows the price size at 45%, kept within 7..10. The default price of
            // 12 gives 5.4, which is raised to 7, and a price of 22 or more reaches the cap of 10.
            if (lblLabelDate != null)
                lblLabelDate.FontSize = Math.Max(7, Math.Min(10, priceFs * 0.45));

            if (chkLabelYerliUretim != null && brdLabelYerli != null)
                brdLabelYerli.Visibility = chkLabelYerliUretim.IsChecked == true ? Visibility.Visible : Visibility.Collapsed;

            // The preview width is fixed at 260 and its height follows the label's aspect ratio.
            // Widths below 20 fall back to 50 and heights below 15 fall back to 40.
            if (brdLabelPreview != null && txtLabelWidth != null && txtLabelHeight != null)
            {
                double lw, lh;
                if (!double.TryParse(txtLabelWidth.Text, out lw) || lw < 20) lw = 50;
                if (!double.TryParse(txtLabelHeight.Text, out lh) || lh < 15) lh = 40;
                double maxW = 260;
                // For example, 50×40 gives 260×40/50 = 208, which is kept as is. 20×100 gives
                // 1300, clamped to 420, and 100×30 gives 78, raised to 120.
                double previewH = maxW * lh / lw;
                brdLabelPreview.Height = Math.Max(120, Math.Min(420, previewH));
            }
        }
        #endregion

        #region Save Label Settings
        /// <summary>
        /// Stores the raw text of the size and dimension boxes, not the clamped values the preview
        /// uses, so a stored value can lie outside the preview ranges. Checkboxes are stored as "1"
        /// or "0", and the combo indexes as their number text.
        /// </summary>
        private void btnSaveLabelSettings_Click(object sender, RoutedEventArgs e)
        {
            var dbo = new DBOperations();
            dbo.UpdateSetting("LABEL_HEADER_FONTSIZE", txtLabelHeaderFont.Text);
            dbo.UpdateSetting("LABEL_PRODUCT_FONTSIZE", txtLabelProductFont.Text);
            dbo.UpdateSetting("LABEL_PRICE_FONTSIZE", txtLabelPriceFont.Text);
            dbo.UpdateSetting("LABEL_BARCODE_HEIGHT", txtLabelBarcodeHeight.Text);
            dbo.UpdateSetting("LABEL_HIDE_HEADER", chkHideLabelHeader != null && chkHideLabelHeader.IsChecked == true ? "1" : "0");
            dbo.UpdateSetting("LABEL_HIDE_PRODUCT", chkHideLabelProduct != null && chkHideLabelProduct.IsChecked == true ? "1" : "0");
            dbo.UpdateSetting("LABEL_HIDE_PRICE", chkHideLabelPrice != null && chkHideLabelPrice.IsChecked == true ? "1" : "0");
            dbo.UpdateSetting("LABEL_HIDE_BARCODE", chkHideLabelBarcode != null && chkHideLabelBarcode.IsChecked == true ? "1" : "0");
            dbo.UpdateSetting("LABEL_WIDTH", txtLabelWidth.Text);
            dbo.UpdateSetting("LABEL_HEIGHT", txtLabelHeight.Text);
            dbo.UpdateSetting("LABEL_YERLI_URETIM", (chkLabelYerliUretim.IsChecked == true) ? "1" : "0");
            // The same fallback as the preview: no selection is stored as index 0, so a later load
            // reads left/top alignment.
            int alignIdx = cmbLabelTextAlign != null && cmbLabelTextAlign.SelectedIndex >= 0 ? cmbLabelTextAlign.SelectedIndex : 0;
            dbo.UpdateSetting("LABEL_TEXT_ALIGN", alignIdx.ToString());
            int vAlignIdx = cmbLabelVerticalAlign != null && cmbLabelVerticalAlign.SelectedIndex >= 0 ? cmbLabelVerticalAlign.SelectedIndex : 0;
            dbo.UpdateSetting("LABEL_VERTICAL_ALIGN", vAlignIdx.ToString());
            // Only the landscape radio is read: "1" when it is checked, otherwise "0".
            dbo.UpdateSetting("LABEL_ORIENTATION", (rbLabelLandscape != null && rbLabelLandscape.IsChecked == true) ? "1" : "0");
            // Runs after every write so that the next LabelFontSettings read sees the values just
            // saved and not earlier ones.
            MelsaFen.utils.LabelFontSettings.Invalidate();
            ThemedMessageBox.Show(this, "Etiket ayarları kaydedildi.", "Bilgi", MessageBoxButton.OK, MessageBoxImage.Information);
        }
        #endregion

        #region Odeal PAX (QR + cihaz anahtarı)
        /// <summary>Cihaz anahtarı (externalDeviceKey) değiştiyse güncelleme zaman damgasını yazar.</summary>
        private void PersistOdealDeviceKeyTimestampIfChanged()
        {
            // Compares the trimmed text with the key loaded by InitOdealSettings. An empty key
            // never counts as a change. On a change, it records the timestamp, moves the baseline
            // so a second save does not stamp again, and refreshes the age label. Any exception is
            // swallowed, so a failure here never stops the caller's save.
            try
            {
                string cur = (txtOdealDeviceKey?.Text ?? "").Trim();
                if (!string.IsNullOrEmpty(cur) && cur != _initialOdealDeviceKey)
                {
                    MelsaFen.utils.OdealIntegrationHelper.MarkDeviceKeyUpdatedNow();
                    _initialOdealDeviceKey = cur;
                    UpdateOdealDeviceKeyAgeLabel();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Validates and saves the credential fields, then saves the provider flags. It returns
        /// false with a user-facing message in error, and saves nothing, when the UI checkbox is
        /// off or a required key is blank.
        /// </summary>
        private bool TryPersistOdealUiCredentials(out string error)
        {
            error = null;
            if (!IsOdealUiEnabled())
            {
                error = "Önce üstteki «Ödeal PAX Sistemleri» kutusunu işaretleyin, sonra tekrar deneyin.\n(Kalıcı kayıt için en altta «Seçimi ve Ayarları Kaydet» de kullanılabilir.)";
                return false;
            }
            // The four inputs are normalized first and written back into their boxes. The user
            // then sees the cleaned values even when a later check fails and nothing is stored.
            string dk = MelsaFen.utils.OdealIntegrationHelper.NormalizeKeyInput(txtOdealDeviceKey?.Text);
            string pax = MelsaFen.utils.OdealIntegrationHelper.NormalizeKeyInput(txtOdealPaxId?.Text);
            string sec = MelsaFen.utils.OdealIntegrationHelper.NormalizeKeyInput(txtOdealSecret?.Text);
            string mer = MelsaFen.utils.OdealIntegrationHelper.NormalizeKeyInput(txtOdealMerchant?.Text);
            if (txtOdealDeviceKey != null) txtOdealDeviceKey.Text = dk;
            if (txtOdealPaxId != null) txtOdealPaxId.Text = pax;
            if (txtOdealSecret != null) txtOdealSecret.Text = sec;
            if (txtOdealMerchant != null) txtOdealMerchant.Text = mer;
            // Secret and merchant keys are checked before the device key, so when several are
            // missing only the first message is returned. The PAX id is optional.
            if (string.IsNullOrWhiteSpace(sec) || string.IsNullOrWhiteSpace(mer))
            {
                error = "Secret Key ve Merchant Key zorunludur.";
                return false;
            }
            if (string.IsNullOrWhiteSpace(dk))
            {
                error = "Cihaz Anahtarı (externalDeviceKey) zorunludur.";
                return false;
            }
            var dboSave = new DBOperations();
            // The device key is stored before the timestamp call. That call compares against
            // _initialOdealDeviceKey, so it must still see the load-time value at this point.
            dboSave.UpdateSetting("ODEAL_DEVICEKEY", dk);
            PersistOdealDeviceKeyTimestampIfChanged();
            dboSave.UpdateSetting("ODEAL_PAXID", pax ?? "");
            // Only the production radio is read. Any other state, including a null radio, stores
            // the stage base URL.
            var prod = radOdealProd != null && radOdealProd.IsChecked == true;
            dboSave.UpdateSetting("ODEAL_BASEURL", prod ? "https://api.odeal.com/api/v1" : "https://stage.odealapp.com/api/v1");
            dboSave.UpdateSetting("ODEAL_SECRETKEY", sec);
            dboSave.UpdateSetting("ODEAL_MERCHANTKEY", mer);
            // A blank brand box stores the same fixed default that InitOdealSettings shows when
            // nothing is stored.
            if (txtOdealFoodCardBrand != null)
            {
                string fc = (txtOdealFoodCardBrand.Text ?? "").Trim();
                if (string.IsNullOrEmpty(fc)) fc = "100001";
                dboSave.UpdateSetting("ODEAL_FOOD_CARD_BRAND", fc);
            }

            // The first flag passed to Save is always true, because the method returned earlier if
            // the UI checkbox was off. The other flags and the primary come from the current UI.
            bool tk = IsTokenUiEnabled();
            bool hg = IsHuginUiEnabled();
            bool ig = IsIngenicoUiEnabled();
            MelsaFen.utils.PosProviderKind primary = ComboIndexToProvider(cmbPosPrimary != null ? cmbPosPrimary.SelectedIndex : 0);
            MelsaFen.utils.PosIntegrationConfig.Save(true, tk, hg, ig, primary);
            // Refreshes the panels so that the picker and legacy combo match the flags just saved.
            SyncPosPanelsFromCheckboxes();
            return true;
        }

        /// <summary>
        /// Looks the block up by name at run time, so the method silently does nothing when no
        /// element with that name exists. Errors are ignored.
        /// </summary>
        private void UpdateOdealDeviceKeyAgeLabel()
        {
            try
            {
                var txt = this.FindName("lblOdealDeviceKeyAge") as TextBlock;
                if (txt == null) return;
                txt.Text = "Son güncelleme: " + MelsaFen.utils.OdealIntegrationHelper.GetDeviceKeyAgeDisplayText();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Loads every stored provider value into its control. The dbo parameter is not used here,
        /// and values are read through PosPaymentSettings instead. Most controls are null-checked;
        /// the device key, PAX id, secret, merchant and environment radios are not.
        /// </summary>
        private void InitOdealSettings(DBOperations dbo)
        {
            try
            {
                // The result is discarded and any exception is ignored. The call runs before
                // EnsureMigrated.
                MelsaFen.utils.PosPaymentSettings.Get("POS_ENABLED_ODEAL");
            }
            catch
            {
            }

            // Migration runs before the four Is…Enabled reads so they see the current config
            // format.
            MelsaFen.utils.PosIntegrationConfig.EnsureMigrated();
            bool od = MelsaFen.utils.PosIntegrationConfig.IsOdealEnabled();
            bool tk = MelsaFen.utils.PosIntegrationConfig.IsTokenEnabled();
            bool hg = MelsaFen.utils.PosIntegrationConfig.IsHuginEnabled();
            bool ig = MelsaFen.utils.PosIntegrationConfig.IsIngenicoEnabled();
            if (chkPosEnableOdeal != null) chkPosEnableOdeal.IsChecked = od;
            if (chkPosEnableToken != null) chkPosEnableToken.IsChecked = tk;
            if (chkPosEnableHugin != null) chkPosEnableHugin.IsChecked = hg;
            if (chkPosEnableIngenico != null) chkPosEnableIngenico.IsChecked = ig;

            // The stored primary is applied to the primary combo before
            // SyncPosPanelsFromCheckboxes runs below, because that method reads the combo to pick
            // the legacy index.
            MelsaFen.utils.PosProviderKind primary = MelsaFen.utils.PosIntegrationConfig.GetStorePrimary();
            if (cmbPosPrimary != null)
                cmbPosPrimary.SelectedIndex = ProviderToComboIndex(primary);

            try
            {
                var localCfg = MelsaFen.utils.PosLocalConfig.Load();
                if (chkPosUseLocalPreferred != null)
                    chkPosUseLocalPreferred.IsChecked = localCfg.UseLocalPreferred;
                if (cmbPosLocalPreferred != null)
                {
                    // When no local preference is stored, the combo shows the store primary, or
                    // the Odeal kind if there is no primary either. This only sets the UI; nothing
                    // is saved here.
                    var kind = localCfg.GetPreferredKind();
                    if (kind == MelsaFen.utils.PosProviderKind.None)
                        kind = primary != MelsaFen.utils.PosProviderKind.None ? primary : MelsaFen.utils.PosProviderKind.Odeal;
                    cmbPosLocalPreferred.SelectedIndex = ProviderToComboIndex(kind);
                }
                SyncPosLocalPreferredPanel();
            }
            catch
            {
            }

            // Setting IsChecked above may already have fired ChkPosEnable_Changed. This explicit
            // call makes sure the panels match the loaded flags even when no event fired.
            SyncPosPanelsFromCheckboxes();

            var firstKind = MelsaFen.utils.PosIntegrationConfig.GetPrimary();
            if (cmbOdealIntegrationType != null)
            {
                // This recomputes what SyncPosPanelsFromCheckboxes just set, and the result here
                // is what stays. Exactly one enabled provider maps to its fixed index 1–4. With
                // several enabled, the index comes from PosIntegrationConfig.GetPrimary rather
                // than from the primary combo.
                if (od && !tk && !hg && !ig)
                    cmbOdealIntegrationType.SelectedIndex = 1;
                else if (tk && !od && !hg && !ig)
                    cmbOdealIntegrationType.SelectedIndex = 2;
                else if (hg && !od && !tk && !ig)
                    cmbOdealIntegrationType.SelectedIndex = 3;
                else if (ig && !od && !tk && !hg)
                    cmbOdealIntegrationType.SelectedIndex = 4;
                else if (od || tk || hg || ig)
                    cmbOdealIntegrationType.SelectedIndex = ProviderToLegacyIndex(firstKind);
                else
                    cmbOdealIntegrationType.SelectedIndex = 0;
            }
            txtOdealDeviceKey.Text = MelsaFen.utils.PosPaymentSettings.Get("ODEAL_DEVICEKEY") ?? "";
            // The trimmed load-time key becomes the baseline that
            // PersistOdealDeviceKeyTimestampIfChanged compares against.
            _initialOdealDeviceKey = (txtOdealDeviceKey.Text ?? "").Trim();
            UpdateOdealDeviceKeyAgeLabel();
            txtOdealPaxId.Text = MelsaFen.utils.PosPaymentSettings.Get("ODEAL_PAXID") ?? "";
            string burl = MelsaFen.utils.PosPaymentSettings.Get("ODEAL_BASEURL") ?? "https://stage.odealapp.com/api/v1";
            // Any stored URL containing "stage" selects the stage radio, and every other URL
            // selects production. When nothing is stored, the stage default applies.
            if (burl.Contains("stage")) radOdealStage.IsChecked = true; else radOdealProd.IsChecked = true;
            txtOdealSecret.Text = MelsaFen.utils.PosPaymentSettings.Get("ODEAL_SECRETKEY") ?? "";
            txtOdealMerchant.Text = MelsaFen.utils.PosPaymentSettings.Get("ODEAL_MERCHANTKEY") ?? "";
            if (txtOdealFoodCardBrand != null)
                txtOdealFoodCardBrand.Text = MelsaFen.utils.PosPaymentSettings.Get("ODEAL_FOOD_CARD_BRAND") ?? "100001";

            // Token
            if (txtTokenClientId != null)
                txtTokenClientId.Text = MelsaFen.utils.PosPaymentSettings.Get("TOKEN_CLIENT_ID") ?? "";
            if (txtTokenClientSecret != null)
                txtTokenClientSecret.Text = MelsaFen.utils.PosPaymentSettings.Get("TOKEN_CLIENT_SECRET") ?? "";
            // The flag stays set while the URL boxes and radios are filled, so the radio handlers
            // ignore these programmatic changes. The finally block clears it even if a read
            // throws.
            _suppressTokenRadEvents = true;
            try
            {
                if (txtTokenApiBaseUrl != null)
                    txtTokenApiBaseUrl.Text = MelsaFen.utils.PosPaymentSettings.Get("TOKEN_API_BASEURL") ?? TokenEnvTestBase;
                if (txtTokenAuthUrl != null)
                    txtTokenAuthUrl.Text = MelsaFen.utils.PosPaymentSettings.Get("TOKEN_AUTH_URL") ?? TokenEnvTestAuth;
                SyncTokenEnvironmentRadioFromUrls();
            }
            finally
            {
                _suppressTokenRadEvents = false;
            }
            if (txtTokenMerchantId != null)
                txtTokenMerchantId.Text = MelsaFen.utils.PosPaymentSettings.Get("TOKEN_MERCHANT_ID") ?? "";
            if (txtTokenBranchId != null)
                txtTokenBranchId.Text = MelsaFen.utils.PosPaymentSettings.Get("TOKEN_BRANCH_ID") ?? "";
            if (txtTokenTerminalId != null)
                txtTokenTerminalId.Text = MelsaFen.utils.PosPaymentSettings.Get("TOKEN_TERMINAL_ID") ?? "";
            if (txtTokenFoodOperatorId != null)
                txtTokenFoodOperatorId.Text = MelsaFen.utils.PosPaymentSettings.Get("TOKEN_FOOD_OPERATOR_ID") ?? "";
            if (txtTokenDeviceSerial != null)
                txtTokenDeviceSerial.Text = MelsaFen.utils.PosPaymentSettings.Get("TOKEN_DEVICE_SERIAL") ?? "";
            if (cmbTokenBasketMode != null)
            {
                string bm = MelsaFen.utils.PosPaymentSettings.Get("TOKEN_BASKET_MODE") ?? "instant";
                // Only "multi", in any case, selects index 1. A missing or any other value selects
                // index 0.
                cmbTokenBasketMode.SelectedIndex = string.Equals(bm, "multi", StringComparison.OrdinalIgnoreCase) ? 1 : 0;
            }
            if (chkTokenUseIntegrationHub != null)
                chkTokenUseIntegrationHub.IsChecked = string.Equals(
                    MelsaFen.utils.PosPaymentSettings.Get("TOKEN_USE_INTEGRATION_HUB"), "1", StringComparison.Ordinal);
            if (txtTokenHubCompanyName != null)
                txtTokenHubCompanyName.Text = MelsaFen.utils.PosPaymentSettings.Get("TOKEN_HUB_COMPANY_NAME") ?? "";
            RefreshTokenComponentVersionLabels();
            RefreshTokenFiscalMapLabel();
            SyncTokenHubUiMode();

            // Hugin S1
            _suppressHuginLinkEvents = true;
            try
            {
                // A missing link mode defaults to WIFI. Several aliases map to the same radio:
                // TSM, SIM, 4G and GATEWAY select TSM, and WIRED, LAN and DOCK select wired.
                // Anything else selects WiFi.
                string huginLinkMode = (MelsaFen.utils.PosPaymentSettings.Get("HUGIN_LINK_MODE") ?? "WIFI").Trim().ToUpperInvariant();
                if (radHuginTsm != null && (huginLinkMode == "TSM" || huginLinkMode == "SIM" || huginLinkMode == "4G" || huginLinkMode == "GATEWAY"))
                    radHuginTsm.IsChecked = true;
                else if (radHuginWired != null && (huginLinkMode == "WIRED" || huginLinkMode == "LAN" || huginLinkMode == "DOCK"))
                    radHuginWired.IsChecked = true;
                else if (radHuginWifi != null)
                    radHuginWifi.IsChecked = true;
                SyncHuginLinkHint();
            }
            finally
            {
                _suppressHuginLinkEvents = false;
            }
            if (txtHuginBaseUrl != null)
            {
                // When no base URL is stored, TSM mode gets an empty box and the other modes get a
                // fixed local address. This depends on the radio having been set just above.
                string huginBase = MelsaFen.utils.PosPaymentSettings.Get("HUGIN_BASEURL");
                if (string.IsNullOrWhiteSpace(huginBase))
                    huginBase = radHuginTsm != null && radHuginTsm.IsChecked == true ? "" : "https://192.168.1.1:4443";
                txtHuginBaseUrl.Text = huginBase;
            }
            if (txtHuginTsmToken != null)
                txtHuginTsmToken.Text = MelsaFen.utils.PosPaymentSettings.Get("HUGIN_TSM_TOKEN") ?? "";
            if (txtHuginSoftwareId != null)
                txtHuginSoftwareId.Text = MelsaFen.utils.PosPaymentSettings.Get("HUGIN_SOFTWARE_ID") ?? "";
            // Donanım kimliği — boşsa bu cihazın MAC adresini öner
            if (txtHuginHardwareId != null)
            {
                // A detected value is only put in the box here; it is stored only if the user
                // saves the settings.
                string hw = MelsaFen.utils.PosPaymentSettings.Get("HUGIN_HARDWARE_ID") ?? "";
                if (string.IsNullOrWhiteSpace(hw))
                    hw = MelsaFen.utils.HuginIntegrationHelper.DetectMacAddress();
                txtHuginHardwareId.Text = hw;
            }
            if (txtHuginSerialNo != null)
                txtHuginSerialNo.Text = MelsaFen.utils.PosPaymentSettings.Get("HUGIN_SERIAL_NO") ?? "";
            if (cmbHuginFoodType != null)
            {
                string hdt = (MelsaFen.utils.PosPaymentSettings.Get("HUGIN_FOOD_TYPE") ?? "").Trim().ToUpperInvariant();
                // Only "VOUCHER", after trim and upper-casing, selects index 1. Everything else,
                // including empty, selects index 0.
                cmbHuginFoodType.SelectedIndex = hdt == "VOUCHER" ? 1 : 0;
            }
            RefreshHuginDeptMapLabel();
            // The placeholder is written only when the box is empty, so a status already shown is
            // kept when settings are reloaded.
            if (txtHuginStatus != null && string.IsNullOrWhiteSpace(txtHuginStatus.Text))
                txtHuginStatus.Text = "Durum: henüz test edilmedi.";

            // Ingenico GMP3 (LAN/IP)
            if (txtIngenicoIp != null)
                txtIngenicoIp.Text = MelsaFen.utils.PosPaymentSettings.Get("INGENICO_IP") ?? "";
            if (txtIngenicoPort != null)
            {
                string p = MelsaFen.utils.PosPaymentSettings.Get("INGENICO_PORT");
                // A blank stored port shows the fixed default; a stored value is shown unchanged.
                txtIngenicoPort.Text = string.IsNullOrWhiteSpace(p) ? "7500" : p;
            }
            // Like the other status box, this is filled only when empty. The message depends on
            // whether the DLL is found.
            if (txtIngenicoStatus != null && string.IsNullOrWhiteSpace(txtIngenicoStatus.Text))
                txtIngenicoStatus.Text = MelsaFen.utils.IngenicoIntegrationHelper.IsDllPresent()
                    ? "IP kayıtlıysa açılışta otomatik bağlanır. DLL: " + MelsaFen.utils.IngenicoIntegrationHelper.GetGmp3Directory()
                    : "Durum: GMPSmartDLL.dll bulunamadı — Gmp3 klasörünü kontrol edin.";
            RefreshIngenicoDeptMapLabel();
            EnsureIngenicoLanWizardLoaded();

            // Ingenico arka plan hazırlığı
            try { MelsaFen.utils.IngenicoIntegrationHelper.WarmupInBackground(); }
            catch { }
        }

        /// <summary>
        /// Every enable checkbox change rebuilds the panels. Nothing is saved until a save action
        /// runs.
        /// </summary>
        private void ChkPosEnable_Changed(object sender, RoutedEventArgs e)
        {
            SyncPosPanelsFromCheckboxes();
        }

        private void ChkPosLocalPreferred_Changed(object sender, RoutedEventArgs e)
        {
            SyncPosLocalPreferredPanel();
        }

        /// <summary>
        /// The preferred-provider panel is shown only when its checkbox is checked. A null checkbox
        /// hides it.
        /// </summary>
        private void SyncPosLocalPreferredPanel()
        {
            if (pnlPosLocalPreferred == null) return;
            bool on = chkPosUseLocalPreferred != null && chkPosUseLocalPreferred.IsChecked == true;
            pnlPosLocalPreferred.Visibility = on ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Loads the local config, overwrites only the two preference fields and saves it back, so
        /// its other fields keep their stored values. Errors are logged by message only, and a
        /// failing logger is ignored too.
        /// </summary>
        private void PersistPosLocalPreferredFromUi()
        {
            try
            {
                var cfg = MelsaFen.utils.PosLocalConfig.Load();
                cfg.UseLocalPreferred = chkPosUseLocalPreferred != null && chkPosUseLocalPreferred.IsChecked == true;
                // A null combo uses index 0, so the kind stored for that case is whatever
                // ComboIndexToProvider returns for 0.
                var kind = ComboIndexToProvider(cmbPosLocalPreferred != null ? cmbPosLocalPreferred.SelectedIndex : 0);
                cfg.SetPreferredKind(kind);
                cfg.Save();
            }
            catch (Exception ex)
            {
                try { MelsaFen.Business.Logger.Error("PersistPosLocalPreferredFromUi", ex.Message); } catch { }
            }
        }

        /// <summary>
        /// Derives all provider UI from the four checkboxes alone, with a null checkbox counting as
        /// unchecked. n is the number of enabled providers.
        /// </summary>
        private void SyncPosPanelsFromCheckboxes()
        {
            bool od = chkPosEnableOdeal != null && chkPosEnableOdeal.IsChecked == true;
            bool tk = chkPosEnableToken != null && chkPosEnableToken.IsChecked == true;
            bool hg = chkPosEnableHugin != null && chkPosEnableHugin.IsChecked == true;
            bool ig = chkPosEnableIngenico != null && chkPosEnableIngenico.IsChecked == true;
            int n = (od ? 1 : 0) + (tk ? 1 : 0) + (hg ? 1 : 0) + (ig ? 1 : 0);

            // A primary choice only matters when at least two providers are enabled, so the panel
            // is hidden for 0 or 1.
            if (pnlPosPrimary != null)
                pnlPosPrimary.Visibility = n >= 2 ? Visibility.Visible : Visibility.Collapsed;

            if (txtPosConfigEmpty != null)
                txtPosConfigEmpty.Visibility = n == 0 ? Visibility.Visible : Visibility.Collapsed;
            if (pnlPosConfigPicker != null)
                pnlPosConfigPicker.Visibility = n > 0 ? Visibility.Visible : Visibility.Collapsed;
            if (tabPosIntegrations != null)
                tabPosIntegrations.Visibility = n > 0 ? Visibility.Visible : Visibility.Collapsed;

            // Keeps the tag of the currently selected picker item so the same provider stays
            // selected after the list is rebuilt.
            string prevTag = null;
            if (cmbPosConfigPanel != null && cmbPosConfigPanel.SelectedItem is ComboBoxItem prev)
            {
                if (prev.Tag != null)
                    prevTag = prev.Tag as string;
            }

            if (cmbPosConfigPanel != null)
            {
                // Clearing and refilling the items fires SelectionChanged. The flag makes
                // CmbPosConfigPanel_SelectionChanged ignore those events, and
                // ApplyPosConfigPanelSelection is called once afterwards instead.
                _suppressPosConfigPanelEvents = true;
                try
                {
                    cmbPosConfigPanel.Items.Clear();
                    // Items are always added in the same fixed order, and only for enabled
                    // providers, so indexes shift when a provider is turned off.
                    if (od)
                        cmbPosConfigPanel.Items.Add(new ComboBoxItem { Content = "Ödeal PAX", Tag = "odeal" });
                    if (tk)
                        cmbPosConfigPanel.Items.Add(new ComboBoxItem { Content = "Beko / Token", Tag = "token" });
                    if (hg)
                        cmbPosConfigPanel.Items.Add(new ComboBoxItem { Content = "Hugin S1", Tag = "hugin" });
                    if (ig)
                        cmbPosConfigPanel.Items.Add(new ComboBoxItem { Content = "Ingenico GMP3", Tag = "ingenico" });

                    int idx = -1;
                    for (int i = 0; i < cmbPosConfigPanel.Items.Count; i++)
                    {
                        var it = cmbPosConfigPanel.Items[i] as ComboBoxItem;
                        if (it != null && string.Equals(it.Tag as string, prevTag, StringComparison.OrdinalIgnoreCase))
                        {
                            idx = i;
                            break;
                        }
                    }
                    // When the previous provider is no longer listed, the first item is selected,
                    // and -1 when the list is empty. For example, with "hugin" selected and only
                    // od and tk still checked, the picker moves to the od item at index 0.
                    if (idx < 0 && cmbPosConfigPanel.Items.Count > 0)
                        idx = 0;
                    cmbPosConfigPanel.SelectedIndex = idx;
                }
                finally
                {
                    _suppressPosConfigPanelEvents = false;
                }
            }

            ApplyPosConfigPanelSelection();

            // Legacy combo — 0 = Yok, 1 = Ödeal, 2 = Token, 3 = Hugin, 4 = Ingenico
            if (cmbOdealIntegrationType != null)
            {
                // Exactly one enabled provider maps to its fixed index. With two or more, the
                // index follows the current primary combo; with none, it is 0.
                if (od && !tk && !hg && !ig)
                    cmbOdealIntegrationType.SelectedIndex = 1;
                else if (tk && !od && !hg && !ig)
                    cmbOdealIntegrationType.SelectedIndex = 2;
                else if (hg && !od && !tk && !ig)
                    cmbOdealIntegrationType.SelectedIndex = 3;
                else if (ig && !od && !tk && !hg)
                    cmbOdealIntegrationType.SelectedIndex = 4;
                else if (n >= 2)
                    cmbOdealIntegrationType.SelectedIndex = ProviderToLegacyIndex(ComboIndexToProvider(cmbPosPrimary != null ? cmbPosPrimary.SelectedIndex : 0));
                else
                    cmbOdealIntegrationType.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Ignores the selection changes caused while the list is rebuilt; only user changes reach
        /// ApplyPosConfigPanelSelection from here.
        /// </summary>
        private void CmbPosConfigPanel_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_suppressPosConfigPanelEvents) return;
            ApplyPosConfigPanelSelection();
        }
        #endregion
    }
}
