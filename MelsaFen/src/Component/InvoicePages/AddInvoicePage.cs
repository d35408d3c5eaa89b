/*
 * Builds a purchase or return invoice on one form, either new or loaded for editing, and saves it
 * with its lines. Products are scanned by barcode, edited in a dialog and appended to salesGrid,
 * whose cell strings carry every price, quantity, discount and VAT figure. The running fields
 * total, discount, kdv and totalQuantity are kept in step with the rows: addProductToSalesGrid
 * adds to them, while RecalculateTotals and UpdateGridPrices rebuild them from the cells. Saving
 * runs the three validators in order, writes or updates the header, then writes each grid row and
 * its stock and price changes. Closing hands control back to the calling form, or else opens the
 * invoice list window.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using MetroFramework.Forms;
using MetroFramework.Controls;
using MessageBox = MelsaFen.utils.GardatixMessageBox.GardatixMessageBox;
using MelsaFen.Data.utils;
using MelsaFen.utils;
using MelsaFen.Business;
using MelsaFen.Component.GeneralPages;
using MelsaFen.Component.SaleOnCreditPages;
using MelsaFen.Properties;

namespace MelsaFen.Component.InvoicePages
{
    public class AddInvoicePage : MetroForm
    {
        /// <summary>
        /// Account chosen in the owner picker or loaded with an edited invoice; every header write
        /// and duplicate check uses it.
        /// </summary>
        private int companyId;
        /// <summary>
        /// 0 is a plain invoice with no waybill fields; 1 requires a waybill number and date. Any
        /// other value leaves the header unwritten and invoiceId at -1.
        /// </summary>
        private int invoiceType;
        /// <summary>
        /// Running sum of row net amounts (quantity times price, less discount), before VAT; the
        /// grand total label shows this plus kdv.
        /// </summary>
        private double total;
        private double discount;
        private double kdv;
        /// <summary>
        /// Summed as stored: grams for gram rows added through the dialog, but kilograms for rows
        /// loaded or recalculated from cell 3.
        /// </summary>
        private double totalQuantity;
        /// <summary>
        /// Row counter for the "#" column; it only grows, so deleting or replacing rows leaves gaps
        /// in the numbering.
        /// </summary>
        private int index;
        /// <summary>
        /// Unit records from dbo.GetKG and dbo.GetBarcodeScales; a product in either unit is
        /// handled as a gram product.
        /// </summary>
        private UNITDIMENSION food;
        private UNITDIMENSION food2;
        private bool isGramProduct;
        /// <summary>
        /// 0 means a new invoice; a positive id switches the page into edit mode on load and on
        /// save.
        /// </summary>
        private int _invoiceId;
        /// <summary>
        /// Form to show again when this page closes; when it is null or disposed, a new invoice
        /// window opens instead.
        /// </summary>
        private readonly Form _returnToWinForms;

        private System.ComponentModel.IContainer components;
        private MetroTile createInvButton;
        private MetroTextBox ownerTextbox;
        private GroupBox groupBox1;
        private MetroButton addBarcodeButton;
        private Label label3;
        private MetroLabel metroLabel4;
        private MetroTextBox barcodeTextBox;
        private MetroLabel metroLabel3;
        private DateTimePicker dateTimePicker;
        private MetroLabel metroLabel2;
        private MetroLabel metroLabel1;
        private MetroTextBox invoiceNoTextBox;
        private DateTimePicker dateTimePicker1;
        private MetroLabel metroLabel6;
        private MetroLabel metroLabel5;
        private MetroTextBox serialNoTextBox;
        private MetroLabel metroLabel7;
        private MetroTextBox waybillNoTextBox;
        private FlowLayoutPanel rightInputsFlowPanel;
        private MetroPanel metroPanel1;
        private MetroPanel waybillPanel;
        private MetroLabel metroLabel9;
        private Panel panel1;
        private Label label1;
        private Label label8;
        private Label totalDiscountLabel;
        private Label label9;
        private Label label6;
        private Label totalKdvLabel;
        private Label totalQuantityLabel;
        private Label label5;
        private Label label2;
        private Label label4;
        private Label totalBalanceLabel;
        private Label label7;
        private Label label10;
        private Label generalTotalLabel;
        private DataGridViewTextBoxColumn TUTAR;
        private DataGridViewTextBoxColumn SALESPRICE;
        private DataGridViewTextBoxColumn BUYINGPRICE;
        private DataGridViewTextBoxColumn TIMESTAMP;
        private DataGridViewTextBoxColumn KDV2;
        private DataGridViewTextBoxColumn DISCOUNT2;
        private DataGridViewTextBoxColumn UNIT;
        private DataGridViewTextBoxColumn QUANTITY;
        private DataGridViewTextBoxColumn NAME;
        private DataGridViewTextBoxColumn BARCODE;
        private DataGridViewTextBoxColumn NO;
        private MetroGrid salesGrid;

        private DBOperations dbo = new DBOperations();
        private Cart cart = new Cart();
        private CustomBarcodedimension product = new CustomBarcodedimension();
        private Formatter f = new Formatter();
        /// <summary>
        /// Account TYPE of the owner; 2 makes some row amounts use the buying price instead of the
        /// current sale price.
        /// </summary>
        private int ownerType = 1;

        /// <summary>
        /// invoiceType picks the layout in Load, invoiceId &gt; 0 loads an invoice for editing, and
        /// returnToWinForms is reshown on close.
        /// </summary>
        public AddInvoicePage(int invoiceType, int invoiceId = 0, Form returnToWinForms = null)
        {
            InitializeComponent();
            PageConfigurationHelper.SetDefaultConfigs(this, true, true);
            // For Arabic the four currency image labels are hidden and the two header panels are
            // mirrored right to left.
            if (TranslateHelper.choosenLanguage == "AR")
            {
                label1.Visible = false;
                label5.Visible = false;
                label7.Visible = false;
                label9.Visible = false;
                PageConfigurationHelper.RightToLeftLayoutPanel(metroPanel1);
                PageConfigurationHelper.RightToLeftLayoutPanel(waybillPanel);
            }
            // Fills the primary screen's working area; KeyPreview lets AddInvoicePage_KeyDown see
            // Esc, F1 and Enter before the focused control does.
            Bounds = Screen.PrimaryScreen.WorkingArea;
            KeyPreview = true;
            this.invoiceType = invoiceType;
            _invoiceId = invoiceId;
            _returnToWinForms = returnToWinForms;
        }

        /// <summary>
        /// Lets through letters, digits and control keys; every other character is dropped by
        /// marking the key handled.
        /// </summary>
        private void invoiceNoTextBox_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (!char.IsControl(e.KeyChar) && !char.IsDigit(e.KeyChar) && !char.IsLetter(e.KeyChar) && e.KeyChar != '\b')
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Also reached by Enter through AddInvoicePage_KeyDown. The barcode box is cleared and
        /// refocused whether or not a product was added.
        /// </summary>
        private void addBarcodeButton_Click(object sender, System.EventArgs e)
        {
            if (barcodeTextBox.Text.Trim() != "")
            {
                // Nothing is fetched or shown unless cart.AddToCart accepts the trimmed,
                // upper-cased barcode.
                if (cart.AddToCart(this, barcodeTextBox.Text.Trim().ToUpper()))
                {
                    BARCODEDIMENSION barcode = new BARCODEDIMENSION();
                    barcode = dbo.GetProduct(barcodeTextBox.Text);
                    // Quantity, VAT and discount start at 0 so the dialog collects them; prices
                    // and critical stock come from the stored product.
                    CustomBarcodedimension p = new CustomBarcodedimension()
                    {
                        BARCODE = barcode.BARCODE,
                        NAME = barcode.NAME,
                        UNITID = barcode.UNITID,
                        QUANTITY = 0,
                        SALESPRICE = barcode.SALESPRICE,
                        BUYINGPRICE = barcode.BUYINGPRICE,
                        KDV = 0,
                        DISCOUNT = 0,
                        CRITICALSTOCK = barcode.CRITICALSTOCK
                    };
                    // Only a confirmed dialog adds the row, and p then holds the values edited in
                    // the dialog.
                    if (WpfAddProductToInvoiceWindow.ShowDialogFromWinForms(this, p))
                    {
                        product = p;
                        this.addProductToSalesGrid(product);
                    }
                }
            }
            barcodeTextBox.Text = string.Empty;
            barcodeTextBox.Focus();
        }
        /// <summary>
        /// Adds one product line and updates the running totals, or replaces the row that already
        /// has the same barcode. p.QUANTITY is grams for gram units, so 2500 g is shown as 2.500 in
        /// cell 3.
        /// </summary>
        private void addProductToSalesGrid(CustomBarcodedimension product)
        {
            food = dbo.GetKG();
            food2 = dbo.GetBarcodeScales();
            // Gram units are matched by UNITID against both unit records; a null record simply
            // never matches.
            isGramProduct = food != null && product.UNITID == food.UNITID ||
                food2 != null && product.UNITID == food2.UNITID ? true : false;
            int lastRow = -1;
            int cartd = -1;
            // The first row whose barcode cell equals product.BARCODE is the one to replace; cartd
            // stays -1 when there is none.
            for (int i = 0; i <= salesGrid.Rows.Count - 1; i++)
            {
                if (salesGrid.Rows[i].Cells[1].Value.ToString() == product.BARCODE)
                {
                    cartd = i;
                    break;
                }
            }
            // Gram-based quantities are in grams and prices per kilogram, so the price is taken per gram.
            double currentBuyingPrice = isGramProduct ? product.BUYINGPRICE / 1000 : product.BUYINGPRICE;
            // Example: 2500 g at a buying price of 40 per kg gives 2500 * 0.04 = 100; a 10%
            // discount is 10.
            double discount = product.QUANTITY * currentBuyingPrice * product.DISCOUNT / 100;
            // VAT is taken on the discounted amount: (100 - 10) * 18 / 100 = 16.20 at 18%.
            double kdv = (product.QUANTITY * currentBuyingPrice - f.formatCurrency(discount.ToString())) * product.KDV / 100;
            // Cells 5 and 6 hold "%<percent> - <amount>", for example "%10.00 - 10.00"; every
            // later parser relies on this shape.
            string discountTxt = product.DISCOUNT.ToString("0.00") + " - " + discount.ToString("0.00");
            string kdvTxt = product.KDV.ToString("0.00") + " - " + kdv.ToString("0.00");

            // The old row's share is taken off the running totals before it is removed, so a
            // barcode is counted once.
            if (cartd != -1)
            {
                // Gram-based rows show kilograms in cell 3, so the quantity is taken back to grams
                // to match the amounts that were added.
                double tempQty = Convert.ToDouble(salesGrid.Rows[cartd].Cells[3].Value) * (isGramProduct ? 1000 : 1);
                double buyingPrice = Convert.ToDouble(salesGrid.Rows[cartd].Cells[8].Value);
                double salesPrice = Convert.ToDouble(salesGrid.Rows[cartd].Cells[9].Value);
                // Owner type 2 uses the row's buying price and any other type its sale price; gram
                // rows divide it back to a per-gram price.
                double price = (ownerType == 2 ? buyingPrice : salesPrice) / (isGramProduct ? 1000 : 1);

                // Reads the percent between "%" and the first space: Substring(1, IndexOf(" ")) of
                // "%10.00 - 10.00" is "10.00 ", which parses as 10.
                double temp = Convert.ToDouble(salesGrid.Rows[cartd].Cells[5].Value.ToString().Substring(1, salesGrid.Rows[cartd].Cells[5].Value.ToString().IndexOf(" ")));
                double tempDiscount = tempQty * price * temp / 100;
                // Same parse on the VAT cell gives the VAT percent used to rebuild the old row's
                // VAT amount.
                double temp2 = Convert.ToDouble(salesGrid.Rows[cartd].Cells[6].Value.ToString().Substring(1, salesGrid.Rows[cartd].Cells[6].Value.ToString().IndexOf(" ")));
                double tempKdv = (tempQty * price - f.formatCurrency(tempDiscount.ToString())) * temp2 / 100;
                total -= tempQty * price - tempDiscount;
                this.discount -= tempDiscount;
                this.kdv -= tempKdv;
                totalQuantity -= tempQty;
                salesGrid.Rows.Remove(salesGrid.Rows[cartd]);
            }
            // A replaced line goes to the end of the grid with a new "#" number, not back into its
            // old position.
            lastRow = salesGrid.Rows.Add(new object[]{
                                ++index, // NO
                                product.BARCODE,
                                product.NAME,
                                isGramProduct ? (product.QUANTITY/1000).ToString("0.000") : product.QUANTITY.ToString(),
                                product.UNITNAME,
                                "%"+ discountTxt,
                                "%"+kdvTxt,
                                DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                                product.BUYINGPRICE.ToString("0.0000"), //BUYINGPRICE
                                product.SALESPRICE.ToString("0.00"),
                                (product.QUANTITY * currentBuyingPrice - discount).ToString("0.00")
                            });
            // Stock on hand plus the added quantity below critical stock shades the row; this is
            // re-read from the database for each line.
            if (dbo.GetProduct(product.BARCODE).QUANTITY + product.QUANTITY < product.CRITICALSTOCK)
            {
                salesGrid.Rows[lastRow].DefaultCellStyle.BackColor = Color.PapayaWhip;
            }
            // Set after the stock shading, so a row sold at or below cost shows red even when it
            // is also low on stock.
            if (product.SALESPRICE <= product.BUYINGPRICE)
            {
                salesGrid.Rows[lastRow].DefaultCellStyle.BackColor = Color.IndianRed;
            }
            total += product.QUANTITY * currentBuyingPrice - discount;
            this.discount += discount;
            this.kdv += kdv;
            totalQuantity += product.QUANTITY;
            totalQuantityLabel.Text = totalQuantity.ToString("0");
            totalBalanceLabel.Text = total.ToString("0.00");
            totalDiscountLabel.Text = this.discount.ToString("0.00");
            totalKdvLabel.Text = this.kdv.ToString("0.00");
            // Grand total is the net amount plus VAT: with the example above, 90 + 16.20 = 106.20.
            generalTotalLabel.Text = (total + this.kdv).ToString("0.00");
            if (salesGrid.Rows.Count > 0)
            {
                // Clears the selection DataGridView puts on the first row, so a double click needs
                // a row the user picked.
                salesGrid.Rows[0].Selected = false;
            }
            barcodeTextBox.Text = string.Empty;
        }

        /// <summary>
        /// Runs on every close, including Esc and after a successful save.
        /// </summary>
        private void AddInvoicePage_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (_returnToWinForms != null && !_returnToWinForms.IsDisposed)
            {
                _returnToWinForms.Show();
                _returnToWinForms.Activate();
                return;
            }
            new WpfInvoiceWindow().Show();
        }

        private void AddInvoicePage_Load(object sender, System.EventArgs e)
        {
            serialNoTextBox.Select();
            serialNoTextBox.Focus();
            // Type 0 disables and hides the waybill fields and drops the "*" from their labels;
            // type 1 shows them as required.
            if (invoiceType == 0)
            { // INVOICE
                waybillNoTextBox.Enabled = false;
                dateTimePicker1.Enabled = false;
                metroLabel6.Text = "Sevk Tarihi :";
                metroLabel7.Text = "Sevk No :";
                waybillPanel.Visible = false;
            }
            else if (invoiceType == 1)
            { // RETURN INVOICE
                waybillNoTextBox.Enabled = true;
                dateTimePicker1.Enabled = true;
                metroLabel6.Text = "* Sevk Tarihi :";
                metroLabel7.Text = "* Sevk No :";
                waybillPanel.Visible = true;
            }
            // One captured time goes to both pickers; type 1 validation fails when the invoice
            // date is later than the waybill date.
            DateTime now = DateTime.Now;
            dateTimePicker.Value = now;
            dateTimePicker1.Value = now;

            // Each container is translated separately, because Translate is given one control
            // collection at a time.
            TranslateHelper.Translate(Controls, null);
            TranslateHelper.Translate(groupBox1.Controls, null);
            TranslateHelper.Translate(metroPanel1.Controls, null);
            TranslateHelper.Translate(waybillPanel.Controls, null);
            TranslateHelper.Translate(panel1.Controls, null);
            // Right-click "Sil" on the grid goes to deleteItem_Click, the only way to remove a
            // line.
            ContextMenuStrip contextMenu = new ContextMenuStrip();
            ToolStripMenuItem menuItem1 = new ToolStripMenuItem("Sil");
            menuItem1.Click += deleteItem_Click;
            contextMenu.Items.Add(menuItem1);
            salesGrid.ContextMenuStrip = contextMenu;
            // Edit mode: one ReportInvoices row comes back per invoice line, with the header
            // fields repeated, so the first row fills the header.
            if (_invoiceId > 0)
            {
                createInvButton.Text = "GÜNCELLE";
                List<ReportInvoices> invoices = dbo.GetInvoiceDetails(_invoiceId);
                if (invoices.Count > 0)
                {
                    ReportInvoices invoice = invoices[0];
                    invoiceNoTextBox.Text = invoice.INVOICENO;
                    serialNoTextBox.Text = invoice.SERIALNO;
                    dateTimePicker.Value = invoice.TIMESTAMP;
                    if (invoiceType == 1)
                    {
                        waybillNoTextBox.Text = invoice.WAYBILLNO;
                        dateTimePicker1.Value = invoice.WAYBILLDATE;
                    }
                    companyId = invoice.ACCOUNTID;
                    // Owner type has to be known before the rows are built, since it selects which
                    // price the loop below uses.
                    List<ACCOUNTS> account = dbo.GetAccounts(companyId, null, -1, null);
                    if (account.Count > 0)
                    {
                        ownerTextbox.Text = account[0].NAME;
                        ownerType = account[0].TYPE;
                    }
                    food = dbo.GetKG();
                    food2 = dbo.GetBarcodeScales();
                    foreach (var invoiceDetail in invoices)
                    {
                        bool isGramProduct = food != null && invoiceDetail.UNITNAME == food.NAME ||
                       food2 != null && invoiceDetail.UNITNAME == food2.NAME ? true : false;
                        BARCODEDIMENSION barcode = dbo.GetProduct(invoiceDetail.BARCODE);
                        double currentSalePrice = barcode != null ? barcode.SALESPRICE : 0;
                        // Gram quantities are stored in display units (kg), as the grid showed them.
                        double fixedQuantity = invoiceDetail.QUANTITY;
                        double truePrice = invoiceDetail.QUANTITY;
                        // Owner type 2 keeps the invoice's own price; otherwise the product's
                        // current sale price, or 0 if the barcode no longer exists.
                        double price = ownerType == 2 ? invoiceDetail.PRICE : currentSalePrice;
                        // This is the gross amount PRICE * QUANTITY; the next lines get the
                        // discount percent from it and the VAT base by taking off the stored
                        // discount.
                        double discount = invoiceDetail.PRICE * truePrice;
                        // Example: price 40, quantity 2.5 gives 100; a stored discount of 10 gives
                        // 10%, and stored VAT 16.20 on the base 90 gives 18%. A zero base gives 0%
                        // instead of dividing by zero.
                        double vat = discount  > 0 ? invoiceDetail.DISCOUNT * 100 / discount : 0;
                        double kdv = discount - invoiceDetail.DISCOUNT;
                        double discountPercentage = kdv > 0 ? (invoiceDetail.KDV * 100) / kdv : 0;
                        // Rebuilds the "%<percent> - <amount>" cell text from the stored amounts,
                        // so the later parsers read these rows like added ones.
                        string discountTxt = vat.ToString("0.00") + " - " + invoiceDetail.DISCOUNT.ToString("0.00");
                        string kdvTxt = discountPercentage.ToString("0.00") + " - " + invoiceDetail.KDV.ToString("0.00");

                        salesGrid.Rows.Add(new object[]{
                                        ++index, // NO
                                        invoiceDetail.BARCODE,
                                        invoiceDetail.PRODUCTNAME,
                                        fixedQuantity.ToString("0.000"),
                                        invoiceDetail.UNITNAME,
                                        "%"+ discountTxt,
                                        "%"+kdvTxt,
                                        invoiceDetail.TIMESTAMP.ToString("yyyy-MM-dd HH:mm:ss"),
                                        ownerType == 2 ? invoiceDetail.PRICE.ToString("0.0000") : (barcode != null ? barcode.BUYINGPRICE : invoiceDetail.PRICE).ToString("0.0000"), //BUYINGPRICE
                                        currentSalePrice.ToString("0.00"),
                                        (price * truePrice - invoiceDetail.DISCOUNT).ToString("0.00")
                                    });
                        // Totals are summed straight from the stored discount and VAT amounts, not
                        // recomputed from percentages.
                        total += price * truePrice - invoiceDetail.DISCOUNT;
                        this.discount += invoiceDetail.DISCOUNT;
                        this.kdv += invoiceDetail.KDV;
                        totalQuantity += invoiceDetail.QUANTITY;
                    }
                    totalQuantityLabel.Text = totalQuantity.ToString("0");
                    totalBalanceLabel.Text = total.ToString("0.00");
                    totalDiscountLabel.Text = this.discount.ToString("0.00");
                    totalKdvLabel.Text = this.kdv.ToString("0.00");
                    generalTotalLabel.Text = (total + this.kdv).ToString("0.00");
                }
            }
        }
        /// <summary>
        /// Also run by F1. Any exception is logged and reported, and the form stays open with its
        /// rows.
        /// </summary>
        private void createInvButton_Click(object sender, System.EventArgs e)
        {
            try
            {

                // Header, lines and duplicate checks run in that order and stop at the first
                // failure, which shows its own message.
                if (!InvoiceHeaderValidations() || !InvoiceLinesValidations() || !InvoiceAlreadyExistValidation())
                    return;
                // Every row's unit must be resolvable before anything is written.
                foreach (DataGridViewRow row in salesGrid.Rows)
                {
                    BARCODEDIMENSION rowProduct = dbo.GetProduct(row.Cells[1].Value.ToString());
                    // A row passes when its unit name resolves to an id or the stored product has
                    // a nonzero unit id.
                    if (dbo.GetUnitID(row.Cells[4].Value.ToString()) == 0 && (rowProduct == null || rowProduct.UNITID == 0))
                    {
                        MessageBox.Show(this, TranslateHelper.checkAndTranslate("Satır birimi veritabanında bulunamadı."), TranslateHelper.checkAndTranslate("Uyarı!"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return;
                    }
                }
                int invoiceId = -1;
                if (invoiceType == 0)
                {
                    if (_invoiceId > 0)
                    {
                        invoiceId = _invoiceId;
                        // Header totals are parsed back from the labels, so they carry the
                        // two-decimal rounding shown on screen.
                        dbo.UpdateInvoiceHeader(invoiceId, invoiceNoTextBox.Text.Trim(), companyId, dateTimePicker.Value, serialNoTextBox.Text,
                            null, null, Convert.ToDouble(totalKdvLabel.Text), Convert.ToDouble(totalDiscountLabel.Text), null, null, invoiceType);
                        // Stock is reverted while the old detail rows still exist, and only then
                        // are they deleted; the loop below writes them again from the grid.
                        dbo.RevertInvoiceStock(invoiceId);
                        dbo.DeleteInvoiceDetails(invoiceId);
                    }
                    else
                    {
                        invoiceId = dbo.AddInvoices(invoiceNoTextBox.Text.Trim(), companyId, dateTimePicker.Value, serialNoTextBox.Text,
                                null, null, Convert.ToDouble(totalKdvLabel.Text), Convert.ToDouble(totalDiscountLabel.Text), null, null, invoiceType);
                    }
                }
                else if (invoiceType == 1)
                { // waybill required
                    if (_invoiceId > 0)
                    {
                        invoiceId = _invoiceId;
                        // Same update path as type 0, plus the waybill number and date.
                        dbo.UpdateInvoiceHeader(invoiceId, invoiceNoTextBox.Text.Trim(), companyId, dateTimePicker.Value, serialNoTextBox.Text,
                            waybillNoTextBox.Text, dateTimePicker1.Value, Convert.ToDouble(totalKdvLabel.Text), Convert.ToDouble(totalDiscountLabel.Text), null, null, invoiceType);
                        dbo.RevertInvoiceStock(invoiceId);
                        dbo.DeleteInvoiceDetails(invoiceId);
                    }
                    else
                    {
                        invoiceId = dbo.AddInvoices(invoiceNoTextBox.Text.Trim(), companyId, dateTimePicker.Value, serialNoTextBox.Text,
                                        waybillNoTextBox.Text, dateTimePicker1.Value, Convert.ToDouble(totalKdvLabel.Text), Convert.ToDouble(totalDiscountLabel.Text), null, null, invoiceType);
                    }
                }
                // Each grid row becomes one detail record and one stock and price update, in grid
                // order.
                foreach (DataGridViewRow dr in salesGrid.Rows)
                {
                    string itemID = dr.Cells[1].Value.ToString();
                    // Cell 3 is read as shown, so gram rows are passed in kilograms, for example
                    // 2.5 for 2.500.
                    double quantity = Convert.ToDouble(dr.Cells[3].Value.ToString());
                    double buyingPrice = Convert.ToDouble(dr.Cells[8].Value.ToString());
                    double salesPrice = Convert.ToDouble(dr.Cells[9].Value.ToString());
                    BARCODEDIMENSION barcode = dbo.GetProduct(itemID);
                    int unitId = dbo.GetUnitID(dr.Cells[4].Value.ToString());
                    // Falls back to the product's own unit id when the row's unit name is not
                    // found.
                    if (unitId == 0 && barcode != null)
                        unitId = barcode.UNITID;
                    if (unitId == 0)
                    {
                        MessageBox.Show(this, TranslateHelper.checkAndTranslate("Satır birimi veritabanında bulunamadı."), TranslateHelper.checkAndTranslate("Uyarı!"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return;
                    }
                    DateTime date = Convert.ToDateTime(dr.Cells[7].Value.ToString());
                    // Takes the amount after "- ", so "%10.00 - 10.00" yields 10.00; this value
                    // and the VAT amount from cell 6 go to AddInvoiceDetails in that parameter
                    // order.
                    double discountPercentage = Convert.ToDouble(dr.Cells[5].Value.ToString().Substring(dr.Cells[5].Value.ToString().IndexOf("-") + 2));
                    double kdv = Convert.ToDouble(dr.Cells[6].Value.ToString().Substring(dr.Cells[6].Value.ToString().IndexOf("-") + 2));
                    dbo.AddInvoiceDetails(invoiceId, itemID, quantity, buyingPrice, kdv, discountPercentage, unitId, date);
                    dbo.UpdateBarcodeBuyingSalesPriceAndQuantity(itemID, buyingPrice, salesPrice, quantity, kdv);
                    // The product is read again after the update; history is added only when the
                    // before and after objects compare unequal.
                    var NEWBARCODE = dbo.GetProduct(itemID);
                    if (NEWBARCODE != barcode)
                    {
                        dbo.AddBarcodeHistroy(barcode, NEWBARCODE, 1);
                    }
                }
                // Account history is written only for new invoices, with the grand total label's
                // amount; editing leaves it as it was.
                if (_invoiceId <= 0)
                {
                    dbo.AddAccountHistory(companyId, dateTimePicker.Value, 3, 0, Convert.ToDouble(generalTotalLabel.Text), "", -1, invoiceId);
                }
                MessageBox.Show(this, "\n\n" + TranslateHelper.checkAndTranslate(_invoiceId > 0 ? "Fatura başarıyla güncellendi!" : "Fatura başarıyla oluşturuldu!"), TranslateHelper.checkAndTranslate("Başarılı!"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                Logger.Info("Invoice Created", "Invoice created succesfully on AddInvoicePage with Invoice No = " + invoiceNoTextBox.Text.Trim());
                Close();
            }
            catch (Exception ex)
            {
                Logger.Error("AddInvoicePage Error", "Error happened when trying the add invoice : \n" + ex);
                MessageBox.Show(this, "\n\n" + TranslateHelper.checkAndTranslate("Fatura kaydedilirken bir hata oluştu!"), TranslateHelper.checkAndTranslate("Hata!"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

        }

        /// <summary>
        /// Only letters and backspace get through; with MaxLength 1 the serial is one letter.
        /// </summary>
        private void serialNoTextBox_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (!char.IsLetter(e.KeyChar) && e.KeyChar != '\b')
            {
                e.Handled = true;
            }
        }

        private void waybillNoTextBox_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (!char.IsControl(e.KeyChar) && !char.IsDigit(e.KeyChar) && !char.IsLetter(e.KeyChar) && e.KeyChar != '\b')
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Upper-cases on each change; for the number boxes the CharacterCasing.Upper set in
        /// InitializeComponent already has this effect.
        /// </summary>
        private void serialNoTextBox_TextChanged(object sender, System.EventArgs e)
        {
            serialNoTextBox.Text = serialNoTextBox.Text.ToUpper();
        }

        private void invoiceNoTextBox_TextChanged(object sender, System.EventArgs e)
        {
            invoiceNoTextBox.Text = invoiceNoTextBox.Text.ToUpper();
        }

        private void waybillNoTextBox_TextChanged(object sender, System.EventArgs e)
        {
            waybillNoTextBox.Text = waybillNoTextBox.Text.ToUpper();
        }

        /// <summary>
        /// Reopens the selected line in the product dialog; a confirmed edit goes through
        /// addProductToSalesGrid, whose barcode match replaces this row.
        /// </summary>
        private void salesGrid_DoubleClick(object sender, System.EventArgs e)
        {
            if (salesGrid.SelectedRows.Count > 0)
            {
                DataGridViewRow row = salesGrid.SelectedRows[0];
                if (row.Cells[1].Value.ToString().Trim() != "")
                {
                    if (cart.AddToCart(this, row.Cells[1].Value.ToString().Trim().ToUpper()))
                    {
                        // Both percents are parsed from the text before the first space, as in
                        // addProductToSalesGrid; the amounts after the hyphen are not used here.
                        double kdv = Convert.ToDouble(row.Cells[6].Value.ToString().Substring(1, row.Cells[6].Value.ToString().IndexOf(" ")));
                        double discount = Convert.ToDouble(row.Cells[5].Value.ToString().Substring(1, row.Cells[5].Value.ToString().IndexOf(" ")));
                        CustomBarcodedimension p = new CustomBarcodedimension()
                        {
                            BARCODE = row.Cells[1].Value.ToString().Trim(),
                            NAME = row.Cells[2].Value.ToString().Trim(),
                            QUANTITY = Convert.ToDouble(row.Cells[3].Value),
                            DISCOUNT = discount,
                            KDV = kdv,
                            BUYINGPRICE = Convert.ToDouble(row.Cells[8].Value),
                            SALESPRICE = Convert.ToDouble(row.Cells[9].Value)
                        };
                        if (WpfAddProductToInvoiceWindow.ShowDialogFromWinForms(this, p))
                        {
                            product = p;
                            addProductToSalesGrid(product);
                        }
                    }
                }
                barcodeTextBox.Text = string.Empty;
                barcodeTextBox.Focus();
            }
        }

        /// <summary>
        /// Removes the selected row only after a Yes, then rebuilds all totals from the remaining
        /// rows.
        /// </summary>
        private void deleteItem_Click(object sender, EventArgs e)
        {
            if (salesGrid.SelectedRows.Count > 0)
            {
                DataGridViewRow row = salesGrid.SelectedRows[0];
                if (MessageBox.Show(this, TranslateHelper.checkAndTranslate("Ürünü faturadan silmek istediğinize emin misiniz?"),
                      TranslateHelper.checkAndTranslate("Onay!"), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                {
                    salesGrid.Rows.Remove(row);
                    RecalculateTotals();
                }
            }
        }
        /// <summary>
        /// Sums cell amounts as they stand, with no repricing. Example: one row with TUTAR 90.00,
        /// "%10.00 - 10.00" and "%18.00 - 16.20" gives total 90, discount 10 and kdv 16.20.
        /// </summary>
        private void RecalculateTotals()
        {
            total = 0;
            discount = 0;
            kdv = 0;
            totalQuantity = 0;
            foreach (DataGridViewRow row in salesGrid.Rows)
            {
                double quantity = Convert.ToDouble(row.Cells[3].Value);
                total += Convert.ToDouble(row.Cells[10].Value);

                string discountText = row.Cells[5].Value.ToString();
                // Text without a hyphen adds nothing instead of failing to parse.
                if (discountText.Contains("-"))
                    discount += Convert.ToDouble(discountText.Substring(discountText.IndexOf("-") + 2));

                string kdvText = row.Cells[6].Value.ToString();
                if (kdvText.Contains("-"))
                    kdv += Convert.ToDouble(kdvText.Substring(kdvText.IndexOf("-") + 2));
                totalQuantity += quantity;
            }

            totalQuantityLabel.Text = totalQuantity.ToString("0");
            totalBalanceLabel.Text = total.ToString("0.00");
            totalDiscountLabel.Text = discount.ToString("0.00");
            totalKdvLabel.Text = kdv.ToString("0.00");
            generalTotalLabel.Text = (total + kdv).ToString("0.00");
        }
        /// <summary>
        /// Reprices every row from its buying price and percent cells and rewrites cells 5, 6 and
        /// 10, then rebuilds all totals. Runs after an owner is picked.
        /// </summary>
        private void UpdateGridPrices()
        {
            total = 0;
            discount = 0;
            kdv = 0;
            totalQuantity = 0;
            foreach (DataGridViewRow row in salesGrid.Rows)
            {
                double quantity = Convert.ToDouble(row.Cells[3].Value);
                double buyingprice = Convert.ToDouble(row.Cells[8].Value);
                double salesprice = Convert.ToDouble(row.Cells[9].Value);
                double buyprice = buyingprice;
                // Removes "%" and keeps the text before the hyphen: "%10.00 - 10.00" becomes
                // "10.00", which parses as 10.
                double currentDiscount = Convert.ToDouble(row.Cells[5].Value.ToString().Replace("%", "").Split('-')[0].Trim());
                double currentKdv = Convert.ToDouble(row.Cells[6].Value.ToString().Replace("%", "").Split('-')[0].Trim());

                // This local hides the total field; the field is reached as this.total below.
                double total = buyprice * quantity;
                double discountTotal = total * currentDiscount / 100;
                double kdvtotal = (total - discountTotal) * currentKdv / 100;
                string discountText = currentDiscount.ToString("0.00") + " - " + discountTotal.ToString("0.00");
                string kdvText = currentKdv.ToString("0.00") + " - " + kdvtotal.ToString("0.00");

                row.Cells[5].Value = "%" + discountText;
                row.Cells[6].Value = "%" + kdvText;
                // Cell 3 already holds kilograms for gram-based units, so the net amount is not divided.
                double TutarTotal = total - discountTotal;
                row.Cells[10].Value = TutarTotal.ToString("0.00");

                this.total += TutarTotal;
                this.discount += discountTotal;
                this.kdv += kdvtotal;
                totalQuantity += quantity;
            }

            totalQuantityLabel.Text = totalQuantity.ToString("0");
            totalBalanceLabel.Text = this.total.ToString("0.00");
            totalDiscountLabel.Text = this.discount.ToString("0.00");
            totalKdvLabel.Text = this.kdv.ToString("0.00");
            generalTotalLabel.Text = (this.total + this.kdv).ToString("0.00");
        }

        /// <summary>
        /// Also called with null arguments from InvoiceHeaderValidations after a new account is
        /// created. Rows are repriced only when the picked account is found.
        /// </summary>
        private void ownerTextbox_Click(object sender, System.EventArgs e)
        {
            if (WpfFindCompaniesWindow.ShowPickDialogFromWinForms(this, out string text, out int intOut))
            {
                ownerTextbox.Text = text;
                companyId = intOut;
                List<ACCOUNTS> account = dbo.GetAccounts(companyId, null, -1, null);
                if (account.Count > 0)
                {
                    ownerType = account[0].TYPE;
                    UpdateGridPrices();
                }
            }
        }

        /// <summary>
        /// Esc closes, F1 saves and Enter adds the barcode; Enter runs wherever focus is, as
        /// KeyPreview routes every key here first.
        /// </summary>
        private void AddInvoicePage_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
            {
                Close();
                return;
            }
            else if (e.KeyCode == Keys.F1)
            {
                createInvButton_Click(sender, e);
                return;
            }
            if (e.KeyCode == Keys.Return)
            {
                addBarcodeButton_Click(sender, e);
            }
        }

        /// <summary>
        /// Checks in screen order and focuses the first empty field; the waybill number is required
        /// only for type 1.
        /// </summary>
        private bool InvoiceHeaderValidations()
        {
            if (invoiceNoTextBox.Text.Trim() == "")
            {
                MessageBox.Show(this, "\n\n" + TranslateHelper.checkAndTranslate("Fatura sıra numarası girilmeden fatura oluşturulamaz!"), TranslateHelper.checkAndTranslate("Uyarı!"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                invoiceNoTextBox.Focus();
                return false;
            }
            if (serialNoTextBox.Text.Trim() == "")
            {
                MessageBox.Show(this, "\n\n" + TranslateHelper.checkAndTranslate("Fatura seri numarası girilmeden fatura oluşturulamaz!"), TranslateHelper.checkAndTranslate("Uyarı!"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                serialNoTextBox.Focus();
                return false;
            }
            if (invoiceType == 1)
            {
                if (waybillNoTextBox.Text.Trim() == "")
                {
                    MessageBox.Show(this, "\n\n" + TranslateHelper.checkAndTranslate("Fatura sevk numarası girilmeden fatura oluşturulamaz!"), TranslateHelper.checkAndTranslate("Uyarı!"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    waybillNoTextBox.Focus();
                    return false;
                }
            }
            // Without an owner the user may create an account and pick it, but false is still
            // returned, so saving needs another press.
            if (string.IsNullOrEmpty(ownerTextbox.Text))
            {
                if (MessageBox.Show(this, "\n\n" + TranslateHelper.checkAndTranslate("Fatura sahibi seçilmeden fatura oluşturulamaz! Yeni bir firma hesabı oluşturmak ister misiniz ?"), TranslateHelper.checkAndTranslate("Uyarı!"), MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
                {
                    WpfNewAccountWindow.ShowDialogFromWinForms(this, -1);
                    ownerTextbox_Click(null, null);
                }
                else
                {
                    ownerTextbox.Focus();
                }

                return false;
            }
            return true;
        }

        /// <summary>
        /// Needs at least one row, and each row a nonzero quantity, buying price and sale price;
        /// the date check applies only to type 1.
        /// </summary>
        private bool InvoiceLinesValidations()
        {
            if (salesGrid.Rows.Count == 0)
            {
                MessageBox.Show(this, "\n\n" + TranslateHelper.checkAndTranslate("Faturaya ait herhangi bir ürün girilmeden fatura oluşturulamaz!"), TranslateHelper.checkAndTranslate("Uyarı!"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                barcodeTextBox.Focus();

                return false;
            }
            foreach (DataGridViewRow row in salesGrid.Rows)
            {
                if (Convert.ToDouble(row.Cells[3].Value) == 0 ||
                    Convert.ToDouble(row.Cells[8].Value) == 0 ||
                    Convert.ToDouble(row.Cells[9].Value) == 0)
                {
                    MessageBox.Show(this, "\n\n" + TranslateHelper.checkAndTranslate("Lütfen girilmiş ürünleri kontrol ediniz. Herhangi bir ürünün Miktarı, Alış Fiyatı veya Satış Fiyatı '0' olamaz!"), TranslateHelper.checkAndTranslate("Uyarı!"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    salesGrid.Focus();
                    return false;
                }
            }
            if (invoiceType == 1)
            {
                // Fails when the invoice date is later than the waybill date.
                if (dateTimePicker.Value > dateTimePicker1.Value)
                {
                    MessageBox.Show(this, "\n\n" + TranslateHelper.checkAndTranslate("Sevkiyat tarihi fatura tarihinden küçük olamaz!"), TranslateHelper.checkAndTranslate("Uyarı!"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    barcodeTextBox.Focus();
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Skipped in edit mode; new invoices are checked for the same number with the same
        /// company, and for type 1 also the waybill number.
        /// </summary>
        private bool InvoiceAlreadyExistValidation()
        {
            if (_invoiceId > 0)
                return true;
            if (invoiceType == 0)
            {
                if (dbo.InvoiceAlreadyExistCheck(invoiceNoTextBox.Text.Trim(), "", companyId, invoiceType))
                {
                    MessageBox.Show(this, "\n\n" + TranslateHelper.checkAndTranslate("Bu fatura numarası ile bu firma için oluşturulmuş bir fatura daha mevcut! Lütfen Fatura numarasını değiştiriniz."), TranslateHelper.checkAndTranslate("Uyarı!"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    invoiceNoTextBox.Focus();
                    return false;
                }
            }
            else if (invoiceType == 1)
            {
                if (dbo.InvoiceAlreadyExistCheck(invoiceNoTextBox.Text.Trim(), waybillNoTextBox.Text, companyId, invoiceType))
                {
                    MessageBox.Show(this, "\n\n" + TranslateHelper.checkAndTranslate("Bu fatura numarası veya sevk numarası ile bu firma için oluşturulmuş bir fatura daha mevcut! Lütfen Fatura numarasını değiştiriniz."), TranslateHelper.checkAndTranslate("Uyarı!"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    invoiceNoTextBox.Focus();
                    return false;
                }
            }
            return true;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The column order given to salesGrid.Columns.AddRange fixes the cell indices used
        /// throughout: 0 NO, 1 BARCODE, 2 NAME, 3 QUANTITY, 4 UNIT, 5 DISCOUNT2, 6 KDV2, 7
        /// TIMESTAMP, 8 BUYINGPRICE, 9 SALESPRICE, 10 TUTAR.
        /// </summary>
        private void InitializeComponent()
        {
            DataGridViewCellStyle headerStyle = new DataGridViewCellStyle();
            DataGridViewCellStyle cellStyle = new DataGridViewCellStyle();
            DataGridViewCellStyle rowHeaderStyle = new DataGridViewCellStyle();
            DataGridViewCellStyle rowsStyle = new DataGridViewCellStyle();
            this.createInvButton = new MetroTile();
            this.ownerTextbox = new MetroTextBox();
            this.groupBox1 = new GroupBox();
            this.metroLabel9 = new MetroLabel();
            this.metroLabel5 = new MetroLabel();
            this.serialNoTextBox = new MetroTextBox();
            this.addBarcodeButton = new MetroButton();
            this.label3 = new Label();
            this.metroLabel4 = new MetroLabel();
            this.barcodeTextBox = new MetroTextBox();
            this.metroLabel3 = new MetroLabel();
            this.dateTimePicker = new DateTimePicker();
            this.metroLabel2 = new MetroLabel();
            this.rightInputsFlowPanel = new FlowLayoutPanel();
            this.metroPanel1 = new MetroPanel();
            this.metroLabel1 = new MetroLabel();
            this.invoiceNoTextBox = new MetroTextBox();
            this.waybillPanel = new MetroPanel();
            this.metroLabel7 = new MetroLabel();
            this.waybillNoTextBox = new MetroTextBox();
            this.dateTimePicker1 = new DateTimePicker();
            this.metroLabel6 = new MetroLabel();
            this.panel1 = new Panel();
            this.label7 = new Label();
            this.label10 = new Label();
            this.generalTotalLabel = new Label();
            this.label1 = new Label();
            this.label8 = new Label();
            this.totalDiscountLabel = new Label();
            this.label9 = new Label();
            this.label6 = new Label();
            this.totalKdvLabel = new Label();
            this.totalQuantityLabel = new Label();
            this.label5 = new Label();
            this.label2 = new Label();
            this.label4 = new Label();
            this.totalBalanceLabel = new Label();
            this.TUTAR = new DataGridViewTextBoxColumn();
            this.SALESPRICE = new DataGridViewTextBoxColumn();
            this.BUYINGPRICE = new DataGridViewTextBoxColumn();
            this.TIMESTAMP = new DataGridViewTextBoxColumn();
            this.KDV2 = new DataGridViewTextBoxColumn();
            this.DISCOUNT2 = new DataGridViewTextBoxColumn();
            this.UNIT = new DataGridViewTextBoxColumn();
            this.QUANTITY = new DataGridViewTextBoxColumn();
            this.NAME = new DataGridViewTextBoxColumn();
            this.BARCODE = new DataGridViewTextBoxColumn();
            this.NO = new DataGridViewTextBoxColumn();
            this.salesGrid = new MetroGrid();
            this.groupBox1.SuspendLayout();
            this.rightInputsFlowPanel.SuspendLayout();
            this.metroPanel1.SuspendLayout();
            this.waybillPanel.SuspendLayout();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.salesGrid)).BeginInit();
            this.SuspendLayout();
            // 
            // createInvButton
            // 
            this.createInvButton.ActiveControl = null;
            this.createInvButton.BackColor = Color.FromArgb(39, 174, 96);
            this.createInvButton.ForeColor = SystemColors.WindowText;
            this.createInvButton.Location = new Point(854, 24);
            this.createInvButton.Name = "createInvButton";
            this.createInvButton.Size = new Size(147, 188);
            this.createInvButton.Style = MetroFramework.MetroColorStyle.White;
            this.createInvButton.TabIndex = 8;
            this.createInvButton.Text = "Faturayı Oluştur [F1]";
            this.createInvButton.TextAlign = ContentAlignment.BottomCenter;
            this.createInvButton.TileImage = Resources.invoice;
            this.createInvButton.TileImageAlign = ContentAlignment.MiddleCenter;
            this.createInvButton.UseCustomForeColor = true;
            this.createInvButton.UseSelectable = true;
            this.createInvButton.UseTileImage = true;
            this.createInvButton.Click += new EventHandler(this.createInvButton_Click);
            // 
            // ownerTextbox
            // 
            this.ownerTextbox.CustomButton.Image = null;
            this.ownerTextbox.CustomButton.Location = new Point(191, 1);
            this.ownerTextbox.CustomButton.Name = "";
            this.ownerTextbox.CustomButton.Size = new Size(27, 27);
            this.ownerTextbox.CustomButton.Style = MetroFramework.MetroColorStyle.Blue;
            this.ownerTextbox.CustomButton.TabIndex = 1;
            this.ownerTextbox.CustomButton.Theme = MetroFramework.MetroThemeStyle.Light;
            this.ownerTextbox.CustomButton.UseSelectable = true;
            this.ownerTextbox.CustomButton.Visible = false;
            this.ownerTextbox.FontSize = MetroFramework.MetroTextBoxSize.Tall;
            this.ownerTextbox.ForeColor = SystemColors.WindowText;
            this.ownerTextbox.Lines = new string[0];
            this.ownerTextbox.Location = new Point(139, 94);
            this.ownerTextbox.MaxLength = 20;
            this.ownerTextbox.Name = "ownerTextbox";
            this.ownerTextbox.PasswordChar = '\0';
            this.ownerTextbox.ReadOnly = true;
            this.ownerTextbox.ScrollBars = ScrollBars.None;
            this.ownerTextbox.SelectedText = "";
            this.ownerTextbox.SelectionLength = 0;
            this.ownerTextbox.SelectionStart = 0;
            this.ownerTextbox.Size = new Size(219, 29);
            this.ownerTextbox.TabIndex = 3;
            this.ownerTextbox.UseSelectable = true;
            this.ownerTextbox.WaterMark = "Fatura Sahibi Seçiniz";
            this.ownerTextbox.WaterMarkColor = Color.FromArgb(109, 109, 109);
            this.ownerTextbox.WaterMarkFont = new Font("Segoe UI", 12F, FontStyle.Italic, GraphicsUnit.Pixel);
            this.ownerTextbox.Click += new EventHandler(this.ownerTextbox_Click);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.metroLabel9);
            this.groupBox1.Controls.Add(this.metroLabel5);
            this.groupBox1.Controls.Add(this.serialNoTextBox);
            this.groupBox1.Controls.Add(this.addBarcodeButton);
            this.groupBox1.Controls.Add(this.label3);
            this.groupBox1.Controls.Add(this.metroLabel4);
            this.groupBox1.Controls.Add(this.barcodeTextBox);
            this.groupBox1.Controls.Add(this.metroLabel3);
            this.groupBox1.Controls.Add(this.dateTimePicker);
            this.groupBox1.Controls.Add(this.metroLabel2);
            this.groupBox1.Controls.Add(this.ownerTextbox);
            this.groupBox1.Controls.Add(this.rightInputsFlowPanel);
            this.groupBox1.Font = new Font("Segoe UI", 9.75F, FontStyle.Bold | FontStyle.Italic);
            this.groupBox1.Location = new Point(20, 15);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new Size(817, 197);
            this.groupBox1.TabIndex = 26;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Fatura Bilgileri";
            // 
            // metroLabel9
            // 
            this.metroLabel9.ForeColor = Color.FromArgb(192, 0, 0);
            this.metroLabel9.Location = new Point(44, 173);
            this.metroLabel9.Name = "metroLabel9";
            this.metroLabel9.Size = new Size(772, 19);
            this.metroLabel9.TabIndex = 36;
            this.metroLabel9.Text = "Koli / Karton barkodu yerine direk ürünün barkodunu okutunuz ve açılan ekranda ürünün miktar ve alış fiyatı kısımlarını düzenleyiniz.";
            this.metroLabel9.UseCustomForeColor = true;
            // 
            // metroLabel5
            // 
            this.metroLabel5.Location = new Point(18, 35);
            this.metroLabel5.Name = "metroLabel5";
            this.metroLabel5.Size = new Size(113, 19);
            this.metroLabel5.TabIndex = 26;
            this.metroLabel5.Text = "* Seri No :";
            // 
            // serialNoTextBox
            // 
            this.serialNoTextBox.CustomButton.Image = null;
            this.serialNoTextBox.CustomButton.Location = new Point(191, 1);
            this.serialNoTextBox.CustomButton.Name = "";
            this.serialNoTextBox.CustomButton.Size = new Size(27, 27);
            this.serialNoTextBox.CustomButton.Style = MetroFramework.MetroColorStyle.Blue;
            this.serialNoTextBox.CustomButton.TabIndex = 1;
            this.serialNoTextBox.CustomButton.Theme = MetroFramework.MetroThemeStyle.Light;
            this.serialNoTextBox.CustomButton.UseSelectable = true;
            this.serialNoTextBox.CustomButton.Visible = false;
            this.serialNoTextBox.FontSize = MetroFramework.MetroTextBoxSize.Tall;
            this.serialNoTextBox.ForeColor = SystemColors.WindowText;
            this.serialNoTextBox.Lines = new string[0];
            this.serialNoTextBox.Location = new Point(139, 25);
            this.serialNoTextBox.MaxLength = 1;
            this.serialNoTextBox.Name = "serialNoTextBox";
            this.serialNoTextBox.PasswordChar = '\0';
            this.serialNoTextBox.ScrollBars = ScrollBars.None;
            this.serialNoTextBox.SelectedText = "";
            this.serialNoTextBox.SelectionLength = 0;
            this.serialNoTextBox.SelectionStart = 0;
            this.serialNoTextBox.Size = new Size(219, 29);
            this.serialNoTextBox.TabIndex = 1;
            this.serialNoTextBox.UseSelectable = true;
            this.serialNoTextBox.WaterMark = "Seri Numarası";
            this.serialNoTextBox.WaterMarkColor = Color.FromArgb(109, 109, 109);
            this.serialNoTextBox.WaterMarkFont = new Font("Segoe UI", 12F, FontStyle.Italic, GraphicsUnit.Pixel);
            this.serialNoTextBox.TextChanged += new EventHandler(this.serialNoTextBox_TextChanged);
            this.serialNoTextBox.KeyPress += new KeyPressEventHandler(this.serialNoTextBox_KeyPress);
            // 
            // addBarcodeButton
            // 
            this.addBarcodeButton.Location = new Point(317, 129);
            this.addBarcodeButton.Name = "addBarcodeButton";
            this.addBarcodeButton.Size = new Size(41, 28);
            this.addBarcodeButton.TabIndex = 23;
            this.addBarcodeButton.Text = "Ekle";
            this.addBarcodeButton.UseSelectable = true;
            this.addBarcodeButton.Click += new EventHandler(this.addBarcodeButton_Click);
            // 
            // label3
            // 
            this.label3.Location = new Point(32, 173);
            this.label3.Name = "label3";
            this.label3.Size = new Size(14, 17);
            this.label3.TabIndex = 22;
            this.label3.Text = "*";
            // 
            // metroLabel4
            // 
            this.metroLabel4.Location = new Point(16, 138);
            this.metroLabel4.Name = "metroLabel4";
            this.metroLabel4.Size = new Size(117, 19);
            this.metroLabel4.TabIndex = 19;
            this.metroLabel4.Text = "Ürün Barkodu :";
            // 
            // barcodeTextBox
            // 
            this.barcodeTextBox.CustomButton.Image = null;
            this.barcodeTextBox.CustomButton.Location = new Point(149, 1);
            this.barcodeTextBox.CustomButton.Name = "";
            this.barcodeTextBox.CustomButton.Size = new Size(27, 27);
            this.barcodeTextBox.CustomButton.Style = MetroFramework.MetroColorStyle.Blue;
            this.barcodeTextBox.CustomButton.TabIndex = 1;
            this.barcodeTextBox.CustomButton.Theme = MetroFramework.MetroThemeStyle.Light;
            this.barcodeTextBox.CustomButton.UseSelectable = true;
            this.barcodeTextBox.CustomButton.Visible = false;
            this.barcodeTextBox.FontSize = MetroFramework.MetroTextBoxSize.Tall;
            this.barcodeTextBox.ForeColor = SystemColors.WindowText;
            this.barcodeTextBox.Lines = new string[0];
            this.barcodeTextBox.Location = new Point(139, 129);
            this.barcodeTextBox.MaxLength = 25;
            this.barcodeTextBox.Name = "barcodeTextBox";
            this.barcodeTextBox.PasswordChar = '\0';
            this.barcodeTextBox.ScrollBars = ScrollBars.None;
            this.barcodeTextBox.SelectedText = "";
            this.barcodeTextBox.SelectionLength = 0;
            this.barcodeTextBox.SelectionStart = 0;
            this.barcodeTextBox.Size = new Size(177, 29);
            this.barcodeTextBox.TabIndex = 7;
            this.barcodeTextBox.UseSelectable = true;
            this.barcodeTextBox.WaterMark = "Barkod";
            this.barcodeTextBox.WaterMarkColor = Color.FromArgb(109, 109, 109);
            this.barcodeTextBox.WaterMarkFont = new Font("Segoe UI", 12F, FontStyle.Italic, GraphicsUnit.Pixel);
            // 
            // metroLabel3
            // 
            this.metroLabel3.Location = new Point(18, 103);
            this.metroLabel3.Name = "metroLabel3";
            this.metroLabel3.Size = new Size(115, 19);
            this.metroLabel3.TabIndex = 17;
            this.metroLabel3.Text = "* Fatura Sahibi :";
            // 
            // dateTimePicker
            // 
            this.dateTimePicker.CustomFormat = "dd.MM.yyyy HH:mm";
            this.dateTimePicker.Font = new Font("Microsoft Sans Serif", 15F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(162)));
            this.dateTimePicker.Format = DateTimePickerFormat.Custom;
            this.dateTimePicker.Location = new Point(139, 59);
            this.dateTimePicker.Margin = new Padding(2);
            this.dateTimePicker.Name = "dateTimePicker";
            this.dateTimePicker.Size = new Size(219, 30);
            this.dateTimePicker.TabIndex = 2;
            // 
            // metroLabel2
            // 
            this.metroLabel2.Location = new Point(16, 70);
            this.metroLabel2.Name = "metroLabel2";
            this.metroLabel2.Size = new Size(115, 19);
            this.metroLabel2.TabIndex = 14;
            this.metroLabel2.Text = "* Fatura Tarihi :";
            // 
            // rightInputsFlowPanel
            // 
            this.rightInputsFlowPanel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.rightInputsFlowPanel.Controls.Add(this.metroPanel1);
            this.rightInputsFlowPanel.Controls.Add(this.waybillPanel);
            this.rightInputsFlowPanel.Location = new Point(364, 21);
            this.rightInputsFlowPanel.Name = "rightInputsFlowPanel";
            this.rightInputsFlowPanel.Size = new Size(407, 136);
            this.rightInputsFlowPanel.TabIndex = 35;
            // 
            // metroPanel1
            // 
            this.metroPanel1.Controls.Add(this.metroLabel1);
            this.metroPanel1.Controls.Add(this.invoiceNoTextBox);
            this.metroPanel1.HorizontalScrollbarBarColor = true;
            this.metroPanel1.HorizontalScrollbarHighlightOnWheel = false;
            this.metroPanel1.HorizontalScrollbarSize = 10;
            this.metroPanel1.Location = new Point(3, 3);
            this.metroPanel1.Name = "metroPanel1";
            this.metroPanel1.Size = new Size(382, 37);
            this.metroPanel1.TabIndex = 32;
            this.metroPanel1.VerticalScrollbarBarColor = true;
            this.metroPanel1.VerticalScrollbarHighlightOnWheel = false;
            this.metroPanel1.VerticalScrollbarSize = 10;
            // 
            // metroLabel1
            // 
            this.metroLabel1.Location = new Point(22, 13);
            this.metroLabel1.Name = "metroLabel1";
            this.metroLabel1.Size = new Size(103, 19);
            this.metroLabel1.TabIndex = 13;
            this.metroLabel1.Text = "* Sıra No :";
            // 
            // invoiceNoTextBox
            // 
            this.invoiceNoTextBox.CharacterCasing = CharacterCasing.Upper;
            this.invoiceNoTextBox.CustomButton.Image = null;
            this.invoiceNoTextBox.CustomButton.Location = new Point(191, 1);
            this.invoiceNoTextBox.CustomButton.Name = "";
            this.invoiceNoTextBox.CustomButton.Size = new Size(27, 27);
            this.invoiceNoTextBox.CustomButton.Style = MetroFramework.MetroColorStyle.Blue;
            this.invoiceNoTextBox.CustomButton.TabIndex = 1;
            this.invoiceNoTextBox.CustomButton.Theme = MetroFramework.MetroThemeStyle.Light;
            this.invoiceNoTextBox.CustomButton.UseSelectable = true;
            this.invoiceNoTextBox.CustomButton.Visible = false;
            this.invoiceNoTextBox.FontSize = MetroFramework.MetroTextBoxSize.Tall;
            this.invoiceNoTextBox.ForeColor = SystemColors.WindowText;
            this.invoiceNoTextBox.Lines = new string[0];
            this.invoiceNoTextBox.Location = new Point(131, 3);
            this.invoiceNoTextBox.MaxLength = 16;
            this.invoiceNoTextBox.Name = "invoiceNoTextBox";
            this.invoiceNoTextBox.PasswordChar = '\0';
            this.invoiceNoTextBox.ScrollBars = ScrollBars.None;
            this.invoiceNoTextBox.SelectedText = "";
            this.invoiceNoTextBox.SelectionLength = 0;
            this.invoiceNoTextBox.SelectionStart = 0;
            this.invoiceNoTextBox.Size = new Size(219, 29);
            this.invoiceNoTextBox.TabIndex = 4;
            this.invoiceNoTextBox.UseSelectable = true;
            this.invoiceNoTextBox.WaterMark = "Sıra Numarası";
            this.invoiceNoTextBox.WaterMarkColor = Color.FromArgb(109, 109, 109);
            this.invoiceNoTextBox.WaterMarkFont = new Font("Segoe UI", 12F, FontStyle.Italic, GraphicsUnit.Pixel);
            this.invoiceNoTextBox.TextChanged += new EventHandler(this.invoiceNoTextBox_TextChanged);
            this.invoiceNoTextBox.KeyPress += new KeyPressEventHandler(this.invoiceNoTextBox_KeyPress);
            // 
            // waybillPanel
            // 
            this.waybillPanel.Controls.Add(this.metroLabel7);
            this.waybillPanel.Controls.Add(this.waybillNoTextBox);
            this.waybillPanel.Controls.Add(this.dateTimePicker1);
            this.waybillPanel.Controls.Add(this.metroLabel6);
            this.waybillPanel.HorizontalScrollbarBarColor = true;
            this.waybillPanel.HorizontalScrollbarHighlightOnWheel = false;
            this.waybillPanel.HorizontalScrollbarSize = 10;
            this.waybillPanel.Location = new Point(3, 46);
            this.waybillPanel.Name = "waybillPanel";
            this.waybillPanel.Size = new Size(380, 69);
            this.waybillPanel.TabIndex = 33;
            this.waybillPanel.VerticalScrollbarBarColor = true;
            this.waybillPanel.VerticalScrollbarHighlightOnWheel = false;
            this.waybillPanel.VerticalScrollbarSize = 10;
            // 
            // metroLabel7
            // 
            this.metroLabel7.Location = new Point(23, 45);
            this.metroLabel7.Name = "metroLabel7";
            this.metroLabel7.Size = new Size(102, 19);
            this.metroLabel7.TabIndex = 30;
            this.metroLabel7.Text = "* Sevk No :";
            // 
            // waybillNoTextBox
            // 
            this.waybillNoTextBox.CharacterCasing = CharacterCasing.Upper;
            this.waybillNoTextBox.CustomButton.Image = null;
            this.waybillNoTextBox.CustomButton.Location = new Point(191, 1);
            this.waybillNoTextBox.CustomButton.Name = "";
            this.waybillNoTextBox.CustomButton.Size = new Size(27, 27);
            this.waybillNoTextBox.CustomButton.Style = MetroFramework.MetroColorStyle.Blue;
            this.waybillNoTextBox.CustomButton.TabIndex = 1;
            this.waybillNoTextBox.CustomButton.Theme = MetroFramework.MetroThemeStyle.Light;
            this.waybillNoTextBox.CustomButton.UseSelectable = true;
            this.waybillNoTextBox.CustomButton.Visible = false;
            this.waybillNoTextBox.FontSize = MetroFramework.MetroTextBoxSize.Tall;
            this.waybillNoTextBox.ForeColor = SystemColors.WindowText;
            this.waybillNoTextBox.Lines = new string[0];
            this.waybillNoTextBox.Location = new Point(131, 36);
            this.waybillNoTextBox.MaxLength = 16;
            this.waybillNoTextBox.Name = "waybillNoTextBox";
            this.waybillNoTextBox.PasswordChar = '\0';
            this.waybillNoTextBox.ScrollBars = ScrollBars.None;
            this.waybillNoTextBox.SelectedText = "";
            this.waybillNoTextBox.SelectionLength = 0;
            this.waybillNoTextBox.SelectionStart = 0;
            this.waybillNoTextBox.Size = new Size(219, 29);
            this.waybillNoTextBox.TabIndex = 6;
            this.waybillNoTextBox.UseSelectable = true;
            this.waybillNoTextBox.WaterMark = "Sevk Numarası";
            this.waybillNoTextBox.WaterMarkColor = Color.FromArgb(109, 109, 109);
            this.waybillNoTextBox.WaterMarkFont = new Font("Segoe UI", 12F, FontStyle.Italic, GraphicsUnit.Pixel);
            this.waybillNoTextBox.TextChanged += new EventHandler(this.waybillNoTextBox_TextChanged);
            this.waybillNoTextBox.KeyPress += new KeyPressEventHandler(this.waybillNoTextBox_KeyPress);
            // 
            // dateTimePicker1
            // 
            this.dateTimePicker1.CustomFormat = "dd.MM.yyyy HH:mm";
            this.dateTimePicker1.Font = new Font("Microsoft Sans Serif", 15F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(162)));
            this.dateTimePicker1.Format = DateTimePickerFormat.Custom;
            this.dateTimePicker1.Location = new Point(131, 1);
            this.dateTimePicker1.Margin = new Padding(2);
            this.dateTimePicker1.Name = "dateTimePicker1";
            this.dateTimePicker1.Size = new Size(219, 30);
            this.dateTimePicker1.TabIndex = 5;
            // 
            // metroLabel6
            // 
            this.metroLabel6.Location = new Point(21, 12);
            this.metroLabel6.Name = "metroLabel6";
            this.metroLabel6.Size = new Size(104, 19);
            this.metroLabel6.TabIndex = 27;
            this.metroLabel6.Text = "* Sevk Tarihi :";
            // 
            // panel1
            // 
            this.panel1.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.panel1.BackColor = Color.White;
            this.panel1.Controls.Add(this.label7);
            this.panel1.Controls.Add(this.label10);
            this.panel1.Controls.Add(this.generalTotalLabel);
            this.panel1.Controls.Add(this.label1);
            this.panel1.Controls.Add(this.label8);
            this.panel1.Controls.Add(this.totalDiscountLabel);
            this.panel1.Controls.Add(this.label9);
            this.panel1.Controls.Add(this.label6);
            this.panel1.Controls.Add(this.totalKdvLabel);
            this.panel1.Controls.Add(this.totalQuantityLabel);
            this.panel1.Controls.Add(this.label5);
            this.panel1.Controls.Add(this.label2);
            this.panel1.Controls.Add(this.label4);
            this.panel1.Controls.Add(this.totalBalanceLabel);
            this.panel1.Location = new Point(20, 489);
            this.panel1.Name = "panel1";
            this.panel1.Size = new Size(984, 97);
            this.panel1.TabIndex = 31;
            // 
            // label7
            // 
            this.label7.Anchor = AnchorStyles.Left;
            this.label7.BackColor = Color.White;
            this.label7.FlatStyle = FlatStyle.Popup;
            this.label7.Font = new Font("Segoe UI", 30F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(162)));
            this.label7.ForeColor = Color.Black;
            this.label7.Image = Resources.turkishlira32;
            this.label7.Location = new Point(947, 41);
            this.label7.Name = "label7";
            this.label7.Size = new Size(35, 46);
            this.label7.TabIndex = 30;
            this.label7.TextAlign = ContentAlignment.MiddleRight;
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Font = new Font("Segoe UI", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(162)));
            this.label10.ForeColor = SystemColors.MenuText;
            this.label10.Location = new Point(796, 11);
            this.label10.Margin = new Padding(2, 0, 2, 0);
            this.label10.Name = "label10";
            this.label10.Size = new Size(185, 21);
            this.label10.TabIndex = 28;
            this.label10.Text = "KDV Dahil Fatura Toplamı";
            // 
            // generalTotalLabel
            // 
            this.generalTotalLabel.BackColor = Color.White;
            this.generalTotalLabel.FlatStyle = FlatStyle.Popup;
            this.generalTotalLabel.Font = new Font("Segoe UI", 24F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(162)));
            this.generalTotalLabel.ForeColor = Color.Black;
            this.generalTotalLabel.Location = new Point(773, 34);
            this.generalTotalLabel.Name = "generalTotalLabel";
            this.generalTotalLabel.Size = new Size(182, 53);
            this.generalTotalLabel.TabIndex = 29;
            this.generalTotalLabel.Text = "0.00";
            this.generalTotalLabel.TextAlign = ContentAlignment.MiddleRight;
            // 
            // label1
            // 
            this.label1.Anchor = AnchorStyles.Left;
            this.label1.BackColor = Color.White;
            this.label1.FlatStyle = FlatStyle.Popup;
            this.label1.Font = new Font("Segoe UI", 30F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(162)));
            this.label1.ForeColor = Color.Black;
            this.label1.Image = Resources.turkishlira32;
            this.label1.Location = new Point(308, 41);
            this.label1.Name = "label1";
            this.label1.Size = new Size(35, 46);
            this.label1.TabIndex = 27;
            this.label1.TextAlign = ContentAlignment.MiddleRight;
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Font = new Font("Segoe UI", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(162)));
            this.label8.ForeColor = SystemColors.MenuText;
            this.label8.Location = new Point(193, 11);
            this.label8.Margin = new Padding(2, 0, 2, 0);
            this.label8.Name = "label8";
            this.label8.Size = new Size(159, 21);
            this.label8.TabIndex = 25;
            this.label8.Text = "İskonto Tutar Toplamı";
            // 
            // totalDiscountLabel
            // 
            this.totalDiscountLabel.BackColor = Color.White;
            this.totalDiscountLabel.FlatStyle = FlatStyle.Popup;
            this.totalDiscountLabel.Font = new Font("Segoe UI", 24F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(162)));
            this.totalDiscountLabel.ForeColor = Color.Black;
            this.totalDiscountLabel.Location = new Point(133, 34);
            this.totalDiscountLabel.Name = "totalDiscountLabel";
            this.totalDiscountLabel.Size = new Size(182, 53);
            this.totalDiscountLabel.TabIndex = 26;
            this.totalDiscountLabel.Text = "0.00";
            this.totalDiscountLabel.TextAlign = ContentAlignment.MiddleRight;
            // 
            // label9
            // 
            this.label9.Anchor = AnchorStyles.Left;
            this.label9.BackColor = Color.White;
            this.label9.FlatStyle = FlatStyle.Popup;
            this.label9.Font = new Font("Segoe UI", 30F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(162)));
            this.label9.ForeColor = Color.Black;
            this.label9.Image = Resources.turkishlira32;
            this.label9.Location = new Point(531, 41);
            this.label9.Name = "label9";
            this.label9.Size = new Size(35, 46);
            this.label9.TabIndex = 24;
            this.label9.TextAlign = ContentAlignment.MiddleRight;
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Font = new Font("Segoe UI", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(162)));
            this.label6.ForeColor = SystemColors.MenuText;
            this.label6.Location = new Point(416, 11);
            this.label6.Margin = new Padding(2, 0, 2, 0);
            this.label6.Name = "label6";
            this.label6.Size = new Size(138, 21);
            this.label6.TabIndex = 22;
            this.label6.Text = "KDV Tutar Toplamı";
            // 
            // totalKdvLabel
            // 
            this.totalKdvLabel.BackColor = Color.White;
            this.totalKdvLabel.FlatStyle = FlatStyle.Popup;
            this.totalKdvLabel.Font = new Font("Segoe UI", 24F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(162)));
            this.totalKdvLabel.ForeColor = Color.Black;
            this.totalKdvLabel.Location = new Point(356, 34);
            this.totalKdvLabel.Name = "totalKdvLabel";
            this.totalKdvLabel.Size = new Size(182, 53);
            this.totalKdvLabel.TabIndex = 23;
            this.totalKdvLabel.Text = "0.00";
            this.totalKdvLabel.TextAlign = ContentAlignment.MiddleRight;
            // 
            // totalQuantityLabel
            // 
            this.totalQuantityLabel.BackColor = Color.White;
            this.totalQuantityLabel.FlatStyle = FlatStyle.Popup;
            this.totalQuantityLabel.Font = new Font("Segoe UI", 24F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(162)));
            this.totalQuantityLabel.ForeColor = Color.Black;
            this.totalQuantityLabel.Location = new Point(8, 34);
            this.totalQuantityLabel.Name = "totalQuantityLabel";
            this.totalQuantityLabel.Size = new Size(109, 53);
            this.totalQuantityLabel.TabIndex = 21;
            this.totalQuantityLabel.Text = "0";
            this.totalQuantityLabel.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // label5
            // 
            this.label5.Anchor = AnchorStyles.Left;
            this.label5.BackColor = Color.White;
            this.label5.FlatStyle = FlatStyle.Popup;
            this.label5.Font = new Font("Segoe UI", 30F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(162)));
            this.label5.ForeColor = Color.Black;
            this.label5.Image = Resources.turkishlira32;
            this.label5.Location = new Point(745, 41);
            this.label5.Name = "label5";
            this.label5.Size = new Size(35, 46);
            this.label5.TabIndex = 20;
            this.label5.TextAlign = ContentAlignment.MiddleRight;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new Font("Segoe UI", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(162)));
            this.label2.ForeColor = SystemColors.MenuText;
            this.label2.Location = new Point(12, 11);
            this.label2.Margin = new Padding(2, 0, 2, 0);
            this.label2.Name = "label2";
            this.label2.Size = new Size(113, 21);
            this.label2.TabIndex = 7;
            this.label2.Text = "Miktar Toplamı";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Font = new Font("Segoe UI", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(162)));
            this.label4.ForeColor = SystemColors.MenuText;
            this.label4.Location = new Point(620, 11);
            this.label4.Margin = new Padding(2, 0, 2, 0);
            this.label4.Name = "label4";
            this.label4.Size = new Size(151, 21);
            this.label4.TabIndex = 9;
            this.label4.Text = "Fatura Tutar Toplamı";
            // 
            // totalBalanceLabel
            // 
            this.totalBalanceLabel.BackColor = Color.White;
            this.totalBalanceLabel.FlatStyle = FlatStyle.Popup;
            this.totalBalanceLabel.Font = new Font("Segoe UI", 24F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(162)));
            this.totalBalanceLabel.ForeColor = Color.Black;
            this.totalBalanceLabel.Location = new Point(571, 34);
            this.totalBalanceLabel.Name = "totalBalanceLabel";
            this.totalBalanceLabel.Size = new Size(182, 53);
            this.totalBalanceLabel.TabIndex = 15;
            this.totalBalanceLabel.Text = "0.00";
            this.totalBalanceLabel.TextAlign = ContentAlignment.MiddleRight;
            // 
            // TUTAR
            // 
            this.TUTAR.HeaderText = "TUTAR";
            this.TUTAR.MinimumWidth = 100;
            this.TUTAR.Name = "TUTAR";
            this.TUTAR.ReadOnly = true;
            // 
            // SALESPRICE
            // 
            this.SALESPRICE.AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
            this.SALESPRICE.DataPropertyName = "SALESPRICE";
            this.SALESPRICE.HeaderText = "SATIŞ FİYATI";
            this.SALESPRICE.MinimumWidth = 110;
            this.SALESPRICE.Name = "SALESPRICE";
            this.SALESPRICE.ReadOnly = true;
            this.SALESPRICE.Width = 110;
            // 
            // BUYINGPRICE
            // 
            this.BUYINGPRICE.AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
            this.BUYINGPRICE.DataPropertyName = "BUYINGPRICE";
            this.BUYINGPRICE.HeaderText = "BİRİM FİYATI";
            this.BUYINGPRICE.MinimumWidth = 115;
            this.BUYINGPRICE.Name = "BUYINGPRICE";
            this.BUYINGPRICE.ReadOnly = true;
            this.BUYINGPRICE.Width = 115;
            // 
            // TIMESTAMP
            // 
            this.TIMESTAMP.AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
            this.TIMESTAMP.DataPropertyName = "CREATEDDATE";
            this.TIMESTAMP.HeaderText = "EKLEME ZAMANI";
            this.TIMESTAMP.MinimumWidth = 162;
            this.TIMESTAMP.Name = "TIMESTAMP";
            this.TIMESTAMP.ReadOnly = true;
            this.TIMESTAMP.Width = 162;
            // 
            // KDV2
            // 
            this.KDV2.HeaderText = "KDV";
            this.KDV2.MinimumWidth = 135;
            this.KDV2.Name = "KDV2";
            this.KDV2.ReadOnly = true;
            this.KDV2.Width = 135;
            // 
            // DISCOUNT2
            // 
            this.DISCOUNT2.HeaderText = "İSKONTO";
            this.DISCOUNT2.MinimumWidth = 135;
            this.DISCOUNT2.Name = "DISCOUNT2";
            this.DISCOUNT2.ReadOnly = true;
            this.DISCOUNT2.Width = 135;
            // 
            // UNIT
            // 
            this.UNIT.DataPropertyName = "UNIT";
            this.UNIT.HeaderText = "BİRİM";
            this.UNIT.MinimumWidth = 95;
            this.UNIT.Name = "UNIT";
            this.UNIT.ReadOnly = true;
            this.UNIT.Width = 95;
            // 
            // QUANTITY
            // 
            this.QUANTITY.AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
            this.QUANTITY.DataPropertyName = "QUANTITY";
            this.QUANTITY.HeaderText = "MİKTARI";
            this.QUANTITY.MinimumWidth = 70;
            this.QUANTITY.Name = "QUANTITY";
            this.QUANTITY.ReadOnly = true;
            this.QUANTITY.Width = 70;
            // 
            // NAME
            // 
            this.NAME.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            this.NAME.DataPropertyName = "NAME";
            this.NAME.HeaderText = "ÜRÜN ADI (CİNSİ)";
            this.NAME.MinimumWidth = 148;
            this.NAME.Name = "NAME";
            this.NAME.ReadOnly = true;
            // 
            // BARCODE
            // 
            this.BARCODE.AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
            this.BARCODE.DataPropertyName = "BARCODE";
            this.BARCODE.HeaderText = "BARKODU";
            this.BARCODE.MinimumWidth = 142;
            this.BARCODE.Name = "BARCODE";
            this.BARCODE.ReadOnly = true;
            this.BARCODE.Width = 142;
            // 
            // NO
            // 
            this.NO.HeaderText = "#";
            this.NO.MinimumWidth = 6;
            this.NO.Name = "NO";
            this.NO.ReadOnly = true;
            this.NO.Width = 125;
            // 
            // salesGrid
            // 
            this.salesGrid.AllowUserToAddRows = false;
            this.salesGrid.AllowUserToDeleteRows = false;
            this.salesGrid.AllowUserToOrderColumns = true;
            this.salesGrid.AllowUserToResizeRows = false;
            this.salesGrid.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.salesGrid.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.AllCells;
            this.salesGrid.BackgroundColor = Color.FromArgb(255, 255, 255);
            this.salesGrid.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.salesGrid.CellBorderStyle = DataGridViewCellBorderStyle.None;
            this.salesGrid.ClipboardCopyMode = DataGridViewClipboardCopyMode.Disable;
            this.salesGrid.ColumnHeadersBorderStyle = DataGridViewHeaderBorderStyle.Sunken;
            headerStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
            headerStyle.BackColor = Color.FromArgb(0, 174, 219);
            headerStyle.Font = new Font("Segoe UI", 14F, FontStyle.Regular, GraphicsUnit.Pixel);
            headerStyle.ForeColor = Color.FromArgb(255, 255, 255);
            headerStyle.SelectionBackColor = Color.FromArgb(0, 198, 247);
            headerStyle.SelectionForeColor = Color.FromArgb(17, 17, 17);
            headerStyle.WrapMode = DataGridViewTriState.True;
            this.salesGrid.ColumnHeadersDefaultCellStyle = headerStyle;
            this.salesGrid.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.salesGrid.Columns.AddRange(new DataGridViewColumn[] {
            this.NO,
            this.BARCODE,
            this.NAME,
            this.QUANTITY,
            this.UNIT,
            this.DISCOUNT2,
            this.KDV2,
            this.TIMESTAMP,
            this.BUYINGPRICE,
            this.SALESPRICE,
            this.TUTAR});
            this.salesGrid.Cursor = Cursors.Default;
            cellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
            cellStyle.BackColor = Color.FromArgb(255, 255, 255);
            cellStyle.Font = new Font("Segoe UI", 11F, FontStyle.Regular, GraphicsUnit.Pixel);
            cellStyle.ForeColor = Color.FromArgb(136, 136, 136);
            cellStyle.SelectionBackColor = Color.FromArgb(0, 198, 247);
            cellStyle.SelectionForeColor = Color.FromArgb(17, 17, 17);
            cellStyle.WrapMode = DataGridViewTriState.False;
            this.salesGrid.DefaultCellStyle = cellStyle;
            this.salesGrid.EnableHeadersVisualStyles = false;
            this.salesGrid.Font = new Font("Segoe UI", 11F, FontStyle.Regular, GraphicsUnit.Pixel);
            this.salesGrid.GridColor = Color.FromArgb(255, 255, 255);
            this.salesGrid.Location = new Point(20, 223);
            this.salesGrid.MultiSelect = false;
            this.salesGrid.Name = "salesGrid";
            this.salesGrid.ReadOnly = true;
            this.salesGrid.RowHeadersBorderStyle = DataGridViewHeaderBorderStyle.None;
            rowHeaderStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
            rowHeaderStyle.BackColor = Color.FromArgb(0, 174, 219);
            rowHeaderStyle.Font = new Font("Segoe UI", 11F, FontStyle.Regular, GraphicsUnit.Pixel);
            rowHeaderStyle.ForeColor = Color.FromArgb(255, 255, 255);
            rowHeaderStyle.SelectionBackColor = Color.FromArgb(0, 198, 247);
            rowHeaderStyle.SelectionForeColor = Color.FromArgb(17, 17, 17);
            rowHeaderStyle.WrapMode = DataGridViewTriState.True;
            this.salesGrid.RowHeadersDefaultCellStyle = rowHeaderStyle;
            this.salesGrid.RowHeadersVisible = false;
            this.salesGrid.RowHeadersWidth = 51;
            this.salesGrid.RowHeadersWidthSizeMode = DataGridViewRowHeadersWidthSizeMode.DisableResizing;
            rowsStyle.Font = new Font("Segoe UI", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(162)));
            rowsStyle.ForeColor = Color.Black;
            this.salesGrid.RowsDefaultCellStyle = rowsStyle;
            this.salesGrid.RowTemplate.DividerHeight = 1;
            this.salesGrid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            this.salesGrid.Size = new Size(981, 260);
            this.salesGrid.TabIndex = 29;
            this.salesGrid.UseCustomBackColor = true;
            this.salesGrid.UseCustomForeColor = true;
            this.salesGrid.UseStyleColors = true;
            this.salesGrid.DoubleClick += new EventHandler(this.salesGrid_DoubleClick);
            // 
            // AddInvoicePage
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(1024, 600);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.salesGrid);
            this.Controls.Add(this.createInvButton);
            this.Controls.Add(this.groupBox1);
            this.DisplayHeader = false;
            this.MaximizeBox = false;
            this.Movable = false;
            this.Name = "AddInvoicePage";
            this.Padding = new Padding(20, 30, 20, 20);
            this.Resizable = false;
            this.ShadowType = MetroFormShadowType.None;
            this.Text = "AddInvoicePage";
            this.FormClosing += new FormClosingEventHandler(this.AddInvoicePage_FormClosing);
            this.Load += new EventHandler(this.AddInvoicePage_Load);
            this.KeyDown += new KeyEventHandler(this.AddInvoicePage_KeyDown);
            this.groupBox1.ResumeLayout(false);
            this.rightInputsFlowPanel.ResumeLayout(false);
            this.metroPanel1.ResumeLayout(false);
            this.waybillPanel.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.salesGrid)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
