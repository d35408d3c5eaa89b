/*
 * Resolves the mobile bridge settings by layering AppSettings defaults, then database overrides
 * read through DBOperations, then fixed rules, into one object whose setters are private. Load
 * decides whether the PC connects outbound to a remote cloud gateway or uses the fixed loopback
 * gateway, and it may write the normalized flag and URLs back to the database. The static URL
 * helpers classify and convert addresses, and Load relies on them. After GatewayHttpBaseUrl is
 * set, AlignWebSocketUrlWithHttpGateway and ResolveWebSocketUrlIfEmpty re-derive
 * GatewayWebSocketUrl from it.
 */
using System;
using System.Collections.Specialized;
using System.Configuration;

namespace MelsaFen.MobileBridge
{
    public sealed class CloudBridgeConfig
    {
        public const string DefaultMobileCloudHttpBaseUrl = "https://mobile.bridge-cloud.example";
        public const string LegacyMobileCloudHttpBaseUrl = "http://203.0.113.10:5080";
        public const string FixedLocalGatewayHttpBaseUrl = "http://127.0.0.1:8443";
        public const string FixedLocalGatewayWebSocketUrl = "ws://127.0.0.1:8443/bridge/connect";
        /// <summary>
        /// IsLocalGatewayUrl uses this port as a plain substring ":8443", so any URL carrying it
        /// counts as local.
        /// </summary>
        public const int LocalGatewayPort = 8443;
        public const string FixedGatewayHttpBaseUrl = FixedLocalGatewayHttpBaseUrl;
        public const string FixedGatewayWebSocketUrl = FixedLocalGatewayWebSocketUrl;
        public bool MobileCloudEnabled { get; private set; }
        public bool EkKasaLanEnabled { get; private set; }
        public bool Enabled
        {
            get { return MobileCloudEnabled || EkKasaLanEnabled; }
        }
        public string MobileCloudHttpBaseUrl { get; private set; }
        public string LocalGatewayHttpBaseUrl { get; private set; }
        /// <summary>
        /// This is the active pair with GatewayWebSocketUrl: the cloud URL when MobileCloudEnabled
        /// is true, otherwise the loopback gateway.
        /// </summary>
        public string GatewayHttpBaseUrl { get; private set; }
        public string GatewayWebSocketUrl { get; private set; }
        public string RegisterSecret { get; private set; }
        public int ReconnectMinSeconds { get; private set; }
        public int ReconnectMaxSeconds { get; private set; }
        public bool RequirePairConfirmation { get; private set; }
        public bool AutoApprovePair { get; private set; }
        public int PairTimeoutSeconds { get; private set; }

        public static CloudBridgeConfig Load()
        {
            var cfg = ConfigurationManager.AppSettings;
            // Booleans fall back when a key is missing or not "true"/"false". Integers fall back
            // unless they parse as a positive number.
            var result = new CloudBridgeConfig
            {
                MobileCloudEnabled = ReadBool(cfg["MobileCloudBridgeEnabled"], true),
                EkKasaLanEnabled = ReadBool(cfg["EkKasaLanEnabled"], true),
                MobileCloudHttpBaseUrl = Read(cfg["MobileCloudGatewayUrl"], DefaultMobileCloudHttpBaseUrl),
                LocalGatewayHttpBaseUrl = FixedLocalGatewayHttpBaseUrl,
                RegisterSecret = LoadRegisterSecret(cfg),
                ReconnectMinSeconds = ReadInt(cfg["MobileBridgeReconnectMinSec"], 1),
                ReconnectMaxSeconds = ReadInt(cfg["MobileBridgeReconnectMaxSec"], 60),
                RequirePairConfirmation = ReadBool(cfg["MobileBridgeRequirePairConfirmation"], true),
                AutoApprovePair = ReadBool(cfg["MobileBridgeAutoApprovePair"], false),
                PairTimeoutSeconds = ReadInt(cfg["MobileBridgePairTimeoutSec"], 90)
            };
            // This is declared outside the try so the fallback after the catch can read it. It
            // stays false if the database throws before MOBILE_CLOUD_FORCE_OFF is read.
            var forceOff = false;
            try
            {
                var db = new DBOperations();
                // Precedence is MOBILE_CLOUD_ENABLED "1"/"0", then the older key, then the
                // AppSettings value when neither holds "1" or "0".
                var mobileEnabled = db.GetSetting("MOBILE_CLOUD_ENABLED");
                if (mobileEnabled == "1") result.MobileCloudEnabled = true;
                else if (mobileEnabled == "0") result.MobileCloudEnabled = false;
                else
                {
                    var legacyOn = db.GetSetting("MOBILE_CLOUD_BRIDGE_ENABLED");
                    if (legacyOn == "1") result.MobileCloudEnabled = true;
                    else if (legacyOn == "0") result.MobileCloudEnabled = false;
                }

                // Unlike the cloud flag, any value other than "0" turns LAN on, even when
                // AppSettings said false.
                var ekLan = db.GetSetting("EK_KASA_LAN_ENABLED");
                if (ekLan == "1") result.EkKasaLanEnabled = true;
                else if (ekLan == "0") result.EkKasaLanEnabled = false;
                else result.EkKasaLanEnabled = true;

                var dbUrl = db.GetSetting("MOBILE_CLOUD_GATEWAY_URL");
                if (string.IsNullOrWhiteSpace(dbUrl))
                    dbUrl = db.GetSetting("MOBILE_BRIDGE_GATEWAY_URL");
                var keepLegacy = db.GetSetting("MOBILE_CLOUD_KEEP_LEGACY_URL") == "1";

                // A local URL is replaced because the cloud URL must be remote;
                // BuildMobileCloudWebSocketUrl throws for local hosts.
                if (!string.IsNullOrWhiteSpace(dbUrl))
                {
                    dbUrl = dbUrl.Trim().TrimEnd('/');
                    if (IsLocalGatewayUrl(dbUrl))
                        dbUrl = DefaultMobileCloudHttpBaseUrl;
                    else if (!keepLegacy && IsLegacyMobileCloudUrl(dbUrl))
                    {
                        MobileBridgeTraceLog.Warn("config",
                            "Eski şifresiz gateway URL → HTTPS: " + dbUrl + " → " + DefaultMobileCloudHttpBaseUrl);
                        dbUrl = DefaultMobileCloudHttpBaseUrl;
                    }
                    result.MobileCloudHttpBaseUrl = dbUrl;
                }
                else if (!keepLegacy)
                    result.MobileCloudHttpBaseUrl = DefaultMobileCloudHttpBaseUrl;

                forceOff = db.GetSetting("MOBILE_CLOUD_FORCE_OFF") == "1";
                // A configured remote URL turns cloud mode on even if the flag is "0". Example:
                // flag "0", URL https remote, FORCE_OFF unset gives enabled true, and "1" is
                // persisted.
                var remoteUrlConfigured = !forceOff &&
                    !string.IsNullOrWhiteSpace(result.MobileCloudHttpBaseUrl) &&
                    !IsLocalGatewayUrl(result.MobileCloudHttpBaseUrl);
                if (remoteUrlConfigured)
                {
                    if (!result.MobileCloudEnabled)
                        MobileBridgeTraceLog.Warn("config",
                            "Mobil bulut kapalıydı — uzak URL nedeniyle açılıyor: " + result.MobileCloudHttpBaseUrl);
                    result.MobileCloudEnabled = true;
                    try
                    {
                        // The write is skipped when the stored flag is already "1".
                        if (mobileEnabled != "1")
                            db.UpdateSetting("MOBILE_CLOUD_ENABLED", "1");
                    }
                    catch (Exception persistEx)
                    {
                        MobileBridgeTraceLog.Warn("config", "MOBILE_CLOUD_ENABLED yazılamadı: " + persistEx.Message);
                    }
                }
                else if (forceOff)
                {
                    result.MobileCloudEnabled = false;
                    MobileBridgeTraceLog.Info("config", "Mobil bulut kullanıcı tarafından kapalı (FORCE_OFF)");
                }

                result.RegisterSecret = LoadRegisterSecret(cfg);

                try
                {
                    // A non-empty database copy of the register secret is overwritten with an
                    // empty string, so RegisterSecret comes only from AppSettings.
                    if (!string.IsNullOrWhiteSpace(db.GetSettingLocal("MOBILE_BRIDGE_REGISTER_SECRET")))
                        db.UpdateSetting("MOBILE_BRIDGE_REGISTER_SECRET", "");
                }
                catch { }

                try
                {
                    // The stored URLs are compared after trimming and dropping the trailing slash,
                    // case-insensitively, so only a real difference triggers an UpdateSetting.
                    var cloudDb = (db.GetSettingLocal("MOBILE_CLOUD_GATEWAY_URL") ?? "").Trim().TrimEnd('/');
                    var gwDb = (db.GetSettingLocal("MOBILE_BRIDGE_GATEWAY_URL") ?? "").Trim().TrimEnd('/');
                    if (!string.Equals(cloudDb, result.MobileCloudHttpBaseUrl, StringComparison.OrdinalIgnoreCase))
                        db.UpdateSetting("MOBILE_CLOUD_GATEWAY_URL", result.MobileCloudHttpBaseUrl);
                    if (!string.Equals(gwDb, FixedLocalGatewayHttpBaseUrl, StringComparison.OrdinalIgnoreCase))
                        db.UpdateSetting("MOBILE_BRIDGE_GATEWAY_URL", FixedLocalGatewayHttpBaseUrl);
                }
                catch { }

                // The secret is logged only as a fingerprint.
                MobileBridgeTraceLog.Info("config",
                    "Load mobileCloud=" + result.MobileCloudEnabled +
                    " url=" + result.MobileCloudHttpBaseUrl +
                    " tls=" + ((result.MobileCloudHttpBaseUrl ?? "").StartsWith("https://", StringComparison.OrdinalIgnoreCase) ? "https" : "cleartext") +
                    " ekLan=" + result.EkKasaLanEnabled +
                    " local=" + result.LocalGatewayHttpBaseUrl +
                    " secretFp=" + BridgeCrypto.SecretFingerprint(result.RegisterSecret));
            }
            catch (Exception ex)
            {
                // Overrides applied before the exception are kept, and the steps after the failing
                // call are skipped.
                MobileBridgeTraceLog.Error("config", "SDF ayar okunamadı: " + ex.Message);
            }

            // This runs even when the database block above threw, so a remote URL from app
            // settings still turns cloud mode on. MOBILE_CLOUD_FORCE_OFF = "1" keeps it off here too.
            if (!forceOff && !result.MobileCloudEnabled && result.MobileCloudHttpBaseUrl != null &&
                !string.IsNullOrWhiteSpace(result.MobileCloudHttpBaseUrl) &&
                !IsLocalGatewayUrl(result.MobileCloudHttpBaseUrl))
            {
                result.MobileCloudEnabled = true;
                MobileBridgeTraceLog.Warn("config", "Mobil bulut (fallback) uzak URL ile açıldı");
            }

            // Sabit yerel gateway — eski DB değerlerini yok say
            result.LocalGatewayHttpBaseUrl = FixedLocalGatewayHttpBaseUrl;
            // Cloud mode needs a remote base, so an empty or local URL is replaced by the default
            // before the WebSocket URL is built.
            if (result.MobileCloudEnabled)
            {
                if (string.IsNullOrWhiteSpace(result.MobileCloudHttpBaseUrl) ||
                    IsLocalGatewayUrl(result.MobileCloudHttpBaseUrl))
                {
                    result.MobileCloudHttpBaseUrl = DefaultMobileCloudHttpBaseUrl;
                }

                result.GatewayHttpBaseUrl = result.MobileCloudHttpBaseUrl;
                try
                {
                    // The builder throws for local URLs. The catch resets all three values to the
                    // default so the HTTP and WebSocket URLs point at the same host.
                    result.GatewayWebSocketUrl = BuildMobileCloudWebSocketUrl(result.MobileCloudHttpBaseUrl);
                }
                catch
                {
                    result.GatewayWebSocketUrl = BuildMobileCloudWebSocketUrl(DefaultMobileCloudHttpBaseUrl);
                    result.MobileCloudHttpBaseUrl = DefaultMobileCloudHttpBaseUrl;
                    result.GatewayHttpBaseUrl = DefaultMobileCloudHttpBaseUrl;
                }
            }
            else
            {
                // In LAN-only or disabled mode, both gateway URLs are the loopback constants.
                result.GatewayHttpBaseUrl = FixedLocalGatewayHttpBaseUrl;
                result.GatewayWebSocketUrl = FixedLocalGatewayWebSocketUrl;
            }

            MobileBridgeTraceLog.Info("config",
                "Resolved mobileCloud=" + result.MobileCloudEnabled +
                " cloudHttp=" + (result.MobileCloudHttpBaseUrl ?? "-") +
                " outboundWs=" + (result.MobileCloudEnabled ? (result.GatewayWebSocketUrl ?? "-") : "(kapalı)") +
                " ekLan=" + result.EkKasaLanEnabled);
            return result;
        }

        /// <summary>Mobil bulut modu: bilgisayar OUTBOUND ws/wss ile worker'a bağlanır.</summary>
        public static string BuildMobileCloudWebSocketUrl(string httpBaseUrl)
        {
            var b = (httpBaseUrl ?? "").Trim().TrimEnd('/');
            if (string.IsNullOrWhiteSpace(b))
                b = DefaultMobileCloudHttpBaseUrl;

            // Empty input has already become the default, so this throws only for loopback,
            // wildcard or ":8443" URLs.
            if (IsLocalGatewayUrl(b))
                throw new InvalidOperationException(
                    "Mobil bulut URL yerel olamaz: " + b + " — örn. " + DefaultMobileCloudHttpBaseUrl);

            if (b.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                return "wss://" + b.Substring(8) + "/bridge/connect";
            if (b.StartsWith("http://", StringComparison.OrdinalIgnoreCase))
                return "ws://" + b.Substring(7) + "/bridge/connect";
            return "ws://" + b + "/bridge/connect";
        }

        public static bool IsLocalGatewayUrl(string url)
        {
            // Empty or whitespace counts as local, so callers never treat it as a usable remote
            // address.
            if (string.IsNullOrWhiteSpace(url)) return true;
            return BridgeLanAddress.IsLoopbackHost(url) ||
                   BridgeLanAddress.IsWildcardBindHost(url) ||
                   url.IndexOf(":" + LocalGatewayPort, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>VPS üzerindeki eski şifresiz mobil URL (HTTPS yayına geçildi).</summary>
        public static bool IsLegacyMobileCloudUrl(string url)
        {
            if (string.IsNullOrWhiteSpace(url)) return false;
            var u = url.Trim().TrimEnd('/');
            // A URL matches on exact equality with the legacy base or when it contains that host
            // anywhere, regardless of scheme or port.
            return string.Equals(u, LegacyMobileCloudHttpBaseUrl, StringComparison.OrdinalIgnoreCase) ||
                   u.IndexOf("203.0.113.10", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        public static bool IsValidRemoteGatewayUrl(string url)
        {
            if (string.IsNullOrWhiteSpace(url)) return false;
            var u = url.Trim();
            return u.StartsWith("https://", StringComparison.OrdinalIgnoreCase) ||
                   u.StartsWith("http://", StringComparison.OrdinalIgnoreCase);
        }

        public void AlignWebSocketUrlWithHttpGateway()
        {
            var httpBase = (GatewayHttpBaseUrl ?? "").Trim().TrimEnd('/');
            // With no HTTP base, the WebSocket URL is filled only if empty, and any existing value
            // is kept.
            if (httpBase.Length == 0)
            {
                ResolveWebSocketUrlIfEmpty();
                return;
            }

            var ws = (GatewayWebSocketUrl ?? "").Trim();
            var httpLocal = BridgeLanAddress.IsLoopbackHost(httpBase) || BridgeLanAddress.IsWildcardBindHost(httpBase);
            var wsLocal = string.IsNullOrWhiteSpace(ws) ||
                          BridgeLanAddress.IsLoopbackHost(ws) ||
                          BridgeLanAddress.IsWildcardBindHost(ws);

            // A remote HTTP base with an empty or local WebSocket URL, or a host or port mismatch,
            // clears the WebSocket URL so the next call rebuilds it from the HTTP base.
            if (!httpLocal && wsLocal)
                GatewayWebSocketUrl = "";
            else if (!string.IsNullOrWhiteSpace(ws) && HostsMismatch(httpBase, ws))
                GatewayWebSocketUrl = "";
            ResolveWebSocketUrlIfEmpty();
        }

        public void ResolveWebSocketUrlIfEmpty()
        {
            // An existing value is never replaced here.
            if (!string.IsNullOrWhiteSpace(GatewayWebSocketUrl)) return;
            var http = (GatewayHttpBaseUrl ?? "").TrimEnd('/');
            if (http.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                GatewayWebSocketUrl = "wss://" + http.Substring(8) + "/bridge/connect";
            else if (http.StartsWith("http://", StringComparison.OrdinalIgnoreCase))
                GatewayWebSocketUrl = "ws://" + http.Substring(7) + "/bridge/connect";
            else
                GatewayWebSocketUrl = FixedLocalGatewayWebSocketUrl;
        }

        private static bool HostsMismatch(string httpBase, string wsUrl)
        {
            try
            {
                var httpUri = new Uri(httpBase.Contains("://") ? httpBase : "http://" + httpBase);
                var wsSample = wsUrl.Trim();
                if (wsSample.StartsWith("ws://", StringComparison.OrdinalIgnoreCase))
                    wsSample = "http://" + wsSample.Substring(5);
                else if (wsSample.StartsWith("wss://", StringComparison.OrdinalIgnoreCase))
                    wsSample = "https://" + wsSample.Substring(6);
                var wsUri = new Uri(wsSample.Contains("://") ? wsSample : "http://" + wsSample);
                return !string.Equals(httpUri.Host, wsUri.Host, StringComparison.OrdinalIgnoreCase) ||
                       httpUri.Port != wsUri.Port;
            }
            catch { return true; }
        }

        private static string Read(string value, string fallback)
        {
            // Whitespace-only values count as missing, and kept values are trimmed.
            return string.IsNullOrWhiteSpace(value) ? fallback : value.Trim();
        }

        private static bool ReadBool(string value, bool fallback)
        {
            bool parsed;
            // bool.TryParse accepts only "true"/"false" (any case, surrounding spaces allowed), so
            // "1" or "yes" falls back.
            return bool.TryParse(value, out parsed) ? parsed : fallback;
        }

        private static int ReadInt(string value, int fallback)
        {
            int parsed;
            // Zero and negative values fall back, so the result is always positive.
            return int.TryParse(value, out parsed) && parsed > 0 ? parsed : fallback;
        }

        private static string LoadRegisterSecret(NameValueCollection cfg)
        {
            var secret = BridgeCrypto.NormalizeSecret(cfg != null ? cfg["MobileBridgeRegisterSecret"] : null);
            // A missing or insecure secret only produces a warning; the normalized value is still
            // returned and used.
            if (BridgeCrypto.IsMissingOrInsecureSecret(secret))
            {
                MobileBridgeTraceLog.Warn("config",
                    "MobileBridgeRegisterSecret eksik veya bilinen örnek değer (487055ae). Gateway ile aynı rastgele secret app.config'e yazılmalı.");
            }
            return secret;
        }
    }
}
