/*
 * Loads a delimited text file chosen by the user into the product, brand, category or subcategory
 * tables. The user picks a field separator and a decimal separator, then presses uploadButton:
 * productControl stores the full path in the static textFolder, previews the first lines and
 * checks numeric columns. uploadFileButtonLoad then dispatches on the displayed file name to one
 * of five upload methods. Every reader decodes the file as ISO-8859-9 and skips the first line as
 * a header. The two product uploads snapshot the database and the BARCODEDIMENSION table before
 * deleting it, and on an exception they restore from TEMP_BARCODEDIMENSION when callBack can read
 * that copy.
 */
using MelsaFen.utils;

using MetroFramework.Forms;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace MelsaFen.Component.UploadFile
{
    /// <summary>
    /// Fixed dialog built on MetroForm: InitializeComponent turns off maximize, minimize, moving
    /// and resizing, and takes the remaining layout from the form's resources.
    /// </summary>
    public class UploadFile : MetroForm
    {
		/// <summary>
		/// Designer container released in Dispose; InitializeComponent never assigns it, so it
		/// stays null and Dispose skips it.
		/// </summary>
		private IContainer components = null;

        /// <summary>
        /// One data-access object per form instance, used for every query, snapshot and bulk insert
        /// below.
        /// </summary>
        private DBOperations dbo = new DBOperations();

		/// <summary>
		/// Starts the real upload through uploadFileButtonLoad_Click. Each upload method disables
		/// it on entry, and most of their exit paths turn it back on.
		/// </summary>
		private MetroFramework.Controls.MetroButton uploadFileButtonLoad;

		/// <summary>
		/// Despite its name, this button runs productControl (file selection, preview and
		/// validation), not the upload itself.
		/// </summary>
		private MetroFramework.Controls.MetroButton uploadButton;

		/// <summary>
		/// Holds only the short file name. uploadFileButtonLoad_Click compares this text exactly
		/// and case-sensitively to choose the upload method; the full path is kept in textFolder.
		/// </summary>
		private MetroFramework.Controls.MetroTextBox uploadFileTextBox;

		/// <summary>
		/// Preview list: productControl clears it and adds the header line plus at most four data
		/// lines.
		/// </summary>
		private ListView uploadFileListView;

		/// <summary>
		/// Final status of a load: green on success, red after an exception.
		/// </summary>
		private MetroFramework.Controls.MetroLabel uploadSuccessLabel;

		/// <summary>
		/// Field separator choice. Only the first character of the selected text is used as the
		/// split character, both in the preview and in every upload.
		/// </summary>
		private MetroFramework.Controls.MetroComboBox metroComboBoxProduct;

        /// <summary>
        /// Decimal separator choice. In this form it is only read by the guard that rejects ","
        /// being chosen for both combos.
        /// </summary>
        private MetroFramework.Controls.MetroComboBox metroComboBoxDecimal;

        /// <summary>
        /// Full path of the chosen file, set by productControl. It is static, so it is shared by
        /// all instances of the form. It starts empty, and File.Exists("") is false, so uploading
        /// before picking a file shows the "choose a valid file" warning.
        /// </summary>
        private static string textFolder = "";

		/// <summary>
		/// Static copy of the last line read. Error messages append it, but only productControl and
		/// the two product loops update it, so brand, category and subcategory errors show whatever
		/// line was stored last.
		/// </summary>
		private static string errorLine = "";

		/// <summary>
		/// Result of the preview validation in productControl.
		/// </summary>
		private MetroFramework.Controls.MetroLabel uploadFileCheckLabel;

		/// <summary>
		/// Progress bar driven by productControl, one step per data line.
		/// </summary>
		private ProgressBar progressBar1;

		/// <summary>
		/// Only shows an information message; see metroSalesButton_Click.
		/// </summary>
		private MetroFramework.Controls.MetroButton metroSalesButton;
		/// <summary>
		/// Progress bar for the upload methods. They set Minimum 1 and Maximum to the file's line
		/// count, and only uploadProduct steps it.
		/// </summary>
		private ProgressBar metroProgressBar1;

		/// <summary>
		/// InitializeComponent runs first so that the controls exist before the shared page
		/// configuration helper is applied to the form.
		/// </summary>
		public UploadFile()
		{
			this.InitializeComponent();
			MelsaFen.utils.PageConfigurationHelper.SetDefaultConfigs(this, true, true);
        }

		/// <summary>
		/// Wired to Load in InitializeComponent and left empty; all setup happens in the
		/// constructor and in productControl.
		/// </summary>
		private void UploadFile1_Load(object sender, EventArgs e)
		{
		}
        /// <summary>
        /// Reports whether TEMP_BARCODEDIMENSION can be queried. The catch blocks use this to
        /// decide between restoring the product table and only showing an error. ExecuteQuerySilent
        /// supplies the true/false result.
        /// </summary>
        public bool callBack() 
		{
			try
			{
				// executeQuery hata vermez (false döner ve kutu gösterir): yedek tablo yoksa sessizce false.
				return this.dbo.ExecuteQuerySilent("select * from TEMP_BARCODEDIMENSION;");
			}
			catch (Exception)
			{
				// Any exception counts as "no backup table", so callers take the branch that does
				// not restore.
				return false;
			}

        }
		/// <summary>
		/// Generic product upload for files whose name is not one of the four known table names.
		/// Columns are barcode, name, quantity, sales price and buying price. The method appends
		/// three fixed records, asks for confirmation, deletes BARCODEDIMENSION, carries
		/// category/brand/unit IDs and names over from existing products with the same barcode,
		/// drops duplicate barcodes and bulk-inserts the result.
		/// </summary>
		private void uploadProduct()
		{
			try
			{
				// Disabled for the whole run so that a second click cannot start a parallel
				// upload. The success, cancel and error paths below turn it back on.
				this.uploadFileButtonLoad.Enabled = false;
				// False when no file has been picked (textFolder is empty) or the file has since
				// gone; that case falls through to the warning at the end.
				if (System.IO.File.Exists(UploadFile.textFolder))
				{
					// Rejects only the case where both selections are exactly ",". If nothing is
					// selected, SelectedItem.ToString() throws and the catch block reports the
					// error.
					if (metroComboBoxDecimal.SelectedItem.ToString() == "," && metroComboBoxProduct.SelectedItem.ToString() == ",")
					{
						MelsaFen.utils.GardatixMessageBox.GardatixMessageBox.Show((IWin32Window)this, string.Format(TranslateHelper.checkAndTranslate("Ürün ayracı ile fiyat ayracı boş bırakılmamalı veya aynı olmamalıdır"), Array.Empty<object>()), string.Format(TranslateHelper.checkAndTranslate("Uyarı!"), Array.Empty<object>()), MessageBoxButtons.OK, MessageBoxIcon.Exclamation, true);
					}
					else
					{
						// Database-level snapshot, taken before anything is read or deleted. If it
						// fails, the method returns without touching any table.
						if (!MelsaFen.utils.DatabaseSafety.TryBackupStockDatabase("UploadCsv")) {
							uploadFileButtonLoad.Enabled = true;
							MelsaFen.utils.GardatixMessageBox.GardatixMessageBox.Show(this, "\n\nVeritabanı dosyası yedeği alınamadı. Güvenlik için yükleme iptal edildi.", "Hata", MessageBoxButtons.OK, MessageBoxIcon.Error, true);
							return;
						}
						// Table-level snapshot. The rollback in the catch block reads
						// TEMP_BARCODEDIMENSION, so the upload stops here when this step reports
						// failure.
						if (!dbo.TryBarcodedimensionTempBackup()) {
							uploadFileButtonLoad.Enabled = true;
							MelsaFen.utils.GardatixMessageBox.GardatixMessageBox.Show(this, "\n\nÜrün yedeği oluşturulamadı. İşlem iptal edildi.", "Hata", MessageBoxButtons.OK, MessageBoxIcon.Error, true);
							return;
						}
						// ISO-8859-9 is the Turkish single-byte code page. productControl reads
						// the file with the same encoding, so the preview and the upload see the
						// same characters.
						Encoding encoding = Encoding.GetEncoding("iso-8859-9");
						string[] source = System.IO.File.ReadAllLines(UploadFile.textFolder, encoding);
						this.metroProgressBar1.Visible = true;
						// The bar runs from 1 to the line count, header included. Example: a file
						// of 11 lines gives Minimum 1, Maximum 11 and a starting Value of 1.
						this.metroProgressBar1.Minimum = 1;
						this.metroProgressBar1.Maximum = (int)source.Length;
						this.metroProgressBar1.Value = 1;
						this.metroProgressBar1.Step = 1;
						List<MelsaFen.Data.utils.BARCODEDIMENSION> bARCODEDIMENSIONs = new List<MelsaFen.Data.utils.BARCODEDIMENSION>();
						// Skip(1) drops the header line; every remaining line becomes one record,
						// blank lines included.
						foreach (string str in source.Skip<string>(1))
						{
							// Substring(0, 1) throws on an empty selection text, and char.Parse
							// then turns the single character into the split character.
							string[] strArrays = str.Split(char.Parse(this.metroComboBoxProduct.SelectedItem.ToString().Substring(0, 1)));
							// Stored before the fields are read, so that an index error on a short
							// line reports this exact line in the catch message.
							UploadFile.errorLine = str;
							float single;
                            MelsaFen.utils.Formatter formatter = new MelsaFen.utils.Formatter();
                            // Columns 1 to 4 must exist, or indexing throws. A name longer than 99
                            // characters after trimming is cut to 98 (120 characters give 98; 99
                            // are kept). A numeric column that is empty, or that float.TryParse
                            // rejects in the current culture, becomes 0; otherwise
                            // formatter.formatCurrency gets the trimmed text. Barcode and name are
                            // upper-cased. IDs default to 1 until the existing-product merge
                            // below.
                            MelsaFen.Data.utils.BARCODEDIMENSION bARCODEDIMENSION = new MelsaFen.Data.utils.BARCODEDIMENSION()
							{
								BARCODE = strArrays[0].ToUpper().Trim(),
								PRODUCTCODE = "0",
								NAME = (strArrays[1].Trim().Length > 99 ? strArrays[1].ToUpper().Trim().Substring(0, 98) : strArrays[1].ToUpper().Trim()),
								CATID = 1,
								SUBCATID = 1,
								BRANDID = 1,
								UNITID = 1,
								QUANTITY = (strArrays[2].Trim() == "" ? (double)0 : strArrays[2].Trim() == null ? (double)0 : (!float.TryParse(strArrays[2], out single) ? (double)0 : formatter.formatCurrency(strArrays[2].Trim()))),
								SALESPRICE = (strArrays[3].Trim() == "" ? (double)0 : strArrays[3].Trim() == null ? (double)0 : (!float.TryParse(strArrays[3], out single) ? (double)0 : formatter.formatCurrency(strArrays[3].Trim()))),
								BUYINGPRICE = (strArrays[4].Trim() == "" ? (double)0 : strArrays[4].Trim() == null ? (double)0 : (!float.TryParse(strArrays[4], out single) ? (double)0 : formatter.formatCurrency(strArrays[4].Trim()))),
								KDV = formatter.formatCurrency("0"),
								YERLI = false,
								CRITICALSTOCK = 10,
								SALESPRICE2 = new double?(),
								SALESPRICE3 = new double?(),
								SALESPRICE4 = new double?(),
								SALESPRICE5 = new double?(),
								DELETED = false
							};
							// File rows are added first, so the barcode grouping further down
							// keeps them ahead of the fixed records.
							bARCODEDIMENSIONs.Add(bARCODEDIMENSION);
						}
						// Three fixed records ("%İ", "-İ" and "%M") are appended after the file
						// rows on every upload, so they are written back into the freshly cleared
						// table each time.
						MelsaFen.Data.utils.BARCODEDIMENSION bARCODEDIMENSION2 = new MelsaFen.Data.utils.BARCODEDIMENSION()
						{
							BARCODE = "%İ",
							PRODUCTCODE = "0",
							NAME = "İSKONTO",
							CATID = 1,
							SUBCATID = 1,
							BRANDID = 1,
							UNITID = 1,
							QUANTITY = (double)1,
							SALESPRICE = (double)1,
							BUYINGPRICE = (double)1,
							KDV = (double)0,
							YERLI = false,
							CRITICALSTOCK = 10,
							SALESPRICE2 = new double?(),
							SALESPRICE3 = new double?(),
							SALESPRICE4 = new double?(),
							SALESPRICE5 = new double?(),
							DELETED = false
						};
						bARCODEDIMENSIONs.Add(bARCODEDIMENSION2);
						MelsaFen.Data.utils.BARCODEDIMENSION bARCODEDIMENSION3 = new MelsaFen.Data.utils.BARCODEDIMENSION()
						{
							BARCODE = "-İ",
							PRODUCTCODE = "0",
							NAME = "İSKONTO",
							CATID = 1,
							SUBCATID = 1,
							BRANDID = 1,
							UNITID = 1,
							QUANTITY = (double)1,
							SALESPRICE = (double)1,
							BUYINGPRICE = (double)1,
							KDV = (double)0,
							YERLI = false,
							CRITICALSTOCK = 10,
							SALESPRICE2 = new double?(),
							SALESPRICE3 = new double?(),
							SALESPRICE4 = new double?(),
							SALESPRICE5 = new double?(),
							DELETED = false
						};
						bARCODEDIMENSIONs.Add(bARCODEDIMENSION3);
						MelsaFen.Data.utils.BARCODEDIMENSION bARCODEDIMENSION4 = new MelsaFen.Data.utils.BARCODEDIMENSION()
						{
							BARCODE = "%M",
							PRODUCTCODE = "0",
							NAME = "MUHTELİF",
							CATID = 1,
							SUBCATID = 1,
							BRANDID = 1,
							UNITID = 1,
							QUANTITY = (double)1,
							SALESPRICE = (double)1,
							BUYINGPRICE = (double)0,
							KDV = (double)0,
							YERLI = false,
							CRITICALSTOCK = 10,
							SALESPRICE2 = new double?(),
							SALESPRICE3 = new double?(),
							SALESPRICE4 = new double?(),
							SALESPRICE5 = new double?(),
							DELETED = false
						};
						bARCODEDIMENSIONs.Add(bARCODEDIMENSION4);

						// Subtracting 3 removes the fixed records from the count. Example: 11
						// lines give 10 file rows plus 3 fixed records, 13 in total, so
						// dosyaUrunSayisi is 10.
						int dosyaUrunSayisi = bARCODEDIMENSIONs.Count - 3;
						// A file with only a header gives 0 and stops here, before any delete.
						// Both snapshots have already been taken at this point.
						if (dosyaUrunSayisi <= 0)
						{
							uploadFileButtonLoad.Enabled = true;
							MelsaFen.utils.GardatixMessageBox.GardatixMessageBox.Show(this, "\n\nDosyada geçerli ürün bulunamadı! Yükleme iptal edildi.", "Uyarı!", MessageBoxButtons.OK, MessageBoxIcon.Warning, true);
							return;
						}

						// Snapshot of the current products, read before the delete. It feeds the
						// size guard and the later carry-over of IDs, YERLI and names.
						List<MelsaFen.Data.utils.BARCODEDIMENSION> mevcutUrunler = dbo.GetAllProducts(null, null, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, false, false);
						int mevcutSayi = mevcutUrunler.Count;

						// Güvenlik kontrolü: Dosya ürünlerin yarısından azsa uyar
						if (mevcutSayi > 0 && dosyaUrunSayisi < mevcutSayi / 2)
						{
							// mevcutSayi / 2 is integer division. With 101 existing products the
							// threshold is 50: a file with 49 rows gets this critical Yes/No, and
							// one with 50 gets the ordinary confirmation.
							DialogResult kritikOnay = MelsaFen.utils.GardatixMessageBox.GardatixMessageBox.Show(this,
								$"\n\n⚠ DİKKAT!\n\nDosyadaki ürün sayısı ({dosyaUrunSayisi}) mevcut ürün sayısının ({mevcutSayi}) yarısından az!\n\nBu işlem mevcut TÜM ürünleri silip dosyadakilerle değiştirecek.\n\nDevam etmek istediğinize emin misiniz?",
								"Kritik Uyarı!",
								MessageBoxButtons.YesNo,
								MessageBoxIcon.Warning,
								true);

							// Any answer but Yes aborts. Nothing has been deleted yet, so the
							// table is unchanged.
							if (kritikOnay != DialogResult.Yes)
							{
								uploadFileButtonLoad.Enabled = true;
								return;
							}
						}
						else if (mevcutSayi > 0)
						{
							// Reached only when products exist; an empty table skips both dialogs
							// and goes straight to the delete.
							DialogResult onay = MelsaFen.utils.GardatixMessageBox.GardatixMessageBox.Show(this,
								$"\n\nMevcut {mevcutSayi} ürün silinecek ve dosyadaki {dosyaUrunSayisi} ürün yüklenecek.\n\nDevam etmek istiyor musunuz?",
								"Onay",
								MessageBoxButtons.YesNo,
								MessageBoxIcon.Question,
								true);

							if (onay != DialogResult.Yes)
							{
								uploadFileButtonLoad.Enabled = true;
								return;
							}
						}

						// From here on the table is empty until uploadBarcode runs, so an
						// exception in the next steps is handled by the restore branch in the
						// catch block.
						this.dbo.executeQuery("DELETE FROM BARCODEDIMENSION;");
						
						// Iterates over a copy of the list. PerformStep runs once per record,
						// fixed ones included, and the progress bar clamps Value at Maximum.
						foreach (MelsaFen.Data.utils.BARCODEDIMENSION bdimension in bARCODEDIMENSIONs.ToList<MelsaFen.Data.utils.BARCODEDIMENSION>())
						{
							this.metroProgressBar1.PerformStep();
							// Linear search through the snapshot for each record. A match by exact
							// barcode copies the category, subcategory, brand, unit and YERLI
							// values, so reloading a file keeps the classification of known
							// products.
							MelsaFen.Data.utils.BARCODEDIMENSION mevcutUrun = mevcutUrunler.Where<MelsaFen.Data.utils.BARCODEDIMENSION>((MelsaFen.Data.utils.BARCODEDIMENSION d) => { return d.BARCODE.Equals(bdimension.BARCODE); }).FirstOrDefault<MelsaFen.Data.utils.BARCODEDIMENSION>();
							if (mevcutUrun != null)
							{
								bdimension.CATID = mevcutUrun.CATID;
								bdimension.SUBCATID = mevcutUrun.SUBCATID;
								bdimension.BRANDID = mevcutUrun.BRANDID;
								bdimension.UNITID = mevcutUrun.UNITID;
								bdimension.YERLI = mevcutUrun.YERLI;
							}
						}
						
						// Keeps the first record for each barcode. Example: two file rows with
						// barcode "ABC" keep the upper one. A file row whose barcode equals a
						// fixed record's also wins, because file rows come first.
						bARCODEDIMENSIONs = (
							from prodItem in bARCODEDIMENSIONs
							group prodItem by prodItem.BARCODE into g
							select g.First<MelsaFen.Data.utils.BARCODEDIMENSION>()).ToList<MelsaFen.Data.utils.BARCODEDIMENSION>();

						// For barcodes already in the table, the old name is kept when the new one
						// is empty, three characters or shorter, or "SILINMIS". Example: a file
						// name "AB" is replaced by the stored name.
						foreach (MelsaFen.Data.utils.BARCODEDIMENSION item in bARCODEDIMENSIONs)
						{
							MelsaFen.Data.utils.BARCODEDIMENSION mevcutUrun = mevcutUrunler.FirstOrDefault<MelsaFen.Data.utils.BARCODEDIMENSION>((MelsaFen.Data.utils.BARCODEDIMENSION b) => b.BARCODE == item.BARCODE);
							if (mevcutUrun != null)
							{
								if (String.IsNullOrEmpty(item.NAME) || item.NAME.Length <= 3 || item.NAME == "SILINMIS")
								{
									item.NAME = mevcutUrun.NAME;
								}
							}
						}

						// Bulk insert of the merged, de-duplicated list. If it throws, the catch
						// block restores the table from TEMP_BARCODEDIMENSION.
						this.dbo.uploadBarcode(bARCODEDIMENSIONs);
						// This always holds once the loop has run. Example: 11 lines give Maximum
						// 11, and 13 steps from Value 1 clamp at 11, which equals source.Length.
						// Step count (file rows + 3) always exceeds Maximum − 1.
						if ((int)source.Length == this.metroProgressBar1.Value)
						{
							this.uploadFileButtonLoad.Enabled = true;
							if (MelsaFen.utils.GardatixMessageBox.GardatixMessageBox.Show(this, string.Format(TranslateHelper.checkAndTranslate("Ürün yükleme başarılı bir şekilde tamamlanmıştır"), Array.Empty<object>()), string.Format(TranslateHelper.checkAndTranslate("Uyarı!"), Array.Empty<object>()), MessageBoxButtons.OK, MessageBoxIcon.Asterisk, true) == DialogResult.OK)
							{
								// The temporary copy is dropped only when the success dialog
								// returns OK; otherwise it stays in place for callBack to find
								// later.
								this.dbo.executeQuery("DROP TABLE TEMP_BARCODEDIMENSION;");
								base.Close();
							}
							// These label updates run after the dialog whatever its result.
							this.uploadSuccessLabel.Text = "✓ Tamamlandı";
							this.uploadSuccessLabel.ForeColor = Color.Green;
							this.uploadSuccessLabel.Visible = true;
						}
					}
				}
				else if (MelsaFen.utils.GardatixMessageBox.GardatixMessageBox.Show((IWin32Window)this, string.Format(TranslateHelper.checkAndTranslate("Geçerli dosyayı seçiniz ve boş olan alanları doldurunuz"), Array.Empty<object>()), string.Format(TranslateHelper.checkAndTranslate("Uyarı!"), Array.Empty<object>()), MessageBoxButtons.OK, MessageBoxIcon.Exclamation, true) == DialogResult.OK)
				{
					// Path missing: the button comes back on and the bar is zeroed once the
					// warning is acknowledged.
					this.uploadFileButtonLoad.Enabled = true;
					this.metroProgressBar1.Minimum = 0;
					this.metroProgressBar1.Value = 0;
					this.metroProgressBar1.Step = 0;
				}
			}
			catch (Exception exception1)
			{
				// Catches everything in the try block: separator parsing, short lines, code-page
				// lookup, file reading and database calls.
				Exception exception = exception1;
				this.uploadFileButtonLoad.Enabled = true;
				// Restores whenever the copy is readable, even if the failure happened before the
				// delete. In that case the table is overwritten with its own copy.
				if (callBack()) 
				{
                    // Order matters: clear the table, copy the snapshot back, then drop the
                    // snapshot. Dropping it first would leave nothing to copy.
                    this.dbo.executeQuery("DELETE FROM BARCODEDIMENSION;");
                    this.dbo.executeQuery("insert into BARCODEDIMENSION select * from TEMP_BARCODEDIMENSION;");
                    this.dbo.executeQuery("DROP TABLE TEMP_BARCODEDIMENSION;");
					// The message ends with errorLine and the exception text, so the user can find
					// the row that failed.
					if (MelsaFen.utils.GardatixMessageBox.GardatixMessageBox.Show((IWin32Window)this, string.Format(TranslateHelper.checkAndTranslate("Hata oluştu.Bütün Bilgiler geri yüklendi yüklemek istediğiniz dosyayı düzenleyiniz ve tekrar deneyiniz. Ürün bilgileri:"), Array.Empty<object>()) + UploadFile.errorLine + "\n" + exception.Message, string.Format(TranslateHelper.checkAndTranslate("Uyarı!"), Array.Empty<object>()), MessageBoxButtons.OK, MessageBoxIcon.Hand, true) == DialogResult.OK)
					{
						this.metroProgressBar1.Minimum = 0;
						this.metroProgressBar1.Value = 0;
						this.metroProgressBar1.Step = 0;
					}
                }
                else if (MelsaFen.utils.GardatixMessageBox.GardatixMessageBox.Show((IWin32Window)this, string.Format(TranslateHelper.checkAndTranslate("Hata oluştu.Yüklemek istediğiniz dosyayı düzenleyiniz ve tekrar deneyiniz. Ürün bilgileri:"), Array.Empty<object>()) + UploadFile.errorLine + "\n" + exception.Message, string.Format(TranslateHelper.checkAndTranslate("Uyarı!"), Array.Empty<object>()), MessageBoxButtons.OK, MessageBoxIcon.Hand, true) == DialogResult.OK)
				{
					// No restore possible: the same message without the claim that data was
					// restored.
					this.metroProgressBar1.Minimum = 0;
					this.metroProgressBar1.Value = 0;
					this.metroProgressBar1.Step = 0;
				}
				// Failure is shown on the status label after either message.
				this.uploadSuccessLabel.Text = TranslateHelper.checkAndTranslate("X Tamamlanamadı");
				this.uploadSuccessLabel.ForeColor = Color.Red;
				this.uploadSuccessLabel.Visible = true;
			}
		}
		/// <summary>
		/// Product upload for a file named exactly BARCODEDIMENSION.csv. Columns 2 to 5 are integer
		/// category, subcategory, brand and unit IDs, column 6 is the sales price and column 8 is
		/// KDV. Unlike uploadProduct, it does no ID or name carry-over and no barcode
		/// de-duplication, and it takes its snapshots only after counting rows.
		/// </summary>
		private void uploadProduct2()
		{
			// Set just before the delete, so the catch block restores only when the table has
			// actually been emptied.
			bool cleared = false;
			try
			{
				this.uploadFileButtonLoad.Enabled = false;
				if (System.IO.File.Exists(UploadFile.textFolder))
				{
					if (metroComboBoxDecimal.SelectedItem.ToString() == "," && metroComboBoxProduct.SelectedItem.ToString() == ",")
					{
						MelsaFen.utils.GardatixMessageBox.GardatixMessageBox.Show((IWin32Window)this, string.Format(TranslateHelper.checkAndTranslate("Ürün ayracı ile fiyat ayracı boş bırakılmamalı veya aynı olmamalıdır"), Array.Empty<object>()), string.Format(TranslateHelper.checkAndTranslate("Uyarı!"), Array.Empty<object>()), MessageBoxButtons.OK, MessageBoxIcon.Exclamation, true);
					}
					else
                    {
						Encoding encoding = Encoding.GetEncoding("iso-8859-9");
						string[] source = System.IO.File.ReadAllLines(UploadFile.textFolder, encoding);
						this.metroProgressBar1.Visible = true;
						this.metroProgressBar1.Minimum = 1;
						this.metroProgressBar1.Maximum = (int)source.Length;
						this.metroProgressBar1.Value = 1;
						this.metroProgressBar1.Step = 1;
						List<MelsaFen.Data.utils.BARCODEDIMENSION> bARCODEDIMENSIONs = new List<MelsaFen.Data.utils.BARCODEDIMENSION>();
						foreach (string str in source.Skip<string>(1))
						{
							string[] strArrays = str.Split(char.Parse(this.metroComboBoxProduct.SelectedItem.ToString().Substring(0, 1)));
							UploadFile.errorLine = str;
                            MelsaFen.utils.Formatter formatter = new MelsaFen.utils.Formatter();
							// int.Parse throws on a blank or non-integer ID column, which sends
							// the row to the catch block with errorLine pointing at it.
							if (int.Parse(strArrays[2].Trim()) > 16)
							{
								Console.WriteLine();
							}
							if (int.Parse(strArrays[3].Trim()) > 127)
							{
								Console.WriteLine();
							}
							if (int.Parse(strArrays[4].Trim()) > 314)
							{
								Console.WriteLine();
							}
							if (int.Parse(strArrays[5].Trim()) > 6)
							{
								Console.WriteLine();
							}
							// Needs at least nine columns, or indexing throws; column 7 is not
							// read. Quantity and buying price are always 0. The name limit is the
							// same as in uploadProduct: more than 99 characters are cut to 98.
							MelsaFen.Data.utils.BARCODEDIMENSION bARCODEDIMENSION = new MelsaFen.Data.utils.BARCODEDIMENSION()
							{
								BARCODE = strArrays[0].ToUpper().Trim(),
								PRODUCTCODE = "0",
								NAME = (strArrays[1].Trim().Length > 99 ? strArrays[1].ToUpper().Trim().Substring(0, 98) : strArrays[1].ToUpper().Trim()),
								CATID = int.Parse(strArrays[2].Trim()),
								SUBCATID = int.Parse(strArrays[3].Trim()),
								BRANDID = int.Parse(strArrays[4].Trim()),
								UNITID = int.Parse(strArrays[5].Trim()),
								QUANTITY = (double)0,
								SALESPRICE = formatter.formatCurrency(strArrays[6].Trim()),
								BUYINGPRICE = (double)0,
								KDV = formatter.formatCurrency(strArrays[8].Trim()),
								YERLI = false,
								CRITICALSTOCK = 10,
								SALESPRICE2 = new double?(),
								SALESPRICE3 = new double?(),
								SALESPRICE4 = new double?(),
								SALESPRICE5 = new double?(),
								DELETED = false
							};
							bARCODEDIMENSIONs.Add(bARCODEDIMENSION);
						}
						// The same three fixed records as in uploadProduct, appended after the
						// file rows.
						MelsaFen.Data.utils.BARCODEDIMENSION bARCODEDIMENSION2 = new MelsaFen.Data.utils.BARCODEDIMENSION()
						{
							BARCODE = "%İ",
							PRODUCTCODE = "0",
							NAME = "İSKONTO",
							CATID = 1,
							SUBCATID = 1,
							BRANDID = 1,
							UNITID = 1,
							QUANTITY = (double)1,
							SALESPRICE = (double)1,
							BUYINGPRICE = (double)1,
							KDV = (double)0,
							YERLI = false,
							CRITICALSTOCK = 10,
							SALESPRICE2 = new double?(),
							SALESPRICE3 = new double?(),
							SALESPRICE4 = new double?(),
							SALESPRICE5 = new double?(),
							DELETED = false
						};
						bARCODEDIMENSIONs.Add(bARCODEDIMENSION2);
						MelsaFen.Data.utils.BARCODEDIMENSION bARCODEDIMENSION3 = new MelsaFen.Data.utils.BARCODEDIMENSION()
						{
							BARCODE = "-İ",
							PRODUCTCODE = "0",
							NAME = "İSKONTO",
							CATID = 1,
							SUBCATID = 1,
							BRANDID = 1,
							UNITID = 1,
							QUANTITY = (double)1,
							SALESPRICE = (double)1,
							BUYINGPRICE = (double)1,
							KDV = (double)0,
							YERLI = false,
							CRITICALSTOCK = 10,
							SALESPRICE2 = new double?(),
							SALESPRICE3 = new double?(),
							SALESPRICE4 = new double?(),
							SALESPRICE5 = new double?(),
							DELETED = false
						};
						bARCODEDIMENSIONs.Add(bARCODEDIMENSION3);
						MelsaFen.Data.utils.BARCODEDIMENSION bARCODEDIMENSION4 = new MelsaFen.Data.utils.BARCODEDIMENSION()
						{
							BARCODE = "%M",
							PRODUCTCODE = "0",
							NAME = "MUHTELİF",
							CATID = 1,
							SUBCATID = 1,
							BRANDID = 1,
							UNITID = 1,
							QUANTITY = (double)1,
							SALESPRICE = (double)1,
							BUYINGPRICE = (double)0,
							KDV = (double)0,
							YERLI = false,
							CRITICALSTOCK = 10,
							SALESPRICE2 = new double?(),
							SALESPRICE3 = new double?(),
							SALESPRICE4 = new double?(),
							SALESPRICE5 = new double?(),
							DELETED = false
						};
						bARCODEDIMENSIONs.Add(bARCODEDIMENSION4);

						// Minus the three fixed records; a file with only a header gives 0 and
						// stops before any snapshot or delete.
						var dosyaUrunSayisi = bARCODEDIMENSIONs.Count - 3;
						if (dosyaUrunSayisi <= 0)
						{
							uploadFileButtonLoad.Enabled = true;
							MelsaFen.utils.GardatixMessageBox.GardatixMessageBox.Show(this, "\n\nDosyada geçerli ürün bulunamadı! Yükleme iptal edildi.", "Uyarı!", MessageBoxButtons.OK, MessageBoxIcon.Warning, true);
							return;
						}

						// Only the count is used here; the list itself is not merged into the new
						// records.
						List<MelsaFen.Data.utils.BARCODEDIMENSION> list = dbo.GetAllProducts(null, null, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, false, false);
						int mevcutSayi = list.Count;

						// Snapshots are taken after the row-count check but before the
						// confirmation dialogs, so a cancelled confirmation still leaves both
						// snapshots in place.
						if (!MelsaFen.utils.DatabaseSafety.TryBackupStockDatabase("UploadCsv2")) {
							uploadFileButtonLoad.Enabled = true;
							MelsaFen.utils.GardatixMessageBox.GardatixMessageBox.Show(this, "\n\nVeritabanı dosyası yedeği alınamadı. Güvenlik için yükleme iptal edildi.", "Hata", MessageBoxButtons.OK, MessageBoxIcon.Error, true);
							return;
						}
						if (!dbo.TryBarcodedimensionTempBackup()) {
							uploadFileButtonLoad.Enabled = true;
							MelsaFen.utils.GardatixMessageBox.GardatixMessageBox.Show(this, "\n\nÜrün yedeği oluşturulamadı. İşlem iptal edildi.", "Hata", MessageBoxButtons.OK, MessageBoxIcon.Error, true);
							return;
						}

						// Güvenlik kontrolü: Dosya ürünlerin yarısından azsa uyar
						if (mevcutSayi > 0 && dosyaUrunSayisi < mevcutSayi / 2)
						{
							// Same integer threshold as in uploadProduct: with 101 existing
							// products, files of 49 rows or fewer get the critical warning.
							DialogResult kritikOnay = MelsaFen.utils.GardatixMessageBox.GardatixMessageBox.Show(this,
								$"\n\n⚠ DİKKAT!\n\nDosyadaki ürün sayısı ({dosyaUrunSayisi}) mevcut ürün sayısının ({mevcutSayi}) yarısından az!\n\nBu işlem mevcut TÜM ürünleri silip dosyadakilerle değiştirecek.\n\nDevam etmek istediğinize emin misiniz?",
								"Kritik Uyarı!",
								MessageBoxButtons.YesNo,
								MessageBoxIcon.Warning,
								true);

							if (kritikOnay != DialogResult.Yes)
							{
								uploadFileButtonLoad.Enabled = true;
								return;
							}
						}
						else if (mevcutSayi > 0)
						{
							DialogResult onay = MelsaFen.utils.GardatixMessageBox.GardatixMessageBox.Show(this,
								$"\n\nMevcut {mevcutSayi} ürün silinecek ve dosyadaki {dosyaUrunSayisi} ürün yüklenecek.\n\nDevam etmek istiyor musunuz?",
								"Onay",
								MessageBoxButtons.YesNo,
								MessageBoxIcon.Question,
								true);

							if (onay != DialogResult.Yes)
							{
								uploadFileButtonLoad.Enabled = true;
								return;
							}
						}

						// Marks the point of no return for the catch block's restore check.
						cleared = true;
						this.dbo.executeQuery("DELETE FROM BARCODEDIMENSION;");
						// Records are inserted exactly as parsed, with their IDs taken from the
						// file.
						this.dbo.uploadBarcode(bARCODEDIMENSIONs);
						this.uploadFileButtonLoad.Enabled = true;
						// The temporary copy is not dropped on this path.
						if (MelsaFen.utils.GardatixMessageBox.GardatixMessageBox.Show((IWin32Window)this, string.Format(TranslateHelper.checkAndTranslate("Ürün yükleme başarılı bir şekilde tamamlanmıştır"), Array.Empty<object>()), string.Format(TranslateHelper.checkAndTranslate("Uyarı!"), Array.Empty<object>()), MessageBoxButtons.OK, MessageBoxIcon.Asterisk, true) == DialogResult.OK)
						{
							base.Close();
						}
						this.uploadSuccessLabel.Text = "✓ Tamamlandı";
						this.uploadSuccessLabel.ForeColor = Color.Green;
						this.uploadSuccessLabel.Visible = true;
					}
				}
				else if (MelsaFen.utils.GardatixMessageBox.GardatixMessageBox.Show((IWin32Window)this, string.Format(TranslateHelper.checkAndTranslate("Geçerli dosyayı seçiniz ve boş olan alanları doldurunuz"), Array.Empty<object>()), string.Format(TranslateHelper.checkAndTranslate("Uyarı!"), Array.Empty<object>()), MessageBoxButtons.OK, MessageBoxIcon.Exclamation, true) == DialogResult.OK)
				{
					this.uploadFileButtonLoad.Enabled = true;
					this.metroProgressBar1.Minimum = 0;
					this.metroProgressBar1.Value = 0;
					this.metroProgressBar1.Step = 0;
				}
			}
			catch (Exception exception1)
			{
				Exception exception = exception1;
				this.uploadFileButtonLoad.Enabled = true;
				// Both conditions are needed: cleared proves the delete ran, and callBack proves
				// there is a copy to restore from.
				if (cleared && callBack()) 
				{
					this.dbo.executeQuery("DELETE FROM BARCODEDIMENSION;");
					this.dbo.executeQuery("insert into BARCODEDIMENSION select * from TEMP_BARCODEDIMENSION;");
					this.dbo.executeQuery("DROP TABLE TEMP_BARCODEDIMENSION;");
					if (MelsaFen.utils.GardatixMessageBox.GardatixMessageBox.Show((IWin32Window)this, string.Format(TranslateHelper.checkAndTranslate("Hata oluştu.Bütün Bilgiler geri yüklendi yüklemek istediğiniz dosyayı düzenleyiniz ve tekrar deneyiniz. Ürün bilgileri:"), Array.Empty<object>()) + UploadFile.errorLine + "\n" + exception.Message, string.Format(TranslateHelper.checkAndTranslate("Uyarı!"), Array.Empty<object>()), MessageBoxButtons.OK, MessageBoxIcon.Hand, true) == DialogResult.OK)
					{
						this.metroProgressBar1.Minimum = 0;
						this.metroProgressBar1.Value = 0;
						this.metroProgressBar1.Step = 0;
					}
				}
                else if (MelsaFen.utils.GardatixMessageBox.GardatixMessageBox.Show((IWin32Window)this, string.Format(TranslateHelper.checkAndTranslate("Hata oluştu.Yüklemek istediğiniz dosyayı düzenleyiniz ve tekrar deneyiniz. Ürün bilgileri:"), Array.Empty<object>()) + UploadFile.errorLine + "\n" + exception.Message, string.Format(TranslateHelper.checkAndTranslate("Uyarı!"), Array.Empty<object>()), MessageBoxButtons.OK, MessageBoxIcon.Hand, true) == DialogResult.OK)
				{
					this.metroProgressBar1.Minimum = 0;
					this.metroProgressBar1.Value = 0;
					this.metroProgressBar1.Step = 0;
				}
				this.uploadSuccessLabel.Text = TranslateHelper.checkAndTranslate("X Tamamlanamadı");
				this.uploadSuccessLabel.ForeColor = Color.Red;
				this.uploadSuccessLabel.Visible = true;
			}
		}
		/// <summary>
		/// Appends brand names from column 1 through AddBrandUpload. There is no delete, no
		/// snapshot and no restore; the separator and file checks are the same as in the product
		/// uploads.
		/// </summary>
		private void uploadBrand()
		{
			try
			{
				this.uploadFileButtonLoad.Enabled = false;
				if (System.IO.File.Exists(UploadFile.textFolder))
				{
					if (metroComboBoxDecimal.SelectedItem.ToString() == "," && metroComboBoxProduct.SelectedItem.ToString() == ",")
					{
						MelsaFen.utils.GardatixMessageBox.GardatixMessageBox.Show((IWin32Window)this, string.Format(TranslateHelper.checkAndTranslate("Ürün ayracı ile fiyat ayracı boş bırakılmamalı veya aynı olmamalıdır"), Array.Empty<object>()), string.Format(TranslateHelper.checkAndTranslate("Uyarı!"), Array.Empty<object>()), MessageBoxButtons.OK, MessageBoxIcon.Exclamation, true);
					}
					else
					{
						Encoding encoding = Encoding.GetEncoding("iso-8859-9");
						string[] source = System.IO.File.ReadAllLines(UploadFile.textFolder, encoding);
						this.metroProgressBar1.Visible = true;
						this.metroProgressBar1.Minimum = 1;
						this.metroProgressBar1.Maximum = (int)source.Length;
						this.metroProgressBar1.Value = 1;
						this.metroProgressBar1.Step = 1;
						List<MelsaFen.Data.utils.BRANDDIMENSION> bRANDDIMENSIONs = new List<MelsaFen.Data.utils.BRANDDIMENSION>();
						foreach (string str in source.Skip<string>(1))
						{
							string[] strArrays = str.Split(char.Parse(this.metroComboBoxProduct.SelectedItem.ToString().Substring(0, 1)));
							// Column 1 must exist. Names longer than 49 characters after trimming
							// are cut to 49 (60 characters give 49), and names are upper-cased.
							MelsaFen.Data.utils.BRANDDIMENSION bRANDDIMENSION = new MelsaFen.Data.utils.BRANDDIMENSION()
							{
								NAME = (strArrays[1].Trim().Length > 49 ? strArrays[1].ToUpper().Trim().Substring(0, 49) : strArrays[1].ToUpper().Trim()),
								DELETED = false
							};
							bRANDDIMENSIONs.Add(bRANDDIMENSION);
						}
						// One bulk call for all rows; the progress bar is set up above but not
						// stepped.
						this.dbo.AddBrandUpload(bRANDDIMENSIONs);
						this.uploadFileButtonLoad.Enabled = true;
						if (MelsaFen.utils.GardatixMessageBox.GardatixMessageBox.Show((IWin32Window)this, string.Format(TranslateHelper.checkAndTranslate("Ürün yükleme başarılı bir şekilde tamamlanmıştır"), Array.Empty<object>()), string.Format(TranslateHelper.checkAndTranslate("Uyarı!"), Array.Empty<object>()), MessageBoxButtons.OK, MessageBoxIcon.Asterisk, true) == DialogResult.OK)
						{
							base.Close();
						}
						this.uploadSuccessLabel.Text = TranslateHelper.checkAndTranslate("Tamamlandı");
						this.uploadSuccessLabel.ForeColor = Color.Green;
						this.uploadSuccessLabel.Visible = true;
					}
				}
				else if (MelsaFen.utils.GardatixMessageBox.GardatixMessageBox.Show((IWin32Window)this, string.Format(TranslateHelper.checkAndTranslate("Geçerli dosyayı seçiniz ve boş olan alanları doldurunuz"), Array.Empty<object>()), string.Format(TranslateHelper.checkAndTranslate("Uyarı!"), Array.Empty<object>()), MessageBoxButtons.OK, MessageBoxIcon.Exclamation, true) == DialogResult.OK)
				{
					this.uploadFileButtonLoad.Enabled = true;
					this.metroProgressBar1.Minimum = 0;
					this.metroProgressBar1.Value = 0;
					this.metroProgressBar1.Step = 0;
				}
			}
			catch (Exception exception1)
			{
				Exception exception = exception1;
				this.uploadFileButtonLoad.Enabled = true;
				// callBack only chooses the wording of the message here; no restore query runs on
				// this path.
				if (callBack()) 
				{
					if (MelsaFen.utils.GardatixMessageBox.GardatixMessageBox.Show((IWin32Window)this, string.Format(TranslateHelper.checkAndTranslate("Hata oluştu.Bütün Bilgiler geri yüklendi yüklemek istediğiniz dosyayı düzenleyiniz ve tekrar deneyiniz. Ürün bilgileri:"), Array.Empty<object>()) + UploadFile.errorLine + "\n" + exception.Message, string.Format(TranslateHelper.checkAndTranslate("Uyarı!"), Array.Empty<object>()), MessageBoxButtons.OK, MessageBoxIcon.Hand, true) == DialogResult.OK)
					{
						this.metroProgressBar1.Minimum = 0;
						this.metroProgressBar1.Value = 0;
						this.metroProgressBar1.Step = 0;
					}
				}
                else if (MelsaFen.utils.GardatixMessageBox.GardatixMessageBox.Show((IWin32Window)this, string.Format(TranslateHelper.checkAndTranslate("Hata oluştu.Yüklemek istediğiniz dosyayı düzenleyiniz ve tekrar deneyiniz. Ürün bilgileri:"), Array.Empty<object>()) + UploadFile.errorLine + "\n" + exception.Message, string.Format(TranslateHelper.checkAndTranslate("Uyarı!"), Array.Empty<object>()), MessageBoxButtons.OK, MessageBoxIcon.Hand, true) == DialogResult.OK)
				{
					this.metroProgressBar1.Minimum = 0;
					this.metroProgressBar1.Value = 0;
					this.metroProgressBar1.Step = 0;
				}
				this.uploadSuccessLabel.Text = TranslateHelper.checkAndTranslate("X Tamamlanamadı");
				this.uploadSuccessLabel.ForeColor = Color.Red;
				this.uploadSuccessLabel.Visible = true;
			}
		}
		/// <summary>
		/// Appends category names from column 1 through UploadCategory, with the same 49-character
		/// limit, checks and error handling as uploadBrand.
		/// </summary>
		private void uploadCat()
		{
			try
			{
				this.uploadFileButtonLoad.Enabled = false;
				if (System.IO.File.Exists(UploadFile.textFolder))
				{
					if (metroComboBoxDecimal.SelectedItem.ToString() == "," && metroComboBoxProduct.SelectedItem.ToString() == ",")
					{
						MelsaFen.utils.GardatixMessageBox.GardatixMessageBox.Show((IWin32Window)this, string.Format(TranslateHelper.checkAndTranslate("Ürün ayracı ile fiyat ayracı boş bırakılmamalı veya aynı olmamalıdır"), Array.Empty<object>()), string.Format(TranslateHelper.checkAndTranslate("Uyarı!"), Array.Empty<object>()), MessageBoxButtons.OK, MessageBoxIcon.Exclamation, true);
					}
					else
					{
						Encoding encoding = Encoding.GetEncoding("iso-8859-9");
						string[] source = System.IO.File.ReadAllLines(UploadFile.textFolder, encoding);
						this.metroProgressBar1.Visible = true;
						this.metroProgressBar1.Minimum = 1;
						this.metroProgressBar1.Maximum = (int)source.Length;
						this.metroProgressBar1.Value = 1;
						this.metroProgressBar1.Step = 1;
						List<MelsaFen.Data.utils.CATDIMENSION> cATDIMENSIONs = new List<MelsaFen.Data.utils.CATDIMENSION>();
						foreach (string str in source.Skip<string>(1))
						{
							string[] strArrays = str.Split(char.Parse(this.metroComboBoxProduct.SelectedItem.ToString().Substring(0, 1)));
							// Column 1 must exist; names longer than 49 characters are cut to 49
							// and upper-cased.
							MelsaFen.Data.utils.CATDIMENSION cATDIMENSION = new MelsaFen.Data.utils.CATDIMENSION()
							{
								NAME = (strArrays[1].Trim().Length > 49 ? strArrays[1].ToUpper().Trim().Substring(0, 49) : strArrays[1].ToUpper().Trim()),
								DELETED = false
							};
							cATDIMENSIONs.Add(cATDIMENSION);
						}
						this.dbo.UploadCategory(cATDIMENSIONs);
						this.uploadFileButtonLoad.Enabled = true;
						if (MelsaFen.utils.GardatixMessageBox.GardatixMessageBox.Show((IWin32Window)this, string.Format(TranslateHelper.checkAndTranslate("Ürün yükleme başarılı bir şekilde tamamlanmıştır"), Array.Empty<object>()), string.Format(TranslateHelper.checkAndTranslate("Uyarı!"), Array.Empty<object>()), MessageBoxButtons.OK, MessageBoxIcon.Asterisk, true) == DialogResult.OK)
						{
							base.Close();
						}
						this.uploadSuccessLabel.Text = "✓ Tamamlandı";
						this.uploadSuccessLabel.ForeColor = Color.Green;
						this.uploadSuccessLabel.Visible = true;
					}
				}
				else if (MelsaFen.utils.GardatixMessageBox.GardatixMessageBox.Show((IWin32Window)this, string.Format(TranslateHelper.checkAndTranslate("Geçerli dosyayı seçiniz ve boş olan alanları doldurunuz"), Array.Empty<object>()), string.Format(TranslateHelper.checkAndTranslate("Uyarı!"), Array.Empty<object>()), MessageBoxButtons.OK, MessageBoxIcon.Exclamation, true) == DialogResult.OK)
				{
					this.uploadFileButtonLoad.Enabled = true;
					this.metroProgressBar1.Minimum = 0;
					this.metroProgressBar1.Value = 0;
					this.metroProgressBar1.Step = 0;
				}
			}
			catch (Exception exception1)
			{
				Exception exception = exception1;
				this.uploadFileButtonLoad.Enabled = true;
				if (callBack()) 
				{
					if (MelsaFen.utils.GardatixMessageBox.GardatixMessageBox.Show((IWin32Window)this, string.Format(TranslateHelper.checkAndTranslate("Hata oluştu.Bütün Bilgiler geri yüklendi yüklemek istediğiniz dosyayı düzenleyiniz ve tekrar deneyiniz. Ürün bilgileri:"), Array.Empty<object>()) + UploadFile.errorLine + "\n" + exception.Message, string.Format(TranslateHelper.checkAndTranslate("Uyarı!"), Array.Empty<object>()), MessageBoxButtons.OK, MessageBoxIcon.Hand, true) == DialogResult.OK)
					{
						this.metroProgressBar1.Minimum = 0;
						this.metroProgressBar1.Value = 0;
						this.metroProgressBar1.Step = 0;
					}
				}
                else if (MelsaFen.utils.GardatixMessageBox.GardatixMessageBox.Show((IWin32Window)this, string.Format(TranslateHelper.checkAndTranslate("Hata oluştu.Yüklemek istediğiniz dosyayı düzenleyiniz ve tekrar deneyiniz. Ürün bilgileri:"), Array.Empty<object>()) + UploadFile.errorLine + "\n" + exception.Message, string.Format(TranslateHelper.checkAndTranslate("Uyarı!"), Array.Empty<object>()), MessageBoxButtons.OK, MessageBoxIcon.Hand, true) == DialogResult.OK)
				{
					this.metroProgressBar1.Minimum = 0;
					this.metroProgressBar1.Value = 0;
					this.metroProgressBar1.Step = 0;
				}
				this.uploadSuccessLabel.Text = TranslateHelper.checkAndTranslate("X Tamamlanamadı");
				this.uploadSuccessLabel.ForeColor = Color.Red;
				this.uploadSuccessLabel.Visible = true;
			}
		}
		/// <summary>
		/// Appends subcategories through UploadSubCat: column 1 is the parent category ID and
		/// column 2 the name. The checks and error handling are the same as in uploadBrand.
		/// </summary>
		private void uploadSubCat()
		{
			try
			{
				this.uploadFileButtonLoad.Enabled = false;
				if (System.IO.File.Exists(UploadFile.textFolder))
				{
					if (metroComboBoxDecimal.SelectedItem.ToString() == "," && metroComboBoxProduct.SelectedItem.ToString() == ",")
					{
						MelsaFen.utils.GardatixMessageBox.GardatixMessageBox.Show((IWin32Window)this, string.Format(TranslateHelper.checkAndTranslate("Ürün ayracı ile fiyat ayracı boş bırakılmamalı veya aynı olmamalıdır"), Array.Empty<object>()), string.Format(TranslateHelper.checkAndTranslate("Uyarı!"), Array.Empty<object>()), MessageBoxButtons.OK, MessageBoxIcon.Exclamation, true);
					}
					else
					{
						Encoding encoding = Encoding.GetEncoding("iso-8859-9");
						string[] source = System.IO.File.ReadAllLines(UploadFile.textFolder, encoding);
						this.metroProgressBar1.Visible = true;
						this.metroProgressBar1.Minimum = 1;
						this.metroProgressBar1.Maximum = (int)source.Length;
						this.metroProgressBar1.Value = 1;
						this.metroProgressBar1.Step = 1;
						List<MelsaFen.Data.utils.SUBCATDIMENSION> sUBCATDIMENSIONs = new List<MelsaFen.Data.utils.SUBCATDIMENSION>();
						foreach (string str in source.Skip<string>(1))
						{
							string[] strArrays = str.Split(char.Parse(this.metroComboBoxProduct.SelectedItem.ToString().Substring(0, 1)));
							// Convert.ToInt32 throws on a non-numeric ID and indexing throws when
							// fewer than three columns exist; both land in the catch block. Names
							// are cut to 49 characters.
							MelsaFen.Data.utils.SUBCATDIMENSION sUBCATDIMENSION = new MelsaFen.Data.utils.SUBCATDIMENSION()
							{
								CATID = Convert.ToInt32(strArrays[1].Trim()),
								NAME = (strArrays[2].Trim().Length > 49 ? strArrays[2].ToUpper().Trim().Substring(0, 49) : strArrays[2].ToUpper().Trim()),
								DELETED = false
							};
							sUBCATDIMENSIONs.Add(sUBCATDIMENSION);
						}
						this.dbo.UploadSubCat(sUBCATDIMENSIONs);
						this.uploadFileButtonLoad.Enabled = true;
						if (MelsaFen.utils.GardatixMessageBox.GardatixMessageBox.Show((IWin32Window)this, string.Format(TranslateHelper.checkAndTranslate("Ürün yükleme başarılı bir şekilde tamamlanmıştır"), Array.Empty<object>()), string.Format(TranslateHelper.checkAndTranslate("Uyarı!"), Array.Empty<object>()), MessageBoxButtons.OK, MessageBoxIcon.Asterisk, true) == DialogResult.OK)
						{
							base.Close();
						}
						this.uploadSuccessLabel.Text = "✓ Tamamlandı";
						this.uploadSuccessLabel.ForeColor = Color.Green;
						this.uploadSuccessLabel.Visible = true;
					}
				}
				else if (MelsaFen.utils.GardatixMessageBox.GardatixMessageBox.Show((IWin32Window)this, string.Format(TranslateHelper.checkAndTranslate("Geçerli dosyayı seçiniz ve boş olan alanları doldurunuz"), Array.Empty<object>()), string.Format(TranslateHelper.checkAndTranslate("Uyarı!"), Array.Empty<object>()), MessageBoxButtons.OK, MessageBoxIcon.Exclamation, true) == DialogResult.OK)
				{
					this.uploadFileButtonLoad.Enabled = true;
					this.metroProgressBar1.Minimum = 0;
					this.metroProgressBar1.Value = 0;
					this.metroProgressBar1.Step = 0;
				}
			}
			catch (Exception exception1)
			{
				Exception exception = exception1;
				this.uploadFileButtonLoad.Enabled = true;
				if (callBack()) 
				{
					if (MelsaFen.utils.GardatixMessageBox.GardatixMessageBox.Show((IWin32Window)this, string.Format(TranslateHelper.checkAndTranslate("Hata oluştu.Bütün Bilgiler geri yüklendi yüklemek istediğiniz dosyayı düzenleyiniz ve tekrar deneyiniz. Ürün bilgileri:"), Array.Empty<object>()) + UploadFile.errorLine + "\n" + exception.Message, string.Format(TranslateHelper.checkAndTranslate("Uyarı!"), Array.Empty<object>()), MessageBoxButtons.OK, MessageBoxIcon.Hand, true) == DialogResult.OK)
					{
						this.metroProgressBar1.Minimum = 0;
						this.metroProgressBar1.Value = 0;
						this.metroProgressBar1.Step = 0;
					}
				}
                else if (MelsaFen.utils.GardatixMessageBox.GardatixMessageBox.Show((IWin32Window)this, string.Format(TranslateHelper.checkAndTranslate("Hata oluştu.Yüklemek istediğiniz dosyayı düzenleyiniz ve tekrar deneyiniz. Ürün bilgileri:"), Array.Empty<object>()) + UploadFile.errorLine + "\n" + exception.Message, string.Format(TranslateHelper.checkAndTranslate("Uyarı!"), Array.Empty<object>()), MessageBoxButtons.OK, MessageBoxIcon.Hand, true) == DialogResult.OK)
				{
					this.metroProgressBar1.Minimum = 0;
					this.metroProgressBar1.Value = 0;
					this.metroProgressBar1.Step = 0;
				}
				this.uploadSuccessLabel.Text = TranslateHelper.checkAndTranslate("X Tamamlanamadı");
				this.uploadSuccessLabel.ForeColor = Color.Red;
				this.uploadSuccessLabel.Visible = true;
			}
		}
		/// <summary>
		/// Dispatches on the short file name shown in the text box. The comparison is exact and
		/// case-sensitive, so "barcodedimension.csv" falls through to uploadProduct.
		/// </summary>
		private void uploadFileButtonLoad_Click(object sender, EventArgs e)
		{
			if (this.uploadFileTextBox.Text == "BRANDDIMENSION.csv")
			{
				this.uploadBrand();
				return;
			}
			if (this.uploadFileTextBox.Text == "CATDIMENSION.csv")
			{
				this.uploadCat();
				return;
			}
			if (this.uploadFileTextBox.Text == "SUBCATDIMENSION.csv")
			{
				this.uploadSubCat();
				return;
			}
			if (this.uploadFileTextBox.Text == "BARCODEDIMENSION.csv")
			{
				this.uploadProduct2();
				return;
			}
			// Any other name, including an empty text box, runs the generic product upload against
			// textFolder.
			this.uploadProduct();
		}
		/// <summary>
		/// Lets the user pick a file, shows its header and up to four data lines, and for generic
		/// product files counts rows whose quantity or price columns do not parse. The result is
		/// shown on uploadFileCheckLabel. A successful check locks both separator combos so that
		/// the upload uses the same separators.
		/// </summary>
		private void productControl()
		{
			// Count of data lines processed so far, used in the catch message. Declared outside
			// the try so the catch can read it.
			int num = 0;
			try
			{
				// Compares only the first characters. When both are ",", focus moves to the field
				// separator combo and no dialog opens.
				if (this.metroComboBoxProduct.SelectedItem.ToString().Substring(0, 1) == "," && this.metroComboBoxDecimal.SelectedItem.ToString().Substring(0, 1) == ",")
				{
					this.metroComboBoxProduct.Focus();
				}
				else
				{
					// FilterIndex is 1-based, so 2 preselects the CSV filter; the dialog starts on
					// the desktop.
					OpenFileDialog openFileDialog = new OpenFileDialog()
					{
						InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop),
						Filter = "TXT Dosyası |*.txt| CSV Dosyası|*.csv",
						FilterIndex = 2,
						Title = TranslateHelper.checkAndTranslate("Dosyası Seçiniz..")
					};
					if (openFileDialog.ShowDialog() == DialogResult.OK)
					{
						// The full path goes to the static field for the upload methods, and the
						// short name goes to the text box for the dispatch in
						// uploadFileButtonLoad_Click.
						UploadFile.textFolder = openFileDialog.FileName;
						string safeFileName = openFileDialog.SafeFileName;
						this.uploadFileTextBox.Text = safeFileName;
						Encoding encoding = Encoding.GetEncoding("iso-8859-9");
						string[] source = System.IO.File.ReadAllLines(UploadFile.textFolder, encoding);
						this.uploadFileListView.Clear();
						// Preview size is at most five lines, header included.
						int num1 = (source.Length > 5 ? 5 : (int)source.Length);
						int num2 = 0;
						this.progressBar1.Visible = true;
						this.progressBar1.Minimum = 1;
						this.progressBar1.Maximum = (int)source.Length;
						this.progressBar1.Value = 1;
						this.progressBar1.Step = 1;
						int num3 = 0;
						// First() throws on an empty file, so an empty file is reported through
						// the catch block.
						string str = source.First<string>();
						this.uploadFileListView.Items.Add(str);
						foreach (string str1 in source.Skip<string>(1))
						{
							// Counted before any parsing, so when a line throws, num is its
							// position among the data lines.
							num++;
							UploadFile.errorLine = str1;
							this.progressBar1.PerformStep();
							string[] strArrays = str1.Split(char.Parse(this.metroComboBoxProduct.SelectedItem.ToString().Substring(0, 1)));
							// With num1 = 5, data lines are added while num2 is 0 to 3, so four
							// rows follow the header. A three-line file gives num1 = 3 and two
							// data rows.
							if (num1 > num2 + 1)
							{
								this.uploadFileListView.Items.Add(str1);
							}
							num2++;
							// Only generic product files are validated; the four known table files
							// are only previewed.
							if (this.uploadFileTextBox.Text != "BARCODEDIMENSION.csv" && this.uploadFileTextBox.Text != "BRANDDIMENSION.csv" && this.uploadFileTextBox.Text != "CATDIMENSION.csv" && this.uploadFileTextBox.Text != "SUBCATDIMENSION.csv")
							{
                                MelsaFen.utils.Formatter formatter = new MelsaFen.utils.Formatter();
								// An empty column becomes "0", which parses. A line with fewer
								// than five columns throws here on strArrays[4] and is reported by
								// the catch block.
								object obj = (strArrays[2] == "" ? "0" : strArrays[2]);
								object obj2 = (strArrays[3] == "" ? "0" : strArrays[3]);
								object obj3 = (strArrays[4] == "" ? "0" : strArrays[4]);
								float num4 = 0;
								// Short-circuit || counts rows, not cells: a row with bad quantity
								// and bad sales price adds 1. Parsing uses the current culture.
								if (float.TryParse((string)obj, out num4) == false || float.TryParse((string)obj2, out num4) == false || float.TryParse((string)obj3, out num4) == false)
								{
									num3++;
								}
								// Requires exactly five columns. More than five stops the scan
								// with a message giving the data-line number; num2 has already
								// been incremented, so the third data line reports 3.
								if (strArrays.Length > 5 || strArrays.Length < 5)
								{
									this.uploadFileCheckLabel.Text = TranslateHelper.checkAndTranslate("X Ürün Listesi Kontrolü Başarısız");
									this.uploadFileCheckLabel.ForeColor = Color.Red;
									this.uploadFileCheckLabel.Visible = true;
									MelsaFen.utils.GardatixMessageBox.GardatixMessageBox.Show((IWin32Window)this, string.Format(TranslateHelper.checkAndTranslate("Ürün ayracı ile fiyat ayracı aynı olmamalıdır veya sütun sayısı eşleşmeyen ürün var.{0}. satır"), num2), string.Format(TranslateHelper.checkAndTranslate("Uyarı!"), Array.Empty<object>()), MessageBoxButtons.OK, MessageBoxIcon.Exclamation, true);
									break;
								}
							}
						}
						// The verdict below uses only num3, the count of rows with unparseable
						// numbers.
						if (num3 <= 0)
						{
							this.uploadFileCheckLabel.Text = TranslateHelper.checkAndTranslate("Ürün Listesi Kontrolü Başarılı");
							this.uploadFileCheckLabel.ForeColor = Color.Green;
							this.uploadFileCheckLabel.Visible = true;
							this.metroComboBoxProduct.Enabled = false;
							this.metroComboBoxDecimal.Enabled = false;
						}
						else if (MelsaFen.utils.GardatixMessageBox.GardatixMessageBox.Show((IWin32Window)this, num3.ToString() + string.Format(TranslateHelper.checkAndTranslate("tane ürün arasında miktar, alış fiyatı veya satış fiyatı ile ilgili sorun var. Bu Şekilde devam ederseniz bu ürünlerin bilgileri 0 olarak kaydedilecektir. Devam etmek istiyor musunuz?"), Array.Empty<object>()), string.Format(TranslateHelper.checkAndTranslate("Uyarı!"), Array.Empty<object>()), MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, true) == DialogResult.Yes)
						{
							// The user accepts that bad values will be stored as 0; the check is
							// marked as passed and the separators are locked.
							this.uploadFileCheckLabel.Text = TranslateHelper.checkAndTranslate("Ürün Listesi Kontrolü Başarılı");
							this.uploadFileCheckLabel.ForeColor = Color.Green;
							this.uploadFileCheckLabel.Visible = true;
							this.metroComboBoxProduct.Enabled = false;
							this.metroComboBoxDecimal.Enabled = false;
						}
						else
						{
							// Declined: the shown name is cleared so the user picks again, while
							// textFolder keeps the old path.
							this.uploadFileCheckLabel.Text = TranslateHelper.checkAndTranslate("Ürün Listesi Kontrolü İptal Edildi");
							this.uploadFileCheckLabel.ForeColor = Color.Red;
							this.uploadFileCheckLabel.Visible = true;
							openFileDialog.Reset();
							this.uploadFileTextBox.Text = "";
							this.progressBar1.Value = 1;
							this.progressBar1.Step = 1;
						}
					}
				}
			}
			catch (Exception exception)
			{
				Exception exception1 = exception;
				MelsaFen.utils.GardatixMessageBox.GardatixMessageBox.Show((IWin32Window)this, string.Format(TranslateHelper.checkAndTranslate("Ürün Doğrulama Başarısız. {0}.satırı düzenleyin ve tekrar deneyin. Ürün bilgileri:"), num + 1) + UploadFile.errorLine + "\n" + exception1.Message, string.Format(TranslateHelper.checkAndTranslate("Uyarı!"), Array.Empty<object>()), MessageBoxButtons.OK, MessageBoxIcon.Hand, true);
			}
		}
		/// <summary>
		/// Runs the file selection and validation in productControl.
		/// </summary>
		private void uploadButton_Click(object sender, EventArgs e)
		{
			this.productControl();
		}
		/// <summary>
		/// Disposes designer components when there are any, then lets the base form release its
		/// controls.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}
        /// <summary>
        /// Designer-generated layout. It creates the controls, applies sizes, positions and texts
        /// from the form's resources, fills both separator combos from resource strings, and wires
        /// uploadFileButtonLoad, uploadButton, metroSalesButton and Load to their handlers.
        /// </summary>
        private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MelsaFen.Component.UploadFile.UploadFile));
			this.uploadFileButtonLoad = new MetroFramework.Controls.MetroButton();
			this.uploadButton = new MetroFramework.Controls.MetroButton();
			this.uploadFileTextBox = new MetroFramework.Controls.MetroTextBox();
			this.uploadFileListView = new System.Windows.Forms.ListView();
			this.uploadSuccessLabel = new MetroFramework.Controls.MetroLabel();
			this.metroComboBoxProduct = new MetroFramework.Controls.MetroComboBox();
            this.metroComboBoxDecimal = new MetroFramework.Controls.MetroComboBox();
			this.uploadFileCheckLabel = new MetroFramework.Controls.MetroLabel();
			this.progressBar1 = new System.Windows.Forms.ProgressBar();
			this.metroSalesButton = new MetroFramework.Controls.MetroButton();
			this.metroProgressBar1 = new System.Windows.Forms.ProgressBar();
			this.SuspendLayout();
			// 
			// uploadFileButtonLoad
			// 
			resources.ApplyResources(this.uploadFileButtonLoad, "uploadFileButtonLoad");
			this.uploadFileButtonLoad.Name = "uploadFileButtonLoad";
			this.uploadFileButtonLoad.UseSelectable = true;
			this.uploadFileButtonLoad.Click += new System.EventHandler(this.uploadFileButtonLoad_Click);
			// 
			// uploadButton
			// 
			this.uploadButton.DisplayFocus = true;
			resources.ApplyResources(this.uploadButton, "uploadButton");
			this.uploadButton.Name = "uploadButton";
			this.uploadButton.Style = MetroFramework.MetroColorStyle.Blue;
			this.uploadButton.Theme = MetroFramework.MetroThemeStyle.Light;
			this.uploadButton.UseSelectable = true;
			this.uploadButton.Click += new System.EventHandler(this.uploadButton_Click);
			// 
			// uploadFileTextBox
			// 
			this.uploadFileTextBox.CustomButton.Image = ((System.Drawing.Image)(resources.GetObject("resource.Image")));
			this.uploadFileTextBox.CustomButton.Location = ((System.Drawing.Point)(resources.GetObject("resource.Location")));
			this.uploadFileTextBox.CustomButton.Name = "";
			this.uploadFileTextBox.CustomButton.Size = ((System.Drawing.Size)(resources.GetObject("resource.Size")));
			this.uploadFileTextBox.CustomButton.Style = MetroFramework.MetroColorStyle.Blue;
			this.uploadFileTextBox.CustomButton.TabIndex = ((int)(resources.GetObject("resource.TabIndex")));
			this.uploadFileTextBox.CustomButton.Theme = MetroFramework.MetroThemeStyle.Light;
			this.uploadFileTextBox.CustomButton.UseSelectable = true;
			this.uploadFileTextBox.CustomButton.Visible = ((bool)(resources.GetObject("resource.Visible")));
			resources.ApplyResources(this.uploadFileTextBox, "uploadFileTextBox");
			this.uploadFileTextBox.FontSize = MetroFramework.MetroTextBoxSize.Medium;
			this.uploadFileTextBox.Lines = new string[0];
			this.uploadFileTextBox.MaxLength = 20;
			this.uploadFileTextBox.Name = "uploadFileTextBox";
			this.uploadFileTextBox.PasswordChar = '\0';
			this.uploadFileTextBox.ScrollBars = System.Windows.Forms.ScrollBars.None;
			this.uploadFileTextBox.SelectedText = "";
			this.uploadFileTextBox.SelectionLength = 0;
			this.uploadFileTextBox.SelectionStart = 0;
			this.uploadFileTextBox.UseSelectable = true;
			this.uploadFileTextBox.WaterMark = "Dosya Seçiniz...";
			this.uploadFileTextBox.WaterMarkColor = System.Drawing.Color.FromArgb(((int)(((byte)(109)))), ((int)(((byte)(109)))), ((int)(((byte)(109)))));
			this.uploadFileTextBox.WaterMarkFont = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Pixel);
			// 
			// uploadFileListView
			// 
			resources.ApplyResources(this.uploadFileListView, "uploadFileListView");
			this.uploadFileListView.GridLines = true;
			this.uploadFileListView.HideSelection = false;
			this.uploadFileListView.Name = "uploadFileListView";
			this.uploadFileListView.UseCompatibleStateImageBehavior = false;
			this.uploadFileListView.View = System.Windows.Forms.View.List;
			// 
			// uploadSuccessLabel
			// 
			resources.ApplyResources(this.uploadSuccessLabel, "uploadSuccessLabel");
			this.uploadSuccessLabel.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(192)))), ((int)(((byte)(0)))));
			this.uploadSuccessLabel.Name = "uploadSuccessLabel";
			this.uploadSuccessLabel.UseCustomForeColor = true;
			// 
			// metroComboBoxProduct
			// 
			this.metroComboBoxProduct.FormattingEnabled = true;
			resources.ApplyResources(this.metroComboBoxProduct, "metroComboBoxProduct");
			this.metroComboBoxProduct.Items.AddRange(new object[] {
            resources.GetString("metroComboBoxProduct.Items"),
            resources.GetString("metroComboBoxProduct.Items1"),
            resources.GetString("metroComboBoxProduct.Items2")});
			this.metroComboBoxProduct.Name = "metroComboBoxProduct";
			this.metroComboBoxProduct.PromptText = "Ürün Ayracı Seç";
			this.metroComboBoxProduct.UseSelectable = true;
			// 
			// metroComboBoxDecimal
			// 
			this.metroComboBoxDecimal.FormattingEnabled = true;
			resources.ApplyResources(this.metroComboBoxDecimal, "metroComboBoxDecimal");
			this.metroComboBoxDecimal.Items.AddRange(new object[] {
            resources.GetString("metroComboBoxDecimal.Items"),
            resources.GetString("metroComboBoxDecimal.Items1")});
			this.metroComboBoxDecimal.Name = "metroComboBoxDecimal";
			this.metroComboBoxDecimal.PromptText = "Ondalık Ayracını Seç";
			this.metroComboBoxDecimal.UseSelectable = true;
			// 
			// uploadFileCheckLabel
			// 
			resources.ApplyResources(this.uploadFileCheckLabel, "uploadFileCheckLabel");
			this.uploadFileCheckLabel.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(192)))), ((int)(((byte)(0)))));
			this.uploadFileCheckLabel.Name = "uploadFileCheckLabel";
			this.uploadFileCheckLabel.UseCustomForeColor = true;
			// 
			// progressBar1
			// 
			resources.ApplyResources(this.progressBar1, "progressBar1");
			this.progressBar1.Name = "progressBar1";
			// 
			// metroSalesButton
			// 
			this.metroSalesButton.BackColor = System.Drawing.Color.Brown;
			this.metroSalesButton.DisplayFocus = true;
			resources.ApplyResources(this.metroSalesButton, "metroSalesButton");
			this.metroSalesButton.Name = "metroSalesButton";
			this.metroSalesButton.Style = MetroFramework.MetroColorStyle.White;
			this.metroSalesButton.Theme = MetroFramework.MetroThemeStyle.Light;
			this.metroSalesButton.UseCustomBackColor = true;
			this.metroSalesButton.UseSelectable = true;
			this.metroSalesButton.UseStyleColors = true;
			this.metroSalesButton.Click += new System.EventHandler(this.metroSalesButton_Click);
			// 
			// metroProgressBar1
			// 
			resources.ApplyResources(this.metroProgressBar1, "metroProgressBar1");
			this.metroProgressBar1.Name = "metroProgressBar1";
			// 
			// UploadFile
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.metroProgressBar1);
			this.Controls.Add(this.metroSalesButton);
			this.Controls.Add(this.progressBar1);
			this.Controls.Add(this.uploadFileCheckLabel);
			this.Controls.Add(this.metroComboBoxDecimal);
			this.Controls.Add(this.metroComboBoxProduct);
			this.Controls.Add(this.uploadSuccessLabel);
			this.Controls.Add(this.uploadFileListView);
			this.Controls.Add(this.uploadFileButtonLoad);
			this.Controls.Add(this.uploadButton);
			this.Controls.Add(this.uploadFileTextBox);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Movable = false;
			this.Name = "UploadFile";
			this.Resizable = false;
			this.Load += new System.EventHandler(this.UploadFile1_Load);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		/// <summary>
		/// Only shows an information message; this screen runs no sales or account operations.
		/// </summary>
		private void metroSalesButton_Click(object sender, EventArgs e)
		{
			MelsaFen.utils.GardatixMessageBox.GardatixMessageBox.Show(this, "Mağaza verilerinin korunması için bu ekrandan toplu satış / cari temizleme kapatıldı.\n\nGerekirse yedekli ve kontrollü işlem için destek hattını kullanın.", "Bilgi", MessageBoxButtons.OK, MessageBoxIcon.Information, true);
		}
	}
}
