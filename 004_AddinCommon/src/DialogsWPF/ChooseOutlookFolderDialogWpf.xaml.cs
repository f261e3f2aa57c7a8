/*
 * Wraps ChooseOutlookFolderViewModel in a window for picking one or more Outlook folders of one
 * item type. The constructor passes the options on, and each button and tree event is forwarded to
 * the view model. The window closes with whatever result the view model raises through
 * ChangeDialogResult. Callers then read SelectedFolder or SelectedFolders, which the view model
 * builds on each read.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Addin.Common.ViewModels.ChooseFolder;
using Microsoft.Office.Interop.Outlook;
using Shared.Constants;
using Shared.Core;
using WPFControls.Templates.CustomizedWindow;

namespace Addin.Common.DialogsWPF
{
	/// <summary>
	/// Interaction logic for ChooseOutlookFolderDialogWpf.xaml
	/// </summary>
	public partial class ChooseOutlookFolderDialogWpf
	{
		public ChooseOutlookFolderViewModel ChooseOutlookFolderViewModel { get; set; }

		/// <summary>
		/// Built by the view model on every read, so read it after the dialog closes to get the
		/// final choice.
		/// </summary>
		public OutlookFolderInfo SelectedFolder { get { return ChooseOutlookFolderViewModel.GetSelectedFolderWithFullName(); } }
		public List<OutlookFolderInfo> SelectedFolders { get { return ChooseOutlookFolderViewModel.GetAllSelectedFoldersWithFullName(); } }

		private void TreeViewItem_OnItemSelected(object sender, RoutedEventArgs e)
		{
			// Stores the element that raised Selected in the tree's Tag.
			treeViewFolders.Tag = e.OriginalSource;
		}

		private void TreeViewSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
		{
			ChooseOutlookFolderViewModel.SelectedItemChanged(sender, e);
		}

		/// <summary>
		/// OK and a double-click in the tree: the view model closes the dialog with true once a folder
		/// of the item type is selected.
		/// </summary>
		private void OkBtnClick(object sender, RoutedEventArgs e)
		{
			ChooseOutlookFolderViewModel.TreeViewDoubleClick(sender, e);
		}

		private void CancelClick(object sender, RoutedEventArgs e)
		{
			ChooseOutlookFolderViewModel.Close(sender, e);
		}

		private void NewFolderClick(object sender, RoutedEventArgs e)
		{
			ChooseOutlookFolderViewModel.AddNewFolder();
		}

		/// <summary>
		/// Defaults give single selection, read-only folders shown and contact folders.
		/// </summary>
		public ChooseOutlookFolderDialogWpf(bool allowCreateNewFolder, bool isMultiSelect = false, bool showReadOnly = true, Microsoft.Office.Interop.Outlook.OlItemType outlookItemType = Microsoft.Office.Interop.Outlook.OlItemType.olContactItem)
		{
			InitializeComponent();

			// The view model takes the item type second, ahead of the multi-select and read-only
			// flags.
			ChooseOutlookFolderViewModel = new ChooseOutlookFolderViewModel(allowCreateNewFolder, outlookItemType, isMultiSelect, showReadOnly);
			ChooseOutlookFolderViewModel.ChangeDialogResult += (s, e) =>
				{
					this.DialogResult = e.Item;
					this.Close();
				};

			this.DataContext = ChooseOutlookFolderViewModel;
		}
	}
}
