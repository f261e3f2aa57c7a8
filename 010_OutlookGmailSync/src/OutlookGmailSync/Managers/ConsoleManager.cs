/*
 * Gives the process a new console window and points Console output at it, so Console writes become
 * visible on screen. AllocConsole runs first because the standard output handle only refers to the
 * new console once it exists.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32.SafeHandles;

namespace OutlookGmailSync.Managers
{
    public class ConsoleManager
    {
        private const int STD_OUTPUT_HANDLE = -11;
        private const int MY_CODE_PAGE = 437;
        [DllImport("kernel32.dll", EntryPoint = "GetStdHandle", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr GetStdHandle(int nStdHandle);

        [DllImportAttribute("kernel32.dll", EntryPoint = "AllocConsole")]
        private static extern bool AllocConsole();

        public static void ShowConsole()
        {
            AllocConsole();
            IntPtr stdHandle = GetStdHandle(STD_OUTPUT_HANDLE);
            // Passing true makes the SafeFileHandle own the handle and close it when released.
            var safeFileHandle = new SafeFileHandle(stdHandle, true);
            var fileStream = new FileStream(safeFileHandle, FileAccess.Write);
            var encoding = System.Text.Encoding.GetEncoding(MY_CODE_PAGE);
            // AutoFlush makes each write appear immediately instead of waiting in the writer's
            // buffer.
            var standardOutput = new StreamWriter(fileStream, encoding) { AutoFlush = true };
            Console.SetOut(standardOutput);
        }

    }
}
