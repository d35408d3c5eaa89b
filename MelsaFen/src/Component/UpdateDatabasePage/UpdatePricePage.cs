/*
 * Loads the current company's updatable product list on a BackgroundWorker when the form opens,
 * lists each distinct category id in the checklist, and enables the update tile only after that
 * download succeeds. The downloaded rows are kept in blist, which the click handler later reads.
 * On a confirmed click, each checked category's local products are joined by barcode with the
 * downloaded rows. Rows whose server sales price is higher and newer are written back with their
 * buying price, and a history row is inserted for each change.
 */
#define TRACE
using System;
using System.Windows.Forms;
using MetroFramework.Forms;
using System.Collections.Generic;
using System.Linq;
using MelsaFen.utils;
using MelsaFen.Data.utils;
using MelsaFen.Model.Api;
using MetroFramework.Controls;
using System.Drawing;
using System.ComponentModel;
using MelsaFen.Model.Api.Request;
using MelsaFen.Business;
using Newtonsoft.Json;
using System.Windows;
using MelsaFen.Model.Api.Response;
using GardatixMessageBox = MelsaFen.utils.GardatixMessageBox;

namespace MelsaFen.Component.UpdateDatabasePage
{
    public partial class UpdatePricePage : MetroForm
    {
        DBOperations dBOperations = new DBOperations();
        /// <summary>
        /// Filled once by downloadProductList with every downloaded row, across all categories; the
        /// update queries filter it by the checked category.
        /// </summary>
        List<GetUpdateProductListResponse> blist = new List<GetUpdateProductListResponse>();
        List<GetUpdateProductListResponse> blist2 = new List<GetUpdateProductListResponse>();
        /// <summary>
        /// Holds the message of the exception caught by a failed download.
        /// </summary>
        string exMessage;


        public UpdatePricePage()
        {
            InitializeComponent();
            PageConfigurationHelper.SetDefaultConfigs(this);
        }

        private void UpdatePricePage_Load(object sender, EventArgs e)
        {
            TranslateHelper.Translate(this.Controls);

            BackgroundWorker bg = new BackgroundWorker();
            bg.DoWork += new DoWorkEventHandler(bg_DoWork2);
            bg.RunWorkerAsync();
        }

        bool downloadProductList()
        {
            try
            {
                // If no company exists, FirstOrDefault yields null and reading ID throws, which
                // the catch below turns into a false result.
                List<GetUpdateProductListResponse> productList = UpdateDatabaseHelper.GetUpdateProducts(dBOperations.GetAllCompany().FirstOrDefault().ID);
                // Grouping by CATID gives one checklist entry per distinct category. The list box
                // is Sorted, so entries order as strings, e.g. "10" before "9".
                foreach (var categories in
                    from PRODUCT in productList
                    group PRODUCT by PRODUCT.CATID)
                {
                    // The loop runs on the BackgroundWorker thread, so the add is marshalled to
                    // the UI thread with Invoke, like the label changes below use BeginInvoke.
                    string categoryKey = categories.Key.ToString();
                    this.Invoke((MethodInvoker)delegate ()
                    {
                        checkedListBox1.Items.Add(categoryKey, CheckState.Unchecked);
                    });
                }
                // Rows are copied only after every category entry has been added.
                foreach (var item in productList)
                {
                    blist.Add(item);
                }
                return true;
            }
            catch (Exception je)
            {
                exMessage = je.Message;
                return false;
            }
        }

        private void bg_DoWork2(object sender, DoWorkEventArgs e)
        {
            // On failure the update tile keeps the disabled state set in the designer, so no
            // update can run without downloaded data.
            if (downloadProductList())
            {
                this.BeginInvoke((MethodInvoker)delegate ()
                {
                    downloadProductControlLabel.Visible = false;
                    updateProductsButton.Enabled = true;
                });
            }
            else
            {
                this.BeginInvoke((MethodInvoker)delegate ()
                {
                    downloadProductControlLabel.Text = TranslateHelper.checkAndTranslate("Kategoriler yüklenemedi");
                    downloadProductControlLabel.ForeColor = Color.Red;
                    downloadProductControlLabel.Visible = true;
                });
            }
        }


        private void metroButtonClear_Click(object sender, EventArgs e)
        {
            // Unchecking the "all" box fires CheckedChanged, which clears the items again; the
            // result is the same.
            allChecked(false);
            CheckBoxAllCategory.Checked = false;
        }
        private void allChecked(Boolean ch)
        {
            for (int i = 0; i < checkedListBox1.Items.Count; i++)
            {
                checkedListBox1.SetItemChecked(i, (ch) ? true : false);
            }
        }
        /// <summary>
        /// Applies the box's state to every item, so unchecking it also clears items that were
        /// checked one by one.
        /// </summary>
        private void CheckBoxAllCategory_CheckedChanged(object sender, EventArgs e)
        {
            allChecked(CheckBoxAllCategory.Checked);
        }

        private void categoryAdd(string catId)
        {
            dBOperations.GetAllCategories();

            foreach (GetUpdateProductListResponse item in blist)
            {

            }
        }

        private void btnCancel1_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void updateProductsButton_Click(object sender, EventArgs e)
        {
            Logger.Info("Update products from server on updatepricepage", "Onclick updateProductsButton");

            // Running total of matched barcodes across all checked categories, shown in the final
            // message and label.
            int count = 0;

            downloadProductControlLabel.Visible = true;
            downloadProductControlLabel.ForeColor = Color.Black;
            downloadProductControlLabel.Text = TranslateHelper.checkAndTranslate("Ürünler Güncelleniyor...");
            // The busy label and the disabled tile are set before asking; both the No branch and
            // the catch restore the tile.
            updateProductsButton.Enabled = false;

            if (GardatixMessageBox.GardatixMessageBox.Show(this, string.Format(TranslateHelper.checkAndTranslate("Ürünlerin fiyatlarını güncellemek istiyor musunuz?")), string.Format(TranslateHelper.checkAndTranslate("Uyarı!")), MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation) == DialogResult.Yes)
            {
                try
                {
                    // Local products are read once and reused for every checked category.
                    List<BARCODEDIMENSION> barcodeDimensionList = dBOperations.GetAllProducts();
                    blist2.Clear();

                    for (int i = 0; i < checkedListBox1.CheckedItems.Count; i++)
                    {
                        Logger.Info("Select category from server on updatepricepage", checkedListBox1.CheckedItems[i].ToString());

                        // Example: a local barcode at 10.00 last updated yesterday, with a server
                        // row at 12.50 updated today, is written as 12.50 along with the server
                        // buying price. A server price of 9.00 is skipped, because only increases
                        // pass. A null local date counts as older than any server date.
                        IEnumerable<BARCODEDIMENSION> results =
                                     from c in barcodeDimensionList
                                     join PRODUCT in blist on c.BARCODE equals PRODUCT.BARCODE
                                     where checkedListBox1.CheckedItems[i].ToString() == PRODUCT.CATID && c != null && PRODUCT.SALESPRICE > c.SALESPRICE && (PRODUCT.UPDATEDDATE > c.UPDATEDDATE || c.UPDATEDDATE == null)
                                     select new BARCODEDIMENSION
                                     {
                                         BARCODE = c.BARCODE,
                                         SALESPRICE = PRODUCT.SALESPRICE,
                                         BUYINGPRICE = PRODUCT.BUYINGPRICE
                                     };
                        
                        // Writes happen per category, so if a later category throws, the writes
                        // for earlier categories have already been made.
                        dBOperations.UpdateBarcodeDimensionEntity(results.ToList());

                        // One timestamp is shared by every history row of this category's batch.
                        DateTime now = DateTime.Now;

                        // Uses the same join and filter as the update query, so the history rows
                        // record the same barcodes, with the old local price and the new server
                        // price.
                        IEnumerable<BARCODEVALUEHISTORY> todayHistoryList =
                                     from c in barcodeDimensionList
                                     join PRODUCT in blist on c.BARCODE equals PRODUCT.BARCODE
                                     where checkedListBox1.CheckedItems[i].ToString() == PRODUCT.CATID && c != null && PRODUCT.SALESPRICE > c.SALESPRICE && (PRODUCT.UPDATEDDATE > c.UPDATEDDATE || c.UPDATEDDATE == null)
                                     select new BARCODEVALUEHISTORY
                                     {
                                         BARCODE = c.BARCODE,
                                         DATE = now,
                                         TYPE = 13,
                                         OLDVALUE = c.SALESPRICE,
                                         NEWVALUE = PRODUCT.SALESPRICE,
                                         USERID = DBOperations.activeUser
                                     };
                        dBOperations.BarcodeValueHistoryBulkInsert(todayHistoryList.ToList());

                        // The query is run again here to count this category's matches toward the
                        // total.
                        if (results != null)
                            count += results.Count();
                    }

                    GardatixMessageBox.GardatixMessageBox.Show(this, count.ToString() + string.Format(TranslateHelper.checkAndTranslate("ürün güncellendi.")), string.Format(TranslateHelper.checkAndTranslate("Bilgi!")), MessageBoxButtons.OK, MessageBoxIcon.Information);
                    downloadProductControlLabel.Text = count.ToString() + string.Format(TranslateHelper.checkAndTranslate("ürün güncellendi."));
                    downloadProductControlLabel.Visible = true;
                    updateProductsButton.Enabled = true;
                }
                catch (Exception t)
                {
                    Logger.Error("Error update products from server on updatepricepage", t.Message.ToString());

                    downloadProductControlLabel.Visible = false;
                    updateProductsButton.Enabled = true;

                    // After the error message is acknowledged with OK, the form closes.
                    if (GardatixMessageBox.GardatixMessageBox.Show(this, string.Format(TranslateHelper.checkAndTranslate("Hata oluştu. Fiyat güncelleme işlemini tekrar deneyiniz.")) + t.Message, string.Format(TranslateHelper.checkAndTranslate("Uyarı!")), MessageBoxButtons.OK, MessageBoxIcon.Error) == DialogResult.OK)
                    {
                        this.Close();
                    }
                }
            }
            else
            {
                // Declining leaves the data untouched and restores the state from before the
                // click.
                downloadProductControlLabel.Visible = false;
                updateProductsButton.Enabled = true;
            }
        }
    }
}
