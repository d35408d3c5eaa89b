/*
 * Checks whether a newer build of the application is published and opens the update window.
 * CheckUpdate stops any running updater and reads the server description with
 * ServerHelper.XMLReader. It compares the executing assembly's version with the main version and
 * with the highest version listed for this installation's company. ClosingCheck and the exception
 * path of CheckUpdate both have ProcessHelper delete the updater. DoUpdate only opens the update
 * dialog and does no version check itself.
 */
using System;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using MelsaFen.Business;
using MelsaFen.Business.Models;
using MelsaFen.Props;

namespace MelsaFen.utils
{
    class Update
    {
        /// <summary>
        /// Errors from deleting the updater are swallowed and not logged.
        /// </summary>
        public void ClosingCheck()
        {
            try
            {
                ProcessHelper.DeleteUpdater(false);
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// Returns true only when the main version or the company-specific version is greater than
        /// the local assembly version. A null XML model, a missing Application element or any
        /// exception returns false.
        /// </summary>
        public bool CheckUpdate()
        {
            bool result = false;
            try
            {
                ProcessHelper.KillProcess(FileProps.UpdaterApplicationExe);

                XMLModel xmlReaderModel = ServerHelper.XMLReader(true);

                ProcessHelper.KillProcess(FileProps.UpdaterApplicationExe);

                if (xmlReaderModel == null)
                {
                    Logger.Error("CheckUpdate.Error", "XMLReader returned null (S3/internet erişim ya da check.xml format hatası).");
                    return false;
                }

                if (xmlReaderModel.MainApplication == null)
                {
                    Logger.Error("CheckUpdate.Error", "check.xml içinde <Application> bulunamadı.");
                    return false;
                }

                var localVersion = Assembly.GetExecutingAssembly().GetName().Version;

                string companyId = null;
                // A failure reading the company is only logged. companyId stays null and the
                // special-update lookup below is skipped.
                try
                {
                    DBOperations dbOperations = new DBOperations();
                    var company = dbOperations.GetAllCompany().FirstOrDefault();
                    companyId = company != null ? company.ID : null;
                }
                catch (Exception ex)
                {
                    Logger.Error("CheckUpdate.CompanyId", ex.Message);
                }

                UpdateCompany specialUpdate = null;
                try
                {
                    if (xmlReaderModel.UpdatebleCompanies != null && !string.IsNullOrEmpty(companyId))
                    {
                        // Company IDs are compared ignoring leading '-' signs and case, so "-42"
                        // in the XML matches a local "42". Among matches the highest version wins,
                        // and a version that cannot be parsed sorts as 0.0.0.0.
                        specialUpdate = xmlReaderModel.UpdatebleCompanies
                            .Where(p => p != null && string.Equals((p.ID ?? "").TrimStart('-'), (companyId ?? "").TrimStart('-'), StringComparison.OrdinalIgnoreCase))
                            .OrderByDescending(p =>
                            {
                                Version parsed;
                                if (!Version.TryParse(p.Version ?? "", out parsed))
                                    return new Version(0, 0, 0, 0);
                                return parsed;
                            })
                            .FirstOrDefault();
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error("CheckUpdate.SpecialUpdate", ex.Message);
                }

                Logger.Info("CheckUpdate.Snapshot",
                    "current=" + localVersion?.ToString() +
                    " serverVersion=" + xmlReaderModel.MainApplication.VersionX?.ToString() +
                    " serverMd5=" + xmlReaderModel.MainApplication.Md5 +
                    " companyId=" + (companyId ?? "<null>") +
                    " specialVersion=" + (specialUpdate != null ? specialUpdate.Version : "<none>") +
                    " specialHash=" + (specialUpdate != null ? specialUpdate.Hash : "<none>"));

                // The comparison is strict: an equal server version means no update, and a null
                // VersionX never triggers one.
                bool mainUpdate = xmlReaderModel.MainApplication.VersionX != null && xmlReaderModel.MainApplication.VersionX > localVersion;
                bool specialUpdateAvailable = false;
                Version specialVersion;
                // A selected special entry whose version cannot be parsed is ignored here.
                if (specialUpdate != null && !string.IsNullOrEmpty(specialUpdate.Version) && Version.TryParse(specialUpdate.Version, out specialVersion))
                {
                    specialUpdateAvailable = specialVersion > localVersion;
                }

                if (mainUpdate || specialUpdateAvailable)
                {
                    Logger.Info("CheckUpdate.Result", "GÜNCELLEME VAR (main=" + mainUpdate + " special=" + specialUpdateAvailable + ").");
                    result = true;
                }
                else
                {
                    Logger.Info("CheckUpdate.Result", "GÜNCEL — server=" + xmlReaderModel.MainApplication.VersionX?.ToString() + " local=" + localVersion?.ToString());
                }
            }
            catch (Exception ex)
            {
                // result is set to true only as the last step, so every exception path returns
                // false after the updater is deleted.
                Logger.Error("CheckUpdate.Exception", ex.GetType().Name + ": " + ex.Message);
                ProcessHelper.DeleteUpdater(false);
            }

            return result;
        }
        public void DoUpdate()
        {
            // Shows the update window through its static ShowDialogStandalone.
            Component.GeneralPages.WpfFenriraUpdateWindow.ShowDialogStandalone();
        }
    }
}
