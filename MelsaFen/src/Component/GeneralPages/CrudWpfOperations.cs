/*
 * Opens the stock-reset window, asks the user to confirm the chosen action, runs it on a worker
 * thread and reports the outcome. The mapping from the window's choice code to a DBOperations call
 * is kept in a separate internal method, so it can be run on its own.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using MelsaFen.utils;

// Testler iç (internal) yardımcıları doğrudan çağırır (CustomerDisplayConfig, köprü türleri, RunStockReset).

namespace MelsaFen.Component.GeneralPages
{
    /// <summary>WinForms ve ayarlar ekranından açılan WPF veri işlemleri pencerelerinin sürücüsü.</summary>
    public static class CrudWpfOperations
    {
        /// <summary>
        /// Stok sıfırlama: seçim 0/1/2 → ResetStockDatabase("0"|"1"|"2") (miktar / fiyat / ikisi),
        /// 3–6 → tüm ürünler / kategoriler / alt kategoriler / markalar silinir (yalnızca yönetici görür).
        /// Her işlem önce SDF yedeği alır; yedek alınamazsa DBOperations işlemi yapmaz ve false döner.
        /// </summary>
        public static void ShowStockReset(System.Windows.Forms.IWin32Window owner)
        {
            var win = new WpfStockResetWindow();
            // Setting the WinForms handle as owner keeps the WPF dialog tied to the calling
            // window. Without a valid handle the dialog opens unowned.
            if (owner != null && owner.Handle != IntPtr.Zero)
                new WindowInteropHelper(win) { Owner = owner.Handle };

            // Indexed by choice code, so choice 4 shows the category question. The bounds check
            // below rejects any code that has no question.
            string[] questions =
            {
                "Stok miktarlarınız sıfırlansın mı?",
                "Satış fiyatlarınız sıfırlansın mı?",
                "Stok miktarları ve satış fiyatları sıfırlansın mı?",
                "TÜM ürünler silinecek ve satış geçmişi sıfırlanacak. Emin misiniz?",
                "TÜM kategoriler silinecek. Emin misiniz?",
                "TÜM alt kategoriler silinecek. Emin misiniz?",
                "TÜM markalar silinecek. Emin misiniz?"
            };
            win.OnSaveAction = async choice =>
            {
                if (choice < 0 || choice >= questions.Length) return;
                if (ThemedMessageBox.Show(win, TranslateHelper.checkAndTranslate(questions[choice]), TranslateHelper.checkAndTranslate("Uyarı!"),
                        MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes)
                    return;

                // The window is marked busy during the reset, and the busy state is cleared before
                // any message box appears.
                win.SetBusy(true);
                bool ok;
                string error = null;
                try
                {
                    // The database work runs on a pool thread so the window stays responsive.
                    // ConfigureAwait(true) brings the rest of the handler back to the UI thread,
                    // where the window and message boxes are used.
                    ok = await Task.Run(() => RunStockReset(new DBOperations(), choice)).ConfigureAwait(true);
                }
                catch (Exception ex)
                {
                    ok = false;
                    // An exception's message replaces the generic text that is shown when the
                    // reset merely returns false.
                    error = ex.Message;
                }
                win.SetBusy(false);

                if (ok)
                {
                    ThemedMessageBox.Show(win, TranslateHelper.checkAndTranslate("İşleminiz tamamlanmıştır.Lütfen stok bilgilerinizi kontrol ediniz."),
                        TranslateHelper.checkAndTranslate("Bilgi"), MessageBoxButton.OK, MessageBoxImage.Information);
                    // The window closes only on success; after a failure it stays open so another
                    // choice can be made.
                    win.CloseDialog();
                }
                else
                {
                    ThemedMessageBox.Show(win, error ?? "Veritabanı yedeği alınamadı veya işlem yapılamadı. Güvenlik için işlem iptal edildi.",
                        TranslateHelper.checkAndTranslate("Hata"), MessageBoxButton.OK, MessageBoxImage.Error);
                }
            };
            win.ShowDialog();
        }

        /// <summary>WpfStockResetWindow seçim kodunu ilgili DBOperations çağrısına eşler.</summary>
        internal static bool RunStockReset(DBOperations dbo, int choice)
        {
            switch (choice)
            {
                case 0:
                case 1:
                // Codes 0, 1 and 2 are passed on as text, so choice 2 becomes
                // ResetStockDatabase("2").
                case 2: return dbo.ResetStockDatabase(choice.ToString());
                case 3: return dbo.DeleteAllProductsFromStockDatabase();
                case 4: return dbo.DeleteAllCategoriesFromStockDatabase();
                case 5: return dbo.DeleteAllSubCategoriesFromStockDatabase();
                case 6: return dbo.DeleteAllBrandsFromStockDatabase();
                // Unknown codes do nothing and count as failure.
                default: return false;
            }
        }
    }
}
