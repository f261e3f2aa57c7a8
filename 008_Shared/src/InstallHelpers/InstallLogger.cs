using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Shared.Core;

namespace InstallHelpers
{
    /// <summary>
    /// Appends time-stamped lines to ol4gm.install.log in the settings folder (%APPDATA%\Microsoft\Outlook\RalneLia).
    /// </summary>
    public static class InstallLogger
    {
        private static readonly object logLock = new object();

        public static string LogFilePath
        {
            get
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Microsoft", "Outlook", "RalneLia", "ol4gm.install.log");
            }
        }

        /// <summary>
        /// Writes the line; with fSMLOnly false it also goes to the event log that ExceptionAgregator collects.
        /// A failed write is ignored, so logging never breaks the caller.
        /// </summary>
        public static void Log(string sText, bool fSMLOnly = true)
        {
            ExceptionAgregator.AddLogEvent(sText, fSMLOnly);
            try
            {
                lock (logLock)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(LogFilePath));
                    File.AppendAllText(LogFilePath, string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1}{2}", DateTime.Now, sText, Environment.NewLine));
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Like Log, with the process and thread that wrote the line.
        /// </summary>
        public static void LogExtended(string sText, bool fSMLOnly = true)
        {
            Log(string.Format("[{0}:{1}] {2}", Process.GetCurrentProcess().Id, Thread.CurrentThread.ManagedThreadId, sText), fSMLOnly);
        }
    }
}
