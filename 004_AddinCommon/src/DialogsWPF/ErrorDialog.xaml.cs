using WPFControls.Templates;
using Shared.Constants;
using Shared.Extensions;

namespace Addin.Common.DialogsWPF
{
    public partial class ErrorDialog : MultiLangCustomWindow
    {
        /// <summary>
        /// Constructor for error dialog
        /// </summary>
        /// <param name="text"></param>
        /// <param name="fErrorinCaption"></param>
        public ErrorDialog(string text, bool fErrorinCaption = true)
        {
            InitializeComponent();
			// With fErrorinCaption false, an empty string goes to the caption generator and the
			// word "Error" is left out.
			Title = ProductInfo.GenerateDialogCaption(fErrorinCaption ? "Error".Translate() : string.Empty);
            errorMsg.Text = text;

            okButton.Click += (s, e) => Close();
        }

        /// <summary>
        /// Just a wrapper around Error dialog
        /// </summary>
        /// <param name="msg">Message to be shown in Error dialog</param>
		/// <param name="fErrorinCaption"></param>
		public static void ShowError(string msg, bool fErrorinCaption = true)
        {
            // ShowDialog blocks the caller until the user presses OK or closes the window.
            var dlg = new ErrorDialog(msg, fErrorinCaption);
            dlg.ShowDialog();
        }
	}
}
