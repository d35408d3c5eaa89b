/*
 * Records lead submissions as one JSON object per line in a history file under the user's
 * application data folder, and writes a short masked summary of each one to the logger.
 * EnsurePaths works out the file location once, falling back to the program's base directory if
 * the application data folder cannot be created, and every public member calls it first. Append
 * builds the entry, writes it under the shared lock and swallows any failure. ReadAllLinesSafe and
 * Count return an empty list or zero when the file is missing or unreadable.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Newtonsoft.Json;
using MelsaFen.Business;
using MelsaFen.Integration;

namespace MelsaFen.utils
{
    public static class OdealLeadHistoryStore
    {
        /// <summary>
        /// Guards both the one-time path setup and the file append, so appends made through this
        /// class do not interleave their lines.
        /// </summary>
        private static readonly object _lock = new object();

        private static string _historyDir;
        private static string _historyFile;

        public static string HistoryFilePath
        {
            get
            {
                EnsurePaths();
                return _historyFile;
            }
        }

        private static void EnsurePaths()
        {
            // Double-checked setup: the unlocked test skips the lock once paths exist, and the
            // inner test stops a thread that waited on the lock from redoing the work.
            // _historyFile is assigned last in each branch, so a non-null value means the
            // directory was already handled.
            if (_historyFile != null)
                return;

            lock (_lock)
            {
                if (_historyFile != null)
                    return;

                try
                {
                    _historyDir = Path.Combine(
                        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                        "MelsaFen",
                        "OdealLeads");
                    Directory.CreateDirectory(_historyDir);

                    _historyFile = Path.Combine(_historyDir, "history.jsonl");
                }
                catch (Exception ex)
                {
                    Logger.Error("OdealLeadHistoryStore.EnsurePaths", ex.Message);
                    // The path is set even if creating this fallback directory also fails; later
                    // reads and writes then fail and are caught by those methods.
                    _historyDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "OdealLeads");
                    try { Directory.CreateDirectory(_historyDir); } catch { }
                    _historyFile = Path.Combine(_historyDir, "history.jsonl");
                }
            }
        }

        public static void Append(
            LeadRequest request,
            LeadResponse response,
            string exceptionMessage,
            string companyId,
            string companyName,
            long apiLatencyMs,
            string smsPanelStatus)
        {
            try
            {
                EnsurePaths();

                // Invariant culture keeps the local-time text independent of the machine's
                // regional settings.
                string ts = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                // Null inputs become empty strings, so every entry carries the same keys whatever
                // failed; a null response records apiSuccess as false.
                var entry = new
                {
                    timestamp = ts,
                    companyId = companyId ?? "",
                    companyName = companyName ?? "",
                    request = new
                    {
                        firstName = request?.FirstName ?? "",
                        lastName = request?.LastName ?? "",
                        mobile = request?.Mobile ?? "",
                        tcNumber = request?.TcNumber ?? "",
                        taxNumber = request?.TaxNumber ?? "",
                        companyTitle = request?.OptionalFields?.CompanyTitle ?? ""
                    },
                    apiSuccess = response != null && response.Success,
                    leadId = response?.LeadId ?? "",
                    message = response?.Message ?? "",
                    apiLatencyMs = apiLatencyMs,
                    smsPanel = smsPanelStatus ?? "",
                    exceptionMessage = exceptionMessage ?? ""
                };

                // Default Newtonsoft formatting has no indentation, which keeps each entry on a
                // single line; serializing before taking the lock keeps the locked section to the
                // write alone.
                string json = JsonConvert.SerializeObject(entry);
                lock (_lock)
                {
                    File.AppendAllText(_historyFile, json + Environment.NewLine, Encoding.UTF8);
                }

                string summary = BuildShortSummary(entry.timestamp, request, response, exceptionMessage, apiLatencyMs);
                Logger.Info("OdealLeadHistory", summary);
            }
            catch (Exception ex)
            {
                // The failure log is wrapped too, so Append never throws to its caller.
                try { Logger.Error("OdealLeadHistoryStore.Append", ex.Message); } catch { }
            }
        }

        public static List<string> ReadAllLinesSafe()
        {
            try
            {
                EnsurePaths();
                if (!File.Exists(_historyFile))
                    return new List<string>();

                return new List<string>(File.ReadAllLines(_historyFile, Encoding.UTF8));
            }
            catch (Exception ex)
            {
                Logger.Error("OdealLeadHistoryStore.ReadAllLinesSafe", ex.Message);
                return new List<string>();
            }
        }

        public static int Count()
        {
            try
            {
                EnsurePaths();
                if (!File.Exists(_historyFile))
                    return 0;
                int n = 0;
                using (var sr = new StreamReader(_historyFile, Encoding.UTF8))
                {
                    // Streams the file instead of loading it, counting blank lines as well; any
                    // error yields zero without logging.
                    while (sr.ReadLine() != null)
                        n++;
                }
                return n;
            }
            catch { return 0; }
        }

        private static string BuildShortSummary(string ts, LeadRequest req, LeadResponse res, string exMsg, long latency)
        {
            string mob = MaskTail(req?.Mobile, 4);
            string tc = MaskTail(req?.TcNumber, 4);
            string vkn = MaskTail(req?.TaxNumber, 4);
            string title = (req?.OptionalFields?.CompanyTitle ?? "").Trim();
            if (title.Length > 30) title = title.Substring(0, 30);
            // An exception message wins, so a call with one is EXC even if the response succeeded;
            // otherwise only a non-null successful response gives OK.
            string status = string.IsNullOrEmpty(exMsg)
                ? (res != null && res.Success ? "OK" : "FAIL")
                : "EXC";
            string apiMsg = "";
            if (status == "EXC")
                apiMsg = (exMsg ?? "").Replace('\n', ' ').Replace('\r', ' ');
            else if (res != null)
                apiMsg = (res.Message ?? "").Replace('\n', ' ').Replace('\r', ' ');
            // Fields are capped (title 30, message 90, lead id 36 characters) and the whole line
            // at 240, with line breaks flattened to spaces so the summary stays on one log line.
            if (apiMsg.Length > 90) apiMsg = apiMsg.Substring(0, 90);
            string leadId = (res?.LeadId ?? "").Trim();
            if (leadId.Length > 36) leadId = leadId.Substring(0, 36);

            string line = $"[{status} {latency}ms] mob={mob} tc={tc} vkn={vkn} title=\"{title}\" ref={leadId} | {apiMsg}";
            if (line.Length > 240) line = line.Substring(0, 240);
            return line;
        }

        private static string MaskTail(string raw, int visibleTail)
        {
            if (string.IsNullOrEmpty(raw)) return "-";
            if (raw.Length <= visibleTail) return raw;
            int starCount = raw.Length - visibleTail;
            // At most six stars are shown, so length is not revealed beyond that: an 11-character
            // value gives 7 stars capped to 6 plus its last 4 characters. Values of 4 or fewer
            // characters are returned unmasked, and null or empty gives "-".
            return new string('*', Math.Min(starCount, 6)) + raw.Substring(raw.Length - visibleTail);
        }
    }
}
