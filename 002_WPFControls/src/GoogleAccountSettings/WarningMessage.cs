using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace WPFControls.GoogleAccountSettings
{
    /// <summary>
    /// Warning that calendar sync is not in the free edition. Hidden until shown; a click on it
    /// hides it again.
    /// </summary>
    public class WarningMessage : UserControl
    {
        public WarningMessage()
        {
            TextBlock txtMessage = new TextBlock()
            {
                Text = "Calendar synchronization is not available in the free edition.",
                TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(8)
            };
            Content = new Border() { Background = Brushes.LightGoldenrodYellow, BorderBrush = Brushes.Goldenrod, BorderThickness = new Thickness(1), CornerRadius = new CornerRadius(4), Child = txtMessage };

            MouseLeftButtonUp += (s, e) => ShowMessage(false);
            Visibility = Visibility.Hidden;
        }

        public void ShowMessage(bool fShow = true)
        {
            Visibility = fShow ? Visibility.Visible : Visibility.Hidden;
        }
    }
}
