/*
 * Exports the product stock list to an Excel workbook with ClosedXML, and holds the credential
 * checks and admin-account setup that gate it. AllProducts first requires a session where
 * KdvRatesAccess.CanManage is true, then asks for a password in a modal dialog and checks it
 * through StockAdminPassword.Matches, which defers to SecurityCredentials.MatchesStockSensitive.
 * Only then does it call AllProductsAfterPasswordVerified, which callers that already collected
 * the password can also call directly. That method builds one worksheet in which each product's
 * VAT rate from the database overrides the rate stored on the product. InternalSuperUserBootstrap
 * creates or re-syncs the built-in Administrator user in a local database.
 */
using ClosedXML.Excel;
using MetroFramework;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Management;
using System.Windows;
using System.Windows.Forms;
using MelsaFen.Business;
using MelsaFen.Business.Models;
using MelsaFen.Data.utils;
using MelsaFen.DataAccess;

namespace MelsaFen.utils
{
    class Export
    {
        public static string sep = ";";
        /// <summary>
        /// The order of gates matters. The session check runs before any dialog, and the password
        /// dialog runs before any file dialog or database access. A null products argument means
        /// the whole product list is loaded later.
        /// </summary>
        public static void AllProducts(List<MelsaFen.Data.utils.BARCODEDIMENSION> products = null)
        {
            if (!KdvRatesAccess.CanManage)
            {
                ThemedMessageBox.ShowFromWinForms(null, "Stok dışa aktarma yalnızca «Administrator» hesabıyla giriş yapılmış oturumda kullanılabilir.", "Yetki", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            // Cancelling or closing the dialog gives null, which ends the export silently. Only a
            // confirmed entry that fails to match shows the error box.
            string confirm = ShowPasswordDialog();
            if (confirm == null) return;
            if (!StockAdminPassword.Matches(confirm))
            {
                ThemedMessageBox.ShowFromWinForms(null, "Girilen şifre hatalı!", "Yetkisiz Erişim", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            AllProductsAfterPasswordVerified(products);
        }

        /// <summary>Üst panelden şifre alındıktan sonra çağrılır (ikinci sandık açılmaz).</summary>
        public static void AllProductsAfterPasswordVerified(List<MelsaFen.Data.utils.BARCODEDIMENSION> products = null)
        {
            // The session check is repeated here because this entry point can be reached without
            // going through AllProducts.
            if (!KdvRatesAccess.CanManage)
            {
                ThemedMessageBox.ShowFromWinForms(null, "Stok dışa aktarma yalnızca «Administrator» hesabıyla giriş yapılmış oturumda kullanılabilir.", "Yetki", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            SaveFileDialog saveDialog = new SaveFileDialog();
            saveDialog.Title = "Stok Listesini Kaydet";
            saveDialog.Filter = "Excel Dosyası (*.xlsx)|*.xlsx|Tüm Dosyalar (*.*)|*.*";
            // The default name starts with a sortable local timestamp ("yyyyMMdd-HHmmss", 15
            // characters), so repeated exports on the same desktop do not collide.
            saveDialog.FileName = DateTime.Now.ToString("yyyyMMdd-HHmmss") + " Stok Sayimi.xlsx";
            saveDialog.DefaultExt = "xlsx";
            saveDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            // Cancelling the save dialog returns before any product or VAT data is loaded.
            if (saveDialog.ShowDialog() != DialogResult.OK) return;

            try
            {
                DBOperations dbo = new DBOperations();
                List<MelsaFen.Data.utils.BARCODEDIMENSION> allProducts;
                // A list supplied by the caller is exported exactly as given, for example an
                // already filtered view. Otherwise DBOperations supplies the full product list.
                if (products != null)
                {
                    allProducts = products;
                }
                else
                {
                    allProducts = dbo.GetAllProducts();
                }

                // kdvMap stays null when there are no usable barcodes or the lookup throws,
                // because the empty catch swallows the error. Every row then falls back to the
                // product's own KDV value.
                Dictionary<string, double> kdvMap = null;
                try
                {
                    if (allProducts != null && allProducts.Count > 0)
                    {
                        var barcodes = allProducts.Where(b => b != null && !string.IsNullOrWhiteSpace(b.BARCODE)).Select(b => b.BARCODE.Trim()).ToList();
                        if (barcodes.Count > 0) kdvMap = dbo.GetActiveProductKdvMap(barcodes);
                    }
                }
                catch { }

                using (var workbook = new XLWorkbook())
                {
                    var ws = workbook.Worksheets.Add("Stok Listesi");
                    // Ten headers. Their order must match the column numbers written for each row
                    // below.
                    string[] headers = { "BARCODE", "ÜRÜN ADI", "STOK ADEDİ", "ALIŞ FİYATI", "SATIŞ FİYATI", "KDV", "KATEGORİ", "ALTKATEGORİ", "MARKA", "BİRİM" };
                    for (int i = 0; i < headers.Length; i++)
                    {
                        ws.Cell(1, i + 1).Value = headers[i];
                        ws.Cell(1, i + 1).Style.Font.Bold = true;
                        ws.Cell(1, i + 1).Style.Fill.BackgroundColor = XLColor.LightSteelBlue;
                    }
                    // Text format on column 1 keeps barcodes as strings, so leading zeros and long
                    // digit runs are not turned into numbers. Format "0" on column 6 shows VAT as
                    // a whole number; a stored 8.5 would display as 9 while the cell keeps 8.5.
                    ws.Column(1).Style.NumberFormat.Format = "@";
                    ws.Column(6).Style.NumberFormat.Format = "0";

                    // Row 1 holds the headers, so data starts on row 2 and advances one row per
                    // product.
                    int row = 2;
                    foreach (var bar in allProducts)
                    {
                        string cat = bar.CATDIMENSION != null ? bar.CATDIMENSION.NAME : "";
                        string subcat = bar.SUBCATDIMENSION != null ? bar.SUBCATDIMENSION.NAME : "";
                        string brand = bar.BRANDDIMENSION != null ? bar.BRANDDIMENSION.NAME : "";
                        string unit = bar.UNITDIMENSION != null ? bar.UNITDIMENSION.NAME : "";
                        string barcode = (bar.BARCODE ?? "").Trim();
                        double kdv = bar.KDV;
                        double dbKdv;
                        // The database rate replaces the product's rate only when the barcode is
                        // non-empty and present in the map. For example, a product carrying KDV 8
                        // whose barcode maps to 20 is written with 20.
                        if (barcode.Length > 0 && kdvMap != null && kdvMap.TryGetValue(barcode, out dbKdv))
                        {
                            kdv = dbKdv;
                        }

                        // SetValue with a string, plus the per-cell text format, keeps the barcode
                        // stored as text even in rows beyond the column-level format.
                        ws.Cell(row, 1).SetValue(barcode);
                        ws.Cell(row, 1).Style.NumberFormat.Format = "@";
                        ws.Cell(row, 2).SetValue((bar.NAME ?? "").Trim());
                        ws.Cell(row, 3).SetValue(bar.QUANTITY);
                        ws.Cell(row, 4).SetValue(bar.BUYINGPRICE);
                        ws.Cell(row, 5).SetValue(bar.SALESPRICE);
                        // The double is assigned directly so the VAT cell stays numeric under the
                        // "0" format.
                        ws.Cell(row, 6).Value = kdv;
                        ws.Cell(row, 7).SetValue(cat);
                        ws.Cell(row, 8).SetValue(subcat);
                        ws.Cell(row, 9).SetValue(brand);
                        ws.Cell(row, 10).SetValue(unit);
                        row++;
                    }
                    // Column widths are fitted after every row is written, so they cover the
                    // longest value in each column.
                    ws.Columns().AdjustToContents();
                    // Saving happens inside the using block, so the workbook is disposed
                    // afterwards. Any exception from loading, building or saving reaches the outer
                    // catch and is shown with its message.
                    workbook.SaveAs(saveDialog.FileName);
                }
                // The confirmation reports the exported product count and the chosen path.
                ThemedMessageBox.ShowFromWinForms(null, "Stok listesi başarıyla dışa aktarıldı!\n\nToplam: " + allProducts.Count + " ürün\n" + saveDialog.FileName, "Dışa Aktarım Başarılı", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                ThemedMessageBox.ShowFromWinForms(null, "Dışa aktarım sırasında hata oluştu:\n" + ex.Message, "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Builds a throwaway modal form and returns the typed text on OK, or null on Cancel, Esc
        /// or closing the window. AcceptButton lets Enter confirm, and CancelButton lets Esc
        /// cancel.
        /// </summary>
        static string ShowPasswordDialog()
        {
            Form form = new Form()
            {
                Width = 380,
                Height = 200,
                FormBorderStyle = FormBorderStyle.FixedDialog,
                Text = "Dışa Aktarım - Yetki Doğrulama",
                StartPosition = FormStartPosition.CenterScreen,
                MaximizeBox = false,
                MinimizeBox = false,
                TopMost = true
            };

            Label label = new Label() { Left = 20, Top = 20, Width = 330, Height = 45, Text = "Stok listesini dışa aktarmak için\nyetki şifresini giriniz:", Font = new System.Drawing.Font("Segoe UI", 10F) };
            // PasswordChar masks the typed characters. The text itself is not trimmed here;
            // trimming happens in MatchesStockSensitive.
            TextBox textBox = new TextBox() { Left = 20, Top = 70, Width = 325, Height = 30, PasswordChar = '●', Font = new System.Drawing.Font("Segoe UI", 12F) };
            Button buttonOk = new Button() { Text = "Onayla", Left = 140, Top = 115, Width = 100, Height = 35, DialogResult = DialogResult.OK, Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold), BackColor = System.Drawing.Color.FromArgb(0, 174, 219), ForeColor = System.Drawing.Color.White, FlatStyle = FlatStyle.Flat };
            Button buttonCancel = new Button() { Text = "İptal", Left = 250, Top = 115, Width = 95, Height = 35, DialogResult = DialogResult.Cancel, Font = new System.Drawing.Font("Segoe UI", 9F), FlatStyle = FlatStyle.Flat };

            form.Controls.Add(label);
            form.Controls.Add(textBox);
            form.Controls.Add(buttonOk);
            form.Controls.Add(buttonCancel);
            form.AcceptButton = buttonOk;
            form.CancelButton = buttonCancel;

            // Closing through the title bar also yields a result other than OK, so the caller
            // receives null.
            DialogResult result = form.ShowDialog();
            // The text is read before Dispose releases the form and its controls.
            string inputText = textBox.Text;
            form.Dispose();
            return result == DialogResult.OK ? inputText : null;
        }

        public static void SaleOnProduct()
        {
            DBOperations dboperation = new DBOperations();
            List<ACCOUNTS> login_details = dboperation.GetAccounts();
            foreach (ACCOUNTS data in login_details)
            {
            }
        }
    }

    /// <summary>Stokta şifre ile yapılan işlemler için paylaşılan düz metin şifresi (ekran + dışa aktarma).</summary>
    public static class StockAdminPassword
    {
        /// <summary>
        /// Value is the same constant as SecurityCredentials.StockSensitivePassword. Matches
        /// accepts more than this one value, because MatchesStockSensitive also takes a second
        /// literal.
        /// </summary>
        public const string Value = SecurityCredentials.StockSensitivePassword;

        public static bool Matches(string input)
        {
            return SecurityCredentials.MatchesStockSensitive(input);
        }
    }

    /// <summary>Yerel / ilk kurulum için iç hesaplar.</summary>
    public static class SecurityCredentials
    {
        /// <summary>Mağaza kasa hesabı (ürün / işlem / raporlar).</summary>
        public const string StoreAdminUsername = "Admin";

        /// <summary>Dahili Yönetici — ensure / parola senkronu bu hesapla.</summary>
        public const string InternalSuperUsername = "Administrator";

        /// <summary>Dahili Yönetici düz şifre.</summary>
        public const string InternalSuperPassword = "<INTERNAL_SUPER_PASSWORD>";

        /// <summary>Geriye dönük uyumluluk için — tam yetki.</summary>
        public const string SuperAdminUsername = "Administrator";

        /// <summary>Abone girişi ve Dahili Yönetici için — sistem ayarları dahil tüm yetkiler.</summary>
        public const string SuperAdminPassword = "<SUPER_ADMIN_PASSWORD>";

        /// <summary>Mobil eşleme (Admin kullanıcı) için düz şifre.</summary>
        public const string MobilePairUsername = StoreAdminUsername;
        public const string MobilePairPassword = "<MOBILE_PAIR_PASSWORD>";

        /// <summary>Stok listeyi dışa aktar + Ürün Dönüşümü (StockPage ile aynı).</summary>
        public const string StockSensitivePassword = "<STOCK_SENSITIVE_PASSWORD>";

        /// <summary>Satış iptal için.</summary>
        public const string SuggestedCancelPassword = "<SUGGESTED_CANCEL_PASSWORD>";

        /// <summary>Eski sızdırılmış şifre; eşleşmelerde reddedilir.</summary>
        public const string LegacySuperPassword = "<LEGACY_SUPER_PASSWORD>";

        /// <summary>
        /// These hash properties call HashHelper.passToHash on every access. Nothing is cached, so
        /// each comparison rehashes.
        /// </summary>
        public static string InternalSuperPasswordHash =>
            MelsaFen.Business.HashHelper.passToHash(InternalSuperPassword);

        public static string SuperAdminPasswordHash =>
            MelsaFen.Business.HashHelper.passToHash(SuperAdminPassword);

        public static string LegacySuperPasswordHash =>
            MelsaFen.Business.HashHelper.passToHash(LegacySuperPassword);

        /// <summary>
        /// Null is treated as empty, surrounding whitespace is trimmed and case is ignored, so "
        /// administrator " counts as the internal super username.
        /// </summary>
        public static bool IsInternalSuperUsername(string username) =>
            string.Equals((username ?? "").Trim(), InternalSuperUsername, StringComparison.OrdinalIgnoreCase);

        public static bool IsStoreAdminUsername(string username) =>
            string.Equals((username ?? "").Trim(), StoreAdminUsername, StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Empty or null input returns false before hashing. The comparison is ordinal, so the
        /// hash's exact character case matters.
        /// </summary>
        public static bool IsInternalSuperPasswordHash(string passwordHashUsedForDbLogin)
        {
            if (string.IsNullOrEmpty(passwordHashUsedForDbLogin)) return false;
            return string.Equals(passwordHashUsedForDbLogin, InternalSuperPasswordHash, StringComparison.Ordinal);
        }

        /// <summary>
        /// True when the login hash equals either the default super admin hash or the legacy hash.
        /// </summary>
        public static bool IsLegacyOrDefaultAdminPasswordHash(string passwordHashUsedForDbLogin)
        {
            if (string.IsNullOrEmpty(passwordHashUsedForDbLogin)) return false;
            return string.Equals(passwordHashUsedForDbLogin, SuperAdminPasswordHash, StringComparison.Ordinal)
                || string.Equals(passwordHashUsedForDbLogin, LegacySuperPasswordHash, StringComparison.Ordinal);
        }

        /// <summary>
        /// IsSuperAdminPasswordHash is an alias with identical results.
        /// </summary>
        public static bool IsSuperAdminPasswordHash(string passwordHashUsedForDbLogin) =>
            IsLegacyOrDefaultAdminPasswordHash(passwordHashUsedForDbLogin);

        /// <summary>Mobil QR eşlemede gerçek parola (firma Admin veya Dahili Yönetici eşlemesi).</summary>
        public static bool MatchesMobilePair(string username, string plainPassword)
        {
            // Both values are trimmed. An empty password fails at once, and the legacy super
            // password is rejected before any username is considered.
            string u = (username ?? "").Trim();
            string p = (plainPassword ?? "").Trim();
            if (p.Length == 0) return false;
            if (string.Equals(p, LegacySuperPassword, StringComparison.Ordinal)) return false;

            // The username compare ignores case and the password compare is ordinal. For example,
            // "admin" with the mobile pair password returns true.
            if (string.Equals(u, MobilePairUsername, StringComparison.OrdinalIgnoreCase) && string.Equals(p, MobilePairPassword, StringComparison.Ordinal))
                return true;
            if (IsInternalSuperUsername(u) && string.Equals(p, InternalSuperPassword, StringComparison.Ordinal))
                return true;

            return false;
        }

        /// <summary>Eski mobil gate — artık MatchesMobilePair kullanılmalı; yalnız eski kod uyumluluğu için.</summary>
        public static bool IsKnownPairGatePassword(string plainPassword)
        {
            // No username is checked. Either the mobile pair password or the internal super
            // password passes after trimming.
            string p = (plainPassword ?? "").Trim();
            return string.Equals(p, MobilePairPassword, StringComparison.Ordinal)
                || string.Equals(p, InternalSuperPassword, StringComparison.Ordinal);
        }

        /// <summary>Stok şifreli işlemler: güncel stok parolası veya eski stok parolası.</summary>
        public static bool MatchesStockSensitive(string plainPassword)
        {
            // Input is trimmed, then compared ordinally against the current stock password and one
            // further fixed literal. Null becomes empty.
            string p = (plainPassword ?? "").Trim();
            return string.Equals(p, StockSensitivePassword, StringComparison.Ordinal)
                   || string.Equals(p, "<LEGACY_STOCK_PASSWORD>", StringComparison.Ordinal);
        }

        public static bool IsLeakedStorePassword(string plainPassword)
        {
            // True only when the trimmed input equals LegacySuperPassword exactly.
            return string.Equals((plainPassword ?? "").Trim(), LegacySuperPassword, StringComparison.Ordinal);
        }
    }

    /// <summary>Dahili Yönetici (<see cref="SecurityCredentials.InternalSuperUsername"/>) hesabını günceller veya oluşturur.</summary>
    public static class InternalSuperUserBootstrap
    {
        /// <summary>
        /// Does nothing when data comes from the remote service. Any failure is logged, and a
        /// failure of the logger itself is swallowed so the caller continues.
        /// </summary>
        public static void Ensure()
        {
            try
            {
                if (DataServiceFactory.UseRemote)
                    return;

                Ensure(new DBOperations());
            }
            catch (Exception ex)
            {
                try { Logger.Error(nameof(InternalSuperUserBootstrap), ex.Message); } catch { }
            }
        }

        /// <summary>
        /// Finds the user whose trimmed name matches "Administrator" ignoring case. If there is
        /// none, it creates the user with the internal hash. Otherwise it re-syncs password, status
        /// and name, each in its own try block, so one failed step does not skip the others.
        /// </summary>
        public static void Ensure(DBOperations dbo)
        {
            if (dbo == null) return;

            const string name = SecurityCredentials.InternalSuperUsername;
            string wantHash = SecurityCredentials.InternalSuperPasswordHash;

            USER existing = (dbo.GetAllUsers() ?? new List<USER>()).FirstOrDefault(u =>
                u != null && string.Equals((u.USERNAME ?? "").Trim(), name, StringComparison.OrdinalIgnoreCase));

            if (existing == null)
            {
                // A new account gets the internal password hash and the store admin name as its
                // status. The method returns straight after creation, so no sync steps run for it.
                dbo.AddUsers(name, wantHash, SecurityCredentials.StoreAdminUsername);
                Logger.Info(nameof(InternalSuperUserBootstrap), "Administrator hesabı oluşturuldu.");
                return;
            }

            try
            {
                // The password is updated only when the stored value differs from the wanted hash,
                // compared ordinally. A null stored password counts as empty.
                if (!string.Equals(existing.PASSWORD ?? "", wantHash, StringComparison.Ordinal))
                    dbo.UpdateUserPassword(existing.USERNAME, wantHash);
            }
            catch (Exception ex)
            {
                Logger.Error(nameof(InternalSuperUserBootstrap) + ".Password", ex.Message);
            }

            try
            {
                // The status comparison trims and ignores case, so "admin " is left unchanged.
                if (!string.Equals((existing.STATUS ?? "").Trim(), SecurityCredentials.StoreAdminUsername, StringComparison.OrdinalIgnoreCase))
                    dbo.EditUserStatu(existing.USERNAME, SecurityCredentials.StoreAdminUsername);
            }
            catch { }

            try
            {
                // The lookup ignores case and trims, while this comparison is exact. A stored
                // "administrator" therefore triggers EditUserName, called with the canonical name
                // first and the stored name second.
                if (!string.Equals(existing.USERNAME, name, StringComparison.Ordinal))
                    dbo.EditUserName(name, existing.USERNAME);
            }
            catch { }
        }
    }

    /// <summary>Tüm ürünleri silme (tehlikeli toplu işlem) için iç yetki önerisi.</summary>
    public static class StockSuperDeletePermissions
    {
        /// <summary>Ürün Listesi ekranında giriş yapan hesap Yönetici veya Dahili Yönetici mi?</summary>
        public static bool CurrentUserMayPurgeAllProducts()
        {
            // Bulk purge permission rests entirely on KdvRatesAccess.CanManage, the same flag that
            // gates stock export.
            if (KdvRatesAccess.CanManage)
                return true;
            return false;
        }
    }

    class Hash
    {
        /// <summary>
        /// Copies seven company fields into a COMPANYModel and returns HashHelper.GetIDs for it, so
        /// the result depends only on those fields. A null company throws when its first field is
        /// read.
        /// </summary>
        public static string GetIDs(MelsaFen.Data.utils.COMPANY company)
        {
            return MelsaFen.Business.HashHelper.GetIDs(new COMPANYModel()
            {
                COMPANYNAME = company.COMPANYNAME,
                COMPANYADRESS = company.COMPANYADRESS,
                CONTACTEMAIL = company.CONTACTEMAIL,
                CONTACTMOBILE = company.CONTACTMOBILE,
                CONTACTNAME = company.CONTACTNAME,
                CONTACTSURNAME = company.CONTACTSURNAME,
                REGISTRATIONDATE = company.REGISTRATIONDATE
            });
        }
    }

    /// <summary>
    /// Property bag with product fields. UPDATEDDATE and SALESPRICE2 are nullable and can be
    /// absent; the other numeric and bool properties default to 0 or false.
    /// </summary>
    public class CustomBarcodedimension
    {
        public string BARCODE { get; set; }
        public string PRODUCTCODE { get; set; }
        public string NAME { get; set; }
        public string UNITNAME { get; set; }
        public int CATID { get; set; }
        public int SUBCATID { get; set; }
        public int BRANDID { get; set; }
        public int UNITID { get; set; }
        public double QUANTITY { get; set; }
        public double SALESPRICE { get; set; }
        public double BUYINGPRICE { get; set; }
        public double KDV { get; set; }
        public double DISCOUNT { get; set; }
        public bool DELETED { get; set; }
        public bool YERLI { get; set; }
        public int CRITICALSTOCK { get; set; }
        public int QUICKSALES { get; set; }
        public DateTime? UPDATEDDATE { get; set; }
        public double? SALESPRICE2 { get; set; }
    }
}
