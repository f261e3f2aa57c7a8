/*
 * One window serves several Outlook and Google folder pickers and wizards. The constructor picks a
 * view model by item type, makes it the data context and closes the window when the view model
 * raises ChangeDialogResult. Button and tree events are forwarded to that view model, which
 * decides whether OK moves to another step or ends the dialog. Back is passed on only for the four
 * wizard types.
 */
using System.Windows;
using System.Windows.Controls;
using Addin.Common.ViewModels.ChooseFolder;
using Addin.Common.ViewModels.DialogWizards;
using Microsoft.Office.Interop.Outlook;
using Shared.Constants;
using SqliteProcessing.DbObjects;
using WPFControls.Templates.CustomizedWindow;

namespace Addin.Common.DialogsWPF
{
	/// <summary>
	/// Interaction logic for ChooseFoldersWizardDialog.xaml
	/// </summary>
	public partial class ChooseFoldersWizardDialog
	{
		/// <summary>
		/// Set once in the constructor; it is both the DataContext and the target of every
		/// forwarded event.
		/// </summary>
		public ChooseFoldersBaseViewModel ChooseFoldersWizardBaseViewModel { get; set; }

		/// <summary>
		/// Kept for WizardBack, which passes Back on only for the wizard types.
		/// </summary>
		private EnumItemType _itemType;
		public ChooseFoldersWizardDialog(GoogleAccount currentAccount, EnumItemType itemType)
		{
			InitializeComponent();
			_itemType = itemType;
			// Callers must pass one of the ten listed types; any other leaves the view model null,
			// and the subscription below then throws.
			switch (itemType)
			{
				case EnumItemType.Contacts:
					ChooseFoldersWizardBaseViewModel = new ChooseContactFoldersWizardViewModel(currentAccount);
					break;
				case EnumItemType.Calendar:
					ChooseFoldersWizardBaseViewModel = new ChooseFoldersWizardViewModel(currentAccount);
					break;
				case EnumItemType.Tasks:
					ChooseFoldersWizardBaseViewModel = new ChooseTaskFoldersWizardViewModel(currentAccount);
					break;
				case EnumItemType.GoogleSyncCalendar:
					ChooseFoldersWizardBaseViewModel = new ChooseGoogleCalendarWizardViewModel(currentAccount);
					break;
				case EnumItemType.ChooseGoogleGroup:
					ChooseFoldersWizardBaseViewModel = new ChooseGoogleGroupViewModel(currentAccount);
					break;
				case EnumItemType.ChooseGoogleCalendar:
					ChooseFoldersWizardBaseViewModel = new ChooseGoogleCalendarViewModel(currentAccount);
					break;
				case EnumItemType.ChooseGoogleTask:
					ChooseFoldersWizardBaseViewModel = new ChooseGoogleTaskViewModel(currentAccount);
					break;
				case EnumItemType.ChangeContactFolderDialog:
					ChooseFoldersWizardBaseViewModel = new ChangeOutlookContactFolderViewModel();
					break;
				case EnumItemType.ChangeCalendarFolderDialog:
					ChooseFoldersWizardBaseViewModel = new ChangeOutlookCalendarFolderViewModel();
					break;
				case EnumItemType.ChangeTaskFolderDialog:
					ChooseFoldersWizardBaseViewModel = new ChangeOutlookTaskFolderViewModel();
					break;
			}

			this.DataContext = ChooseFoldersWizardBaseViewModel;
		    ChooseFoldersWizardBaseViewModel.ChangeDialogResult += (s, e) =>
		    {
			    // Only the first raise sets the result and closes the window; any later raise is
			    // ignored.
			    if (!this.DialogResult.HasValue)
			    {
				    this.DialogResult = e.Item;
				    this.Close();
			    }
		    };
        }

		private void TreeViewItem_OnItemSelected(object sender, RoutedEventArgs e)
		{
			// Stores the element that raised Selected in the tree's Tag.
			treeViewFolders.Tag = e.OriginalSource;
		}

		private void TreeViewSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
		{
			ChooseFoldersWizardBaseViewModel.SelectedItemChanged(sender, e);
		}

		/// <summary>
		/// OK/Next: the view model moves to the next step, or sets the result and closes the dialog.
		/// </summary>
		private void OkBtnClick(object sender, RoutedEventArgs e)
		{
			ChooseFoldersWizardBaseViewModel.TreeViewDoubleClick(sender, e);
		}

		/// <summary>
		/// A double-click in the tree acts as OK/Next only where OK is enabled.
		/// </summary>
		private void TreeViewMouseDoubleClick(object sender, RoutedEventArgs e)
		{
			if (ChooseFoldersWizardBaseViewModel.IsOkBtnEnabled)
				OkBtnClick(sender, e);
		}

		/// <summary>
		/// AddWizardNewItem and RefreshWizardLists are declared by each view model type, not by their
		/// common base, so they are called late-bound.
		/// </summary>
		private void AddWizardNewItemClick(object sender, RoutedEventArgs e)
		{
			((dynamic)ChooseFoldersWizardBaseViewModel).AddWizardNewItem();
		}

		private void RefreshWizardListsClick(object sender, RoutedEventArgs e)
		{
			((dynamic)ChooseFoldersWizardBaseViewModel).RefreshWizardLists();
		}

		private void WizardBackClick(object sender, RoutedEventArgs e)
		{
			// The as-cast gives null for a view model that is not a
			// ChooseFoldersWizardBaseViewModel, so only these four types reach it.
			switch (_itemType)
			{
				case EnumItemType.Contacts:
				case EnumItemType.Calendar:
				case EnumItemType.Tasks:
				case EnumItemType.GoogleSyncCalendar:
					(ChooseFoldersWizardBaseViewModel as ChooseFoldersWizardBaseViewModel).WizardBack();
					break;
			}
		}
	}
}
