using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using Shared.Constants;
using WPFControls.Templates;
using Addin.Common.Managers;
using Addin.Common.ViewModels;
using Shared.Extensions;

namespace Addin.Common.DialogsWPF
{
	/// <summary>
	/// Interaction logic for ObjectSyncDialog.xaml
	/// </summary>
	[SuppressMessage("ReSharper", "RedundantExtendsListEntry")]
    public partial class ObjectSyncDialog : MultiLangCustomWindow
    {
	    #region Constructor
		/// <summary>
		/// Constructor for sync dialog, configures dialog based on syncObject type
		/// </summary>
		/// <param name="syncObjectType"></param>
		/// <param name="actnPostUpdate"></param>
		public ObjectSyncDialog(EnumItemType syncObjectType, Action actnPostUpdate = null)
		{
			// InitializeComponent runs first so the title and DataContext are set on a fully built
			// window.
			InitializeComponent();
            // An enum value other than these three leaves the title from the XAML and no
            // DataContext, so every binding in the window stays empty.
            switch (syncObjectType)
            {
                case EnumItemType.Contacts:
                    Title = ProductInfo.DialogCaption + "contacts-settings".Translate();
                    // Each view model gets this window and the optional callback; a null callback
                    // is passed on as it stands.
                    DataContext = new ContactsSyncViewModel(this, actnPostUpdate);
                    break;
                case EnumItemType.Calendars:
                    Title = ProductInfo.DialogCaption + "calendars-settings".Translate();
                    DataContext = new CalendarSyncViewModel(this, actnPostUpdate);
                    break;
                case EnumItemType.Tasks:
                    Title = ProductInfo.DialogCaption + "tasks-settings".Translate();
                    DataContext = new TasksSyncViewModel(this, actnPostUpdate);
                    break;
            }
		}
	    #endregion

	    #region Event handlers
		/// <summary>
		/// Runs the view model's Loaded step: the post-update callback on close and the hint on the
		/// add-account button while no account exists.
		/// </summary>
		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			(DataContext as BaseSyncViewModel)?.Loaded();
		}

		private void OnAddAccountClick(object sender, RoutedEventArgs e)
		{
			(DataContext as BaseSyncViewModel)?.AddGoogleAccount();
		}

		private void OnCloseClick(object sender, RoutedEventArgs e)
		{
			Close();
		}

		/// <summary>
		/// The account group whose "add rule" button was clicked.
		/// </summary>
		private void OnAddRelationClick(object sender, RoutedEventArgs e)
		{
			((ISyncRelationGroupViewModel)((FrameworkElement)sender).DataContext).AddRelation();
		}

		/// <summary>
		/// The rule (relation item) whose row holds the clicked button.
		/// </summary>
		private static SyncRelationItemViewModel RelationOf(object sender)
		{
			return (SyncRelationItemViewModel)((FrameworkElement)sender).DataContext;
		}

		private void OnChangeGoogleItemClick(object sender, RoutedEventArgs e)
		{
			RelationOf(sender).ChangeGoogleItem();
		}

		private void OnChangeOutlookFolderClick(object sender, RoutedEventArgs e)
		{
			RelationOf(sender).ChangeOutlookFolder();
		}

		private void OnShowRelationSettingsClick(object sender, RoutedEventArgs e)
		{
			RelationOf(sender).ShowRelationSettings();
		}

		private void OnDeleteClick(object sender, RoutedEventArgs e)
		{
			RelationOf(sender).Delete(sender, e);
		}
	    #endregion
    }
}
