/*
 * Tells the user that a newer product version is available, using the version and what's-new text
 * held in Settings. The do-not-show checkbox starts ticked when CheckedProductVersion equals
 * LatestProductVersion. On close, a ticked box stores the latest version as checked. Download
 * opens the download URI unless LicenseExpired.CheckExpired returns true.
 */
using Addin.Common.Configuration;
using Shared.Constants;
using Shared.Extensions;
using System;
using System.Diagnostics;
using System.Windows;
using ShExts = Shared.Extensions.StringExtensions;
using WPFControls;
using WPFControls.Templates;
using System.CodeDom.Compiler;
using System.Windows.Markup;
using System.Windows.Controls;

namespace Addin.Common.DialogsWPF
{
    /// <summary>
    /// Interaction logic for ProductUpdateNotification.xaml
    /// </summary>
    public partial class ProductUpdateNotification : MultiLangCustomWindow
    {
        public ProductUpdateNotification()
        {
            InitializeComponent();

            buttonDownload.Click += new System.Windows.RoutedEventHandler(buttonDownload_Click);
            // Only a ticked box writes the setting; closing with the box unticked leaves
            // CheckedProductVersion unchanged.
            this.Closed += (s, e) =>
            {
                if (checkBoxDoNotShow.IsChecked.GetValueOrDefault() == true)
                {
                    Settings.Instance.CheckedProductVersion = Settings.Instance.LatestProductVersion;
                }
            };

            checkBoxDoNotShow.IsChecked = Settings.Instance.CheckedProductVersion == Settings.Instance.LatestProductVersion;
            // All captions, the title and both texts are built inside the translation action, so
            // they use Translate.
            ApplyTranslationsAction = () =>
            {
                buttonClose.Content = "Close".Translate();
                checkBoxDoNotShow.Content = "dont-show-this-message-again".Translate();
                buttonDownload.Content = "Download".Translate();

                this.Title = ProductInfo.GenerateDialogCaption("new-version".Translate());

                labelVersionType.Text = string.Format("new-version-available".Translate(), Settings.Instance.LatestProductVersion);

                string whatsnew = Settings.Instance.LatestProductWhatsNew;
                // Stored text holds line breaks as the literal characters backslash-r-backslash-n,
                // and those are turned into real newlines. The format then receives the version, a
                // newline and the text with leading whitespace removed.
                whatsnew = whatsnew.Replace(@"\r\n", Environment.NewLine);
                labelWhatsNew.Text = string.Format("whats-new".Translate(), Settings.Instance.LatestProductVersion, Environment.NewLine, whatsnew.TrimStart());
            };
        }

        private void buttonDownload_Click(object sender, RoutedEventArgs e)
        {
            // When CheckExpired returns true, no download page is opened.
            if (LicenseExpired.CheckExpired(null, false) == true)
            {
                return;
            }
            Process.Start(ProductInfo.uriDownload);
        }

        private void checkBoxDoNotShow_CheckedChanged(object sender, RoutedEventArgs e)
        {
        }

        private void buttonClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
