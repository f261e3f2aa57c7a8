/*
 * Builds a generic yes/no dialog whose title, message, extra info, optional link, checkbox text
 * and button labels come from optional constructor arguments; empty arguments keep the defaults.
 * Yes sets DialogResult true and No false. After the dialog closes, the caller reads CheckBoxValue
 * to see whether "don't show again" was ticked.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Web;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Navigation;

using Addin.Common.Properties;

namespace Addin.Common.DialogsWPF {
	public partial class YesNoDialog : WPFControls.Templates.MultiLangCustomWindow {
		/// <summary>
		/// Defaults to the translated "don't show again" text and is replaced only by a non-empty
		/// checkBoxText argument.
		/// </summary>
		private string _checkBoxText = Shared.Extensions.StringExtensions.Translate("dont-show-this-message-again");

		public bool CheckBoxValue {
			get { return dontShowCheckbox.IsChecked.GetValueOrDefault(); }
		}

		public string CheckBoxText {
			get { return _checkBoxText; }
		}

		public YesNoDialog(string title = "", string content = "", string additionalInfo = "", string hyperlink = "", string hyperlinkText = "", string checkBoxText = "", string textYes = "", string textNo = "") {
			InitializeComponent();
			// Makes this window the binding source for its own XAML, so public properties such as
			// CheckBoxText can be bound.
			DataContext = this;

			Title = Shared.Constants.ProductInfo.GenerateDialogCaption(title);
			if (!string.IsNullOrEmpty(additionalInfo)) {
				msgInfo.Text = additionalInfo;
				// NaN means auto height in WPF, letting the hidden info block grow to fit its
				// text.
				msgInfo.Height = Double.NaN;
				msgInfo.Visibility = Visibility.Visible;
			}
			// The link is added only when both the address and its text are given. It is appended
			// after any additionalInfo text, and the margin leaves space below it.
			if (!string.IsNullOrEmpty(hyperlink) && !string.IsNullOrEmpty(hyperlinkText)) {
				msgInfo.Height = Double.NaN;
				msgInfo.Visibility = Visibility.Visible;
				var link = new Hyperlink(new Run(hyperlinkText)) { NavigateUri = new Uri(hyperlink) };
				link.RequestNavigate += Hyperlink_RequestNavigate;
				msgInfo.Inlines.Add(link);
				msgInfo.Margin = new Thickness(0, 0, 0, 8);
			}

            if (!string.IsNullOrEmpty(checkBoxText)) {
                _checkBoxText = checkBoxText;
            }
            if (!string.IsNullOrEmpty(textYes)) {
                yesButton.Content = textYes;
            }
            if (!string.IsNullOrEmpty(textNo)) {
                noButton.Content = textNo;
            }

			yesButton.Click += (s, e) => {
				DialogResult = true;
				Close();
			};
			noButton.Click += (s, e) => {
				DialogResult = false;
				Close();
			};

			Loaded += (s, e) => {
				// Only the first Bold pair is used. That span, tags included, is cut from the
				// content and shown in bold ahead of the rest: "Save <Bold>now</Bold>?" displays
				// bold "now" followed by "Save ?".
				if (content.Contains("<Bold>") && content.Contains("</Bold>")) {
					msgText.Inlines.Clear();
					var boldedText = content.Substring(content.IndexOf("<Bold>"), content.IndexOf("</Bold>") - content.IndexOf("<Bold>") + string.Format("</Bold>").Length);
					content = content.Replace(boldedText, string.Empty);
					boldedText = boldedText.Replace("<Bold>", string.Empty);
					boldedText = boldedText.Replace("</Bold>", string.Empty);
					msgText.Inlines.Add(new Run(boldedText) { FontWeight = FontWeights.Bold });
					msgText.Inlines.Add(new Run(content));
				}
				else {
					// Literal "&#x0d;&#x0a;" sequences become line breaks only in this plain
					// branch.
					msgText.Text = content.Replace("&#x0d;&#x0a;", Environment.NewLine);
				}
			};
		}

		private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e) {
			// The URI is opened by the shell, and marking the event handled stops further
			// navigation handling.
			Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
			e.Handled = true;
		}

		/// <summary>
		/// Hiding collapses the checkbox row to zero and shrinks the window by the row's former
		/// height; passing true changes nothing, so the row is visible by default.
		/// </summary>
		public void ShowDontShowAgainCheckbox(bool showControl) {
			var savedRowHeight = checkBoxRow.Height.Value;
			if (!showControl) {
				checkBoxRow.Height = new GridLength(0);
				Height = Height - savedRowHeight;
			}
		}

		public void SetCheckBoxText(string text) {
			dontShowCheckbox.Content = text;
		}
	}
}
