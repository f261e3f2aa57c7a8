/*
 * Lets the user pick one Google account from a list. OK and a double-click on a tree item share
 * one handler. On success, DialogResult becomes true and SelectedItem holds the account's
 * UserName; with nothing selected, an error is shown and the window stays open.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using Shared.Core;
using Shared.Extensions;
using WPFControls.Templates.CustomizedWindow;
using Button = System.Windows.Controls.Button;
using GoogleAccount = SqliteProcessing.DbObjects.GoogleAccount;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;
using TreeView = System.Windows.Controls.TreeView;
using Binding = System.Windows.Data.Binding;
using CheckBox = System.Windows.Controls.CheckBox;
using UserControl = System.Windows.Controls.UserControl;
using Path = System.Windows.Shapes.Path;

namespace Addin.Common.DialogsWPF
{
	using System.Windows.Controls;
	using Shared.Constants;

	/// <summary>
	/// Interaction logic for ChooseGoogleAccountDialog.xaml
	/// </summary>
	public partial class ChooseGoogleAccountDialog : INotifyPropertyChanged
	{
		public ObservableCollection<GoogleAccount> ListViewItems { get; set; }
		/// <summary>
		/// Null until OK succeeds, then the UserName of the chosen account.
		/// </summary>
		public string SelectedItem { get; set; }

		public ChooseGoogleAccountDialog(IEnumerable<GoogleAccount> items)
		{
			InitializeComponent();

			// Copied into a new collection, so later changes to the passed sequence do not reach
			// the list.
			ListViewItems = new ObservableCollection<GoogleAccount>(items);

			WindowStartupLocation = WindowStartupLocation.CenterScreen;
			SelectedItem = null;
			btnOK.Click += treeViewFolders_DoubleClick;

			if (this.PropertyChanged != null)
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs("ListViewItems"));
			}
		}

		private void treeViewFolders_ItemDoubleClick(object sender, MouseButtonEventArgs e)
		{
			// Requires a click count of two or more, so single clicks only change the selection.
			if (e.ClickCount >= 2)
			{
				treeViewFolders_DoubleClick(sender, e);
			}
		}

		void treeViewFolders_DoubleClick(object sender, System.EventArgs e)
		{
			if (treeViewFolders.SelectedItem == null)
			{
				ErrorDialog.ShowError("Select account first".Translate(), true);
			}
			else
			{
				DialogResult = true;

				// The as-cast relies on tree items being the GoogleAccount objects from
				// ListViewItems.
				var acc = treeViewFolders.SelectedItem as GoogleAccount;
				SelectedItem = acc.UserName;
				this.Close();
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		private void Cancel_Click(object sender, RoutedEventArgs e)
		{
			this.Close();
		}

		private void treeViewFolders_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
		{
			// Keeps OK enabled only while a tree item is selected.
			btnOK.IsEnabled = treeViewFolders.SelectedItem != null;
		}
    }
}
