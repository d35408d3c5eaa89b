using MelsaFen.Business;

namespace MelsaFen.MobileBridge
{
    /// <summary>Mobil köprü izleri: uygulama loguna "MobileBridge.&lt;kategori&gt;" etiketiyle yazar.</summary>
    internal static class MobileBridgeTraceLog
    {
        public static void Info(string category, string message)
        {
            Logger.Info("MobileBridge." + category, message);
        }

        /// <summary>Logger'da ayrı bir uyarı seviyesi yok; uyarılar "UYARI:" önekiyle bilgi olarak yazılır.</summary>
        public static void Warn(string category, string message)
        {
            Logger.Info("MobileBridge." + category, "UYARI: " + message);
        }

        public static void Error(string category, string message)
        {
            Logger.Error("MobileBridge." + category, message);
        }
    }
}
