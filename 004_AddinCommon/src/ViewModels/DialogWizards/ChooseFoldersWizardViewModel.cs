/*
 * Pairs one Outlook calendar folder (step 1) with one Google calendar of the current account (step
 * 2) and saves the pair as an enabled relation in the settings database. AddRelation takes the
 * single selected item from each list. If either item has no id yet, it first creates that Outlook
 * folder or Google calendar, then passes the pair to AddNewRelation, which refuses duplicates.
 * Google calendar creation and refresh go through SyncManager with callbacks, so a relation may be
 * added later through the UI dispatcher. The constructor sets per-step labels and a StepChanged
 * handler that switches button text, title and button visibility.
 */
using System;
using System.Linq;
using Addin.Common.Configuration;
using Addin.Common.DialogsWPF;
using Addin.Common.Managers;
using Addin.Common.ViewModels.ChooseFolder;
using DBWrapper.Utilities;
using RalneLia.Communication;
using RalneLia.Factories.Outlook;
using Shared;
using Shared.Constants;
using Shared.Core;
using Shared.Extensions;
using SqliteProcessing.DbObjects;
using Settings = Addin.Common.Configuration.Settings;

namespace Addin.Common.ViewModels.DialogWizards
{
    public class ChooseFoldersWizardViewModel : ChooseFoldersWizardBaseViewModel
    {
        /// <summary>
        /// Duplicates are found by comparing the database ids of both calendars against the stored
        /// relations. Display names are copied into the relation so it can be listed without
        /// loading either calendar.
        /// </summary>
        private void AddNewRelation(GoogleCalendar googleCalendar, OutlookCalendar outlookCalendar,
            CalendarSyncSource syncSource, bool closeWizard = false)
        {
            if (Settings.Instance.GetGoogleOutlookCalendarsRelations(false)
                    .Any(x => x.GoogleCalendarId == googleCalendar.DbId && x.OutlookCalendarId == outlookCalendar.DbId))
            {
                // After a duplicate, nothing is inserted and no added event fires, but the wizard
                // can still close below.
                ShowError("relation already exists".Translate());
            }
            else
            {
                var googleOutlookCalendarRelation = new GoogleOutlookCalendarRelation
                {
                    GoogleCalendarId = googleCalendar.DbId,
                    IsEnabled = true,
                    MergeDirection = syncSource,
                    OutlookCalendarId = outlookCalendar.DbId,
                    LeftItemDisplayName = googleCalendar.DisplayName,
                    RightItemDisplayName = outlookCalendar.DisplayName,
                    GoogleAccountId = googleCalendar.GoogleAccountId
                };

                Settings.Instance.InsertIntoDB(googleOutlookCalendarRelation);

                // refresh collection
                FireOnRelationAdded();
            }

            // Only the deferred path through the Google creation callback passes true. The wizard
            // then closes here, even after a duplicate error.
            if (closeWizard)
            {
                SetDialogResultAndClose(true);    
            }
        }

        /// <summary>
        /// closeDialog starts as true and stays true on every path but one. That path is a new
        /// Google calendar: the caller must keep the dialog open, and the creation callback closes
        /// it later. With no selection, or a failed Outlook folder creation, the caller still
        /// closes the dialog.
        /// </summary>
        protected override void AddRelation(out bool closeDialog)
        {
            closeDialog = true;
            if (ListViewItems.SelectedCount == 1 && ListViewItemsStep2.SelectedCount == 1)
            {
                // Step 2 lists Google calendars and step 1 lists Outlook folders.
                var googleItem = ListViewItemsStep2.AllItemsAsList.FirstOrDefault(x => x.IsSelected);
                var outlookItem = ListViewItems.AllItemsAsList.FirstOrDefault(x => x.IsSelected);

                if (googleItem != null && outlookItem != null)
                {
                    var googleCalendar = (GoogleCalendar) googleItem.FolderObject;
                    var outlook = (OutlookFolderInfo) outlookItem.FolderObject;
                    // An empty FolderId marks an Outlook folder that was only named in the wizard
                    // and not yet created. It is created now so that a real folder id is stored.
                    if (string.IsNullOrEmpty(outlook.FolderId))
                    {
                        var outlookFolder = OutlookFactory.CreateCalendarFolder(null, outlook.FolderName);
                        if (outlookFolder != null)
                        {
                            outlook.IsReadOnly = false;
                            // These fields are filled in before
                            // UpdateOrCreateOutlookCalendarFolder so that the stored record is
                            // writable and carries the new id.
                            outlook.Name = outlook.FolderName;
                            outlook.FolderId = outlookFolder.FolderId;
                        }
                        else
                        {
                            // Returning here adds no relation and leaves closeDialog true.
                            var errorMessage = "сant create folder".Translate() + " \"" + outlook.FolderName + "\"";
                            ErrorDialog.ShowError(errorMessage, true);
                            return;
                        }
                    }

                    // The returned database object supplies the DbId used by the relation and by
                    // the merge direction.
                    var outlookCalendar = Settings.Instance.UpdateOrCreateOutlookCalendarFolder(outlook);
                    var syncSource = GoogleOutlookRelationUtilities.GetMergeDirection(googleCalendar, outlookCalendar);

                    var currentGoogleAccount = _currentAccount;
                    // An empty Google id means the calendar only exists as a name typed in the
                    // wizard, so it must be created through SyncManager first.
                    if (string.IsNullOrEmpty(googleCalendar.GoogleCalendarIdString))
                    {
                        closeDialog = false;
                        var newGoogleCalendarName = googleCalendar.Name;
                        // Runs after creation. It finds the new calendar by name and account id.
                        // If none matches, no relation is added and the wizard stays open.
                        Action afterCreateGoogleCalendarWizard = () =>
                            {
                                // find this new google calendar
                                var newGoogleCalendar = Settings.Instance.GetAllFromDB<GoogleCalendar>().FirstOrDefault(
                                    x =>
                                    x.Name == newGoogleCalendarName && x.GoogleAccountId == _currentAccount.DbId);
                                if (newGoogleCalendar != null)
                                {
                                    googleCalendar = newGoogleCalendar;
                                    // AddNewRelation shows dialogs and closes the wizard, so it is
                                    // marshalled onto the UI dispatcher.
                                    _uiDispatcher.Invoke(
                                        (Action)
                                        (() => AddNewRelation(googleCalendar, outlookCalendar, syncSource, true)));
                                }
                            };

                        SyncManager.Instance.CreateGoogleCalendar(currentGoogleAccount, newGoogleCalendarName,
                                                                  afterCreateGoogleCalendarWizard, false);
                    }
                    else
                    {
                        AddNewRelation(googleCalendar, outlookCalendar, syncSource, false);
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds step 2 from the database and keeps only calendars of the current account.
        /// CleanUpDuplicates drops repeated entries before they reach the list.
        /// </summary>
        protected override void ReadStep2CollectionFromDb()
        {
            // clean collections
            ListViewItemsStep2.Clear();

            // get all google calendars from DB
            var googleCalendarList = GoogleCalendar.CleanUpDuplicates(Settings.Instance.GetGoogleCalendars()
                                      .Where(gc => gc.GoogleAccountId == _currentAccount.DbId)
                                      .Select(gc => gc));

            // all items to tree view
            foreach (dynamic googleFolder in googleCalendarList)
            {
                // The loop variable is dynamic, so the FolderViewModel constructor overload is
                // chosen at run time.
                ListViewItemsStep2.Add(new FolderViewModel(googleFolder));
            }
            base.ReadStep2CollectionFromDb();
        }

        /// <summary>
        /// Without a refresh token, calendars cannot be updated. The user is offered the account
        /// manager instead, and afterRefreshInDbAction is not called on that path.
        /// </summary>
        protected override void RefreshStep2CollectionInDb(Action afterRefreshInDbAction = null)
        {
            // check refresh token exists
            if (string.IsNullOrEmpty(_currentAccount.RefreshToken))
            {
                // ask user to refresh account
                var refreshAccountDlg = new YesNoDialog("Google accounts management".Translate(),
                    string.Format("calendars reauthorize google account".Translate(), _currentAccount.UserName));
                refreshAccountDlg.ShowDontShowAgainCheckbox(false);
                bool? dialogResult = refreshAccountDlg.ShowDialog();

                if (dialogResult == true)
                {
                    // open account manager
                    var dlgMgr = new GoogleAccountsDialog(false);
                    dlgMgr.TryShow();
                }
            }
            else
            {
                // The caller's action runs first, then FireOnDbRefreshed notifies listeners.
                Action afterUpdatingCalendars = () => {
                                                          if (afterRefreshInDbAction != null)
                                                              afterRefreshInDbAction();
                                                          FireOnDbRefreshed();
                };
                SyncManager.Instance.UpdateGoogleCalendars(_currentAccount, afterUpdatingCalendars);
            }
        }

        protected override string GetDialogTitle()
        {
            // The title is built once and cached in _wizardDialogTitle.
            if (string.IsNullOrEmpty(_wizardDialogTitle))
                _wizardDialogTitle = "choose-calendar-folder".Translate("Outlook Calendars");

            return _wizardDialogTitle;
        }
        
        /// <summary>
        /// A blank or cancelled name returns at once without calling callback.
        /// </summary>
        protected override void CreateStep2NewItemAsync(Action<object> callback)
        {
            var newCalendarName = AskForNewName("new google calendar".Translate(),
                                                "Enter Google calendar name".Translate());

            if (string.IsNullOrWhiteSpace(newCalendarName))
                return;
            Action afterCreation = () =>
                {
                    // Looks up the new calendar by its name and account columns. If nothing is
                    // found, callback is not called.
                    var calendar = Settings.Instance.DBWrapper.GetObjects<GoogleCalendar>(null,
                            new System.Collections.Generic.Dictionary<string, object>
                            {
                                { "name", newCalendarName },
                                 { "google_account_id", _currentAccount.DbId },
                            },
                    false).FirstOrDefault();

                    if (calendar != null) 
                        callback(calendar);

                };
            SyncManager.Instance.CreateGoogleCalendar(_currentAccount, newCalendarName, afterCreation, false);
        }

        protected override void UpdateNewFolderInDb(OutlookFolderInfo outlookFolderInfo)
        {
            Settings.Instance.UpdateOrCreateOutlookCalendarFolder(outlookFolderInfo);
        }

        public ChooseFoldersWizardViewModel(GoogleAccount currentAccount) : base(currentAccount)
        {
            // Configures the base wizard for appointment (calendar) items.
            Init(true, false, true, Microsoft.Office.Interop.Outlook.OlItemType.olAppointmentItem);
            
            NewItemBtnLabel = "new outlook calendar".Translate();

            // Indexes 1 and 2 are wizard step numbers, and step 1 is shown first.
            _stepsLabelText[1] = "please-select-outlook-calendar".Translate();
            _stepsLabelText[2] = "please-select-google-calendar".Translate();
            LabelText = _stepsLabelText[1];
            
            _newFolderDialogTitle = "Enter Outlook calendar name".Translate();
            _newFolderDialogDefaultText = "new outlook calendar".Translate();

            // Keeps the new-item label and the title in step with the current step.
            StepChanged += (s, e) =>
            {
                if(WizardStep == 1)
                {
                    NewItemBtnLabel = "new outlook calendar".Translate();
                    TitleUpdate("choose-calendar-folder".Translate("Outlook Calendars"));
                }
                else if (WizardStep == 2)
                {
                    NewItemBtnLabel = "new google calendar".Translate();
                    TitleUpdate("choose-google-calendar".Translate("Google Calendars"));
                    // These buttons are made visible on step 2 and are not hidden again when going
                    // back to step 1.
                    RefreshButtonVisibility = System.Windows.Visibility.Visible;
                    NewItemButtonVisibility = System.Windows.Visibility.Visible;
                }
            };
        }
    }
}
