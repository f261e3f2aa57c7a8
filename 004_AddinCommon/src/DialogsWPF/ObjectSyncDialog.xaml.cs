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
    }
}
