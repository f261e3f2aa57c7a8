/*
 * Coordinates the add-in's Google–Outlook synchronization work from the Outlook side: it starts
 * the background schedulers once Outlook is running, runs pre-sync checks, and hands each
 * requested operation to SyncAgentLauncher.RunProcess as an action name plus a dictionary of
 * command-line-style arguments. A single instance captures the dispatcher of the thread that first
 * creates it, and every dialog or UI refresh is routed through CallUiAction or CallUiFunc to that
 * dispatcher, so these methods can be called from worker threads. SyncNow runs a chain of checks
 * that share one lazily created log session and compute per-type readiness flags. It then awaits
 * SyncContacts, SyncCalendars and SyncTasks in turn, each of which completes only when its
 * RunProcess callback fires. Backup, restore, account and maintenance commands follow the same
 * pattern: pick folders or files in dialogs on the UI thread, then launch the matching action.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Addin.Common.Communication;
using Addin.Common.Core;
using Addin.Common.DialogsWPF;
using Addin.Common.Managers;
using Addin.Common.ViewModels.DialogWizards;
using DBWrapper.Interfaces;
using DBWrapper.Utilities;
using InstallHelpers;
using RalneLia.Factories.Outlook;
using Shared.Communication;
using Shared.Constants;
using Shared.Core;
using Shared.Extensions;
using Shared.InstallHelpers;
using Shared.Managers;
using SqliteProcessing.DbObjects;
using WPFControls.Templates.CustomizedWindow;
using ApplicationSettings = Addin.Common.Configuration.Settings;
using OlItemType = Microsoft.Office.Interop.Outlook.OlItemType;
using Task = System.Threading.Tasks.Task;
using Timer = System.Windows.Forms.Timer;
using OutlookInfo = Shared.InstallHelpers.OutlookInfo;

namespace RalneLia.Communication
{
    public class SyncManager
    {
        /// <summary>
        /// Startup timers are WinForms timers, so their Tick handlers run on the message loop of
        /// the thread that created them; intervals are in milliseconds.
        /// </summary>
        static Timer timerShutdownSyncApp = null;
        static Timer timerCoreSchedulers = null;
        static Timer timerCalendarSettings = null;
        static Timer timerAddNewGoogleAccount = null;
        static Timer timerCheckGoogleAccounts = null;

        /// <summary>
        /// Lazily created singleton; InstanceSyncObject guards its creation so that two threads
        /// racing on the first read of Instance still end up sharing one object.
        /// </summary>
        private static SyncManager _instance;
        private static readonly object InstanceSyncObject = new object();
        /// <summary>
        /// Dispatcher of the thread that constructed this instance; CallUiAction and CallUiFunc
        /// marshal all dialog and UI work onto it.
        /// </summary>
        private readonly Dispatcher _dispatcher;

        public enum SyncNowType
        {
            All,
            Contacts,
            Calendars,
            Tasks
        }

        /// <summary>
        /// Optional hook invoked by RefresfUserInterfase and tested by RequestTrialProductKey; set
        /// from InitializeCoreSchedulers, it may stay null, in which case refreshes are skipped.
        /// </summary>
        public Action RefreshUserInterfaceAction { get; set; }

        public static SyncManager Instance
        {
            get
            {
                // Double-checked locking: the unlocked read is the fast path once created, and the
                // second null test inside the lock stops a thread that waited on the lock from
                // building a second instance.
                if (_instance != null)
                {
                    return _instance;
                }
                lock (InstanceSyncObject)
                {
                    if (_instance == null)
                    {
                        _instance = new SyncManager();
                    }
                }
                return _instance;
            }
        }

        public SyncManager()
        {
            // Dispatcher.CurrentDispatcher binds to whichever thread first reads Instance, so that
            // thread must be the UI thread for the marshalling helpers to reach the right
            // dispatcher.
            _dispatcher = Dispatcher.CurrentDispatcher;
            _dispatcher.UnhandledException += DispatcherUnhandledException;
        }

        /// <summary>
        /// Logs the message together with the Handled flag and writes the full exception to the
        /// exception log file; it leaves e.Handled unchanged.
        /// </summary>
        static void DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {            
            InstallLogger.Log(
                string.Format("!SyncManager.UnhandledException ({1}): {0}", e.Exception.Message, e.Handled), true);
            ApplicationSettings.WriteExceptionLogFile(e.Exception);
        }

        /// <summary>
        /// Off the dispatcher thread, async=true queues the action with BeginInvoke and returns at
        /// once, while async=false blocks on Invoke until it has run; on the dispatcher thread the
        /// action runs inline and the async flag has no effect.
        /// </summary>
        void CallUiAction(Action action, bool async = true)
        {
            if (!_dispatcher.Thread.Equals(Thread.CurrentThread))
            {
                if (async) _dispatcher.BeginInvoke(action);
                else _dispatcher.Invoke(action);
            }
            else
                action.Invoke();
        }

        /// <summary>
        /// Always blocks until the function has produced its value, because a caller on another
        /// thread uses Invoke and a caller on the dispatcher thread runs the function directly.
        /// </summary>
        T CallUiFunc<T>(Func<T> func)
        {
            if (!_dispatcher.Thread.Equals(Thread.CurrentThread))
            {
                return _dispatcher.Invoke(func);
            }
            return func.Invoke();
        }

        /// <summary>
        /// Queues the registered refresh on the UI thread without waiting, wrapped in
        /// Utility.DoSafe; does nothing when no refresh action has been registered.
        /// </summary>
        void RefresfUserInterfase()
        {
            if (RefreshUserInterfaceAction != null)
            {
                CallUiAction(() => Utility.DoSafe(() =>
                {
                    RefreshUserInterfaceAction.Invoke();
                }));

            }
        }

        #region Startup methods

        /// <summary>
        /// Sets up a two-stage startup: after 2 s the shutdown timer starts the core timer, whose
        /// first tick comes 80 s later, so the schedulers are checked about 82 s after this call at
        /// the earliest.
        /// </summary>
        public static void InitializeCoreSchedulers(Action lRefresfUserInterfase = null)
        {
            InstallLogger.LogExtended(
                $"SyncManager.InitializeCoreSchedulers: Initializing add-in core schedulers ({Thread.CurrentThread.ManagedThreadId}) ...", false);
            ProductUpdater.Instance.SetUpdatePostAction();

            // The core timer is only created and configured here, not started;
            // ShutdownSyncAppAtStartup starts it. The null checks keep repeated calls from adding
            // a second Tick handler.
            if (timerCoreSchedulers == null)
            {
                timerCoreSchedulers = new Timer();
                
                timerCoreSchedulers.Tick += StartupCoreSchedulers;

                var nInterval = 80000;
                
                timerCoreSchedulers.Interval = nInterval;
            }

            if (timerShutdownSyncApp == null)
            {
                timerShutdownSyncApp = new Timer();
                timerShutdownSyncApp.Tick += ShutdownSyncAppAtStartup;
                timerShutdownSyncApp.Interval = 2000;
                timerShutdownSyncApp.Start();
            }

            // Reading Instance here also creates the singleton if needed, which binds its
            // dispatcher to the calling thread.
            Instance.RefreshUserInterfaceAction = lRefresfUserInterfase;
        }

        /// <summary>
        /// Finds Google accounts used by enabled calendar or contact rules whose refresh token is
        /// null or empty, disables every contact and calendar rule tied to those accounts, and in
        /// interactive mode offers to open the accounts dialog.
        /// </summary>
        public void CheckGoogleAccountsForRefreshTokenInfo(bool silent = false)
        {
            // In interactive mode the method returns without doing anything while the Google
            // accounts dialog is already open.
            if (!silent)
            {
                if (GoogleAccountsDialog.IsDialogOpened())
                {
                    return;
                }
            }

            var accounts = new List<GoogleAccount>();
            // SafeGet guards the chain calendar → account → token, so a rule with a missing
            // calendar or account counts as having an empty token; the null account it yields is
            // removed below.
            accounts.AddRange(
                ApplicationSettings.Instance.GetGoogleOutlookCalendarsRelations()
                    .Where(
                        x =>
                            x.IsEnabled
                            && string.IsNullOrEmpty(x.GoogleCalendar.SafeGet(y => y.GoogleAccount.SafeGet(z => z.RefreshToken))))
                    .Select(x => x.GoogleCalendar.SafeGet(y => y.GoogleAccount)));

            accounts.AddRange(
                ApplicationSettings.Instance.GetGoogleOutlookContactsRelations()
                    .Where(x => x.IsEnabled && string.IsNullOrEmpty(x.GoogleAccount.SafeGet(z => z.RefreshToken)))
                    .Select(x => x.GoogleAccount));

            // The same account can appear twice, once from a calendar rule and once from a contact
            // rule; that is harmless because the loops below only set IsEnabled to false.
            accounts = accounts.Where(x => x != null).ToList();

            if (accounts.Count == 0)
                return;            

            // The rule lists are fetched again, and every rule matching an affected account's DbId
            // is disabled, not only the enabled ones that were counted above.
            var contactsRules = ApplicationSettings.Instance.GetGoogleOutlookContactsRelations();

            foreach (var account in accounts)
            {
                foreach (var relation in contactsRules.Where(x => x.GoogleAccountId == account.DbId))
                {
                    relation.IsEnabled = false;
                }                
            }

            var calendarsRules = ApplicationSettings.Instance.GetGoogleOutlookCalendarsRelations();

            foreach (var account in accounts)
            {
                // Calendar rules reach the account id through their GoogleCalendar; a rule without
                // a calendar yields the default id, which is compared against the account's DbId.
                foreach (var relation in calendarsRules.Where(x => x.GoogleCalendar.SafeGet(y => y.GoogleAccountId) == account.DbId))
                {
                    relation.IsEnabled = false;
                }
            }

            if (accounts.Count > 0 && !silent)
            {
                // Queued without waiting, so the method returns before the user answers; choosing
                // yes opens the Google accounts dialog.
                CallUiAction(() =>
                {
                    var yesnodialog = new YesNoDialog(
                        "Google accounts management".Translate(),
                        "google has updated user authorization rules message".Translate());
                    yesnodialog.ShowDontShowAgainCheckbox(false);
                    if (yesnodialog.ShowDialog() == true)
                    {
                        var gsettings = new GoogleAccountsDialog();
                        gsettings.TryShow();
                    }
                });
            }

            return;
        }

        /// <summary>
        /// One-shot handler: stopping its own timer makes it run once, and it then starts the core
        /// scheduler timer.
        /// </summary>
        public static void ShutdownSyncAppAtStartup(object sender, EventArgs e)
        {
            timerShutdownSyncApp.Stop();
            timerCoreSchedulers.Start();
        }

        /// <summary>
        /// Runs on every core timer tick. While Outlook is not reported as started, it shortens the
        /// interval to 4 s and keeps polling; once Outlook is up, it stops and disposes the timer
        /// and initializes SyncScheduler and ProductUpdater.
        /// </summary>
        public static void StartupCoreSchedulers(object sender, EventArgs e)
        {
            // Outlook info is refreshed on every tick, so the version and bitness logged below
            // match the running installation.
            OutlookInfo.UpdateOutlookInfoFromSystem();

            if (!OutlookFactory.IsApplicationStarted())
            {
                timerCoreSchedulers.Interval = 4000;
                return;
            }

            timerCoreSchedulers.Stop();
            timerCoreSchedulers.Dispose();
            
            SyncScheduler.Instance.Initialize();
            ProductUpdater.Instance.Initialize();

            InstallLogger.LogExtended($"SyncManager.StartupCoreSchedulers. SyncScheduler and ProductUpdater initialized.", false);

            // Records whether the Outlook process runs elevated, its bitness and its Outlook
            // version for diagnostics.
            InstallLogger.LogExtended(
                $"Outlook Elevated Mode - {MSOfficeFixes.IsElevated(Process.GetCurrentProcess())}, {(Environment.Is64BitProcess ? "x64" : "x86")}, {OutlookInfo.FrendlyVersion} ({OutlookInfo.ProductVersion}).", false);
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Creates the "SyncAll" log session only on first use, with -1 meaning none yet; because
        /// the id is passed by ref, all checks in one SyncNowProcess run write into the same
        /// session. For example, -1 becomes the new id such as 17, and later calls return 17
        /// without creating another session.
        /// </summary>
        private static long GetSyncSessionID(ref long lSyncLogSession)
        {
            if (lSyncLogSession == -1)
            {
                lSyncLogSession = ApplicationSettings.Instance.NewLogSession("SyncAll");
            }
            return lSyncLogSession;
        }

        /// <summary>
        /// Fails when no Google account is configured: it logs the warning and, unless the sync is
        /// silent, asks the user to add an account.
        /// </summary>
        private bool IsGoogleAccountDefined(bool silentSync, ref long lLogSession)
        {
            if (ApplicationSettings.Instance.GetGoogleAccounts().Count == 0)
            {
                var errorMsg = "warning-accounts-not-defined".Translate();
                // The translated text carries <Bold> markup for display; the tags are stripped so
                // the log entry is plain text.
                errorMsg = errorMsg.Replace("<Bold>", "");
                errorMsg = errorMsg.Replace("</Bold>", "");
                ApplicationSettings.Instance.AddLogEvent(GetSyncSessionID(ref lLogSession), errorMsg);
                if (!silentSync)
                    ShowGoogleAccountWarningCue();

                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns false straight away when at least one account exists; otherwise it shows a
        /// blocking yes/no prompt on the UI thread and returns true only if the user chose to add
        /// an account, which starts AddRefreshGoogleAccount.
        /// </summary>
        public bool ShowGoogleAccountWarningCue()
        {
            var result = false;

            if (ApplicationSettings.Instance.GetGoogleAccounts().Count > 0) return result;
            {
                result = CallUiFunc(() =>
                {
                    var yesnodialog = new YesNoDialog(
                        "google-accounts-management".Translate("Google Accounts Management"),
                        string.Format("{0}{2}{2}{1}{2}{2}   ", "warning-accounts-not-defined".Translate(), "do-you-want-to-do-it-now".Translate("Want to do it right now?"),
                            Environment.NewLine), "", "", "", "",
                        "lets-do-it".Translate("Ok, let’s do it!"),
                        "do-it-later".Translate("I’ll do it later"));
                    yesnodialog.ShowDontShowAgainCheckbox(false);
                    if (yesnodialog.ShowDialog() == true)
                    {
                        Instance.AddRefreshGoogleAccount(null, null);
                        return true;
                    }
                    return false;
                });
            }

            return result;
        }
        /// <summary>
        /// Silent runs fail only when all three global toggles (contacts, calendars, tasks) are
        /// off. Interactive runs ignore those toggles and instead require at least one rule of any
        /// type, and at least one enabled rule; each failure is logged and shown as an error.
        /// </summary>
        private bool IsSyncTurnedOn(bool silentSync, ref long lLogSession)
        {
            if (silentSync && !ApplicationSettings.Instance.SyncContacts
                && !ApplicationSettings.Instance.SyncCalendars && !ApplicationSettings.Instance.SyncTasks)
            {
                var errorMsg = "warning-sync-turned-off".Translate();
                ApplicationSettings.Instance.AddLogEvent(GetSyncSessionID(ref lLogSession), errorMsg);
                return false;
            }

            if (!silentSync)
            {
                var nContactRelations = ApplicationSettings.Instance.GetGoogleOutlookContactsRelations().Count;
                // FindIndex returns -1 when nothing matches, so ">= 0" means at least one rule is
                // enabled; the count test avoids fetching the list a second time when it is empty.
                var fContacsReadyForSync =
                    nContactRelations > 0
                    ? ApplicationSettings.Instance.GetGoogleOutlookContactsRelations().FindIndex(x => x.IsEnabled) >= 0
                    : false;

                var nCalendarRelations = ApplicationSettings.Instance.GetGoogleOutlookCalendarsRelations().Count;
                var fCalendarReadyForSync =
                    nCalendarRelations > 0
                    ? ApplicationSettings.Instance.GetGoogleOutlookCalendarsRelations().FindIndex(x => x.IsEnabled) >= 0
                    : false;

                var nTaskRelations = ApplicationSettings.Instance.GetGoogleOutlookTasksRelations().Count;
                var fTaskReadyForSync =
                    nTaskRelations > 0
                    ? ApplicationSettings.Instance.GetGoogleOutlookTasksRelations().FindIndex(x => x.IsEnabled) >= 0
                    : false;

                if (nContactRelations == 0 && nCalendarRelations == 0 && nTaskRelations == 0)
                {
                    var errorMsg = "warning-sync-rules-not-defined".Translate();
                    ApplicationSettings.Instance.AddLogEvent(GetSyncSessionID(ref lLogSession), errorMsg);
                    // Queued without waiting; the false result is returned whether or not the
                    // error dialog has appeared yet.
                    CallUiAction(() =>
                    {
                        ErrorDialog.ShowError(errorMsg, true);
                    });
                    return false;
                }

                if (!fContacsReadyForSync && !fCalendarReadyForSync && !fTaskReadyForSync)
                {
                    var errorMsg = "warning-sync-rules-not-enabled".Translate();
                    ApplicationSettings.Instance.AddLogEvent(GetSyncSessionID(ref lLogSession), errorMsg);
                    CallUiAction(() =>
                    {
                        ErrorDialog.ShowError(errorMsg, true);
                    });
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Computes whether contact sync can run and warns when it was wanted but no rule is
        /// enabled. It returns false only when an interactive user accepts the offer to set up
        /// rules, which aborts the whole SyncNow run; in every other case it returns true and
        /// leaves the readiness decision in fContacsReadyForSync.
        /// </summary>
        private bool IsContactsRulesTurnedOn(bool silentSync, SyncNowType eRulesTypes, ref long lLogSession, ref bool fContacsReadyForSync)
        {
            var nContactRelations = ApplicationSettings.Instance.GetGoogleOutlookContactsRelations(false).Count;
            fContacsReadyForSync =
                    nContactRelations > 0
                    ? ApplicationSettings.Instance.GetGoogleOutlookContactsRelations(false).FindIndex(x => x.IsEnabled) >= 0
                    : false;

            // The warning applies only when contacts were wanted: either a silent run with contact
            // sync switched on, or an explicit Contacts request.
            if ((silentSync && ApplicationSettings.Instance.SyncContacts) || (eRulesTypes == SyncNowType.Contacts))
            {
                if (!fContacsReadyForSync)
                {
                    // The "not defined" text is used when there are no contact rules at all, and
                    // the "not enabled" text when rules exist but none is enabled.
                    string message = "warning-contacts-not-defined".Translate();

                    if (nContactRelations > 0)
                    {
                        message = "warning-contacts-not-enabled".Translate();
                    }
                    // The dialog is skipped for silent runs and when the user earlier ticked the
                    // checkbox stored in SkipContactsWarning. The lambda returns the inverse of
                    // the answer: yes opens the rule editor and aborts the sync, while no lets the
                    // check pass and falls through to logging the warning.
                    if (!silentSync && !ApplicationSettings.Instance.SkipContactsWarning && !CallUiFunc(() =>
                    {
                        var yesnodialog = new YesNoDialog(
                            "Google accounts management".Translate(),
                            $"{message}{Environment.NewLine}{Environment.NewLine}{"Do you want to do it now".Translate()}{Environment.NewLine}{Environment.NewLine}   ");
                        var dialogResult = yesnodialog.ShowDialog() == true;
                        var showAgain = yesnodialog.CheckBoxValue;
                        // The dialog's checkbox state is saved as SkipContactsWarning, so ticking
                        // it suppresses this prompt on later interactive runs.
                        ApplicationSettings.Instance.SkipContactsWarning = showAgain;
                        if (dialogResult)
                        {
                            var dialog = new ObjectSyncDialog(EnumItemType.Contacts);
                            dialog.ShowDialog();
                        }
                        return !dialogResult;
                    }))
                    {
                        return false;
                    }
                        ApplicationSettings.Instance.AddLogEvent(GetSyncSessionID(ref lLogSession), message);
                    RefresfUserInterfase();   
                }
            }
            // Silent runs also require the global SyncContacts toggle. For example, a silent run
            // with an enabled contact rule but SyncContacts off ends with the flag false, so
            // contacts are skipped.
            fContacsReadyForSync = (silentSync == false || (silentSync == true && ApplicationSettings.Instance.SyncContacts)) && fContacsReadyForSync;
            return true;
        }

        /// <summary>
        /// Same flow as the contacts check, for calendar rules and SkipCalendarsWarning. In
        /// addition, a free license always forces the calendar flag to false and logs that
        /// calendars were skipped, even when no calendar sync was requested.
        /// </summary>
        private bool IsCalendarsRulesTurnedOn(bool silentSync, SyncNowType eRulesTypes, ref long lLogSession, ref bool fCalendarReadyForSync)
        {
            var nCalendarRelations = ApplicationSettings.Instance.GetGoogleOutlookCalendarsRelations().Count;
            fCalendarReadyForSync =
                    nCalendarRelations > 0
                    ? ApplicationSettings.Instance.GetGoogleOutlookCalendarsRelations().FindIndex(x => x.IsEnabled) >= 0
                    : false;
            // Only a silent run with SyncCalendars on, or an explicit Calendars request, can
            // trigger the warning or the prompt; other runs only compute the flag.
            if ((silentSync && ApplicationSettings.Instance.SyncCalendars) || (eRulesTypes == SyncNowType.Calendars))
            {
                if (!fCalendarReadyForSync)
                {
                    string message = "warning-calendars-not-defined".Translate();

                    if (nCalendarRelations > 0)
                    {
                        message = "warning-calendars-not-enabled".Translate();
                    }
                    // Answering yes opens the calendar rule editor and makes this method return
                    // false, ending the whole run; answering no logs the warning and continues.
                    if (!silentSync && !ApplicationSettings.Instance.SkipCalendarsWarning && !CallUiFunc(() =>
                    {
                        var yesnodialog = new YesNoDialog(
                            "Google accounts management".Translate(),
                            $"{message}{Environment.NewLine}{Environment.NewLine}{"Do you want to do it now".Translate()}{Environment.NewLine}{Environment.NewLine}   ");
                        var dialogResult = yesnodialog.ShowDialog() == true;
                        var showAgain = yesnodialog.CheckBoxValue;
                        ApplicationSettings.Instance.SkipCalendarsWarning = showAgain;
                        if (dialogResult)
                        {
                            var dialog = new ObjectSyncDialog(EnumItemType.Calendar);
                            dialog.ShowDialog();
                        }
                        return !dialogResult;
                    }))
                    {
                        return false;
                    }
                    ApplicationSettings.Instance.AddLogEvent(GetSyncSessionID(ref lLogSession), message);
                    RefresfUserInterfase();   
                }
            }
            // Interactive runs keep the rule-based readiness; silent runs additionally need
            // SyncCalendars switched on.
            fCalendarReadyForSync = (silentSync == false || (silentSync == true && ApplicationSettings.Instance.SyncCalendars)) && fCalendarReadyForSync;

            // Applied after the readiness is computed, so under a free license calendar sync is
            // skipped regardless of rules or toggles, and the limitation is logged.
            if (ApplicationSettings.Instance.IsFreeLicense)
            {
                fCalendarReadyForSync = false;
                ApplicationSettings.Instance.AddLogEvent(GetSyncSessionID(ref lLogSession), "version-limitations-calendars".Translate("Calendars synchronization is skipped because of free version limitations!"));
            }

            return true;
        }

        /// <summary>
        /// Same flow as the calendar check, for task rules and SkipTasksWarning, including forcing
        /// the flag off and logging under a free license.
        /// </summary>
        private bool IsTasksRulesTurnedOn(bool silentSync, SyncNowType eRulesTypes, ref long lLogSession, ref bool fTaskReadyForSync)
        {
            var nTaskRelations = ApplicationSettings.Instance.GetGoogleOutlookTasksRelations().Count;
            fTaskReadyForSync =
                    nTaskRelations > 0
                    ? ApplicationSettings.Instance.GetGoogleOutlookTasksRelations().FindIndex(x => x.IsEnabled) >= 0
                    : false;
            if ((silentSync && ApplicationSettings.Instance.SyncTasks) || (eRulesTypes == SyncNowType.Tasks))
            {
                if (!fTaskReadyForSync)
                {
                    string message = "warning-task-not-defined".Translate();

                    if (nTaskRelations > 0)
                    {
                        message = "warning-tasks-not-enabled".Translate();
                    }
                    // Yes opens the task rule editor and aborts the run through the false return;
                    // no, a skipped prompt, or a silent run logs the warning and continues.
                    if (!silentSync && !ApplicationSettings.Instance.SkipTasksWarning && !CallUiFunc(() =>
                    {
                        var yesnodialog = new YesNoDialog(
                            "Google accounts management".Translate(),
                            $"{message}{Environment.NewLine}{Environment.NewLine}{"Do you want to do it now".Translate()}{Environment.NewLine}{Environment.NewLine}   ");
                        var dialogResult = yesnodialog.ShowDialog() == true;
                        var showAgain = yesnodialog.CheckBoxValue;
                        ApplicationSettings.Instance.SkipTasksWarning = showAgain;
                        if (dialogResult)
                        {
                            var dialog = new ObjectSyncDialog(EnumItemType.Tasks);
                            dialog.ShowDialog();
                        }
                        return !dialogResult;
                    }))
                    {
                        return false;
                    }
                    ApplicationSettings.Instance.AddLogEvent(GetSyncSessionID(ref lLogSession), message);
                    RefresfUserInterfase();   
                }
            }
            // Silent runs also require the SyncTasks toggle before tasks count as ready.
            fTaskReadyForSync = (silentSync == false || (silentSync == true && ApplicationSettings.Instance.SyncTasks)) && fTaskReadyForSync;
            if (ApplicationSettings.Instance.IsFreeLicense)
            {
                fTaskReadyForSync = false;
                ApplicationSettings.Instance.AddLogEvent(GetSyncSessionID(ref lLogSession), "version-limitations-tasks".Translate("Tasks synchronization is skipped because of free version limitations!"));
            }
            return true;
        }

        /// <summary>
        /// Only interactive runs with at least one type ready show the free-version cue, blocking
        /// on the UI thread, and its isContinue() result decides whether to go on; all other cases
        /// continue.
        /// </summary>
        private bool IsContinueInTrialMode(bool silentSync, bool fContacsReadyForSync, bool fCalendarReadyForSync, bool fTaskReadyForSync)
        {
            if (!silentSync)
            {
                if (fContacsReadyForSync || fCalendarReadyForSync || fTaskReadyForSync)
                {
                    return CallUiFunc(() => AddinActionsManager.Instance.ShowFreeVersionWarningCue().isContinue());
                }
            }
            return true;
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Records the account count before launching "add-update-account", so the completion
        /// callback can tell whether an account was added and refresh the UI only in that case.
        /// </summary>
        public void AddRefreshGoogleAccount(Dictionary<string, string> parameters, Action updateaction)
        {
            var nAccounts = ApplicationSettings.Instance.GetGoogleAccounts().Count;
            var addrefreshteaction = new Action(() =>
            {
                if (ApplicationSettings.Instance.GetGoogleAccounts().Count > nAccounts)
                {
                    RefresfUserInterfase();
                }
                // After the launched action completes, the Outlook window is brought forward
                // before the follow-up UI runs.
                OutlookFactory.ActivateOutlookWindow();
                CallUiAction(
                    () =>
                    {
                        // A caller-supplied follow-up replaces the default, which reopens the
                        // Google accounts dialog with the earlier account count.
                        if (updateaction != null)
                        {
                            updateaction();
                        }
                        else
                        {
                            var gsettings = new GoogleAccountsDialog(true, nAccounts);
                            gsettings.TryShow();
                        }
                    });

            });
            // parameters may be null, as when ShowGoogleAccountWarningCue starts an account
            // addition.
            SyncAgentLauncher.RunProcess("add-update-account", parameters, addrefreshteaction);
        }

        /// <summary>
        /// The checks run in a fixed order and short-circuit on the first false, which stops the
        /// remaining checks and the sync. All of them share lLogSession, and the rule checks fill
        /// the three readiness flags used afterwards.
        /// </summary>
        private async void SyncNowProcess(bool silentSync = false, SyncNowType eRulesTypes = SyncNowType.All)
        {
            long lLogSession = -1;
            bool fContacsReadyForSync = false;
            bool fCalendarReadyForSync = false;
            bool fTaskReadyForSync = false;

            RefresfUserInterfase();

            // IsSyncTurnedOn runs only for an All request; a single-type request skips it and
            // relies on that type's rule check.
            if (
            IsGoogleAccountDefined(silentSync, ref lLogSession) &&
            ((eRulesTypes != SyncNowType.All) || (IsSyncTurnedOn(silentSync, ref lLogSession))) &&
            IsContactsRulesTurnedOn(silentSync, eRulesTypes, ref lLogSession, ref fContacsReadyForSync) &&
            IsCalendarsRulesTurnedOn(silentSync, eRulesTypes, ref lLogSession, ref fCalendarReadyForSync) &&
            IsTasksRulesTurnedOn(silentSync, eRulesTypes, ref lLogSession, ref fTaskReadyForSync) &&
            IsContinueInTrialMode(silentSync, fContacsReadyForSync, fCalendarReadyForSync, fTaskReadyForSync))
            {
                // The last-sync date is set once all checks pass, before any of the per-type syncs
                // has started or finished.
                ApplicationSettings.Instance.LatestSyncDate = DateTime.Now;
                // Each sync needs both its readiness flag and a matching request type, and the
                // awaits run them one after another. For example, an All request with contacts and
                // tasks ready runs contacts, skips calendars, and then runs tasks once contacts
                // have completed.
                if (fContacsReadyForSync && ((eRulesTypes == SyncNowType.All) || (eRulesTypes == SyncNowType.Contacts)))
                {
                    await SyncContacts(silentSync);
                }

                if (fCalendarReadyForSync && ((eRulesTypes == SyncNowType.All) || (eRulesTypes == SyncNowType.Calendars)))
                {
                    await SyncCalendars(silentSync);
                }

                if (fTaskReadyForSync && ((eRulesTypes == SyncNowType.All) || (eRulesTypes == SyncNowType.Tasks)))
                {
                    await SyncTasks(silentSync);
                }
            }
        }

        /// <summary>
        /// SyncNowProcess is async void, so this call cannot observe its completion or its
        /// exceptions; it is handed to SynchronizationProcessesManager.StartThreadWithoutWait.
        /// </summary>
        public void SyncNow(bool silentSync = false, SyncNowType eRulesTypes = SyncNowType.All)
        {
            SynchronizationProcessesManager.StartThreadWithoutWait(() => SyncNowProcess(silentSync, eRulesTypes), true);
        }

        /// <summary>
        /// The returned task completes when the "sync-contacts" callback calls tcs.SetResult, so
        /// awaiting callers in SyncNowProcess wait for this sync before starting the next type; if
        /// that callback never runs, the await never completes.
        /// </summary>
        public async Task SyncContacts(bool silentSync = false)
        {
            var tcs = new TaskCompletionSource<bool>();

            var syncContactsAction = new Action(() =>
            {
                SyncAgentLauncher.RunProcess(
                    "sync-contacts", new Dictionary<string, string>()
                    {
                        {"-s", silentSync.ToString()}
                    }, () =>
                    {
                        // The settings are reloaded after the result is set, so code resumed by
                        // the await can still see settings from before the reload.
                        tcs.SetResult(true);

                        ApplicationSettings.Instance.Reload();
                        
                    }, silentSync);
            });

            // The backup prompt runs with async=false, so it has been answered, and any backup has
            // at least been started, before this method reaches its await.
            if (!silentSync && ApplicationSettings.Instance.ShowBackupDialogBeforeSync)
            {
                CallUiAction(() =>
                {
                    var backupDialog = new BackupPromptDialog(EnumItemType.Contacts);

                    if (backupDialog.ShowDialog() == true)
                    {
                        // The sync action is passed as the backup's completion callback.
                        // BackupObjects also calls it when the user cancels a folder choice or
                        // gives up on a denied directory, so the sync still starts in those cases.
                        BackupContacts(syncContactsAction);
                    }
                    else
                    {
                        syncContactsAction();
                    }

                    // The prompt's "show again" choice is stored whatever the user answered, which
                    // controls whether later interactive syncs ask again.
                    ApplicationSettings.Instance.ShowBackupDialogBeforeSync = backupDialog.ShowAgain;
                }, false);
            }
            else
            {
                syncContactsAction();
            }

            await tcs.Task;
        }

        /// <summary>
        /// Runs entirely on the UI thread; the "fix-birthdays" action is launched with the chosen
        /// account name, and the returned result object is always a new default one, whether or not
        /// the user cancelled.
        /// </summary>
        public ServiceReturnObject<bool> SettingGoogleContactBirthdays()
        {
            return CallUiFunc(() =>
            {
                var result = new ServiceReturnObject<bool>();

                var choosegoogleaccountdialog =
                       new ChooseGoogleAccountDialog(ApplicationSettings.Instance.GetGoogleAccounts());

                choosegoogleaccountdialog.ShowDialog();

                string account;
                if (choosegoogleaccountdialog.DialogResult == true)
                {
                    account = choosegoogleaccountdialog.SelectedItem;
                }
                else return result;

                SyncAgentLauncher.RunProcess("fix-birthdays", new Dictionary<string, string>()
                    {
                        {"-a", account}
                    });
                return result;
            });
        }

        /// <summary>
        /// Runs on the UI thread: the user picks an Outlook folder, then a target directory, and
        /// the matching backup action is launched with the directory and the comma-joined folder
        /// ids. backupFinishedCallback is called on every path that ends the flow: a cancelled
        /// folder choice, a cancelled directory browser, giving up after a denied directory, or
        /// completion of the launched backup.
        /// </summary>
        private ServiceReturnObject<bool> BackupObjects(Action backupFinishedCallback, OlItemType outlookItemType = OlItemType.olContactItem)
        {
            return CallUiFunc(() =>
            {
                var backupFinishedLocalCallback = backupFinishedCallback;
                var result = new ServiceReturnObject<bool>();

                List<OutlookFolderInfo> chosenFolder;

                // isMultiSelect is false but the folder list property is read, so the "-e"
                // argument normally carries a single folder id.
                var outlookFolderDialog = new ChooseOutlookFolderDialogWpf(allowCreateNewFolder: false, isMultiSelect: false, showReadOnly: true, outlookItemType: outlookItemType);
                outlookFolderDialog.ShowDialog();
                if (outlookFolderDialog.DialogResult == true)
                {
                    chosenFolder = outlookFolderDialog.SelectedFolders;
                }
                else
                {
                    if (backupFinishedLocalCallback != null)
                    {
                        backupFinishedLocalCallback();
                    }
                    return result;
                }

                string action = "";
                // Maps the item type to the action name; an item type outside these three leaves
                // the action as an empty string.
                switch (outlookItemType)
                {
                    case OlItemType.olAppointmentItem:
                        action = "backup-calendar";
                        break;
                    case OlItemType.olContactItem:
                        action = "backup-contacts";
                        break;
                    case OlItemType.olTaskItem:
                        action = "backup-tasks";
                        break;
                }

                var folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();

                var dialogResult = false;
                // Repeats until dialogResult is true: a cancelled browser ends the loop, a
                // writable folder launches the backup and ends it, and a denied folder asks
                // whether to choose again.
                do
                {
                    if (folderBrowserDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                    {
                        dialogResult = true;
                        if (backupFinishedLocalCallback != null)
                        {
                            backupFinishedLocalCallback();
                        }
                    }
                    else
                    {
                        var empPath = folderBrowserDialog.SelectedPath;
                        // Removes one trailing backslash, so a drive root such as "D:\" becomes
                        // "D:" before the permission check and the "-o" argument.
                        if (empPath.EndsWith("\\"))
                        {
                            empPath = empPath.Substring(0, empPath.Length - 1);
                        }
                        if (HasWritePermissionOnDir(empPath))
                        {
                            dialogResult = true;
                            SyncAgentLauncher.RunProcess(action, new Dictionary<string, string>()
                    {
                        {"-o", empPath},
                        {"-e", string.Join(",", chosenFolder.Select(f => f.FolderId))}
                    }, () =>
                    {
                        if (backupFinishedLocalCallback != null)
                        {
                            backupFinishedLocalCallback();
                            // Clearing the captured callback means this completion handler calls
                            // it at most once, even if the handler itself runs again.
                            backupFinishedLocalCallback = null;
                        }

                    });
                        }
                        else
                        {
                            var yesnodialog = new YesNoDialog("access-to-directory".Translate(),
                                $"{"access-to-directory-is-denied".Translate()}. {"do-you-want-choose-another-directory".Translate()}", "", "", "", "");
                            yesnodialog.ShowDontShowAgainCheckbox(false);
                            // Answering no (ShowDialog false) ends the loop and calls the
                            // callback. Answering yes, or closing the dialog so it returns null,
                            // leaves dialogResult false and reopens the directory browser.
                            dialogResult = (yesnodialog.ShowDialog() == false);
                            if (dialogResult)
                            {
                                dialogResult = true;
                                if (backupFinishedLocalCallback != null)
                                {
                                    backupFinishedLocalCallback();
                                }
                            }
                        }
                    }
                } while (!dialogResult);

                return result;
            });
        }
        /// <summary>
        /// Treats the directory as writable only if some access rule grants all four write rights
        /// together and no rule denies all four together. Explicit and inherited rules both count,
        /// keyed by SID; a rule carrying only some of the bits, such as WriteData alone, is ignored
        /// either way.
        /// </summary>
        bool HasWritePermissionOnDir(string path)
        {
            bool writeAllow = false;
            bool writeDeny = false;
            DirectorySecurity accessControlList = Directory.GetAccessControl(path);
            AuthorizationRuleCollection accessRules = accessControlList.GetAccessRules(true, true, typeof(SecurityIdentifier));
            var writeRights = FileSystemRights.WriteData | FileSystemRights.AppendData | FileSystemRights.WriteExtendedAttributes | FileSystemRights.WriteAttributes;

            foreach (FileSystemAccessRule rule in accessRules)
            {
                // The mask test requires every bit of writeRights; a rule that grants or denies a
                // superset, such as FullControl, passes it.
                if ((rule.FileSystemRights & writeRights) != writeRights) continue;

                switch (rule.AccessControlType)
                {
                    case AccessControlType.Allow:
                        writeAllow = true;
                        break;
                    case AccessControlType.Deny:
                        writeDeny = true;
                        break;
                }
            }

            return writeAllow && !writeDeny;
        }

        /// <summary>
        /// The Outlook item type defaults to contact items, so the backup action is
        /// "backup-contacts".
        /// </summary>
        public ServiceReturnObject<bool> BackupContacts(Action backupFinishedCallback = null)
        {
            return BackupObjects(backupFinishedCallback);
        }

        public ServiceReturnObject<bool> BackupAppointments(Action backupFinishedCallback = null)
        {
            return BackupObjects(backupFinishedCallback, OlItemType.olAppointmentItem);
        }

        public ServiceReturnObject<bool> BackupTasks(Action backupFinishedCallback = null)
        {
            return BackupObjects(backupFinishedCallback, OlItemType.olTaskItem);
        }

        /// <summary>
        /// Runs on the UI thread: the user picks one contact folder, and "generate-file-as-field"
        /// is launched for its folder id; cancelling launches nothing. The same default result
        /// object is returned on both paths.
        /// </summary>
        public ServiceReturnObject<bool> GenerateContactsFileAsField()
        {
            return CallUiFunc(() =>
            {
                var result = new ServiceReturnObject<bool>();

                var outlookFolderDialog = new ChooseOutlookFolderDialogWpf(allowCreateNewFolder: false, isMultiSelect: false, showReadOnly: false, outlookItemType: OlItemType.olContactItem);
                outlookFolderDialog.ShowDialog();

                OutlookFolderInfo chosenFolder;
                if (outlookFolderDialog.DialogResult == true)
                {
                    chosenFolder = outlookFolderDialog.SelectedFolder;
                }
                else return result;

                SyncAgentLauncher.RunProcess("generate-file-as-field", new Dictionary<string, string>()
                    {
                        {"-e", chosenFolder.FolderId}
                    });
                return result;
            });
        }

        /// <summary>
        /// Runs on the UI thread: the user picks a target contact folder and then a .zip file, and
        /// "restore-contacts" receives both. Cancelling either dialog launches nothing, and no
        /// completion callback is passed.
        /// </summary>
        public ServiceReturnObject<bool> RestoreContacts()
        {
            return CallUiFunc(() =>
            {
                var result = new ServiceReturnObject<bool>();

                OutlookFolderInfo chosenFolder;
                var outlookFolderDialog = new ChooseOutlookFolderDialogWpf(allowCreateNewFolder: false, isMultiSelect: false, showReadOnly: false, outlookItemType: OlItemType.olContactItem);
                outlookFolderDialog.ShowDialog();
                if (outlookFolderDialog.DialogResult == true)
                {
                    chosenFolder = outlookFolderDialog.SelectedFolder;
                }
                else return result;

                var openFileDialog = new System.Windows.Forms.OpenFileDialog
                {
                    Multiselect = false,
                    Filter = "zip files (.zip)|*.zip"
                };

                if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    SyncAgentLauncher.RunProcess("restore-contacts", new Dictionary<string, string>()
                    {
                        {"-i", openFileDialog.FileName},
                        {"-e", chosenFolder.FolderId}
                    });
                }

                return result;
            });
        }

        /// <summary>
        /// Same flow as RestoreContacts for appointment folders and "restore-appointments", passing
        /// an empty completion callback.
        /// </summary>
        public ServiceReturnObject<bool> RestoreAppointments()
        {
            return CallUiFunc(() =>
            {
                var result = new ServiceReturnObject<bool>();

                OutlookFolderInfo chosenFolder;
                var outlookFolderDialog = new ChooseOutlookFolderDialogWpf(allowCreateNewFolder: false, isMultiSelect: false, showReadOnly: false, outlookItemType: OlItemType.olAppointmentItem);
                outlookFolderDialog.ShowDialog();
                if (outlookFolderDialog.DialogResult == true)
                {
                    chosenFolder = outlookFolderDialog.SelectedFolder;
                }
                else return result;

                var openFileDialog = new System.Windows.Forms.OpenFileDialog
                {
                    Multiselect = false,
                    Filter = "zip files (.zip)|*.zip"
                };

                if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    SyncAgentLauncher.RunProcess("restore-appointments", new Dictionary<string, string>()
                    {
                        {"-i", openFileDialog.FileName},
                        {"-e", chosenFolder.FolderId}
                    }, () => { });
                }

                return result;
            });
        }

        /// <summary>
        /// Same flow as RestoreContacts for task folders and "restore-tasks", passing an empty
        /// completion callback.
        /// </summary>
        public ServiceReturnObject<bool> RestoreTasks()
        {
            return CallUiFunc(() =>
            {
                var result = new ServiceReturnObject<bool>();

                OutlookFolderInfo chosenFolder;
                var outlookFolderDialog = new ChooseOutlookFolderDialogWpf(allowCreateNewFolder: false, isMultiSelect: false, showReadOnly: false, outlookItemType: OlItemType.olTaskItem);
                outlookFolderDialog.ShowDialog();
                if (outlookFolderDialog.DialogResult == true)
                {
                    chosenFolder = outlookFolderDialog.SelectedFolder;
                }
                else return result;

                var openFileDialog = new System.Windows.Forms.OpenFileDialog
                {
                    Multiselect = false,
                    Filter = "zip files (.zip)|*.zip"
                };

                if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    SyncAgentLauncher.RunProcess("restore-tasks", new Dictionary<string, string>()
                    {
                        {"-i", openFileDialog.FileName},
                        {"-e", chosenFolder.FolderId}
                    }, () => { });
                }

                return result;
            });
        }

        /// <summary>
        /// With no calendar rules it offers to open the calendar rule editor and returns null
        /// instead of a result object; otherwise it launches "find-similar-appointments" and
        /// returns a new default result.
        /// </summary>
        public ServiceReturnObject<bool> FindSimilarAppointments()
        {
            return CallUiFunc(() =>
            {
                if (ApplicationSettings.Instance.GetGoogleOutlookCalendarsRelations().Count == 0)
                {
                    var message = "calendar synchronization rules is not defined message".Translate();
                    var yesnodialog = new YesNoDialog(
                        "Google accounts management".Translate(),
                        $"{message} {"Do you want to do it now".Translate()}");
                    yesnodialog.ShowDontShowAgainCheckbox(false);
                    var dialogResult = yesnodialog.ShowDialog() == true;
                    if (dialogResult)
                    {
                        var dialog = new ObjectSyncDialog(EnumItemType.Calendar);
                        dialog.ShowDialog();
                    }
                    return null;
                }

                SyncAgentLauncher.RunProcess("find-similar-appointments");
                var result = new ServiceReturnObject<bool>();

                return result;
            });
        }

        /// <summary>
        /// Runs on the UI thread: the user picks an appointment folder, and its id is passed to
        /// "check-duplicates-outlook-calendar"; cancelling returns without launching anything.
        /// </summary>
        public ServiceReturnObject<bool> CheckDuplicatesInOutlookFolder()
        {
            return CallUiFunc(() =>
            {
                var result = new ServiceReturnObject<bool>();

                List<OutlookFolderInfo> chosenFolder;
                var outlookFolderDialog = new ChooseOutlookFolderDialogWpf(allowCreateNewFolder: false, isMultiSelect: false, showReadOnly: false, outlookItemType: OlItemType.olAppointmentItem);
                outlookFolderDialog.ShowDialog();
                if (outlookFolderDialog.DialogResult == true)
                {
                    chosenFolder = outlookFolderDialog.SelectedFolders;
                }
                else return result;

                SyncAgentLauncher.RunProcess("check-duplicates-outlook-calendar",
                    new Dictionary<string, string>
                    {
                        {"-e", string.Join(",", chosenFolder.Select(f => f.FolderId))}
                    });
                return result;
            });
        }

        /// <summary>
        /// The wizard's DataContext is cast to ChooseGoogleCalendarWizardViewModel; the first
        /// selected item whose FolderObject is a GoogleCalendar is used, and if none qualifies
        /// nothing is launched.
        /// </summary>
        public ServiceReturnObject<bool> ResetPublicEventsInGoogleCalendar()
        {
            return CallUiFunc(() =>
            {
                var result = new ServiceReturnObject<bool>();

                var chooseCalendarDialog = new ChooseFoldersWizardDialog(null, EnumItemType.GoogleCalendar);
                chooseCalendarDialog.ShowDialog();
                if (chooseCalendarDialog.DialogResult == true)
                {
                    var wizardViewModel = (ChooseGoogleCalendarWizardViewModel)chooseCalendarDialog.DataContext;
                    var selectedCalendar = wizardViewModel.ListViewItemsStep2
                        .Where(x => x.IsSelected)
                        .Select(x => x.FolderObject as GoogleCalendar)
                        .FirstOrDefault(x => x != null);

                    if (selectedCalendar != null)
                    {
                        SyncAgentLauncher.RunProcess("reset-public-events-to-default", new Dictionary<string, string>
                    {
                        {"-c", selectedCalendar.GoogleCalendarIdString}
                    });
                    }

                }
                else return result;

                return result;
            });
        }

        /// <summary>
        /// Launches "request-trial-key" with the mail, recipient name and company, and returns
        /// immediately with a default result; once the action completes, license info is updated on
        /// the UI thread, but only when a UI refresh action is registered.
        /// </summary>
        public ServiceReturnObject<bool> RequestTrialProductKey(string sMail, string sIssuedTo, string sCompany)
        {
            SyncAgentLauncher.RunProcess("request-trial-key", new Dictionary<string, string>
            {
                {"-m", sMail},
                {"-i", sIssuedTo},
                {"-c", sCompany}
            },
                () =>
                {
                    CallUiAction(() =>
                    {
                        if (RefreshUserInterfaceAction != null)
                        {
                            ApplicationSettings.Instance.UpdateLicenseInfo(
                                fUpdateUI: true, fCheckRequest: true);
                        }
                    });
                });

            var result = new ServiceReturnObject<bool>();
            return result;
        }

        /// <summary>
        /// Launches "check-public-update" and returns a default result at once; the real outcome is
        /// handled in the completion callback on the UI thread. The key argument is not included in
        /// the launched parameters.
        /// </summary>
        public ServiceReturnObject<bool> CheckPublicUpdate(string version, string type, string key, string updated, string rules, bool fmanualcheck = false)
        {
            SyncAgentLauncher.RunProcess("check-public-update", new Dictionary<string, string>
            {
                {"-v", version},
                {"-l", type},
                {"-u", updated},
                {"-r", rules}
            },
                    () =>
                    {
                        // License info is always refreshed. The version comparison runs only when
                        // automatic update checks are on or the check is manual.
                        CallUiAction(() =>
                        {
                            ApplicationSettings.Instance.UpdateLicenseInfo(fUpdateUI: true, fCheckRequest: false);

                            if (!ApplicationSettings.Instance.CheckForUpdates && !fmanualcheck)
                            {
                                return;
                            }

                            ApplicationSettings.Instance.Reload();
                            // Empty stored versions fall back to the running product version. A
                            // non-empty value that is not a valid version string makes the Version
                            // constructor throw.
                            var latestversion = new Version(string.IsNullOrEmpty(ApplicationSettings.Instance.LatestProductVersion) ? ProductInfo.ProductVer : ApplicationSettings.Instance.LatestProductVersion);
                            var checkedversion = new Version(string.IsNullOrEmpty(ApplicationSettings.Instance.CheckedProductVersion) ? ProductInfo.ProductVer : ApplicationSettings.Instance.CheckedProductVersion);
                            var driverVersion = new Version(ProductInfo.ProductVer);

                            var _falseversionnumber = (checkedversion == new Version("0.0.0.0"));

                            if (checkedversion < driverVersion)
                            {
                                checkedversion = driverVersion;
                                ApplicationSettings.Instance.CheckedProductVersion = ProductInfo.ProductVer;
                            }
                            if ((!fmanualcheck && latestversion > checkedversion) || (fmanualcheck && latestversion > driverVersion))
                            {
                                // Already on the UI thread here, so these nested CallUiAction
                                // calls run inline.
                                CallUiAction(() =>
                                {
                                    CustomizedWindow.ShowInstance<ProductUpdateNotification>(null);
                                });
                            }
                            else if (fmanualcheck && !_falseversionnumber)
                            {
                                CallUiAction(() =>
                                {
                                    ErrorDialog.ShowError("versionisuptodate".Translate("RalneLia is up to date."));
                                });
                            }
                            else if (fmanualcheck && _falseversionnumber)
                            {
                                CallUiAction(() =>
                                {
                                    ErrorDialog.ShowError("versionfailstocheck".Translate("RalneLia fails to check if a new version is available!"), true);
                                });
                            }
                        }, true);
                    }, true, false, true);
                    


            var returnobject = new ServiceReturnObject<bool>();
            return returnobject;
        }

        /// <summary>
        /// A null account returns null without launching anything, and the error is shown only for
        /// non-silent calls. Otherwise "create-google-calendar" is launched and a default result is
        /// returned immediately. callback is invoked without a null test, so it must be supplied.
        /// </summary>
        public ServiceReturnObject<bool> CreateGoogleCalendar(GoogleAccount account, string newCalendarName, Action callback, bool silentSync = false)
        {
            if (account == null)
            {
                var message = "google-account-is-not-defined-message".Translate();
                if (!silentSync)
                {
                    CallUiAction(() =>
                    {
                        ErrorDialog.ShowError(message, true);
                    });
                }
                return null;
            }

            SyncAgentLauncher.RunProcess("create-google-calendar", new Dictionary<string, string>
            {
                {"-a", account.UserName},
                {"-n", newCalendarName},
                {"-s", silentSync.ToString()}
            }, () =>
            {                
                // The caller's callback runs before the UI refresh, both on the UI thread after
                // the action completes.
                CallUiAction(() =>
                {
                    callback();
                    RefresfUserInterfase();
                });
            }, silentSync);
            var returnobject = new ServiceReturnObject<bool>();
            return returnobject;
        }

        /// <summary>
        /// Same pattern as CreateGoogleCalendar for task lists, except that the null-account error
        /// is always shown; callback must not be null.
        /// </summary>
        public ServiceReturnObject<bool> CreateGoogleTaskList(GoogleAccount account, string newTaskListName, Action callback)
        {
            if (account == null)
            {
                var message = "google-account-is-not-defined-message".Translate();
                CallUiAction(() =>
                {
                    ErrorDialog.ShowError(message, true);
                });
                return null;
            }

            SyncAgentLauncher.RunProcess("create-google-task-list", new Dictionary<string, string>
            {
                {"-a", account.UserName},
                {"-n", newTaskListName}
            }, () =>
            {
                CallUiAction(() =>
                {
                    callback();
                    RefresfUserInterfase();
                });
            });
            var returnobject = new ServiceReturnObject<bool>();
            return returnobject;
        }

        /// <summary>
        /// Same pattern as CreateGoogleTaskList for contact groups; a null account shows an error
        /// and returns null, and callback must not be null.
        /// </summary>
        public ServiceReturnObject<bool> CreateGoogleContactsGroup(GoogleAccount account, string newContactsgroupName, Action callback)
        {
            if (account == null)
            {
                var message = "google-account-is-not-defined-message".Translate();
                CallUiAction(() =>
                {
                    ErrorDialog.ShowError(message, true);
                });
                return null;
            }

            SyncAgentLauncher.RunProcess("create-google-contacts-group", new Dictionary<string, string>
            {
                {"-a", account.UserName},
                {"-n", newContactsgroupName}
            }, () =>
            {
                CallUiAction(() =>
                {
                    callback();
                    RefresfUserInterfase();
                });
            });
            var returnobject = new ServiceReturnObject<bool>();
            return returnobject;
        }

        /// <summary>
        /// Mirrors SyncContacts for calendars: the returned task completes when the
        /// "sync-calendars" callback sets the result, and an accepted backup prompt runs the sync
        /// as the appointment backup's completion callback.
        /// </summary>
        public async Task SyncCalendars(bool silentSync = false)
        {
            var tcs = new TaskCompletionSource<bool>();

            var syncCalendarsAction = new Action(() =>
            {
                SyncAgentLauncher.RunProcess(
                    "sync-calendars", new Dictionary<string, string>()
                    {
                        {"-s", silentSync.ToString()}
                    }, () =>
                    {
                        tcs.SetResult(true);

                        ApplicationSettings.Instance.Reload();
                        
                    }, silentSync);
            });

            // The backup prompt blocks on the UI thread (async=false), so its outcome and the
            // stored "show again" choice are settled before the await.
            if (!silentSync && ApplicationSettings.Instance.ShowBackupDialogBeforeSync)
            {
                CallUiAction(() =>
                {
                    var backupDialog = new BackupPromptDialog(EnumItemType.Calendar);

                    if (backupDialog.ShowDialog() == true)
                    {
                        BackupAppointments(syncCalendarsAction);
                    }
                    else
                    {
                        syncCalendarsAction();
                    }

                    ApplicationSettings.Instance.ShowBackupDialogBeforeSync = backupDialog.ShowAgain;
                }, false);
            }
            else
            {
                syncCalendarsAction();
            }

            await tcs.Task;
        }

        /// <summary>
        /// The language argument is added only when settings are initialized; otherwise the action
        /// is launched with an empty parameter set, since Instance may not be usable yet.
        /// </summary>
        internal static void SendFeedbackMail()
        {
            if (ApplicationSettings.IsInitialized())
            {
                SyncAgentLauncher.RunProcess("send-feedback-mail", new Dictionary<string, string>()
                    {
                        {"-l", $"{ ApplicationSettings.Instance.Language}"}
                    }, null, false, true);
            }
            else
            {
                SyncAgentLauncher.RunProcess("send-feedback-mail", new Dictionary<string, string>()
                    {

                    }, null, false, true);
            }
        }

        /// <summary>
        /// Returns false for a null account after queuing an error dialog; callers use it as a
        /// guard before reading account.UserName.
        /// </summary>
        public bool CheckAccount(GoogleAccount account)
        {
            if (account == null)
            {
                var message = "google-account-is-not-defined-message".Translate();
                CallUiAction(() => ErrorDialog.ShowError(message, true));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Launches "get-google-task-lists" for the account and, on completion, runs the optional
        /// callback on the UI thread.
        /// </summary>
        public void UpdateGoogleTaskLists(GoogleAccount account, Action callback = null)
        {
            if (!CheckAccount(account)) return;
            SyncAgentLauncher.RunProcess("get-google-task-lists", new Dictionary<string, string>
            {
                {"-a", account.UserName}
            }, () =>
            {
                CallUiAction(() =>
                {
                    if (callback != null)
                    {
                        callback();
                    }
                });
            });
        }

        /// <summary>
        /// Launches "get-google-groups" for the account; the optional callback runs on the UI
        /// thread once the action completes.
        /// </summary>
        public void UpdateGoogleGroups(GoogleAccount account, Action callback = null)
        {
            if (!CheckAccount(account)) return;

            SyncAgentLauncher.RunProcess("get-google-groups", new Dictionary<string, string>
            {
                {"-a", account.UserName}
            }, () =>
            {
                CallUiAction(() =>
                {
                    if (callback != null)
                    {
                        callback();
                    }
                });
            });
        }
        /// <summary>
        /// Launches "get-google-calendars", which takes the account under "--google-account" rather
        /// than "-a"; the optional callback runs on the UI thread afterwards.
        /// </summary>
        public void UpdateGoogleCalendars(GoogleAccount account, Action callback = null)
        {
            if (!CheckAccount(account)) return;
            SyncAgentLauncher.RunProcess("get-google-calendars", new Dictionary<string, string>
            {
                {"--google-account", account.UserName}
            }, () =>
            {
                CallUiAction(() =>
                {
                    if (callback != null)
                    {
                        callback();
                    }
                });
            });
        }

        /// <summary>
        /// Refuses to delete while a sync of the same kind is running, and shows an error instead.
        /// The type strings "contact", "calendar" and "task" select which in-progress flag is
        /// checked; any other type skips the check and goes straight to deletion.
        /// </summary>
        public void DeleteRelationWithAllData(IRelationRecord relation, string type, bool deleteDataFile, Action callback)
        {
            // && binds tighter than ||, so each type string is paired only with its own
            // in-progress flag.
            if (type == "contact" && SyncAgentLauncher.IsContactsSyncInProgress
                || type == "calendar" && SyncAgentLauncher.IsCalendarsSyncInProgress
                || type == "task" && SyncAgentLauncher.IsTasksSyncInProgress)
            {
                var message = "rule-can-not-be-removed-while-sync-is-running".Translate();
                CallUiAction(() => { ErrorDialog.ShowError(message, true);});
                return;
            }

            // The callback is passed straight through, so it runs on whatever thread RunProcess
            // calls it on rather than being marshalled to the UI.
            SyncAgentLauncher.RunProcess("delete-relation-info", new Dictionary<string, string>
                                                                        {
                                                                            {"--id", relation.DbId.ToString()},
                                                                            {"--type", type},
                                                                            {"--delete-data", deleteDataFile.ToString()}
                                                                        }, callback);
        }

        /// <summary>
        /// Mirrors SyncContacts for tasks: the returned task completes when the "sync-tasks"
        /// callback sets the result, and the settings are reloaded after that.
        /// </summary>
        public async Task SyncTasks(bool silentSync = false)
        {
            var tcs = new TaskCompletionSource<bool>();

            var syncTasksAction = new Action(() =>
            {
                SyncAgentLauncher.RunProcess(
                    "sync-tasks", new Dictionary<string, string>()
                    {
                        {"-s", silentSync.ToString()}
                    }, () =>
                    {
                        tcs.SetResult(true);

                        ApplicationSettings.Instance.Reload();
                    }, silentSync);
            });

            if (!silentSync && ApplicationSettings.Instance.ShowBackupDialogBeforeSync)
            {
                CallUiAction(() =>
                {
                    var backupDialog = new BackupPromptDialog(EnumItemType.Tasks);

                    if (backupDialog.ShowDialog() == true)
                    {
                        // Accepting the backup runs the task sync as the backup's completion
                        // callback, so it also starts when the backup is cancelled.
                        BackupTasks(syncTasksAction);
                    }
                    else
                    {
                        syncTasksAction();
                    }

                    ApplicationSettings.Instance.ShowBackupDialogBeforeSync = backupDialog.ShowAgain;
                }, false);
            }
            else
            {
                syncTasksAction();
            }

            await tcs.Task;
        }
        #endregion
    }
}
