/*
 * Builds the calendar-sync window's list of account groups: one group per stored Google account,
 * each filled with item view models for the calendar relations whose Google account user name
 * matches. Relations are read with broken rules included and grouped by user name, so each
 * account's relations are found with a single dictionary lookup. Every group and item gets a
 * callback that sets the modified flag. Each item's OnRefreshDb event is wired to its group's
 * UpdateRelationsList, so the group can rebuild itself. UpdateAccountsList rebuilds the whole list
 * and raises the Accounts change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Addin.Common.Configuration;
using Addin.Common.Managers;
using System.Windows.Input;
using System.Runtime.ExceptionServices;
using Shared.Constants;
using SqliteProcessing.DbObjects;
using System.Windows;
using DBWrapper.Interfaces;
using Shared.Extensions;
using DBWrapper;
using System.Windows.Threading;
using Addin.Common;

namespace Addin.Common.ViewModels
{
	public class CalendarSyncViewModel : BaseSyncViewModel
	{
		/// <summary>
		/// Set to true by the modified callbacks handed to each group and item.
		/// </summary>
		private bool _itemsModifiedFlag = false;
		/// <summary>
		/// True when no Google account existed at construction; each later UpdateAccountsList then
		/// shows the free-version cue.
		/// </summary>
		private bool fFirstAccountAdded = false;

		#region Private Methods

		private void LoadAccountsList()
		{
			Accounts = new List<ISyncRelationGroupViewModel>();
			var googleAccounts = Addin.Common.Configuration.Settings.Instance.GetGoogleAccounts();

			// GroupBy yields distinct keys, so ToDictionary cannot hit a duplicate user name;
			// every relation must carry a GoogleAccount for the key to be read.
			var relationsList = Addin.Common.Configuration.Settings.Instance.GetGoogleOutlookCalendarsRelations(loadBrokenRules: true).GroupBy(x =>
			 {
				 return x.GoogleAccount.UserName;
			 }).ToDictionary(group => group.Key, group => group.ToList());

			foreach (var googleAccount in googleAccounts)
			{
				var googleAccountGroup = new SyncCalendarRelationGroupViewModel(googleAccount,
						modifiedAction: () =>
						{
							_itemsModifiedFlag = true;
						});

				// An account without relations is still added, with an empty AccountItems list.
				if (relationsList.ContainsKey(googleAccount.UserName))
				{
					foreach (var googleRelation in relationsList[googleAccount.UserName])
					{
						var item = new SyncCalendarRelationItemViewModel(googleRelation, googleAccountGroup,
							modifiedAction: () =>
							{
								_itemsModifiedFlag = true;
							}, googleAccountId: googleAccount.DbId);

						// Lets an item ask its group to reload all of that account's relations
						// from settings.
						item.OnRefreshDb += googleAccountGroup.UpdateRelationsList;

						googleAccountGroup.AccountItems.Add(item);
					}
				}

				Accounts.Add(googleAccountGroup);
			}
		}


		protected override void UpdateAccountsList()
		{
			LoadAccountsList();
			NotifyProperty("Accounts");

			if (fFirstAccountAdded)
			{
				AddinActionsManager.Instance.ShowFreeVersionWarningCue(true, ParentWindow, () => { Close(); });
			}
		}


		#endregion Private Methods

		#region Properties

		#region Functions

		public override void Close()
		{
			ParentWindow.Close();
		}


		public void Closing()
		{

		}

		#endregion Functions

		#endregion Properties


		public CalendarSyncViewModel(Window parent, Action actnPostUpdate = null)
		{
			ParentWindow = parent;

			this._actnPostUpdate = actnPostUpdate;

			LoadAccountsList();
			// Evaluated after LoadAccountsList by reading the account list again. For example,
			// with zero accounts at open the flag becomes true, so a later UpdateAccountsList
			// shows the warning cue, whose callback closes the window.
			fFirstAccountAdded = Addin.Common.Configuration.Settings.Instance.GetGoogleAccounts().Count == 0;
		}

	}

}
