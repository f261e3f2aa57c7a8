// A short host for the add-in: it does Outlook 2003's part with the stand-in Outlook and no more. It makes
// the Outlook (version 11.0, with its explorer and command bars), loads RalneLia.Connect.ol4gm, connects
// it, opens the Options dialog as far as the add-in sees it (OptionsPagesAdd), lists the menu and toolbar
// items the add-in added, clicks the one named on the command line and shuts the add-in down. Each step
// reports how it went; a step that fails is reported and the host goes on, as Outlook does.
//     MONO_IOMAP=all xvfb-run -a mono bin/HostExample.exe "<caption>"
using System;
using System.Collections.Generic;
using System.Linq;
using Extensibility;
using Microsoft.Office.Core;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace HostExample
{
    /// <summary>
    /// Drives an IDTExtensibility2 add-in through its lifecycle inside Main, and wraps each call in
    /// the step helper so that a failure is counted and printed but never stops the run. The
    /// add-in's menu items are found by difference: AllControls collects every command-bar control
    /// before loading and again afterwards, and whatever the earlier set lacks counts as added.
    /// When nothing was added, NewLogLines shows only the log text written since the run began,
    /// using the file length taken at start as its offset. The exit code is 0 only when no step
    /// failed and any item named on the command line was found.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            string sCaption = args.Length > 0 ? args[0] : null;
            int nFailed = 0;
            // Runs one named step. An exception raises nFailed instead of propagating, so later
            // steps such as shutdown still run.
            Action<string, Action> step = (sName, lStep) =>
            {
                Console.WriteLine("== " + sName);
                try
                {
                    lStep();
                    Console.WriteLine("   done");
                }
                catch (Exception exStep)
                {
                    nFailed++;
                    Exception inner = exStep;
                    // Reflection calls and static constructors wrap the real error, so unwrapping
                    // stops at the first other exception type. For example, a
                    // TargetInvocationException around a FileNotFoundException prints the
                    // FileNotFoundException.
                    while (inner.InnerException != null && (inner is System.Reflection.TargetInvocationException || inner is TypeInitializationException))
                    {
                        inner = inner.InnerException;
                    }
                    Console.WriteLine("   stopped: " + inner.GetType().FullName + ": " + inner.Message);
                    // Only the first stack line is shown, and a null StackTrace becomes an empty
                    // string, so printing cannot itself throw inside the catch.
                    Console.WriteLine("   at " + (inner.StackTrace ?? string.Empty).Split('\n').FirstOrDefault()?.Trim());
                }
            };

            var application = new Outlook.Application();
            var outlook = (Outlook.ApplicationClass)application;
            var commandBars = application.ActiveExplorer().CommandBars;
            Console.WriteLine("Outlook stand-in " + application.Version + ", command bars: "
                + string.Join(", ", commandBars.Cast<CommandBar>().Select(b => b.Name)));
            // Snapshot taken before the add-in loads; the later listings treat any control not in
            // this set as one the add-in added.
            var before = new HashSet<CommandBarControl>(AllControls(commandBars));

            // The add-in logs the failures it catches itself (InstallLogger); the host shows those of this run.
            string sLogFile = InstallHelpers.InstallLogger.LogFilePath;
            // Records the log length at start, or 0 when there is no log yet, so a log created
            // during the run is read in full.
            long nLogStart = System.IO.File.Exists(sLogFile) ? new System.IO.FileInfo(sLogFile).Length : 0;

            IDTExtensibility2 addin = null;
            // One empty array is passed by ref to every lifecycle call, as the interface requires.
            Array custom = new object[0];
            step("load RalneLia.Connect.ol4gm", () =>
            {
                // With throwOnError true, a missing type or assembly throws inside the step rather
                // than leaving addin null silently.
                Type type = Type.GetType("RalneLia.Connect.ol4gm, RalneLia.Connect.IDTExt", true);
                addin = (IDTExtensibility2)Activator.CreateInstance(type);
            });
            // Without an add-in instance no later step can run, so the host exits with 1 here.
            if (addin == null)
            {
                return 1;
            }
            step("OnConnection", () => addin.OnConnection(application, ext_ConnectMode.ext_cm_Startup, null, ref custom));
            step("OnStartupComplete", () => addin.OnStartupComplete(ref custom));
            step("OptionsPagesAdd", () =>
            {
                var pages = outlook.RaiseOptionsPagesAdd();
                foreach (var page in pages.Pages)
                {
                    var propertyPage = page.Value as Outlook.PropertyPage;
                    string sHelpFile = null;
                    int nHelpContext = 0;
                    // Called only to exercise the page, and its outputs are not printed; it is
                    // skipped when the page does not implement PropertyPage.
                    propertyPage?.GetPageInfo(ref sHelpFile, ref nHelpContext);
                    Console.WriteLine("   page \"" + page.Key + "\": " + page.Value.GetType().FullName
                        + (propertyPage != null ? ", Dirty " + propertyPage.Dirty : string.Empty));
                }
            });

            List<CommandBarControl> added = AllControls(commandBars).Where(c => !before.Contains(c)).ToList();
            Console.WriteLine("== the add-in's menu and toolbar items (" + added.Count + ")");
            foreach (var control in added)
            {
                Console.WriteLine("   " + Path(control) + " [" + control.Type + (control.Tag.Length > 0 ? ", " + control.Tag : string.Empty) + "]");
            }

            if (added.Count == 0)
            {
                Console.WriteLine("== the add-in logged (" + sLogFile + "):");
                // Keeps at most six new lines that look like errors or stack frames, so the output
                // stays short.
                foreach (string sLine in NewLogLines(sLogFile, nLogStart).Where(l => l.IndexOf("error", StringComparison.OrdinalIgnoreCase) >= 0 || l.TrimStart().StartsWith("at ") || l.StartsWith("Could not")).Take(6))
                {
                    Console.WriteLine("   " + sLine);
                }
            }

            if (sCaption != null)
            {
                // Matching ignores ampersand accelerator markers and outer spaces, so "&Sync now "
                // matches "Sync now"; an exact Tag match also counts.
                CommandBarControl target = added.FirstOrDefault(c => Clean(c.Caption) == Clean(sCaption) || c.Tag == sCaption);
                if (target == null)
                {
                    Console.WriteLine("== click \"" + sCaption + "\": no such item");
                    // A named item that is not found counts as a failure, so the exit code becomes
                    // 1.
                    nFailed++;
                }
                else
                {
                    step("click " + Path(target), () => target.Execute());
                }
            }

            step("OnBeginShutdown", () => addin.OnBeginShutdown(ref custom));
            step("OnDisconnection", () => addin.OnDisconnection(ext_DisconnectMode.ext_dm_HostShutdown, ref custom));
            // Counts the add-in's items still present after disconnection, which shows whether the
            // add-in removed what it added.
            Console.WriteLine("== left in the command bars: " + AllControls(commandBars).Count(c => !before.Contains(c)) + " of the add-in's items");
            return nFailed == 0 ? 0 : 1;
        }

        private static IEnumerable<string> NewLogLines(string sLogFile, long nStart)
        {
            if (!System.IO.File.Exists(sLogFile))
            {
                return Enumerable.Empty<string>();
            }
            using (var stream = new System.IO.FileStream(sLogFile, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite))
            {
                // Starts at the length recorded before loading, so only this run's lines are
                // returned. FileShare.ReadWrite lets the read go ahead while the log is still open
                // for writing.
                stream.Seek(nStart, System.IO.SeekOrigin.Begin);
                return new System.IO.StreamReader(stream).ReadToEnd().Split('\n').Select(l => l.TrimEnd('\r')).ToList();
            }
        }

        private static string Clean(string sCaption) => (sCaption ?? string.Empty).Replace("&", string.Empty).Trim();

        private static string Path(CommandBarControl control)
        {
            string sBar = control.Parent?.Name;
            // A control whose parent has no name is shown by its cleaned caption alone.
            return (string.IsNullOrEmpty(sBar) ? string.Empty : sBar + " > ") + Clean(control.Caption);
        }

        /// <summary>Every control of every bar, with the controls of the popups below them.</summary>
        private static List<CommandBarControl> AllControls(CommandBars commandBars)
        {
            var list = new List<CommandBarControl>();
            // Declared as null first so that the lambda can call itself for nested popups.
            Action<CommandBarControls> walk = null;
            walk = controls =>
            {
                foreach (CommandBarControl control in controls)
                {
                    list.Add(control);
                    // A popup is listed first and its children follow it, depth first.
                    if (control is CommandBarPopup popup)
                    {
                        walk(popup.Controls);
                    }
                }
            };
            foreach (CommandBar bar in commandBars)
            {
                walk(bar.Controls);
            }
            return list;
        }
    }
}
