using System;
using System.Threading.Tasks;
using MelsaFen.utils;

namespace MelsaFen.Component.GeneralPages
{
    /// <summary>
    /// Ödeal PAX ödeme bekleme: kartta PollCombinedCardStatusAsync, nakitte PollCombinedCashStatusAsync
    /// yoklanır; her beşinci turda webhook sonucu (QueryPaymentOutcomeAsync) da sorulur.
    /// PollResult: COMPLETED, CANCELLED, USER_CANCEL, TIMEOUT. İptalde sepeti çağıran siler.
    /// </summary>
    public sealed class OdealPaymentWaitDialog : PosPollingWaitDialog
    {
        private readonly string _referenceCode;
        private int _tick;
        private int _goneCount;

        public OdealPaymentWaitDialog(string basketId, bool isCard, double total)
            : base("Ödeal", isCard ? "ÖDEAL — KART ÖDEMESİ" : "ÖDEAL — NAKİT ÖDEME",
                "Sepet Ödeal PAX cihazına gönderildi. Ödemeyi cihazda tamamlayın.", isCard, total)
        {
            _referenceCode = basketId;
        }

        protected override async Task<string> PollOnceAsync()
        {
            string st = IsCard
                ? await OdealIntegrationHelper.PollCombinedCardStatusAsync(_referenceCode)
                : await OdealIntegrationHelper.PollCombinedCashStatusAsync(_referenceCode);
            if (st == "COMPLETED" || st == "CANCELLED") return st;
            // Nakitte sepet terminalden iki turdur yoksa ve iptal izi çıkmadıysa ödeme alınmış sayılır
            // (ResolveCashTerminalStatusAsync ile aynı kural).
            _goneCount = st == "NOT_FOUND" ? _goneCount + 1 : 0;
            if (!IsCard && _goneCount >= 2) return "COMPLETED";
            if (++_tick % 5 == 0)
            {
                string outcome = await OdealIntegrationHelper.QueryPaymentOutcomeAsync(_referenceCode);
                if (string.Equals(outcome, "SUCCEEDED", StringComparison.OrdinalIgnoreCase)) return "COMPLETED";
                if (OdealIntegrationHelper.IsHardPaymentFailureOutcome(outcome)) return "CANCELLED";
            }
            return null;
        }
    }
}
