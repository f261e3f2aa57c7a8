/*
 * Lets the user pick an Outlook folder that holds a given item type, and can create subfolders in
 * that tree. The constructor passes its options to Init. AddNewFolder creates the folder in
 * Outlook under the selected node, then adds a matching node to the tree. A double-click accepts
 * the dialog only when the selection includes a folder of the requested item type.
 * GetSelectedFolder then returns the first selected folder, or null if there is none.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using Microsoft.Office.Interop.Outlook;
using Addin.Common.DialogsWPF;
using Addin.Common.Extensions;
using Shared.Extensions;
using Folder = Microsoft.Office.Interop.Outlook.Folder;
using Addin.Common.Configuration;
using RalneLia.Factories.Outlook;
using SqliteProcessing.DbObjects;
using Addin.Common.Services;
using Shared.Core;
using Task = Microsoft.Office.Interop.Outlook.Task;

namespace Addin.Common.ViewModels
{
  public class ChooseOutlookFolderViewModel : ChooseFoldersBaseViewModel
  {
    #region Public methods

    public OutlookFolderInfo GetSelectedFolder()
    {
      return GetAllSelectedFolders(true).FirstOrDefault();
    }

    public void AddNewFolder(object sender, EventArgs e)
    {
      // A new folder needs a parent, so nothing happens until a tree node is selected.
      if (SelectedFolderViewModel == null)
      {
        ErrorDialog.ShowError("Select folder first".Translate());
        return;
      }

      var dlg = new EnterTextDialog();
      var result = dlg.ShowDialog();
      if (result.HasValue && result.Value)
      {
        var parentEntryId = SelectedFolderViewModel.Folder.FolderId;

        // The new folder's type comes from the requested item type, so it matches the folders this
        // dialog offers.
        OutlookFolderInfo folderInfo = OutlookFactory.CreateFolder(parentEntryId, dlg.EnteredText, _outlookItemType.GetItemFolderType());

        // A null result means Outlook did not create the folder; the error shows the name that was
        // entered.
        if (folderInfo == null)
        {
          ErrorDialog.ShowError(string.Format(@"{0} ""{1}""", "сant create folder".Translate(), dlg.EnteredText));
          return;
        }

        folderInfo.FolderType = _outlookItemType;

        // add new item
        FolderViewModel newItem = new FolderViewModel(folderInfo, folderInfo.FolderType, IsMultiSelectMode, ShowReadOnly);
        // A newly created folder holds no items, so its header shows a count of zero.
        newItem.Header = folderInfo.FolderName + " (0)";
        newItem.TemplateIndex = _outlookItemType.GetTemplateIndex();
        // Binding events lets the new node react to selection the same way as nodes that were
        // loaded earlier.
        BindEvents(new List<FolderViewModel> { newItem });
        
        // A parent that had no children gets an empty collection before the new node is added.
        SelectedFolderViewModel.Items = SelectedFolderViewModel.Items ?? new ObservableCollection<FolderViewModel>();
        SelectedFolderViewModel.Items.Add(newItem);
      }
    }

    public override void TreeViewDoubleClick(object sender, EventArgs e)
    {
      // Selected folders of other item types don't count, so the dialog stays open unless one
      // matching folder is selected.
      if (GetAllSelectedFolders(false).Where(x => x != null && x.FolderType == _outlookItemType).ToList().Count == 0)
      {
        ErrorDialog.ShowError("Select folder first".Translate());
        return;
      }
      // The dialog result is set before closing so the caller sees that a folder was accepted.
      _parentWindow.DialogResult = true;
      _parentWindow.Close();
    }

    public void Close(object sender, EventArgs e)
    {
      // Closes without setting the dialog result, unlike a double-click, which accepts the choice.
      _parentWindow.Close();
    }

    public ChooseOutlookFolderViewModel()
    {
    }

    public ChooseOutlookFolderViewModel(bool allowCreateNewFolder, OlItemType outlookItemType, bool isMultiSelect,
      System.Windows.Window parentWindow, bool showReadOnly = true)
    {
      Init(allowCreateNewFolder, isMultiSelect, parentWindow, showReadOnly, outlookItemType);       
    }    
    #endregion
  }
}
