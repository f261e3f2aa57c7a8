/*
 * Drives a two-step wizard in which step one lists the Google accounts from settings, sorted by
 * header, and step two lists the calendars stored in the database for the selected account. A
 * refresh asks SyncManager to update that account's calendars. If the account has no refresh
 * token, it instead asks the user whether to open the accounts dialog. When an account's calendar
 * list reads back empty, the account is flagged once in a per-instance dictionary and the base
 * auto-refresh flag is set. Adding a relation only closes the dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Addin.Common.DialogsWPF;
using Addin.Common.ViewModels.ChooseFolder;
using DBWrapper.Interfaces;
using SqliteProcessing.DbObjects;
using Addin.Common.Configuration;
using RalneLia.Communication;
using Shared.Extensions;
using Settings = Addin.Common.Configuration.Settings;

namespace Addin.Common.ViewModels.DialogWizards
{
    internal class ChooseGoogleCalendarWizardViewModel : ChooseFoldersWizardBaseViewModel
    {
        /// <summary>
        /// Keyed by account DbId; a true entry means an automatic refresh was already requested for
        /// that account during this wizard's lifetime.
        /// </summary>
        private readonly Dictionary<long, bool> _refreshedInDbAccounts;

        protected override void RefreshStep2CollectionInDb(Action afterRefreshInDbAction = null)
        {
            // Only the first selected step-one item is used; the constructor sets the wizard to
            // single-select.
            var accountsFolder = ListViewItems.FirstOrDefault(x => x.IsSelected);

            if (accountsFolder != null && accountsFolder.FolderObject is GoogleAccount)
            {
                GoogleAccount googleAccount = (GoogleAccount)accountsFolder.FolderObject;
                // Without a refresh token no update is started, so afterRefreshInDbAction is not
                // invoked on this path.
                if (string.IsNullOrEmpty(googleAccount.RefreshToken))
                {
                    var yesNoDialog = new YesNoDialog(
                        "Google accounts management".Translate(),
                        string.Format("calendars reauthorize google account".Translate(), googleAccount.UserName)
                    );
                    yesNoDialog.ShowDontShowAgainCheckbox(false);

                    bool? result = yesNoDialog.ShowDialog();
                    // Only an explicit Yes opens the accounts dialog; No or closing the dialog
                    // (null) does nothing.
                    if (result == true)
                    {
                        var googleAccountsDialog = new GoogleAccountsDialog();
                        googleAccountsDialog.TryShow();
                    }
                }
                else
                {
                    SyncManager.Instance.UpdateGoogleCalendars(googleAccount, afterRefreshInDbAction);
                }
            }          
        }

        protected override void ReadStep2CollectionFromDb()
        {
            // Cleared before the selection check, so step two ends up empty when no account is
            // selected.
            ListViewItemsStep2.Clear();

            var accountsFolder = ListViewItems.FirstOrDefault(x => x.IsSelected);

            if (accountsFolder != null && accountsFolder.FolderObject is GoogleAccount)
            {
                GoogleAccount googleAccount = (GoogleAccount)accountsFolder.FolderObject;

                foreach (var calendar in GoogleCalendar.GetCalendarsForAccount(Settings.Instance.DBWrapper, googleAccount.DbId))
                {
                    ListViewItemsStep2.Add(new FolderViewModel(calendar));   
                }

                // The base method runs after this account's calendars have been added.
                base.ReadStep2CollectionFromDb();

                if (ListViewItemsStep2.Count == 0)
                {
                    // Example: the first empty read for account 5 stores [5]=true and sets the
                    // flag; later empty reads for account 5 leave the flag untouched.
                    if (!_refreshedInDbAccounts.ContainsKey(googleAccount.DbId) || !_refreshedInDbAccounts[googleAccount.DbId])
                    {
                        _refreshedInDbAccounts[googleAccount.DbId] = true;
                        _autoRefreshGoogleCollection = true;
                    }
                }
            }
        }

        protected override void AddRelation(out bool closeDialog)
        {
            // Nothing is written here; the wizard just signals that the dialog should close.
            closeDialog = true;
        }

        protected override string GetDialogTitle()
        {
            return "calendars-to-sync".Translate();
        }

        public ChooseGoogleCalendarWizardViewModel(GoogleAccount currentAccount): base(currentAccount)
        {
            _getItemsTreeAction = () =>
            {
                ListViewItems.Clear();
                foreach (GoogleAccount googleAccount in Settings.Instance.GetGoogleAccounts())
                {
                    ListViewItems.Add(new FolderViewModel(googleAccount));
                }
                ListViewItems.Sort(x => x.Header, true);
            };
            _secondCollectionDependsFromFirst = true;
            _refreshedInDbAccounts = new Dictionary<long, bool>();
            // The dictionary is created before Init is called.
            Init(allowCreateNewFolder: true, isMultiSelect: false, showReadOnly: false);

            _newItemButtonVisibility = Visibility.Hidden;

            // Step labels are indexed from 1, and the label starts on step one.
            _stepsLabelText[1] = "choose-google-account".Translate();
            _stepsLabelText[2] = "please-select-google-calendar".Translate();
            LabelText = _stepsLabelText[1];

            // Replaces any existing steps with two entries, both showing the Google image.
            StepsViewerViewModel.Clear();
            StepsViewerViewModel.StepsList.Add(new StepsViewerStepViewModel(StepsViewerStepViewModel.ImageType.Google));
            StepsViewerViewModel.StepsList.Add(new StepsViewerStepViewModel(StepsViewerStepViewModel.ImageType.Google));
        }

    }
}
