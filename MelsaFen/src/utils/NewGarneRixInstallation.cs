/*
 * Downloads an application zip named in a server XML manifest into a temp folder and checks its
 * MD5 against the manifest. It then extracts the zip under the app-data folder, after rejecting
 * any entry that would land outside the target and after ProcessHelper.ClearGarnerix reports
 * success. Next it builds a company record from the first stored company, a hash of a backup log
 * line and the extracted executable's version, and passes it to NewLicense. NewLicense inserts the
 * record, requests a license key, checks it against a locally computed key and stores it, then
 * calls ProcessHelper.CreateTask. The static unzipFileName is set during extraction and read again
 * inside NewLicense, so NewLicense depends on that earlier step having run.
 */
using Ionic.Zip;
using Microsoft.Win32.TaskScheduler;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using MelsaFen.Business.Models;
using MelsaFen.Data.utils;
using MelsaFen.Model.Api.Request;
using MelsaFen.Props;
using Task = Microsoft.Win32.TaskScheduler.Task;

namespace MelsaFen.utils
{
    public class NewGarneRixInstallation
    {
        #region Variables

        /// <summary>
        /// Working directory captured once, when the type is first used.
        /// </summary>
        public static string path = Directory.GetCurrentDirectory();
        /// <summary>
        /// Shared by all instances because it is static: set from the manifest file name during
        /// extraction and read later by NewLicense when it clears the temp folder.
        /// </summary>
        public static string unzipFileName = null;
        /// <summary>
        /// Built once from the roaming application-data folder plus a fixed subfolder name.
        /// </summary>
        public static string rootPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\tbackup";

        #endregion

        #region Methods

        /// <summary>
        /// Returns true only when the manifest is read, the download succeeds, the MD5 matches,
        /// extraction passes the path and count checks, and the licensing step is reached. Any
        /// other outcome, including a thrown exception, is logged and gives false. NewLicense
        /// catches its own errors, so a failed license request still returns true.
        /// </summary>
        public bool NewGarneRixInstallationStart()
        {
            try
            {
                string folderPath = FileProps.GarnerixTempFolder;

                // The download at the next step writes into this folder, so it must exist first.
                if (!Directory.Exists(folderPath))
                {
                    Directory.CreateDirectory(folderPath);
                }

                // A null manifest skips everything and falls through to return false.
                var xmlFile = Business.ServerHelper.XMLReader();

                if (xmlFile != null)
                {
                    // The local path is formed by plain concatenation of the temp folder and the
                    // manifest file name, and the same string is reused for hashing and for
                    // opening the zip.
                    bool fileControl = Business.ServerHelper.DownloadFile(folderPath + xmlFile.NewGarnerixApplication.FileName, xmlFile.NewGarnerixApplication.FileName);
                    Business.Logger.Info("Garnerix:NewGarneRixInstallationStart:DownloadFile", fileControl.ToString());

                    if (fileControl)
                    {
                        // The computed hash is compared with the manifest value by exact string
                        // equality, so both must use the same case and format for the install to
                        // go ahead.
                        var oldMd5 = Business.HashHelper.HashFile(folderPath + xmlFile.NewGarnerixApplication.FileName, Business.HashType.MD5);
                        Business.Logger.Info("Garnerix:NewGarneRixInstallationStart:Md5", "OldMd5:" + oldMd5 + " NewMd5:" + xmlFile.NewGarnerixApplication.Md5);

                        if (oldMd5 == xmlFile.NewGarnerixApplication.Md5)
                        {
                            try
                            {
                                // Drops the last four characters of the file name, which assumes a
                                // four-character extension; for example "App.zip" becomes "App". A
                                // name shorter than four characters throws and is caught below,
                                // giving false.
                                unzipFileName = xmlFile.NewGarnerixApplication.FileName.Substring(0, (xmlFile.NewGarnerixApplication.FileName.Length - 4));

                                using (var zip = ZipFile.Read(folderPath + xmlFile.NewGarnerixApplication.FileName))
                                {
                                    Business.Logger.Info("Garnerix:NewGarneRixInstallationStart:Md5", "OldMd5:" + oldMd5 + " NewMd5:" + xmlFile.NewGarnerixApplication.Md5);

                                    string extractDir = FileProps.AppdataPath + "\\" + unzipFileName;
                                    // Rejecting the whole archive here, before anything is cleared
                                    // or written, means one bad entry leaves the existing install
                                    // untouched.
                                    if (zip.Entries.Any(entry => !IsInsideFolder(extractDir, entry.FileName)))
                                    {
                                        Business.Logger.Error("Garnerix:NewGarneRixInstallationStart:EntryPath", "Zip entry path points outside of the target folder. Extract skipped.");
                                        return false;
                                    }

                                    // The log text for this case records that extraction is
                                    // skipped so that the current installation is kept.
                                    if (!Business.ProcessHelper.ClearGarnerix("TrendPOS", FileProps.AppdataPath + "\\" + unzipFileName))
                                    {
                                        Business.Logger.Error("Garnerix:NewGarneRixInstallationStart:ClearGarnerix", "ClearGarnerix false döndü (canlı Garnerix süreci dosyaları kilitlemiş olabilir). Zip extract ATLANIYOR; mevcut kurulum korunuyor.");
                                        return false;
                                    }

                                    Business.Logger.Info("Garnerix:Zip.ExtractAll:ExtractAll", "The extract is beginning");
                                    // Overwrites files that already exist, so a reinstall over an
                                    // older copy goes ahead without prompting.
                                    zip.ExtractAll(FileProps.AppdataPath + "\\" + unzipFileName, ExtractExistingFileAction.OverwriteSilently);

                                    string appdataDir = FileProps.AppdataPath + "\\" + unzipFileName;

                                    // If either enumeration throws, its count stays 0. The
                                    // comparison below then almost surely fails, so the error
                                    // turns into an extract failure.
                                    int fileCount = 0, directoryCount = 0;
                                    try
                                    {
                                        fileCount = Directory
                                                       .GetFiles(appdataDir, "*.*", SearchOption.AllDirectories)
                                                       .Count();
                                        Business.Logger.Info("Garnerix:FileCount", fileCount.ToString());
                                    }
                                    catch (Exception ex)
                                    {
                                        Business.Logger.Error("Garnerix:FileCount:Exception", fileCount.ToString());
                                    }

                                    try
                                    {
                                        directoryCount = Directory
                                                            .GetDirectories(appdataDir, "*", SearchOption.AllDirectories)
                                                            .Count();
                                        Business.Logger.Info("Garnerix:DirectoryCount", directoryCount.ToString() + "TotalFileCount:" + (fileCount + directoryCount));
                                    }
                                    catch (Exception ex)
                                    {
                                        Business.Logger.Error("Garnerix:DirectoryCount:Exception", directoryCount.ToString());
                                    }

                                    // zip.Count() counts every archive entry, folder entries
                                    // included, and is compared with all files plus all subfolders
                                    // on disk. For example, 3 file entries plus 1 folder entry
                                    // give 4, which matches 3 files and 1 subfolder.
                                    if (zip.Count() != (fileCount + directoryCount))
                                    {
                                        Business.Logger.Info("Garnerix:NewGarneRixInstallationStart:ExtractCount", "Extract fail. zipCount: " + zip.Count().ToString() + " DirectoryFileCount:" + (fileCount + directoryCount));
                                        return false;
                                    }

                                    Business.Logger.Info("Garnerix:NewGarneRixInstallationStart:ExtractFiles", "Successfully extracted all zip files");
                                }
                            }
                            catch (Exception ex)
                            {
                                Business.Logger.Error("Garnerix:Zip.ExtractAll:Exception", ex.Message);
                                return false;
                            }

                            DBOperations dbOperations = new DBOperations();
                            // Only the first stored company is used, and its contact fields are
                            // copied into a fresh record.
                            var oldCompany = dbOperations.GetAllCompany().FirstOrDefault();

                            Business.Logger.Info("Garnerix:NewGarneRixInstallationStart:GetAllCompany", "Get market information");

                            // A missing registration date becomes DateTime.MinValue, because the
                            // new model needs a non-null value.
                            var companyList = new COMPANYModel
                            {
                                COMPANYNAME = oldCompany.COMPANYNAME,
                                COMPANYADRESS = oldCompany.COMPANYADRESS,
                                CONTACTEMAIL = oldCompany.CONTACTEMAIL,
                                CONTACTMOBILE = oldCompany.CONTACTMOBILE,
                                CONTACTNAME = oldCompany.CONTACTNAME,
                                CONTACTSURNAME = oldCompany.CONTACTSURNAME,
                                REGISTRATIONDATE = oldCompany.REGISTRATIONDATE ?? DateTime.MinValue
                            };

                            // The ID is derived from the new record and reused as LICENSEID. The
                            // old company's ID is kept in INVID, which links the new record to the
                            // previous one.
                            companyList.ID = Business.HashHelper.GetIDsGarnerix(companyList);
                            companyList.LICENSEID = companyList.ID;
                            companyList.INVID = oldCompany.ID;
                            companyList.INSTALLER = oldCompany.INSTALLER;
                            // Null when the backup log cannot be read or parsed.
                            companyList.OLDGARNERIXID = GetOldGarnerixId();
                            // VERSION comes from the extracted executable's file version and is
                            // null when that file is absent.
                            if (File.Exists(FileProps.AppdataPath + "\\" + unzipFileName + "\\TrendPOS.exe"))
                            {
                                var fvi = FileVersionInfo.GetVersionInfo(FileProps.AppdataPath + "\\" + unzipFileName + "\\TrendPOS.exe");
                                companyList.VERSION = fvi?.FileVersion;
                            }
                            else
                            {
                                companyList.VERSION = null;
                            }

                            NewLicense(companyList);

                            // Removes the downloaded zip only after the licensing step has run.
                            Business.ProcessHelper.ClearDirectioryFiles(FileProps.GarnerixTempFolder + @"\" + xmlFile.NewGarnerixApplication.FileName);

                            return true;
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                Business.Logger.Error("Garnerix:NewGarneRixInstallationStart:Exception", ex.Message);
            }

            return false;
        }

        /// <summary>
        /// Inserts the record, and if SelectCompany then finds nothing it calls KillGarnerix and
        /// stops. Revoked codes "200" and "210" only log and return, which also skips task
        /// creation. A key is accepted only when it equals HashHelper.CreateLicenseKey of
        /// LICENSEID, and is then saved through UpdateGarnerixCompany. A null response, a
        /// mismatched key or a failed update still goes on to task creation. Exceptions are logged
        /// and not rethrown.
        /// </summary>
        private void NewLicense(COMPANYModel companyList)
        {
            try
            {
                if (Business.RegistrationHelper.InsertGarnerixCompany(companyList))
                {
                    var selectCompany = Business.RegistrationHelper.SelectCompany();
                    if (selectCompany == null)
                    {
                        Business.ProcessHelper.KillGarnerix("TrendPOS");
                        return;
                    }

                    Business.Logger.Info("Garnerix:NewLicense_DoWork:License", "Sending request for the license");

                    var licenseKey = LicenseHelper.GarnerixSendNewLicense(companyList);

                    if (licenseKey != null)
                    {
                        // Revocation status arrives as a string code and is compared as text.
                        if (licenseKey != null && licenseKey.Revoked == "200")
                        {
                            Business.Logger.Info("Garnerix:NewLicense_DoWork:LicenseResult", "The license will Revoke due to irregular use");
                            return;
                        }
                        else if (licenseKey != null && licenseKey.Revoked == "210")
                        {
                            Business.Logger.Info("Garnerix:NewLicense_DoWork:LicenseResult", "The license Revoked due to irregular use");
                            return;
                        }
                        else if (licenseKey != null && !string.IsNullOrEmpty(licenseKey.LicenseKey) && licenseKey.LicenseKey == Business.HashHelper.CreateLicenseKey(companyList.LICENSEID))
                        {
                            companyList.LICENSEKEY = licenseKey.LicenseKey;
                            if (Business.RegistrationHelper.UpdateGarnerixCompany(companyList))
                            {
                                Business.Logger.Info("Garnerix:NewLicense_DoWork:LicenseResult", "Success create license");
                                // Relies on the static unzipFileName set by the earlier extraction
                                // step.
                                Business.ProcessHelper.ClearDirectioryFiles(FileProps.GarnerixTempFolder + @"\" + unzipFileName);
                            }
                        }
                        else
                        {
                            Business.Logger.Info("Garnerix:NewLicense_DoWork:LicenseResult", "Fail create license. May licenseKeys not same");
                        }

                    }

                    // After CreateTask reports success, the task scheduler is queried for a task
                    // named TrendPOS to confirm that it exists; the result is only logged.
                    if (Business.ProcessHelper.CreateTask(1))
                    {
                        TaskService ts = new TaskService();
                        Task yourKnownTask = ts.FindTask("TrendPOS", false);
                        if (yourKnownTask != null)
                        {
                            Business.Logger.Info("Garnerix:NewLicense_DoWork:TaskSchedular", "Task schedular successfully created");
                        }
                        else
                        {
                            Business.Logger.Info("Garnerix:NewLicense_DoWork:TaskSchedular", "Task schedular not created Status:" + yourKnownTask?.State.ToString());
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                Business.Logger.Error("Garnerix:NewLicense_DoWork:Exception", ex.Message);
            }

        }

        /// <summary>
        /// Appends exactly one separator to the base, so "C:\d\App" does not match "C:\d\App2\x".
        /// GetFullPath resolves ".." segments: with base "C:\d\App" the entry "../x.dll" resolves
        /// to "C:\d\x.dll" and is rejected. Path.Combine returns a rooted entry as it stands, so
        /// absolute entry names also fail. The comparison ignores case, as Windows paths do.
        /// </summary>
        private static bool IsInsideFolder(string baseDir, string entryName)
        {
            string basePath = Path.GetFullPath(baseDir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string target = Path.GetFullPath(Path.Combine(basePath, entryName));
            return target.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Reads the first ProcessorId and UUID returned by WMI and mixes them with seven company
        /// fields into one string, then returns its SHA-256 hex. If a query returns no rows, that
        /// value stays empty. The array must hold at least seven elements, or indexing throws.
        /// </summary>
        public string GetIDs(string[] company)
        {
            string processorId = string.Empty;
            string uuid = string.Empty;

            // ProcessorId
            System.Management.ManagementObjectSearcher mos = new System.Management.ManagementObjectSearcher("SELECT ProcessorId FROM Win32_Processor");
            foreach (System.Management.ManagementObject mo in mos.Get())
            {
                processorId = (string)mo["ProcessorId"];
                break;
            }

            // UUID
            System.Management.ManagementObjectSearcher mos_ = new System.Management.ManagementObjectSearcher("SELECT UUID FROM Win32_ComputerSystemProduct");
            foreach (System.Management.ManagementObject mo in mos_.Get())
            {
                uuid = (string)mo["UUID"];
                break;
            }

            // Fixed letters are inserted between the fields; for example
            // {"a","b","c","d","e","f","g"} gives "abchdetfgK".
            string company1 = company[0] + company[1] + company[2] + "h" + company[3] + company[4] + "t" + company[5] + company[6] + "K";

            // Every '1' in the processor ID becomes '8' and every '3' in the UUID becomes '6'; for
            // example "1A3" becomes "8A3".
            string idString = "t" + processorId.Trim().Replace("1", "8") + uuid.Trim().Replace("3", "6") + "x" + company1;

            string id = passToHash(idString);

            return id;
        }

        #region passToHash
        /// <summary>
        /// Hashes the UTF-8 bytes of the whole string with SHA-256 and returns 64 uppercase hex
        /// characters, two per byte via "X2".
        /// </summary>
        public string passToHash(string id)
        {
            System.Security.Cryptography.SHA256Managed sha = new System.Security.Cryptography.SHA256Managed();

            StringBuilder sb = new StringBuilder();

            byte[] result = sha.ComputeHash(System.Text.Encoding.UTF8.GetBytes(id),
                0,
                System.Text.Encoding.UTF8.GetByteCount(id));

            foreach (byte b in result)
            {
                var sbd = b.ToString("X2");
                sb.Append(sbd);
            }

            return sb.ToString();
        }
        #endregion

        #region createLicenseKey
        /// <summary>
        /// Hashes the input, appends 'T', then adds 13 to each character code. Codes from 65 to 90
        /// are appended as letters; for example '4' (52) gives 65, 'A', and 'A' (65) gives 78, 'N'.
        /// A running sum adds code×15, plus code×3 when the code is even or code×16 when it is odd,
        /// and its decimal text is appended after each character. For a first character '0', 61
        /// gives 915 + 976 = 1891. The result is far longer than 16 characters, so the final
        /// Substring cannot fail.
        /// </summary>
        private string CreateLicenseKey(string id)
        {
            #region start convert SHA256 Hash
            id = passToHash(id);
            #endregion end convert SHA256 Hash

            string result = "";

            id += "T";

            double finalSum = 0;
            foreach (char c in id)
            {
                int iterator = c + 13;

                if ((iterator >= 65) && (iterator <= 90))
                {
                    result += ((char)iterator).ToString();
                }

                finalSum += iterator * 15;

                if (iterator % 2 == 0)
                {
                    finalSum += iterator * 3;
                }
                else
                {
                    finalSum += iterator * 16;
                }

                result += finalSum.ToString();
            }

            return result.Substring(0, 16);
        }
        #endregion end createLicenseKey

        /// <summary>
        /// Reads only the first line of the backup log, splits it on ';' and hashes the GetIDs
        /// result a second time, so the returned value is SHA-256 of a SHA-256 hex string. A
        /// missing file, an empty file (null line) or too few fields ends in the catch and gives
        /// null.
        /// </summary>
        public string GetOldGarnerixId()
        {
            try
            {
                using (StreamReader reader = new StreamReader(FileProps.AppdataPath + @"\tbackup\log.txt"))
                {
                    string line = reader.ReadLine();
                    reader.Close();
                    string[] company = line.Split(';');

                    var id = passToHash(GetIDs(company));
                    Business.Logger.Info("Garnerix:CreatedOldGarnerixId", id);

                    return id;
                }
            }
            catch (Exception ex)
            {
                Business.Logger.Error("Garnerix:GetOldGarnerixId:Exception", ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Same read and split as GetOldGarnerixId but without hashing; returns null on any
        /// failure.
        /// </summary>
        public string[] GetOldGarnerixCompany()
        {
            try
            {
                using (StreamReader reader = new StreamReader(FileProps.AppdataPath + @"\tbackup\log.txt"))
                {
                    string line = reader.ReadLine();
                    reader.Close();
                    string[] company = line.Split(';');

                    return company;
                }
            }
            catch (Exception ex)
            {
                Business.Logger.Error("Garnerix:GetOldGarnerixId:Exception", ex.Message);
            }
            return null;
        }

        #endregion
    }
}
