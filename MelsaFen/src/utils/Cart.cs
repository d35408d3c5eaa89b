/*
 * Keeps the sale in progress as a list of product lines and a running total. Every add, remove,
 * decrement and quantity change adjusts the total by quantity times the chosen price tier, rather
 * than recomputing it from the lines. AddToCart turns a scanned code into a product, trying a
 * scale-label prefix when the full code is unknown, and lets an admin register codes that are
 * still unknown. It then prompts over loss-making or zero prices and works out the added quantity
 * from a gram dialog, a weight field in the label or a piece count. submitSales and returnProduct
 * turn the lines into sales rows under one transaction id, store them and empty the cart. The
 * integer otherPrice picks SALESPRICE2 to SALESPRICE5 for values 1 to 4 and falls back to
 * SALESPRICE, so callers pass the same tier to each method for the total to stay consistent.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using MelsaFen.Component.SalesPages;
using MelsaFen.Data.utils;

namespace MelsaFen.utils
{
    /// <summary>
    /// State lives per instance: cartList and totalPrice change together, so code that edits
    /// cartList directly bypasses the running total.
    /// </summary>
    class Cart
    {
        /// <summary>
        /// Holds at most one line per barcode key. AddToCart keeps this by merging repeat scans
        /// into the existing line, and the other methods rely on it because they look lines up with
        /// SingleOrDefault, which throws if two lines share a barcode.
        /// </summary>
        public List<BARCODEDIMENSION> cartList = new List<BARCODEDIMENSION>();
        /// <summary>
        /// Running sum of quantity times price for each change made through this class. It is never
        /// rebuilt from cartList, so it reflects the tier passed on each call.
        /// </summary>
        public double totalPrice;
        /// <summary>
        /// Single database gateway used by every method and by the settings cache.
        /// </summary>
        DBOperations dbo = new DBOperations();

        // Terazi tiplerini cache'ler (performans optimizasyonu)
        // Her barkod taramasında DB'ye gitmek yerine 1 kez okuyup cache'liyoruz
        private string _cachedScalesType;
        /// <summary>
        /// Scale-label layout: the first _cachedScalesBeginCount characters identify the product,
        /// and the next _cachedScalesEndCount characters carry the weight or amount.
        /// </summary>
        private int _cachedScalesBeginCount;
        private int _cachedScalesEndCount;
        private UNITDIMENSION _cachedKG;
        private UNITDIMENSION _cachedGram;
        private UNITDIMENSION _cachedBarcodeScales;
        /// <summary>
        /// Set once the cache is filled and never reset, so later changes to scale settings or
        /// units in the database are not seen by an existing Cart.
        /// </summary>
        private bool _settingsLoaded = false;

        /// <summary>
        /// Terazi ayarlarını cache'ler (performans optimizasyonu).
        /// </summary>
        private void EnsureSettingsLoaded()
        {
            // After the first success this returns at once; the first call makes six database
            // reads. If any read or conversion throws, the flag stays false and the next call
            // tries again.
            if (_settingsLoaded) return;
            _cachedScalesType = dbo.GetScalesType();
            _cachedScalesBeginCount = Convert.ToInt32(dbo.GetScalesBeginCount());
            _cachedScalesEndCount = Convert.ToInt32(dbo.GetScalesEndCount());
            _cachedKG = dbo.GetKG();
            _cachedGram = dbo.GetGramUnit();
            _cachedBarcodeScales = dbo.GetBarcodeScales();
            _settingsLoaded = true;
        }

        /// <summary>
        /// Returns true only when a line was added or merged and the total was raised. Each early
        /// exit after a dialog or a bad scale label returns false without touching cartList or
        /// totalPrice. otherPrice selects the tier, showInsertGramPage false skips the gram dialog,
        /// orderProductGram supplies a known weight instead of asking, and pieceCountOverride sets
        /// how many pieces a plain product adds.
        /// </summary>
        public bool AddToCart(IWin32Window owner, string barcode, bool showInsertGramPage = true, int otherPrice = 0, double? orderProductGram = 0, double? pieceCountOverride = null)
        {
            EnsureSettingsLoaded();

            double productWeight = 0;
            // Local function: an override above 0 and up to 1000 is used as is, and anything else
            // falls back to 1. For example, 12 adds 12 pieces, while 0, null or 2000 add one.
            double pieceCount() => pieceCountOverride.HasValue && pieceCountOverride.Value > 0 && pieceCountOverride.Value <= 1000
                ? pieceCountOverride.Value
                : 1;
            string scalesType = _cachedScalesType;
            bool barcodeScalesProduct = false;
            var beginCountValue= _cachedScalesBeginCount;
            int scalesBeginCount = beginCountValue;
            var endCountValue= _cachedScalesEndCount;
            int scalesEndCount = endCountValue;
            bool result = false;
            Formatter f = new Formatter();




            BARCODEDIMENSION existProduct = dbo.GetProduct(barcode);
            // A code that is not a known barcode but is long enough to hold both scale fields is
            // tried as a scale label by its prefix. With a begin count of 7 and an end count of 5,
            // a 13-character code is looked up by its first 7 characters.
            if (existProduct == null && barcode.Length >= scalesBeginCount + scalesEndCount)
            {
                string barcodeScalesProductBarcode = barcode.Substring(0, scalesBeginCount);
                existProduct = dbo.GetBarcodeScalesProduct(barcodeScalesProductBarcode);
            }


            if (existProduct == null)
            {
                // Only a user whose STATUS is Admin, in any letter case, may register an unknown
                // barcode; anyone else gets a warning and the scan is rejected.
                if (!string.Equals(MainPage.user[0].STATUS, "Admin", StringComparison.OrdinalIgnoreCase))
                {
                    GardatixMessageBox.GardatixMessageBox.Show(owner,
                        String.Format(TranslateHelper.checkAndTranslate("Ürün ekleme yetkiniz yok! Lütfen market sahibi ile iletişime geçin."), Array.Empty<object>()),
                        "Uyarı", MessageBoxButtons.OK, MessageBoxIcon.Warning, true);
                    return false;
                }
                DialogResult dr = GardatixMessageBox.GardatixMessageBox.Show(owner,
                    String.Format(TranslateHelper.checkAndTranslate("Ürün kayıtlı değil. Bu ürünü eklemek ister misiniz?"), Array.Empty<object>()),
                    "Uyarı", MessageBoxButtons.YesNo, MessageBoxIcon.Question, true);
                Business.Logger.Info("Barcode not found on salespage", barcode);
                if (dr == DialogResult.Yes)
                {
                    // The new-product dialog gets the full scanned code, and the product is read
                    // again by that same code. If the dialog closes without saving, the lookup
                    // stays null and the scan returns false.
                    Component.StockPages.AddProductDialogHelper.ShowNewProductDialog(owner, barcode);
                    existProduct = dbo.GetProduct(barcode);
                    Business.Logger.Info("New barcode added on salespage", barcode);
                    if (existProduct == null)
                    {

                        return result;
                    }
                }else
                    return false;
            }
            
            // Tier choice: otherPrice 1 to 4 picks SALESPRICE2 to SALESPRICE5 when that tier is
            // set, and any other value or a null tier uses SALESPRICE. With otherPrice 3 and
            // SALESPRICE4 null, the base price is used.
            double productPrice;
            if (otherPrice != 0)
            {
                if (otherPrice == 1 && existProduct.SALESPRICE2 != null)
                {
                    productPrice = (double)existProduct.SALESPRICE2;
                }
                else if (otherPrice == 2 && existProduct.SALESPRICE3 != null)
                {
                    productPrice = (double)existProduct.SALESPRICE3;
                }
                else if (otherPrice == 3 && existProduct.SALESPRICE4 != null)
                {
                    productPrice = (double)existProduct.SALESPRICE4;
                }
                else if (otherPrice == 4 && existProduct.SALESPRICE5 != null)
                {
                    productPrice = (double)existProduct.SALESPRICE5;
                }
                else
                {
                    productPrice = existProduct.SALESPRICE;
                }
            }
            else
            {
                productPrice = existProduct.SALESPRICE;
            }


            // ?barkodlu terazi ile satiş stoguna boş ürün girildiğinde de işlem yapiyordu bunun için düzenleme eklendi
            while ((productPrice < existProduct.BUYINGPRICE || productPrice == 0) && barcode != "%İ" && barcode != "-İ" && barcode != "%M")
            {
                // The loop runs while the chosen price is below the buying price or zero, except
                // for three fixed special barcodes. Each pass re-reads the price from the possibly
                // reloaded product, so the loop ends only when the edited price passes both checks
                // or the user declines. If the user declines, the sale goes on at the price last
                // read.
                if (otherPrice != 0)
                {
                    if (otherPrice == 1 && existProduct.SALESPRICE2 != null)
                    {
                        productPrice = (double)existProduct.SALESPRICE2;
                    }
                    else if (otherPrice == 2 && existProduct.SALESPRICE3 != null)
                    {
                        productPrice = (double)existProduct.SALESPRICE3;
                    }
                    else if (otherPrice == 3 && existProduct.SALESPRICE4 != null)
                    {
                        productPrice = (double)existProduct.SALESPRICE4;
                    }
                    else if (otherPrice == 4 && existProduct.SALESPRICE5 != null)
                    {
                        productPrice = (double)existProduct.SALESPRICE5;
                    }
                    else
                    {
                        productPrice = existProduct.SALESPRICE;
                    }
                }
                else
                {
                    productPrice = existProduct.SALESPRICE;
                }


                // The loss check comes first, so a price of 0 with a buying price of 5 shows the
                // loss warning. The zero-price warning appears only when the buying price is not
                // above zero.
                if (productPrice < existProduct.BUYINGPRICE)
                {
                    if (GardatixMessageBox.GardatixMessageBox.Show(owner,
                        "\n\n" + String.Format(TranslateHelper.checkAndTranslate("Zararına satış tespit edildi. Bu ürünün ALIŞ fiyatı, SATIŞ fiyatından yüksek kaydedilmiş. Değiştirmek ister misiniz?"), Array.Empty<object>()),
                        String.Format(TranslateHelper.checkAndTranslate("Uyarı!"), Array.Empty<object>()),
                        MessageBoxButtons.YesNo,
                        MessageBoxIcon.Warning, true) == DialogResult.Yes)
                    {
                        Component.StockPages.WpfAddEditProductWindow.ShowDialogFromWinForms(owner, existProduct.BARCODE);
                        // The product is reloaded by its own barcode. For a scale label that
                        // barcode is the prefix, not the full label.
                        existProduct = dbo.GetProduct(existProduct.BARCODE);
                    }
                    else
                    {
                        break;
                    }
                }
                else if (productPrice == 0)
                {
                    if (GardatixMessageBox.GardatixMessageBox.Show(owner,
                        "\n\n" + String.Format(TranslateHelper.checkAndTranslate("Ürünün fiyatı 0 TL olarak kayıtlı. Değiştirmek ister misiniz?"), Array.Empty<object>()),
                        String.Format(TranslateHelper.checkAndTranslate("Uyarı!"), Array.Empty<object>()),
                        MessageBoxButtons.YesNo,
                        MessageBoxIcon.Warning, true) == DialogResult.Yes)
                    {
                        Component.StockPages.WpfAddEditProductWindow.ShowDialogFromWinForms(owner, existProduct.BARCODE);
                        existProduct = dbo.GetProduct(existProduct.BARCODE);
                    }
                    else
                    {
                        break;
                    }
                }
            }

            // Unit records come from the cache filled by EnsureSettingsLoaded. Any of them may be
            // null, and then no product matches that unit.
            var kgUnit = _cachedKG;
            var barcodeScalesUnit = _cachedBarcodeScales;
            var gramUnit = _cachedGram;

            if (existProduct != null)
            {
                // Scale-label products are recognised by unit, not by how they were found. A
                // scale-unit product scanned by its own full barcode still goes through label
                // parsing below and fails it if the code is too short.
                barcodeScalesProduct = barcodeScalesUnit != null && existProduct.UNITID == barcodeScalesUnit.UNITID;

                // Scale lines are matched by the first scalesBeginCount characters, so labels
                // printed for the same product with different weights merge into one cart line.
                // Other products are matched by the whole code.
                bool exist = cartList.Any(x => x.BARCODE == (barcodeScalesProduct ? barcode.Substring(0, scalesBeginCount) : barcode));

                //? buraya kadar product gramda olup olmadigini gormek icin kullandik.
                bool isKG = kgUnit != null && existProduct.UNITID == kgUnit.UNITID;
                // isKG and isGram are kept apart because they scale differently. Gram input is
                // divided by 1000 for kilogram products, while gram products keep the grams and
                // have their prices divided by 1000 instead.
                bool isGram = gramUnit != null && existProduct.UNITID == gramUnit.UNITID;
                bool isGramProduct = (isKG || isGram);
                double gram = 0;

                // With showInsertGramPage false, gram stays 0 for weighed products, so the line
                // gets no quantity and the total does not change. An orderProductGram other than 0
                // is taken as is, without the kilogram division that dialog input gets.
                if (isGramProduct && showInsertGramPage)
                {
                    if (orderProductGram == 0)
                    {
                        var numberPad = new Component.SalesPages.WpfGramDialog();

                        // Cancelling the dialog or leaving it empty returns false before the cart
                        // is touched. The typed value is in grams: 250 on a kilogram product
                        // becomes 0.25, and on a gram product it stays 250.
                        bool? dialogResult = numberPad.ShowDialog();
                        if (dialogResult == true && !string.IsNullOrEmpty(numberPad.GramValue))
                        {
                            double gramInput = f.formatCurrency(numberPad.GramValue.Trim());
                            gram = isKG ? gramInput / 1000 : gramInput;
                        }
                        else
                        {
                            return false;
                        }

                    }else
                        gram = f.formatCurrency(orderProductGram.ToString());
                }

                BARCODEDIMENSION product;
                if (exist)
                {
                    product = cartList.Find(x => x.BARCODE == (barcodeScalesProduct ? barcode.Substring(0, scalesBeginCount) : barcode));
                    if (isGramProduct)
                    {
                        // Weighed lines add the new weight to what they hold; 0.25 kg scanned onto
                        // a line of 0.5 kg gives 0.75.
                        product.QUANTITY += isGramProduct ? gram : 1;
                    }
                    else if (barcodeScalesProduct)
                    {
                        if (barcode.Length >= scalesBeginCount + scalesEndCount)
                        {
                            if (scalesType == "1")
                            {
                                try
                                {
                                    productWeight = Convert.ToDouble(barcode.Substring(scalesBeginCount, scalesEndCount)) / 1000;
                                }
                                catch
                                {
                                    GardatixMessageBox.GardatixMessageBox.Show(owner,
                                        "\n\n" + String.Format(TranslateHelper.checkAndTranslate("Girilen barkod, barkodlu terazi sistemine kayıtlıdır. Fakat satış ekranına eklenebilecek formatta girilmemiş!"), Array.Empty<object>()),
                                        String.Format(TranslateHelper.checkAndTranslate("Uyarı!"), Array.Empty<object>()),
                                        MessageBoxButtons.OK,
                                        MessageBoxIcon.Warning, true);
                                    return result;
                                }
                            }
                            else if (scalesType == "2")
                            {
                                // Scale type "2" reads the field as an amount of money and derives
                                // the weight by dividing by the base SALESPRICE, not the chosen
                                // tier: "00045" at a price of 30 gives 1.5. A price of 0 or less,
                                // an unparsable field, or a result that is not a positive finite
                                // number shows the format warning and returns false.
                                if (existProduct.SALESPRICE <= 0 ||
                                    !double.TryParse(barcode.Substring(scalesBeginCount, scalesEndCount), NumberStyles.Any, CultureInfo.InvariantCulture, out double scanValue))
                                {
                                    GardatixMessageBox.GardatixMessageBox.Show(owner,
                                        "\n\n" + String.Format(TranslateHelper.checkAndTranslate("Girilen barkod, barkodlu terazi sistemine kayıtlıdır. Fakat satış ekranına eklenebilecek formatta girilmemiş!"), Array.Empty<object>()),
                                        String.Format(TranslateHelper.checkAndTranslate("Uyarı!"), Array.Empty<object>()),
                                        MessageBoxButtons.OK,
                                        MessageBoxIcon.Warning, true);
                                    return false;
                                }

                                productWeight = scanValue / existProduct.SALESPRICE;
                                if (double.IsNaN(productWeight) || double.IsInfinity(productWeight) || productWeight <= 0)
                                {
                                    GardatixMessageBox.GardatixMessageBox.Show(owner,
                                        "\n\n" + String.Format(TranslateHelper.checkAndTranslate("Girilen barkod, barkodlu terazi sistemine kayıtlıdır. Fakat satış ekranına eklenebilecek formatta girilmemiş!"), Array.Empty<object>()),
                                        String.Format(TranslateHelper.checkAndTranslate("Uyarı!"), Array.Empty<object>()),
                                        MessageBoxButtons.OK,
                                        MessageBoxIcon.Warning, true);
                                    return false;
                                }
                            }
                        }
                        else
                        {
                            barcodeScalesProduct = false;
                            GardatixMessageBox.GardatixMessageBox.Show(owner,
                                "\n\n" + String.Format(TranslateHelper.checkAndTranslate("Girilen barkod, barkodlu terazi sistemine kayıtlıdır. Fakat satış ekranına eklenebilecek formatta girilmemiş!"), Array.Empty<object>()),
                                String.Format(TranslateHelper.checkAndTranslate("Uyarı!"), Array.Empty<object>()),
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Warning, true);
                            return false;
                        }
                        // With a scales type other than "1" or "2", no weight is read and
                        // productWeight stays 0, so the line and the total gain nothing.
                        product.QUANTITY += barcodeScalesProduct ? productWeight : 1;
                    }
                    else
                    {
                        // Plain products add pieceCount(), so a second scan of the same code
                        // raises the quantity instead of adding a line.
                        product.QUANTITY += pieceCount();
                    }
                }
                else
                {
                    if (barcodeScalesProduct)
                    {
                        // product is the object returned by the database lookup, so the price
                        // changes below are made on that object, which then becomes the cart line
                        // itself.
                        product = existProduct;

                        // Label parsing for a new line follows the same rules as for an existing
                        // line, with the same messages and the same false result on bad input.
                        if (barcode.Length >= scalesBeginCount + scalesEndCount)
                        {
                            if (scalesType == "1")
                            {
                                try
                                {
                                    productWeight = Convert.ToDouble(barcode.Substring(scalesBeginCount, scalesEndCount)) / 1000;
                                }
                                catch
                                {
                                    GardatixMessageBox.GardatixMessageBox.Show(owner,
                                        "\n\n" + String.Format(TranslateHelper.checkAndTranslate("Girilen barkod, barkodlu terazi sistemine kayıtlıdır. Fakat satış ekranına eklenebilecek formatta girilmemiş!"), Array.Empty<object>()),
                                        String.Format(TranslateHelper.checkAndTranslate("Uyarı!"), Array.Empty<object>()),
                                        MessageBoxButtons.OK,
                                        MessageBoxIcon.Warning, true);
                                    return result;
                                }
                            }
                            else if (scalesType == "2")
                            {
                                if (existProduct.SALESPRICE <= 0 ||
                                    !double.TryParse(barcode.Substring(scalesBeginCount, scalesEndCount), NumberStyles.Any, CultureInfo.InvariantCulture, out double scanValue))
                                {
                                    GardatixMessageBox.GardatixMessageBox.Show(owner,
                                        "\n\n" + String.Format(TranslateHelper.checkAndTranslate("Girilen barkod, barkodlu terazi sistemine kayıtlıdır. Fakat satış ekranına eklenebilecek formatta girilmemiş!"), Array.Empty<object>()),
                                        String.Format(TranslateHelper.checkAndTranslate("Uyarı!"), Array.Empty<object>()),
                                        MessageBoxButtons.OK,
                                        MessageBoxIcon.Warning, true);
                                    return false;
                                }

                                productWeight = scanValue / existProduct.SALESPRICE;
                                if (double.IsNaN(productWeight) || double.IsInfinity(productWeight) || productWeight <= 0)
                                {
                                    GardatixMessageBox.GardatixMessageBox.Show(owner,
                                        "\n\n" + String.Format(TranslateHelper.checkAndTranslate("Girilen barkod, barkodlu terazi sistemine kayıtlıdır. Fakat satış ekranına eklenebilecek formatta girilmemiş!"), Array.Empty<object>()),
                                        String.Format(TranslateHelper.checkAndTranslate("Uyarı!"), Array.Empty<object>()),
                                        MessageBoxButtons.OK,
                                        MessageBoxIcon.Warning, true);
                                    return false;
                                }
                            }
                        }
                        else
                        {
                            barcodeScalesProduct = false;
                            GardatixMessageBox.GardatixMessageBox.Show(owner,
                                "\n\n" + String.Format(TranslateHelper.checkAndTranslate("Girilen barkod, barkodlu terazi sistemine kayıtlıdır. Fakat satış ekranına eklenebilecek formatta girilmemiş!"), Array.Empty<object>()),
                                String.Format(TranslateHelper.checkAndTranslate("Uyarı!"), Array.Empty<object>()),
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Warning, true);
                            return false;
                        }
                    }
                    else
                        product = existProduct;
                    // Gram products get every price tier and the buying price divided by 1000,
                    // turning a per-kilogram price into a per-gram one: 200 becomes 0.2, so 250
                    // grams cost 50. This runs only when the line is created, so merged scans do
                    // not divide again, and later price reads from the line see per-gram values.
                    if (isGram)
                    {
                        product.SALESPRICE = product.SALESPRICE / 1000;
                        if (product.SALESPRICE2 != null)
                        {
                            product.SALESPRICE2 = product.SALESPRICE2 / 1000;
                        }
                        if (product.SALESPRICE3 != null)
                        {
                            product.SALESPRICE3 = product.SALESPRICE3 / 1000;
                        }
                        if (product.SALESPRICE4 != null)
                        {
                            product.SALESPRICE4 = product.SALESPRICE4 / 1000;
                        }
                        if (product.SALESPRICE5 != null)
                        {
                            product.SALESPRICE5 = product.SALESPRICE5 / 1000;
                        }
                        product.BUYINGPRICE = product.BUYINGPRICE / 1000;
                    }


                    // A new line starts with the entered weight, the parsed label weight or the
                    // piece count, in that order of preference.
                    product.QUANTITY = isGramProduct ? gram : barcodeScalesProduct ? productWeight : pieceCount();
                }
                // The item limit applies only to new lines that are not token discount lines;
                // merging into an existing line is not checked here.
                if (!exist &&
                    TokenIntegrationHelper.IsTokenBasketAtItemLimit(cartList) &&
                    !TokenIntegrationHelper.IsTokenDiscountCartLine(product))
                {
                    GardatixMessageBox.GardatixMessageBox.Show(owner,
                        "\n\n" + TranslateHelper.checkAndTranslate(TokenIntegrationHelper.GetTokenBasketItemLimitMessage()),
                        TranslateHelper.checkAndTranslate("Uyarı!"),
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Warning, true);
                    return false;
                }
                // Only new lines are added. An existing line was already changed in place through
                // the reference returned by Find.
                if (!exist)
                    cartList.Add(product);
                // The total grows by the added quantity times productPrice, the tier price read
                // before any per-gram division, so gram products divide it here instead. For
                // example, 250 grams at 200 add 250 × 0.2 = 50, and a type "2" label of 45 at
                // price 30 adds 1.5 × 30 = 45.
                double addedWeight = isGramProduct ? gram : barcodeScalesProduct ? productWeight : pieceCount();
                double addedPiece = isGram ? productPrice / 1000 : productPrice;
                totalPrice += addedWeight * addedPiece;
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Empties the lines and resets the running total together so the two stay in step.
        /// </summary>
        public void ClearCart()
        {
            cartList.Clear();
            totalPrice = 0;
        }

        /// <summary>
        /// Does nothing when no line has the barcode. The amount taken off is the line's quantity
        /// times the tier price read from the line, so it matches what was added only when
        /// otherPrice names the same tier.
        /// </summary>
        public void removeFromCart(string barcode, int otherPrice = 0)
        {
            BARCODEDIMENSION product = cartList.Where(x => x.BARCODE == barcode).SingleOrDefault();
            if (product == null) return;

            double price;
            if (otherPrice != 0)
            {
                if (otherPrice == 1 && product.SALESPRICE2 != null)
                {
                    price = (double)product.SALESPRICE2;
                }
                else if (otherPrice == 2 && product.SALESPRICE3 != null)
                {
                    price = (double)product.SALESPRICE3;
                }
                else if (otherPrice == 3 && product.SALESPRICE4 != null)
                {
                    price = (double)product.SALESPRICE4;
                }
                else if (otherPrice == 4 && product.SALESPRICE5 != null)
                {
                    price = (double)product.SALESPRICE5;
                }
                else
                {
                    price = product.SALESPRICE;
                }
            }
            else
            {
                price = product.SALESPRICE;
            }

            totalPrice -= (product.QUANTITY * price);
            cartList.Remove(product);
        }

        /// <summary>
        /// Lowers a line by amount and returns true. It returns false for an amount of 0 or less or
        /// an unknown barcode.
        /// </summary>
        public bool decrementFromCart(string barcode, double amount, int otherPrice = 0)
        {
            if (amount <= 0) return false;

            BARCODEDIMENSION product = cartList.Where(x => x.BARCODE == barcode).SingleOrDefault();
            if (product == null) return false;

            double price;
            if (otherPrice != 0)
            {
                if (otherPrice == 1 && product.SALESPRICE2 != null)
                {
                    price = (double)product.SALESPRICE2;
                }
                else if (otherPrice == 2 && product.SALESPRICE3 != null)
                {
                    price = (double)product.SALESPRICE3;
                }
                else if (otherPrice == 3 && product.SALESPRICE4 != null)
                {
                    price = (double)product.SALESPRICE4;
                }
                else if (otherPrice == 4 && product.SALESPRICE5 != null)
                {
                    price = (double)product.SALESPRICE5;
                }
                else
                {
                    price = product.SALESPRICE;
                }
            }
            else
            {
                price = product.SALESPRICE;
            }

            // An amount equal to or above the line removes the whole line and takes off only what
            // it held: a line of 3 at price 10 decremented by 5 lowers the total by 30, not 50.
            if (amount >= product.QUANTITY)
            {
                totalPrice -= (product.QUANTITY * price);
                cartList.Remove(product);
                return true;
            }

            // Otherwise the total drops by amount times price and the line keeps the rest: 3
            // decremented by 1 leaves 2 and takes 10 off.
            totalPrice -= (amount * price);
            product.QUANTITY -= amount;
            return true;
        }

        /// <summary>
        /// Sets a line to a new quantity and moves totalPrice by the difference. Unknown barcodes
        /// and quantities that end up 0 or less are ignored.
        /// </summary>
        public void changeAmount(string barcode, double newquantity, int otherPrice = 0) 
        {
            Formatter f = new Formatter();
            // These units are read from the database on each call rather than from the cache used
            // by AddToCart.
            UNITDIMENSION kgUnit = dbo.GetKG();
            UNITDIMENSION barcodeScalesUnit = dbo.GetBarcodeScales();

            BARCODEDIMENSION product = cartList.Where(x => x.BARCODE == barcode).SingleOrDefault();
            if (product != null)
            {
                // For kilogram and scale-unit products, except system sales barcodes, newquantity
                // is taken as grams, so 750 becomes 0.75. Gram-unit lines, whose prices are
                // already per gram, keep the value as given.
                if (!DBOperations.IsSystemSalesBarcode(barcode) &&
                    ((kgUnit != null && product.UNITID == kgUnit.UNITID) ||
                     (barcodeScalesUnit != null && product.UNITID == barcodeScalesUnit.UNITID)))
                {
                    newquantity = newquantity / 1000;
                }

                // The check comes after the division, so any positive gram value passes.
                if (newquantity <= 0)
                    return;

                double price;
                if (otherPrice != 0)
                {
                    if (otherPrice == 1 && product.SALESPRICE2 != null)
                    {
                        price = (double)product.SALESPRICE2;
                    }
                    else if (otherPrice == 2 && product.SALESPRICE3 != null)
                    {
                        price = (double)product.SALESPRICE3;
                    }
                    else if (otherPrice == 3 && product.SALESPRICE4 != null)
                    {
                        price = (double)product.SALESPRICE4;
                    }
                    else if (otherPrice == 4 && product.SALESPRICE5 != null)
                    {
                        price = (double)product.SALESPRICE5;
                    }
                    else
                    {
                        price = product.SALESPRICE;
                    }
                }
                else
                {
                    price = product.SALESPRICE;
                }

                // The old line value comes off and the new one goes on: a line of 2 at 10 set to 3
                // gives −20 then +30, a net +10.
                totalPrice -= (product.QUANTITY * price);
                totalPrice += (newquantity * price);
                // Writes the quantity to every line with the barcode; under the
                // one-line-per-barcode rule, that is the line found above.
                cartList.Where(x => x.BARCODE == barcode).ToList().ForEach(x => x.QUANTITY = newquantity);
            }
        }

        /// <summary>
        /// Records each cart line as a sale under transactionid, optionally prints a receipt, tries
        /// to open the cash drawer and then empties the cart. If saving throws, the steps after it
        /// do not run and the cart stays as it was.
        /// </summary>
        public void submitSales(long transactionid, int paymentstatus, int printControl, string printer, string type, string title, string subtitle, int otherPrice = 0, List<PAYMENTHISTORY> phl = null)
        {
            List<SALESFACT> sfl = new List<SALESFACT>();
            foreach (BARCODEDIMENSION bd in cartList)
            {
                // Each row takes the line's tier price by the same otherPrice rule used elsewhere,
                // plus its own DateTime.Now, so rows in one sale may differ slightly in time. Gram
                // lines carry the per-gram prices set when they were added.
                SALESFACT sf = new SALESFACT()
                {
                    TRANSACTIONID = transactionid,
                    BARCODE = bd.BARCODE,
                    TIMESTAMP = DateTime.Now,
                    QUANTITY = bd.QUANTITY,
                    SALESPRICE = otherPrice != 0
                        ? (otherPrice == 1 && bd.SALESPRICE2 != null
                            ? (double)bd.SALESPRICE2
                            : otherPrice == 2 && bd.SALESPRICE3 != null
                                ? (double)bd.SALESPRICE3
                                : otherPrice == 3 && bd.SALESPRICE4 != null
                                    ? (double)bd.SALESPRICE4
                                    : otherPrice == 4 && bd.SALESPRICE5 != null
                                        ? (double)bd.SALESPRICE5
                                        : bd.SALESPRICE)
                        : bd.SALESPRICE,
                    BUYINGPRICE = bd.BUYINGPRICE,
                    KDV = bd.KDV
                };
                sfl.Add(sf);
            }

            // Sales rows and the payment list go to the database in one call; phl is passed on as
            // given, including null.
            dbo.AddSalesfactList(sfl, phl);

            if (printControl == 1)
            {
                // Rows were built in cartList order, so index i pairs each line with its row. The
                // tier price is written back into the line so the receipt shows the charged price,
                // and the lines are cleared right after.
                for (int i = 0; i < cartList.Count && i < sfl.Count; i++)
                    cartList[i].SALESPRICE = sfl[i].SALESPRICE;

                string date = DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss");
                // Printing happens only when printControl is 1 and the printer object reports that
                // the printer exists; otherwise the saved sale is simply not printed.
                POSPrint pos = new POSPrint(printer, type, title, subtitle, date, "0");
                if (pos.printerExist)
                {
                    pos.print(cartList, paymentstatus, null);
                }
            }
            // Any exception while opening the drawer is swallowed, so it cannot stop the cart from
            // being cleared after a sale that is already saved.
            try
            {
                CashDrawerHelper.TryOpenForCashSale(paymentstatus, phl);
            }
            catch { }
            ClearCart();
        }

        /// <summary>
        /// Writes the whole cart as a return under a fresh transaction id, with one payment row per
        /// line, and empties the cart. Nothing is printed and no drawer is opened.
        /// </summary>
        public void returnProduct(double quantity, int otherPrice)
        {
            long transactionId = dbo.NewTransactionId();
            List<SALESFACT> sfl = new List<SALESFACT>();
            List<PAYMENTHISTORY> phl = new List<PAYMENTHISTORY>();
            foreach (BARCODEDIMENSION bd in cartList)
            {
                // quantity acts as a multiplier and the sign is flipped, so quantity 1 on a line
                // of 2 stores −2. The price follows the same otherPrice rule as sales.
                SALESFACT sf = new SALESFACT()
                {
                    TRANSACTIONID = transactionId,
                    BARCODE = bd.BARCODE,
                    TIMESTAMP = DateTime.Now,
                    QUANTITY = (-(quantity) * bd.QUANTITY),
                  
                    SALESPRICE = otherPrice != 0
                        ? (otherPrice == 1 && bd.SALESPRICE2 != null
                            ? (double)bd.SALESPRICE2
                            : otherPrice == 2 && bd.SALESPRICE3 != null
                                ? (double)bd.SALESPRICE3
                                : otherPrice == 3 && bd.SALESPRICE4 != null
                                    ? (double)bd.SALESPRICE4
                                    : otherPrice == 4 && bd.SALESPRICE5 != null
                                        ? (double)bd.SALESPRICE5
                                        : bd.SALESPRICE)
                        : bd.SALESPRICE,
                    BUYINGPRICE = bd.BUYINGPRICE,
                    KDV = bd.KDV
                };

                sfl.Add(sf);
                // Each payment is the row's price times its negative quantity, so a line of 2 at
                // 10 records −20, with TYPE 2.
                PAYMENTHISTORY ph = new PAYMENTHISTORY()
                {
                    TRANSACTIONID = sf.TRANSACTIONID,
                    VALUE = sf.SALESPRICE * sf.QUANTITY,
                    TYPE = 2
                };

                phl.Add(ph);
            }

            // Rows and payments are saved in one call before the cart is cleared, so an exception
            // there leaves the cart in place.
            dbo.AddSalesfactList(sfl, phl);
            ClearCart();
        }
    }
}
