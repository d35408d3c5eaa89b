/*
 * Carries a terminal connection change to handlers. The constructor turns null strings into empty
 * ones, and FiscalId is the only property settable after construction, staying null unless
 * assigned.
 */
using System;

namespace MelsaFen.utils
{
    public sealed class TokenDeviceConnectionEventArgs : EventArgs
    {
        public TokenDeviceConnectionEventArgs(bool isConnected, string terminalId, string usbPortInfo, string activeDeviceLabel)
        {
            IsConnected = isConnected;
            TerminalId = terminalId ?? "";
            UsbPortInfo = usbPortInfo ?? "";
            ActiveDeviceLabel = activeDeviceLabel ?? "";
        }

        public bool IsConnected { get; }
        public string TerminalId { get; }
        public string UsbPortInfo { get; }
        public string ActiveDeviceLabel { get; }
        public string FiscalId { get; set; }
    }
}
