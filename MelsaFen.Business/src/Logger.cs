/*
 * Turns each Info or Error call into one timestamped line and appends it to the log file. Writes
 * happen under a single lock, and the folder is recreated on every write, so a deleted folder does
 * not stop logging.
 */
using System;
using System.IO;
using System.Text;
using MelsaFen.Business.Models;
using MelsaFen.Props;

namespace MelsaFen.Business
{
    /// <summary>
    /// The program's log: every entry is appended as one line to
    /// %TEMP%\FenriraLogger\GarnerixLogger.txt (FileProps.FenriraLoggerFolder, GarnerixLoggerTXT).
    /// A failed write is dropped, so logging never stops the work that logs.
    /// </summary>
    public static class Logger
    {
        public const int InfoType = 0;
        public const int ErrorType = 1;
        /// <summary>
        /// Held around the folder creation and the append, so lines from concurrent callers in this
        /// process are written one at a time and do not interleave.
        /// </summary>
        private static readonly object fileLock = new object();

        public static string LogFilePath => Path.Combine(FileProps.FenriraLoggerFolder, FileProps.GarnerixLoggerTXT);

        public static void Info(string title, string message)
        {
            Write(new LOG { TIMESTAMP = DateTime.Now, TYPE = InfoType, TITLE = title, MESSAGE = message });
        }

        public static void Error(string title, string message)
        {
            Write(new LOG { TIMESTAMP = DateTime.Now, TYPE = ErrorType, TITLE = title, MESSAGE = message });
        }

        private static void Write(LOG log)
        {
            try
            {
                // Any TYPE other than ErrorType is labelled [INFO]. The line is built outside the
                // lock to keep the locked part short.
                string line = log.TIMESTAMP.ToString("yyyy-MM-dd HH:mm:ss") + (log.TYPE == ErrorType ? " [ERROR] " : " [INFO] ")
                              + log.TITLE + " | " + log.MESSAGE + Environment.NewLine;
                lock (fileLock)
                {
                    Directory.CreateDirectory(FileProps.FenriraLoggerFolder);
                    File.AppendAllText(LogFilePath, line, Encoding.UTF8);
                }
            }
            catch { }
        }
    }
}
