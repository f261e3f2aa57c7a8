/*
 * Builds a pick list of a Google account's contact groups for a choose-folder dialog and lets the
 * user create a new group. The tree is first read from the local database. If the database has no
 * groups, the account's groups are refreshed from Google and the tree is read again. Groups sit
 * under the account root and two synthetic containers, one for label groups and one for system
 * groups. The OK button is enabled only while the selection holds real groups, and new groups are
 * created through the sync manager, whose success callback inserts the new node.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Addin.Common.Configuration;
using Addin.Common.DialogsWPF;
using Addin.Common.ViewModels.DialogWizards;
using Shared.Extensions;
using SqliteProcessing.DbObjects;
using Settings = Addin.Common.Configuration.Settings;


namespace Addin.Common.ViewModels.ChooseFolder
{
	public class ChooseGoogleGroupViewModel : ChooseFoldersBaseViewModel
	{
		/// <summary>
		/// The account whose groups are listed; the read and refresh methods do nothing while it is
		/// null.
		/// </summary>
		public GoogleAccount _currentAccount;


		public string OkBtnText { get { return "ok".Translate(); } }

		public System.Windows.Visibility BackBtnVisibility { get { return System.Windows.Visibility.Collapsed; } }

		public StepsViewerViewModel StepsViewerViewModel { get; set; }

		public string LabelText { get { return "please-select-google-group".Translate(); } }
		public string NewItemBtnLabel { get { return "new-google-contacts-group".Translate(); } }
		public System.Windows.Visibility NewItemButtonVisibility
		{
			// Creating groups is offered only to licensed installs, matching the disabling of real
			// groups in ReadGroupCollectionFromDb when unlicensed.
			get { return Settings.Instance.IsLicensed ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed; }
		}

		/// <summary>
		/// Exposes the base tree collection under the name the view binds to.
		/// </summary>
		public FoldersTreeCollection DispalyedListViewItems { get { return ListViewItems; } }

		protected override string GetDialogTitle()
		{
			return "choose-google-group".Translate();
		}

		/// <summary>
		/// Rebuilds the tree from the database rows for the current account. The order is root,
		/// then "Groups/Labels", then "System Groups", and an empty container is left out.
		/// </summary>
		private void ReadGroupCollectionFromDb()
		{
			ListViewItems.Clear();
			// The list is cleared before this check, so a missing account leaves an empty tree
			// rather than stale groups.
			if (_currentAccount == null)
				return;

			List<GoogleGroup> groups =
				Settings.Instance.DBWrapper.GetObjects<GoogleGroup>(null, new Dictionary<string, object>()
				                                                          {
				                                                          	{"google_account_id", _currentAccount.DbId}
				                                                          },
				                                                    false).ToList();
			List<GoogleGroup> tempAll = new List<GoogleGroup>();
			GoogleGroup gGroupRoot = groups.FirstOrDefault(x => x.IsRoot);
			// A synthetic container with no Google id; rows with a non-empty SystemGroup go here,
			// so with three system rows and two user rows this holds three and the labels
			// container two.
			GoogleGroup fSystem = new GoogleGroup()
			                      {
																IsRoot = false,
																IsReadOnly = true,
			                      	              				Name = "system-groups".Translate("System Groups"),
			                      	              				GoogleIdString = null,
																SubItems = new List<GoogleGroup>()
			                      	             			};
			// Root rows are excluded from both containers, so the root only appears once, as the
			// top node.
			fSystem.SubItems.AddRange(groups.Where(x => !x.IsRoot && !string.IsNullOrEmpty(x.SystemGroup)));

			GoogleGroup fGroupsLabels = new GoogleGroup()
			                      {
									IsRoot = false,
									IsReadOnly = false,
									Name = "groups-labels".Translate("Groups/Labels"),
			                      	GoogleIdString = null,
									SubItems = new List<GoogleGroup>()
			                      };
			fGroupsLabels.SubItems.AddRange(groups.Where(x => !x.IsRoot && string.IsNullOrEmpty(x.SystemGroup)));

			if (gGroupRoot != null)
				tempAll.Add(gGroupRoot);
			if (fGroupsLabels.SubItems.Count > 0)
				tempAll.Add(fGroupsLabels);
			if (fSystem.SubItems.Count > 0)
				tempAll.Add(fSystem);

			FolderViewModel gGroupRootWrapper = null;
			FolderViewModel fGroupsLabelsWrapper = null;
			foreach (GoogleGroup itemFolder in tempAll)
			{
				FolderViewModel fWrapper = new FolderViewModel(itemFolder);
				if (itemFolder.IsRoot)
				{
					// The root node is shown as the account's user name followed by the translated
					// "All My Contacts" and starts selected.
					fWrapper.Header = string.Format("{0} ({1})", _currentAccount.UserName, "all-my-contacts".Translate("All My Contacts"));
					fWrapper.IsSelected = true;
					gGroupRootWrapper = fWrapper;
				}
				else if (!itemFolder.IsRoot && itemFolder.IsReadOnly)
				{
					fGroupsLabelsWrapper = fWrapper;
				}
				ListViewItems.Add(fWrapper);
			}

			// Only nodes with a Google id are real groups. The synthetic containers have a null id
			// and are skipped, so they stay enabled and keep their names.
			foreach (FolderViewModel folder in ListViewItems.AllItemsAsList.Where((x) => !x.FolderObject.IsRoot))
			{
				if (!string.IsNullOrEmpty(((GoogleGroup)folder.FolderObject).GoogleIdString))
				{
					UpdateReadOnlyItemName(folder);

					if (!Settings.Instance.IsLicensed)
						folder.IsEnabled = false;
				}
			}

			// Sorting happens after the wrappers are built, and the root is scrolled into view
			// only after the sort.
			ListViewItems.Sort(x => x.Header, false);

			if (gGroupRootWrapper != null)
				gGroupRootWrapper.BringIntoViewAndSelect = true;

			if (fGroupsLabelsWrapper != null)
				fGroupsLabelsWrapper.IsExpanded = true;
		}

		/// <summary>
		/// Refreshes the account's groups from Google into the database. The optional action runs
		/// before FireOnDbRefreshed and only on that path.
		/// </summary>
		private void RefreshGoogleCollectionInDb(Action afterRefreshInDbAction = null)
		{
			if (_currentAccount == null)
				return;

			// Without a refresh token no sync is attempted; the user is offered reauthorization
			// instead. Neither the callback nor FireOnDbRefreshed runs, so the tree is not
			// reloaded here.
			if (string.IsNullOrEmpty(_currentAccount.RefreshToken))
			{
				YesNoDialog yndReauthorize =
					new YesNoDialog(StringExtensions.Translate("Google accounts management"),
					                string.Format("tasks-reauthorize-google-account".Translate(), _currentAccount.UserName),
					                "", "", "", "", "", "");
				yndReauthorize.ShowDontShowAgainCheckbox(false);

				bool? answ = yndReauthorize.ShowDialog();
				if (answ == true)
				{
					GoogleAccountsDialog googleAccountsDialog = new GoogleAccountsDialog(false, -1);
					googleAccountsDialog.TryShow();
				}
			}
			else
			{
				RalneLia.Communication.SyncManager.Instance.UpdateGoogleGroups(_currentAccount,
					() =>
					{
						if (afterRefreshInDbAction != null)
							afterRefreshInDbAction();
						FireOnDbRefreshed();
					});
			}
		}

		/// <summary>
		/// Asks for a name and has the sync manager create the group. The tree is updated only in
		/// the success callback, by reading the new row back from the database. _currentAccount
		/// must be set, since this method dereferences it without a null check.
		/// </summary>
		public void AddWizardNewItem()
		{
			String newContactsGroupName = AskForNewName("new-google-contacts-group".Translate(),
			                                            "enter-google-contacts-group-name".Translate());
			if (String.IsNullOrWhiteSpace(newContactsGroupName))
				return;

			string newContactsGroupNameLower = newContactsGroupName.ToLower();

			// Names are compared lower-cased, so "Work" is rejected for an account named "work".
			// The root is then reselected.
			if (_currentAccount.Name.ToLower().Equals(newContactsGroupNameLower))
			{
				ErrorDialog.ShowError("label-account".Translate("It is not possible to create a label named as account name."), true);
				FolderViewModel folderView = ListViewItems.FirstOrDefault(
															folder => folder.FolderObject.IsRoot && !folder.FolderObject.IsOtherContacts);
				if (folderView != null)
					folderView.BringIntoViewAndSelect = true;

				return;
			}

			// This search covers every node, including the synthetic containers, so typing
			// "Groups/Labels" also counts as an existing name.
			var childFolderWithExistingTitle = ListViewItems.AllItemsAsList.FirstOrDefault(
				group => group.FolderObject.Name.ToLower().Equals(newContactsGroupName.ToLower()));

			if (childFolderWithExistingTitle != null)
			{
				ErrorDialog.ShowError("label-exists".Translate("Label name already exists."), true);
				childFolderWithExistingTitle.BringIntoViewAndSelect = true;
				return;
			}

			Action actionOnSuccess = () =>
			                         {
			                         	// The new row is looked up by its exact name and account
			                         	// id, so the sync must have stored it before this callback
			                         	// runs. If no row is found, the tree is left unchanged.
			                         	GoogleGroup folderNew = Settings.Instance.DBWrapper.GetObjects<GoogleGroup>(null, new Dictionary<string, object>()
			                         	                                                                                  {
			                         	                                                                                  	{ "name", newContactsGroupName },
			                         	                                                                                  	{"google_account_id", _currentAccount.DbId }
			                         	                                                                                  }, false).FirstOrDefault();

			                         	if (folderNew != null)
			                         	{
			                         		FolderViewModel fvmNewFolder = new FolderViewModel(folderNew);

			                         		FolderViewModel rootFolder = ListViewItems.FirstOrDefault(
					                                    folder => folder.FolderObject.IsRoot && !folder.FolderObject.IsOtherContacts);
			                         		// The labels container is the node that is not
			                         		// read-only and has no Google id.
			                         		FolderViewModel labelsFolder = ListViewItems.FirstOrDefault(
					                                    folder => !folder.FolderObject.IsReadOnly && string.IsNullOrEmpty(folder.FolderObject.GoogleIdString));

			                         		// When every group was a system group, the labels
			                         		// container was never built, so one is created and
			                         		// inserted at index 1, directly after the root.
			                         		if (labelsFolder == null && rootFolder != null)
			                         		{
			                         			labelsFolder = new FolderViewModel(new GoogleGroup()
			                         			                                   {
																												IsRoot = false,
																												IsReadOnly = false,
			                         			                                   	Name = "groups-labels".Translate("Groups/Labels"),
			                         			                                   	GoogleIdString = null,
																												SubItems = new List<GoogleGroup>()
			                         			                                   });
			                         			ListViewItems.Insert(1, labelsFolder);
			                         		}

			                         		// The new node is attached only when a root exists, so
			                         		// an account without a root row gets no new node in
			                         		// the tree.
			                         		if (labelsFolder != null && rootFolder != null)
			                         		{
			                         			labelsFolder.SubFolders.Add(fvmNewFolder);

			                         			fvmNewFolder.BringIntoViewAndSelect = true;
			                         		}
			                         	}
			                         };

			RalneLia.Communication.SyncManager.Instance.CreateGoogleContactsGroup(_currentAccount, newContactsGroupName,
			                                                                           actionOnSuccess);
		}

		/// <summary>
		/// Forces a sync from Google and then rebuilds the tree from the database.
		/// </summary>
		public void RefreshWizardLists()
		{
			RefreshGoogleCollectionInDb(ReadGroupCollectionFromDb);
		}

		/// <summary>
		/// A double-click closes with a positive result without checking IsOkBtnEnabled.
		/// </summary>
		public override void TreeViewDoubleClick(object sender, EventArgs e)
		{
			SetDialogResultAndClose(true);
		}

		public ChooseGoogleGroupViewModel(GoogleAccount googleAccount)
		{
			_currentAccount = googleAccount;

			// OK requires at least one selected node and no selected node without a Google id. For
			// example, selecting only "System Groups" leaves OK disabled, while selecting a real
			// group enables it.
			ListViewItems.SelectionChanged += (s, e) =>
			                                  {
			                                  	bool hasSelectedItem = ListViewItems.SelectedCount > 0;
			                                  	bool hasSelectedFolders = false;

			                                  	if (hasSelectedItem)
			                                  	{
			                                  		hasSelectedFolders =
			                                  			!ListViewItems.AllItemsAsList.Where(item => item.IsSelected)
			                                  			              .Any(item => String.IsNullOrEmpty(((GoogleGroup)item.FolderObject).GoogleIdString));
			                                  	}

			                                  	IsOkBtnEnabled = hasSelectedItem && hasSelectedFolders;
			                                  };
			// The tree loader first tries the local database. Only if that yields no nodes does it
			// sync from Google and then read again through the callback.
			_getItemsTreeAction = () =>
			                      {
			                      	ReadGroupCollectionFromDb();
			                      	if (ListViewItems.Count == 0)
			                      		RefreshGoogleCollectionInDb(ReadGroupCollectionFromDb);
			                      };
			Init(true, false, true);
		}
	}
}
