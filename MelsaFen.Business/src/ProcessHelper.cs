using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using Microsoft.Win32.TaskScheduler;
using MelsaFen.Business.Models;
using MelsaFen.Props;

namespace MelsaFen.Business
{
    /// <summary>
    /// Starting and stopping the helper programs (updater, Garnerix/TBackup), clearing their
    /// folders, their scheduled task, and the connection check done before online requests.
    /// </summary>
    public static class ProcessHelper
    {
        /// <summary>True when at least one network interface other than loopback or a tunnel is up.</summary>
        public static bool CheckInternet()
        {
            try
            {
                return NetworkInterface.GetIsNetworkAvailable()
                       && NetworkInterface.GetAllNetworkInterfaces().Any(n => n.OperationalStatus == OperationalStatus.Up
                              && n.NetworkInterfaceType != NetworkInterfaceType.Loopback && n.NetworkInterfaceType != NetworkInterfaceType.Tunnel);
            }
            catch (Exception ex)
            {
                Logger.Error("ProcessHelper:CheckInternet", ex.Message);
                return false;
            }
        }

        /// <summary>Ends every process of that program; the name may carry ".exe".</summary>
        public static void KillProcess(string exeName)
        {
            foreach (Process p in Process.GetProcessesByName(Path.GetFileNameWithoutExtension(exeName)))
            {
                try
                {
                    p.Kill();
                    p.WaitForExit(5000);
                }
                catch (Exception ex)
                {
                    Logger.Error("ProcessHelper:KillProcess", exeName + " " + ex.Message);
                }
                finally
                {
                    p.Dispose();
                }
            }
        }

        /// <summary>Ends the Garnerix / TBackup program of that process name.</summary>
        public static void KillGarnerix(string processName)
        {
            KillProcess(processName);
        }

        /// <summary>Starts fileName from folder, with folder as its working directory.</summary>
        public static void Start(string folder, string fileName)
        {
            Process.Start(new ProcessStartInfo(Path.Combine(folder, fileName)) { WorkingDirectory = folder, UseShellExecute = true });
        }

        /// <summary>
        /// Deletes the updater folder under the program folder. A running updater is ended first
        /// when force is set; otherwise it is left running with its folder.
        /// </summary>
        public static void DeleteUpdater(bool force)
        {
            try
            {
                if (force)
                    KillProcess(FileProps.UpdaterApplicationExe);
                else if (Process.GetProcessesByName(Path.GetFileNameWithoutExtension(FileProps.UpdaterApplicationExe)).Length > 0)
                    return;

                string folder = Path.Combine(FileProps.StartupPath, FileProps.UpdaterApplicationFolder);
                if (Directory.Exists(folder))
                    Directory.Delete(folder, true);
            }
            catch (Exception ex)
            {
                Logger.Error("ProcessHelper:DeleteUpdater", ex.Message);
            }
        }

        /// <summary>
        /// Ends the Garnerix process and deletes its installation folder. False when the folder
        /// could not be removed (for example files still locked).
        /// </summary>
        public static bool ClearGarnerix(string processName, string folder)
        {
            KillGarnerix(processName);
            try
            {
                if (Directory.Exists(folder))
                    Directory.Delete(folder, true);
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error("ProcessHelper:ClearGarnerix", folder + " " + ex.Message);
                return false;
            }
        }

        /// <summary>Deletes the file or folder (with its contents) at path, if present.</summary>
        public static void ClearDirectioryFiles(string path)
        {
            try
            {
                if (File.Exists(path))
                    File.Delete(path);
                else if (Directory.Exists(path))
                    Directory.Delete(path, true);
            }
            catch (Exception ex)
            {
                Logger.Error("ProcessHelper:ClearDirectioryFiles", path + " " + ex.Message);
            }
        }

        /// <summary>
        /// Registers the "TrendPOS" scheduled task that starts the installed Garnerix program
        /// (AppData\&lt;package name&gt;\TrendPOS.exe, the package named in check.xml) at log-on and
        /// again every <paramref name="minutes"/> minutes through the day.
        /// </summary>
        public static bool CreateTask(int minutes)
        {
            try
            {
                XMLModel xmlModel = ServerHelper.XMLReader();
                string fileName = xmlModel.NewGarnerixApplication.FileName;
                string folder = Path.Combine(FileProps.AppdataPath, fileName.Substring(0, fileName.Length - 4));

                using (TaskService ts = new TaskService())
                {
                    TaskDefinition td = ts.NewTask();
                    td.Principal.LogonType = TaskLogonType.InteractiveToken;
                    td.Actions.Add(new ExecAction(Path.Combine(folder, "TrendPOS.exe"), null, folder));
                    td.Settings.DisallowStartIfOnBatteries = false;
                    td.Settings.ExecutionTimeLimit = TimeSpan.Zero;

                    var logonTrigger = td.Triggers.Add(new LogonTrigger());
                    logonTrigger.Repetition.Duration = TimeSpan.FromDays(1);
                    logonTrigger.Repetition.Interval = TimeSpan.FromMinutes(minutes);
                    var dailyTrigger = td.Triggers.Add(new DailyTrigger(1));
                    dailyTrigger.Repetition.Duration = TimeSpan.FromDays(1);
                    dailyTrigger.Repetition.Interval = TimeSpan.FromMinutes(minutes);

                    ts.RootFolder.RegisterTaskDefinition("TrendPOS", td);
                }
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error("ProcessHelper:CreateTask", ex.Message);
                return false;
            }
        }
    }
}
