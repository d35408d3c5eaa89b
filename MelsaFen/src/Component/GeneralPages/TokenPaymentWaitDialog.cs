using System.Threading.Tasks;
using MelsaFen.utils;

namespace MelsaFen.Component.GeneralPages
{
    /// <summary>
    /// Token/Beko ödeme bekleme: bulutta GET /v1/basket/{id} yoklanır, USB'de hub'ın satış sinyali
    /// okunur. PollResult: COMPLETED, CANCELLED, USER_CANCEL, SCREEN_CLOSED (ÖKC satış ekranında değil), TIMEOUT.
    /// </summary>
    public sealed class TokenPaymentWaitDialog : PosPollingWaitDialog
    {
        private readonly string _basketId;
        private readonly bool _isHub;

        public TokenPaymentWaitDialog(string basketId, bool isCreditCard, double amount, bool isHub)
            : base("Beko", isCreditCard ? "TOKEN — KART ÖDEMESİ" : "TOKEN — NAKİT ÖDEME",
                isHub ? "Sepet USB ile ÖKC’ye gönderildi. İşlemi cihazda tamamlayın."
                      : "Sepet TokenX Connect’e gönderildi. İşlemi cihazda tamamlayın.",
                isCreditCard, amount)
        {
            _basketId = basketId;
            _isHub = isHub;
        }

        protected override async Task<string> PollOnceAsync()
        {
            if (_isHub)
            {
                // A COMPLETED or CANCELLED signal for this basket ends the wait. Any other value
                // is ignored.
                string sig = TokenWiredHubHelper.TryConsumeWireSaleSignal(_basketId);
                if (sig == "COMPLETED" || sig == "CANCELLED") return sig;
                // The screen-closed hint is checked only when no sale signal came. It is a
                // non-empty result, so the base class ends the dialog as not completed.
                return TokenWiredHubHelper.PeekSalesScreenClosedHint() ? "SCREEN_CLOSED" : null;
            }
            string st = await TokenIntegrationHelper.PollTokenBasketAsync(_basketId);
            if (st == "COMPLETED" || st == "CANCELLED") return st;
            // Every non-final state, including RATE_LIMITED, keeps waiting, still bounded by the
            // base timeout.
            SetStatus(st == "RATE_LIMITED" ? "Token API yoğun (429) — kısa süre sonra yeniden sorgulanacak…" : "Ödeme bekleniyor…");
            return null;
        }

        /// <summary>Bulut sepeti silinir; silme sonrası ödeme cihazda tamamlanmış çıkarsa satış tamamlanmış sayılır.</summary>
        protected override async Task<string> CancelAsync()
        {
            // The hub path has no remote cancel and returns at once.
            if (_isHub) return "USER_CANCEL";
            await TokenIntegrationHelper.TryCancelTokenBasketAsync(_basketId);
            string st = await TokenIntegrationHelper.WaitForBasketCancelledOrGoneAsync(_basketId);
            // Any state other than COMPLETED after the cancel, including failures, is reported as
            // USER_CANCEL.
            return st == "COMPLETED" ? "COMPLETED" : "USER_CANCEL";
        }
    }
}
