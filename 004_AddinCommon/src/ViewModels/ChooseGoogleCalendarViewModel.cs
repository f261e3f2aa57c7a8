/*
 * Drives a two-step wizard for picking a Google calendar: step one lists the Google accounts held
 * in Settings, and step two reads the chosen account's calendars from the database. The
 * constructor sets single-select mode, installs LoadFirstStepItems as the tree loader and loads
 * the accounts. When step one is confirmed, the first selected account becomes the current
 * account, and the cached step-two list is cleared so the calendars are read again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Addin.Common.Configuration;
using Shared.Core;
using Shared.Extensions;
using SqliteProcessing.DbObjects;
using Addin.Common.DialogsWPF;

namespace Addin.Common.ViewModels
{
  internal class ChooseGoogleCalendarViewModel : ChooseFoldersWizardViewModel
  {
    #region Properties

    public GoogleAccount Step1GoogleItem { get; set; }

    protected override string Step1LabelText
    {
      get { return "choose-google-account".Translate(); }
    }


    #endregion

    #region Methods

    /// <summary>
    /// Builds a new collection on every call, with one tree node per Google account.
    /// </summary>
    private void LoadFirstStepItems(bool forceRefresh)
    {
      _foldersTree = new System.Collections.ObjectModel.ObservableCollection<FolderViewModel>();
      foreach (GoogleAccount account in Settings.Instance.GetGoogleAccounts())
        _foldersTree.Add(new FolderViewModel(account));
    }

    private void LoadAccounts()
    {
      // After the tree is reloaded, the selection count and the selected node are reset and the
      // list view is told to refresh.
      GetFoldersTree(true);
      _selectedItemsCounter = 0;
      SelectedFolderViewModel = null;
      NotifyProperty("ListViewItems");
      UpdateReadOnlyItemsNames();
    }

    protected override IEnumerable<object> GetStep2GoogleCollections()
    {
      List<GoogleCalendar> result = GoogleCalendar.GetCalendarsForAccount(Settings.Instance.DBWrapper, Step1Item.DbId);
      // When auto-refresh is on and the account has no stored calendars, a refresh is started, but
      // the list returned here is the one read before that refresh.
      if (AutoRefreshStep2CollectionRequired && result.Count == 0)
        RefreshStep2Collection();
      return result;
    }

    protected override void RefreshStep1Collection()
    {
      LoadAccounts();
    }

    protected override List<object> GetStep1SelectedItems()
    {
      // Cleared so step two reloads the calendars of the newly chosen account.
      cachedGoogleCollectionsList = null;
      var result =
        _foldersTree.Where(item => item.IsSelected).Select(x => x.GetItem()).ToList();
      // With single-select mode, at most one node is selected, so this is that account, or null if
      // none is selected.
      _currentAccount = (GoogleAccount)result.FirstOrDefault();
      return result;
    }

    protected override void AddRelation()
    {

    }

    #endregion

    #region Constructors

    public ChooseGoogleCalendarViewModel(System.Windows.Window parentWindow, GoogleAccount currentAccount,short wizardStep = 1, Action callBackAction = null) : base(parentWindow, currentAccount, wizardStep, callBackAction)
    {
      // Hiding the new-item button leaves step one with only the existing accounts to choose from.
      IsMultiSelectMode = false;
      _getItemsTreeAction = LoadFirstStepItems;
      _newItemButtonVisibility = System.Windows.Visibility.Hidden;
      LoadAccounts();
    }
    #endregion
  }
}
