using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using Shared.Constants;
using Shared.Core;
using Shared.Extensions;

namespace WPFControls
{
    /// <summary>
    /// Notice that the licence's update and support period has expired, with a link to renew it.
    /// </summary>
    public class LicenseExpired : Templates.CustomizedWindow.CustomizedWindow
    {
        /// <summary>
        /// Key status the licence reports once its update and support period is over
        /// </summary>
        private const string ExpiredKeyStatus = "EXPIRED";

        public LicenseExpired() : base(true)
        {
            Title = ProductInfo.GenerateDialogCaption();
            Width = 420;
            SizeToContent = SizeToContent.Height;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;

            TextBlock txtMessage = new TextBlock()
            {
                Text = "activated-update-expired".Translate("Product Activated, Update and Support period has expired"),
                TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(0, 0, 0, 12)
            };
            Button btnRenew = new Button() { Content = "licexpdcouponbtn".Translate("Get Coupon to renew the License"), Padding = new Thickness(8, 0, 8, 0), Margin = new Thickness(0, 0, 8, 0), IsDefault = true };
            Button btnClose = new Button() { Content = "Close".Translate("Close"), MinWidth = 80, IsCancel = true };
            btnRenew.Click += (s, e) =>
            {
                Process.Start(Licensing.uriRenew);
                Close();
            };
            btnClose.Click += (s, e) => Close();

            StackPanel pnlButtons = new StackPanel() { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            pnlButtons.Children.Add(btnRenew);
            pnlButtons.Children.Add(btnClose);

            StackPanel pnlDialog = new StackPanel() { Margin = new Thickness(12) };
            pnlDialog.Children.Add(txtMessage);
            pnlDialog.Children.Add(pnlButtons);
            Content = pnlDialog;
        }

        /// <summary>
        /// Checks the licence: when a verified licence reports its update and support period as
        /// expired, shows this notice and returns true, so the caller stops (no download, no
        /// install). Otherwise shows nothing and returns false.
        /// </summary>
        /// <param name="actnOnClosed">Run when the notice closes; may be null</param>
        /// <param name="fModal">True waits for the notice to close, false shows it and returns at once</param>
        public static bool CheckExpired(Action actnOnClosed, bool fModal)
        {
            if (!Licensing.Verify() || !Licensing.KeyStatus.Equals(ExpiredKeyStatus))
                return false;

            LicenseExpired oNotice = new LicenseExpired();
            if (actnOnClosed != null)
                oNotice.Closed += (s, e) => actnOnClosed();
            oNotice.SetOutlookAsOwner();
            if (fModal)
                oNotice.ShowDialog();
            else
                oNotice.Show();
            return true;
        }
    }
}
