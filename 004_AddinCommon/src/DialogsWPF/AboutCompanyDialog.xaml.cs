/*
 * Shows the company About window: two hyperlinks hand their targets to the shell, and the
 * translation action sets the title and the body text.
 */
using System.Diagnostics;
using System.Windows;
using Shared.Extensions;
using WPFControls.Templates.CustomizedWindow;

namespace Addin.Common.DialogsWPF
{
	/// <summary>
	/// Interaction logic for AboutCompanyDialog.xaml
	/// </summary>
	public partial class AboutCompanyDialog
	{
		public AboutCompanyDialog()
		{
			InitializeComponent();

			linkLabelSite.RequestNavigate += (s, e) =>
			{
                Process.Start("https://dorrizo.example");
			};

			linkLabelEmail.RequestNavigate += (s, e) =>
			{
                Process.Start("mailto:contact@dorrizo.example");
			};

			ApplyTranslationsAction = () =>
			{
				this.Title = "about-company".Translate("About Dorrizo");

				string text = "dorrizo-is-delivering".Translate("Dorrizo is delivering a full range of custom software development services for dozens of clients worldwide.&#x0d;&#x0a;&#x0d;&#x0a;We also succeed in developing our own products which are highly competitive and innovative.");
				// The translated text carries CR LF as literal XML character references, so they
				// are replaced with real line breaks before display.
				text = text.Replace(@"&#x0d;&#x0a;", System.Environment.NewLine);
				labelVersionType.Text = text;
			};
		}
	}
}
