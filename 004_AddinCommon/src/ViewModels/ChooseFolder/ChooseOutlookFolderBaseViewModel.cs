/*
 * Shared base for choosers of Outlook folders of one item type, which the constructor hands to
 * Init. Subclasses set LabelText and NewItemBtnLabel and supply AddWizardNewItem.
 */
using System;
using System.Windows;
using Addin.Common.ViewModels.DialogWizards;
using Microsoft.Office.Interop.Outlook;
using Shared.Extensions;

namespace Addin.Common.ViewModels.ChooseFolder
{
	public abstract class ChooseOutlookFolderBaseViewModel : ChooseFoldersBaseViewModel
	{
		public abstract void AddWizardNewItem();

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

		public string LabelText { get; protected set; }

		public string NewItemBtnLabel { get; protected set; }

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

		public void RefreshWizardLists()
		{
			// A refresh just rebuilds the folder tree.
			GetFoldersTree();
		}

		public override void TreeViewDoubleClick(object sender, EventArgs e)
		{
			SetDialogResultAndClose(true);
		}

		protected ChooseOutlookFolderBaseViewModel(OlItemType outlookItemType)
		{
			// Unlike the Google choosers, enabling OK depends on IsSelectedItemCanBeChosen rather
			// than on the selection count.
			ListViewItems.SelectionChanged += (s, e) => { IsOkBtnEnabled = IsSelectedItemCanBeChosen; };

			Init(true, false, true, outlookItemType);
		}
	}
}
