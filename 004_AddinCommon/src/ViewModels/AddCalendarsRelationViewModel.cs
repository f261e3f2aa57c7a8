/*
 * Drives a dialog in which the user pairs one Outlook calendar with one Google calendar of a given
 * account, and stores the pair as an enabled sync relation. On construction it loads Outlook
 * calendars on a BackgroundWorker and Google calendars from the settings store. To each list it
 * appends a create-new placeholder whose id string is empty, and it preselects a default entry.
 * The two selection setters raise notifications for the status text, note and add-button state,
 * which are recomputed on each read from the selections and their read-only flags. Adding resolves
 * or creates the Outlook calendar in the database, may create a Google calendar through
 * SyncManager, and ends in AddNewRelation.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using Addin.Common.Configuration;
using Addin.Common.Core;
using Addin.Common.DialogsWPF;
using DBWrapper.Utilities;
using Shared.Constants;
using RalneLia.Communication;
using RalneLia.Factories.Outlook;
using Shared.Core;
using Shared.Extensions;
using SqliteProcessing.DbObjects;
using Addin.Common.Communication;
using Settings = Addin.Common.Configuration.Settings;

namespace Addin.Common.ViewModels
{
    public class AddCalendarsRelationViewModel : ViewModelBase
    {
        #region Constructors

        #region Public

        /// <summary>
        /// The Google list loads synchronously here and may show dialogs through RefreshCalendars.
        /// The Outlook list arrives later from a worker, so SelectedOutlookCalendar can still be
        /// null when the window first shows. callBackAction may be null; it runs only after a new
        /// relation is inserted.
        /// </summary>
        public AddCalendarsRelationViewModel(Window parentWindow, GoogleAccount currentAccount, Action callBackAction)
        {
            _parentWindow = parentWindow;
            _callBackAction = callBackAction;
            _currentAccount = currentAccount;
            GetOutlookCalendars();
            GetGoogleCalendars();
        }

        #endregion

        #endregion

        #region Public Properties

        /// <summary>
        /// StatusText, TextNote and AddButtonIsEnabled are computed and have no setter
        /// notifications of their own, so this setter raises them.
        /// </summary>
        public CalendarViewModel<OutlookCalendar> SelectedOutlookCalendar
        {
            get { return _selectedOutlookCalendar; }
            set
            {
                _selectedOutlookCalendar = value;
                NotifyProperty("SelectedOutlookCalendar");
                NotifyProperty("StatusText");
                NotifyProperty("TextNote");
                NotifyProperty("AddButtonIsEnabled");
            }
        }

        public CalendarViewModel<GoogleCalendar> SelectedGoogleCalendar
        {
            get { return _selectedGoogleCalendar; }
            set
            {
                _selectedGoogleCalendar = value;
                NotifyProperty("SelectedGoogleCalendar");
                NotifyProperty("StatusText");
                NotifyProperty("TextNote");
                NotifyProperty("AddButtonIsEnabled");
            }
        }

        /// <summary>
        /// Falls back to a fresh black brush until a colour has been assigned.
        /// </summary>
        public SolidColorBrush StatusTextColor
        {
            get { return _statusTextColor ?? new SolidColorBrush(Colors.Black); }
            set
            {
                _statusTextColor = value;
                NotifyProperty("StatusTextColor");
            }
        }

        /// <summary>
        /// The getter also sets StatusTextColor, red for every blocking case and green only for the
        /// last one, so each read raises a StatusTextColor notification. The Outlook check comes
        /// first, so with nothing selected the Outlook message wins. A value set through the setter
        /// is overwritten on the next read. For example, a read-only Outlook calendar with a
        /// writable Google one falls through to the green message.
        /// </summary>
        public string StatusText
        {
            get
            {
                StatusTextColor = new SolidColorBrush(Colors.Red);
                if (SelectedOutlookCalendar == null)
                {
                    _statusText = "please-select-outlook-calendar".Translate();
                }
                else if (SelectedGoogleCalendar == null)
                {
                    _statusText = "please-select-google-calendar".Translate();
                }
                else if (SelectedOutlookCalendar.Calendar.IsReadOnly && SelectedGoogleCalendar.Calendar.IsReadOnly)
                {
                    _statusText = "you-cant-modify-read-only-calendars".Translate();
                }
                else
                {
                    _statusText = "Now you can add relation".Translate();
                    StatusTextColor = new SolidColorBrush(Colors.Green);
                }

                return _statusText;
            }

            set
            {
                _statusText = value;
                NotifyProperty("StatusText");
            }
        }

        /// <summary>
        /// XOR shows the note only when exactly one side is read-only; the both-read-only case is
        /// reported by StatusText instead. A missing selection counts as not read-only, so a
        /// read-only Outlook calendar with no Google selection gives true ^ false and shows the
        /// note.
        /// </summary>
        public string TextNote
        {
            get
            {
                var result = string.Empty;
                var isOutlookCalendarIsReadOnly = SelectedOutlookCalendar != null &&
                                                  SelectedOutlookCalendar.Calendar.IsReadOnly;
                var isGoogleCalendarIsReadOnly = SelectedGoogleCalendar != null &&
                                                  SelectedGoogleCalendar.Calendar.IsReadOnly;

                if (isOutlookCalendarIsReadOnly ^ isGoogleCalendarIsReadOnly)
                    result = "you-cant-modify-read-only-calendars".Translate();

                return result;
            }
        }

        /// <summary>
        /// True in exactly the case where StatusText turns green: both selected and at least one
        /// writable.
        /// </summary>
        public bool AddButtonIsEnabled
        {
            get { return SelectedGoogleCalendar != null && SelectedOutlookCalendar != null
                && !(SelectedGoogleCalendar.Calendar.IsReadOnly && SelectedOutlookCalendar.Calendar.IsReadOnly);}
        }

        public List<CalendarViewModel<OutlookCalendar>> OutlookCalendars
        {
            get => _outlookCalendars;
            set
            {
                _outlookCalendars = value;
                NotifyProperty("OutlookCalendars");
            }
        }

        public List<CalendarViewModel<GoogleCalendar>> GoogleCalendars
        {
            get { return _googleCalendars; }
            set
            {
                _googleCalendars = value;
                NotifyProperty("GoogleCalendars");
            }
        }

        public bool IsOutlookCalendarsEnabled
        {
            get => _isOutlookCalendarsEnabled;
            set
            {
                _isOutlookCalendarsEnabled = value;
                NotifyProperty("IsOutlookCalendarsEnabled");
            }
        }

        public bool IsGoogleCalendarsEnabled
        {
            get => _isGoogleCalendarsEnabled;
            set
            {
                _isGoogleCalendarsEnabled = value;
                NotifyProperty("IsGoogleCalendarsEnabled");
            }
        }

        #endregion

        #region Private

        /// <summary>
        /// Returns an empty string when the dialog is cancelled or closed, since ShowDialog then
        /// yields false or null; callers treat a blank name as abort.
        /// </summary>
        private string GetCalendarName(string defaultCalendarName, string title)
        {
            var newName = "";
            var nameDialog = new EnterTextDialog {NewTitle = title};
            nameDialog.SetupDialog(355, 135, defaultCalendarName);
            var result = nameDialog.ShowDialog();
            if (result == true)
                newName = nameDialog.EnteredText;

            return newName;
        }

        /// <summary>
        /// The duplicate check compares database ids, so both calendars must already be stored. On
        /// a duplicate, the parent window is closed before the error is shown, and the callback is
        /// not invoked.
        /// </summary>
        private void AddNewRelation(GoogleCalendar googleCalendar, OutlookCalendar outlookCalendar,
            CalendarSyncSource syncSource, GoogleAccount account)
        {
            var allRelations = Settings.Instance.GetGoogleOutlookCalendarsRelations();
            if (allRelations.Any(x => x.GoogleCalendarId == googleCalendar.DbId
                                      && x.OutlookCalendarId == outlookCalendar.DbId))
            {
                _parentWindow.Close();
                ShowError("relation already exists".Translate());
                return;
            }

            var newRelation = new GoogleOutlookCalendarRelation
            {
                GoogleCalendarId = googleCalendar.DbId,
                IsEnabled = true,
                MergeDirection = syncSource,
                OutlookCalendarId = outlookCalendar.DbId
            };
            Settings.Instance.InsertIntoDB(newRelation);

            _callBackAction?.Invoke();
        }

        /// <summary>
        /// The Outlook side is resolved first, by matching id string against stored calendars, so
        /// that AddNewRelation receives an object with a database id.
        /// </summary>
        private void AddRelation()
        {
            if (SelectedGoogleCalendar != null && SelectedOutlookCalendar != null)
            {
                var googleCalendar = SelectedGoogleCalendar.Calendar;
                var outlookCalendar = SelectedOutlookCalendar.Calendar;
                // The merge direction is computed from the selected objects, which for a new
                // Google calendar means the placeholder rather than the calendar later created.
                var syncSource = GoogleOutlookRelationUtilities.GetMergeDirection(googleCalendar, outlookCalendar);
                var account = _currentAccount;

                var existingOutlookCalendar = Settings.Instance.GetAllFromDB<OutlookCalendar>()
                    .FirstOrDefault(x => x.OutlookCalendarIdString == outlookCalendar.OutlookCalendarIdString);

                if (existingOutlookCalendar == null)
                {
                    // An empty id string marks the create-new placeholder. The user names a
                    // folder, which OutlookFactory creates, and the resulting folder id becomes
                    // the new calendar's id string.
                    if (string.IsNullOrEmpty(outlookCalendar.OutlookCalendarIdString))
                    {
                        var newName = GetCalendarName("new google calendar".Translate(),
                            "Enter Outlook calendar name".Translate());

                        // A cancelled or blank name aborts before anything is stored.
                        if (string.IsNullOrWhiteSpace(newName))
                            return;

                        var newFolder = OutlookFactory.CreateCalendarFolder(outlookCalendar.SafeGet(x=>x.OutlookCalendarIdString), newName);
                        outlookCalendar = new OutlookCalendar
                        {
                            IsReadOnly = false,
                            Name = newName,
                            OutlookCalendarIdString = newFolder.FolderId
                        };

                        if (outlookCalendar == null)
                        {
                            ErrorDialog.ShowError(string.Format("cant create folder".Translate() + " \"{0}\"", newName),
                                true);
                            return;
                        }
                    }

                    // The stored copy returned here replaces the local object, so later steps use
                    // its DbId.
                    outlookCalendar = Settings.Instance.InsertIntoDB(outlookCalendar);
                }
                else
                {
                    outlookCalendar = existingOutlookCalendar;
                }

                // The Google placeholder is handled asynchronously. The Outlook calendar stored
                // above stays in the database even if the user cancels the next name dialog.
                if (string.IsNullOrWhiteSpace(googleCalendar.GoogleCalendarIdString))
                {
                    var newGoogleCalendarName = GetCalendarName("new outlook calendar".Translate(),
                        "Enter Google calendar name".Translate());

                    if (string.IsNullOrWhiteSpace(newGoogleCalendarName))
                        return;

                    // Runs after SyncManager finishes creating the calendar. It finds the stored
                    // calendar by name and account id and adds the relation on the window's
                    // dispatcher thread. If no match is found, no relation is added and nothing is
                    // reported.
                    Action callBack = () =>
                    {
                        var createdGoogleCalendar = Settings.Instance.GetAllFromDB<GoogleCalendar>().FirstOrDefault(
                            x => x.Name == newGoogleCalendarName && x.GoogleAccountId == account.DbId);
                        if (createdGoogleCalendar != null)
                        {
                            googleCalendar = createdGoogleCalendar;
                            _parentWindow.Dispatcher.Invoke(() => AddNewRelation(googleCalendar, outlookCalendar, syncSource, account));
                        }
                    };

                    SyncManager.Instance.CreateGoogleCalendar(_currentAccount, newGoogleCalendarName, callBack);
                    // Returns before the relation exists. AddRelationAndClose then closes the
                    // window, so the callback completes the work after the dialog is gone.
                    return;
                }

                AddNewRelation(googleCalendar, outlookCalendar, syncSource, account);
            }
        }

        /// <summary>
        /// The combo stays disabled while the worker refreshes OutlookInfo off the calling thread.
        /// The result is copied into a new list so that appending the placeholder does not alter
        /// OutlookInfo.Instance.Calendars. RunWorkerCompleted is raised on the starting thread's
        /// synchronization context, so the combo is filled on the UI thread when the load starts
        /// there.
        /// </summary>
        private void GetOutlookCalendars()
        {
            IsOutlookCalendarsEnabled = false;
            var backgroundWorker = new BackgroundWorker {WorkerReportsProgress = true};
            backgroundWorker.DoWork += delegate (object o, DoWorkEventArgs args)
            {
                var sender = o as BackgroundWorker;
                OutlookInfo.Instance.RefreshInfo();
                args.Result = new List<OutlookCalendar>(OutlookInfo.Instance.Calendars);

                sender.ReportProgress(100);
            };
            backgroundWorker.RunWorkerCompleted += delegate (object o, RunWorkerCompletedEventArgs args)
            {
                Core.Utility.DoSafe(() => InitOutlookCalendarCombo((List<OutlookCalendar>)args.Result));
            };

            backgroundWorker.RunWorkerAsync();
        }

        /// <summary>
        /// The placeholder is appended last. The entry whose id string equals OutlookInfo's default
        /// calendar is marked bold and selected. If none matches, nothing is preselected, but the
        /// combo is still enabled.
        /// </summary>
        private void InitOutlookCalendarCombo(List<OutlookCalendar> calendarsList)
        {
            var outlookCalendars = calendarsList;
            outlookCalendars.Add(new OutlookCalendar
            {
                Name = "Create New One in Default storage".Translate(),
                OutlookCalendarIdString = "",
                IsReadOnly = false,
                FontWeight = ""
            });
            OutlookCalendars = outlookCalendars.Select((x) => new CalendarViewModel<OutlookCalendar>(x)).ToList();

            var defaultCalendarViewModel = OutlookCalendars.FirstOrDefault(x =>
                x.Calendar.OutlookCalendarIdString == OutlookInfo.Instance.DefaultCalendar.OutlookCalendarIdString);
            if (defaultCalendarViewModel != null && defaultCalendarViewModel.Calendar.OutlookCalendarIdString.Equals(OutlookInfo.Instance.DefaultCalendar.OutlookCalendarIdString))
            {
                defaultCalendarViewModel.IsDefault = true;
                defaultCalendarViewModel.FontWeight = "Bold";
                SelectedOutlookCalendar = defaultCalendarViewModel;
            }

            IsOutlookCalendarsEnabled = true;
        }

        /// <summary>
        /// Only calendars of the current account are shown. With none stored, the list is left
        /// unset and disabled and RefreshCalendars is started instead; its completion calls this
        /// method again.
        /// </summary>
        private void GetGoogleCalendars()
        {
            IsGoogleCalendarsEnabled = false;
            var googleCalendars = Settings.Instance.GetGoogleCalendars()
                .Where(x => x.GoogleAccountId == _currentAccount.DbId).ToList();

            if (googleCalendars.Count == 0)
            {
                RefreshCalendars();
                return;
            }

            googleCalendars.Add(new GoogleCalendar
            {
                Name = "Create New Calendar".Translate(),
                GoogleCalendarIdString = "",
                IsReadOnly = false,
                FontWeight = ""
            });
            GoogleCalendars = googleCalendars.Select((x) => new CalendarViewModel<GoogleCalendar>(x)).ToList();

            if (GoogleCalendars.Count > 0)
            {
                // The default Google entry is the one whose name equals the account's user name.
                // It is bolded and selected in the same way as the Outlook default.
                var defaultCalendarViewModel = GoogleCalendars.FirstOrDefault(x => x.Calendar.Name == _currentAccount.UserName);
                if (defaultCalendarViewModel != null && defaultCalendarViewModel.Calendar.Name.Equals(_currentAccount.UserName))
                {
                    defaultCalendarViewModel.IsDefault = true;
                    defaultCalendarViewModel.FontWeight = "Bold";
                    SelectedGoogleCalendar = defaultCalendarViewModel;
                }
            }

            IsGoogleCalendarsEnabled = true;
        }

        /// <summary>
        /// Without a refresh token, the user is only offered reauthorization through the accounts
        /// dialog, and the Google list stays disabled. Otherwise an external agent process fetches
        /// the calendars on a worker thread.
        /// </summary>
        public void RefreshCalendars()
        {
            if (string.IsNullOrEmpty(_currentAccount.RefreshToken))
            {
                var dialog = new YesNoDialog(
                    "Google accounts management".Translate(),
                    string.Format("calendars reauthorize google account".Translate(), _currentAccount.UserName), "");
                dialog.ShowDontShowAgainCheckbox(false);
                var result = dialog.ShowDialog();
                if (result == true)
                {
                    var googleAccountsDialog = new GoogleAccountsDialog(false);
                    googleAccountsDialog.TryShow();
                }

                return;
            }

            // Runs on the worker thread and blocks it until the launcher's completion callback has
            // read this account's calendars from the settings store.
            Func<GoogleAccount, List<GoogleCalendar>> RequestGoogleCalendars = (GoogleAccount lGoogleAccount) =>
            {
                var lSyncObject = new object();
                var lDone = false;
                var lCalendars = new List<GoogleCalendar>();

                // Sets lDone and pulses while holding the lock, so the waiting loop below cannot
                // miss the signal.
                Action processResult = () =>
                {
                    lock (lSyncObject)
                    {
                        lCalendars.AddRange(Settings.Instance.GetAllFromDB<GoogleCalendar>()
                            .Where(x => x.GoogleAccountId == lGoogleAccount.DbId));
                        lDone = true;
                        Monitor.Pulse(lSyncObject);
                    }
                };

                var parameters = new System.Collections.Generic.Dictionary<string, string>
                {
                    {"--google-account", lGoogleAccount.UserName}
                };
                SyncAgentLauncher.RunProcess("get-google-calendars", parameters, () => processResult());

                // Blocks the background thread until processResult has run. The flag covers a
                // pulse that fires before Wait starts.
                lock (lSyncObject)
                {
                    while (!lDone)
                        Monitor.Wait(lSyncObject);
                }

                return lCalendars;
            };

            var backgroundWorker = new BackgroundWorker { WorkerReportsProgress = true };
            backgroundWorker.DoWork += delegate (object o, DoWorkEventArgs args)
            {
                var sender = o as BackgroundWorker;
                args.Result = RequestGoogleCalendars((GoogleAccount)args.Argument);

                sender.ReportProgress(100);
            };

            // Runs on completion. An empty result returns and leaves the Google list disabled.
            // Otherwise it snapshots the stored calendars, reloads the list, and then points each
            // of this account's relations at the stored calendar with the same DbId. It also
            // refreshes each relation's Outlook calendar from OutlookInfo, matching by id string.
            Action<List<GoogleCalendar>> processGoogleCalendars = (List<GoogleCalendar> lCalendars) =>
            {
                if (lCalendars.Count == 0)
                {
                    return;
                }

                var currentGoogleCalendares = Settings.Instance.GetGoogleCalendars()
                    .Where(x => x.GoogleAccountId == _currentAccount.DbId).ToList();

                GetGoogleCalendars();

                foreach (var calendarRelation in Settings.Instance.GetGoogleOutlookCalendarsRelations()
                    .Where(x => x.GoogleCalendar.GoogleAccount.DbId == _currentAccount.DbId))
                {
                    var googleCalendar = currentGoogleCalendares.FirstOrDefault(x => x.DbId == calendarRelation.GoogleCalendar.DbId);
                    var outlookCalendar = OutlookInfo.Instance.Calendars.FirstOrDefault(x => x.OutlookCalendarIdString == calendarRelation.OutlookCalendar.OutlookCalendarIdString);
                    if (googleCalendar != null && !calendarRelation.GoogleCalendar.Equals(googleCalendar))
                    {
                        calendarRelation.GoogleCalendarId = googleCalendar.DbId;
                    }
                    if (outlookCalendar != null)
                    {
                        calendarRelation.OutlookCalendar.Update(outlookCalendar);
                    }
                }
            };

            backgroundWorker.RunWorkerCompleted += delegate (object o, RunWorkerCompletedEventArgs args)
            {
                Core.Utility.DoSafe(() => processGoogleCalendars((List<GoogleCalendar>)args.Result));
            };

            // The account is passed as the worker argument, and DoWork casts it back.
            backgroundWorker.RunWorkerAsync(_currentAccount);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// The window closes on every path: after a cancelled name dialog, after a duplicate, and
        /// before a deferred Google-calendar relation is added.
        /// </summary>
        public void AddRelationAndClose()
        {
            AddRelation();
            _parentWindow.Close();
        }

        public void Close()
        {
            _parentWindow.Close();
        }

        #endregion

        #region Private fields

        /// <summary>
        /// Set only in the constructor; closed by Close, AddRelationAndClose and the duplicate path
        /// of AddNewRelation.
        /// </summary>
        private Window _parentWindow;
        private readonly Action _callBackAction;

        /// <summary>
        /// Every Google lookup filters by its DbId, and its RefreshToken decides whether
        /// RefreshCalendars can fetch.
        /// </summary>
        private GoogleAccount _currentAccount;

        #endregion

        #region Calendars Properties

        private CalendarViewModel<OutlookCalendar> _selectedOutlookCalendar;
        private CalendarViewModel<GoogleCalendar> _selectedGoogleCalendar;
        private SolidColorBrush _statusTextColor;
        /// <summary>
        /// Overwritten by the StatusText getter on every read.
        /// </summary>
        private string _statusText;
        private List<CalendarViewModel<OutlookCalendar>> _outlookCalendars;
        private List<CalendarViewModel<GoogleCalendar>> _googleCalendars;
        private bool _isOutlookCalendarsEnabled;
        private bool _isGoogleCalendarsEnabled;
        #endregion
    }
}
