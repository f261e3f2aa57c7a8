using System;
using System.Windows;
using System.Windows.Controls;

namespace WPFControls.GoogleAccountSettings
{
    /// <summary>
    /// Footer of the account rules dialog: the "do not show again" box and the Apply and Close
    /// buttons. Initialize may run more than once; the last actions given are the ones run.
    /// </summary>
    public class ActionFooter : UserControl
    {
        private CheckBox chkDonotRaise;
        private Button btnApply;
        private Button btnClose;

        private Action ApplyAction { get; set; }
        private Action CloseAction { get; set; }

        /// <summary>
        /// True when the user ticked "do not show again"
        /// </summary>
        public bool IsDonotRaiseChecked { get { return chkDonotRaise.IsChecked == true; } }

        public ActionFooter()
        {
            chkDonotRaise = new CheckBox() { Content = "Do not show this assistant again", VerticalAlignment = VerticalAlignment.Center };
            btnApply = new Button() { Content = "Apply", MinWidth = 80, Margin = new Thickness(8, 0, 0, 0), IsDefault = true };
            btnClose = new Button() { Content = "Close", MinWidth = 80, Margin = new Thickness(8, 0, 0, 0), IsCancel = true };

            btnApply.Click += (s, e) =>
            {
                if (ApplyAction != null)
                    ApplyAction();
            };
            btnClose.Click += (s, e) =>
            {
                if (CloseAction != null)
                    CloseAction();
            };

            DockPanel pnlFooter = new DockPanel() { LastChildFill = false };
            DockPanel.SetDock(chkDonotRaise, Dock.Left);
            DockPanel.SetDock(btnClose, Dock.Right);
            DockPanel.SetDock(btnApply, Dock.Right);
            pnlFooter.Children.Add(chkDonotRaise);
            pnlFooter.Children.Add(btnClose);
            pnlFooter.Children.Add(btnApply);
            Content = pnlFooter;
        }

        /// <summary>
        /// Sets the footer actions
        /// </summary>
        /// <param name="fShowDonotRaise">Shows the "do not show again" box (assistant raised automatically)</param>
        /// <param name="lApplyAction">Apply button action</param>
        /// <param name="lCloseAction">Close button action</param>
        public void Initialize(bool fShowDonotRaise, Action lApplyAction, Action lCloseAction)
        {
            chkDonotRaise.Visibility = fShowDonotRaise ? Visibility.Visible : Visibility.Hidden;
            ApplyAction = lApplyAction;
            CloseAction = lCloseAction;
        }

        public void EnableApply(bool IsEnabled = true)
        {
            btnApply.IsEnabled = IsEnabled;
        }
    }
}
