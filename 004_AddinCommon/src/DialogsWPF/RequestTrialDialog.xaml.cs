/*
 * Collects a trial request: an account from a preset list, a first and last name, and a company.
 * The request can only be sent after the privacy policy is accepted and the mail address passes
 * validation. Both static members must be set by the caller before use. GoogleAccounts is read
 * when the window is built, and RequestTrial receives the entered values after the window closes.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Documents;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using Shared.Extensions;

namespace Addin.Common.DialogsWPF {
	public partial class RequestTrialDialog : WPFControls.Templates.MultiLangCustomWindow {
		/// <summary>
		/// Called with mail, "First Last" name and company; with no handler set, Activate just
		/// closes.
		/// </summary>
		public static Action<string, string, string> RequestTrial;

		public static List<string> GoogleAccounts { get; set; }

		public RequestTrialDialog() {
			InitializeComponent();
			checkTextAagreeToProvide.Text = "agree-to-provide".Translate("I agree to the ##Privacy Policy##");

			checkAagreeToProvide.FontStyle = FontStyles.Italic;
			checkAagreeToProvide.IsChecked = false;

			// added to avoid duplicates for tranlations - replacement inside the string instead of messy code now
			var agree = checkTextAagreeToProvide.Text;
			checkTextAagreeToProvide.Inlines.Clear();
			int i = 0;
			var splitteds = Regex.Split(agree, @"##").ToList().Select(s => s.Trim('\x20', '\t', '\n', '\r')).ToList();
			if (splitteds != null && splitteds.Count > 1) {
				checkTextAagreeToProvide.Inlines.Add(new Run(splitteds[i++] + ' ') { FontStyle = FontStyles.Italic });

				string sPolicyLinkUri = Shared.Constants.ProductInfo.uriPrivacyPolicy;
				var linkPolicy = new Hyperlink(new Run(splitteds[i++])) { NavigateUri = new Uri(sPolicyLinkUri), FontStyle = FontStyles.Italic };
				linkPolicy.RequestNavigate += (s, e) => { Process.Start(sPolicyLinkUri); };
				checkTextAagreeToProvide.Inlines.Add(linkPolicy);
				if (splitteds.Count > 2) {
					checkTextAagreeToProvide.Inlines.Add(new Run(' ' + splitteds[i++]) { FontStyle = FontStyles.Italic });
				}
			}

			buttonActivate.IsEnabled = false;

			foreach (var account in GoogleAccounts) {
				cmbGoogleAccount.Items.Add(account);
			}

			// The checkbox was set to unchecked above, so Activate stays disabled here until the
			// checkbox or a text field changes.
			if (cmbGoogleAccount.Items.Count > 0) {
				cmbGoogleAccount.SelectedIndex = 0;
				buttonActivate.IsEnabled = checkAagreeToProvide.IsChecked.GetValueOrDefault();
			}
		}

		private void buttonClose_Click(object sender, EventArgs e) {
			Close();
		}

		private void buttonActivate_Click(object sender, EventArgs e) {
			// The values are read before Close so the callback receives what was entered.
			string sMail = cmbGoogleAccount.Text.Trim();
			string sUserName = $"{textBoxFirstName.Text.Trim()} {textBoxLastName.Text.Trim()}";
			string sCompanyName = textBoxCompany.Text.Trim();

			Close();

			if (RequestTrial != null) {
				RequestTrial(sMail, sUserName, sCompanyName);
			}
		}

		/// <summary>
		/// The same rule as the text handler: the box must be checked and the account text a valid
		/// mail, so either event alone can enable or disable Activate.
		/// </summary>
		private void checkAagreeToProvide_CheckedChanged(object sender, RoutedEventArgs e) {
			buttonActivate.IsEnabled =
				checkAagreeToProvide.IsChecked.GetValueOrDefault() &&
				Shared.Core.Licensing.IsMailValid(cmbGoogleAccount.Text.Trim());
		}

		private void textBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e) {
			buttonActivate.IsEnabled =
				checkAagreeToProvide.IsChecked.GetValueOrDefault() &&
				Shared.Core.Licensing.IsMailValid(cmbGoogleAccount.Text.Trim());
		}
	}
}
