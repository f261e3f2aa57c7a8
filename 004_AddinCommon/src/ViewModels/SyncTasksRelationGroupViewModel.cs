/*
 * Holds one Google account's task relation rows. The constructor leaves AccountItems empty for the
 * caller to fill. UpdateRelationsList rebuilds the rows on the dispatcher captured at
 * construction, keeping only the relations whose account UserName matches this group. It
 * subscribes each new row's OnRefreshDb back to itself and then invokes the modified callback.
 * AddRelation opens the folder wizard with its refresh and relation-added events wired to the same
 * rebuild.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using Addin.Common.DialogsWPF;
using DBWrapper.Interfaces;
using SqliteProcessing.DbObjects;
using Addin.Common.Configuration;
using Shared.Constants;
using Settings = Addin.Common.Configuration.Settings;

namespace Addin.Common.ViewModels
{
    public class SyncTasksRelationGroupViewModel : ViewModelBase, ISyncRelationGroupViewModel
    {
        /// <summary>
        /// A separate field from the private one in ViewModelBase; both come from the constructing
        /// thread's dispatcher.
        /// </summary>
        protected Dispatcher _uiDispatcher;
        public long Id { get; set; }

        public string Title { get; set; }
        
        public ObservableCollection<SyncRelationItemViewModel> AccountItems { get; set; }

        private GoogleAccount _googleAccount;

        private Action _modifiedAction;

        public void UpdateRelationsList(object sender, EventArgs e)
        {
            // Invoke runs synchronously on the UI thread, so the handler can be raised from any
            // thread while the ObservableCollection is changed only on its own thread.
            _uiDispatcher.Invoke(new Action(() =>
            {
                AccountItems.Clear();
                // Relations are matched by UserName, not DbId.
                foreach (var relation in Settings.Instance.GetGoogleOutlookTasksRelations(true)
                    .Where(x => x.GoogleAccount.UserName == _googleAccount.UserName)
                    .ToList())
                {
                    var relationVm = new SyncTaskRelationItemViewModel(relation, this, _modifiedAction, _googleAccount.DbId);
                    relationVm.OnRefreshDb += UpdateRelationsList;
                    AccountItems.Add(relationVm);
                }

                // The owner is notified after every rebuild, even when no relations remain.
                if (_modifiedAction != null)
                {
                    _modifiedAction.Invoke();
                }
            }));
        }

        public void AddRelation()
        {
            // Any exception from creating or showing the wizard is caught, and only the generic
            // error dialog is shown.
            DoSafe(() => {

                var chooseFoldersWizardDialog = new ChooseFoldersWizardDialog(_googleAccount, EnumItemType.Task);
                chooseFoldersWizardDialog.ChooseFoldersWizardBaseViewModel.OnDbRefreshed += UpdateRelationsList;
                chooseFoldersWizardDialog.ChooseFoldersWizardBaseViewModel.OnRelationAdded += UpdateRelationsList;
                chooseFoldersWizardDialog.ShowDialog();
            });
        }

        public SyncTasksRelationGroupViewModel(GoogleAccount googleAccount, Action modifiedAction)
        {
            _uiDispatcher = Dispatcher.CurrentDispatcher;
            _googleAccount = googleAccount;
            _modifiedAction = modifiedAction;

            Id = googleAccount.DbId;
            Title = googleAccount.UserName;

            AccountItems = new ObservableCollection<SyncRelationItemViewModel>();
        }
    }
}
