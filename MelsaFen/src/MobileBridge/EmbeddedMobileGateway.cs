/*
 * Starts the mobile gateway host inside the application process, passing the register secret from
 * the cloud bridge settings. It also exposes the host's mode, running state, listen prefix and
 * last error.
 */
using MireVik;
using MelsaFen.Business;

namespace MelsaFen.MobileBridge
{
    /// <summary>
    /// Mobil Gateway'i uygulama süreci içinde başlatır ve durumunu sunar.
    /// </summary>
    internal static class EmbeddedMobileGateway
    {
        public static bool UseInProcessBridge => MobileGatewayHost.UsesInProcessBridge;

        public static bool EnsureStarted()
        {
            try
            {
                // Any exception from loading the settings or starting the host is logged and
                // reported as false, so callers only need to check the return value.
                return MobileGatewayHost.EnsureStartedEmbedded(
                    CloudBridgeConfig.Load().RegisterSecret, null);
            }
            catch (System.Exception ex)
            {
                Logger.Error("EmbeddedMobileGateway", ex.Message);
                return false;
            }
        }

        public static bool IsRunning => MobileGatewayHost.IsRunning;
        public static string ListenPrefix => MobileGatewayHost.ListenPrefix;
        public static string LastError => MobileGatewayHost.LastError;
    }
}
