/*
 * Builds a fixed-width question window in code: a wrapping message, a "don't show again" box and a
 * right-aligned Yes/No button row, stacked inside a 12-pixel margin. Yes is the default button
 * (Enter) and No is the cancel button (Esc); their click handlers set DialogResult, which closes a
 * window opened with ShowDialog. The window text comes from constructor arguments and the captions
 * from translated defaults. After construction, callers can change the alignments, the button and
 * box captions and whether the box is shown. CheckBoxValue is then read once ShowDialog has
 * returned.
 */
using System.Windows;
using System.Windows.Controls;
using Shared.Constants;
using Shared.Extensions;

namespace WPFControls.Dialogs
{
    /// <summary>
    /// Question with Yes and No buttons and a "don't show again" box. ShowDialog returns true for
    /// Yes and false for No or a closed window.
    /// </summary>
    public class YesNoDialog : Templates.CustomizedWindow.CustomizedWindow
    {
        private TextBlock txtMessage;
        private CheckBox chkDontShowAgain;
        private StackPanel pnlButtons;
        private Button btnYes;
        private Button btnNo;

        /// <summary>
        /// State of the "don't show again" box
        /// </summary>
        public bool CheckBoxValue { get { return chkDontShowAgain.IsChecked == true; } }

        /// <summary>
        /// Passing true makes the base window activate itself and take the foreground once it has
        /// loaded.
        /// </summary>
        public YesNoDialog(string sTitle, string sMessage) : base(true)
        {
            Title = ProductInfo.GenerateDialogCaption(sTitle);
            Width = 420;
            // Width stays 420 while height follows content, so a long message wraps and the window
            // grows downward instead of widening.
            SizeToContent = SizeToContent.Height;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;

            txtMessage = new TextBlock() { Text = sMessage, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 12) };
            chkDontShowAgain = new CheckBox() { Content = "dont-show-this-message-again".Translate("Don't show this message again"), Margin = new Thickness(0, 0, 0, 12) };
            btnYes = new Button() { Content = "Yes".Translate("Yes"), MinWidth = 80, Margin = new Thickness(0, 0, 8, 0), IsDefault = true };
            btnNo = new Button() { Content = "No".Translate("No"), MinWidth = 80, IsCancel = true };
            // WPF only accepts a DialogResult assignment on a window opened with ShowDialog, so
            // this dialog must be shown that way.
            btnYes.Click += (s, e) => DialogResult = true;
            btnNo.Click += (s, e) => DialogResult = false;

            pnlButtons = new StackPanel() { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            pnlButtons.Children.Add(btnYes);
            pnlButtons.Children.Add(btnNo);

            StackPanel pnlDialog = new StackPanel() { Margin = new Thickness(12) };
            pnlDialog.Children.Add(txtMessage);
            pnlDialog.Children.Add(chkDontShowAgain);
            pnlDialog.Children.Add(pnlButtons);
            Content = pnlDialog;
        }

        /// <summary>
        /// Aligns the message text and the row of buttons
        /// </summary>
        public void MessageAlignments(TextAlignment eTextAlignment, HorizontalAlignment eButtonsAlignment)
        {
            txtMessage.TextAlignment = eTextAlignment;
            pnlButtons.HorizontalAlignment = eButtonsAlignment;
        }

        /// <summary>
        /// Replaces the translated captions set in the constructor.
        /// </summary>
        public void SetBottonsText(string sYes, string sNo)
        {
            btnYes.Content = sYes;
            btnNo.Content = sNo;
        }

        /// <summary>
        /// The box is shown by default
        /// </summary>
        public void ShowDontShowAgainCheckbox(bool fShow)
        {
            // Collapsed, not Hidden, so the box gives up its space and the button row moves up
            // under the message.
            chkDontShowAgain.Visibility = fShow ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Also sets the starting tick, which CheckBoxValue reports unless the user changes it.
        /// </summary>
        public void SetCheckBoxText(string sText, bool fChecked)
        {
            chkDontShowAgain.Content = sText;
            chkDontShowAgain.IsChecked = fChecked;
        }
    }
}
