using System;
using System.Windows;
using System.Windows.Controls;
using Shared.Constants;
using Shared.Core;

namespace WPFControls.GoogleAccountSettings
{
    /// <summary>
    /// Header of the account rules dialog: the product caption with the account and the edition.
    /// </summary>
    public class Caption : UserControl
    {
        private TextBlock txtCaption;
        private TextBlock txtEdition;

        /// <summary>
        /// Event occured as user signes in with new google account from the caption
        /// </summary>
        public event EventHandler<GenericEventArgs<GmailAccount>> OnSignedIn;

        public Caption()
        {
            txtCaption = new TextBlock() { FontWeight = FontWeights.Bold, VerticalAlignment = VerticalAlignment.Center };
            txtEdition = new TextBlock() { Margin = new Thickness(8, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center };

            StackPanel pnlCaption = new StackPanel() { Orientation = Orientation.Horizontal };
            pnlCaption.Children.Add(txtCaption);
            pnlCaption.Children.Add(txtEdition);
            Content = pnlCaption;
        }

        /// <summary>
        /// Shows the caption for the account (none when sEmail is empty) and the licence edition.
        /// </summary>
        /// <param name="lLicenseType">Registered licence type</param>
        /// <param name="lApplicationType">Application type, Lite or Full</param>
        /// <param name="sEmail">Google account, may be empty</param>
        /// <param name="lNewAccountToVerifyAction">Dialog action for a new account to verify; the caption starts no sign-in, so it is not called here</param>
        public void Initialize(GoogleAccountRules.LicenseType lLicenseType, GoogleAccountRules.LicenseType lApplicationType, string sEmail, Action<bool> lNewAccountToVerifyAction)
        {
            txtCaption.Text = ProductInfo.GenerateDialogCaption(sEmail);
            txtEdition.Text = string.Format("({0})", lLicenseType);
        }
    }
}
