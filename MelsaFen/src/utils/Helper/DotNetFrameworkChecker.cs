using Microsoft.Win32;
using System;
using System.Globalization;

namespace MelsaFen.utils.Helper
{
    /// <summary>
    /// Reads installed .NET Framework versions from the registry.
    /// </summary>
    public static class DotNetFrameworkChecker
    {
        public static void main()
        {
            RegistryKey installed_versions = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\NET Framework Setup\\NDP");
            string[] version_names = installed_versions.GetSubKeyNames();

            double Framework = Convert.ToDouble(version_names[version_names.Length - 1].Remove(0, 1), CultureInfo.InvariantCulture);
            int SP = Convert.ToInt32(installed_versions.OpenSubKey(version_names[version_names.Length - 1]).GetValue("SP", 0));
        }

        /// <summary>
        /// Only the v4 Full key is read, through the 32-bit registry view. A missing key, a zero
        /// Release value or any exception gives false.
        /// </summary>
        public static Boolean IsDotNet45orNewVersion()//this function is used to check .net framework v 4.5 or not installed
        {
            int Release = 0;

            try
            {
                using (RegistryKey ndpKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).OpenSubKey("SOFTWARE\\Microsoft\\NET Framework Setup\\NDP\\v4\\Full\\"))
                {
                    if (ndpKey != null)
                    {
                        // A missing Release value converts to 0 and so gives false.
                        Release = Convert.ToInt32(ndpKey.GetValue("Release"));
                        if (Release > 0)
                            return CheckFor45DotVersion(Release);
                    }
                }
            }
            catch (Exception Ex)
            {
                Business.Logger.Error(":Get45or451FromRegistry", "Error Occured While Checking DotNetVersion-" + Ex.Message);
            }
            return false;
        }

        /// <summary>
        /// The thresholds are checked from highest to lowest, and every branch returns true. In
        /// effect, any Release at or above 378389 passes.
        /// </summary>
        private static Boolean CheckFor45DotVersion(int releaseKey)
        {
            if (releaseKey >= 528040)
                return true;//".NET Framework 4.8 or later";
            if (releaseKey >= 461808)
                return true;//".NET Framework 4.7.2 or later";
            if (releaseKey >= 461308)
                return true;//".NET Framework 4.7.1 or later";
            if (releaseKey >= 460798)
                return true;//".NET Framework 4.7 or later";
            if (releaseKey >= 394802)
                return true;//".NET Framework 4.6.2 or later";
            if (releaseKey >= 394254)
                return true;//".NET Framework 4.6.1 or later";
            if (releaseKey >= 393295)
                return true;//".NET Framework 4.6 or later";
            if (releaseKey >= 393273)
                return true;//".NET Framework 4.6 RC";
            if (releaseKey >= 379893)
                return true;//".NET Framework 4.5.2 or later";
            if (releaseKey >= 378675)
                return true;//".NET Framework 4.5.1 or later";
            if (releaseKey >= 378389)
                return true;//".NET Framework 4.5 or later";

            return false;
        }
    }
}
