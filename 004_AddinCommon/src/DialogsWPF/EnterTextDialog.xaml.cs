/*
 * Shows a modal prompt that asks for one line of text. The constructor sets a default title and
 * moves focus to the textbox once the window has loaded. A caller can then set a different title
 * through NewTitle, set the size and prefilled text with SetupDialog, and show the dialog.
 * Pressing Enter or clicking OK stores the trimmed text in EnteredText and sets DialogResult to
 * true. Cancel only closes the window.
 */
using System.Windows;
using System.Windows.Input;
using Shared.Constants;
using WPFControls.Templates;
using Shared.Extensions;

namespace Addin.Common.DialogsWPF
{
	/// <summary>
	/// Interaction logic for EnterTextDialog.xaml
	/// </summary>
	public partial class EnterTextDialog : MultiLangCustomWindow
	{
        /// <summary>
        /// String properties that get the text entered in textbox
        /// </summary>
		public string EnteredText
        {
            // This stays an empty string unless the OK or Enter path runs, so callers should check
            // DialogResult first.
            get; set;
        }

        /// <summary>
        /// Sets new dialog title
        /// </summary>
        public string NewTitle 
        { 
            set
            {
                // The product caption prefix is kept and the constructor's default title is
                // replaced.
                Title = ProductInfo.DialogCaption + value;
            }
        }
    
        #region UI event handlers
        private void OnTextBoxEnteredTextKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Return) 
                return;
            // Routing Enter through the OK handler makes both give the same result.
            OnOkButtonClick(this, new RoutedEventArgs(System.Windows.Controls.Button.ClickEvent));
        }

        private void OnOkButtonClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            // The text is trimmed, so "  Work " is stored as "Work".
            EnteredText = textBoxEnteredText.Text.Trim();
            Close();
        }

        private void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            // EnteredText keeps its empty value because the OK path does not run.
            Close();
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Basic setup routine related to setup dialog before showing it
        /// </summary>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="defaultText"></param>
        public void SetupDialog(int width = 355, int height = 135, string defaultText = "")
        {
            // A value of zero or less leaves the size from the XAML unchanged. Width is applied as
            // MinWidth, so the window can still be wider.
            if (width > 0)
                MinWidth = width;
            if (height > 0)
                Height = height;
            // Selecting the whole prefilled text means the first keystroke replaces it.
            if (!string.IsNullOrWhiteSpace(defaultText))
            {
                textBoxEnteredText.Text = defaultText;
                textBoxEnteredText.SelectionStart = 0;
                textBoxEnteredText.SelectionLength = textBoxEnteredText.Text.Length;
            }
        }
		#endregion
		#region Constructor
		public EnterTextDialog()
        {
            InitializeComponent();
            EnteredText = string.Empty;
            Title = ProductInfo.DialogCaption + "Enter folder name".Translate();
            Loaded += (s, e) => textBoxEnteredText.Focus();
        }
        #endregion
	}
}
