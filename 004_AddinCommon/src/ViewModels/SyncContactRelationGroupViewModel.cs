/*
 * Holds one Google account's list of contact sync relations and adds new ones. The constructor
 * takes Id and Title from the account. AddRelation runs a folder-choosing wizard and saves a
 * relation through Settings. It then copies the wizard's rule options onto that relation, wraps it
 * in an item view model, appends it to AccountItems and raises RelationAdded.
 * UpdateRelationsLeftDisplayName handles refresh events from the wizard and from each added item:
 * it reloads the account's relations and updates items whose left-side name changed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Shared.Extensions;
using Addin.Common.Configuration;
using SqliteProcessing.DbObjects;

using System.Windows;
using Addin.Common.DialogsWPF;
using Addin.Common.ViewModels.DialogWizards;
using Shared.Core;
using Addin.Common.ViewModels.ChooseFolder;
using Shared.Constants;
using SqliteProcessing;
using Settings = Addin.Common.Configuration.Settings;


namespace Addin.Common.ViewModels
{
    public partial class SyncContactRelationGroupViewModel : ViewModelBase, ISyncRelationGroupViewModel
    {
        #region Properties
        /// <summary>
        /// Account whose relations are listed; it filters the database query and is passed to the
        /// wizard and to new items.
        /// </summary>
        private GoogleAccount _googleAccount;
        /// <summary>
        /// Outlook folder chosen in the most recent successful AddRelation.
        /// </summary>
        private OutlookFolderInfo _folderToAdd;
        public Int64 Id { get; set; }
        public String Title { get; set; }
        public ObservableCollection<SyncRelationItemViewModel> AccountItems { get; set; }
        public event EventHandler<RelationAddedEventArgs> RelationAdded;

        public void UpdateRelationsLeftDisplayName(object sender, EventArgs e)
        {

            // Keys items by their relation's database id so reloaded relations can be matched to
            // them; ToDictionary throws if two items share an id.
            var dict = AccountItems.ToDictionary(x => x.Relation.DbId, x => x);

            var wrapper = Settings.Instance.DBWrapper;
            // Loads only relations whose google_account_id equals this account's id.
            var contactGroups = wrapper.GetObjects<GoogleOutlookContactRelation>(null, new Dictionary<string, object>() { { "google_account_id", _googleAccount.DbId } },false);

            GoogleOutlookContactRelation.LoadAssociations(wrapper, contactGroups, true);

            foreach (var relation in contactGroups)
            {
                // Relations with no matching item are skipped, and only items whose shown left
                // name differs from the reloaded display name are updated; the cast requires every
                // matched item to be a SyncContactRelationItemViewModel.
                if (dict.ContainsKey(relation.DbId) && dict[relation.DbId].LeftItemName != relation.LeftItemDisplayName)
                {
                    ((SyncContactRelationItemViewModel)dict[relation.DbId]).UpateRelation(relation);
                }
            }
        }

        #endregion

        #region Commands

        public void AddRelation()
        {
            var w = new ChooseFoldersWizardDialog(_googleAccount,EnumItemType.Contact);
            var vm = (ChooseContactFoldersWizardViewModel)w.DataContext;
            // Subscribed before ShowDialog so refreshes made while the wizard is open update the
            // list.
            vm.OnDbRefreshed+= new EventHandler(UpdateRelationsLeftDisplayName);
            var res = w.ShowDialog();//show

            // ShowDialog returns a nullable bool; both false and null count as cancel.
            if (res == true)
            {
                // The first wizard step supplies a single Outlook folder, the second step any
                // number of Google groups.
                FolderViewModel fo = vm.ListViewItems.AllItemsAsList.FirstOrDefault(x => x.IsSelected);
                List<FolderViewModel> fs = vm.ListViewItemsStep2.AllItemsAsList.Where(x => x.IsSelected).ToList();
                if (fo != null && fo.FolderObject is OutlookFolderInfo )
                {
                    

                    if (fs.Count(x=> x.FolderObject != null) > 0)
                    {

                        _folderToAdd =(OutlookFolderInfo)fo.FolderObject;
                        GoogleGroup group = null;
                        Boolean isRoot= false;
                        // If any selected group is a root, no specific group is used and isRoot is
                        // true only when exactly one selected root is not Other Contacts; for
                        // example root plus Other Contacts gives 1, so true. Otherwise the first
                        // selected group is used.
                        if(fs.Count(x=> ((GoogleGroup)x.FolderObject).IsRoot) > 0)
                        {
                            isRoot=fs.Count(x => x.FolderObject.IsRoot && !x.FolderObject.IsOtherContacts) == 1;
                        }
                        else
                        {
                            group = fs.First().FolderObject;
                        }

                        GoogleOutlookContactRelation relation = null;
                        // Receives the error text from the save call, or a translated generic
                        // message if the call throws.
                        string  e;
                        try
                        {
                            relation = Settings.Instance.AddGoogleOutlookContactRelation(_folderToAdd,group,isRoot,Title,out e);
                        }
                        catch
                        {
                            e = "error-saving".Translate();
                        }

                        // A null relation means nothing was created; the message is shown and no
                        // item is added.
                        if (relation == null)
                        {
                            ShowError(e);
                            return;
                        }

                        // If an item for the returned relation id is already listed, an error is
                        // shown instead of adding a second item.
                        if(AccountItems.Any(x=>x.Id == relation.DbId))
                        {
                            ShowError("relation already exists".Translate());
                            return;
                        }


                        // Rule options from the wizard are copied onto the returned relation
                        // object only when contact rule settings exist.
                        if (vm.RuleSettingsViewModel != null && vm.RuleSettingsViewModel is ContactRuleSettingsViewModel)
                        {
                            var settings = vm.RuleSettingsViewModel as ContactRuleSettingsViewModel;
                            relation.IsPictureSync = settings.IsPictureSync;
                            relation.IsBirthdaysSync = settings.IsBirthdaysSync;
                            relation.BypassPhoneType = settings.BypassPhoneType;

                            relation.IsGroupSync = settings.IsGroupSync;
                            relation.IsGroupCleaning = settings.IsGroupCleaning;
                            relation.DeleteGoogleContactWhenRemovingFromGroup = settings.DeleteGoogleContactWhenRemovingFromGroup;

                            relation.SyncOnlyGoogleMyContacts = settings.IsMyContactsOnly;

                            relation.IsEmailFilter = settings.IsEmailFilter;
                            relation.IsPhoneFilter = settings.IsPhoneFilter;

                        }

                        var o = new SyncContactRelationItemViewModel(relation,this,_googleAccount.DbId);

                        // Refreshes from the new item also reload display names for the whole
                        // list.
                        o.OnRefreshDb += new EventHandler(UpdateRelationsLeftDisplayName);

                        AccountItems.Add(o);

                        // Raised only after the item is in AccountItems, so handlers see it in the
                        // collection.
                        if(RelationAdded != null)
                        {
                            RelationAdded.Invoke(this, new RelationAddedEventArgs() { SyncRelationItemViewModel = o});
                        }

                        
                    }
                }
            }
        }
        #endregion

        #region Constructors

        /// <summary>
        /// AccountItems starts empty; items appear only through AddRelation or outside code.
        /// </summary>
        public SyncContactRelationGroupViewModel(GoogleAccount googleAccount)
            : base()
        {
            this.Id = googleAccount.DbId;
            this.Title = googleAccount.UserName;
            _googleAccount = googleAccount;
            AccountItems = new ObservableCollection<SyncRelationItemViewModel>();
        }

        #endregion

    }

}
