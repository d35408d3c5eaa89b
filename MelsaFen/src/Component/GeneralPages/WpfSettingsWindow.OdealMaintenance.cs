/*
 * Three click handlers in the settings window run maintenance actions against an Ödeal payment
 * device or merchant profile through OdealIntegrationHelper. Each handler checks that Ödeal is the
 * selected integration and that the required key boxes are filled, asks the user to confirm,
 * disables its own button while it works, and re-enables it in a finally block. The basket-clear
 * handler counts open baskets before and after ClearDeviceAsync and reports the difference. The
 * other two save the credentials typed in the UI before calling a helper that rewrites the
 * merchant profile. They then read the returned tuple (success flag, status, raw response) to
 * choose a hint for the next step.
 */
using System;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using MelsaFen.Business;
using MelsaFen.utils;
using MelsaFen.Model;
using MelsaFen.Data;
using MelsaFen.Props;

namespace MelsaFen.Component.GeneralPages
{
    public partial class WpfSettingsWindow : Window
    {
        /// <summary>
        /// Deletes every open basket on the device and judges the outcome only by recounting
        /// afterwards. A count below zero means the device could not be reached. Zero means there
        /// is nothing to delete. Any other count leads to confirmation, deletion and verification,
        /// with progress shown both in lblOdealClearStatus and in message boxes.
        /// </summary>
        private async void btnOdealClearAllBaskets_Click(object sender, RoutedEventArgs e)
        {
            if (!IsOdealUiEnabled())
            {
                ThemedMessageBox.Show(this, "Önce entegrasyon türü olarak «Ödeal» seçili olmalıdır.", "Uyarı",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            // Only the device key is checked here; secret and merchant keys are not. This handler
            // saves nothing, so the message asks the user to save the settings before pressing the
            // button.
            if (string.IsNullOrWhiteSpace(txtOdealDeviceKey?.Text))
            {
                ThemedMessageBox.Show(this,
                    "Cihaz Anahtarı (externalDeviceKey) zorunludur.\n\n" +
                    "Üst kısımdaki kutuya cihaz anahtarınızı yazıp önce 'Seçimi ve Ayarları Kaydet'e basın, sonra bu butonu kullanın.",
                    "Uyarı", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // The button is disabled before the first await so a second click cannot start a
            // parallel run. Every return path below, including the early ones, passes through the
            // finally block that enables it again.
            btnOdealClearAllBaskets.IsEnabled = false;
            try
            {
                lblOdealClearStatus.Text = "Cihazdaki sepetler sayılıyor…";
                // TryFindResource returns null when the theme has no brush under that key, so a
                // fixed brush is used as the fallback. The same pattern is used for every themed
                // colour in this file.
                lblOdealClearStatus.Foreground = (System.Windows.Media.Brush)(TryFindResource("TextMutedBrush") ?? System.Windows.Media.Brushes.LightGray);

                // Any negative value from the count is treated as a failed request (timeout or
                // auth). It is not a basket count, so it must be handled before any arithmetic
                // uses it.
                int beforeCount = await OdealIntegrationHelper.CountActiveBasketsAsync();

                if (beforeCount < 0)
                {
                    lblOdealClearStatus.Text = "Cihaza ulaşılamadı (timeout/auth hatası). Anahtarları ve ağı kontrol edin.";
                    lblOdealClearStatus.Foreground = System.Windows.Media.Brushes.OrangeRed;
                    ThemedMessageBox.Show(this,
                        "Ödeal cihazına ulaşılamadı.\n\n" +
                        "Olası nedenler:\n" +
                        "  • externalDeviceKey hatalı veya süresi dolmuş (Ödeal panelinden yenileyin)\n" +
                        "  • Merchant Key / Secret Key hatalı\n" +
                        "  • Cihaz çevrimdışı veya farklı ağda\n" +
                        "  • Ödeal API kökü (BaseUrl) yanlış",
                        "Bağlantı Hatası", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                // With no open baskets, the method stops before showing a confirmation or sending
                // any delete request.
                if (beforeCount == 0)
                {
                    lblOdealClearStatus.Text = "✓ Cihazda zaten açık sepet yok. Temiz.";
                    lblOdealClearStatus.Foreground = (System.Windows.Media.Brush)(TryFindResource("AccentGreenBrush") ?? System.Windows.Media.Brushes.LimeGreen);
                    ThemedMessageBox.Show(this, "Cihazda silinecek açık sepet yok. Cihaz zaten temiz.", "Bilgi",
                        MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }

                // Hangi ortama (TEST/PROD) gittiğimizi kullanıcıya net göster.
                string baseUrl = OdealIntegrationHelper.ActiveBaseUrl;
                string env;
                // The environment label comes only from substring checks on the base URL, and the
                // production host is checked first. For example, a URL containing
                // "stage.odealapp.com" gives TEST, and any other host gives the custom/unknown
                // label. The URL shown in the dialog has its trailing slash trimmed before the
                // path is appended, so "…/" plus the path never produces a double slash. This URL
                // is only displayed; the helper builds the actual request.
                if (baseUrl.IndexOf("api.odeal.com", StringComparison.OrdinalIgnoreCase) >= 0) env = "PROD (Canlı)";
                else if (baseUrl.IndexOf("stage.odealapp.com", StringComparison.OrdinalIgnoreCase) >= 0) env = "TEST (Stage)";
                else env = "Özel/Bilinmeyen";

                bool confirm = ThemedMessageBox.Show(this, "Cihazda " + beforeCount + " adet AÇIK (henüz ödenmemiş) sepet bulundu.\n\n"
                    + "Aktif ortam:      " + env + "\n"
                    + "Gönderilecek URL: " + baseUrl.TrimEnd('/') + "/basket/delete-all-baskets\n\n"
                    + "Bu sepetlerin tamamı silinecektir.\n"
                    + "Bu işlem mali kayıtları, geçmiş satışları veya Z raporunu ETKİLEMEZ.\n"
                    + "Yalnız henüz tamamlanmamış/bekleyen sepetler temizlenir.\n\n"
                    + "Devam edilsin mi?",
                    "Cihazdaki Açık Sepetleri Temizle", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
                // Cancelling leaves the device untouched, and the status line keeps the basket
                // count that is still waiting.
                if (!confirm)
                {
                    lblOdealClearStatus.Text = "İşlem iptal edildi (" + beforeCount + " sepet bekliyor).";
                    lblOdealClearStatus.Foreground = (System.Windows.Media.Brush)(TryFindResource("TextMutedBrush") ?? System.Windows.Media.Brushes.LightGray);
                    return;
                }

                lblOdealClearStatus.Text = "" + beforeCount + " sepet siliniyor (sil → doğrula → gerekirse tekrar sil)…";
                lblOdealClearStatus.Foreground = (System.Windows.Media.Brush)(TryFindResource("AccentBlueBrush") ?? System.Windows.Media.Brushes.DeepSkyBlue);

                // Nothing returned by ClearDeviceAsync is inspected. Success is decided only by
                // the second CountActiveBasketsAsync call.
                await OdealIntegrationHelper.ClearDeviceAsync();
                int afterCount = await OdealIntegrationHelper.CountActiveBasketsAsync();

                // A negative recount means the delete was sent but could not be verified. The
                // method stops without computing a deleted count from the invalid value.
                if (afterCount < 0)
                {
                    lblOdealClearStatus.Text = "Silme tamamlandı; doğrulama isteği başarısız oldu. Cihazı kontrol edin.";
                    lblOdealClearStatus.Foreground = System.Windows.Media.Brushes.OrangeRed;
                    ThemedMessageBox.Show(this,
                        "Sepet silme komutları gönderildi fakat doğrulama (/basket/list) yanıt vermedi.\n" +
                        "Birkaç saniye bekleyip butonu tekrar deneyin.",
                        "Doğrulama Hatası", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // The result is clamped at zero because the second count can exceed the first if
                // new baskets were opened in between. With before 3 and after 5 it reports 0
                // rather than -2. With before 5 and after 2 it reports 3 deleted and takes the
                // partial-clear branch below.
                int deletedCount = Math.Max(0, beforeCount - afterCount);

                if (afterCount == 0)
                {
                    lblOdealClearStatus.Text = "✓ " + deletedCount + " sepet silindi. Cihaz temiz (kalan: 0).";
                    lblOdealClearStatus.Foreground = (System.Windows.Media.Brush)(TryFindResource("AccentGreenBrush") ?? System.Windows.Media.Brushes.LimeGreen);
                    ThemedMessageBox.Show(this,
                        "Cihaz temizlendi.\n\n" +
                        "Önce:   " + beforeCount + " açık sepet\n" +
                        "Silindi: " + deletedCount + "\n" +
                        "Kalan:  0\n\n" +
                        "Artık yeni satış (/basket POST) sorunsuz gönderilebilir.",
                        "Tamamlandı", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else
                {
                    lblOdealClearStatus.Text = "⚠ " + deletedCount + " silindi, " + afterCount + " sepet hala duruyor.";
                    lblOdealClearStatus.Foreground = System.Windows.Media.Brushes.OrangeRed;
                    ThemedMessageBox.Show(this,
                        "Bazı sepetler silinemedi.\n\n" +
                        "Önce:    " + beforeCount + "\n" +
                        "Silindi: " + deletedCount + "\n" +
                        "Kalan:   " + afterCount + "\n\n" +
                        "Olası nedenler: Cihaz tarafı bu sepetleri kilitli tutuyor (ödeme yapılıyor) veya\n" +
                        "Ödeal merkez tarafı belirli sepetlerde DELETE'i reddediyor. Birkaç saniye bekleyip\n" +
                        "butonu tekrar deneyin; sürerse Ödeal destek ile iletişime geçin.",
                        "Kısmi Temizleme", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is logged and shown. The finally block still
                // re-enables the button.
                Logger.Error("btnOdealClearAllBaskets_Click", ex.Message);
                lblOdealClearStatus.Text = "Hata: " + ex.Message;
                lblOdealClearStatus.Foreground = System.Windows.Media.Brushes.OrangeRed;
                ThemedMessageBox.Show(this, "Beklenmedik hata: " + ex.Message, "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                btnOdealClearAllBaskets.IsEnabled = true;
            }
        }

        /// <summary>
        /// Restores the merchant profile to the pure D2D setup described in the confirmation text.
        /// It requires the secret, merchant and device keys, plus the user's confirmation, before
        /// it changes anything.
        /// </summary>
        private async void btnOdealRepairD2D_Click(object sender, RoutedEventArgs e)
        {
            if (!IsOdealUiEnabled())
            {
                ThemedMessageBox.Show(this, "Önce entegrasyon türü olarak «Ödeal» seçili olmalıdır.", "Uyarı",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            if (string.IsNullOrWhiteSpace(txtOdealSecret?.Text) || string.IsNullOrWhiteSpace(txtOdealMerchant?.Text))
            {
                ThemedMessageBox.Show(this, "Secret Key ve Merchant Key zorunludur.", "Uyarı",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            if (string.IsNullOrWhiteSpace(txtOdealDeviceKey?.Text))
            {
                ThemedMessageBox.Show(this,
                    "Cihaz Anahtarı (externalDeviceKey) zorunludur.\n\n" +
                    "ÖN KOŞUL: Bu anahtarın Ödeal POS cihazının «Cihazlarım» menüsünden aynı cihaza tanımlanmış olması gerekir.\n" +
                    "Aksi halde Ödeal 1125 PARAMETER_VALIDATION hatası döner.",
                    "Uyarı", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            bool confirm = ThemedMessageBox.Show(this,
                "Ödeal merchant profili TAM ESKİ (çalışan) haline geri yüklenecek:\n\n" +
                "  • TÜM callback URL'leri  → null  (paymentSucceeded/Cancelled/Failed, basketCancelled,\n" +
                "                                    customerGet/Post, basket, eCommerce, intent, eInvoice...)\n" +
                "  • odealRequestKey        → null\n" +
                "  • basketType             = SIMPLE\n" +
                "  • closeAfterPayment      = false\n" +
                "  • authorizationType      = NONE   (dokunulmaz)\n\n" +
                "Kök sebep: Callback URL'leri yazıldığında Ödeal merkez tarafı sepeti A2A/pull-basket\n" +
                "gibi yorumluyor → fiziki POS sepeti otomatik açmıyor, manuel seçim gerekiyor.\n" +
                "Tüm URL'leri null'a düşürmek Ödeal'ı D2D push-basket moduna geri alır.\n\n" +
                "YAN ETKİ: Webhook (sms-prod) tabanlı kart sonuç sorgulaması da devre dışı kalır;\n" +
                "uygulama tarafında ODEAL_CALLBACK_ENABLED=0 yapılır. Kart bekleme penceresi\n" +
                "/basket/list ve /report/transactions ile çalışmaya devam eder.\n\n" +
                "Devam edilsin mi?",
                "D2D Profil Tam Geri Yükleme", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
            // The confirmation comes before the button is disabled, so declining returns without
            // touching the button or the saved settings.
            if (!confirm) return;

            btnOdealRepairD2D.IsEnabled = false;
            try
            {
                string saveErr;
                // Credentials typed in the UI are saved before the helper runs. If saving fails,
                // saveErr is shown and the method returns; the finally block re-enables the
                // button.
                if (!TryPersistOdealUiCredentials(out saveErr))
                {
                    ThemedMessageBox.Show(this, saveErr, "Uyarı", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                // The result is read as a tuple: Item1 is the success flag, Item2 is the status
                // shown as "Durum", and Item3 is the raw response text used to detect error codes.
                var result = await OdealIntegrationHelper.RepairD2DMerchantProfileAsync();
                // The log path is computed in both outcomes. The success dialog shows it, and the
                // failure hint falls back to it when no known code matches.
                string logFile = OdealIntegrationHelper.GetLogFilePath("odeal_repair_d2d.log");
                if (result.Item1)
                {
                    ThemedMessageBox.Show(this,
                        "D2D fiziki POS profili güncellendi.\n\n" +
                        "Sıradaki test:\n" +
                        "  1) POS cihazını yeniden başlatın (ayar yenilensin).\n" +
                        "  2) Uygulamadan satış yapın → sepet POS'ta otomatik açılmalı, ödeme sonrası fiş otomatik çıkmalı.\n\n" +
                        "Detay: " + logFile,
                        "Tamam", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else
                {
                    // A null response becomes an empty string, so the substring searches and the
                    // Length check below need no null checks.
                    string raw = result.Item3 ?? "";
                    // A known error is recognised if the raw text contains either the numeric code
                    // or its Turkish phrase. 1117 is tested first, so a response containing both
                    // codes gets the 1117 hint.
                    bool hit1117 = raw.IndexOf("1117", StringComparison.OrdinalIgnoreCase) >= 0
                                   || raw.IndexOf("sepet tipi", StringComparison.OrdinalIgnoreCase) >= 0;
                    bool hit1125 = raw.IndexOf("1125", StringComparison.OrdinalIgnoreCase) >= 0
                                   || raw.IndexOf("yetkilendirme tipi", StringComparison.OrdinalIgnoreCase) >= 0;
                    string nextStep;
                    if (hit1117)
                        nextStep = "1117 → «Geçersiz sepet tipi». /configuration basketType alanı için geçerli enum gerekiyor (SIMPLE bekleniyor).";
                    else if (hit1125)
                        nextStep = "1125 → «Geçersiz yetkilendirme tipi». /configuration authorizationType alanı enum doğrulamasından geçmedi.\n" +
                                   "Ödeal teknik desteğe iletin: «authorizationType için geçerli enum değerleri nelerdir? closeAfterPayment'i merchant tarafından nasıl true yapabiliriz?»";
                    else
                        nextStep = "Detay log: " + logFile;
                    // Long responses are cut to their first 400 characters plus an ellipsis. A
                    // 1000-character body shows 400 characters, while a 300-character body is
                    // shown whole.
                    ThemedMessageBox.Show(this,
                        "Profil güncellenemedi.\n\n" +
                        "Durum: " + result.Item2 + "\n" +
                        "Yanıt: " + (raw.Length > 400 ? raw.Substring(0, 400) + "…" : raw) + "\n\n" +
                        nextStep,
                        "Hata", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
            catch (Exception ex)
            {
                // Unlike the basket-clear handler, this catch only shows the message and writes
                // nothing to the Logger.
                ThemedMessageBox.Show(this, "Hata: " + ex.Message, "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                btnOdealRepairD2D.IsEnabled = true;
            }
        }

        /// <summary>
        /// Switches the profile to the hybrid mode described in the confirmation text, where only
        /// the cancel-related webhooks are written. It uses the same guards, the same
        /// save-then-call order and the same result tuple as the D2D repair handler.
        /// </summary>
        private async void btnOdealEnableCancelHooks_Click(object sender, RoutedEventArgs e)
        {
            if (!IsOdealUiEnabled())
            {
                ThemedMessageBox.Show(this, "Önce entegrasyon türü olarak «Ödeal» seçili olmalıdır.", "Uyarı",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            if (string.IsNullOrWhiteSpace(txtOdealSecret?.Text) || string.IsNullOrWhiteSpace(txtOdealMerchant?.Text))
            {
                ThemedMessageBox.Show(this, "Secret Key ve Merchant Key zorunludur.", "Uyarı",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            // Same device-key check as the repair handler, with a shorter message that leaves out
            // the 1125 precondition.
            if (string.IsNullOrWhiteSpace(txtOdealDeviceKey?.Text))
            {
                ThemedMessageBox.Show(this,
                    "Cihaz Anahtarı (externalDeviceKey) zorunludur.",
                    "Uyarı", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            bool confirm = ThemedMessageBox.Show(this,
                "HİBRİT MOD aktif edilecek — D2D push-basket akışı korunurken SADECE iptal\n" +
                "webhook'ları açılır. Amaç: POS'ta kasiyer/müşteri iptal'e bastığında WelsaVia\n" +
                "pop-up'ı 1-2 sn içinde OTOMATİK kapansın (manuel buton beklemeden).\n\n" +
                "Yazılacak konfigürasyon:\n" +
                "  • basketUrl, eCommerceUrl, customerGet/Post  → null  (PULL-basket'ı tetiklemez)\n" +
                "  • paymentSucceededUrl                        → null  (POS başarı akışı bozulmaz)\n" +
                "  • paymentCancelledUrl                        → sms-prod URL  ✓\n" +
                "  • paymentFailedUrl                           → sms-prod URL  ✓\n" +
                "  • basketCancelledUrl                         → sms-prod URL  ✓\n" +
                "  • odealRequestKey                            → GARDATIX key\n" +
                "  • basketType=SIMPLE, closeAfterPayment=false (eski çalışan değerler)\n\n" +
                "Uygulama tarafında:\n" +
                "  • ODEAL_CALLBACK_ENABLED  = 0   (tam-callback modu KAPALI)\n" +
                "  • ODEAL_CANCEL_HOOKS_ONLY = 1   (hibrit mod AÇIK)\n" +
                "  → QueryPaymentOutcome sadece iptal sonuçlarını sms-prod'dan sorgular.\n\n" +
                "Beklenen sonuç:\n" +
                "  ✓ Sepet POS'a otomatik düşmeye devam eder\n" +
                "  ✓ Ödeme başarılı → fiş otomatik basılır (eski akış)\n" +
                "  ✓ POS iptal     → pop-up 1-2 sn içinde otomatik kapanır (YENİ)\n\n" +
                "Sorun çıkarsa: «D2D profilini tam geri yükle (URL'leri sil)» butonu hibrit modu\n" +
                "iptal eder ve eski saf D2D'ye döner.\n\n" +
                "Devam edilsin mi?",
                "Hibrit Mod: İptal Webhook'larını Aç", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
            if (!confirm) return;

            btnOdealEnableCancelHooks.IsEnabled = false;
            try
            {
                string saveErr;
                // Saving must succeed before the profile is rewritten. The button stays disabled
                // until finally runs, even on this early return.
                if (!TryPersistOdealUiCredentials(out saveErr))
                {
                    ThemedMessageBox.Show(this, saveErr, "Uyarı", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                var result = await OdealIntegrationHelper.EnableCancelOnlyWebhooksAsync();
                // Each action writes to its own log file name, so this path differs from the one
                // used by the D2D repair handler.
                string logFile = OdealIntegrationHelper.GetLogFilePath("odeal_cancel_hooks.log");
                if (result.Item1)
                {
                    ThemedMessageBox.Show(this,
                        "Hibrit mod aktif: SADECE iptal webhook'ları açık.\n\n" +
                        "Sıradaki test:\n" +
                        "  1) POS cihazını yeniden başlatın (ayar yenilensin).\n" +
                        "  2) Kart ödemesi başlatın → sepet POS'ta otomatik açılmalı.\n" +
                        "  3) POS'ta iptal'e basın → WelsaVia pop-up'ı 1-2 sn içinde OTOMATİK kapanmalı.\n" +
                        "  4) Ödemeyi tamamlarsanız → fiş otomatik basılmalı (önceki gibi).\n\n" +
                        "Sorun çıkarsa: «D2D profilini tam geri yükle» butonuna basın.\n\n" +
                        "Detay: " + logFile,
                        "Tamam", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else
                {
                    string raw = result.Item3 ?? "";
                    // Only the numeric codes are matched here; the Turkish phrases checked by the
                    // repair handler are not. A response that contains only the phrase therefore
                    // falls through to the log-path hint.
                    bool hit1117 = raw.IndexOf("1117", StringComparison.OrdinalIgnoreCase) >= 0;
                    bool hit1125 = raw.IndexOf("1125", StringComparison.OrdinalIgnoreCase) >= 0;
                    // The chained conditional keeps the same priority as the repair handler: 1117
                    // first, then 1125, then the log path.
                    string nextStep = hit1117 ? "1117 → «Geçersiz sepet tipi» (SIMPLE bekleniyor)."
                                      : hit1125 ? "1125 → «Geçersiz yetkilendirme tipi»."
                                      : "Detay log: " + logFile;
                    ThemedMessageBox.Show(this,
                        "Hibrit mod yazılamadı.\n\n" +
                        "Durum: " + result.Item2 + "\n" +
                        "Yanıt: " + (raw.Length > 400 ? raw.Substring(0, 400) + "…" : raw) + "\n\n" +
                        nextStep,
                        "Hata", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
            catch (Exception ex)
            {
                ThemedMessageBox.Show(this, "Hata: " + ex.Message, "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                // Re-enabled on every exit, whether the save failed, the helper returned, or an
                // exception was caught.
                btnOdealEnableCancelHooks.IsEnabled = true;
            }
        }

    }
}
