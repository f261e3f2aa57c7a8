/*
 * Keeps Outlook calendar folders and Google calendars in step, and also lists or creates Google
 * calendars and removes repeated appointments from Outlook folders. SyncCalendars walks each
 * account's relations, loads both sides, and keeps only fresh appointments. SplitAppointments
 * sorts them into add, update and delete lists using the stored Outlook-to-Google id pairs, and
 * FilterFailedEvents then removes items tied to unparsable events. The wrappers apply the lists,
 * but only for the sides that the static MergeRulesManager flags allow, and deletions go through a
 * prompt first. ShowDeleteDialog and DeleteDialogResult carry the user's prompt answers from one
 * call to the next on the same instance, and ActionCanceled is polled between steps so a run can
 * stop with partial results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows.Forms;

using Google.GData.Calendar;
using Google.GData.Extensions;
using Google.GData.Client;
using Google.GData.Contacts;

using Shared;
using Shared.Core;
using Shared.Constants;
using Shared.Managers;

using OutlookGmailSync.Dialogs;
using OutlookGmailSync.DialogsWpf;
using OutlookGmailSync.Core;
using CalendarAPI;

namespace OutlookGmailSync.Managers
{
    /// <summary>
    /// The progress, callback and tray calls used throughout (SendCallback, LogCurrentState,
    /// SetCompletness, ShowTrayMessage) are not declared in this class.
    /// </summary>
    public class SyncCalendarsManager : Logger
    {
        /// <summary>
        /// Each wrapper created here is handed this same delegate, so one cancel request reaches
        /// both this manager and the wrappers; public methods return early with whatever they have
        /// collected so far.
        /// </summary>
        public Func<bool> ActionCanceled { get; set; }
        /// <summary>
        /// While true, a delete prompt is shown; the prompt's show-again choice is written back
        /// here, so one "don't ask again" lasts for later calls on this instance.
        /// </summary>
        public bool ShowDeleteDialog { get; set; }
        /// <summary>
        /// This is the answer reused while the prompt is hidden. It starts true, so if the prompt
        /// is hidden before it was ever shown, every offered deletion goes ahead.
        /// </summary>
        public bool DeleteDialogResult { get; set; }
        /// <summary>
        /// This value is static, so all instances share it, and each public method overwrites it
        /// with its own settings folder before doing any work.
        /// </summary>
        public static string SettingsFolderPath { get; set; }

        public SyncCalendarsManager()
        {
            ShowDeleteDialog = true;
            DeleteDialogResult = true;
            SettingsFolderPath = "";
            // By default the run is never cancelled; callers replace this delegate to stop a run.
            ActionCanceled = () => { return false; };
        }

        /// <summary>
        /// Authenticates to Google and returns the account's calendars as GoogleCalendarInfo, or an
        /// empty list if cancelled first. The result is a deferred Select: Count() below enumerates
        /// it once, and every later enumeration by the caller runs ToGoogleCalendarInfo again.
        /// </summary>
        public IEnumerable<GoogleCalendarInfo> GetCalendars(GmailAccount account, SyncSettings settings)
        {
            // Both folder settings are set before any wrapper is built, so code run during the
            // call sees this call's settings folder.
            TimeZoneUtility.Instance.SettingsFolderPath = settings.SettingsFolderPath;
            SyncCalendarsManager.SettingsFolderPath = settings.SettingsFolderPath;
            Profiler profiler = new Profiler();
            SendCallback(string.Format("Start retrieving calendars for Google account(\"{0}\")",
                account.Username));
            if (ActionCanceled())
            {
                return new List<GoogleCalendarInfo>();
            }
            var accessLevels = new List<CalendarAccessLevel>();
            accessLevels.Add(CalendarAccessLevel.CAN_EDIT);
            accessLevels.Add(CalendarAccessLevel.CAN_OWN);
            LogCurrentState(0, "Authenticating to the Calendar service.");
            // The wrapper's logging, error and cancel hooks point back at this manager, so its
            // messages reach the same caller as the manager's own.
            var googleCalendarWrapper = new GoogleCalendarWrapper(settings, account.Username, account.Password);
            googleCalendarWrapper.LogCurrentStateAction = LogCurrentState;
            googleCalendarWrapper.SendCallbackAction = SendCallbackAction;
            googleCalendarWrapper.AddErrorDetailAction = AddErrorDetailAction;
            googleCalendarWrapper.ActionCanceled = ActionCanceled;
            // Cancellation is checked again after the wrapper is built, since building it is the
            // step logged as authentication.
            if (ActionCanceled())
            {
                return new List<GoogleCalendarInfo>();
            }
            var result = googleCalendarWrapper.GetCalendars(false, null)
                .Select(x => x.ToGoogleCalendarInfo());
            SendCallback("retrieved Google calendars", result.Count());
            profiler.Stop();
            SetCompletness(100);
            // The time is shown as minutes:seconds.milliseconds, e.g. 65,042 ms gives "01:05.042";
            // TimeSpan.Minutes holds only 0–59, so whole hours are not shown.
            SendCallback(string.Format("Total time {0:D2}:{1:D2}.{2:D3}", profiler.GetElapsed().Minutes,
                profiler.GetElapsed().Seconds, profiler.GetElapsed().Milliseconds));
            SendCallback("Retrieving calendars is finished");
            return result;
        }

        /// <summary>
        /// Creates one Google calendar and returns its info. It returns null if cancelled before
        /// the calendar is created.
        /// </summary>
        public GoogleCalendarInfo CreateGoogleCalendar(GmailAccount account, string newCalendarName, SyncSettings settings)
        {
            TimeZoneUtility.Instance.SettingsFolderPath = settings.SettingsFolderPath;
            SyncCalendarsManager.SettingsFolderPath = settings.SettingsFolderPath;
            Profiler profiler = new Profiler();
            GoogleCalendarInfo result = null;
            SendCallback(string.Format("Start creating calendar \"{1}\" for Google account(\"{0}\")",
                account.Username, newCalendarName));
            if (ActionCanceled())
            {
                return result;
            }
            LogCurrentState(0, "Authenticating to the Calendar service.");
            var googleCalendarWrapper = new GoogleCalendarWrapper(settings, account.Username, account.Password);
            googleCalendarWrapper.LogCurrentStateAction = LogCurrentState;
            googleCalendarWrapper.SendCallbackAction = SendCallbackAction;
            googleCalendarWrapper.AddErrorDetailAction = AddErrorDetailAction;
            googleCalendarWrapper.ActionCanceled = ActionCanceled;
            if (ActionCanceled())
            {
                return result;
            }
            // The returned info is built from the new calendar's Id and the requested name, not
            // read back from Google, and is always marked writable.
            var newCalendar = googleCalendarWrapper.CreateCalendar(newCalendarName);
            result = new GoogleCalendarInfo
            {
                Id = newCalendar.Id,
                IsReadOnly = false,
                Name = newCalendarName
            };
            profiler.Stop();
            SetCompletness(100);
            SendCallback(string.Format("Total time {0:D2}:{1:D2}.{2:D3}", profiler.GetElapsed().Minutes,
                profiler.GetElapsed().Seconds, profiler.GetElapsed().Milliseconds));
            SendCallback("Creating calendar is finished");
            return result;
        }

        /// <summary>
        /// Runs every relation of every account and returns the Google calendars that were
        /// retrieved, including those whose relation later aborted. On cancel it returns the
        /// calendars gathered so far.
        /// </summary>
        public IEnumerable<GoogleCalendarInfo> SyncCalendars(Dictionary<GmailAccount, List<CalendarSyncRelation>> syncRelations, SyncSettings settings)
        {
            LogCurrentState("Waiting for Sync Object to Start ...");
            InternalLogger.Log("+ Client Channel: Host processing SyncCalendars Command");
            ShowTrayMessage("Started Calendar Sync");
            LogCurrentState("Initializing ...");
            TimeZoneUtility.Instance.SettingsFolderPath = settings.SettingsFolderPath;
            SyncCalendarsManager.SettingsFolderPath = settings.SettingsFolderPath;
            var result = new List<GoogleCalendarInfo>();
            Profiler profiler = new Profiler();
            var outlookWrapper = new OutlookCalendarWrapper(settings);
            SendCallback("Start calendars synchronization");
            SetCompletness(10);
            // Progress from 10 to 100 is split evenly with integer division: 4 relations give 22,
            // so the bar reads 10, 32, 54 and 76; 100 relations give 0, so it stays at 10 until
            // the end. The dictionary must hold at least one relation in total, or this division
            // by zero throws DivideByZeroException.
            var changeStatusRatio = 90 / syncRelations.Sum(x => x.Value.Count);
            // This counter runs across all accounts and also counts relations skipped for a
            // missing calendar, so the progress bar keeps moving.
            int currentRelationNumber = 0;

            foreach (var account in syncRelations.Keys)
            {
                LogCurrentState(string.Format("Sync calendars for \"{0}\"", account.Username));
                if (ActionCanceled())
                {
                    return result;
                }
                var relations = syncRelations[account];
                // An account with no relations is skipped before any wrapper is built, so it never
                // authenticates.
                if (relations.Count == 0)
                {
                    continue;
                }
                var googleWrapper = new GoogleCalendarWrapper(settings, account.Username, account.Password);
                googleWrapper.LogCurrentStateAction = LogCurrentState;
                googleWrapper.SendCallbackAction = SendCallbackAction;
                googleWrapper.AddErrorDetailAction = AddErrorDetailAction;
                googleWrapper.ActionCanceled = ActionCanceled;

                // MergeRulesManager is static, so this reminder setting holds for every comparison
                // that follows, until the next account or call sets it again.
                MergeRulesManager.SyncReminders = settings.SyncReminders;

                // The filter in the next call tests each calendar's Id.AbsoluteUri against these
                // ids, so only calendars named in this account's relations are retrieved.
                var googleCalendarIds = relations.Select(x => x.GoogleCalendar.Id).ToList();

                LogCurrentState("Retrieving calendars");
                if (ActionCanceled())
                {
                    return result;
                }
                var googleCalendars = googleWrapper.GetCalendars(true, (c) => googleCalendarIds.Contains(c.Id.AbsoluteUri));

                result.AddRange(googleCalendars.Select(x => x.ToGoogleCalendarInfo()));

                foreach(var calendarSyncRelation in relations)
                {
                    SendCallback(string.Format("Outlook: \"{0}\" Google: \"{1}\"(\"{2}\")",
                        calendarSyncRelation.OutlookCalendar.Name,
                        calendarSyncRelation.GoogleCalendar.Name, account.Username));

                    var outlookCalendar = outlookWrapper.GetCalendarById(calendarSyncRelation.OutlookCalendar.Id);
                    // When the Outlook folder is missing, the relation still counts for progress,
                    // but nothing is read from or written to Google for it.
                    if (outlookCalendar == null)
                    {
                        SendCallback(string.Format("Aborting synchronization. Reason: Outlook calendar folder \"{0}\" was not found.",
                            calendarSyncRelation.OutlookCalendar.Name));
                        currentRelationNumber++;
                        continue;
                    }

                    // This is null when the relation's calendar was not among those retrieved; the
                    // else branch below reports it.
                    var googleCalendar = googleCalendars.FirstOrDefault(x => x.Id == calendarSyncRelation.GoogleCalendar.Id);

                    // This sets the CanUpdateGoogle and CanUpdateOutlook flags from the relation's
                    // direction. It must run before SplitAppointments and the write steps, since
                    // all of them read those flags.
                    MergeRulesManager.InitializeByCalendarSyncSource(calendarSyncRelation.MergeDirection);

                    // PrepareCut(12) is applied to each name before it goes into the progress
                    // message.
                    LogCurrentState(10 + (currentRelationNumber * changeStatusRatio),
                        string.Format("Sync \"{0}\" and \"{1}\"(\"{2}\")",
                        calendarSyncRelation.OutlookCalendar.Name.PrepareCut(12),
                        calendarSyncRelation.GoogleCalendar.Name.PrepareCut(12),
                        account.Username));
                    if (ActionCanceled())
                    {
                        return result;
                    }
                    if (googleCalendar != null)
                    {
                        SendCallback("retrieved from Google", googleCalendar.Appointments.Count);
                        SendCallback("retrieved from Outlook", outlookCalendar.Appointments.Count);
                        // These are the saved Outlook-id-to-Google-id pairs for this account and
                        // relation, loaded using the settings folder. They are changed in place by
                        // every step below.
                        CalendarRelations storedRelations = CalendarRelations.Get(settings.SettingsFolderPath, account, calendarSyncRelation);
                        // Both sides are filtered by IsFresh before comparison, so old single
                        // appointments take no part in adding, updating or deleting.
                        SplitAppointmentsResult splittedAppointments = SplitAppointments(storedRelations,
                            googleCalendar.Appointments.Where(x => IsFresh(x, settings)).ToList(), outlookCalendar.Appointments.Where(x => IsFresh(x, settings)).ToList());
                        // Failed items are filtered first, so the pair removal below and the
                        // writes that follow never touch pairs whose other side could not be
                        // parsed.
                        splittedAppointments = FilterFailedEvents(storedRelations, splittedAppointments, outlookCalendar.FailedToParse, googleCalendar.FailedToParse);
                        // Items sent again to either side drop their old pair here, so a new one is stored.
                        storedRelations.RemoveRelationsByOutlookId(splittedAppointments.AddToGoogleList
                            .Where(x => storedRelations.OutlookToGoogle.ContainsKey(x.Id))
                            .Select(x => x.Id).ToList());
                        storedRelations.RemoveRelationsByGoogleId(splittedAppointments.AddToOutlookList
                            .Where(x => storedRelations.OutlookToGoogle.ContainsValue(x.Id))
                            .Select(x => x.Id).ToList());
                        // Both wrappers get this callback to record a pair, with the Outlook id
                        // first, whichever side the item was added to.
                        Action<string, string> addUpdate = (outlookAppointmentId, googleAppointmentId)
                            => { storedRelations.AddUpdateRelation(outlookAppointmentId, googleAppointmentId); };
                        var messageList = new List<Tuple<string, int>>();
                        // Adds run first, then updates, then deletions, each gated by the same
                        // direction flag.
                        if (MergeRulesManager.CanUpdateGoogle)
                        {
                            googleWrapper.AddEventsToCalendar(googleCalendar,
                                splittedAppointments.AddToGoogleList, addUpdate);
                            SendCallback("added to Google", splittedAppointments.AddToGoogleList.Count);
                            messageList.Add(Tuple.Create("added to Google",
                                splittedAppointments.AddToGoogleList.Count));
                        }
                        if (MergeRulesManager.CanUpdateOutlook)
                        {
                            outlookWrapper.AddEventsToCalendar(outlookCalendar,
                                splittedAppointments.AddToOutlookList, addUpdate);
                            SendCallback("added to Outlook", splittedAppointments.AddToOutlookList.Count);
                            messageList.Add(Tuple.Create("added to Outlook",
                                splittedAppointments.AddToOutlookList.Count));
                        }
                        if (MergeRulesManager.CanUpdateGoogle)
                        {
                            googleWrapper.UpdateCalendarAppointments(googleCalendar,
                                splittedAppointments.UpdateGoogleList);
                        }
                        if (MergeRulesManager.CanUpdateOutlook)
                        {
                            outlookWrapper.UpdateCalendarAppointments(outlookCalendar,
                                splittedAppointments.UpdateOutlookList);
                        }
                        // The "updated" count is always reported, even when neither side may
                        // change. It uses the Google list, which SplitAppointments fills in pairs
                        // with the Outlook list, so the two counts are equal.
                        SendCallback("updated", splittedAppointments.UpdateGoogleList.Count);
                        messageList.Add(Tuple.Create("updated", splittedAppointments.UpdateGoogleList.Count));

                        // The tray message has one line per nonzero count; for example, 3 added to
                        // Google and 0 updated give a single line.
                        ShowTrayMessage(String.Join("\r\n",
                            messageList
                                .Where(x => x.Item2 > 0)
                                .Select(x => GenerateItemsMessage(x.Item1, x.Item2))));

                        // Deletions are gathered only from sides that may change, and then offered
                        // in one prompt for both sides.
                        List<GeneralAppointment> deleteAppointmentsList = new List<GeneralAppointment>();
                        if (MergeRulesManager.CanUpdateGoogle)
                        {
                            deleteAppointmentsList.AddRange(splittedAppointments.DeleteFromGoogleList);
                        }
                        if (MergeRulesManager.CanUpdateOutlook)
                        {
                            deleteAppointmentsList.AddRange(splittedAppointments.DeleteFromOutlookList);
                        }
                        DeleteAppointments(outlookWrapper, googleWrapper, deleteAppointmentsList, storedRelations);
                    }
                    else
                    {
                        // A missing Google calendar is only reported; the counter after this still
                        // advances, so progress keeps moving.
                        SendCallback(string.Format("Aborting synchronization. Reason: Google calendar \"{0}\"(\"{1}\") was not found.",
                            calendarSyncRelation.GoogleCalendar.Name, account.Username));
                    }
                    currentRelationNumber++;
                }
            }

            profiler.Stop();
            SetCompletness(100);
            SendCallback(string.Format("Total time {0:D2}:{1:D2}.{2:D3}", profiler.GetElapsed().Minutes,
                profiler.GetElapsed().Seconds, profiler.GetElapsed().Milliseconds));
            SendCallback("Synchronization is finished");
            ShowTrayMessage("Completed Calendar Sync");
            return result;
        }

        /// <summary>
        /// An empty list skips the prompt entirely. Otherwise the prompt may narrow the list to the
        /// user's selection before deleting.
        /// </summary>
        private void DeleteAppointments(OutlookCalendarWrapper outlookWrapper, GoogleCalendarWrapper googleWrapper,
            List<GeneralAppointment> deleteAppointmentsList, CalendarRelations storedRelations)
        {
            // ChooseAppointmentsToDelete may replace the list through ref, so the later call
            // deletes only what is left in it.
            if (deleteAppointmentsList.Count > 0 && ChooseAppointmentsToDelete(ref deleteAppointmentsList))
            {
                DeleteAppointments(deleteAppointmentsList, outlookWrapper, googleWrapper, storedRelations);
            }
        }

        /// <summary>
        /// Offers the appointments for deletion: the prompt keeps those the user selects; when the
        /// prompt is hidden, every one is kept, provided the last stored answer was OK. Returns
        /// whether they are to be deleted.
        /// </summary>
        private bool ChooseAppointmentsToDelete(ref List<GeneralAppointment> appointments)
        {
            if (ShowDeleteDialog)
            {
                var deletePrompt = new DeleteItemsPrompt(appointments);
                deletePrompt.ShowDialog();
                // The show-again choice is stored, so later calls on this instance reuse
                // DeleteDialogResult instead of asking again.
                ShowDeleteDialog = deletePrompt.ShowAgain;
                DeleteDialogResult = deletePrompt.DialogResult == DialogResult.OK;
                // The list is replaced by the selection whatever the answer; the returned flag
                // alone decides whether deletion happens.
                appointments = deletePrompt.GetSelectedItems<GeneralAppointment>();
            }
            return DeleteDialogResult;
        }

        /// <summary>
        /// Offers the similar appointments in DeleteSimilarItemsPrompt, shown on an STA thread of its
        /// own: on OK those the user moved to Delete are to be deleted. The stored answers stay as
        /// they are, since this prompt does not ask them.
        /// </summary>
        private static bool ChooseSimilarAppointmentsToDelete(ref List<GeneralAppointment> appointments)
        {
            // The list is copied into a local because a lambda cannot capture a ref parameter in
            // C#.
            var similar = appointments;
            List<GeneralAppointment> toDelete = null;
            // toDelete is read right after this call, so the code relies on RunAsSTAThread having
            // finished the prompt before it returns.
            ProgressDialog.RunAsSTAThread(() => toDelete = ShowDeleteSimilarItemsPrompt(similar));
            if (toDelete == null)
            {
                return false;
            }
            appointments = toDelete;
            return true;
        }

        /// <summary>
        /// The one method that uses WPF, so that a run that shows no prompt never compiles it
        /// (Mono has no WPF). Returns the appointments moved to Delete, or null when cancelled.
        /// </summary>
        private static List<GeneralAppointment> ShowDeleteSimilarItemsPrompt(List<GeneralAppointment> appointments)
        {
            var prompt = new DeleteSimilarItemsPrompt(appointments);
            // ShowDialog returns bool?, so "== true" treats both false and null as a cancel. The
            // ToList copy detaches the result from the prompt.
            return prompt.ShowDialog() == true ? prompt.ItemsToDelete.ToList() : null;
        }

        /// <summary>
        /// With FilterEventsByDate, a single appointment that starts before the freshness date
        /// (EventFreshnessValue days before the sync's day) is left out of the sync; series always take part.
        /// </summary>
        public static bool IsFresh(GeneralAppointment appointment, SyncSettings settings)
        {
            // The checks short-circuit from left to right. With filtering on, a single appointment
            // starting exactly at CalendarsFilterUtcDate still counts as fresh, because the test
            // is >=.
            return !settings.FilterEventsByDate || appointment.Recurrence != null || appointment.StartUTC >= settings.CalendarsFilterUtcDate;
        }

        /// <summary>
        /// Finds, in each Outlook calendar, the appointments that match an earlier one of the same
        /// calendar (the first of each kind is kept, as the calendars are read from first to last)
        /// and offers them for deletion, in DeleteSimilarItemsPrompt when fSimilarPrompt is set and
        /// the prompt is shown. Only Outlook changes: the next sync carries the deletions
        /// to Google as it carries any other, by the relation's direction.
        /// </summary>
        public void DeleteMatchingAppointments(IEnumerable<string> outlookCalendarIds, SyncSettings settings,
            Func<GeneralAppointment, GeneralAppointment, bool> isMatch, string matchMessage, bool fSimilarPrompt)
        {
            // This is the same setup that SyncCalendars does, except that no Google account is
            // involved here.
            TimeZoneUtility.Instance.SettingsFolderPath = settings.SettingsFolderPath;
            SyncCalendarsManager.SettingsFolderPath = settings.SettingsFolderPath;
            MergeRulesManager.SyncReminders = settings.SyncReminders;
            Profiler profiler = new Profiler();
            var outlookWrapper = new OutlookCalendarWrapper(settings);
            var found = new List<GeneralAppointment>();
            // Distinct keeps a folder listed twice from being scanned twice and its matches from
            // being offered twice.
            foreach (var calendarId in outlookCalendarIds.Distinct())
            {
                if (ActionCanceled())
                {
                    return;
                }
                var calendar = outlookWrapper.GetCalendarById(calendarId);
                if (calendar == null)
                {
                    SendCallback(string.Format("Outlook calendar folder \"{0}\" was not found.", calendarId));
                    continue;
                }
                LogCurrentState(string.Format("Looking in \"{0}\"", calendar.Title.PrepareCut(12)));
                var kept = new List<GeneralAppointment>();
                var calendarFound = new List<GeneralAppointment>();
                // Each appointment is tested against the ones kept so far, with the kept one
                // passed first to isMatch. For A, A2, B where only isMatch(A, A2) is true, A and B
                // are kept and A2 is found. The cost grows with the product of appointments and
                // kept items.
                foreach (var appointment in calendar.Appointments)
                {
                    (kept.Any(x => isMatch(x, appointment)) ? calendarFound : kept).Add(appointment);
                }
                SendCallback(string.Format("{0} in \"{1}\"", matchMessage, calendar.Title), calendarFound.Count);
                found.AddRange(calendarFound);
            }

            // && binds tighter than ?:, so the similar-items prompt is used only when
            // fSimilarPrompt and ShowDeleteDialog are both true. Otherwise
            // ChooseAppointmentsToDelete runs, which reuses DeleteDialogResult without asking when
            // the prompt is hidden.
            if (found.Count > 0 && (fSimilarPrompt && ShowDeleteDialog ? ChooseSimilarAppointmentsToDelete(ref found) : ChooseAppointmentsToDelete(ref found)))
            {
                outlookWrapper.DeleteCalendarAppointments(found);
                SendCallback("deleted from Outlook", found.Count);
            }
            profiler.Stop();
            SetCompletness(100);
            SendCallback(string.Format("Total time {0:D2}:{1:D2}.{2:D3}", profiler.GetElapsed().Minutes,
                profiler.GetElapsed().Seconds, profiler.GetElapsed().Milliseconds));
        }

        /// <summary>
        /// The list mixes both sides. Items are split by Type, and for each side that may change,
        /// its pairs are removed before its items are deleted.
        /// </summary>
        private void DeleteAppointments(List<GeneralAppointment> items, OutlookCalendarWrapper outlookWrapper, GoogleCalendarWrapper googleWrapper, CalendarRelations storedRelations)
        {
            if (MergeRulesManager.CanUpdateGoogle)
            {
                // This Where is lazy and is run three times over the same unchanged list: for the
                // ids, for the deletion and for the count.
                var deleteFromGoogleList = items.Where(x => x.Type == CalendarType.GOOGLE);
                storedRelations.RemoveRelationsByGoogleId(deleteFromGoogleList.Select(x => x.Id));
                googleWrapper.DeleteCalendarAppointments(deleteFromGoogleList);
                SendCallback("deleted from Google", deleteFromGoogleList.Count());
            }
            if (MergeRulesManager.CanUpdateOutlook)
            {
                var deleteFromOutlookList = items.Where(x => x.Type == CalendarType.OUTLOOK);
                storedRelations.RemoveRelationsByOutlookId(deleteFromOutlookList.Select(x => x.Id));
                outlookWrapper.DeleteCalendarAppointments(deleteFromOutlookList);
                SendCallback("deleted from Outlook", deleteFromOutlookList.Count());
            }
        }

        /// <summary>
        /// Sorts both sides into add, update and delete lists. Example: Google g1, g2, g3; Outlook
        /// o1, o2, o3; stored pairs o1→g1 and o9→g3; o2 equals g2. Then o1 is compared with g1, o2
        /// is newly paired with g2, and o3 is added to Google. The leftover g3 has a stored pair,
        /// so it is deleted from Google when Google may change.
        /// </summary>
        public static SplitAppointmentsResult SplitAppointments(CalendarRelations storedRelations, List<GeneralAppointment> googleAppointments, List<GeneralAppointment> outlookAppointments)
        {
            SplitAppointmentsResult result = new SplitAppointmentsResult();
            // The list starts with every Google item, and each one matched to an Outlook item is
            // removed from it; whatever remains after the Outlook pass had no Outlook partner.
            result.AddToOutlookList = googleAppointments.ToList();

            // forward compare algorithm
            
            Action<GeneralAppointment, GeneralAppointment> compareAppointments = (oa, ga) => {
                // When the two differ, ga.Merge(oa) is called and both items are queued for
                // update. In either case the Google item is claimed, so no other Outlook item can
                // match it.
                if (!oa.Equals(ga))
                {
                    ga.Merge(oa);
                    result.UpdateOutlookList.Add(oa);
                    result.UpdateGoogleList.Add(ga);
                }
                result.AddToOutlookList.Remove(ga);
            };
            foreach (var outlookAppointment in outlookAppointments)
            {
                GeneralAppointment target = null;
                // check IDs match
                if (storedRelations.OutlookToGoogle.ContainsKey(outlookAppointment.Id))
                {
                    // The search covers only unclaimed Google items. If the paired Google item is
                    // missing from the fresh list or was already claimed earlier in this loop, the
                    // Outlook item takes the deleted-on-Google branch.
                    target = result.AddToOutlookList
                            .FirstOrDefault(x => x.Id == storedRelations.OutlookToGoogle[outlookAppointment.Id]);
                    if (target != null)
                    {
                        compareAppointments(outlookAppointment, target);
                    }
                    else
                    {
                        // check if Google event doesn't exist ( deleted )
                        if (MergeRulesManager.CanUpdateOutlook)
                        {
                            result.DeleteFromOutlookList.Add(outlookAppointment);
                        }
                        else
                        {
                            // When Outlook may not change, the item is sent to Google again; its
                            // old pair is dropped after failed items are filtered.
                            result.AddToGoogleList.Add(outlookAppointment);
                        }
                    }
                }
                else
                {
                    // With no stored pair, an equal unclaimed Google item is taken as this item's
                    // partner. It is paired without any update, since Equals already holds.
                    target = result.AddToOutlookList.FirstOrDefault(x => x.Equals(outlookAppointment));
                    if (target != null)
                    {
                        result.AddToOutlookList.Remove(target);
                        // The new pair is stored right away, so the Google-to-Outlook pass below
                        // sees its Google id among the stored values.
                        storedRelations.AddUpdateRelation(outlookAppointment.Id, target.Id);
                    }
                    else
                    {
                        // there wasn't any match -- add item to Google
                        result.AddToGoogleList.Add(outlookAppointment);
                    }
                }
            }
            // Google to Outlook algorithm

            foreach (var item in result.AddToOutlookList.ToList())
            {
                // A leftover Google item with a stored pair means its Outlook partner is gone.
                // ContainsValue scans the whole dictionary for each item.
                if (storedRelations.OutlookToGoogle.ContainsValue(item.Id))
                {
                    if (MergeRulesManager.CanUpdateGoogle)
                    {
                        result.DeleteFromGoogleList.Add(item);
                    }
                    else
                    {
                        // Adding and then removing leaves exactly one copy in the list, since
                        // Remove drops only the first occurrence, so the item stays queued for
                        // Outlook; its pair is dropped after failed items are filtered.
                        result.AddToOutlookList.Add(item);
                    }
                    result.AddToOutlookList.Remove(item);
                }
            }
            return result;
        }

        public static SplitAppointmentsResult FilterFailedEvents(CalendarRelations storedRelations,
            SplitAppointmentsResult splittedAppointments, List<string> FailedToParseFromOutlook, List<string> FailedToParseFromGoogle)
        {
            // This lazy query of pairs where either side failed to parse is re-run for every item
            // tested below. Example: pair o5→g5 where g5 failed on Google; o5 would have gone to
            // DeleteFromOutlookList and is kept out by this filter.
            var failedRelations = storedRelations.OutlookToGoogle
                .Where(x =>  FailedToParseFromOutlook.Contains(x.Key) || FailedToParseFromGoogle.Contains(x.Value));
            // Outlook-side items match pairs by key and Google-side items match by value. Only the
            // add and delete lists are filtered; the update lists pass through unchanged.
            splittedAppointments.AddToGoogleList = splittedAppointments.AddToGoogleList
                .Where(x => !failedRelations.Any(r => r.Key == x.Id))
                .ToList();
            splittedAppointments.AddToOutlookList = splittedAppointments.AddToOutlookList
                .Where(x => !failedRelations.Any(r => r.Value == x.Id))
                .ToList();
            splittedAppointments.DeleteFromGoogleList = splittedAppointments.DeleteFromGoogleList
                .Where(x => !failedRelations.Any(r => r.Value == x.Id))
                .ToList();
            splittedAppointments.DeleteFromOutlookList = splittedAppointments.DeleteFromOutlookList
                .Where(x => !failedRelations.Any(r => r.Key == x.Id))
                .ToList();
            // The same instance is returned with its four lists replaced by filtered copies.
            return splittedAppointments;
        }
    }
}
