/*
 * Holds the desktop–mobile bridge limits, each three: paired devices, desktop clients and mobile
 * clients, plus the two I/O channels and the cloud connection states.
 */
namespace MelsaFen.MobileBridge
{
    /// <summary>Masaüstü–mobil köprüsü cihaz / eşzamanlı bağlantı sınırları.</summary>
    internal static class BridgeDeviceLimits
    {
        public const int MaxPairedDevices = 3;
        public const int MaxDesktopClients = 3;
        public const int MaxMobileClients = 3;
    }

    internal enum BridgeIoChannel
    {
        LocalLan,
        MobileCloud
    }

    public enum CloudBridgeConnectionState
    {
        Disabled,
        Stopped,
        Connecting,
        Connected,
        Error
    }
}
