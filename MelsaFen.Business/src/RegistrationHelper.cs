/*
 * Stores and reads a single company record in a local SQLite file under FileProps.AppdataPath. One
 * method inserts a full row, one sets the license key, and one reads the first row back into a
 * COMPANYModel. Each method opens its own connection, runs one command, and closes and disposes
 * the connection in a finally block, so the methods share no state. Errors are logged and turned
 * into false or null rather than thrown.
 */
using System;
using System.Linq;
using MelsaFen.Business.Models;
using System.Data.SQLite;
using MelsaFen.Props;
namespace MelsaFen.Business
{
    public class RegistrationHelper
    {
        public static bool InsertGarnerixCompany(COMPANYModel company)
        {
            // The same connection string is built in all three methods, so a change to the file
            // location has to be made in each of them.
            string _SqlDataSourceString = "Data Source=" + FileProps.AppdataPath + "\\Garnerix\\tboxdb.sqlite; Version = 3; New = True; Compress = True; ";
            SQLiteConnection _SQLiteConnection = new SQLiteConnection(_SqlDataSourceString);
            Logger.Info("Garnerix:InsertGarnerixCompany", "start");
            using (SQLiteCommand _SqlCeCommand = _SQLiteConnection.CreateCommand())
            {
                _SqlCeCommand.CommandText = $"INSERT INTO Company (Id, CompanyName,ContactName,ContactEmail,ContactSurname,ContactMobile,CompanyAddress,RegistirationDate,LicenseId) VALUES (@Id,@CompanyName,@ContactName,@ContactEmail,@ContactSurname,@ContactMobile,@CompanyAddress,@RegistirationDate,@LicenseId)";

                // The nine values map one-to-one to the nine placeholders. The column keeps the
                // RegistirationDate spelling, and SelectCompany reads it back under that same
                // name.
                _SqlCeCommand.Parameters.AddWithValue("Id", company.ID);
                _SqlCeCommand.Parameters.AddWithValue("CompanyName", company.COMPANYNAME);
                _SqlCeCommand.Parameters.AddWithValue("ContactName", company.CONTACTNAME);
                _SqlCeCommand.Parameters.AddWithValue("ContactEmail", company.CONTACTEMAIL);
                _SqlCeCommand.Parameters.AddWithValue("ContactSurname", company.CONTACTSURNAME);
                _SqlCeCommand.Parameters.AddWithValue("ContactMobile", company.CONTACTMOBILE);
                _SqlCeCommand.Parameters.AddWithValue("CompanyAddress", company.COMPANYADRESS);
                _SqlCeCommand.Parameters.AddWithValue("RegistirationDate", company.REGISTRATIONDATE);
                _SqlCeCommand.Parameters.AddWithValue("LicenseId", company.LICENSEID);
                
                try
                {
                    // Open sits inside the try, so a missing or locked database file is logged and
                    // returns false, the same as a failed insert.
                    _SQLiteConnection.Open();
                    _SqlCeCommand.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    Logger.Error("Garnerix:InsertGarnerixCompany:Exception", ex.Message);
                    return false;
                }
                finally
                {
                    // The finally block runs on both the success path and the return-false path,
                    // so the connection is closed either way. The success log below is reached
                    // only when no exception occurred.
                    _SqlCeCommand.Dispose();
                    _SQLiteConnection.Close();
                    _SQLiteConnection.Dispose();
                }
            }
            Logger.Info("Garnerix:InsertGarnerixCompany", "Success");
            return true;
        }

        /// <summary>
        /// Only LICENSEKEY is taken from the model; all other fields are ignored.
        /// </summary>
        public static bool UpdateGarnerixCompany(COMPANYModel company)
        {
            string _SqlDataSourceString = "Data Source=" + FileProps.AppdataPath + "\\Garnerix\\tboxdb.sqlite; Version = 3; New = True; Compress = True; ";
            SQLiteConnection _SQLiteConnection = new SQLiteConnection(_SqlDataSourceString);
            using (SQLiteCommand _SqlCeCommand = _SQLiteConnection.CreateCommand())
            {
                // There is no WHERE clause, so the key is written to every row of Company.
                _SqlCeCommand.CommandText = $"UPDATE Company SET LicenseKey=@LicenseKey";
                _SqlCeCommand.Parameters.AddWithValue("LicenseKey", company.LICENSEKEY);
               
                try
                {
                    _SQLiteConnection.Open();
                    _SqlCeCommand.ExecuteNonQuery();
                }
                catch(Exception ex) {
                    Logger.Error("Garnerix:UpdateGarnerixCompanyLicenseKey", ex.Message);
                    return false;
                }
                finally
                {
                    _SqlCeCommand.Dispose();
                    _SQLiteConnection.Close();
                    _SQLiteConnection.Dispose();
                }
            }
            Logger.Info("Garnerix:UpdateGarnerixCompanyLicenseKey", "Success");
            return true;
        }
        /// <summary>
        /// Returns the first row of Company as a COMPANYModel, or null when the reader has no rows,
        /// reports no columns, or any read fails.
        /// </summary>
        public static COMPANYModel SelectCompany()
        {
            string _SqlDataSourceString = "Data Source=" + FileProps.AppdataPath + "\\Garnerix\\tboxdb.sqlite; Version = 3; New = True; Compress = True; ";
            SQLiteConnection _SQLiteConnection = new SQLiteConnection(_SqlDataSourceString);
            using (SQLiteCommand _SqlCeCommand = _SQLiteConnection.CreateCommand())
            {
                _SqlCeCommand.CommandText = "Select * from Company";
                try
                {
                    _SQLiteConnection.Open();
                    using (SQLiteDataReader dr = _SqlCeCommand.ExecuteReader())
                    {
                        if (dr.FieldCount > 0)
                        {
                            while (dr.Read())
                            {
                                // safeGet turns DBNull into null and also swallows any exception
                                // from reading a column. A column that a table lacks, such as
                                // InvId, therefore yields null instead of failing the whole read.
                                Func<string, string> safeGet = (col) =>
                                {
                                    try
                                    {
                                        var val = dr[col];
                                        return val == null || val == DBNull.Value ? null : Convert.ToString(val);
                                    }
                                    catch { return null; }
                                };

                                // RegistirationDate is read without safeGet, so any exception
                                // while reading or converting it reaches the outer catch, and the
                                // method returns null.
                                COMPANYModel company = new COMPANYModel()
                                {
                                    ID = safeGet("Id"),
                                    COMPANYNAME = safeGet("CompanyName"),
                                    COMPANYADRESS = safeGet("CompanyAddress"),
                                    CONTACTNAME = safeGet("ContactName"),
                                    CONTACTSURNAME = safeGet("ContactSurname"),
                                    CONTACTMOBILE = safeGet("ContactMobile"),
                                    CONTACTEMAIL = safeGet("ContactEmail"),
                                    REGISTRATIONDATE = dr["RegistirationDate"] != null && dr["RegistirationDate"] != DBNull.Value
                                        ? (DateTime?)Convert.ToDateTime(dr["RegistirationDate"])
                                        : null,
                                    LICENSEKEY = safeGet("LicenseKey"),
                                    LICENSEID = safeGet("LicenseId"),
                                    INVID = safeGet("InvId"),
                                    OLDGARNERIXID = safeGet("OldGarnerixId"),
                                    VERSION = safeGet("Version")
                                };
                                Logger.Info("Garnerix:SelectCompany", "Success, Statu: true");
                                // Returning inside the loop means only the first row is ever read;
                                // any further rows are ignored.
                                return company;
                            }
                        }
                        // Reached when Read finds no row, or when FieldCount is zero.
                        Logger.Info("Garnerix:SelectCompany", "Success, Statu: false");
                        return null;
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error("Garnerix:SelectCompany", ex.Message);
                    return null;
                }
                finally
                {
                    // Runs after either return inside the try, so the reader's using block and
                    // this cleanup both finish before the caller receives the result.
                    _SqlCeCommand.Dispose();
                    _SQLiteConnection.Close();
                    _SQLiteConnection.Dispose();
                }
            }


        }
    }
}
