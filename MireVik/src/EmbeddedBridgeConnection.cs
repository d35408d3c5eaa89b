/*
 * Wraps a bridge and its in-process channel so the desktop side can exchange JSON strings with the
 * gateway without a network hop. Receiving reads from the channel, sending goes through
 * MobileGatewayHost with the bridge, and disposing detaches this wrapper from that host.
 */
using System;
using System.Threading.Tasks;

namespace MireVik
{
    /// <summary>Desktop ve WinForms Gateway aynı süreçte — TCP yok, saniyeli yoklama yok.</summary>
    public sealed class EmbeddedBridgeConnection : IDisposable
    {
        internal BridgeConnection Bridge { get; private set; }
        internal InProcessBridgeChannel Channel { get; private set; }

        internal EmbeddedBridgeConnection(BridgeConnection bridge, InProcessBridgeChannel channel)
        {
            Bridge = bridge;
            Channel = channel;
        }

        public bool IsOpen => Channel != null && Channel.IsOpen;

        /// <summary>Gateway&apos;den Desktop&apos;a mesaj (okuma döngüsü).</summary>
        public bool TryReceiveFromGateway(out string json, int timeoutMs)
        {
            // Set first so that json is null whenever false comes back, including when there is no
            // channel.
            json = null;
            return Channel != null && Channel.TryReceiveFromDesktop(out json, timeoutMs);
        }

        /// <summary>Desktop&apos;tan Gateway&apos;e mesaj.</summary>
        public Task SendFromDesktopAsync(string json)
        {
            // When closed or missing a bridge, an already completed task is returned, so awaiting
            // callers continue without anything being sent.
            if (!IsOpen || Bridge == null)
                return Task.FromResult(0);
            return MobileGatewayHost.DeliverDesktopBridgeMessageAsync(Bridge, json);
        }

        public void Dispose()
        {
            MobileGatewayHost.DetachInProcessBridge(this);
        }
    }
}
