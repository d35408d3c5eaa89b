/*
 * Wraps an in-process connection to the embedded mobile gateway in a session object. A background
 * thread polls that connection and hands each non-blank JSON message from the gateway to a
 * callback, and SendAsync forwards messages from the desktop side. EmbeddedGatewayBridge.Connect
 * attaches to the running host and builds the session, throwing when the attach fails. Dispose
 * cancels polling and disposes the connection.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MireVik;

namespace MelsaFen.MobileBridge
{
    /// <summary>Gömülü gateway ile WebSocket olmadan iki yönlü JSON akışı.</summary>
    internal sealed class EmbeddedGatewayBridgeSession : IDisposable
    {
        private readonly EmbeddedBridgeConnection _connection;
        private readonly Thread _pumpThread;
        private readonly Action<string> _onMessage;
        private readonly CancellationTokenSource _cts = new CancellationTokenSource();
        private volatile bool _disposed;

        public EmbeddedGatewayBridgeSession(EmbeddedBridgeConnection connection,
                                            Action<string> onMessage)
        {
            _connection = connection;
            _onMessage = onMessage;
            // A background thread does not keep the process alive when the application exits.
            _pumpThread = new Thread(PumpLoop)
            {
                IsBackground = true,
                Name = "WelsaVia-EmbeddedBridgePump"
            };
            _pumpThread.Start();
        }

        public Task SendAsync(string json)
        {
            // After Dispose, or without a connection, sends are dropped and a task that is already
            // complete is returned.
            if (_disposed || _connection == null) return Task.FromResult(0);
            return _connection.SendFromDesktopAsync(json);
        }

        private void PumpLoop()
        {
            string msg;
            while (!_disposed && !_cts.IsCancellationRequested)
            {
                // Each poll waits with a timeout of 500, so the loop checks the disposed and
                // cancelled flags at least once per timeout period.
                if (!_connection.TryReceiveFromGateway(out msg, 500)) continue;
                if (string.IsNullOrWhiteSpace(msg)) continue;
                // The callback runs on the pump thread, not on a UI thread. Its exceptions are
                // swallowed so that one bad handler does not stop the loop.
                try { _onMessage?.Invoke(msg); } catch { }
            }
        }

        public void Dispose()
        {
            if (_disposed) return;
            // The flag is set before cancelling so the pump loop and SendAsync both see the
            // session as closed. The pump thread is not joined; it ends after its current poll
            // returns.
            _disposed = true;
            try { _cts.Cancel(); } catch { }
            try { _connection?.Dispose(); } catch { }
        }
    }

    internal static class EmbeddedGatewayBridge
    {
        /// <summary>
        /// Requires both in-process bridge mode and a running host.
        /// </summary>
        public static bool IsAvailable =>
            MobileGatewayHost.UsesInProcessBridge && MobileGatewayHost.IsRunning;

        public static EmbeddedGatewayBridgeSession Connect(
            string storeId,
            string machineId,
            string timestamp,
            long timestampUnix,
            string registerSignature,
            Action<string> onMessageFromGateway,
            string companyName = null)
        {
            var conn = MobileGatewayHost.AttachInProcessBridge(
                storeId, machineId, timestamp, timestampUnix, registerSignature, companyName);
            if (conn == null)
                throw new InvalidOperationException("Gömülü köprü bağlantısı kurulamadı.");
            return new EmbeddedGatewayBridgeSession(conn, onMessageFromGateway);
        }
    }
}
