/*
 * Lets the user pick one task list of a Google account, mirroring the calendar chooser. The list
 * is first read from the local database, filtered by the account's id. If nothing is stored,
 * SyncManager updates the account's task lists and the database is reread in its callback. When
 * the account has no refresh token, the update is skipped and the user is offered the Google
 * accounts dialog. A new task list is created remotely and then fetched back by name to be shown
 * and selected.
 */
using System;
using System.Collections.Generic;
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
	public class ChooseGoogleTaskViewModel : ChooseFoldersBaseViewModel
	{
		/// <summary>
		/// Account whose task lists are shown; null leaves the list empty and blocks updating.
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
			get { return "please-select-google-task-list".Translate(); }
		}

		public string NewItemBtnLabel
		{
			get { return "new-google-task-list".Translate(); }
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
			return "choose-google-task-list".Translate();
		}

		private void ReadGroupCollectionFromDb()
		{
			// Clearing first means a null account yields an empty list, not entries from an
			// earlier read.
			ListViewItems.Clear();
			if (_currentAccount == null)
				return;
			var dbWrapper = Settings.Instance.DBWrapper;
			var filter = new Dictionary<string, object> {{"google_account_id", _currentAccount.DbId}};
			// Only rows whose google_account_id matches this account are loaded.
			var tasks = dbWrapper.GetObjects<GoogleTasksList>(null, filter).ToList();
			foreach (GoogleTasksList googleTasksList in tasks)
			{
				ListViewItems.Add(new FolderViewModel(googleTasksList));
			}
			// Each item's name goes through UpdateReadOnlyItemName before the final sort by
			// Header.
			foreach (FolderViewModel folderViewModel in ListViewItems.AllItemsAsList)
			{
				UpdateReadOnlyItemName(folderViewModel);
			}
			ListViewItems.Sort(x => x.Header, true);
		}

		private void RefreshGoogleCollectionInDb(Action afterRefreshInDbAction = null)
		{
			if (_currentAccount == null)
				return;
			// No refresh token means no update: after the reauthorize prompt the method returns,
			// so neither the callback nor FireOnDbRefreshed runs.
			if (string.IsNullOrEmpty(_currentAccount.RefreshToken))
			{
				var yesNoDialog = new YesNoDialog("Google accounts management".Translate(),
					string.Format("tasks-reauthorize-google-account".Translate(), _currentAccount.UserName));
				yesNoDialog.ShowDontShowAgainCheckbox(false);
				if (yesNoDialog.ShowDialog() == true)
				{
					var accountsDialog = new GoogleAccountsDialog(false, -1);
					accountsDialog.TryShow();
				}
				return;
			}
			// The caller's action runs inside the completion callback, before FireOnDbRefreshed.
			SyncManager.Instance.UpdateGoogleTaskLists(_currentAccount, () =>
			{
				if (afterRefreshInDbAction != null)
					afterRefreshInDbAction();
				FireOnDbRefreshed();
			});
		}

		public void AddWizardNewItem()
		{
			var newTaskListName = AskForNewName("new-google-task-list".Translate(),
				"Enter Google task list name".Translate());
			// Blank or whitespace names are ignored.
			if (String.IsNullOrWhiteSpace(newTaskListName))
				return;

			Action afterRefreshAction = () =>
			{
				// Matches by name and account id after creation; with duplicates the first row
				// wins, and with no row nothing is shown.
				GoogleTasksList googleTasksList = Settings.Instance.DBWrapper.GetObjects<GoogleTasksList>(null,
						new System.Collections.Generic.Dictionary<string, object>()
						{
							{"name", newTaskListName},
							{"google_account_id", _currentAccount.DbId}
						})
					.FirstOrDefault();

				if (googleTasksList != null)
				{
					// Create view model and add it to the list view
					var viewModel = new FolderViewModel(googleTasksList);
					ListViewItems.Add(viewModel);
					// Sorted by the stored object's Name via dynamic, not by Header as on a full
					// read.
					ListViewItems.Sort(x => ((dynamic)x.FolderObject).Name, true);

					// Flags the new item to be scrolled into view and selected.
					viewModel.BringIntoViewAndSelect = true;
				}
			};

			SyncManager.Instance.CreateGoogleTaskList(_currentAccount, newTaskListName, afterRefreshAction);

		}

		public void RefreshWizardLists()
		{
			RefreshGoogleCollectionInDb(ReadGroupCollectionFromDb);
		}

		public override void TreeViewDoubleClick(object sender, EventArgs e)
		{
			SetDialogResultAndClose(true);
		}

		public ChooseGoogleTaskViewModel(GoogleAccount googleAccount)
		{
			_currentAccount = googleAccount;

			// OK requires a selection count above zero.
			ListViewItems.SelectedCountChanged += (s, e) => { IsOkBtnEnabled = ListViewItems.SelectedCount > 0; };

			_getItemsTreeAction = () =>
			{
				ReadGroupCollectionFromDb();

				// Only an empty database read leads to an update, followed by one more read.
				if (ListViewItems.Count == 0)
					RefreshGoogleCollectionInDb(ReadGroupCollectionFromDb);
			};

			Init(true, false, true);
		}
	}
}
