/*
 * Lets the user pick one calendar of a Google account from a list loaded from the local database.
 * On load, the database is read first. If it holds no calendars for the account, SyncManager is
 * asked to update them and the list is read again afterwards. Updating needs the account's refresh
 * token; without it the user is only offered the accounts dialog. New calendars are created
 * through SyncManager, then looked up in the database and selected.
 */
using System;
using System.Linq;
using System.Windows;
using Addin.Common.Configuration;
using Addin.Common.DialogsWPF;
using Addin.Common.ViewModels.DialogWizards;
using RalneLia.Communication;
using Shared.Extensions;
using SqliteProcessing.DbObjects;
using Settings = Addin.Common.Configuration.Settings;

namespace Addin.Common.ViewModels.ChooseFolder
{
	public class ChooseGoogleCalendarViewModel : ChooseFoldersBaseViewModel
	{
		/// <summary>
		/// Account whose calendars are listed; when null the list stays empty and no update is
		/// attempted.
		/// </summary>
		public GoogleAccount _currentAccount;

		public string OkBtnText
		{
			get
			{
				return "ok".Translate();
			}
		}

		public Visibility BackBtnVisibility
		{
			get
			{
				return Visibility.Collapsed;
			}
		}

		public StepsViewerViewModel StepsViewerViewModel { get; set; }

		public string LabelText
		{
			get { return "please-select-google-calendar".Translate(); }
		}

		public string NewItemBtnLabel
		{
			get { return "new-google-calendar".Translate(); }
		}

		public Visibility NewItemButtonVisibility
		{
			get
			{
				return Visibility.Visible;
			}
		}

		public FoldersTreeCollection DispalyedListViewItems
		{
			get
			{
				return ListViewItems;
			}
		}

		protected override string GetDialogTitle()
		{
			return "choose-google-calendar".Translate();
		}

		private void ReadCalendarsCollectionFromDb()
		{
			// Cleared before the null check, so a missing account shows an empty list rather than
			// old entries.
			ListViewItems.Clear();
			if (_currentAccount == null)
				return;
			foreach (GoogleCalendar googleCalendar in GoogleCalendar.GetCalendarsForAccount(Settings.Instance.DBWrapper, _currentAccount.DbId))
			{
				ListViewItems.Add(new FolderViewModel(googleCalendar));
			}
			// Names pass through UpdateReadOnlyItemName once all items are added, and sorting by
			// Header comes last.
			foreach (FolderViewModel folderViewModel in ListViewItems.AllItemsAsList)
			{
				UpdateReadOnlyItemName(folderViewModel);
			}
			ListViewItems.Sort(x => x.Header, true);
		}

		private void RefreshGoogleCollectionInDb(Action afterRefreshInDbAction = null)
		{
			// With no account there is nothing to refresh.
			if (_currentAccount == null)
				return;
			// With an empty refresh token no update is attempted: the user may open the Google
			// accounts dialog, and the method returns either way without running
			// afterRefreshInDbAction or FireOnDbRefreshed.
			if (string.IsNullOrEmpty(_currentAccount.RefreshToken))
			{
				var yesNoDialog = new YesNoDialog("Google accounts management".Translate(),
					string.Format("calendars reauthorize google account".Translate(), _currentAccount.UserName));
				yesNoDialog.ShowDontShowAgainCheckbox(false);
				if (yesNoDialog.ShowDialog() == true)
				{
					var accountsDialog = new GoogleAccountsDialog(false, -1);
					accountsDialog.TryShow();
				}
				return;
			}
			// In the completion callback the caller's action, such as rereading the database, runs
			// before FireOnDbRefreshed, so the list is reloaded before the refresh is announced.
			SyncManager.Instance.UpdateGoogleCalendars(_currentAccount, () =>
			{
				if (afterRefreshInDbAction != null)
					afterRefreshInDbAction();
				FireOnDbRefreshed();
			});
		}

		public void AddWizardNewItem()
		{
			var newCalendarName = AskForNewName("new google calendar".Translate(),
				"Enter Google calendar name".Translate());
			// An empty or whitespace-only name creates nothing.
			if (String.IsNullOrWhiteSpace(newCalendarName))
				return;

			Action afterRefreshAction = () =>
			{
				// The new calendar is found by name plus account id; if several match, the first
				// is used, and if none does, nothing is added.
				GoogleCalendar googleCalendar = Settings.Instance.DBWrapper.GetObjects<GoogleCalendar>(null,
						new System.Collections.Generic.Dictionary<string, object>()
						{
							{"name", newCalendarName},
							{"google_account_id", _currentAccount.DbId}
						})
					.FirstOrDefault();

				if (googleCalendar != null)
				{
					// Create view model and add it to the list view
					var viewModel = new FolderViewModel(googleCalendar);
					ListViewItems.Add(viewModel);
					// This sorts by the underlying object's Name through dynamic, unlike the
					// Header sort used on a full reload.
					ListViewItems.Sort(x => ((dynamic)x.FolderObject).Name, true);

					viewModel.BringIntoViewAndSelect = true;
				}
			};

			SyncManager.Instance.CreateGoogleCalendar(_currentAccount, newCalendarName, afterRefreshAction, false);
			
		}

		public void RefreshWizardLists()
		{
			RefreshGoogleCollectionInDb(ReadCalendarsCollectionFromDb);
		}

		public override void TreeViewDoubleClick(object sender, EventArgs e)
		{
			SetDialogResultAndClose(true);
		}

		public ChooseGoogleCalendarViewModel(GoogleAccount googleAccount)
		{
			_currentAccount = googleAccount;

			// OK stays enabled only while at least one item is selected.
			ListViewItems.SelectedCountChanged += (s, e) => { IsOkBtnEnabled = ListViewItems.SelectedCount > 0; };

			_getItemsTreeAction = () =>
			{
				ReadCalendarsCollectionFromDb();

				// An empty database triggers a single update, which rereads the list when it
				// finishes.
				if (ListViewItems.Count == 0)
					RefreshGoogleCollectionInDb(ReadCalendarsCollectionFromDb);
			};

			Init(true, false, true);
		}
	}
}
