/*
 * On an unhandled exception in the app domain, logs the exception, then writes its text to a
 * timestamped .log file in the temp folder and a minidump beside it. The dump includes data
 * segments and handle data. InitializeDumpHandler must run for any of this to happen, and each
 * call adds another handler.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;
using OutlookGmailSync.Core;

namespace OutlookGmailSync.Managers
{
    /// <summary>
    /// Writes a crash dump (and the exception's text) to the temporary folder when the agent dies
    /// of an unhandled exception.
    /// </summary>
    public static class DumpManager
    {
        [DllImport("dbghelp.dll", SetLastError = true)]
        private static extern bool MiniDumpWriteDump(IntPtr hProcess, int processId, SafeFileHandle hFile, MiniDumpType dumpType,
            IntPtr exceptionParam, IntPtr userStreamParam, IntPtr callbackParam);

        public static void InitializeDumpHandler()
        {
            AppDomain.CurrentDomain.UnhandledException += (sender, e) => WriteDump(e.ExceptionObject as Exception);
        }

        private static void WriteDump(Exception exception)
        {
            // Both files share this base name, stamped to the second.
            string sBasePath = Path.Combine(Path.GetTempPath(), string.Format("OutlookGmailSync_{0:yyyyMMdd_HHmmss}", DateTime.Now));
            InternalLogger.Log(exception);
            // A thrown object that is not an Exception arrives as null, which string.Format writes
            // as empty text.
            File.WriteAllText(sBasePath + ".log", string.Format("{0}", exception));
            try
            {
                // FileMode.Create makes the .dmp file before the native call, which is why the
                // catch deletes it.
                using (FileStream dump = new FileStream(sBasePath + ".dmp", FileMode.Create))
                using (Process process = Process.GetCurrentProcess())
                {
                    MiniDumpWriteDump(process.Handle, process.Id, dump.SafeFileHandle, MiniDumpType.WithDataSegs | MiniDumpType.WithHandleData,
                        IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
                }
            }
            catch (DllNotFoundException)
            {
                // No dbghelp (not Windows): the exception's text above is the report.
                File.Delete(sBasePath + ".dmp");
            }
        }
    }
}
