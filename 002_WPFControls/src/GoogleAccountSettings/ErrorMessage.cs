using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace WPFControls.GoogleAccountSettings
{
    /// <summary>
    /// Balloon that shows a verification error next to the account panel. Hidden until a message
    /// is set; a click on it hides it again.
    /// </summary>
    public class ErrorMessage : UserControl
    {
        /// <summary>
        /// Side the balloon points from
        /// </summary>
        public enum BaloonType
        {
            FromTop,
            FromLeft
        }

        /// <summary>
        /// Kind of error shown
        /// </summary>
        public enum Type
        {
            Exist,
            InvalidCredentials,
            Web,
            Other
        }

        private Polygon pctPointer;
        private TextBlock txtMessage;

        public ErrorMessage()
        {
            pctPointer = new Polygon() { Fill = Brushes.IndianRed };
            txtMessage = new TextBlock() { TextWrapping = TextWrapping.Wrap, Foreground = Brushes.White, Margin = new Thickness(8) };

            DockPanel pnlBaloon = new DockPanel();
            pnlBaloon.Children.Add(pctPointer);
            pnlBaloon.Children.Add(new Border() { Background = Brushes.IndianRed, CornerRadius = new CornerRadius(4), Child = txtMessage });
            Content = pnlBaloon;

            MouseLeftButtonUp += (s, e) => Visibility = Visibility.Hidden;
            ShowLikeBaloon(BaloonType.FromLeft);
            Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Puts the balloon pointer on the top or on the left side
        /// </summary>
        public void ShowLikeBaloon(BaloonType eType)
        {
            if (eType == BaloonType.FromTop)
            {
                DockPanel.SetDock(pctPointer, Dock.Top);
                pctPointer.Points = new PointCollection() { new Point(16, 8), new Point(24, 0), new Point(32, 8) };
            }
            else
            {
                DockPanel.SetDock(pctPointer, Dock.Left);
                pctPointer.Points = new PointCollection() { new Point(8, 8), new Point(0, 16), new Point(8, 24) };
            }
        }

        /// <summary>
        /// Shows the message of the given kind
        /// </summary>
        /// <param name="eType">Kind of error</param>
        /// <param name="sText">Account for Exist, error details for Web and Other, unused for InvalidCredentials</param>
        public void SetMessageText(Type eType, string sText)
        {
            switch (eType)
            {
                case Type.Exist:
                    txtMessage.Text = string.Format("The account {0} is already configured.", sText);
                    break;
                case Type.InvalidCredentials:
                    txtMessage.Text = "The email address or password is not correct.";
                    break;
                case Type.Web:
                    txtMessage.Text = string.Format("Google could not be reached: {0}", sText);
                    break;
                default:
                    txtMessage.Text = string.Format("The account could not be verified: {0}", sText);
                    break;
            }
            Visibility = Visibility.Visible;
        }
    }
}
