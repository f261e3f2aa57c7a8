/*
 * Runs two-way synchronization between Outlook calendar folders and Google calendars, and also
 * creates and lists Google calendars for an account. For each account and each Outlook–Google
 * calendar pair, SyncCalendars loads both appointment sets and the stored relations from earlier
 * runs. SplitAppointments sorts the appointments into add, update and delete lists for each side,
 * and the work is then applied in the order adds, updates, deletes. The static MergeRulesManager
 * flags, set for each pair before SplitAppointments runs, decide which side may be written.
 * Progress, messages and cancellation go through the Logger base and the ActionCanceled callback,
 * and the same callbacks are passed on to each Google wrapper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OutlookGmailSync.Core;
using Shared.Core;
using OutlookGmailSync.Dialogs;
using CalendarAPI;
using Google.GData.Calendar;
using OutlookGmailSync.Managers;
using Microsoft.Office.Interop.Outlook;
using OutlookGmailSync;
using OutlookGmailSync.Helpers;
using Shared.Managers;
using Shared.Constants;


namespace OutlookGmailSync.Managers
{
    public class SyncCalendarsManager : Logger
    {
        /// <summary>
        /// Polled between steps and handed to the Google wrapper, so cancellation stops work at the
        /// next check. The default never cancels.
        /// </summary>
        public Func<bool> ActionCanceled { get; set; }
        /// <summary>
        /// Kept for the life of the instance: once the user clears "show again" in the delete
        /// prompt, later deletions skip the prompt and reuse the last DeleteDialogResult.
        /// </summary>
        public bool ShowDeleteDialog { get; set; }
        public bool DeleteDialogResult { get; set; }

        public SyncCalendarsManager()
            : base()
        {
            ShowDeleteDialog = true;
            DeleteDialogResult = true;
            SettingsFolderPath = "";
            ActionCanceled = () =>
                {
                    return false;
                };
        }

        #region Public methods
        public IEnumerable<GoogleCalendarInfo> SyncCalendars(Dictionary<GmailAccount, List<CalendarSyncRelation>> syncRelations,
            SyncSettings settings)
        {
            TimeZoneUtility.Instance.SettingsFolderPath = settings.SettingsFolderPath;
            SettingsFolderPath = settings.SettingsFolderPath;;
            List<GoogleCalendarInfo> result = new List<GoogleCalendarInfo>();
            Profiler p = new Profiler();
            OutlookCalendarWrapper outlook = new OutlookCalendarWrapper();
            SendCallback("Start calendars synchronization");
            SetCompletness(10);

            // Progress per calendar pair within the 10–100 range. For example, 4 pairs give 90 / 4
            // = 22, so pairs start at 10, 32, 54 and 76. Math.Max prevents division by zero when
            // there are no pairs, and more than 90 pairs give 0 per pair.
            int item = 90 / Math.Max(1, syncRelations.Sum(x => x.Value.Count ));
            int i = 0;
            foreach (GmailAccount account in syncRelations.Keys)
            {
                LogCurrentState(string.Format("Sync calendars for \"{0}\"", account.Username));
                if (this.ActionCanceled())
                {
                    return result;
                }
                List<CalendarSyncRelation> googleOutlookRelations = syncRelations[account];
                if (googleOutlookRelations.Count != 0)
                {
                    GoogleCalendarWrapper google = new GoogleCalendarWrapper(account.Username, account.Password);
                    google.LogCurrentStateAction = this.LogCurrentState;
                    google.SendCallbackAction = this.SendCallbackAction;
                    google.AddErrorDetailAction = this.AddErrorDetailAction;
                    google.ActionCanceled = this.ActionCanceled;
                    // Google calendars are fetched only if their Id.AbsoluteUri matches one of the
                    // Google ids configured for this account.
                    List<string> googleCalendarIds = googleOutlookRelations.Select(x => x.GoogleCalendar.Id ).ToList();
                    LogCurrentState("Retrieving calendars");
                    if (this.ActionCanceled())
                    {
                        return result;
                    }
                    //Retrieve from Google calendars
                    Func<CalendarEntry, bool> filter = (CalendarEntry c) => 
                    { 
                        return googleCalendarIds.Contains(c.Id.AbsoluteUri);
                    }; 
                    List<GeneralCalendar> googleCalendars = google.GetCalendars(true, filter);
                    // Every fetched Google calendar is reported in the result, even if a pair
                    // using it is skipped later.
                    result.AddRange(googleCalendars.Select(x => x.ToGoogleCalendarInfo ()));

                    foreach (CalendarSyncRelation googleOutlookRelation in googleOutlookRelations)
                    {
                        SendCallback(string.Format("Outlook: \"{0}\" Google: \"{1}\"(\"{2}\")", googleOutlookRelation.OutlookCalendar.Name,
                            googleOutlookRelation.GoogleCalendar.Name, account.Username));
                        GeneralCalendar outlookFolder;
                        outlookFolder = outlook.GetCalendarById(googleOutlookRelation.OutlookCalendar.Id);

                        if (outlookFolder == null)
                        {
                            SendCallback(string.Format("Aborting synchronization. Reason: Outlook calendar folder \"{0}\" was not found.",
                             googleOutlookRelation.OutlookCalendar.Name));
                            // The pair counter still advances on a skipped pair, so the progress
                            // values for later pairs stay in step.
                            i++;
                            continue;
                        }

                        var googleCalendar = googleCalendars.FirstOrDefault(x => x.Id == googleOutlookRelation.GoogleCalendar.Id);
                        // Must run before SplitAppointments and the add, update and delete steps,
                        // which all read the CanUpdateGoogle and CanUpdateOutlook flags set here.
                        MergeRulesManager.InitializeByCalendarSyncSource(googleOutlookRelation.MergeDirection);     

                        LogCurrentState(10 + (i * item), string.Format("Sync \"{0}\" and \"{1}\"(\"{2}\")",
                            googleOutlookRelation.OutlookCalendar.Name.PrepareCut(12), googleOutlookRelation.GoogleCalendar.Name.PrepareCut(12), 
                            account.Username));
                        if (this.ActionCanceled())
                        {
                            return result;
                        }
                        if (googleCalendar != null)
                        {
                            SendCallback("retrieved from Google", googleCalendar.Appointments.Count);
                            SendCallback("retrieved from Outlook", outlookFolder.Appointments.Count);

                            //Match Outlook appointments with Google appointments
                            CalendarRelations stored = CalendarRelations.Get(settings.SettingsFolderPath, account, googleOutlookRelation);
                            // SplitAppointments also edits the stored relations: it adds links for
                            // appointments matched by equality and drops links it can no longer
                            // keep.
                            SplitAppointmentsResult result2 = SplitAppointments(stored, googleCalendar.Appointments.ToList(), outlookFolder.Appointments.ToList());
                            // New appointments created on one side are linked to their source by
                            // id, so the next run matches them through the stored relations and
                            // does not add them again.
                            Action<GeneralAppointment, GeneralAppointment> storeAppointmentRelation =
                                (outlookAppointment, googleAppointment) =>
                            {
                                stored.AddUpdateRelation(outlookAppointment.Id, googleAppointment.Id);
                            };

                            if (MergeRulesManager.CanUpdateGoogle)
                            {
                                google.AddEventsToCalendar(googleCalendar, result2.AddToGoogleList, storeAppointmentRelation);
                                SendCallback("added to Google", result2.AddToGoogleList.Count);
                            }
                            if (MergeRulesManager.CanUpdateOutlook)
                            {
                                outlook.AddEventsToCalendar(outlookFolder, result2.AddToOutlookList, storeAppointmentRelation);
                                SendCallback("added to Outlook", result2.AddToOutlookList.Count);
                            }
                            if (MergeRulesManager.CanUpdateGoogle)
                            {
                                google.UpdateCalendarAppointments(googleCalendar, result2.UpdateGoogleList);
                            }
                            if (MergeRulesManager.CanUpdateOutlook)
                            {
                                outlook.UpdateCalendarAppointments(outlookFolder, result2.UpdateOutlookList);
                            }
                            // UpdateGoogleList and UpdateOutlookList are always filled together in
                            // SplitAppointments, so one count stands for both.
                            SendCallback("updated", result2.UpdateGoogleList.Count);

                            // Deletions from a side are collected only when that side may be
                            // written, and both sides' deletions go through a single prompt.
                            List<GeneralAppointment> deleteAppointmentsList = new List<GeneralAppointment>();
                            if (MergeRulesManager.CanUpdateGoogle)
                            {
                                deleteAppointmentsList.AddRange(result2.DeleteFromGoogleList);
                            }
                            if (MergeRulesManager.CanUpdateOutlook)
                            {
                                deleteAppointmentsList.AddRange(result2.DeleteFromOutlookList);
                            }

                            DeleteAppointments(outlook, google, deleteAppointmentsList, stored);
                        }
                        else
                        {
                            SendCallback(string.Format("Aborting synchronization. Reason: Google calendar \"{0}\"(\"{1}\") was not found.",
                                    googleOutlookRelation.GoogleCalendar.Name, account.Username));
                        }
                        i++;
                    }
                }
            } 
            p.Stop();
            SetCompletness(100);
            SendCallback(string.Format("Total time {0:D2}:{1:D2}.{2:D3}",
                    p.GetElapsed().Minutes, p.GetElapsed().Seconds, p.GetElapsed().Milliseconds));
            SendCallback("Synchronization is finished");
            return result;
        }

        /// <summary>
        /// Asks the user to confirm deletions when the prompt is enabled, then deletes only the
        /// items that were selected. An empty list skips both the prompt and the deletion.
        /// </summary>
        private void DeleteAppointments(OutlookCalendarWrapper outlookWrapper, GoogleCalendarWrapper googleWrapper, List<GeneralAppointment> deleteAppointmentsList, CalendarRelations storedRelations)
        {
            if (deleteAppointmentsList.Count > 0)
            {
                List<GeneralAppointment> selectedAppointmentsList = deleteAppointmentsList;
                if (ShowDeleteDialog)
                {
                    DeleteItemsPrompt prompt = new DeleteItemsPrompt(deleteAppointmentsList);
                    prompt.ShowDialog();
                    // The prompt's choices persist: "show again" controls later prompts, and OK
                    // versus any other result decides whether this and later unprompted batches
                    // are deleted.
                    ShowDeleteDialog = prompt.ShowAgain;
                    DeleteDialogResult = prompt.DialogResult == System.Windows.Forms.DialogResult.OK;
                    selectedAppointmentsList = prompt.GetSelectedItems<GeneralAppointment>();
                }
                if (DeleteDialogResult)
                {
                    DeleteAppointments(selectedAppointmentsList, outlookWrapper, googleWrapper, storedRelations);
                }
            }
        }

        /// <summary>
        /// Each item's Type sends it to its own side. The stored links are removed before the
        /// wrapper deletes the appointment. The Where queries are lazy, so each is evaluated again
        /// for removal, deletion and counting.
        /// </summary>
        private void DeleteAppointments(List<GeneralAppointment> items, OutlookCalendarWrapper outlookWrapper, GoogleCalendarWrapper googleWrapper, CalendarRelations storedRelations)
        {
            if (MergeRulesManager.CanUpdateGoogle)
            {
                var itemsGoogle = items.Where(x => x.Type == CalendarType.Google);
                storedRelations.RemoveRelationsByGoogleId(itemsGoogle.Select(x => x.Id));
                googleWrapper.DeleteCalendarAppointments(itemsGoogle);
                SendCallback("deleted from Google", itemsGoogle.Count());
            }
            if (MergeRulesManager.CanUpdateOutlook)
            {
                var itemsOutlook = items.Where(x => x.Type == CalendarType.Outlook);
                storedRelations.RemoveRelationsByOutlookId(itemsOutlook.Select(x => x.Id));
                outlookWrapper.DeleteCalendarAppointments(itemsOutlook);
                SendCallback("deleted from Outlook", itemsOutlook.Count());
            }
        }

        /// <summary>
        /// Matches Outlook appointments to Google appointments and sorts them into add, update and
        /// delete lists. For example, O1 linked to an existing G1 is updated if the two differ. O2
        /// linked to a missing G2 is deleted from Outlook when Outlook is writable. O3 with no link
        /// and no equal Google item is added to Google. A G4 left unmatched but still linked is
        /// deleted from Google. A G5 left unmatched and unlinked is added to Outlook.
        /// </summary>
        public static SplitAppointmentsResult SplitAppointments(CalendarRelations storedRelations,
            List<GeneralAppointment> googleAppointments, List<GeneralAppointment> outlookAppointments)
        {
            SplitAppointmentsResult result = new SplitAppointmentsResult();
            // Starts as a copy of every Google appointment. Matched items are removed as the loop
            // goes, so what remains afterwards is Google appointments with no Outlook partner.
            result.AddToOutlookList = googleAppointments.ToList();
            Action<GeneralAppointment, GeneralAppointment> updateAppointmentAndRemoveFromAddList = (outlookAppointment, googleAppointment) =>
                {
                    // Equal pairs only leave the add list; differing pairs are merged and both
                    // sides are queued for update.
                    if (!outlookAppointment.Equals(googleAppointment))
                    {
                        googleAppointment.Merge(outlookAppointment);
                        result.UpdateOutlookList.Add(outlookAppointment);
                        result.UpdateGoogleList.Add(googleAppointment);
                    }
                    result.AddToOutlookList.Remove(googleAppointment);
                };
            foreach(GeneralAppointment outlookAppointment in outlookAppointments)
            {
                GeneralAppointment googleAppointment = null;
                if (storedRelations.OutlookToGoogle.ContainsKey(outlookAppointment.Id))
                {
                    // The search covers only appointments not yet matched, so one Google
                    // appointment cannot be paired with two Outlook appointments.
                    googleAppointment = result.AddToOutlookList.FirstOrDefault(x => x.Id == storedRelations.OutlookToGoogle[outlookAppointment.Id]);
                    if (googleAppointment != null)
                    {
                        updateAppointmentAndRemoveFromAddList(outlookAppointment, googleAppointment);
                    }
                    else
                    {
                        // The linked Google appointment no longer exists. If Outlook may be
                        // written, the Outlook copy is deleted; otherwise it is re-added to Google
                        // and the stale link is dropped, so the next run links the new copy.
                        if (MergeRulesManager.CanUpdateOutlook)
                        {
                            result.DeleteFromOutlookList.Add(outlookAppointment);
                        }
                        else
                        {
                            result.AddToGoogleList.Add(outlookAppointment);
                            storedRelations.RemoveRelationsByOutlookId(new List<string>() { outlookAppointment.Id });
                        }
                    }
                }
                else
                {
                    // With no stored link, an equal Google appointment is paired and linked now,
                    // so later runs use the relation instead of equality.
                    googleAppointment = result.AddToOutlookList.FirstOrDefault(x => x.Equals(outlookAppointment));
                    if (googleAppointment != null)
                    {
                        result.AddToOutlookList.Remove(googleAppointment);
                        storedRelations.AddUpdateRelation(outlookAppointment.Id, googleAppointment.Id);
                    }
                    else
                    {
                        result.AddToGoogleList.Add(outlookAppointment);
                    }
                }
            }

            // Iterates over a copy because the loop changes AddToOutlookList. A leftover whose id
            // is still stored as a link target had its Outlook partner removed.
            foreach (var googleAppointment in result.AddToOutlookList.ToList())
            {
                if (storedRelations.OutlookToGoogle.ContainsValue(googleAppointment.Id))
                {
                    if (MergeRulesManager.CanUpdateGoogle)
                    {
                        result.DeleteFromGoogleList.Add(googleAppointment);
                    }
                    else
                    {
                        // Add followed by the Remove below leaves exactly one copy, so the
                        // appointment stays queued for Outlook while its stale link is dropped.
                        result.AddToOutlookList.Add(googleAppointment);
                        storedRelations.RemoveRelationsByGoogleId(new List<string>() { googleAppointment.Id });
                    }
                    result.AddToOutlookList.Remove(googleAppointment);
                }
            }
            return result;
        }

        /// <summary>
        /// Authenticates with the account and creates a Google calendar with the given name.
        /// Returns its info marked as writable, or null if cancelled before creation.
        /// </summary>
        public GoogleCalendarInfo CreateGoogleCalendar(GmailAccount account, string newCalendarName, SyncSettings settings)
        {
            TimeZoneUtility.Instance.SettingsFolderPath = settings.SettingsFolderPath;
            SettingsFolderPath = settings.SettingsFolderPath;
            ;
            Profiler p = new Profiler();
            GoogleCalendarInfo calendarInfo = null;
            SendCallback(string.Format("Start creating calendar \"{0}\" for Google account(\"{1}\")", newCalendarName, account.Username));
            if (this.ActionCanceled())
            {
                return calendarInfo;
            }
            LogCurrentState(0, "Authenticating to the Calendar service.");
            GoogleCalendarWrapper service = new GoogleCalendarWrapper(account.Username, account.Password);
            service.LogCurrentStateAction = this.LogCurrentState;
            service.SendCallbackAction = this.SendCallbackAction;
            service.AddErrorDetailAction = this.AddErrorDetailAction;
            service.ActionCanceled = this.ActionCanceled;
            if (this.ActionCanceled())
            {
                return calendarInfo;
            }
            GeneralCalendar newCalendar = service.CreateCalendar(newCalendarName);
            calendarInfo = new GoogleCalendarInfo() {
                Id = newCalendar.Id,
                IsReadOnly = false,
                Name = newCalendarName};


            p.Stop();
            SetCompletness(100);
            SendCallback(string.Format("Total time {0:D2}:{1:D2}.{2:D3}",
                    p.GetElapsed().Minutes, p.GetElapsed().Seconds, p.GetElapsed().Milliseconds));
            SendCallback("Creating calendar is finished");

            return calendarInfo;
        }

        /// <summary>
        /// Lists all Google calendars of the account as GoogleCalendarInfo. Returns an empty list
        /// if cancelled before the fetch.
        /// </summary>
        public IEnumerable<GoogleCalendarInfo> GetCalendars(GmailAccount account,
            SyncSettings settings)
        {
            TimeZoneUtility.Instance.SettingsFolderPath = settings.SettingsFolderPath;
            SettingsFolderPath = settings.SettingsFolderPath;
            List<GoogleCalendarInfo> result = new List<GoogleCalendarInfo>();
            Profiler p = new Profiler();
            SendCallback(string.Format("Start retrieving calendars for Google account(\"{0}\")", account.Username));
            if (this.ActionCanceled())
            {
                return result;
            }

            List<CalendarAccessLevel> permittedRoles = new List<CalendarAccessLevel>();
            permittedRoles.Add(CalendarAccessLevel.Owner);
            permittedRoles.Add(CalendarAccessLevel.Read);

            LogCurrentState(0, "Authenticating to the Calendar service.");
            GoogleCalendarWrapper google = new GoogleCalendarWrapper(account.Username, account.Password);
            google.LogCurrentStateAction = this.LogCurrentState;
            google.SendCallbackAction = this.SendCallbackAction;
            google.AddErrorDetailAction = this.AddErrorDetailAction;
            google.ActionCanceled = this.ActionCanceled;
            if (this.ActionCanceled())
            {
                return result;
            }
            result = google.GetCalendars(false, null).Select(x => x.ToGoogleCalendarInfo()).ToList();
            SendCallback("retrieved Google calendars", result.Count());
            p.Stop();
            SetCompletness(100);
            SendCallback(string.Format("Total time {0:D2}:{1:D2}.{2:D3}",
                    p.GetElapsed().Minutes, p.GetElapsed().Seconds, p.GetElapsed().Milliseconds));
            SendCallback("Retrieving calendars is finished");

            return result;
        }

        #endregion
        /// <summary>
        /// Static, so every instance shares it. Each public method overwrites it with the folder
        /// from the settings it is given.
        /// </summary>
        public static string SettingsFolderPath { get; set; }
    }
}
