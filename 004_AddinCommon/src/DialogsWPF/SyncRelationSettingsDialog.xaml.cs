/*
 * Edits the settings of one contact relation. A view model built from the relation serves as the
 * DataContext. The conflict-resolution combo box is wired by hand: it starts on the relation's
 * current value, and each change of selection writes straight back to the passed relation object.
 */
using System;
using System.Windows;
using Shared.Constants;
using SqliteProcessing.DbObjects;
using WPFControls.Templates;
using Addin.Common.Managers;
using Addin.Common.ViewModels;
using Shared.Extensions;

namespace Addin.Common.DialogsWPF
{
    public partial class SyncRelationSettingsDialog : MultiLangCustomWindow
    {
	    private void Close(object sender, RoutedEventArgs e)
	    {
		    Close();
	    }

	    public SyncRelationSettingsDialog(GoogleOutlookContactRelation relation)
        {
			InitializeComponent();

			Title = ProductInfo.DialogCaption + "contacts-settings".Translate();
            DataContext = new SyncRelationSettingsViewModel(relation);

			//Conflict Resolution settings
            var selChanged = new Action<object>(o => relation.ConflictResolutionType = (EnumConflictTypes)AddinActionsManager.Instance.GetComboBoxValue(o));
			// The enum value is passed as an int so the combo box opens with the relation's stored
			// choice selected.
			AddinActionsManager.Instance.SetupComboBox(comboBoxConflicts, selChanged, typeof(EnumConflictTypes), (int)relation.ConflictResolutionType, null);
        }
    }
}
