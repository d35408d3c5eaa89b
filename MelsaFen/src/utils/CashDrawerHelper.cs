/*
 * Opens a cash drawer by sending raw bytes to the receipt printer chosen in the settings, not the
 * operating system's default printer. A stored on/off setting gates the cash-sale entry point;
 * TryOpen then looks up the printer name and hands two five-byte sequences to SendRaw. SendRaw
 * drives the Windows spooler through its usual open, start document, start page, write, end page,
 * end document and close steps. Nested finally blocks make sure each step that began is ended in
 * reverse order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using MelsaFen.Business;
using MelsaFen.Data.utils;

namespace MelsaFen.utils
{
    /// <summary>
    /// Nakit çekmecesi — Ayarlar'da seçili yazıcıya ham ESC/POS çekmece kick.
    /// </summary>
    public static class CashDrawerHelper
    {
        /// <summary>
        /// The value is stored as "1" when enabled and "0" when disabled; IsEnabled treats any
        /// other value, including a missing one, as off.
        /// </summary>
        public const string SettingKey = "CASH_DRAWER_ENABLED";

        /// <summary>
        /// The ANSI entry points are bound, so printer names and document fields are marshalled as
        /// single-byte strings.
        /// </summary>
        [DllImport("winspool.Drv", EntryPoint = "OpenPrinterA", SetLastError = true, CharSet = CharSet.Ansi, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        private static extern bool OpenPrinter([MarshalAs(UnmanagedType.LPStr)] string szPrinter, out IntPtr hPrinter, IntPtr pd);

        [DllImport("winspool.Drv", EntryPoint = "ClosePrinter", SetLastError = true, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        private static extern bool ClosePrinter(IntPtr hPrinter);

        [DllImport("winspool.Drv", EntryPoint = "StartDocPrinterA", SetLastError = true, CharSet = CharSet.Ansi, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        private static extern bool StartDocPrinter(IntPtr hPrinter, Int32 level, [In, MarshalAs(UnmanagedType.LPStruct)] DOCINFOA di);

        [DllImport("winspool.Drv", EntryPoint = "EndDocPrinter", SetLastError = true, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        private static extern bool EndDocPrinter(IntPtr hPrinter);

        [DllImport("winspool.Drv", EntryPoint = "StartPagePrinter", SetLastError = true, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        private static extern bool StartPagePrinter(IntPtr hPrinter);

        [DllImport("winspool.Drv", EntryPoint = "EndPagePrinter", SetLastError = true, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        private static extern bool EndPagePrinter(IntPtr hPrinter);

        [DllImport("winspool.Drv", EntryPoint = "WritePrinter", SetLastError = true, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        private static extern bool WritePrinter(IntPtr hPrinter, IntPtr pBytes, Int32 dwCount, out Int32 dwWritten);

        /// <summary>
        /// The three fields are laid out in this order because StartDocPrinter at level 1 reads
        /// them as the document name, the output file and the data type.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private class DOCINFOA
        {
            [MarshalAs(UnmanagedType.LPStr)] public string pDocName;
            [MarshalAs(UnmanagedType.LPStr)] public string pOutputFile;
            [MarshalAs(UnmanagedType.LPStr)] public string pDataType;
        }

        /// <summary>
        /// Reads the setting on every call with no caching; a database failure is treated as
        /// disabled, so a broken settings store never opens the drawer.
        /// </summary>
        public static bool IsEnabled()
        {
            try
            {
                var db = new DBOperations();
                return db.GetSetting(SettingKey) == "1";
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Failures are only logged, so a caller cannot tell whether the new value was saved.
        /// </summary>
        public static void SetEnabled(bool enabled)
        {
            try
            {
                var db = new DBOperations();
                db.UpdateSetting(SettingKey, enabled ? "1" : "0");
            }
            catch (Exception ex)
            {
                Logger.Error("CashDrawer.SetEnabled", ex.Message);
            }
        }

        /// <summary>
        /// SendRaw writes each sequence as its own spooler job; the two differ only in their third
        /// byte.
        /// </summary>
        private static readonly byte[] KickPin0 = { 0x1B, 0x70, 0x00, 0x19, 0xFA };
        private static readonly byte[] KickPin1 = { 0x1B, 0x70, 0x01, 0x19, 0xFA };

        /// <summary>Yalnız nakit satışta çekmece.</summary>
        public static void TryOpenForCashSale(int paymentStatus, IEnumerable<PAYMENTHISTORY> payments)
        {
            // When the feature is off, the sale is never checked and no printer work happens.
            if (!IsEnabled())
            {
                return;
            }

            // A payment status of 0 counts as cash on its own; otherwise at least one non-null
            // payment with TYPE 0 and a positive amount is needed. For example, status 2 with
            // payments of type 1 for 50 and type 0 for 10 still opens the drawer.
            var isCashBasis = paymentStatus == 0;
            if (!isCashBasis && payments != null)
            {
                // The 0.0001 threshold ignores zero or near-zero amounts left over from
                // floating-point sums.
                isCashBasis = payments.Any(p => p != null && p.TYPE == 0 && p.VALUE > 0.0001);
            }

            if (!isCashBasis)
            {
                return;
            }

            // Silent mode keeps a missing printer name out of the log during checkout.
            TryOpen(silent: true);
        }

        /// <summary>
        /// Ayarlar'dan seçili yazıcıda ham kick (varsayılan OS yazıcısı değil).
        /// </summary>
        public static bool TryOpen(bool silent = false)
        {
            // Only the first sequence's result is returned; the second is always attempted and its
            // failure is ignored.
            try
            {
                string printerName = null;
                try
                {
                    // A database error here leaves the name null, which then takes the same path
                    // as an empty name.
                    printerName = new DBOperations().GetPrinterName();
                }
                catch { }

                if (string.IsNullOrWhiteSpace(printerName))
                {
                    if (!silent)
                    {
                        Logger.Error("CashDrawer", "Yazıcı adı boş — Ayarlar → Yazıcı seçin.");
                    }
                    return false;
                }

                var ok = SendRaw(printerName, KickPin0);
                try
                {
                    SendRaw(printerName, KickPin1);
                }
                catch { }

                return ok;
            }
            catch (Exception ex)
            {
                Logger.Error("CashDrawer.TryOpen", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Returns true only when every spooler step succeeds and WritePrinter reports more than
        /// zero bytes written; empty data returns false before the printer is opened.
        /// </summary>
        private static bool SendRaw(string printerName, byte[] data)
        {
            if (data == null || data.Length == 0)
            {
                return false;
            }

            IntPtr hPrinter = IntPtr.Zero;
            try
            {
                // Normalize applies Unicode form C to the name before the ANSI call; a zero handle
                // is treated as a failure even when OpenPrinter returns true.
                if (!OpenPrinter(printerName.Normalize(), out hPrinter, IntPtr.Zero) || hPrinter == IntPtr.Zero)
                {
                    return false;
                }

                // The "RAW" data type sends the bytes to the device unchanged, without driver
                // rendering.
                var di = new DOCINFOA
                {
                    pDocName = "TrendPOS Cash Drawer",
                    pOutputFile = null,
                    pDataType = "RAW"
                };

                if (!StartDocPrinter(hPrinter, 1, di))
                {
                    return false;
                }

                try
                {
                    if (!StartPagePrinter(hPrinter))
                    {
                        return false;
                    }

                    try
                    {
                        // WritePrinter needs a pointer to unmanaged memory, so the array is copied
                        // into a buffer that is freed whatever the write returns.
                        var unmanagedBytes = Marshal.AllocCoTaskMem(data.Length);
                        try
                        {
                            Marshal.Copy(data, 0, unmanagedBytes, data.Length);
                            if (!WritePrinter(hPrinter, unmanagedBytes, data.Length, out var written))
                            {
                                return false;
                            }

                            return written > 0;
                        }
                        finally
                        {
                            Marshal.FreeCoTaskMem(unmanagedBytes);
                        }
                    }
                    finally
                    {
                        EndPagePrinter(hPrinter);
                    }
                }
                finally
                {
                    EndDocPrinter(hPrinter);
                }
            }
            finally
            {
                // The handle is closed only if OpenPrinter set one, including when a later step
                // failed.
                if (hPrinter != IntPtr.Zero)
                {
                    ClosePrinter(hPrinter);
                }
            }
        }
    }
}
