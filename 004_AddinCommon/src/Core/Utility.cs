/*
 * Static helpers for running actions with error handling and for looking up processes by id.
 * DoSafe runs an action, logs any exception and shows a translated error dialog instead of letting
 * the exception propagate. Its Dispatcher overload queues the same wrapped call asynchronously.
 * The process checks enumerate all running processes on each call.
 */
using Addin.Common.Configuration;
using Addin.Common.DialogsWPF;
using Shared.Extensions;
using System;
using System.Diagnostics;
using System.Linq;

namespace Addin.Common.Core
{
    public static class Utility
    {
        public static void DoSafe(Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                Settings.WriteExceptionLogFile(ex);
                ErrorDialog.ShowError("some-errors-occurred-please-see-errors-log-for-more-details".Translate("Some errors occurred. Please see error log for more details."), true);
            }
        }

        public static void DoSafe(Action action, System.Windows.Threading.Dispatcher dispatcher)
        {
            // BeginInvoke returns at once, so errors appear later on the dispatcher thread through
            // the dialog and never reach the caller.
            dispatcher.BeginInvoke(new Action(() => { DoSafe(action); }));
        }

        public static bool CheckIfProcessRunning(int processId)
        {
            Process[] processlist = Process.GetProcesses();
            return processlist.Any(x => x.Id == processId);
        }

        public static bool CheckIfProcessRunningByName(int processId, string processName, string arguments)
        {
            Process[] processlist = Process.GetProcesses();
            // The name match is a case-insensitive substring test, so "outlook" matches a process
            // named "OUTLOOK".
            return processlist.Any(x => (x.Id == processId && x.ProcessName.ToLower().Contains(processName.ToLower())));
        }

        public static string GetProcessNameById(int processId)
        {
            Process[] processlist = Process.GetProcesses();
            var p = processlist.FirstOrDefault(x => x.Id == processId);
            return p?.ProcessName;
        }

        public static bool Compare(object o1, object o2)
        {
            if (o1 == null && o2 == null)
            {
                return true;
            }
            else if ((o1 == null && o2 != null) || (o1 != null && o2 == null))
            {
                return false;
            }
            // Two nulls count as equal and a null against a value does not; otherwise o1's Equals
            // override decides.
            return o1.Equals(o2);
        }
    }
}
