/*
 * Builds the per-account groups for the task sync window. LoadAccountsList reads all accounts and
 * all task relations, groups the relations by account UserName, and creates one group per account.
 * Each group is filled with row view models wired to rebuild that group. Every group and row
 * shares one action that sets _itemsModifiedFlag. UpdateAccountsList replaces the list and
 * notifies bindings. If there were no accounts when the window was created, it also shows the
 * free-version warning cue, whose callback closes the window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using SqliteProcessing.DbObjects;
using Addin.Common.Configuration;
using Addin.Common.Managers;
using Shared.Constants;
using Resources = Shared.Constants.Constants.Resources;
using Settings = Addin.Common.Configuration.Settings;
namespace Addin.Common.ViewModels
{
    public class TasksSyncViewModel : BaseSyncViewModel
    {
        /// <summary>
        /// Set through the shared action whenever a group or row reports a change; it is not read
        /// in this class.
        /// </summary>
        private bool _itemsModifiedFlag;

        private bool fFirstAccountAdded;

        private void LoadAccountsList()
        {
            Accounts = new List<ISyncRelationGroupViewModel>();
            var googleAccounts = Settings.Instance.GetGoogleAccounts();
            // Keys are usernames; a relation whose username matches no account is never shown.
            var relations =
                Settings.Instance.GetGoogleOutlookTasksRelations(true)
                    .GroupBy(x => x.GoogleAccount.UserName)
                    .ToDictionary(group => group.Key, group => group.ToList());

            Action modifyItemAction = () => { _itemsModifiedFlag = true; };

            foreach (var googleAccount in googleAccounts)
            {
                var accountItem = new SyncTasksRelationGroupViewModel(googleAccount, modifyItemAction);
                // Accounts with no relations still get a group with an empty list.
                if (relations.ContainsKey(googleAccount.UserName))
                {
                    foreach (var relation in relations[googleAccount.UserName])
                    {
                        var relationVm = new SyncTaskRelationItemViewModel(relation, accountItem, modifyItemAction, googleAccount.DbId);
                        relationVm.OnRefreshDb += accountItem.UpdateRelationsList;
                        accountItem.AccountItems.Add(relationVm);
                    }
                }
                Accounts.Add(accountItem);
            }
        }
        
        protected override void UpdateAccountsList()
        {
            LoadAccountsList();
            // The list object is replaced, not modified, so a change notification is needed for
            // the view to see it.
            NotifyProperty("Accounts");

            // This value is set only in the constructor, so every update after opening with zero
            // accounts shows the cue.
            if (fFirstAccountAdded)
            {
                AddinActionsManager.Instance.ShowFreeVersionWarningCue(true, ParentWindow, () =>
                {
                    Close();
                });
            }
        }

        public override void Close()
        {
            // Closes the window directly and does not raise the base OnClose event.
            ParentWindow.Close();
        }

        public void Closing()
        {

        }

        public TasksSyncViewModel(Window parent, Action actnPostUpdate = null)
        {
            ParentWindow = parent;
            _actnPostUpdate = actnPostUpdate;
            LoadAccountsList();
            // Computed after the list is loaded, with a second call to GetGoogleAccounts.
            fFirstAccountAdded = Settings.Instance.GetGoogleAccounts().Count == 0;
        }
    }
}
