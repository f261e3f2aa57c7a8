/*
 * Opens the contacts settings window: the conflict and source combo boxes are filled by the shared
 * actions manager, and OK only closes the window. A licence check then decides whether the user
 * may change the contact sync checkbox.
 */
using System.Windows;

using Shared;
using Shared.Extensions;
using Addin.Common.Configuration;
using System.Windows.Controls;
using Addin.Common.Managers;

namespace Addin.Common.DialogsWPF {
	public partial class ContactsForm : WPFControls.Templates.MultiLangCustomWindow {
		public ContactsForm() {
			InitializeComponent();
			SetupControls();

			Title = Shared.Constants.ProductInfo.DialogCaption + "Contacts Settings".Translate();
		}

		private void SetupControls() {
			AddinActionsManager.Instance.SetupConflictsCombo(comboBoxConflicts, null);
			// The source combo is passed the already prepared conflicts combo, so the conflicts
			// setup has to run first.
			AddinActionsManager.Instance.SetupSourceCombo(comboBoxContactsSource, comboBoxConflicts, null);
			btnOk.Click += (s, e) => Close();

			VerifyLicence();
		}

		private void OptionsChanged() {
		}

		/// <summary>
		/// With a failed licence, contact sync is forced on both in the shared settings and on
		/// screen, and the checkbox is locked; with a valid licence it stays editable and
		/// untouched.
		/// </summary>
		private void VerifyLicence() {
			var isValid = Shared.Core.Licensing.Verify();
			if (!isValid) {
				Settings.Instance.SyncContacts = true;
				checkBoxSyncContacts.IsChecked = true;
			}
			checkBoxSyncContacts.IsEnabled = isValid;
		}
	}
}
