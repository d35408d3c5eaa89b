/*
 * Runs environment checks before installation or registration and gathers them into one Report.
 * RunAsync runs the OS version, TLS 1.2 and disk space checks synchronously, then sends a HEAD
 * request to the probe server. The Date header of that reply supplies the clock skew that
 * CheckClock grades. Each check catches its own exceptions and turns them into a Warning or Error
 * result instead of throwing. Any Error result sets HasBlocker and any Warning sets HasWarning;
 * callers decide from those two flags.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using MelsaFen.Business;

namespace MelsaFen.utils.Register
{
    /// <summary>
    /// Kurulum ve kayit oncesi ortam denetimi.
    /// </summary>
    public static class InstallPreflight
    {
        /// <summary>
        /// One line of the report; Remedy is "" when nothing needs doing, and IsOk is true only for
        /// the Ok severity.
        /// </summary>
        public sealed class CheckResult
        {
            public string Title { get; internal set; }
            public FieldSeverity Severity { get; internal set; }
            public string Detail { get; internal set; }
            public string Remedy { get; internal set; }

            public bool IsOk { get { return Severity == FieldSeverity.Ok; } }
        }

        /// <summary>
        /// ClockSkewSeconds is null when the server could not be reached or sent no Date header; a
        /// positive value means the local clock is ahead.
        /// </summary>
        public sealed class Report
        {
            public List<CheckResult> Checks { get; internal set; }
            public bool HasBlocker { get; internal set; }
            public bool HasWarning { get; internal set; }
            public double? ClockSkewSeconds { get; internal set; }
        }

        /// <summary>
        /// Read through LicenseHelper.ServerUrl with a configuration key and a default, on every
        /// access.
        /// </summary>
        private static string ProbeUrl => LicenseHelper.ServerUrl("PREFLIGHT_PROBE_BASEURL", "https://sms.pos-vendor.example/");
        private const int TimeoutMs = 6000;
        /// <summary>
        /// Thresholds on the absolute skew: 120 s or more warns, 600 s or more blocks.
        /// </summary>
        private const double ClockSkewWarnSeconds = 120;
        private const double ClockSkewBlockSeconds = 600;
        /// <summary>
        /// 2 GiB; less free space only warns and never blocks.
        /// </summary>
        private const long MinFreeDiskBytes = 2L * 1024 * 1024 * 1024;

        public static async System.Threading.Tasks.Task<Report> RunAsync()
        {
            // The order checks are added here is the order they appear in Checks.
            Report report = new Report { Checks = new List<CheckResult>() };

            report.Checks.Add(CheckWindowsVersion());
            report.Checks.Add(CheckTls12());
            report.Checks.Add(CheckDiskSpace());

            // Must run before CheckClock, which grades the skew this probe measures.
            Tuple<CheckResult, double?> server = await ProbeServerAsync().ConfigureAwait(false);
            CheckResult serverCheck = server.Item1;
            double? skew = server.Item2;
            report.Checks.Add(serverCheck);
            report.ClockSkewSeconds = skew;
            report.Checks.Add(CheckClock(skew));

            // Each check sets at most one flag, but across different checks both flags can end up
            // true.
            foreach (CheckResult c in report.Checks)
            {
                if (c.Severity == FieldSeverity.Error)
                    report.HasBlocker = true;
                else if (c.Severity == FieldSeverity.Warning)
                    report.HasWarning = true;
            }

            Logger.Info("InstallPreflight",
                "blocker=" + report.HasBlocker + " warning=" + report.HasWarning +
                " skew=" + (report.ClockSkewSeconds.HasValue
                    ? Math.Round(report.ClockSkewSeconds.Value) + "sn"
                    : "<olculemedi>"));

            return report;
        }

        /// <summary>
        /// Grades Environment.OSVersion: versions below 6.1 are an Error, exactly 6.1 is a Warning,
        /// and 6.2 or higher is Ok; an exception while reading it gives a Warning.
        /// </summary>
        private static CheckResult CheckWindowsVersion()
        {
            try
            {
                Version v = Environment.OSVersion.Version;
                string osText = "Windows " + v.Major + "." + v.Minor + " (build " + v.Build + ")";
                // .NET 4.6+ hedeflenen POS icin Windows 7 (6.1) alt siniri.
                if (v.Major < 6 || (v.Major == 6 && v.Minor < 1))
                {
                    return new CheckResult
                    {
                        Title = "İşletim sistemi",
                        Severity = FieldSeverity.Error,
                        Detail = osText + " desteklenmiyor.",
                        Remedy = "En az Windows 7 SP1 gerekiyor."
                    };
                }
                if (v.Major == 6 && v.Minor == 1)
                {
                    return new CheckResult
                    {
                        Title = "İşletim sistemi",
                        Severity = FieldSeverity.Warning,
                        Detail = osText + " — güncel değil.",
                        Remedy = "Windows 7'de TLS 1.2 için güncellemelerin kurulu olması gerekir."
                    };
                }
                return new CheckResult { Title = "İşletim sistemi", Severity = FieldSeverity.Ok, Detail = osText, Remedy = "" };
            }
            catch (Exception ex)
            {
                return new CheckResult
                {
                    Title = "İşletim sistemi", Severity = FieldSeverity.Warning,
                    Detail = "Sürüm okunamadı: " + ex.Message, Remedy = ""
                };
            }
        }

        /// <summary>
        /// ORs TLS 1.2 into the process-wide protocol set and reads it back, so the check both
        /// enables and verifies it; an exception while setting it counts as an Error.
        /// </summary>
        private static CheckResult CheckTls12()
        {
            try
            {
                System.Net.SecurityProtocolType tls12 = System.Net.SecurityProtocolType.Tls12;
                System.Net.ServicePointManager.SecurityProtocol |= tls12;
                bool enabled = (System.Net.ServicePointManager.SecurityProtocol & tls12) == tls12;
                return new CheckResult
                {
                    Title = "Güvenli bağlantı (TLS 1.2)",
                    Severity = enabled ? FieldSeverity.Ok : FieldSeverity.Error,
                    Detail = enabled ? "Etkin." : "Etkinleştirilemedi.",
                    Remedy = enabled ? "" : "Windows güncellemelerini kurun; TLS 1.2 olmadan lisans ve SMS servisleri çalışmaz."
                };
            }
            catch (Exception ex)
            {
                return new CheckResult
                {
                    Title = "Güvenli bağlantı (TLS 1.2)",
                    Severity = FieldSeverity.Error,
                    Detail = ex.Message,
                    Remedy = "Windows güncellemelerini kurun."
                };
            }
        }

        /// <summary>
        /// Measures the drive holding the application's base directory; for example, 1.5 GiB free
        /// shows as "1.5 GB" in the detail and yields a Warning.
        /// </summary>
        private static CheckResult CheckDiskSpace()
        {
            try
            {
                DriveInfo drive = new DriveInfo(Path.GetPathRoot(AppDomain.CurrentDomain.BaseDirectory));
                long free = drive.AvailableFreeSpace;
                string freeText = Math.Round(free / (1024.0 * 1024 * 1024), 1).ToString("0.0") + " GB boş (" + drive.Name + ")";
                if (free < MinFreeDiskBytes)
                {
                    return new CheckResult
                    {
                        Title = "Disk alanı",
                        Severity = FieldSeverity.Warning,
                        Detail = freeText,
                        Remedy = "En az 2 GB boş alan önerilir; yedekleme ve güncelleme için gerekir."
                    };
                }
                return new CheckResult { Title = "Disk alanı", Severity = FieldSeverity.Ok, Detail = freeText, Remedy = "" };
            }
            catch (Exception ex)
            {
                return new CheckResult
                {
                    Title = "Disk alanı", Severity = FieldSeverity.Warning,
                    Detail = "Okunamadı: " + ex.Message, Remedy = ""
                };
            }
        }

        /// <summary>
        /// Returns the connectivity check paired with the measured skew. Only an exception (DNS,
        /// TLS, timeout or cancellation) makes connectivity an Error, and in that case the skew is
        /// null.
        /// </summary>
        private static async System.Threading.Tasks.Task<Tuple<CheckResult, double?>> ProbeServerAsync()
        {
            try
            {
                // Assigns the whole process-wide protocol set, replacing the value CheckTls12 set
                // just before.
                System.Net.ServicePointManager.SecurityProtocol =
                    System.Net.SecurityProtocolType.Tls |
                    System.Net.SecurityProtocolType.Tls11 |
                    System.Net.SecurityProtocolType.Tls12;

                using (System.Threading.CancellationTokenSource cts = new System.Threading.CancellationTokenSource(TimeoutMs))
                using (HttpClient client = new HttpClient { Timeout = TimeSpan.FromMilliseconds(TimeoutMs) })
                {
                    client.DefaultRequestHeaders.UserAgent.ParseAdd("MelsaFen/1.0");
                    // HEAD fetches headers only, which is all the Date-based skew needs.
                    using (HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Head, ProbeUrl))
                    using (HttpResponseMessage response = await client.SendAsync(request, cts.Token).ConfigureAwait(false))
                    {
                        // 4xx/3xx da olsa sunucu suruyor — baglanti ve TLS tamam.
                        double? skew = null;
                        // Skew is local UTC minus server time, including network latency; for
                        // example, local 12:05:00 against server 12:00:00 gives +300 s.
                        if (response.Headers.Date.HasValue)
                            skew = (DateTime.UtcNow - response.Headers.Date.Value.UtcDateTime).TotalSeconds;

                        return Tuple.Create(new CheckResult
                        {
                            Title = "İnternet bağlantısı",
                            Severity = FieldSeverity.Ok,
                            Detail = "sms.pos-vendor.example erişilebilir (HTTP " + (int)response.StatusCode + ").",
                            Remedy = ""
                        }, skew);
                    }
                }
            }
            catch (Exception ex)
            {
                // A null skew here makes CheckClock report a Warning, not an Error, for the clock.
                return Tuple.Create(new CheckResult
                {
                    Title = "İnternet bağlantısı",
                    Severity = FieldSeverity.Error,
                    Detail = "sms.pos-vendor.example adresine ulaşılamadı.",
                    Remedy = "Lisans ve SMS doğrulaması için internet gerekli. Bağlantıyı, güvenlik duvarını " +
                             "ve varsa antivirüs SSL denetimini kontrol edin. (" + ex.Message + ")"
                }, (double?)null);
            }
        }

        /// <summary>
        /// Grades the absolute skew, so being behind counts the same as being ahead: -700 s is an
        /// Error (at least 600), 150 s is a Warning, and 119 s is Ok.
        /// </summary>
        private static CheckResult CheckClock(double? skewSeconds)
        {
            if (!skewSeconds.HasValue)
            {
                return new CheckResult
                {
                    Title = "Sistem saati",
                    Severity = FieldSeverity.Warning,
                    Detail = "Sunucu saatiyle karşılaştırılamadı.",
                    Remedy = "İnternet bağlantısı kurulduktan sonra tekrar kontrol edin."
                };
            }
            double abs = Math.Abs(skewSeconds.Value);
            // Shows the local time so the user can see what the PC clock currently reads.
            string detail = "Fark: " + Math.Round(abs) + " saniye (" + DateTime.Now.ToString("dd.MM.yyyy HH:mm") + ").";
            if (abs >= ClockSkewBlockSeconds)
            {
                return new CheckResult
                {
                    Title = "Sistem saati",
                    Severity = FieldSeverity.Error,
                    Detail = detail,
                    Remedy = "Bilgisayarın tarih/saatini düzeltin. Saat yanlışken güvenli bağlantı kurulamaz, " +
                             "lisans ve SMS doğrulaması başarısız olur."
                };
            }
            if (abs >= ClockSkewWarnSeconds)
            {
                return new CheckResult
                {
                    Title = "Sistem saati",
                    Severity = FieldSeverity.Warning,
                    Detail = detail,
                    Remedy = "Tarih/saati otomatik eşitlemeye alın."
                };
            }
            return new CheckResult { Title = "Sistem saati", Severity = FieldSeverity.Ok, Detail = detail, Remedy = "" };
        }
    }
}
