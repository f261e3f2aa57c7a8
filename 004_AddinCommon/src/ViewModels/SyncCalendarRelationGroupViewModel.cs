/*
 * Groups one Google account's calendar relations for display and rebuilds the group from settings
 * on demand. UpdateRelationsList handles each item's OnRefreshDb and the folder wizard's refresh
 * and relation-added events. Any of these triggers a full reload of the matching relations,
 * followed by the modified callback. AddRelation opens the folder wizard for the account with the
 * calendar item type.
 */
using Addin.Common.Configuration;
using Addin.Common.DialogsWPF;
using Shared.Extensions;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using SqliteProcessing.DbObjects;
using Shared.Constants;
using Addin.Common.Managers;

namespace Addin.Common.ViewModels
{
	public class SyncCalendarRelationGroupViewModel : ViewModelBase, ISyncRelationGroupViewModel
	{
		/// <summary>
		/// Captured in the constructor, so the group must be created on the UI thread for reloads
		/// to run there.
		/// </summary>
		protected Dispatcher _uiDispatcher;
		private GoogleAccount _googleAccount;

		private Action _modifiedAction;

		public long Id { get; set; }
		public string Title { get; set; }
		public ObservableCollection<SyncRelationItemViewModel> AccountItems { get; set; }

		public void UpdateRelationsList(object sender, EventArgs e)
		{
			// Invoke runs synchronously on the captured dispatcher, so handlers raised from other
			// threads can still modify the observable collection.
			_uiDispatcher.Invoke(new Action(() => {

				AccountItems.Clear();

				// Relations are matched by user name, not database id. Broken rules are included
				// so relations with missing calendars still appear.
				foreach (var googleRelation in Addin.Common.Configuration.Settings.Instance.GetGoogleOutlookCalendarsRelations(loadBrokenRules: true).Where(x => x.GoogleAccount.UserName == _googleAccount.UserName).ToList())
				{
					var item = new SyncCalendarRelationItemViewModel(googleRelation, this,
						modifiedAction: _modifiedAction, googleAccountId: _googleAccount.DbId);

					// Each rebuilt item is wired back to this method, so its refresh events keep
					// reloading the group.
					item.OnRefreshDb += UpdateRelationsList;
					

					AccountItems.Add(item);
				}

				// Raised after every reload, so any refresh counts as a modification for the
				// owning window.
				if (_modifiedAction != null)
					_modifiedAction();

			}));
		}

		public void AddRelation()
		{
			DoSafe(() =>
			{
				var frmChooseFolders = new ChooseFoldersWizardDialog(_googleAccount, EnumItemType.Calendar);

				frmChooseFolders.ChooseFoldersWizardBaseViewModel.OnDbRefreshed += UpdateRelationsList;
				frmChooseFolders.ChooseFoldersWizardBaseViewModel.OnRelationAdded += UpdateRelationsList;

				frmChooseFolders.ShowDialog();
			});
		}


		public SyncCalendarRelationGroupViewModel(GoogleAccount googleAccount, Action modifiedAction)
		{
			_uiDispatcher = Dispatcher.CurrentDispatcher;
			this._googleAccount = googleAccount;
			this._modifiedAction = modifiedAction;

			Id = googleAccount.DbId;
			Title = googleAccount.UserName;
			AccountItems = new ObservableCollection<SyncRelationItemViewModel>();
		}





	}
}
