/*
 * Implements handlers for a settings window: saving payment terminal integrations, a theme
 * gallery, VAT rate editing, a video player toggle and a cancel password panel. The terminal save
 * handler runs one validation-and-write block per enabled provider, each writing named settings
 * through DBOperations.UpdateSetting. If a required field is missing, it returns before
 * PosIntegrationConfig.Save, but keeps what earlier blocks already wrote. The theme gallery is
 * rebuilt from WpfThemePreset sections after every tile click, so the highlighted tile follows the
 * saved preset. VAT rates are edited in the list box only and reach storage when
 * BtnSaveKdvRates_Click runs.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Input;
using MelsaFen.utils;
using MelsaFen.utils.Restaurant;

namespace MelsaFen.Component.GeneralPages
{
    public partial class WpfSettingsWindow : Window
    {
        /// <summary>
        /// The handler is async void because it awaits the merchant configuration sync near its
        /// end; the UI stays responsive during that call, and exceptions from it are not caught
        /// here.
        /// </summary>
        private async void btnSaveOdealSettings_Click(object sender, RoutedEventArgs e)
        {
            DBOperations dboperations = new DBOperations();

            // Each provider is read from its own UI switch, and all four flags are passed
            // unchanged to PosIntegrationConfig.Save later.
            bool enableOdeal = IsOdealUiEnabled();
            bool enableToken = IsTokenUiEnabled();
            bool enableHugin = IsHuginUiEnabled();
            bool enableIngenico = IsIngenicoUiEnabled();

            PosProviderKind primary = PosProviderKind.None;
            // Counts enabled providers to decide where the primary comes from. With two or more,
            // the primary combo chooses, and a null combo counts as index 0. With exactly one,
            // that provider is primary. With none, primary stays PosProviderKind.None.
            int posCount = (enableOdeal ? 1 : 0) + (enableToken ? 1 : 0) + (enableHugin ? 1 : 0)
                + (enableIngenico ? 1 : 0);
            if (posCount >= 2)
                primary = ComboIndexToProvider(cmbPosPrimary != null ? cmbPosPrimary.SelectedIndex : 0);
            else if (enableOdeal) primary = PosProviderKind.Odeal;
            else if (enableToken) primary = PosProviderKind.Token;
            else if (enableHugin) primary = PosProviderKind.Hugin;
            else if (enableIngenico) primary = PosProviderKind.Ingenico;

            if (enableOdeal)
            {
                // This check uses the raw text, so a field of only spaces fails here before
                // normalization. Returning here writes nothing, because this is the first block to
                // save.
                if (string.IsNullOrWhiteSpace(txtOdealDeviceKey.Text) || string.IsNullOrWhiteSpace(txtOdealPaxId.Text))
                {
                    ThemedMessageBox.Show(this,
                        "Ödeal: Cihaz Anahtarı ve PAX Seri No zorunludur!",
                        "Uyarı", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // Normalizes all four keys, then writes the results back to the text boxes so the
                // user sees what will be stored.
                string devRaw = OdealIntegrationHelper.NormalizeKeyInput(txtOdealDeviceKey.Text);
                string paxId = OdealIntegrationHelper.NormalizeKeyInput(txtOdealPaxId.Text);
                string secRaw = OdealIntegrationHelper.NormalizeKeyInput(txtOdealSecret.Text);
                string merRaw = OdealIntegrationHelper.NormalizeKeyInput(txtOdealMerchant.Text);
                if (txtOdealDeviceKey != null) txtOdealDeviceKey.Text = devRaw;
                if (txtOdealPaxId != null) txtOdealPaxId.Text = paxId;
                if (txtOdealSecret != null) txtOdealSecret.Text = secRaw;
                if (txtOdealMerchant != null) txtOdealMerchant.Text = merRaw;

                // Secret and merchant keys are checked only after normalization, so input that
                // normalizes to blank is rejected.
                if (string.IsNullOrWhiteSpace(secRaw) || string.IsNullOrWhiteSpace(merRaw))
                {
                    ThemedMessageBox.Show(this,
                        "Ödeal: Secret Key ve Merchant Key zorunludur.",
                        "Uyarı", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                dboperations.UpdateSetting("ODEAL_DEVICEKEY", devRaw);
                // Called right after the device key is written and before the remaining keys, so
                // it sees the newly stored device key.
                PersistOdealDeviceKeyTimestampIfChanged();
                dboperations.UpdateSetting("ODEAL_PAXID", paxId);
                // The production radio button chooses between two fixed API base addresses; an
                // unchecked or null state picks the non-production one.
                dboperations.UpdateSetting("ODEAL_BASEURL", radOdealProd.IsChecked.GetValueOrDefault()
                    ? "https://api.odeal.com/api/v1"
                    : "https://stage.odealapp.com/api/v1");
                dboperations.UpdateSetting("ODEAL_SECRETKEY", secRaw);
                dboperations.UpdateSetting("ODEAL_MERCHANTKEY", merRaw);
                if (txtOdealFoodCardBrand != null)
                {
                    string fb = (txtOdealFoodCardBrand.Text ?? "").Trim();
                    // A blank food card brand is replaced by a fixed default code, so the stored
                    // setting is never empty when the box exists.
                    if (string.IsNullOrEmpty(fb)) fb = "100001";
                    dboperations.UpdateSetting("ODEAL_FOOD_CARD_BRAND", fb);
                }
            }

            if (enableToken)
            {
                // Hub mode controls which credentials are required below. The flag is stored as
                // "1" or "0".
                bool useHub = chkTokenUseIntegrationHub != null && chkTokenUseIntegrationHub.IsChecked.GetValueOrDefault();
                dboperations.UpdateSetting("TOKEN_USE_INTEGRATION_HUB", useHub ? "1" : "0");
                // These identifiers are saved in both hub and cloud modes; a missing box stores an
                // empty string.
                dboperations.UpdateSetting("TOKEN_HUB_COMPANY_NAME", (txtTokenHubCompanyName?.Text ?? "").Trim());
                dboperations.UpdateSetting("TOKEN_MERCHANT_ID", (txtTokenMerchantId?.Text ?? "").Trim());
                dboperations.UpdateSetting("TOKEN_BRANCH_ID", (txtTokenBranchId?.Text ?? "").Trim());
                dboperations.UpdateSetting("TOKEN_TERMINAL_ID", (txtTokenTerminalId?.Text ?? "").Trim());
                dboperations.UpdateSetting("TOKEN_DEVICE_SERIAL", (txtTokenDeviceSerial?.Text ?? "").Trim());
                if (txtTokenFoodOperatorId != null)
                    dboperations.UpdateSetting("TOKEN_FOOD_OPERATOR_ID", (txtTokenFoodOperatorId.Text ?? "").Trim());
                // In hub mode each credential is optional, and only non-blank boxes overwrite the
                // stored value, so clearing a box keeps the previous setting. The basket mode is
                // not written in this branch.
                if (useHub)
                {
                    // A missing hub library only produces a warning; saving continues.
                    if (!TokenWiredHubHelper.IsDllPresent())
                    {
                        ThemedMessageBox.Show(this,
                            "USB Integration Hub seçili ama TokenHub\\IntegrationHub.dll bulunamadı.\n" +
                            "Exe yanındaki TokenHub klasörünü kontrol edin. Ayar yine de kaydedilecek.",
                            "Uyarı", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                    if (!string.IsNullOrWhiteSpace(txtTokenClientId?.Text))
                        dboperations.UpdateSetting("TOKEN_CLIENT_ID", txtTokenClientId.Text.Trim());
                    if (!string.IsNullOrWhiteSpace(txtTokenClientSecret?.Text))
                        dboperations.UpdateSetting("TOKEN_CLIENT_SECRET", txtTokenClientSecret.Text.Trim());
                    if (!string.IsNullOrWhiteSpace(txtTokenApiBaseUrl?.Text))
                    {
                        string hb = txtTokenApiBaseUrl.Text.Trim().TrimEnd('/');
                        dboperations.UpdateSetting("TOKEN_API_BASEURL", hb);
                    }
                    if (!string.IsNullOrWhiteSpace(txtTokenAuthUrl?.Text))
                    {
                        string ha = txtTokenAuthUrl.Text.Trim().TrimEnd('/');
                        dboperations.UpdateSetting("TOKEN_AUTH_URL", ha);
                    }
                }
                else
                {
                    // Cloud mode needs all four fields. Returning here leaves any settings from
                    // the earlier block and from the lines above already stored.
                    if (string.IsNullOrWhiteSpace(txtTokenClientId?.Text) || string.IsNullOrWhiteSpace(txtTokenClientSecret?.Text)
                        || string.IsNullOrWhiteSpace(txtTokenApiBaseUrl?.Text) || string.IsNullOrWhiteSpace(txtTokenAuthUrl?.Text))
                    {
                        ThemedMessageBox.Show(this,
                            "Kablosuz (bulut) Token: Client Id, Client Secret, entegrasyon API kök adresi ve token alma URL zorunludur.\n" +
                            "Yalnızca USB kullanacaksanız «USB Integration Hub» kutusunu işaretleyin.",
                            "Uyarı", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }

                    dboperations.UpdateSetting("TOKEN_CLIENT_ID", txtTokenClientId.Text.Trim());
                    dboperations.UpdateSetting("TOKEN_CLIENT_SECRET", txtTokenClientSecret.Text.Trim());
                    string apiRoot = txtTokenApiBaseUrl.Text.Trim();
                    // The EndsWith test guards TrimEnd, which strips all trailing slashes, so "x/"
                    // and "x//" both become "x".
                    if (apiRoot.EndsWith("/", StringComparison.Ordinal)) apiRoot = apiRoot.TrimEnd('/');
                    dboperations.UpdateSetting("TOKEN_API_BASEURL", apiRoot);
                    string authUrl = txtTokenAuthUrl.Text.Trim();
                    if (authUrl.EndsWith("/", StringComparison.Ordinal)) authUrl = authUrl.TrimEnd('/');
                    dboperations.UpdateSetting("TOKEN_AUTH_URL", authUrl);
                    // Combo index 1 maps to "multi"; any other index, including -1 for no
                    // selection, or a missing combo maps to "instant".
                    string bm = cmbTokenBasketMode != null && cmbTokenBasketMode.SelectedIndex == 1 ? "multi" : "instant";
                    dboperations.UpdateSetting("TOKEN_BASKET_MODE", bm);
                }
            }

            if (enableHugin)
            {
                // Only the exact string "TSM" switches to the SIM/4G validation path below.
                string huginLinkMode = GetHuginLinkModeFromUi();
                bool isTsm = huginLinkMode == "TSM";

                // Trailing slashes are trimmed. Outside TSM mode a blank address falls back to a
                // fixed local default. In TSM mode it stays blank so the gateway check below
                // rejects it.
                string huginBaseUrl = (txtHuginBaseUrl?.Text ?? "").Trim().TrimEnd('/');
                if (!isTsm && string.IsNullOrWhiteSpace(huginBaseUrl))
                    huginBaseUrl = "https://192.168.1.1:4443";

                string huginSoftId = (txtHuginSoftwareId?.Text ?? "").Trim();
                string huginHwId = (txtHuginHardwareId?.Text ?? "").Trim();
                string huginSerial = (txtHuginSerialNo?.Text ?? "").Trim();
                string tsmToken = (txtHuginTsmToken?.Text ?? "").Trim();

                // A blank hardware id is filled from the detected MAC address. If detection also
                // returns blank, the plausibility check is skipped and a blank id is saved.
                if (string.IsNullOrWhiteSpace(huginHwId))
                    huginHwId = HuginIntegrationHelper.DetectMacAddress();

                if (string.IsNullOrWhiteSpace(huginSoftId))
                {
                    ThemedMessageBox.Show(this,
                        "Hugin S1: Yazılım VKN (X-SoftwareId) zorunludur.\n" +
                        "Hugin GMP3 / PC Link entegrasyon sözleşmesindeki entegratör VKN’yi girin (mağaza VKN’si değil).",
                        "Uyarı", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // Only a non-blank id is validated, so an invalid auto-detected address is
                // reported the same way as an invalid typed one.
                if (!string.IsNullOrWhiteSpace(huginHwId) && !HuginIntegrationHelper.IsPlausibleMac(huginHwId))
                {
                    ThemedMessageBox.Show(this,
                        "Hugin S1: Donanım kimliği (MAC) geçersiz: " + huginHwId + "\n" +
                        "«Bu PC’nin MAC adresini doldur» ile gerçek kart adresini alın.",
                        "Uyarı", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // TSM mode additionally requires a gateway address, the refresh token and the
                // fiscal serial, checked in that order; the first missing one stops the save.
                if (isTsm)
                {
                    if (string.IsNullOrWhiteSpace(huginBaseUrl))
                    {
                        ThemedMessageBox.Show(this,
                            "SIM/4G (TSM): Gateway adresi zorunludur.\n" +
                            "Hugin GMP destekten aldığınız TSM Gateway URL’sini girin.",
                            "Uyarı", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }
                    if (string.IsNullOrWhiteSpace(tsmToken))
                    {
                        ThemedMessageBox.Show(this,
                            "SIM/4G (TSM): tsmToken zorunludur.\n" +
                            "Hugin GMP destek (gmpdestek@hugin.com.tr) yazılım evinize tek bir refresh token tanımlar.",
                            "Uyarı", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }
                    if (string.IsNullOrWhiteSpace(huginSerial))
                    {
                        ThemedMessageBox.Show(this,
                            "SIM/4G (TSM): Mali sicil zorunludur.\n" +
                            "Cihaz üzerindeki sicil numarasını girin (accessToken bu sicile bağlı üretilir).",
                            "Uyarı", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }
                }

                // All fields are written only after every check has passed. The TSM token and
                // serial are stored in either link mode.
                dboperations.UpdateSetting("HUGIN_BASEURL", huginBaseUrl);
                dboperations.UpdateSetting("HUGIN_SOFTWARE_ID", huginSoftId);
                dboperations.UpdateSetting("HUGIN_HARDWARE_ID", huginHwId);
                dboperations.UpdateSetting("HUGIN_SERIAL_NO", huginSerial);
                dboperations.UpdateSetting("HUGIN_LINK_MODE", huginLinkMode);
                dboperations.UpdateSetting("HUGIN_TSM_TOKEN", tsmToken);
                // Food type index 1 stores "VOUCHER"; any other selection stores "VOUCHER_POS".
                dboperations.UpdateSetting("HUGIN_FOOD_TYPE",
                    cmbHuginFoodType != null && cmbHuginFoodType.SelectedIndex == 1 ? "VOUCHER" : "VOUCHER_POS");
                // Shows the effective values, such as the default base URL or the detected MAC, in
                // the boxes after saving.
                if (txtHuginBaseUrl != null) txtHuginBaseUrl.Text = huginBaseUrl;
                if (txtHuginHardwareId != null) txtHuginHardwareId.Text = huginHwId;
                // Clearing the cached access token makes the next request authenticate with the
                // newly saved settings.
                HuginIntegrationHelper.ClearAccessTokenCache();
            }

            if (enableIngenico)
            {
                string ingIp = (txtIngenicoIp?.Text ?? "").Trim();
                int ingPort;
                // An unparsable, zero or negative port becomes 7500. For example "abc" and "0"
                // both give 7500, while "9100" is kept.
                if (!int.TryParse((txtIngenicoPort?.Text ?? "").Trim(), out ingPort) || ingPort <= 0)
                    ingPort = 7500;

                if (string.IsNullOrWhiteSpace(ingIp))
                {
                    ThemedMessageBox.Show(this,
                        "Ingenico: Cihaz IP adresi zorunludur.\n" +
                        "Cihazda GMP3 bilgileri fişindeki Ethernet IP’yi yazın.",
                        "Uyarı", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // The library check comes after the IP check and stops the save; nothing from this
                // block has been stored yet.
                if (!IngenicoIntegrationHelper.IsDllPresent())
                {
                    ThemedMessageBox.Show(this,
                        "GMPSmartDLL.dll bulunamadı.\n" +
                        "Klasör: " + IngenicoIntegrationHelper.GetGmp3Directory(),
                        "Uyarı", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                dboperations.UpdateSetting("INGENICO_IP", ingIp);
                dboperations.UpdateSetting("INGENICO_PORT", ingPort.ToString());
                // Writes the port back so a defaulted value such as 7500 is visible.
                if (txtIngenicoPort != null) txtIngenicoPort.Text = ingPort.ToString();

                try
                {
                    // Exceptions from preparing the Ethernet configuration are discarded, so the
                    // save continues to PosIntegrationConfig.Save.
                    IngenicoIntegrationHelper.EnsureGmpXmlForEthernet(ingIp, ingPort);
                }
                catch
                {
                }
            }

            // Reached only if no provider block returned early; stores the enabled flags and the
            // primary chosen at the top of the method.
            PosIntegrationConfig.Save(enableOdeal, enableToken, enableHugin, enableIngenico, primary);
            PersistPosLocalPreferredFromUi();
            if (enableIngenico)
            {
                // Warmup is started only for this provider, after the configuration has been
                // saved, and any exception from starting it is discarded.
                try { IngenicoIntegrationHelper.WarmupInBackground(); } catch { }
            }

            if (enableOdeal && !enableToken && !enableHugin && !enableIngenico)
                primary = PosProviderKind.Odeal;
            else if (enableToken && !enableOdeal && !enableHugin && !enableIngenico)
                primary = PosProviderKind.Token;
            else if (enableHugin && !enableOdeal && !enableToken && !enableIngenico)
                primary = PosProviderKind.Hugin;
            else if (enableIngenico && !enableOdeal && !enableToken && !enableHugin)
                primary = PosProviderKind.Ingenico;

            // Realigns the provider panels with the checkbox states now that the save succeeded.
            SyncPosPanelsFromCheckboxes();

            // This cache is cleared whether or not enableToken is set, so disabling the provider
            // also drops any cached token.
            TokenIntegrationHelper.ClearAccessTokenCache();

            // Set when the sync warning is shown, so the success message below is suppressed and
            // the user sees one dialog.
            bool showedSyncWarn = false;
            if (enableOdeal)
            {
                // Resets the sync state before the awaited call so LastConfigurationError reflects
                // only this attempt.
                OdealIntegrationHelper.ResetConfigurationSyncState();
                bool cfgOk = await OdealIntegrationHelper.UpdateMerchantConfigurationAsync(true);
                if (!cfgOk)
                {
                    showedSyncWarn = true;
                    string logPath = OdealIntegrationHelper.GetLogFilePath("odeal_config.log");
                    string reason = OdealIntegrationHelper.LastConfigurationError;
                    // If no error text was recorded, the message points to the log file whose path
                    // is shown at the end of the dialog.
                    if (string.IsNullOrWhiteSpace(reason))
                        reason = "Detay için odeal_config.log dosyasına bakın.";
                    ThemedMessageBox.Show(this,
                        "Ödeme ayarları kaydedildi (kalıcı).\n\n"
                        + "Ödeal /configuration senkronu başarısız:\n\n"
                        + reason + "\n\n"
                        + "Kontrol:\n"
                        + "  • Ortam: Canlı key → Prod, Stage key → Test\n"
                        + "  • Secret / Merchant / Cihaz anahtarı tırnaksız yapıştırılsın\n"
                        + "  • PAX Seri No dolu olsun\n"
                        + "  • «Ödeal PAX» kutusu işaretli olsun\n\n"
                        + "Log:\n" + logPath,
                        "Uyarı", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }

            // Settings are already stored at this point; this dialog only reports the result.
            if (!showedSyncWarn)
            {
                // The primary is read back from storage because the local preference saved above
                // can make the effective default differ from the one chosen in this window.
                var effective = PosIntegrationConfig.GetPrimary();
                string localLine = "";
                try
                {
                    // If loading the local config throws, localLine stays empty and the message
                    // omits the per-PC line.
                    if (PosLocalConfig.Load().UseLocalPreferred)
                        localLine = "\nBu PC varsayılanı: " + PosIntegrationConfig.GetDisplayName(effective) + ".";
                    else
                        localLine = "\nBu PC mağaza varsayılanını kullanıyor.";
                }
                catch { }

                // This is the same sum as posCount above. Zero, one, or two or more enabled
                // providers select one of three messages.
                int enabledCount = (enableOdeal ? 1 : 0) + (enableToken ? 1 : 0) + (enableHugin ? 1 : 0)
                    + (enableIngenico ? 1 : 0);
                string posLine = enabledCount == 0
                    ? "POS entegrasyonu kapatıldı (yalnızca market fişi)."
                    : enabledCount >= 2
                        ? "Birden fazla POS etkin. Bu PC varsayılanı (nakit): " + PosIntegrationConfig.GetDisplayName(primary) + "." + localLine
                        : "Aktif POS: " + PosIntegrationConfig.GetDisplayName(primary) + "." + localLine;
                ThemedMessageBox.Show(this,
                    "Ayarlar bu bilgisayara kaydedildi.\n\nDosya:\n" + PosPaymentSettings.StoragePath
                    + "\n\n" + posLine,
                    "Başarılı", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }
        /// <summary>
        /// Clears both tile panels first so repeated calls after a tile click do not duplicate
        /// tiles. Section 0 fills the gradient panel and section 1 the solid panel; any further
        /// sections are not shown.
        /// </summary>
        private void BuildThemeGalleryTiles()
        {
            pnlThemeTilesGradient?.Children.Clear();
            pnlThemeTilesSolid?.Children.Clear();
            var sections = WpfThemePreset.GetThemeGallerySections();
            if (sections.Length > 0)
            {
                if (lblThemeSectionGradient != null)
                    lblThemeSectionGradient.Text = sections[0].Title ?? "Renk geçişli temalar";
                if (lblThemeSectionGradientHint != null)
                    lblThemeSectionGradientHint.Text = sections[0].Hint ?? "";
            }

            if (sections.Length > 1)
            {
                if (lblThemeSectionSolid != null)
                    lblThemeSectionSolid.Text = sections[1].Title ?? "Net renkli temalar";
                if (lblThemeSectionSolidHint != null)
                    lblThemeSectionSolidHint.Text = sections[1].Hint ?? "";
            }

            // The saved preset id is read once and passed to every tile, so exactly the tiles
            // whose id matches ordinally are drawn as selected.
            string current = WpfThemePreset.GetSavedPresetIdOrDefault();
            if (sections.Length > 0 && pnlThemeTilesGradient != null && sections[0].Tiles != null)
            {
                foreach (var t in sections[0].Tiles)
                    pnlThemeTilesGradient.Children.Add(CreateThemeGalleryTileButton(t, current));
            }

            if (sections.Length > 1 && pnlThemeTilesSolid != null && sections[1].Tiles != null)
            {
                foreach (var t in sections[1].Tiles)
                    pnlThemeTilesSolid.Children.Add(CreateThemeGalleryTileButton(t, current));
            }
        }

        /// <summary>
        /// Builds one gallery button. Tag holds the preset id for the click handler, and a selected
        /// tile gets a 2-pixel accent border instead of a 1-pixel muted one.
        /// </summary>
        private Button CreateThemeGalleryTileButton(WpfThemePreset.GalleryTile t, string currentPresetId)
        {
            bool selected = string.Equals(t.Id, currentPresetId, StringComparison.Ordinal);
            var btn = new Button
            {
                Tag = t.Id,
                Margin = new Thickness(8),
                Padding = new Thickness(10, 10, 10, 8),
                Width = 160,
                Cursor = Cursors.Hand,
                Background = (Brush)FindResource("SidebarHoverBrush"),
                BorderThickness = new Thickness(selected ? 2 : 1),
                BorderBrush = selected ? (Brush)FindResource("AccentBlueBrush") : (Brush)FindResource("TextMutedBrush")
            };
            var sp = new StackPanel { Orientation = Orientation.Vertical };
            sp.Children.Add(new TextBlock
            {
                Text = "Aa",
                FontSize = 20,
                FontWeight = FontWeights.SemiBold,
                Foreground = (Brush)FindResource("TextPrimaryBrush"),
                HorizontalAlignment = HorizontalAlignment.Left
            });
            sp.Children.Add(new TextBlock
            {
                Text = t.Title,
                FontWeight = FontWeights.Bold,
                FontSize = 12,
                Foreground = (Brush)FindResource("AccentBlueBrush"),
                Margin = new Thickness(0, 6, 0, 2),
                TextWrapping = TextWrapping.Wrap
            });
            sp.Children.Add(new TextBlock
            {
                Text = t.Subtitle,
                FontSize = 11,
                Foreground = (Brush)FindResource("TextMutedBrush"),
                TextWrapping = TextWrapping.Wrap
            });
            // The colour strip is a single-row, six-column grid, so fewer than six brushes leave
            // empty cells on the right.
            var strip = new UniformGrid
            {
                Rows = 1,
                Columns = 6,
                Height = 12,
                Margin = new Thickness(0, 10, 0, 0)
            };
            if (t.Strip != null)
            {
                foreach (var b in t.Strip)
                {
                    strip.Children.Add(new Border
                    {
                        Background = b,
                        Margin = new Thickness(1, 0, 1, 0),
                        CornerRadius = new CornerRadius(2)
                    });
                }
            }

            sp.Children.Add(strip);
            btn.Content = sp;
            // Every tile shares one click handler, which reads the preset id back from Tag.
            btn.Click += ThemeTileButton_Click;
            return btn;
        }

        private void ThemeTileButton_Click(object sender, RoutedEventArgs e)
        {
            var b = sender as Button;
            // Ignores senders that are not buttons or carry no preset id.
            if (b == null || b.Tag == null) return;
            // Applies and stores the preset, re-applies the theme to this window, then rebuilds
            // the gallery so the selection border moves to the clicked tile.
            WpfThemeRuntime.ApplyPreset(b.Tag.ToString());
            ApplyThemeFromPreset();
            BuildThemeGalleryTiles();
        }

        /// <summary>
        /// Replaces the list contents with the rates returned by KdvRatesHelper.GetRates,
        /// discarding any unsaved edits.
        /// </summary>
        private void ReloadKdvRatesListUi(DBOperations dbo)
        {
            lstKdvRates.Items.Clear();
            foreach (double r in KdvRatesHelper.GetRates(dbo))
                lstKdvRates.Items.Add(r);
        }

        private void BtnKdvAdd_Click(object sender, RoutedEventArgs e)
        {
            // All spaces are removed, so "1 8" becomes "18"; empty input is ignored without a
            // message.
            string raw = (txtNewKdvRate.Text ?? "").Trim().Replace(" ", "");
            if (string.IsNullOrEmpty(raw)) return;
            double val;
            // Turkish culture is tried first, so "18,5" parses as 18.5. Float style allows no
            // group separators, so "18.5" fails there and is parsed by the invariant retry after
            // commas become dots.
            if (!double.TryParse(raw, NumberStyles.Float, CultureInfo.GetCultureInfo("tr-TR"), out val)
                && !double.TryParse(raw.Replace(",", "."), NumberStyles.Any, CultureInfo.InvariantCulture, out val))
            {
                ThemedMessageBox.Show(this, "Geçerli bir sayı girin (örn. 18 veya 18,5).", "Uyarı",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Both limits are inclusive: 0 and 100 are accepted, 100.01 is not.
            if (val < 0 || val > 100)
            {
                ThemedMessageBox.Show(this, "KDV oranı 0 ile 100 arasında olmalıdır.", "Uyarı",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Values within 0.0001 count as duplicates, so 18 and 18.00001 are treated as the same
            // rate. Items are cast to double, so the list must hold only doubles.
            foreach (object it in lstKdvRates.Items)
            {
                if (Math.Abs((double)it - val) < 0.0001)
                {
                    ThemedMessageBox.Show(this, "Bu oran zaten listede.", "Bilgi", MessageBoxButton.OK,
                        MessageBoxImage.Information);
                    return;
                }
            }

            // Rebuilds the list in ascending order with the new value inserted, e.g. [8, 20] plus
            // 18 gives [8, 18, 20].
            List<double> list = new List<double>();
            foreach (double x in lstKdvRates.Items) list.Add(x);
            list.Add(val);
            list.Sort();
            lstKdvRates.Items.Clear();
            foreach (double x in list) lstKdvRates.Items.Add(x);
            txtNewKdvRate.Clear();
        }

        /// <summary>
        /// Removes only from the list box; storage changes when the save button is used.
        /// </summary>
        private void BtnKdvRemove_Click(object sender, RoutedEventArgs e)
        {
            if (lstKdvRates.SelectedItem == null)
            {
                ThemedMessageBox.Show(this, "Silmek için bir satır seçin.", "Bilgi", MessageBoxButton.OK,
                    MessageBoxImage.Information);
                return;
            }

            lstKdvRates.Items.Remove(lstKdvRates.SelectedItem);
        }

        private void BtnSaveKdvRates_Click(object sender, RoutedEventArgs e)
        {
            // Refuses to save an empty list, so at least one rate is always stored by this
            // handler.
            if (lstKdvRates.Items.Count == 0)
            {
                ThemedMessageBox.Show(this, "En az bir KDV oranı kalmalıdır.", "Uyarı", MessageBoxButton.OK,
                    MessageBoxImage.Warning);
                return;
            }

            DBOperations dbo = new DBOperations();
            List<double> vals = new List<double>();
            foreach (double x in lstKdvRates.Items) vals.Add(x);
            // Rates are saved in list order, which is ascending unless rates were loaded unsorted
            // and no rate has been added since.
            KdvRatesHelper.SaveRates(dbo, vals);
            ThemedMessageBox.Show(this, "KDV oranları kaydedildi.", "Bilgi", MessageBoxButton.OK,
                MessageBoxImage.Information);
        }

        /// <summary>
        /// The toggle is saved as soon as it changes, with no separate save button. Turning it off
        /// also closes an open player.
        /// </summary>
        private void ChkYouTubePlayer_Changed(object sender, RoutedEventArgs e)
        {
            try
            {
                bool on = chkYouTubePlayerEnabled != null && chkYouTubePlayerEnabled.IsChecked.GetValueOrDefault();
                new DBOperations().UpdateSetting("YOUTUBE_PLAYER_ENABLED", on ? "1" : "0");
                if (!on)
                    WpfYouTubePlayerWindow.ClosePlayer();
                // Walks the open Windows Forms forms so any open main or sales page refreshes its
                // video controls to match the new setting.
                foreach (System.Windows.Forms.Form f in System.Windows.Forms.Application.OpenForms)
                {
                    (f as MainPage)?.RefreshYouTubeUi();
                    (f as SalesPage)?.RefreshYouTubeUi();
                }
            }
            catch (Exception ex)
            {
                ThemedMessageBox.Show(this, ex.Message, "YouTube", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Enables or disables every cancel-password control together. The status text reports
        /// whether a password is set only when canManage is true; otherwise it says only
        /// administrators can edit this section. Exceptions are discarded so the panel refresh
        /// never interrupts the caller.
        /// </summary>
        private void RefreshCancelPasswordPanel(bool canManage)
        {
            try
            {
                if (borderCancelPassword != null) borderCancelPassword.IsEnabled = canManage;
                if (btnSaveCancelPassword != null) btnSaveCancelPassword.IsEnabled = canManage;
                if (btnClearCancelPassword != null) btnClearCancelPassword.IsEnabled = canManage;
                if (pwdCancelNew != null) pwdCancelNew.IsEnabled = canManage;
                if (pwdCancelRepeat != null) pwdCancelRepeat.IsEnabled = canManage;
                if (lblCancelPasswordStatus != null)
                {
                    bool configured = RestCancelPassword.IsConfigured();
                    lblCancelPasswordStatus.Text = canManage
                        ? (configured
                            ? "Durum: İptal şifresi tanımlı."
                            : "Durum: Henüz iptal şifresi yok (iptalde Admin onayı istenir).")
                        : "Bu bölümü yalnızca Administrator oturumu düzenleyebilir.";
                }
            }
            catch { }
        }

        private void btnSaveCancelPassword_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Permission is checked again here, not only through the disabled controls, before
                // anything is stored.
                if (!KdvRatesAccess.CanManage)
                {
                    ThemedMessageBox.Show(this,
                        "İptal şifresini yalnızca Administrator hesabıyla giriş yapılmış oturum belirleyebilir.",
                        "Yetki Yetersiz", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                string a = pwdCancelNew?.Password ?? "";
                string b = pwdCancelRepeat?.Password ?? "";
                // Minimum length is 4 characters; the length check runs before the match check, so
                // a short password is reported even when both boxes differ.
                if (a.Length < 4)
                {
                    ThemedMessageBox.Show(this,
                        "İptal şifresi en az 4 karakter olmalı.",
                        "Uyarı", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                if (a != b)
                {
                    ThemedMessageBox.Show(this,
                        "Şifre ile tekrarı aynı değil.",
                        "Uyarı", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                // Both boxes are cleared after storing, and the panel is refreshed with canManage
                // true so the status line shows that a password is now set.
                RestCancelPassword.Set(a);
                if (pwdCancelNew != null) pwdCancelNew.Clear();
                if (pwdCancelRepeat != null) pwdCancelRepeat.Clear();
                RefreshCancelPasswordPanel(true);
                ThemedMessageBox.Show(this,
                    "İptal şifresi kaydedildi.",
                    "Tamam", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                ThemedMessageBox.Show(this, ex.Message, "Hata",
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

    }
}
