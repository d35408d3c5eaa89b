using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration.Install;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.ComponentModel;
using Microsoft.Win32;
using Microsoft.Win32.TaskScheduler;

namespace MelsaFen
{
    [RunInstaller(true)]
    public class UninstallHelper : Installer
    {
        public override void Install(IDictionary stateSaver)
        {
            base.Install(stateSaver);
        }

        public override void Commit(IDictionary savedState)
        {
            base.Commit(savedState);
        }

        public override void Rollback(IDictionary savedState)
        {
            base.Rollback(savedState);
        }

        /// <summary>
        /// Runs the base uninstall first, then removes tasks, processes, files, folders, shortcuts
        /// and registry keys. Each step catches its own errors and the outer catch swallows the
        /// rest, so this cleanup never fails the uninstall.
        /// </summary>
        public override void Uninstall(IDictionary savedState)
        {
            base.Uninstall(savedState);

            try
            {
                // Resolved before anything is deleted. It stays empty when neither source yields a
                // path, and file deletion is then skipped.
                string installDir = GetInstallDirForUninstall();


                // Tasks are removed before the updater is killed, so neither task can start it
                // again before its files are deleted.
                DeleteScheduledTasksBestEffort();


                KillUpdaterIfRunning(2000);


                // Runs after the kill so the updater's files are not held open.
                DeleteInstalledFilesBestEffort(installDir);


                DeleteKnownTempAndProgramDataFoldersBestEffort();


                RemoveShortcutsBestEffort();


                RemoveUninstallRegistryBestEffort();


                ClearUserRegistryBestEffort();


                RestorePosWatchdogBestEffort(installDir);
            }
            catch (Exception )
            {

            }
        }

        /// <summary>
        /// Starts from this assembly's folder. A non-empty "targetdir" parameter takes precedence,
        /// with trailing backslashes trimmed.
        /// </summary>
        private string GetInstallDirForUninstall()
        {
            string installDir = "";
            try
            {
                installDir = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) ?? "";
            }
            catch { }

            if (Context != null && Context.Parameters != null && Context.Parameters.ContainsKey("targetdir"))
            {
                try
                {
                    var cand = Context.Parameters["targetdir"];
                    if (!string.IsNullOrEmpty(cand))
                        installDir = cand.TrimEnd('\\');
                }
                catch { }
            }

            return installDir;
        }

        private static void DeleteScheduledTasksBestEffort()
        {
            string[] tasks = new string[] { "MelsaFen", "FenriraUpdater" };
            try
            {
                using (var ts = new TaskService())
                {
                    foreach (var t in tasks)
                    {
                        try
                        {
                            // A task that does not exist returns null and is skipped.
                            var task = ts.GetTask(t);
                            if (task != null)
                            {
                                // best-effort stop any running instance
                                try
                                {
                                    // A running instance is stopped before its task is deleted.
                                    // The false argument keeps the search out of subfolders.
                                    var runningTask = ts.FindTask(t, false);
                                    runningTask?.Stop();
                                }
                                catch { }

                                // The false argument means a missing task does not throw.
                                ts.RootFolder.DeleteTask(t, false);
                            }
                        }
                        catch { }
                    }
                }
            }
            catch { }
        }

        private static void KillUpdaterIfRunning(int waitMs)
        {
            string[] procNames = new[] { "FenriraUpdater" };
            foreach (var pn in procNames)
            {
                try
                {
                    var procs = Process.GetProcessesByName(pn);
                    foreach (var p in procs)
                    {
                        try
                        {
                            p.Kill();
                            // Waits at most waitMs per process. A process still alive after that
                            // is left, and later file deletion may fail without notice.
                            p.WaitForExit(waitMs);
                        }
                        catch { }
                        finally
                        {
                            // Disposed even when Kill throws, for example when the process has
                            // already exited.
                            try { p.Dispose(); } catch { }
                        }
                    }
                }
                catch { }
            }
        }

        private static void DeleteInstalledFilesBestEffort(string installDir)
        {
            if (string.IsNullOrEmpty(installDir)) return;
            if (!Directory.Exists(installDir)) return;

            // Kök dizinde kurulum ile gelen/üretilen bilinen dosyalar
            var rootFilesToDelete = new[]
            {
                "StockDatabase_template.sdf",
                "FenriraUpdaterLogger.txt",
                "StockDatabase.sdf",
                "StockDatabase.log"
            };
            foreach (var f in rootFilesToDelete)
            {
                var p = Path.Combine(installDir, f);
                try { if (File.Exists(p)) File.Delete(p); } catch { }
            }

            // SDF / LOG varyasyonları (StockDatabase* vb.)
            try
            {
                // This wildcard pass also removes other StockDatabase files. The read-only
                // attribute is cleared first because File.Delete throws on read-only files.
                foreach (var path in Directory.GetFiles(installDir, "StockDatabase*"))
                {
                    try
                    {
                        File.SetAttributes(path, FileAttributes.Normal);
                        File.Delete(path);
                    }
                    catch { }
                }
            }
            catch { }

            // Updater subdir
            try
            {
                var upd = Path.Combine(installDir, "FenriraUpdater");
                if (Directory.Exists(upd)) Directory.Delete(upd, true);
            }
            catch { }
        }

        private static void DeleteKnownTempAndProgramDataFoldersBestEffort()
        {
            // Temp altı
            try
            {
                // Temp and ApplicationData resolve for the account running the uninstall, which
                // may differ from the account that used the program.
                var temp = Path.GetTempPath();
                foreach (var name in new[] { "FenriraTemp", "Gardatix" })
                {
                    var path = Path.Combine(temp, name);
                    try { if (Directory.Exists(path)) Directory.Delete(path, true); } catch { }
                }
            }
            catch { }

            // ApplicationData altı
            try
            {
                var appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                foreach (var name in new[] { "TrendPOS", "MelsaFen", "Fenrira", "MelsaFen" })
                {
                    var path = Path.Combine(appData, name);
                    try { if (Directory.Exists(path)) Directory.Delete(path, true); } catch { }
                }
            }
            catch { }
        }

        private static void RemoveShortcutsBestEffort()
        {
            try
            {
                var namesToDel = new[] { "MelsaFen.lnk", "Fenrira.lnk", "MelsaFen.lnk" };
                var candidates = new[]
                {
                    Environment.GetFolderPath(Environment.SpecialFolder.Desktop),
                    Environment.GetFolderPath(Environment.SpecialFolder.CommonDesktopDirectory),
                    Environment.GetFolderPath(Environment.SpecialFolder.StartMenu),
                    Environment.GetFolderPath(Environment.SpecialFolder.CommonStartMenu),
                    Environment.GetFolderPath(Environment.SpecialFolder.Programs),
                    Environment.GetFolderPath(Environment.SpecialFolder.CommonPrograms),
                };

                foreach (var dir in candidates)
                {
                    // GetFolderPath returns an empty string for folders that do not exist on this
                    // system.
                    if (string.IsNullOrEmpty(dir)) continue;
                    if (!Directory.Exists(dir)) continue;
                    foreach (var n in namesToDel)
                    {
                        var p = Path.Combine(dir, n);
                        try { if (File.Exists(p)) File.Delete(p); } catch { }
                    }
                }
            }
            catch { }
        }

        private static void RemoveUninstallRegistryBestEffort()
        {
            try
            {
                // Opened writable because DeleteSubKeyTree on this key needs write access.
                using (var root = Registry.CurrentUser.OpenSubKey(
                           @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall", true))
                {
                    if (root != null)
                    {
                        var sub = root.OpenSubKey("TrendPOS_zip_install", false);
                        if (sub != null) { try { root.DeleteSubKeyTree("TrendPOS_zip_install", false); } catch { } }
                    }
                }
            }
            catch { }
        }

        private static void ClearUserRegistryBestEffort()
        {
            try
            {
                // Opened read-only just to check that the key exists. The deletion goes through
                // Registry.CurrentUser.
                using (var key = Registry.CurrentUser.OpenSubKey(@"Software\TrendPOS", false))
                {
                    if (key != null)
                    {
                        Registry.CurrentUser.DeleteSubKeyTree(@"Software\TrendPOS", false);
                    }
                }
            }
            catch { }
        }

        private static void RestorePosWatchdogBestEffort(string installDir)
        {
            try
            {
                // Launch the main EXE if it is not running
                var garnerixDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Garnerix");
                var posExe = Path.Combine(garnerixDir, "TrendPOS.exe");
                var legacyUpdatedExe = Path.Combine(garnerixDir, "Garnerix.exe");
                // TrendPOS.exe is preferred over Garnerix.exe. If neither exists, nothing is
                // started.
                var targetExe = System.IO.File.Exists(posExe) ? posExe : (System.IO.File.Exists(legacyUpdatedExe) ? legacyUpdatedExe : null);
                if (targetExe != null)
                {
                    var procName = Path.GetFileNameWithoutExtension(targetExe);
                    // Matches by file name without extension, so any process with that name counts
                    // as running.
                    var running = Process.GetProcessesByName(procName).Length > 0;
                    if (!running)
                    {
                        var psi = new ProcessStartInfo(targetExe)
                        {
                            WorkingDirectory = garnerixDir,
                            UseShellExecute = true,
                            WindowStyle = ProcessWindowStyle.Hidden,
                            CreateNoWindow = true
                        };
                        try { Process.Start(psi); } catch { }
                    }
                }
            }
            catch { }
        }
    }
}
