/*
 * Presents one sync relation record, which pairs a Google item on the left with an Outlook folder
 * on the right, as a bindable list entry. Setters for the enabled state and the direction write
 * straight through to the record and then call the optional modified callback given at
 * construction. The Outlook folder-change methods open a chooser, save the picked folder through
 * Settings, reject a folder that another relation already uses, and then limit the merge direction
 * to what the record allows. Google-side changes go through the virtual ChangeGoogleItemFunction
 * hook and raise OnRefreshDb on success. Deletion checks that no sync of the same type is running
 * and asks for confirmation. It then passes the record to SyncManager along with a callback that
 * removes this item from its group on the UI thread.
 */
using Addin.Common.Communication;
using Addin.Common.Configuration;
using Addin.Common.DialogsWPF;
using Addin.Common.ViewModels.ChooseFolder;
using DBWrapper.Interfaces;
using RalneLia.Communication;
using Shared;
using Shared.Extensions;
using Constants = Shared.Constants;
using SqliteProcessing.DbObjects;
using System;
using System.Linq;
using WPFControls.Dialogs;
using Settings = Addin.Common.Configuration.Settings;
using YesNoDialog = Addin.Common.DialogsWPF.YesNoDialog;

namespace Addin.Common.ViewModels
{
    public abstract class SyncRelationItemViewModel : ViewModelBase
    {
        /// <summary>
        /// The record behind every getter and setter, which read or write it directly. It must be
        /// non-null before bindings evaluate.
        /// </summary>
        protected IRelationRecord _relation;
        /// <summary>
        /// Account handed to the Google folder chooser. When it is null, ChangeGoogleItemByType
        /// does nothing. Nothing in this class assigns it.
        /// </summary>
        protected GoogleAccount _relationGoogleAccount;
        /// <summary>
        /// Passed unchanged to ChangeGoogleItemFunction.
        /// </summary>
        protected long _googleAccountId;
        /// <summary>
        /// Optional callback, skipped when null. It runs after a direction change, after an actual
        /// change of the enabled state, and after a deleted item is removed from its group.
        /// </summary>
        private Action _modifiedAction;
        /// <summary>
        /// Cached copy of the record's MergeDirection, updated only by SetCommomProperties and the
        /// Direction setter. IsCheckedToLeft/Right/Both and ValidateMergeDirection change only the
        /// record, so this cache can lag behind it.
        /// </summary>
        private Constants.CalendarSyncSource _direction;
        private bool _isEnabled;
        /// <summary>
        /// Raised only when IsChecked is switched to true.
        /// </summary>
        public event EventHandler RelationChecked;
        /// <summary>
        /// Raised when the Google chooser reports a database refresh and after a Google item change
        /// succeeds.
        /// </summary>
        public event EventHandler OnRefreshDb;

        public long Id { get; set; }

        public IRelationRecord Relation => _relation;

        public ISyncRelationGroupViewModel SyncRelationGroupViewModel { get; set; }

        public abstract string NotFoundToolTipText { get; }

        public string RadioButtonGroupName { get; set; }

        public string LeftItemName => _relation.LeftItemDisplayName;

        public string RightItemName => _relation.RightItemDisplayName;

        public Constants.CalendarSyncSource Direction
        {
            get { return _direction; }
            set
            {
                DoSafe(() =>
                {
                    // A single chained assignment updates the cache and the record together.
                    _direction = _relation.MergeDirection = value;
                    // For contact relations, the conflict rule is derived from the direction: Both
                    // gives NewestAlwaysWins, Outlook gives MyDataAlwaysWins, and any other value,
                    // such as Google, gives GoogleDataAlwaysWins.
                    if (_relation is GoogleOutlookContactRelation)
                    {
                        (_relation as GoogleOutlookContactRelation).ConflictResolutionType = _direction == Constants.CalendarSyncSource.Both
                            ? Constants.EnumConflictTypes.NewestAlwaysWins
                            : (_direction == Constants.CalendarSyncSource.Outlook ? Constants.EnumConflictTypes.MyDataAlwaysWins : Constants.EnumConflictTypes.GoogleDataAlwaysWins);
                    }
                    NotifyProperty("Direction");
                    if (_modifiedAction != null)
                    {
                        _modifiedAction();
                    }
                });
            }
        }

        public bool IsChecked
        {
            get { return _isEnabled; }
            set
            {
                DoSafe(() =>
                {
                    // Both the cache and the record are compared. Example: cache true, record
                    // false, set true, so the record is rewritten, the change is notified and
                    // RelationChecked fires. If both already equal the value, nothing happens.
                    if (_isEnabled != value || _relation.IsEnabled != value)
                    {
                        _isEnabled = _relation.IsEnabled = value;
                        NotifyProperty($"IsChecked");
                        // Unchecking still reaches the modified callback but never raises
                        // RelationChecked.
                        if (value == true)
                        {
                            if (RelationChecked != null)
                                RelationChecked(this, EventArgs.Empty);

                        }
                        if (_modifiedAction != null)
                        {
                            _modifiedAction();
                        }
                    }
                });
            }

        }

        public bool IsSettingsEnabled { get; set; }

        /// <summary>
        /// The base returns true. Unless a subclass overrides this and RightItemNotFound, both
        /// not-found flags are true and ShowWarningMessage is true.
        /// </summary>
        protected virtual bool LeftItemNotFound()
        {
            return true;
        }

        protected virtual bool RightItemNotFound()
        {
            return true;
        }

        public bool IsLeftItemNotFound => LeftItemNotFound();
        public bool IsRightItemNotFound => RightItemNotFound();

        /// <summary>
        /// Recomputed on every read. This class raises no change notification for it.
        /// </summary>
        public bool ShowWarningMessage => IsLeftItemNotFound || IsRightItemNotFound;

        protected void FireOnRefreshDb()
        {
            if (OnRefreshDb != null)
                OnRefreshDb(this, EventArgs.Empty);
        }
        /// <summary>
        /// Fills the backing fields directly and bypasses the setters, so setup fires no
        /// notification, no RelationChecked and no modified callback.
        /// </summary>
        protected void SetCommomProperties(IRelationRecord relation,
            ISyncRelationGroupViewModel account)
        {
            Id = relation.DbId;
            _isEnabled = relation.IsEnabled;
            _direction = relation.MergeDirection;
            _relation = relation;
            SyncRelationGroupViewModel = account;
        }
        /// <summary>
        /// The default reports failure with an empty message. If it is not overridden,
        /// ChangeGoogleItemByType ends in ShowError with that empty text.
        /// </summary>
        protected virtual bool ChangeGoogleItemFunction(IRelationRecord relation,
            IRelationItem newItem,
            long googleAccountId, out string errorMesssage)
        {
            errorMesssage = string.Empty;
            return false;
        }

        protected void ChangeGoogleItemByType(
            Constants.EnumItemType itemType)
        {
            if (_relationGoogleAccount != null)
            {
                var chooseFoldersDialog = new ChooseFoldersWizardDialog(_relationGoogleAccount, itemType);
                (chooseFoldersDialog.DataContext as ChooseFoldersBaseViewModel).OnDbRefreshed += (s, e) =>
                {
                    FireOnRefreshDb();
                };

                var dialogResult = chooseFoldersDialog.ShowDialog();
                if (dialogResult == true)
                {
                    // Only the first selected entry is used. If nothing is selected, or the entry
                    // has no FolderObject, nothing changes.
                    var selectedFolder = (chooseFoldersDialog.DataContext as ChooseFoldersBaseViewModel).ListViewItems.AllItemsAsList.FirstOrDefault(x => x.IsSelected);
                    if (selectedFolder != null && selectedFolder.FolderObject != null)
                    {
                        IRelationItem newItem = selectedFolder.FolderObject;
                        string errorMesssage;
                        bool result = false;
                        try
                        {
                            result = ChangeGoogleItemFunction(_relation, newItem, _googleAccountId, out errorMesssage);
                        }
                        catch
                        {
                            errorMesssage = "error-saving".Translate();
                            ShowError(errorMesssage);
                            return;
                        }
                        if (!result)
                        {
                            ShowError(errorMesssage);
                        }
                        else
                        {
                            // After success, a record that disallows Both is forced to a one-way
                            // direction by the same rule as ValidateMergeDirection. This writes
                            // only the record, not the _direction cache.
                            if (!IsEnabledBoth)
                            {
                                _relation.MergeDirection = IsEnabledToLeft ? Constants.CalendarSyncSource.Google : Constants.CalendarSyncSource.Outlook;
                            }
                            FireOnRefreshDb();
                        }
                    }

                }
            }
        }

        /// <summary>
        /// The default matches none of the in-progress checks in Delete, so deletion goes straight
        /// to confirmation.
        /// </summary>
        protected virtual string GetRelationTypeParameter()
        {
            return string.Empty;
        }

        public void Delete(object sender, EventArgs e)
        {
            DoSafe(() =>
            {
                var relationTypeParameter = GetRelationTypeParameter();

                // Each relation type is blocked only by its own sync flag. For example, a running
                // calendar sync does not stop deleting a contact rule.
                if ((relationTypeParameter == "contact" && SyncAgentLauncher.IsContactsSyncInProgress) ||
                    (relationTypeParameter == "calendar" && SyncAgentLauncher.IsCalendarsSyncInProgress) ||
                    (relationTypeParameter == "task" && SyncAgentLauncher.IsTasksSyncInProgress))
                {
                    var errorMessage = "rule-can-not-be-removed-while-sync-is-running".Translate();
                    ExecuteOnUiThread(() => { ErrorDialog.ShowError(errorMessage, true); });
                    return;
                }

                var deleteDialog = new YesNoDialog(
                    "confirmation".Translate(),
                    "are-you-sure-you-want-to-delete-the-rule".Translate(),
                    "", "", "",
                    "delete-rule-with-all-related-data".Translate(), "", ""
                    );
                // The checkbox starts checked. Whatever the user leaves there is forwarded as
                // CheckBoxValue to DeleteRelationWithAllData.
                deleteDialog.dontShowCheckbox.IsChecked = true;
                var deleteResult = deleteDialog.ShowDialog();
                if (deleteResult == true)
                {
                    // Removal from the group happens only when SyncManager invokes this callback.
                    // Until then the item stays in the list.
                    Action f = () =>
                    {
                        ExecuteOnUiThread(() =>
                       {
                           SyncRelationGroupViewModel.AccountItems.Remove(this);
                           if (_modifiedAction != null)
                           {
                               _modifiedAction();
                           }
                       });
                    };
                    SyncManager.Instance.DeleteRelationWithAllData(_relation, relationTypeParameter, deleteDialog.CheckBoxValue, f);
                }
            });

        }
        public void ShowRelationSettings()
        {
            DoSafe(() =>
            {
                // Only contact relations have a settings dialog. For other types the call does
                // nothing.
                var contactRel = _relation as GoogleOutlookContactRelation;
                if (contactRel != null)
                {
                    var settings = new SyncRelationSettingsDialog(contactRel);
                    settings.ShowDialog();
                }
            });
        }

        public void ChangeOutlookFolder()
        {
            // Dispatches on the concrete record type. Calendars use EnumItemType.Event, while the
            // other types use dialog-specific item types. Any other record type is ignored.
            if (_relation is GoogleOutlookContactRelation)
                ChangeContactOutlookFolder(_relation as GoogleOutlookContactRelation, Constants.EnumItemType.ChangeContactFolderDialog);
            else if (_relation is GoogleOutlookCalendarRelation)
                ChangeCalendarOutlookFolder(_relation as GoogleOutlookCalendarRelation, Constants.EnumItemType.Event);
            else if (_relation is GoogleOutlookTasksRelation)
                ChangeOutlookTaskFolder(_relation as GoogleOutlookTasksRelation, Constants.EnumItemType.ChangeTaskFolderDialog);
        }

        public void ChangeContactOutlookFolder(
    GoogleOutlookContactRelation relation,
    Constants.EnumItemType itemType)
        {
            // A null account makes the chooser list Outlook folders, which is why its DataContext
            // is cast to ChooseOutlookFolderBaseViewModel.
            var chooseFoldersDialog = new ChooseFoldersWizardDialog(null, itemType);
            var dialogResult = chooseFoldersDialog.ShowDialog();
            if (dialogResult == true)
            {
                var selectedFolder = (chooseFoldersDialog.DataContext as ChooseOutlookFolderBaseViewModel).ListViewItems.AllItemsAsList.FirstOrDefault(x => x.IsSelected);
                if (selectedFolder != null && selectedFolder.FolderObject != null)
                {
                    var newOutlookFolder = selectedFolder.FolderObject;
                    // When the record disallows the Both direction, a read-only folder is refused.
                    if (!IsEnabledBoth && newOutlookFolder.IsReadOnly)
                    {
                        SimpleDialog.ShowInfo("you-cant-modify-read-only-folders".Translate());
                        return;
                    }
                    // The folder is created or updated in Settings before the duplicate check, so
                    // it stays saved even if the relation is then rejected.
                    var outlookFolder = Settings.Instance.UpdateOrCreateOutlookContactFolder(newOutlookFolder);
                    // Re-picking the relation's current folder never counts as a duplicate.
                    // Otherwise the record is asked whether a relation already uses the folder;
                    // contacts scope that check to this group's Id.
                    var isExistingRelation =
                        !(relation.OutlookContactFolder != null &&
                          relation.OutlookContactFolder.OutlookFolderId == outlookFolder.OutlookFolderId) &&
                            relation.IsExistsForOutlookFolder(outlookFolder, SyncRelationGroupViewModel.Id);

                    if (isExistingRelation)
                    {
                        ShowError("relation already exists".Translate());
                        return;
                    }
                    // The id, the folder object and the display name are set together so that
                    // RightItemName matches the new folder.
                    relation.OutlookFolderId = outlookFolder.DbId;
                    relation.OutlookContactFolder = outlookFolder;
                    relation.RightItemDisplayName = outlookFolder.DisplayName;
                    // Runs after the folder is assigned, because the allowed directions are read
                    // from the record.
                    ValidateMergeDirection();
                    NotifyProperty("");
                }

            }
        }
        public void ChangeCalendarOutlookFolder(
    GoogleOutlookCalendarRelation relation,
    Constants.EnumItemType itemType)
        {
            var chooseFoldersDialog = new ChooseFoldersWizardDialog(null, itemType);
            var dialogResult = chooseFoldersDialog.ShowDialog();
            if (dialogResult == true)
            {
                var selectedFolder = (chooseFoldersDialog.DataContext as ChooseOutlookFolderBaseViewModel).ListViewItems.AllItemsAsList.FirstOrDefault(x => x.IsSelected);
                if (selectedFolder != null && selectedFolder.FolderObject != null)
                {
                    var newOutlookFolder = selectedFolder.FolderObject;
                    // Unlike contacts and tasks, calendars are refused only when neither one-way
                    // direction is enabled, whatever the folder's read-only flag says.
                    if (!IsEnabledToRight && !IsEnabledToLeft)
                    {
                        SimpleDialog.ShowInfo("you-cant-modify-read-only-calendars".Translate());
                        return;
                    }
                    var outlookCalendar = Settings.Instance.UpdateOrCreateOutlookCalendarFolder(newOutlookFolder);
                    // Calendars are matched by their string id rather than by OutlookFolderId.
                    var isExistingRelation =
                        !(relation.OutlookCalendar != null &&
                          relation.OutlookCalendar.OutlookCalendarIdString == outlookCalendar.OutlookCalendarIdString) &&
                            relation.IsExistsForOutlookFolder(outlookCalendar);

                    if (isExistingRelation)
                    {
                        ShowError("relation already exists".Translate());
                        return;
                    }
                    relation.OutlookCalendarId = outlookCalendar.DbId;
                    relation.OutlookCalendar = outlookCalendar;
                    relation.RightItemDisplayName = outlookCalendar.DisplayName;
                    ValidateMergeDirection();
                    NotifyProperty("");
                }

            }
        }

        public void ChangeOutlookTaskFolder(
            GoogleOutlookTasksRelation relation,
            Constants.EnumItemType itemType)
        {
            var chooseFoldersDialog = new ChooseFoldersWizardDialog(null, itemType);
            var dialogResult = chooseFoldersDialog.ShowDialog();
            if (dialogResult == true)
            {
                var selectedFolder = (chooseFoldersDialog.DataContext as ChooseOutlookFolderBaseViewModel).ListViewItems.AllItemsAsList.FirstOrDefault(x => x.IsSelected);
                if (selectedFolder != null && selectedFolder.FolderObject != null)
                {
                    var newOutlookFolder = selectedFolder.FolderObject;
                    // Same read-only rule as contacts. The duplicate check below has no group
                    // scope.
                    if (!IsEnabledBoth && newOutlookFolder.IsReadOnly)
                    {
                        SimpleDialog.ShowInfo("you-cant-modify-read-only-task-folder".Translate());
                        return;
                    }
                    var outlookTasksFolder = Settings.Instance.UpdateOrCreateOutlookTaskFolder(newOutlookFolder);
                    var isExistingRelation =
                        !(relation.OutlookTasksFolder != null &&
                          relation.OutlookTasksFolder.OutlookFolderId == outlookTasksFolder.OutlookFolderId) &&
                            relation.IsExistsForOutlookFolder(outlookTasksFolder);

                    if (isExistingRelation)
                    {
                        ShowError("relation already exists".Translate());
                        return;
                    }
                    relation.OutlookTasksFolderId = outlookTasksFolder.DbId;
                    relation.OutlookTasksFolder = outlookTasksFolder;
                    relation.RightItemDisplayName = outlookTasksFolder.DisplayName;
                    ValidateMergeDirection();
                    NotifyProperty("");
                }

            }
        }

        /// <summary>
        /// Exposes the underlying record, typed only as object.
        /// </summary>
        public object GetRelationModel()
        {
            return _relation;
        }

        /// <summary>
        /// Runs the action only when obj is of type T; otherwise it does nothing.
        /// </summary>
        private void DoWithObject<T>(object obj, Action<T> action) where T : class
        {
            if (obj is T)
                action(obj as T);
        }

        /// <summary>
        /// Leaves the direction alone when Both is allowed. Otherwise it picks Google if that
        /// one-way direction is allowed, else Outlook. Example: left allowed, both not allowed
        /// gives Google; neither allowed gives Outlook.
        /// </summary>
        private void ValidateMergeDirection()
        {
            if (!IsEnabledBoth)
                _relation.MergeDirection = IsEnabledToLeft ? Constants.CalendarSyncSource.Google : Constants.CalendarSyncSource.Outlook;
        }

        /// <summary>
        /// These three radio-style properties write only the record, with no notification and no
        /// cache update. Setting false is ignored, so only checking a button changes the direction.
        /// </summary>
        public bool IsCheckedToLeft
        {
            get { return _relation.MergeDirection == Constants.CalendarSyncSource.Google; }
            set
            {
                if (value)
                    _relation.MergeDirection = Constants.CalendarSyncSource.Google;
            }
        }
        public bool IsCheckedToRight
        {
            get { return _relation.MergeDirection == Constants.CalendarSyncSource.Outlook; }
            set
            {
                if (value)
                    _relation.MergeDirection = Constants.CalendarSyncSource.Outlook;
            }
        }
        public bool IsCheckedBoth
        {
            get { return _relation.MergeDirection == Constants.CalendarSyncSource.Both; }
            set
            {
                if (value)
                    _relation.MergeDirection = Constants.CalendarSyncSource.Both;
            }
        }
        /// <summary>
        /// The allowed directions come straight from the record on each read.
        /// </summary>
        public bool IsEnabledToLeft
        {
            get { return _relation.IsEnabledToGoogleMergeDirection; }
        }
        public bool IsEnabledToRight
        {
            get { return _relation.IsEnabledToOutlookMergeDirection; }
        }
        public bool IsEnabledBoth
        {
            get { return _relation.IsEnabledBothMergeDirection; }
        }

        /// <summary>
        /// Does nothing unless a subclass overrides it.
        /// </summary>
        public virtual void ChangeGoogleItem() { }



        /// <summary>
        /// The callback is stored before SetCommomProperties runs. Because no setters are used,
        /// constructing an item never invokes it.
        /// </summary>
        public SyncRelationItemViewModel(
            IRelationRecord relation,
            ISyncRelationGroupViewModel account,
            Action modifiedAction = null)
        {
            _relation = relation;
            _modifiedAction = modifiedAction;
            SetCommomProperties(
                relation,
                account);
        }

        /// <summary>
        /// Leaves _relation null. Members such as LeftItemName or IsChecked's setter would throw
        /// until a record is assigned.
        /// </summary>
        public SyncRelationItemViewModel()
        {

        }
    }
}
