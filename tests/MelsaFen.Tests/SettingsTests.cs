/*
 * Checks that what each settings tab saves comes back through the getters the tab uses when it
 * reopens, and that out-of-range values are refused or clamped on the way in. Every test writes
 * through one DBOperations and reads through a second one, or through the static config helpers.
 * The tests share the StockDatabase collection and its fixture, so the settings rows they leave
 * behind are seen by later tests in that collection. The mobile-access test also adds and removes
 * COMPANY rows directly through the entity context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelsaFen.Component.GeneralPages;
using MelsaFen.CustomerDisplay;
using MelsaFen.Data.utils;
using MelsaFen.MobileBridge;
using MelsaFen.utils;
using Xunit;

namespace MelsaFen.Tests
{
    /// <summary>Settings window: what each tab's Save writes, read back the way the tab reopens; WPF itself does not run under Mono.</summary>
    [Collection("StockDatabase")]
    public class SettingsTests : IClassFixture<FreshStockDatabase>
    {
        [Fact]
        public void Tabs_SaveThroughTheirStoreCalls_ReopenShowsThem_OutOfRangeValuesRefused()
        {
            // Every Save is called on this instance, while all reads go through a second one
            // created afterwards, so nothing can be answered from this object's own fields.
            var db = new DBOperations();
            db.UpdateSetting("QUICKSALESSTATUS", "1");                  // Hızlı satış
            db.SetQuickSalesMaxCount(35);
            db.SetPrintType("POS-58");                                  // Yazıcı
            db.SetPrintControl("2");
            db.SetScalesType("2");
            // Saving 20, 150, 1, -5, 10, 10 reads back as 1, 10, 20: the two out-of-range rates
            // are dropped, the repeated 10 is kept once, and the result comes back in ascending
            // order.
            KdvRatesHelper.SaveRates(db, new List<double> { 20, 150, 1, -5, 10, 10 });   // KDV: 150 and -5 refused
            // Each argument is adjusted before it is stored: the media path loses its surrounding
            // spaces, 500 slide seconds reads back as 120, monitor index -2 reads back as 0, and
            // "fill" reads back as "FILL".
            CustomerDisplayConfig.Save(true, " C:\\medya ", 500, -2, "fill");             // Müşteri ekranı: clamped
            db.UpdateSetting("INGENICO_IP", "127.0.0.1");                // Ingenico: Save / Bağlantı testi
            db.UpdateSetting("INGENICO_PORT", "7501");

            var reopened = new DBOperations();
            Assert.Equal("1", reopened.QuickSalesStatusControl());
            Assert.Equal(35, reopened.GetQuickSalesMaxCount());
            Assert.Equal("POS-58", reopened.GetPrintType());
            Assert.Equal(2, reopened.GetPrintControl());
            Assert.Equal("2", reopened.GetScalesType());
            // Compared as doubles in order, so this assertion fails on any other order or on a
            // duplicate.
            Assert.Equal(new[] { 1.0, 10, 20 }, KdvRatesHelper.GetRates(reopened));
            Assert.True(CustomerDisplayConfig.IsEnabled());
            Assert.Equal("C:\\medya", reopened.GetSetting(CustomerDisplayConfig.MediaPathKey));
            Assert.Equal(120, CustomerDisplayConfig.GetSlideSeconds());
            Assert.Equal(0, CustomerDisplayConfig.GetPreferredMonitorIndex());
            Assert.Equal("FILL", CustomerDisplayConfig.GetImageMode());
            // The Ingenico values are read through PosPaymentSettings rather than GetSetting,
            // because the POS tab uses that call when it reopens.
            Assert.Equal("127.0.0.1", PosPaymentSettings.Get("INGENICO_IP"));   // as the POS tab reopens them
            Assert.Equal("7501", PosPaymentSettings.Get("INGENICO_PORT"));
        }

        [Fact]
        public void Favorites_AddBeyondTheSettingLength_RefusedAndStoredBarcodesKeptWhole()
        {
            var db = new DBOperations();
            // For i = 1 the code is "8690009" + "000001", giving 13 digits; the eleven codes are
            // distinct and differ only in their last six digits.
            var codes = Enumerable.Range(1, 11).Select(i => "8690009" + i.ToString("000000")).ToList();
            foreach (var bc in codes.Take(10)) db.AddFavorite(bc);
            // After ten favourites the eleventh is refused with an exception rather than being
            // truncated or dropped silently.
            Assert.Throws<InvalidOperationException>(() => db.AddFavorite(codes[10]));
            // The ten stored barcodes must come back whole and in the order they were added.
            Assert.Equal(codes.Take(10), db.GetFavorites());
        }

        [Fact]
        public void StockTools_ResetQuantitiesWritesHistory_PurgeRefusedWithoutAdminSession()
        {
            var db = new DBOperations();
            var c = db.Catalog("S8");
            // Creates one product in the catalog for "S8"; the four catalog entries are passed
            // through positionally.
            db.AddBarcodeDimension("869000800001", "urun s8", c[0], c[1], c[2], c[3], 7, 12, 8, 10, false, 5, 0, 0, 0, 0);

            // Reset mode 0 needs no admin session: it sets the quantity to zero, leaves the sale
            // price at 12, and writes a history entry of type 6.
            Assert.True(CrudWpfOperations.RunStockReset(db, 0));
            Assert.Equal(0, db.GetProduct("869000800001").QUANTITY);
            Assert.Equal(12, db.GetProduct("869000800001").SALESPRICE);
            Assert.Contains(db.ProductBarcodeValueHistoryAll("869000800001"), h => h.TYPE == 6);

            // No admin session is open here, so the mode-3 run below must return false and leave
            // the product in place.
            Assert.False(KdvRatesAccess.CanManage);
            Assert.False(CrudWpfOperations.RunStockReset(db, 3));
            Assert.NotNull(db.GetProduct("869000800001"));
        }

        [Fact]
        public void MobileAccess_LanIpLockAndBadIpRefused_StoreIdentityOnlyFromARealCompanyRow()
        {
            // Locks the manual LAN address, so the preferred IPv4 comes from the lock and not from
            // the network interfaces.
            BridgeLanAddress.SetManualLanIp("192.168.1.20", true);
            Assert.True(BridgeLanAddress.IsLanIpLocked());
            Assert.Equal("192.168.1.20", BridgeLanAddress.TryGetPreferredIPv4());
            // An octet above 255 throws, and the earlier locked address stays in effect.
            Assert.Throws<ArgumentException>(() => BridgeLanAddress.SetManualLanIp("300.1.1.1", true));
            Assert.Equal("192.168.1.20", BridgeLanAddress.TryGetPreferredIPv4());
            Assert.Equal("http://127.0.0.1:8443", BridgeLanAddress.NormalizeForLocalHttpClient("http://0.0.0.0:8443/"));
            // The force-off setting wins over anything else in the cloud config, so Load reports
            // mobile cloud as disabled.
            new DBOperations().UpdateSetting("MOBILE_CLOUD_FORCE_OFF", "1");
            Assert.False(CloudBridgeConfig.Load().MobileCloudEnabled);

            using (var ef = new StockDatabaseEntities())
            {
                // This row has no license id or key, and Load must not accept it as a store
                // identity.
                ef.COMPANY.Add(new COMPANY { ID = "020FFA977FCCA728198668AC8CBC0FB124732BE34BD8FEAB91F64D681BB53D27", COMPANYNAME = "FENRIRA", CONTACTNAME = "FENRIRA", COMPANYADRESS = "FENRIRA" });
                ef.SaveChanges();
            }
            Assert.False(BridgeStoreContext.Load("secret", false).IsValid);

            using (var ef = new StockDatabaseEntities())
            {
                ef.COMPANY.Remove(ef.COMPANY.Single(c => c.COMPANYNAME == "FENRIRA"));
                // Replaces that row with one that carries a license id and key; its ID becomes the
                // StoreId.
                ef.COMPANY.Add(new COMPANY { ID = "A1B2", COMPANYNAME = "BAKKAL", LICENSEID = "L-9", LICENSEKEY = "KEY-1" });
                ef.SaveChanges();
            }
            var store = BridgeStoreContext.Load("secret", false);
            Assert.Equal("A1B2", store.StoreId);
            Assert.Equal("L-9", store.LicenseId);
            Assert.True(store.HasRealLicense);

            // The device is marked revoked before Enrich runs, so the status Enrich fills in must
            // start with "Kesildi"; the "desktop" client type gets the label "Ek PC".
            BridgeDeviceGuard.MarkRevoked("tel-1");
            var device = new PairedDeviceInfo { DeviceId = "tel-1", ClientType = "desktop" };
            BridgeDeviceGuard.Enrich(device);
            Assert.Equal("Ek PC", device.TypeLabel);
            Assert.StartsWith("Kesildi", device.Status);
        }
    }
}
