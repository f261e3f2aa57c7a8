/*
 * Specialises the relation item view model for relations between a Google contact group and an
 * Outlook contact folder. ChangeGoogleItem opens the folder wizard for the relation's Google
 * account, takes the first selected group and saves it to settings. On success it re-notifies the
 * bound properties and, when two-way sync is no longer enabled, sets a one-way merge direction.
 * The constructor sets the display names itself so that read-only groups get a suffix.
 */
using System;
using System.Linq;
using Addin.Common.Configuration;
using SqliteProcessing.DbObjects;
using Shared.Constants;
using Shared.Extensions;
using Addin.Common.ViewModels.ChooseFolder;
using Addin.Common.DialogsWPF;
using System.Windows;
using Addin.Common.Managers;
using DBWrapper.Interfaces;

namespace Addin.Common.ViewModels
{
	public class SyncContactRelationItemViewModel : SyncRelationItemViewModel
	{
		#region Private Methods

		public override string NotFoundToolTipText
		{
			get { return "group-or-folder-not-found".Translate(); }
		}


		protected override bool LeftItemNotFound()
		{
			// A missing group is reported only when a group id is stored; with an id of 0 or less,
			// a null GoogleGroup is not counted as not found.
			return ((GoogleOutlookContactRelation)_relation).GoogleGroupId > 0 && ((GoogleOutlookContactRelation)_relation).GoogleGroup == null;
		}

		protected override bool RightItemNotFound()
		{
			return ((GoogleOutlookContactRelation)_relation).OutlookContactFolder == null;
		}


		protected override string GetRelationTypeParameter()
		{
			return "contact";
		}


		#endregion Private Methods

		#region Functions

		public override void ChangeGoogleItem()
		{
			// Without a Google account on the relation, nothing happens.
			if (_relationGoogleAccount != null)
			{
				var frmChooseFolders = new ChooseFoldersWizardDialog(_relationGoogleAccount, EnumItemType.Group);

				(frmChooseFolders.DataContext as ChooseFoldersBaseViewModel).OnDbRefreshed +=
					(s, e) =>
					{
						FireOnRefreshDb();
					};

				if (frmChooseFolders.ShowDialog() == true)
				{
					// The wizard's DataContext is taken as a ChooseGoogleGroupViewModel. Only the
					// first selected item is used, and no selection ends without saving.
					var item = (frmChooseFolders.DataContext as ChooseGoogleGroupViewModel).ListViewItems.AllItemsAsList.Where(x => x.IsSelected).FirstOrDefault();

					if (item != null && item.FolderObject != null)
					{
						GoogleGroup leftItem = item.FolderObject;

						GoogleGroup googleGroup = null;

						bool chkGroupSyncOnlyGoogleGroupsItem = false;
						// Cases: a root that is not Other contacts saves no group with the flag
						// true; the Other contacts root saves no group with the flag false; a
						// non-root saves that group with the flag false.
						if (leftItem.IsRoot)
						{
							if (leftItem.IsRoot && (leftItem).IsOtherContacts == false) //My contacts
								chkGroupSyncOnlyGoogleGroupsItem = true;
						}
						else
							googleGroup = leftItem;
						
						//Save relation
						string errorMessage;
						bool result;
						// Any exception while saving shows a generic translated error and leaves
						// the screen unchanged.
						try
						{
							result = Addin.Common.Configuration.Settings.Instance.UpdateGoogleOutlookContactRelation((GoogleOutlookContactRelation)_relation, googleGroup,
								chkGroupSyncOnlyGoogleGroupsItem, googleAccountId: _googleAccountId, errorMesssage: out errorMessage);
						}
						catch
						{
							errorMessage = "error-saving".Translate();
							ShowError(errorMessage);
							return;
						}

						//If it was ok, update the screen
						if (result)
						{
							//Update the screen
							NotifyProperty("IsEnabledToLeft");
							NotifyProperty("IsEnabledToRight");
							NotifyProperty("IsEnabledBoth");
							NotifyProperty("LeftItemName");
							NotifyProperty("IsLeftItemNotFound");
							NotifyProperty("IsRightItemNotFound");
							NotifyProperty("ShowWarningMessage");

							// For example, if only the left direction is enabled, MergeDirection
							// becomes Outlook; if only the right one is, it becomes Google.
							if (IsEnabledBoth == false)
								_relation.MergeDirection = IsEnabledToLeft ? CalendarSyncSource.Outlook : CalendarSyncSource.Google;
						}
						else
							ShowError(errorMessage);
					};
				}
			}
		}


		//Update relation in Screen
		public void UpateRelation(GoogleOutlookContactRelation relation)
		{
			// Only the left display name is copied from the given relation.
			_relation.LeftItemDisplayName = relation.LeftItemDisplayName;

			//Update the screen
			NotifyProperty("LeftItemName");
		}


		public SyncContactRelationItemViewModel(GoogleOutlookContactRelation relation, ISyncRelationGroupViewModel account, long googleAccountId)
		{
			this._relation = relation;
			this._relationGoogleAccount = relation.GoogleAccount;
			this._googleAccountId = googleAccountId;
			this.IsSettingsEnabled = true;

			SetCommomProperties(relation, account);

			//Set Names (it is handled separatelly because of the read-only handling)
			if (relation.GoogleGroup != null)
			{
				_relation.LeftItemDisplayName = relation.GoogleGroup.IsReadOnly ? String.Format("{0} ({1})",
					relation.GoogleGroup.Name, "read-only".Translate()) : relation.GoogleGroup.Name;
			}
			if (relation.OutlookContactFolder != null)
			{
				_relation.RightItemDisplayName = relation.OutlookContactFolder.DisplayName;
			}
		}
		#endregion Functions
	}
}
