using System.Diagnostics.CodeAnalysis;
using System.Windows;
using Shared.Constants;
using WPFControls.Templates;
using Addin.Common.Configuration;
using Addin.Common.Managers;
using Addin.Common.ViewModels;
using Shared.Extensions;

namespace Addin.Common.DialogsWPF
{
	/// <summary>
	/// Interaction logic for GoogleAccountsDialog.xaml
	/// </summary>
	[SuppressMessage("ReSharper", "RedundantExtendsListEntry")]
    public partial class GoogleAccountsDialog : MultiLangCustomWindow
    {
		#region Constructor, Private Fields
		/// <summary>
		/// Constructor for accounts dialog
		/// </summary>
		/// <param name="fAddNew">Whether we just add</param>
		/// <param name="nAccountsBeforeAdd"></param>
		public GoogleAccountsDialog(bool fAddNew = false, int nAccountsBeforeAdd = -1)
        {
			//Only firstly profile creation we should show free version limits warning
	        fFirstAccountAdded = Settings.Instance.GetGoogleAccounts().Count == 0 || fAddNew && nAccountsBeforeAdd == 0;
			// This value is stored but not read in the shown code.
			fAddNewAccount = fAddNew;
            InitializeComponent();
            Title = ProductInfo.DialogCaption + "Setup Google credentials".Translate();
            DataContext = this;

            // Closing clears the open flag; the free-version warning is queued only when this
            // instance counted as the first account.
            Closed += (s, e) => SetDialogState(false);
            // The flag is set on Loaded rather than in the constructor, so a dialog that is built
            // but never shown does not block TryShow.
            Loaded += (s, e) => SetDialogState(true);
        }

        /// <summary>
        /// Marks that dialog in oppened state
        /// </summary>
        /// <param name="opened"></param>
        private void SetDialogState(bool opened)
        {
            lock (openedLockObject)
                isDialogOpened = opened;

            //Only if it firstly opened warning should be analyzed and showed 
	        if (!opened && fFirstAccountAdded)
				AddinActionsManager.Instance.ShowFreeVersionWarningCue();
        }

        private void OnCloseClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// The flag is static, so one open instance makes TryShow a no-op for every other instance.
        /// </summary>
        private static object openedLockObject = new object();
        private static bool isDialogOpened;
		private readonly bool fAddNewAccount;
		private readonly bool fFirstAccountAdded;
		#endregion

		#region Public Methods
		/// <summary>
		/// Checks if dialog is still opened
		/// </summary>
		/// <returns></returns>
		public static bool IsDialogOpened()
		{
			return isDialogOpened;
		}
		/// <summary>
		/// Tries to show dialog if it is not opened yet
		/// </summary>
		public void TryShow()
		{
			// The flag is read without the lock, so two calls at the same moment can both pass
			// this check.
			if (!isDialogOpened)
				ShowDialog();
		}
		#endregion
	}
}
