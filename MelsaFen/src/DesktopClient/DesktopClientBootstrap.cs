/*
 * Decides from the command line whether to start in client mode, and runs that client. TryRun
 * loads the saved client config. If it is not paired, TryRun shows a pairing dialog and saves the
 * config that comes back. It then stores that config in DesktopClientRuntime's static state and
 * runs the login form until that form's message loop ends. Startup steps and errors go to a log
 * file under local application data, and errors are also shown in a message box.
 */
using System;
using System.IO;
using System.Windows.Forms;
using MelsaFen.Business;

namespace MelsaFen.DesktopClient
{
    public static class DesktopClientBootstrap
    {
        /// <summary>
        /// Returns true when any argument equals --client, /client or -client, ignoring case. For
        /// example "/CLIENT" matches, but "--client=1" does not.
        /// </summary>
        public static bool ShouldRunClientMode(string[] args)
        {
            // A null or empty array falls back to the process's own command line. That array also
            // holds the executable path as its first element, which is checked like any other
            // argument.
            if (args == null || args.Length == 0)
                args = Environment.GetCommandLineArgs();

            if (args == null)
                return false;

            foreach (var raw in args)
            {
                if (string.IsNullOrWhiteSpace(raw))
                    continue;
                if (string.Equals(raw, "--client", StringComparison.OrdinalIgnoreCase)
                    || string.Equals(raw, "/client", StringComparison.OrdinalIgnoreCase)
                    || string.Equals(raw, "-client", StringComparison.OrdinalIgnoreCase))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Appends a line stamped with local time to a startup log. The folder is created first,
        /// and any I/O failure is swallowed so logging can never stop startup.
        /// </summary>
        private static void WriteClientLog(string line)
        {
            try
            {
                var dir = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "TrendPOS");
                Directory.CreateDirectory(dir);
                File.AppendAllText(
                    Path.Combine(dir, "desktop-client-startup.log"),
                    DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + line + Environment.NewLine);
            }
            catch
            {
            }
        }

        private static void ShowError(string message)
        {
            // The error is written to the log before the dialog is shown, so it is recorded even
            // if the dialog itself throws.
            WriteClientLog("ERROR " + message);
            try
            {
                MessageBox.Show(
                    message,
                    "TrendPOS Ek Kasa",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Any exception from loading, pairing, activation or the login form is caught here, logged
        /// and reported. The method always returns normally.
        /// </summary>
        public static void TryRun()
        {
            WriteClientLog("TryRun begin (full TrendPOS UI)");
            try
            {
                var cfg = DesktopClientConfig.Load();
                WriteClientLog("IsPaired=" + cfg.IsPaired);

                if (!cfg.IsPaired)
                {
                    Program.EnsureWpfApplicationForHybridHost();
                    var pair = new WpfDesktopClientPairWindow();
                    WriteClientLog("PairWindow ShowDialog");
                    var dr = pair.ShowDialog();
                    WriteClientLog("PairWindow result=" + dr);
                    // ShowDialog returns a nullable bool, so only an explicit true counts. A null
                    // result config, or one that is still not paired, is treated as a cancel, and
                    // no UI is started.
                    if (dr != true || pair.ResultConfig == null || !pair.ResultConfig.IsPaired)
                    {
                        WriteClientLog("Pair cancelled");
                        return;
                    }

                    cfg = pair.ResultConfig;
                    cfg.Enabled = true;
                    cfg.Save();
                }

                // Runtime state is set before the login form is created, so code running under
                // LoginPage already sees IsEkKasa and Config.
                DesktopClientRuntime.Activate(cfg);

                WriteClientLog("Starting LoginPage (UNC girişte bağlanır)");
                // Blocks until the login form's message loop ends, so "TryRun end" is logged only
                // after that.
                Application.Run(new LoginPage());
                WriteClientLog("TryRun end");
            }
            catch (Exception ex)
            {
                // The logging call has its own guard, so a logger failure cannot stop the user
                // from seeing the error.
                try { Logger.Error("DesktopClientBootstrap", ex.ToString()); } catch { }
                ShowError("Ek kasa başlatılamadı:\n" + ex.Message + "\n\nLog: %LocalAppData%\\TrendPOS\\desktop-client-startup.log");
            }
        }
    }

    /// <summary>
    /// Process-wide static client state. IsEkKasa is true only after Activate gets or loads a
    /// paired config. IsTerminal is the same flag under another name, and IsHqMode is false while
    /// Config is null.
    /// </summary>
    public static class DesktopClientRuntime
    {
        public static bool IsEkKasa { get; private set; }

        public static bool IsTerminal => IsEkKasa;

        public static DesktopClientConfig Config { get; private set; }

        public static bool IsHqMode => Config != null && Config.IsHqWithBranches;

        public static void Activate(DesktopClientConfig cfg)
        {
            // A null argument makes Activate load the config itself.
            Config = cfg ?? DesktopClientConfig.Load();
            IsEkKasa = Config != null && Config.IsPaired;
        }

        /// <summary>
        /// Resets both values, so IsEkKasa, IsTerminal and IsHqMode all read false afterwards.
        /// </summary>
        public static void Clear()
        {
            IsEkKasa = false;
            Config = null;
        }
    }
}
