/*
 * Hosts a view model that receives this window, the chosen Google account and an optional
 * callback. The three button handlers only forward to that view model, which owns the calendar
 * list, the new relation and closing the window.
 */
using System;
using System.Windows;
using Addin.Common.ViewModels;
using Shared.Constants;
using SqliteProcessing.DbObjects;
using WPFControls.Templates.CustomizedWindow;
using Shared.Extensions;

namespace Addin.Common.DialogsWPF
{
    /// <summary>
    /// Interaction logic for AddCalendarsRelationDialog.xaml
    /// </summary>
    public partial class AddCalendarsRelationDialog
    {
		public AddCalendarsRelationDialog(GoogleAccount currentAccount, Action callBackAction = null)
		{
			InitializeComponent();
		    this.Title = ProductInfo.DialogCaption + "calendars-to-sync".Translate();
            this.DataContext = new AddCalendarsRelationViewModel(this, currentAccount, callBackAction);
		}

        /// <summary>
        /// Cast on each use, so it assumes DataContext still holds the view model set in the
        /// constructor.
        /// </summary>
        private AddCalendarsRelationViewModel ViewModel => (AddCalendarsRelationViewModel)DataContext;

        private void OnRefreshClick(object sender, RoutedEventArgs e)
        {
            ViewModel.RefreshCalendars();
        }

        private void OnAddClick(object sender, RoutedEventArgs e)
        {
            ViewModel.AddRelationAndClose();
        }

        private void OnCancelClick(object sender, RoutedEventArgs e)
        {
            ViewModel.Close();
        }
    }
}
