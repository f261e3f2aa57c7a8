/*
 * Serves the ISyncManager operations on the host: contact and calendar sync, single-contact
 * changes, backup and restore, trial keys and Google sign-in. Each operation runs its work through
 * DoSafe, which turns an exception into an error on the returned ServiceReturnObject and, for most
 * kinds of exception, also writes an error log file. Progress and results go to CurrentCallbacks.
 * That is the callback channel of the WCF caller, or CommandLineCallbacks outside a call, and it
 * is read on the calling thread before any other thread starts. Long work goes to
 * RunActionWithProgressDialog, which counts it for WaitForRunningActions and ties cancellation to
 * a named event that IsActionCanceled checks.
 */
#region Usings
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Google.GData.Client;
using OutlookGmailSync.Core;
using OutlookGmailSync.Dialogs;
using OutlookGmailSync.Wrappers;
using Shared.Communication;
using System.ServiceModel;
using Microsoft.Win32;
using Shared;
using Shared.Core;
using Shared.Managers;
using Shared.Constants;
#endregion

namespace OutlookGmailSync.Managers
{
    #region CommunicationManager
    class CommunicationManager : ISyncManager
    {
        #region Private vars ===================================================================

        /// <summary>
        /// The managers and the progress lambdas poll this. It is true while the named cancel event
        /// is signaled. RunActionWithProgressDialog resets that event at the start of each run and
        /// fires it when its dialog closes before the work is finished. Because it is a public
        /// static field, another test can be put in its place.
        /// </summary>
        public static Func<bool> IsActionCanceled = () => SynchronizationProcessesManager.CheckIfEventSignaled(SynchronizationProcessesManager.SyncCanceledEventName);

        /// <summary>
        /// Where progress and results go when an operation runs from the command line (no WCF call).
        /// </summary>
        public static IStateCallback CommandLineCallbacks { get; set; }

        /// <summary>
        /// This reads OperationContext.Current at the moment of the call, and that is set only on
        /// the thread serving a WCF request. Every operation therefore reads it before other
        /// threads start and keeps the result in a local.
        /// </summary>
        private static IStateCallback CurrentCallbacks
        {
            get { return OperationContext.Current != null ? OperationContext.Current.GetCallbackChannel<IStateCallback>() : CommandLineCallbacks; }
        }

        #endregion Private vars

        #region DoSafe ================================================================

        /// <summary>
        /// Runs action on the calling thread and records its exceptions instead of rethrowing them.
        /// The returned object starts with default(T), which is false for bool, and nothing here
        /// sets the value afterwards, so callers learn of success only from HasError. Google
        /// request and authentication failures are only recorded as errors. Any other exception is
        /// also written to a log file when settings is given.
        /// </summary>
        public static ServiceReturnObject<T> DoSafe<T>(Action action, SyncSettings settings)
        {
            var ret = new ServiceReturnObject<T>();
            ret.Initialize(default(T));

            try
            {
                action();
            }
            catch (GDataRequestException ex)
            {
                ret.AddError(ex.Message, ex.StackTrace);
            }
            catch (AuthenticationException ex)
            {
                ret.AddError("Authentication error: " + ex.Message, ex.StackTrace);
            }
            catch (Exception exc)
            {
                ret.AddError(exc.Message, exc.StackTrace);

                if (settings != null)
                {
                    // ErrorLogs lives under the settings folder and is created when it is missing,
                    // so the first failure can still write its log.
                    string errorFolderName = System.IO.Path.Combine(settings.SettingsFolderPath, "ErrorLogs");
                    if (!System.IO.Directory.Exists(errorFolderName))
                    {
                        System.IO.Directory.CreateDirectory(errorFolderName);
                    }

                    // The name starts with the unpadded hour, then minutes and seconds, then
                    // month, day and four-digit year. A failure at ten past nine in the morning
                    // therefore gives a file name starting error_9_10_.
                    var fName = DateTime.Now.ToString("H_mm_ss_MM.dd.yyyy");
                    System.IO.TextWriter sw = new System.IO.StreamWriter(System.IO.Path.Combine(errorFolderName, "error_" + fName + ".log"));
                    sw.WriteLine("RalneLia version: " + ProductInfo.VersionNumber);
                    sw.WriteLine("OS vesion: " + Environment.OSVersion + (Environment.Is64BitOperatingSystem ? " x64" : " x86"));
                    sw.WriteLine("");
                    sw.WriteLine("");
                    sw.WriteLine("Message:\n" + exc.Message);
                    sw.WriteLine("");
                    sw.WriteLine("Stack trace:\n" + exc.StackTrace);
                    sw.Close();
                }
            }

            return ret;
        }

        /// <summary>
        /// DoSafe for work that runs on another thread (the progress dialog's): the work gets the
        /// caller's operation context for its callbacks, and onExceptionAction runs after a failure.
        /// </summary>
        public static ServiceReturnObject<T> DoSafe<T>(Action action, SyncSettings settings, OperationContext operationContext, Action onExceptionAction)
        {
            // Setting the context on this thread lets CurrentCallbacks inside action reach the
            // original caller's callback channel.
            OperationContext.Current = operationContext;
            var ret = DoSafe<T>(action, settings);
            if (ret.HasError && onExceptionAction != null)
            {
                onExceptionAction();
            }
            return ret;
        }

        #endregion DoSafe

        /// <summary>
        /// Work started by RunActionWithProgressDialog that has not finished yet.
        /// </summary>
        private static int nRunningActions;

        /// <summary>
        /// Blocks until the work that the progress dialogs run has finished (a command-line run
        /// ends only then).
        /// </summary>
        public static void WaitForRunningActions()
        {
            // Polls every 100 ms. The counter is changed only through Interlocked, and
            // Volatile.Read makes each check see the latest value. It waits for all counted work,
            // not just the caller's, and returns at once when nothing is running.
            while (System.Threading.Volatile.Read(ref nRunningActions) > 0)
            {
                System.Threading.Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Syncs every account in turn inside a progress dialog, then blocks until that work has
        /// finished. Only then can the delete-prompt flags the manager changed be copied back into
        /// the ref parameters.
        /// </summary>
        public ServiceReturnObject<bool> SyncContacts(List<GmailAccount> credentials, SyncSettings settings, bool silentSync, ref bool showDeleteDialog, ref bool deleteDialogresult)
        {
            InternalLogger.Log("+ Client Channel: Host processing SyncContacts Command");
            // Ref parameters cannot be used inside lambdas. The flags travel through these locals
            // and are copied back once the sync has finished.
            bool localShowDeleteDialog = showDeleteDialog;
            bool localDeleteDialogresult = deleteDialogresult; 

            var result = DoSafe<bool>(
                () =>
                {
                    // Captured here, on the WCF thread. The progress lambda and sync run later on
                    // the dialog's thread, where CurrentCallbacks would no longer find this
                    // caller.
                    var callbacks = CurrentCallbacks;

                    var syncManager = new SyncContactsManager
                    {
                        SendCallbackAction = (percent, message) =>
                        {
                            // After a cancel, every further progress report is replaced by -1 with
                            // a fixed message instead of the manager's own text.
                            if (IsActionCanceled())
                            {
                                callbacks.UpdateState(-1, "Action canceled");
                                return;
                            }

                            callbacks.UpdateState(percent, message);
                        },
                        ActionCanceled = IsActionCanceled,
                        ShowDeleteDialog = localShowDeleteDialog,
                        DeleteDialogResult = localDeleteDialogresult
                    };

                    Action sync = delegate
                    {
                        foreach (var gmailAccount in credentials)
                        {                          
                            // Each account gets an equal share of the progress: with four accounts
                            // the share is 0.25. An empty list skips the loop, so the division is
                            // never evaluated.
                            syncManager.SyncAll(gmailAccount, settings, 1.0 / credentials.Count);
                        }

                        // These writes reach the locals that are copied back after
                        // WaitForRunningActions. They are skipped when SyncAll throws.
                        localShowDeleteDialog = syncManager.ShowDeleteDialog;
                        localDeleteDialogresult = syncManager.DeleteDialogResult;
                        callbacks.UpdateConfigOptions(new ConfigChangesInfo { ShowDeleteDialog = syncManager.ShowDeleteDialog, DeleteDialogResult = syncManager.DeleteDialogResult });
                    };

                    // Runs only when the dialog is closed before its work is finished.
                    Action cancel = delegate { callbacks.UpdateState(100, "Synchronization canceled."); };

                    // run dialog
                    RunActionWithProgressDialog(syncManager, sync, settings, "Synchronization state", cancel, silentSync);
                },
                settings
                );

            // DoSafe returned as soon as the dialog was handed on, and this wait stops the ref
            // flags from being copied before sync has set them. If DoSafe failed before the dialog
            // started, nothing was counted and the wait returns at once.
            WaitForRunningActions();
            showDeleteDialog = localShowDeleteDialog;
            deleteDialogresult = localDeleteDialogresult;

            // result holds only errors from building the manager and starting the dialog. Failures
            // inside sync happen after this DoSafe has already returned.
            return result;
        }

        public ServiceReturnObject<bool> CheckCredentials(string username, string password)
        {
            InternalLogger.Log("+ Client Channel: Host processing CheckCredentials Command");
            // Called directly, outside DoSafe, so an exception from GmailWrapper.CheckCredentials
            // reaches the caller instead of becoming an error entry.
            return new ServiceReturnObject<bool>() { Value = GmailWrapper.CheckCredentials(username, password) };
        }

        void ISyncManager.Close()
        {
            InternalLogger.Log("+ Client Channel: Host processing Close Command");

            // Close returns at once. The delegate waits for the close event and only then ends the
            // application's message loops with Application.Exit.
            SynchronizationProcessesManager.StartThreadWithoutWait(
                () =>
                {
                    SynchronizationProcessesManager.WaitForEvent(SynchronizationProcessesManager.CloseSyncUtilityEventName);
                    Application.Exit();
                });
        }

        public ServiceReturnObject<bool> AddContactById(string contactId, List<GmailAccount> credentials, SyncSettings settings)
        {
            InternalLogger.Log("+ Client Channel: Host processing AddContactById Command");
            var result = DoSafe<bool>(
                () =>
                {

                    var callbacks = CurrentCallbacks;

                    // The state messages from LogCurrentStateAction go only to LogManager, because
                    // this operation shows no progress dialog.
                    var syncManager = new SyncContactsManager
                    {                        
                        SendCallbackAction = (percent, message) =>
                        {
                            if (IsActionCanceled())
                            {
                                callbacks.UpdateState(-1, "Action canceled");
                                return;
                            }
                            
                            callbacks.UpdateState(percent, message);
                        },
                        LogCurrentStateAction = (percent, state) => LogManager.Log(state, LogMessageType.Success),
                        ActionCanceled = IsActionCanceled
                    };

                    // Runs on the calling thread, so DoSafe covers the whole operation. The
                    // contact is added to each account in list order, and the first failure ends
                    // the loop, so later accounts are not reached.
                    foreach (var gmailAccount in credentials)
                    {
                        syncManager.AddContactToGmail(contactId, gmailAccount, settings);
                    }

                },
                settings
                );
            return result;
        }

        public ServiceReturnObject<bool> UpdateContactById(string contactId, List<GmailAccount> credentials, SyncSettings settings)
        {
            InternalLogger.Log("+ Client Channel: Host processing UpdateContactById Command");
            var result = DoSafe<bool>(
                () =>
                {

                    var callbacks = CurrentCallbacks;

                    var syncManager = new SyncContactsManager
                    {                        
                        SendCallbackAction = (percent, message) =>
                        {
                            if (IsActionCanceled())
                            {
                                callbacks.UpdateState(-1, "Action canceled");
                                return;
                            }
                            
                            callbacks.UpdateState(percent, message);
                        },
                        LogCurrentStateAction = (percent, state) => LogManager.Log(state, LogMessageType.Success),
                        ActionCanceled = IsActionCanceled
                    };
                    // Uses the same pattern as AddContactById: one update per account on this
                    // thread, and the first exception stops the remaining accounts.
                    foreach (var gmailAccount in credentials)
                    {
                        syncManager.UpdateContact(contactId, gmailAccount, settings);
                    }
                },
                settings);
            return result;
        }

        public ServiceReturnObject<bool> BackupContacts(string fileName, OutlookFolderInfo folder, SyncSettings settings)
        {
            InternalLogger.Log("+ Client Channel: Host processing BackupContacts Command");
            var result = DoSafe<bool>(
                () =>
                {
                    var callbacks = CurrentCallbacks;

                    // The wrapper is bound to the chosen Outlook folder. The export itself runs
                    // later on the dialog's thread.
                    var brm = new BackupRestoreManager(new OutlookWrapper(settings, folder))
                    {                        
                        SendCallbackAction =
                            (percent, message) =>
                            {
                                if (IsActionCanceled())
                                {
                                    callbacks.UpdateState(-1, "Action canceled");
                                    return;
                                }
                                
                                callbacks.UpdateState(percent, message);
                            },
                        ActionCanceled = IsActionCanceled
                    };

                    var title = "Export state";
                    // No cancel action is given and silentSync keeps its default of false, so the
                    // dialog is always shown, and closing it early only fires the cancel event.
                    RunActionWithProgressDialog(brm, () => brm.ExportContacts(fileName), settings, title);
                },
                settings);
            return result;
        }

        public ServiceReturnObject<bool> RestoreContacts(string fileName, OutlookFolderInfo folder, SyncSettings settings)
        {
            InternalLogger.Log("+ Client Channel: Host processing RestoreContacts Command");
            var result = DoSafe<bool>(
                () =>
                {
                    var callbacks = CurrentCallbacks;
                    
                    var brm = new BackupRestoreManager(new OutlookWrapper(settings, folder))
                    {
                        SendCallbackAction =
                            (percent, message) =>
                            {
                                // Here a missing callback channel drops the report, the cancel
                                // notice included, instead of calling through null.
                                if (callbacks != null)
                                {
                                    if (IsActionCanceled())
                                    {
                                        callbacks.UpdateState(-1, "Action canceled");
                                        return;
                                    }

                                    callbacks.UpdateState(percent, message);
                                }
                            },
                        ActionCanceled = IsActionCanceled
                    };

                    var title = "Import state";
                    RunActionWithProgressDialog(brm, () => brm.ImportContacts(fileName), settings, title);
                },
                settings
            );
            return result;
        }



        /// <summary>
        /// logger gets the dialog's status and error hooks, and title is appended to the product
        /// caption. The counter is raised before the work is handed on, so a WaitForRunningActions
        /// call right after this method cannot miss it.
        /// </summary>
        private void RunActionWithProgressDialog(Core.Logger logger, Action dialogAction, SyncSettings settings,
                                                 string title = "Synchronization state",
                                                 Action cancelAction = null,
                                                 bool silentSync = false)
        {
            // Clears a cancel left over from an earlier run. Without this, IsActionCanceled would
            // report the new work as canceled from the start.
            SynchronizationProcessesManager.ResetEvent(SynchronizationProcessesManager.SyncCanceledEventName);

            System.Threading.Interlocked.Increment(ref nRunningActions);
            Action runningAction = dialogAction;
            // The wrapper lowers the counter in finally, so waiters are released whether the work
            // throws or finishes.
            dialogAction = () =>
            {
                try { runningAction(); }
                finally { System.Threading.Interlocked.Decrement(ref nRunningActions); }
            };

            SynchronizationProcessesManager.StartThreadWithoutWait(
                delegate
                {
                    var dlg = new ProgressDialog
                    {
                        Text = ProductInfo.DialogCaption + title,
                        Settings = settings,
                        EventsLogger = logger
                    };

                    // Replaces any state hook the logger already had. Each state is written to
                    // LogManager as a success and shown on the dialog.
                    logger.LogCurrentStateAction = (percent, state) =>
                    {
                        LogManager.Log(state, LogMessageType.Success);
                        dlg.UpdateStatus(percent, state);
                    };

                    logger.AddErrorDetailAction = (message, stackTrace) =>
                    {
                        dlg.AddErrorDetail(message, stackTrace);
                    };

                    // Closing the dialog before IsWorkFinished counts as a cancel. cancelAction
                    // runs first, then the shared event is fired so IsActionCanceled turns true
                    // for the managers, and the dialog is marked as canceled.
                    dlg.FormClosed += (s, e) =>
                    {
                        if (cancelAction != null && !dlg.IsWorkFinished)
                        {
                            cancelAction();
                        }
                        if (!dlg.IsWorkFinished)
                        {
                            SynchronizationProcessesManager.FireEvent(SynchronizationProcessesManager.SyncCanceledEventName);
                            dlg.ActionCanceled = true;
                        }
                    };
                    dlg.DialogAction = dialogAction;
                    // A silent run starts the work without showing the dialog. Otherwise
                    // ShowDialog blocks this delegate until the dialog closes.
                    if (silentSync)
                    {
                        dlg.StartWork();
                    }
                    else
                    {
                        dlg.ShowDialog();
                    }
                }
                );
        }

        /// <summary>
        /// Runs on the calling thread without a progress dialog. The delete-prompt flags go in
        /// through the manager and come back through the ref parameters.
        /// </summary>
        public ServiceReturnObject<bool> DeleteContactsById(List<string> contactsIds, List<GmailAccount> credentials, SyncSettings settings, ref bool showDeleteDialog, ref bool deleteDialogResult)
        {
            InternalLogger.Log("+ Client Channel: Host processing DeleteContactsById Command");
            var callbacks = CurrentCallbacks;

            var syncManager = new SyncContactsManager
            {
                LogCurrentStateAction = (percent, state) => LogManager.Log(state, LogMessageType.Success),
                ActionCanceled = IsActionCanceled,
                ShowDeleteDialog = showDeleteDialog,
                DeleteDialogResult = deleteDialogResult
            };

            var result = DoSafe<bool>(
                () =>
                {
                    foreach (var gmailAccount in credentials)
                    {
                        syncManager.DeleteContactsFromGmail(contactsIds, gmailAccount, settings);                       
                    }

                    // Reached only if every account was processed without an exception.
                    callbacks.UpdateConfigOptions(new ConfigChangesInfo { ShowDeleteDialog = syncManager.ShowDeleteDialog, DeleteDialogResult = syncManager.DeleteDialogResult });
                },
                settings
                );
            // Copied after DoSafe even when it recorded an error, so the ref parameters then hold
            // whatever the manager had set before the failure.
            showDeleteDialog = syncManager.ShowDeleteDialog;
            deleteDialogResult = syncManager.DeleteDialogResult;
            return result;
        }

        /// <summary>
        /// Progress goes to the caller unless the action was canceled, which is reported as -1.
        /// </summary>
        private static Action<int, string> SendProgress(IStateCallback callbacks)
        {
            return (percent, message) =>
            {
                if (IsActionCanceled())
                {
                    callbacks.UpdateState(-1, "Action canceled");
                    return;
                }

                callbacks.UpdateState(percent, message);
            };
        }

        public ServiceReturnObject<bool> GetGoogleCalendars(List<GmailAccount> credentials, SyncSettings settings, bool silentSync)
        {
            InternalLogger.Log("+ Client Channel: Host processing GetGoogleCalendars Command");
            return DoSafe<bool>(
                () =>
                {
                    var callbacks = CurrentCallbacks;
                    var calendarsManager = new SyncCalendarsManager { SendCallbackAction = SendProgress(callbacks), ActionCanceled = IsActionCanceled };
                    foreach (var gmailAccount in credentials)
                    {
                        // Sends one ReturnCalendars call per account, each marked successful. A
                        // failure for one account ends the loop, and that failure appears only as
                        // an error in the returned result.
                        callbacks.ReturnCalendars(new GetCalendarsResult
                        {
                            fVerifiedWithCalendars = true,
                            CalendarFolders = calendarsManager.GetCalendars(gmailAccount, settings).ToList(),
                            ErrorType = VerificationExceptions.Successfully
                        });
                    }
                },
                settings);
        }

        public ServiceReturnObject<bool> CreateGoogleCalendar(GmailAccount credentials, string calendarName, SyncSettings settings)
        {
            InternalLogger.Log("+ Client Channel: Host processing CreateGoogleCalendar Command");
            return DoSafe<bool>(
                () =>
                {
                    var callbacks = CurrentCallbacks;
                    var calendarsManager = new SyncCalendarsManager { SendCallbackAction = SendProgress(callbacks), ActionCanceled = IsActionCanceled };
                    // The manager's result goes back through ActionResult. The returned object
                    // only tells whether an exception occurred.
                    callbacks.ActionResult(calendarsManager.CreateGoogleCalendar(credentials, calendarName, settings));
                },
                settings);
        }

        public ServiceReturnObject<bool> SyncCalendars(Dictionary<GmailAccount, List<CalendarSyncRelation>> syncRelations, SyncSettings settings, bool silentSync)
        {
            InternalLogger.Log("+ Client Channel: Host processing SyncCalendars Command");
            return DoSafe<bool>(
                () =>
                {
                    var callbacks = CurrentCallbacks;
                    // The delete prompt starts from the stored settings. After the sync, the
                    // answers the manager ends with are sent back through UpdateConfigOptions.
                    var calendarsManager = new SyncCalendarsManager
                    {
                        SendCallbackAction = SendProgress(callbacks),
                        ActionCanceled = IsActionCanceled,
                        ShowDeleteDialog = settings.ShowDeleteAppointments,
                        DeleteDialogResult = settings.DeleteAppointmentsResult
                    };
                    Action sync = delegate
                    {
                        // ToList turns the returned calendars into a list before they are sent, on
                        // the dialog's thread.
                        callbacks.ReturnResult(new SyncCalendarsResult { retrievedGoogleCalendars = calendarsManager.SyncCalendars(syncRelations, settings).ToList() });
                        callbacks.UpdateConfigOptions(new ConfigChangesInfo { ShowDeleteAppointmentsDialog = calendarsManager.ShowDeleteDialog, DeleteAppointmentsDialogResult = calendarsManager.DeleteDialogResult });
                    };
                    RunActionWithProgressDialog(calendarsManager, sync, settings, "Synchronization state", null, silentSync);
                },
                settings);
        }

        /// <summary>
        /// Sets the File As field of the folder's contacts as Outlook makes it: "Last, First", else
        /// the company, else the e-mail address.
        /// </summary>
        public ServiceReturnObject<bool> GenerateContactsFileAsField(OutlookFolderInfo folder, SyncSettings settings)
        {
            InternalLogger.Log("+ Client Channel: Host processing GenerateContactsFileAsField Command");
            return DoSafe<bool>(
                () =>
                {
                    var outlook = new OutlookWrapper(settings, folder) { ActionCanceled = IsActionCanceled };
                    outlook.DoActionForAllContacts((contact, index, count) =>
                    {
                        // Empty names are dropped before the join. Last name L with first name F
                        // gives "L, F", and a lone first name F gives just "F". No names gives an
                        // empty string, which falls back to the company name and then the e-mail
                        // address.
                        string sFileAs = string.Join(", ", new[] { contact.LastName, contact.FirstName }.Where(s => !string.IsNullOrEmpty(s)));
                        contact.FileAs = sFileAs.Length > 0 ? sFileAs : (!string.IsNullOrEmpty(contact.CompanyName) ? contact.CompanyName : contact.Email1Address);
                        // Every contact is saved, whether or not its File As value changed.
                        contact.Save();
                    });
                },
                settings);
        }

        public ServiceReturnObject<bool> BackupAppointments(string fileName, OutlookFolderInfo folder, SyncSettings settings)
        {
            InternalLogger.Log("+ Client Channel: Host processing BackupAppointments Command");
            return DoSafe<bool>(
                () =>
                {
                    // Calendar backup reads through the Outlook calendar wrapper and is given the
                    // folder id when the export runs. CurrentCallbacks is read here, on the
                    // calling thread, because SendProgress keeps the channel it is given.
                    var brm = new BackupRestoreManager(new CalendarAPI.OutlookCalendarWrapper(settings), settings) { SendCallbackAction = SendProgress(CurrentCallbacks), ActionCanceled = IsActionCanceled };
                    RunActionWithProgressDialog(brm, () => brm.ExportAppointments(fileName, folder.FolderId), settings, "Export state");
                },
                settings);
        }

        public ServiceReturnObject<bool> RestoreAppointments(string fileName, OutlookFolderInfo folder, SyncSettings settings)
        {
            InternalLogger.Log("+ Client Channel: Host processing RestoreAppointments Command");
            return DoSafe<bool>(
                () =>
                {
                    var brm = new BackupRestoreManager(new CalendarAPI.OutlookCalendarWrapper(settings), settings) { SendCallbackAction = SendProgress(CurrentCallbacks), ActionCanceled = IsActionCanceled };
                    // Works like BackupAppointments in the import direction, and the dialog is
                    // always shown.
                    RunActionWithProgressDialog(brm, () => brm.ImportAppointments(fileName, folder.FolderId), settings, "Import state");
                },
                settings);
        }

        public ServiceReturnObject<bool> FindSimilarAppointments(Dictionary<GmailAccount, List<CalendarSyncRelation>> syncRelations, SyncSettings settings)
        {
            // Without the flag the search is never silent, so the delete prompt follows the stored
            // settings.
            return FindSimilarAppointments(syncRelations, settings, false);
        }

        /// <summary>
        /// Offers for deletion the appointments of the relations' Outlook calendars that are similar
        /// (same subject and start) to an earlier one of the same calendar.
        /// </summary>
        public ServiceReturnObject<bool> FindSimilarAppointments(Dictionary<GmailAccount, List<CalendarSyncRelation>> syncRelations, SyncSettings settings, bool silentSync)
        {
            InternalLogger.Log("+ Client Channel: Host processing FindSimilarAppointments Command");
            // The relations of all accounts are flattened into one list of Outlook calendar ids.
            // The Google side of each relation is not used.
            var calendarIds = syncRelations.Values.SelectMany(x => x).Select(x => x.OutlookCalendar.Id).ToList();
            // Similarity is tested as kept.IsSimilarTo(appointment), with the earlier appointment
            // first. Passing true asks the manager for its similar-appointment prompt.
            return DeleteMatchingAppointments(calendarIds, settings, silentSync, (kept, appointment) => kept.IsSimilarTo(appointment), "similar to an earlier one", "Similar appointments", true);
        }

        /// <summary>
        /// Offers for deletion the duplicates in the Outlook calendars: appointments equal to an
        /// earlier one of the same calendar, the first being kept (as the sync's duplicate check does).
        /// </summary>
        public ServiceReturnObject<bool> CheckDuplicatesInOutlookCalendars(List<string> calendarIds, SyncSettings settings, bool silentSync)
        {
            InternalLogger.Log("+ Client Channel: Host processing CheckDuplicatesInOutlookCalendars Command");
            // Exact duplicates are found with Equals and use the ordinary prompt, chosen by false.
            return DeleteMatchingAppointments(calendarIds, settings, silentSync, (kept, appointment) => kept.Equals(appointment), "duplicating an earlier one", "Duplicate appointments", false);
        }

        /// <summary>
        /// A silent run shows no delete prompt: it follows the last stored answer and leaves it as it is.
        /// </summary>
        private ServiceReturnObject<bool> DeleteMatchingAppointments(List<string> calendarIds, SyncSettings settings, bool silentSync,
            Func<CalendarAPI.GeneralAppointment, CalendarAPI.GeneralAppointment, bool> isMatch, string matchMessage, string title, bool fSimilarPrompt)
        {
            return DoSafe<bool>(
                () =>
                {
                    var callbacks = CurrentCallbacks;
                    var calendarsManager = new SyncCalendarsManager
                    {
                        SendCallbackAction = SendProgress(callbacks),
                        ActionCanceled = IsActionCanceled,
                        ShowDeleteDialog = settings.ShowDeleteAppointments && !silentSync,
                        DeleteDialogResult = settings.DeleteAppointmentsResult
                    };
                    Action find = delegate
                    {
                        calendarsManager.DeleteMatchingAppointments(calendarIds, settings, isMatch, matchMessage, fSimilarPrompt);
                        // Only a visible run reports the flags back, so a silent run leaves the
                        // stored answer unchanged.
                        if (!silentSync)
                        {
                            callbacks.UpdateConfigOptions(new ConfigChangesInfo { ShowDeleteAppointmentsDialog = calendarsManager.ShowDeleteDialog, DeleteAppointmentsDialogResult = calendarsManager.DeleteDialogResult });
                        }
                    };
                    RunActionWithProgressDialog(calendarsManager, find, settings, title, null, silentSync);
                },
                settings);
        }

        /// <summary>
        /// Asks the licence server for a trial key; a key it gives is applied, a refusal is reported
        /// to the caller and returned as the error.
        /// </summary>
        public ServiceReturnObject<bool> RequestTrialKey(string sMail, string sIssuedTo, string sCompany, SyncSettings settings)
        {
            InternalLogger.Log("+ Client Channel: Host processing RequestTrialKey Command");
            // These locals are set through the out arguments inside the lambda. They keep their
            // values after DoSafe, so the refusal can be checked below.
            string sKey = null;
            string sReason = null;
            var result = DoSafe<bool>(
                () =>
                {
                    bool fIssued = LicenseServer.TrialKeyService.RequestTrialKey(sMail, sIssuedTo, sCompany, out sKey, out sReason);
                    // The caller hears the outcome before the key is applied. If VerifyAndAccept
                    // then throws, that failure shows up only as an error in the returned result.
                    CurrentCallbacks.UpdateState(100, fIssued ? "Trial key received" : sReason);
                    if (fIssued)
                    {
                        Licensing.VerifyAndAccept(sKey, sMail, sIssuedTo, sCompany);
                    }
                },
                settings);
            // The test is on sKey, not on fIssued. When no key came back and nothing threw,
            // sReason becomes the error. When an exception was already recorded, no second error
            // is added.
            if (sKey == null && !result.HasError)
            {
                result.AddError(sReason);
            }
            return result;
        }

        /// <summary>
        /// Shows Google's sign-in (GoogleAuthDialog) on an STA thread and waits until it closes; the
        /// account it signed in goes back with its refresh token through ReturnAccount. A dialog that
        /// closed without an account, or one that could not be shown, is reported and returned as the error.
        /// </summary>
        public ServiceReturnObject<bool> AddNewAccount(SyncSettings settings)
        {
            InternalLogger.Log("+ Client Channel: Host processing AddNewAccount Command");
            // Read before RunAsSTAThread, because on the STA thread OperationContext.Current would
            // not belong to this call.
            var callbacks = CurrentCallbacks;
            ServiceReturnObject<bool> result = null;
            // result is assigned on the STA thread. Reading it on the next line relies on
            // RunAsSTAThread returning only after that thread has run.
            ProgressDialog.RunAsSTAThread(() => result = DoSafe<bool>(() => SignInGoogleAccount(settings, callbacks), settings));
            if (result.HasError)
            {
                // Any error, whether from the dialog or from the account check, is reported with
                // this prefix as the final state.
                callbacks.UpdateState(100, "No Google account was added: " + result.ErrorString);
            }
            return result;
        }

        /// <summary>
        /// Kept apart from AddNewAccount: where WPF is absent the dialog's type fails to load when
        /// this method is compiled, and that failure is caught by the DoSafe that calls it.
        /// </summary>
        private static void SignInGoogleAccount(SyncSettings settings, IStateCallback callbacks)
        {
            // GmailWrapper.GetUserEmail is passed in for the dialog to call. The dialog is modal,
            // so the checks below run after it closes.
            var dialog = new Addin.Common.DialogsWPF.GoogleAuthDialog(settings, GmailWrapper.GetUserEmail);
            dialog.ShowDialog();
            if (dialog.IsErrorHappened || string.IsNullOrEmpty(dialog.Account))
            {
                throw new Exception("Google's sign-in closed without an account.");
            }
            // The account is returned with an empty password and the refresh token from the
            // sign-in.
            callbacks.ReturnAccount(new GmailAccount(dialog.Account, string.Empty, true) { RefreshToken = dialog.RefreshToken });
        }

        void ISyncManager.Ping(bool bChannel = true)
        {
            // Only logs which side answered the ping. The default value names the client channel.
            if (bChannel)
            {
                InternalLogger.Log("+ Client Channel: Host process Ping Successfully");
            }
            else
            {
                InternalLogger.Log("+ Sync App: Host process Ping Successfully");
            }
        }
    }
    #endregion CommunicationManager



}
