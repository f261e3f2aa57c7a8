/*
 * Builds the contacts sync dialog's list of Google accounts, each grouped with its Outlook contact
 * relations, and limits what an unlicensed user can enable. The constructor reads the license
 * flag, loads the list, and then records whether any accounts existed yet. While loading without a
 * license, every relation except the first enabled one is switched off, and check handlers are
 * wired to each group. Checking or adding a relation then goes through UpdateIsChecked, which
 * under a free license unchecks every other relation in every account. UpdateAccountsList rebuilds
 * the list and shows the free-version cue when the dialog opened with no accounts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SqliteProcessing.DbObjects;
using System.Windows.Input;
using Addin.Common.Configuration;
using Addin.Common.Core;
using Addin.Common.Managers;
using Shared.Extensions;
using System.Windows;
using Settings = Addin.Common.Configuration.Settings;

namespace Addin.Common.ViewModels
{
	public class ContactsSyncViewModel : BaseSyncViewModel
	{
		private bool _isLicensed;
		private bool fFirstAccountAdded;

		#region Event handlers
		/// <summary>
		/// Updates IsChecked property
		/// </summary>
		/// <param name="changedAccountItem"></param>
		private void UpdateIsChecked(SyncRelationItemViewModel changedAccountItem)
		{
			// Only a relation that has just become checked clears the others, and only under a
			// free license; unchecking changes nothing else.
			if (Settings.Instance.IsFreeLicense && changedAccountItem.IsChecked)
			{
				foreach (ISyncRelationGroupViewModel syncRelationGroupViewModel in this.Accounts)
				{
					// The Id comparison keeps the changed item itself checked while every other
					// item, across all account groups, is unchecked.
					foreach (SyncRelationItemViewModel relationItemViewModel in syncRelationGroupViewModel.AccountItems.Where(relation => relation.Id != changedAccountItem.Id))
						relationItemViewModel.IsChecked = false;
				}
			}

			// The cue is requested on every call, whatever the check state, and its callback
			// closes the dialog.
			AddinActionsManager.Instance.ShowFreeVersionWarningCue(false, ParentWindow, () => Close());
		}

		#endregion

		#region Private methods
		/// <summary>
		/// Loads accounts list to display in UI
		/// </summary>
		private void LoadAccountsList()
		{
			// A new list replaces the old one, so callers must raise the Accounts notification
			// afterwards, as UpdateAccountsList does.
			Accounts = new List<ISyncRelationGroupViewModel>();

			List<GoogleAccount> accounts = Settings.Instance.GetGoogleAccounts();
			var relations = Settings.Instance.GetGoogleOutlookContactsRelations(true);
			Dictionary<string, List<GoogleOutlookContactRelation>> relationsByAccountDictionary;
			// GroupBy yields distinct user names, so ToDictionary cannot hit a duplicate key;
			// accounts with no relations get no entry.
			relationsByAccountDictionary = relations.GroupBy(x => x.GoogleAccount.UserName).ToDictionary(group => group.Key, group => group.ToList());

            if (!_isLicensed)
            {
				if (relations.Count(x => x.IsEnabled) > 0)
				{
					// The DbId is captured before the loop because afterwards no relation is
					// enabled. Example: DbIds 5 (off), 7 (on), 9 (on) leave only 7 enabled.
					long firstEnabledId = relations.First(x => x.IsEnabled).DbId;
					foreach (GoogleOutlookContactRelation relation in relations)
					{
                        // Group and picture sync are cleared for every relation, including the one
                        // re-enabled below.
                        relation.IsEnabled = false;
                        relation.IsGroupSync = false;
                        relation.IsPictureSync = false;
					}

					// allow only the first enabled relation
					relations.First(x => x.DbId == firstEnabledId).IsEnabled = true;
				}
            }

			foreach (GoogleAccount account in accounts)
			{
                SyncContactRelationGroupViewModel syncRelationListDetailsViewModel = new SyncContactRelationGroupViewModel(account);

				// add group items
				if (relationsByAccountDictionary.ContainsKey(account.UserName))
				{
					foreach (GoogleOutlookContactRelation relation in relationsByAccountDictionary[account.UserName])
					{
						SyncContactRelationItemViewModel currentRelation = new SyncContactRelationItemViewModel(relation, syncRelationListDetailsViewModel, account.DbId);
						// Lets the group refresh its display name when this relation reports a
						// database refresh.
						currentRelation.OnRefreshDb += syncRelationListDetailsViewModel.UpdateRelationsLeftDisplayName;
						syncRelationListDetailsViewModel.AccountItems.Add(currentRelation);
					}
				}

                // if not licensed - add event handlers
                if (!_isLicensed)
                {
                    // Handlers are attached only when unlicensed, so licensed users can check any
                    // number of relations.
                    AddEventHandlers(syncRelationListDetailsViewModel);
                }

                Accounts.Add(syncRelationListDetailsViewModel);
			}
		}

        protected override void UpdateAccountsList()
		{
			LoadAccountsList();
			NotifyProperty("Accounts");

			if (fFirstAccountAdded)
			{
				AddinActionsManager.Instance.ShowFreeVersionWarningCue(true, ParentWindow, () => Close());
			}
		}
		#endregion

		#region Public methods
		/// <summary>
		/// Closes the dialog
		/// </summary>
		public override void Close()
		{ 
			ParentWindow.Close();
		}
		#endregion


        public void OnAccountItemCheckedChangedHandler(object sender, EventArgs e)
        {
            SyncRelationItemViewModel changedAccountItem = (SyncRelationItemViewModel)sender;

            UpdateIsChecked(changedAccountItem);
        }

        public void OnRelationAddedHandler(object sender, RelationAddedEventArgs e)
        {
            SyncRelationItemViewModel changedAccountItem = e.SyncRelationItemViewModel;

            // Relations added after loading are not covered by AddEventHandlers, so they are
            // subscribed here.
            changedAccountItem.RelationChecked += OnAccountItemCheckedChangedHandler;

            UpdateIsChecked(changedAccountItem);
        }

        public void AddEventHandlers(SyncContactRelationGroupViewModel syncContactRelationGroupViewModel)
        {
            foreach (SyncRelationItemViewModel relationsItemViewModel in syncContactRelationGroupViewModel.AccountItems)
            {
                relationsItemViewModel.RelationChecked += OnAccountItemCheckedChangedHandler;
            }
            syncContactRelationGroupViewModel.RelationAdded += OnRelationAddedHandler;
        }

        /// <summary>
        /// Does nothing, but must be added
        /// </summary>
        public void Closing()
        {
        }

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="ContactsSyncViewModel"/> class.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <param name="actnPostUpdate">The action to perform once the update is made</param>
		public ContactsSyncViewModel(Window parent, Action actnPostUpdate = null)
		{
			ParentWindow = parent;
			_actnPostUpdate = actnPostUpdate;

			_isLicensed = Settings.Instance.IsLicensed;

			LoadAccountsList();

			// This runs after the first load and reads settings again: it is true when no Google
			// account existed as the dialog opened.
			fFirstAccountAdded = Settings.Instance.GetGoogleAccounts().Count == 0;
		}
		#endregion
	}
}
