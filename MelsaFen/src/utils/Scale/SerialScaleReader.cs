/*
 * Reads weights from a serial-attached scale on a background thread and passes each parsed gram
 * value to ScaleWeightBridge. Start tears down any previous connection, opens a new SerialPort
 * with 8N1 framing and a model-specific read timeout, then launches ReadLoop bound to that exact
 * port instance. The loop takes its read strategy, delay and parser from ScaleProtocols for the
 * model. It runs until Stop clears _continue and the port field, or until a later Start replaces
 * the port. _sync guards _port, _thread and PortName across the caller and reader threads.
 */
using System;
using System.IO.Ports;
using System.Text;
using System.Threading;
using MelsaFen.Business;

namespace MelsaFen.utils.Scale
{
    /// <summary>
    /// USB/COM üzerinden terazi okuma (marka sıra/komut stratejisi ScaleProtocols).
    /// COM port değişince Stop/Start ile yeni bağlantı.
    /// </summary>
    public sealed class SerialScaleReader : IDisposable
    {
        public bool IsOpen
        {
            // The check runs under the lock so it cannot see a port that Start or Stop is halfway
            // through swapping.
            get { lock (_sync) { return _port != null && _port.IsOpen; } }
        }

        public string PortName { get; private set; }

        private readonly object _sync = new object();
        private SerialPort _port;
        private Thread _thread;
        private volatile bool _continue;
        private ScaleModel _model;

        /// <summary>
        /// Stop runs first, so calling Start again with another port replaces the connection. A
        /// non-positive baud rate falls back to 9600, so 0 or -1 become 9600.
        /// </summary>
        public void Start(string portName, ScaleModel model, int baudRate)
        {
            Stop();
            if (string.IsNullOrWhiteSpace(portName))
                throw new ArgumentException("Port adı boş.", nameof(portName));
            if (baudRate <= 0) baudRate = 9600;

            lock (_sync)
            {
                _model = model;
                PortName = portName.Trim();
                _port = new SerialPort(PortName)
                {
                    BaudRate = baudRate,
                    Parity = Parity.None,
                    DataBits = 8,
                    StopBits = StopBits.One,
                    Handshake = Handshake.None,
                    RtsEnable = true,
                    DtrEnable = true,
                    ReadTimeout = ScaleProtocols.GetReadTimeoutMs(model),
                    WriteTimeout = 1000
                };
                _port.Open();

                _continue = true;
                // The lambda captures this local rather than the field, so ReadLoop can compare
                // its own port with _port and notice when it has been replaced.
                SerialPort own = _port;
                _thread = new Thread(() => ReadLoop(own)) { IsBackground = true, Name = "SerialScaleReader" };
                _thread.Start();
            }
        }

        /// <summary>
        /// The thread and port are swapped out under the lock, then closed and disposed outside it.
        /// Errors from closing are swallowed, so Stop also works when the port is already gone.
        /// </summary>
        public void Stop()
        {
            Thread t;
            SerialPort p;
            lock (_sync)
            {
                _continue = false;
                t = _thread;
                _thread = null;
                p = _port;
                _port = null;
            }

            if (p != null)
            {
                try
                {
                    if (p.IsOpen) p.Close();
                    p.Dispose();
                }
                catch { }
            }

            if (t != null && t.IsAlive)
            {
                // Waits at most 500 ms, so the old read loop may still be running when a following
                // Start opens a new port; it then ends on its next pass, as that port is not its own.
                try { t.Join(500); } catch { }
            }
        }

        private void ReadLoop(SerialPort own)
        {
            // The model is read once when the thread starts, so strategy, delay and parser stay
            // fixed for this loop even if a later Start sets another model.
            ScaleModel model = _model;
            ScaleReadStrategy strategy = ScaleProtocols.GetReadStrategy(model);
            int loopDelay = ScaleProtocols.GetLoopDelayMs(model);

            while (_continue)
            {
                // Stop nulls and closes the port without waiting for this thread, so the port is
                // re-checked on every pass and the loop ends once it is gone or a later Start's.
                SerialPort port = _port;
                if (port != own || !port.IsOpen) break;

                try
                {
                    string raw = ReadRaw(port, strategy);
                    decimal grams;
                    // Only parses that succeed reach the bridge. A null from a poll with no reply,
                    // or text that fails to parse, is dropped silently.
                    if (raw != null && ScaleProtocols.TryParseGrams(model, raw, out grams))
                        ScaleWeightBridge.UpdateReadingGrams(grams);

                    try
                    {
                        // Bytes left over after each reading are thrown away, so the next read
                        // starts fresh instead of working through a backlog.
                        port.DiscardInBuffer();
                        port.DiscardOutBuffer();
                    }
                    catch { }

                    // The delay applies only after a pass that did not throw; a timeout skips it
                    // and the loop retries at once.
                    if (loopDelay > 0) Thread.Sleep(loopDelay);
                }
                catch (TimeoutException)
                {
                    // Sessiz — terazi bazen uzun süre veri göndermez
                }
                catch (InvalidOperationException)
                {
                    // SerialPort throws this when the port is not open, so the loop ends here
                    // instead of logging.
                    break;
                }
                catch (Exception ex)
                {
                    // Other errors whose message looks like a timeout are not logged. The rest are
                    // logged, and in both cases the loop continues.
                    if (!IsTimeoutMessage(ex))
                    {
                        try { Logger.Error("SerialScaleReader", ex.Message); } catch { }
                    }
                }
            }
        }

        /// <summary>Marka protokolüne göre ham okuma; ReadTo yerine ReadLine çökmesini önler.</summary>
        private static string ReadRaw(SerialPort port, ScaleReadStrategy strategy)
        {
            // ReadToK and ReadToU first drain buffered bytes, so the text comes from a frame
            // arriving after the call. ReadTo then returns it without the delimiter, so incoming
            // "12.5 k" yields "12.5 ".
            switch (strategy)
            {
                case ScaleReadStrategy.ReadToK:
                    DrainInput(port);
                    return port.ReadTo("k");

                case ScaleReadStrategy.ReadToU:
                    DrainInput(port);
                    return port.ReadTo("U");

                case ScaleReadStrategy.PollDollar:
                    // Sends "$", waits 150 ms for a reply, then reads whatever has arrived. It
                    // returns null when nothing came and decodes the bytes as UTF-8.
                    port.Write("$");
                    Thread.Sleep(150);
                    int n = port.BytesToRead;
                    if (n <= 0) return null;
                    byte[] buf = new byte[n];
                    int read = port.Read(buf, 0, buf.Length);
                    return Encoding.UTF8.GetString(buf, 0, read);

                case ScaleReadStrategy.ReadLine:
                default:
                    return port.ReadLine();
            }
        }

        /// <summary>
        /// Reads and discards every byte buffered at this moment, and does nothing when none are
        /// waiting.
        /// </summary>
        private static void DrainInput(SerialPort port)
        {
            int n = port.BytesToRead;
            if (n > 0)
            {
                byte[] trash = new byte[n];
                port.Read(trash, 0, trash.Length);
            }
        }

        /// <summary>
        /// The Turkish phrases are matched case-sensitively and "timeout" case-insensitively. A
        /// null exception or message counts as not a timeout.
        /// </summary>
        private static bool IsTimeoutMessage(Exception ex)
        {
            if (ex == null || ex.Message == null) return false;
            string m = ex.Message;
            return m.Contains("İşlem zaman") || m.ToLower().Contains("timeout") || m.Contains("zaman aşımı");
        }

        /// <summary>
        /// Dispose only delegates to Stop; it does no other cleanup.
        /// </summary>
        public void Dispose()
        {
            Stop();
        }
    }
}
