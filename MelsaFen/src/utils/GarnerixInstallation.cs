/*
 * Installs a companion backup program from a downloadable zip and registers a scheduled task to
 * run it. The installer downloads the archive to a temporary folder and checks its MD5 against the
 * value in the server XML. It then copies the archive to the startup folder and extracts it,
 * skipping entries that would land outside that folder. After that it copies a "tbackup" folder
 * into the roaming application-data folder, and writes the company record with a machine-bound key
 * to log.txt there. Finally it registers and starts a "TBackup" task that runs the copied
 * executable every minute. Errors are logged or written to gardatixError.txt, not thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using System.Security.Cryptography;
using System.Text;
using Ionic.Zip;
using Microsoft.Win32.TaskScheduler;
using MelsaFen.Business;
using MelsaFen.Data.utils;
using MelsaFen.Props;

namespace MelsaFen.utils
{
    /// <summary>
    /// The three static paths are set once, when the class is first used, and every instance shares
    /// them.
    /// </summary>
    public class GarneRixInstallation
    {
        /// <summary>
        /// This is the process working directory at that moment. CopyAll copies from it and the
        /// error file is written to it, so it can differ from FileProps.StartupPath.
        /// </summary>
        public static string path = Directory.GetCurrentDirectory().ToString();

        /// <summary>
        /// This is the copy destination, the folder log.txt is written to and the task's working
        /// directory.
        /// </summary>
        public static string rootPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\tbackup";

        /// <summary>
        /// Holds the archive name minus its last four characters, for example "tbackup.zip" becomes
        /// "tbackup". It is used to delete the extracted folder before and after installing.
        /// </summary>
        public static string unzipFileName;

        /// <summary>
        /// Returns true only when the download, the MD5 match and the extraction all succeed; a
        /// later registration failure is swallowed and still returns true.
        /// </summary>
        public bool GarneRixInstallationStart()
        {
            try
            {
                string backupTempFolder = FileProps.BackupTempFolder;

                //PRE-Directory
                if (!Directory.Exists(backupTempFolder))
                {
                    Directory.CreateDirectory(backupTempFolder);
                }

                // The whole install is skipped, returning false, unless the XML has a
                // MainApplication entry. The GarnerixApplication entry supplies the file name and
                // hash.
                var xmlModel = ServerHelper.XMLReader();
                if(xmlModel.MainApplication != null)
                if (ServerHelper.DownloadFile(backupTempFolder + xmlModel.GarnerixApplication.FileName, xmlModel.GarnerixApplication.FileName))
                {
                    Logger.Info("TBackup:DownloadFile", "DownloadFile result true");

                    //Hasher
                    if (HashHelper.HashFile(backupTempFolder + xmlModel.GarnerixApplication.FileName, HashType.MD5) == xmlModel.GarnerixApplication.Md5)
                    {
                        // The file name is taken from a combined path, so any folder part in the
                        // XML file name is dropped.
                        unzipFileName = Path.GetFileName(FileProps.StartupPath + @"\" + xmlModel.GarnerixApplication.FileName);
                        unzipFileName = unzipFileName.Substring(0, unzipFileName.Length - 4);

                        // Leftover copies from an earlier run are deleted first, because File.Copy
                        // below throws if the target already exists.
                        ClearChanges(FileProps.StartupPath + "\\" + xmlModel.GarnerixApplication.FileName);
                        ClearChanges(FileProps.StartupPath + "\\" + unzipFileName);

                        File.Copy(backupTempFolder + xmlModel.GarnerixApplication.FileName, FileProps.StartupPath + @"\" + xmlModel.GarnerixApplication.FileName);

                        using (ZipFile zip = ZipFile.Read(FileProps.StartupPath + @"\" + xmlModel.GarnerixApplication.FileName))
                        {
                            zip.ToList().ForEach(delegate (ZipEntry entry)
                            {
                                // An entry whose resolved path leaves the startup folder is logged
                                // and skipped, while the other entries are still extracted.
                                if (!IsInsideFolder(FileProps.StartupPath, entry.FileName))
                                {
                                    Logger.Error("TBackup:GarneRixInstallationStart", "Skipped zip entry outside target folder: " + entry.FileName);
                                    return;
                                }
                                entry.Extract(FileProps.StartupPath);
                            });
                        }

                        // The archive is deleted right after extraction, while the extracted files
                        // stay in place until registration is done.
                        ClearChanges(FileProps.StartupPath + "\\" + xmlModel.GarnerixApplication.FileName);

                        //Register To Company Information
                        ReaderAndRegisterMarketInformation();

                        // The extracted folder named after the archive is deleted once
                        // registration is done.
                        ClearChanges(FileProps.StartupPath + "\\" + unzipFileName);

                        return true;
                    }
                }

            }
            catch (Exception ex)
            {
                Logger.Error("TBackup:GarneRixInstallationStart", ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Returns true only if the entry resolves under baseFolder. With root "C:\App\", the entry
        /// "../x.dll" resolves to "C:\x.dll" and is rejected. The trailing separator stops a
        /// sibling such as "C:\AppOther" from passing the prefix check.
        /// </summary>
        private static bool IsInsideFolder(string baseFolder, string entryName)
        {
            var root = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder).TrimEnd('\\', '/') + Path.DirectorySeparatorChar;
            var target = Path.GetFullPath(Path.Combine(root, entryName));
            return target.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Accepts either a file or a directory path; a directory is deleted together with
        /// everything in it.
        /// </summary>
        private void ClearChanges(string path)
        {
            if (File.Exists(path))
            {
                File.Delete(path);
            }

            if (Directory.Exists(path))
            {
                Directory.Delete(path, true);
            }
        }

        /// <summary>
        /// If there is no company row, the first field access throws and the empty catch ends the
        /// step quietly, so no files are copied, no log is written and no task is created.
        /// </summary>
        private void ReaderAndRegisterMarketInformation()
        {
            try
            {
                var dbOps = new DBOperations();
                // Only the first company returned is used.
                var company = dbOps.GetAllCompany().FirstOrDefault();
                var companyInformations = new string[9];
                companyInformations[0] = company.COMPANYNAME;
                companyInformations[1] = company.COMPANYADRESS;
                companyInformations[2] = company.CONTACTEMAIL;
                companyInformations[3] = company.CONTACTMOBILE;
                companyInformations[4] = company.CONTACTNAME;
                companyInformations[5] = company.CONTACTSURNAME;
                companyInformations[6] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                // GetIDs reads only indices 0 to 6, because index 7 is still being filled and
                // index 8 is set afterwards.
                companyInformations[7] = CreateLicenseKey(GetIDs(companyInformations));
                companyInformations[8] = company.ID;

                // The copy must come first: CopyAll creates rootPath, and CompanyInformationSave
                // then writes log.txt there.
                CopyAll(new DirectoryInfo(path + "\\tbackup"), new DirectoryInfo(rootPath));
                CompanyInformationSave(companyInformations);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Builds a string from the first processor's ProcessorId, the first UUID of the computer
        /// system product and company fields 0 to 6, then returns its SHA-256 as uppercase hex. If
        /// a WMI property is null, Trim throws and the caller's catch stops registration.
        /// </summary>
        public string GetIDs(string[] company)
        {
            var cpuID = string.Empty;
            var macID = string.Empty;

            // If either query returns nothing, its value stays an empty string and only the
            // company fields vary the key.
            ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT ProcessorId FROM Win32_Processor");

            foreach (ManagementObject obj in searcher.Get())
            {
                cpuID = (string)obj["ProcessorId"];
                break;
            }

            ManagementObjectSearcher searcher2 = new ManagementObjectSearcher("SELECT UUID FROM Win32_ComputerSystemProduct");

            foreach (ManagementObject obj in searcher2.Get())
            {
                macID = (string)obj["UUID"];
                break;
            }

            var masterClassKeys = company[0] + company[1] + company[2] + "h" + company[3] + company[4] + "t" + company[5] + company[6] + "K";
            // Replacing "1" with "8" and "3" with "6" changes the input before hashing, so the
            // hash differs from a hash of the raw IDs.
            var mixKey = "t" + cpuID.Trim().Replace("1", "8") + macID.Trim().Replace("3", "6") + "x" + masterClassKeys;

            return passToHash(mixKey);
        }

        /// <summary>
        /// Returns 64 uppercase hex characters, two for each of the 32 SHA-256 bytes.
        /// </summary>
        public string passToHash(string id)
        {
            SHA256Managed hashString = new SHA256Managed();
            StringBuilder hex = new StringBuilder();

            byte[] hashValue = hashString.ComputeHash(Encoding.UTF8.GetBytes(id), 0, Encoding.UTF8.GetByteCount(id));

            foreach (byte x in hashValue)
            {
                hex.Append(String.Format("{0:X2}", x));
            }

            return hex.ToString();
        }

        /// <summary>
        /// Hashes its input again, appends "T", and builds a string by walking the characters while
        /// keeping a running total. It returns the first 16 characters.
        /// </summary>
        private string CreateLicenseKey(string id)
        {
            id = passToHash(id);

            string license = "";
            id += "T";
            double total = 0;

            foreach (char item in id)
            {
                // For a hex character '0' (48), value is 61: no letter is added, total gains 61*15
                // = 915, then 61*16 = 976 because 61 is odd, so total becomes 1891 and "1891" is
                // appended.
                int value = item + 13;
                // Only values from 65 to 90 add a letter. These come from the digits '4' to '9'
                // (65 to 70) and 'A' to 'F' (78 to 83); "T" gives 97 and adds none.
                if (value >= 65 && value <= 90)
                {
                    license += ((char)(value)).ToString();
                }

                total += value * 15;

                if (value % 2 == 0)
                {
                    total += value * 3;
                }
                else
                {
                    total += value * 16;
                }

                license += total.ToString();
            }

            // The 65 input characters append far more than 16 characters, so Substring cannot run
            // short.
            return license.Substring(0, 16);
        }

        /// <summary>
        /// Overwrites log.txt with the fields joined by ";" and a trailing ";", then creates the
        /// task. If the write fails, the task is not created.
        /// </summary>
        private void CompanyInformationSave(string[] company)
        {
            try
            {
                // The doubled slash resolves to a single separator in the Windows path.
                var streamWriter = new StreamWriter(rootPath + "//log.txt", false);
                for (int i = 0; i < company.Length; i++)
                {
                    streamWriter.Write(company[i] + ";");
                }
                streamWriter.WriteLine();
                streamWriter.Close();

                CreateTask();
            }
            catch (Exception ex)
            {
                Logger.Info("TBackup:GarnerixInstallation", "CompanyInformationSave: " + ex.Message);
                StreamWriter write = new StreamWriter(path + "\\gardatixError.txt", true);
                write.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " -> //CompanyInformationSave" + ex.Message);
                write.Close();
            }
        }

        /// <summary>
        /// Copies files recursively and overwrites files that already exist. The first exception
        /// ends the rest of the copy at that level; it is logged and not rethrown.
        /// </summary>
        private void CopyAll(DirectoryInfo source, DirectoryInfo target)
        {
            try
            {
                // CreateDirectory does nothing if the folder already exists, so repeated installs
                // do not fail here.
                Directory.CreateDirectory(target.FullName);

                // Copy each file into the new directory.
                foreach (FileInfo fi in source.GetFiles())
                {
                    fi.CopyTo(Path.Combine(target.FullName, fi.Name), true);
                }

                // Copy each subdirectory using recursion.
                foreach (DirectoryInfo diSourceSubDir in source.GetDirectories())
                {
                    DirectoryInfo nextTargetSubDir = target.CreateSubdirectory(diSourceSubDir.Name);
                    CopyAll(diSourceSubDir, nextTargetSubDir);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("GarnerixInstallation", "CopyAll: " + ex.Message);

                StreamWriter write = new StreamWriter(path + "\\gardatixError.txt", true);
                write.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " -> //CopyAll" + ex.Message);
                write.Close();
            }
        }

        /// <summary>
        /// The task runs tbackup.exe from rootPath, with rootPath as its working directory, under
        /// the interactive user's token.
        /// </summary>
        private void CreateTask()
        {
            try
            {
                using (TaskService ts = new TaskService())
                {
                    TaskDefinition td = TaskService.Instance.NewTask();
                    td.Principal.LogonType = TaskLogonType.InteractiveToken;
                    td.Actions.Add(new ExecAction(rootPath + "\\tbackup.exe", null, rootPath));
                    td.Settings.DisallowStartIfOnBatteries = false;
                    td.Settings.ExecutionTimeLimit = TimeSpan.Zero;
                    // Failures while setting these values are ignored, so the task is still
                    // registered with whatever was applied.
                    try
                    {
                        td.Principal.RunLevel = TaskRunLevel.Highest;
                        td.Settings.StartWhenAvailable = true;
                        td.Settings.AllowDemandStart = true;
                        td.Settings.RestartCount = 999;
                        td.Settings.RestartInterval = TimeSpan.FromMinutes(1);
                    }
                    catch
                    {

                    }

                    // The logon trigger starts one minute from now and repeats every minute for a
                    // day after each logon.
                    var lt = td.Triggers.Add(new LogonTrigger());
                    lt.Repetition.Duration = TimeSpan.FromDays(1);
                    lt.Repetition.Interval = TimeSpan.FromMinutes(1);
                    lt.StartBoundary = DateTime.Now + TimeSpan.FromMinutes(1);
                    // The daily trigger fires every day and repeats every minute over that day, so
                    // the task keeps running without a new logon.
                    var dailyTrigger = td.Triggers.Add(new DailyTrigger(1));
                    dailyTrigger.Repetition.Duration = TimeSpan.FromDays(1);
                    dailyTrigger.Repetition.Interval = TimeSpan.FromMinutes(1);

                    // Registered in the root folder of Task Scheduler under the fixed name that
                    // FindTask looks up below.
                    TaskService.Instance.RootFolder.RegisterTaskDefinition(@"TBackup", td);

                    // Starts the task at once instead of waiting for a trigger.
                    ts.FindTask("TBackup", false).Run();

                    Logger.Info("TBackup:GarnerixInstallation", "The installation was complete");
                }
            }
            catch (Exception ex)
            {
                StreamWriter write = new StreamWriter(path + "\\gardatixError.txt", true);
                write.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " -> //CreateTask" + ex.Message);
                write.Close();
            }
        }
    }
}
