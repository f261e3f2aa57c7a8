/*
 * Appends timestamped lines to a log file under the user's roaming application-data folder, but
 * only while AllowLogging is set. The exception overload folds an exception into one message and
 * hands it to the string overload. One lock object serializes the appends and Clean's deletion of
 * the file within this process. The folder is created again on demand, so Clean can remove the
 * file at any time.
 */
using System;
using System.IO;

namespace OutlookGmailSync.Core
{
    public static class InternalLogger
    {
        private static string logFolderName = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"Microsoft\Outlook\RalneLia");
        private static string logFileName = Path.Combine(logFolderName, "SyncApp.log");
        /// <summary>
        /// Shared by Log and Clean, so a delete cannot interleave with a write in this process.
        /// </summary>
        private static object logFileAccessLockObject = new object();

        /// <summary>
        /// Defaults to false, so nothing is written until a caller turns it on.
        /// </summary>
        public static bool AllowLogging
        {
            get;
            set;
        }

        public static void Log(string message)
        {
            if (!AllowLogging)
            {
                return;
            }

            lock (logFileAccessLockObject)
            {
                if (!Directory.Exists(logFolderName))
                {
                    Directory.CreateDirectory(logFolderName);
                }

                // The second argument opens the file in append mode and creates it if absent.
                // Disposing the writer after each message flushes the line and leaves the file
                // closed between calls.
                using (StreamWriter sw = new StreamWriter(logFileName, true))
                {
                    // A null or blank message writes an empty line rather than a timestamp.
                    if (string.IsNullOrWhiteSpace(message))
                    {
                        sw.WriteLine("");
                    }
                    else
                    {
                        // Date and time come from two separate DateTime.Now reads, each in the
                        // current culture's short pattern, and a tab separates the stamp from the
                        // message.
                        sw.WriteLine(String.Format("{0} {1}\t{2}", DateTime.Now.ToShortDateString(), DateTime.Now.ToShortTimeString(), message));
                    }
                }
            }
        }

        public static void Log(Exception ex)
        {
            // Only the first inner exception's message is included, or an empty string if there is
            // none. The embedded newlines make one entry span several lines.
            Log(string.Format("{0}: {1}\n   InnerException: {2}\n{3}",
                ex.Source,
                ex.Message.Trim(),
                ex.InnerException != null ? ex.InnerException.Message : string.Empty,
                ex.StackTrace));
        }

        public static void Clean()
        {
            lock (logFileAccessLockObject)
            {
                if (File.Exists(logFileName))
                {
                    File.Delete(logFileName);
                }
            }
        }
    }
}
