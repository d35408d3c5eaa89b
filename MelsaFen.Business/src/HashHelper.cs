using System;
using System.IO;
using System.Management;
using System.Security.Cryptography;
using System.Text;
using MelsaFen.Business.Models;

namespace MelsaFen.Business
{
    /// <summary>
    /// Password hashes, machine-bound company IDs and licence keys. The algorithms are the ones in
    /// 001's GarnerixInstallation / NewGarneRixInstallation (passToHash, GetIDs, CreateLicenseKey),
    /// so a value made on either side matches the other.
    /// </summary>
    public static class HashHelper
    {
        /// <summary>SHA-256 of the UTF-8 text as upper-case hex.</summary>
        public static string passToHash(string id)
        {
            SHA256Managed sha = new SHA256Managed();
            StringBuilder sb = new StringBuilder();
            byte[] result = sha.ComputeHash(Encoding.UTF8.GetBytes(id), 0, Encoding.UTF8.GetByteCount(id));
            foreach (byte b in result)
                sb.Append(b.ToString("X2"));
            return sb.ToString();
        }

        /// <summary>16-character licence key derived from the hash of the given ID.</summary>
        public static string CreateLicenseKey(string id)
        {
            id = passToHash(id);
            string result = "";
            id += "T";
            double finalSum = 0;
            foreach (char c in id)
            {
                int iterator = c + 13;
                if ((iterator >= 65) && (iterator <= 90))
                    result += ((char)iterator).ToString();

                finalSum += iterator * 15;
                if (iterator % 2 == 0)
                    finalSum += iterator * 3;
                else
                    finalSum += iterator * 16;

                result += finalSum.ToString();
            }
            return result.Substring(0, 16);
        }

        /// <summary>Company ID bound to this machine (processor ID and board UUID) and the company record.</summary>
        public static string GetIDs(COMPANYModel company)
        {
            return GetIDs(CompanyFields(company));
        }

        /// <summary>Garnerix company ID: the same computation as GetIDs.</summary>
        public static string GetIDsGarnerix(COMPANYModel company)
        {
            return GetIDs(CompanyFields(company));
        }

        /// <summary>Hash of a file's bytes as upper-case hex; the stream is closed before returning.</summary>
        public static string HashFile(string path, HashType hashType)
        {
            using (HashAlgorithm algorithm = hashType == HashType.SHA1 ? (HashAlgorithm)SHA1.Create()
                                           : hashType == HashType.SHA512 ? (HashAlgorithm)SHA512.Create() : MD5.Create())
            using (FileStream stream = File.OpenRead(path))
            {
                StringBuilder sb = new StringBuilder();
                foreach (byte b in algorithm.ComputeHash(stream))
                    sb.Append(b.ToString("X2"));
                return sb.ToString();
            }
        }

        // Same order as the company line GarnerixInstallation writes: name, address, e-mail,
        // mobile, contact name, surname, registration date.
        private static string[] CompanyFields(COMPANYModel company)
        {
            return new[]
            {
                company.COMPANYNAME, company.COMPANYADRESS, company.CONTACTEMAIL, company.CONTACTMOBILE,
                company.CONTACTNAME, company.CONTACTSURNAME, company.REGISTRATIONDATE?.ToString("yyyy-MM-dd HH:mm:ss")
            };
        }

        private static string GetIDs(string[] company)
        {
            string processorId = string.Empty;
            string uuid = string.Empty;

            // Mono has no WMI (NotImplementedException): there the IDs rest on the company fields alone.
            try
            {
                ManagementObjectSearcher mos = new ManagementObjectSearcher("SELECT ProcessorId FROM Win32_Processor");
                foreach (ManagementObject mo in mos.Get())
                {
                    processorId = (string)mo["ProcessorId"];
                    break;
                }

                ManagementObjectSearcher mos_ = new ManagementObjectSearcher("SELECT UUID FROM Win32_ComputerSystemProduct");
                foreach (ManagementObject mo in mos_.Get())
                {
                    uuid = (string)mo["UUID"];
                    break;
                }
            }
            catch (NotImplementedException) { }

            string company1 = company[0] + company[1] + company[2] + "h" + company[3] + company[4] + "t" + company[5] + company[6] + "K";
            string idString = "t" + processorId.Trim().Replace("1", "8") + uuid.Trim().Replace("3", "6") + "x" + company1;
            return passToHash(idString);
        }
    }
}
