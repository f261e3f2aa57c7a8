/*
 * Builds the product About window, whose status text and activation link depend on the license
 * state. The constructor wires four links and assigns a translation action, which reads Licensing
 * when it runs. That action starts from the free-features text and overwrites it by license type,
 * then by key status, then by trial error, so later checks win over earlier ones. An expired key
 * also turns the Activate link into a renewal link, and the flag it sets tells the link handler to
 * open the renewal address instead of the activation dialog.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using Addin.Common.Configuration;
using Shared.Constants;
using Shared.Core;
using Shared.Extensions;
using WPFControls.Templates.CustomizedWindow;
using Licensing = Shared.Core.Licensing;

namespace Addin.Common.DialogsWPF
{
	/// <summary>
	/// Interaction logic for AboutDialog.xaml
	/// </summary>
	public partial class AboutDialog
	{
		/// <summary>
		/// Set only by the translation action when the key status is EXPIRED and never reset, so
		/// once set the Activate link keeps opening the renewal address.
		/// </summary>
		private bool isLicenseExpired;

		public AboutDialog()
		{
            LogExtended("AboutDialog: initializing component ...");
			InitializeComponent();

            LogExtended("AboutDialog: initializing Hyperlink control Activate ...");
            linkLabelActivate.RequestNavigate += (s, e) =>
			{
				// The About window closes first, whichever of the two targets follows.
				this.Close();
				if (!isLicenseExpired)
				    ShowInstance<ProductActivationDialog>();
				else Process.Start(Licensing.uriRenew);
			};

            LogExtended("AboutDialog: initializing Hyperlink control Site ...");
            LinkLabelSite.RequestNavigate += (s, e) =>
			{
                Process.Start("https://dorrizo.example");
			};

            LogExtended("AboutDialog: initializing Hyperlink control Email ...");
            LinkLabelEmail.RequestNavigate += (s, e) =>
			{
			    Process.Start("mailto:" + ProductInfo.EmailAddress);
			};

            LogExtended("AboutDialog: initializing Hyperlink control Acknowledgments ...");
            LinkLabelAcknowledgements.Click += (s, e) =>
            {
				Process.Start(System.IO.Path.Combine(Settings.ApplicationFolderPath,"LICENSE-3RD-PARTY.html"));
            };

            LogExtended("AboutDialog: initializing Translations action ...");
			ApplyTranslationsAction = () =>
			{
                LogExtended("AboutDialog.ApplyTranslations ...");
				this.Title = "About".Translate();

				labelLicenseStatus.Text = "license-status".Translate();

				// An empty translation falls back to the English label before the colon is
				// appended.
				if (String.IsNullOrEmpty(labelLicenseStatus.Text))
				{
					labelLicenseStatus.Text = "License status";
				}

				labelLicenseStatus.Text += ": ";
				labelVersionType.Text = "Product is limited to use Free features".Translate();
				byeHyperLinkText.Text = "Buy and Activate with Product Key".Translate();

				// When Verify fails for any reason other than an expired trial, the free-features
				// text set above stays.
				if (Licensing.Verify())
				{
					if (Licensing.LicenseType == Licensing.eType.Paid)
					{
						labelVersionType.Text = "Product Activated".Translate();
						// Hidden still reserves layout space, so the height is also set to zero to
						// collapse the row.
						LabelActivate.Visibility = Visibility.Hidden;
						LabelActivate.Height = 0;
					}
					else if (Licensing.LicenseType == Licensing.eType.Trial)
					{
						// The trial format string receives ValidTill as its first argument.
						labelVersionType.Text = String.Format("The product in trial mode".Translate(), Licensing.ValidTill);
					}

					// Checked after the license type, so an expired key replaces the Paid or Trial
					// text set above.
					if (Licensing.KeyStatus.Equals("EXPIRED"))
					{
						string hasExpired = "activated-update-expired".Translate();
						if (String.IsNullOrEmpty(hasExpired))
						{
							hasExpired = "Product Activated, Update and Support period has expired";
						}

						labelVersionType.Text = hasExpired;

					    isLicenseExpired = true;
					    linkLabelActivate.Inlines.Clear();
					    linkLabelActivate.Inlines.Add("licexpdcouponbtn".Translate("Get Coupon to renew the License"));

					    // Drops the zero height set in the Paid branch so the element sizes from
					    // its content again.
					    LabelActivate.ClearValue(HeightProperty);
						LabelActivate.Visibility = Visibility.Visible;
					}

					// Checked last, so a blacklisted or refunded key overrides every text set
					// above.
					if (Licensing.KeyStatus.Equals("BLACKLIST") || Licensing.KeyStatus.Equals("REFUND"))
					{
						string keyNotWorking = "key-notlonger-valid".Translate(); 
						if (String.IsNullOrEmpty(keyNotWorking))
						{
							keyNotWorking = "Product Key not longer valid!";
						}
						labelVersionType.Text = keyNotWorking;
					}
				}
				else if (Licensing.LastError == Licensing.LicenseError.TrialExpired)
				{
					labelVersionType.Text = "Evaluation license has expired Only free features are available".Translate();
				}

				labelVersion.Text = "version".Translate() + " " + ProductInfo.VersionNumber;

                LogExtended("AboutDialog.ApplyTranslations: complete successfully.");
			};

            LogExtended("AboutDialog: complete successfully.");
		}
	}
}
