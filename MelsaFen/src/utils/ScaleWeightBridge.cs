/*
 * Holds the currently open serial scale port and the last weight reading in grams as process-wide
 * state guarded by one lock. Opening or closing a port resets the reading to zero, and readings
 * are clamped so they are never negative.
 */
using System;

namespace MelsaFen.utils
{
    /// <summary>
    /// Yerel terazi (COM) için açık portu ve son okunan gram değerini tutar.
    /// </summary>
    public static class ScaleWeightBridge
    {
        /// <summary>
        /// One lock covers both fields, so a reader never sees a port name from one session
        /// alongside grams from another.
        /// </summary>
        private static readonly object _lock = new object();
        private static string _activePort;
        private static decimal _lastGrams;

        public static bool IsScaleOpen
        {
            get
            {
                lock (_lock) return !string.IsNullOrEmpty(_activePort);
            }
        }

        public static string ActivePortName
        {
            get
            {
                lock (_lock) return _activePort ?? "";
            }
        }

        public static void NotifyPortOpened(string portName)
        {
            lock (_lock)
            {
                // A blank port name is stored as null, so IsScaleOpen stays false.
                _activePort = string.IsNullOrWhiteSpace(portName) ? null : portName.Trim();
                _lastGrams = 0;
            }
        }

        public static void NotifyPortClosed()
        {
            lock (_lock)
            {
                _activePort = null;
                _lastGrams = 0;
            }
        }

        public static void UpdateReadingGrams(decimal grams)
        {
            lock (_lock)
            {
                // Negative readings are stored as 0.
                _lastGrams = grams >= 0 ? grams : 0;
            }
        }

        public static bool TryGetReadingGrams(out decimal grams)
        {
            lock (_lock)
            {
                grams = _lastGrams;
                // A zero reading returns false, so "no reading yet" and "empty scale" look the
                // same to callers.
                return grams > 0;
            }
        }
    }
}
