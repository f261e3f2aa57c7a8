/*
 * Represents one Google account row and forwards delete and refresh requests to its parent
 * GmailAccountsViewModel. Delete asks for confirmation first, and Refresh re-runs the parent's
 * add-or-update flow with this account's user name.
 */
using System;
using System.Windows;
using Addin.Common.Configuration;
using Shared.Extensions;
using Addin.Common.DialogsWPF;
using SqliteProcessing.DbObjects;

namespace Addin.Common.ViewModels
{
	public class GoogleAccountViewModel : ViewModelBase
	{
		GoogleAccount _googleAccount;
		public GoogleAccount Account
		{
			get { return _googleAccount; }
			set
			{
				_googleAccount = value;
			}
		}

		public GmailAccountsViewModel Parent { get; set; }

		public string GoogleFolderName { get; set; }

		
		bool _isVerified;
		public bool IsVerified
		{
			get
			{
				return _isVerified;
			}
			set
			{
				_isVerified = value;
				NotifyProperty("IsVerified");
			}
		}


		public string NotVerifiedToolTipText
		{
			// The translated text is used as a format string that receives the folder name as {0}
			// and a newline as {1}.
			get { return string.Format("auth-token".Translate(), GoogleFolderName, System.Environment.NewLine); }
		}		

		public GoogleAccountViewModel()
		{
		}

		#region Functions
		public void Delete()
		{
			var dlg = new Addin.Common.DialogsWPF.YesNoDialog("confirmation".Translate(), "are-you-sure-you-want-to-delete-the-account".Translate());
			dlg.ShowDontShowAgainCheckbox(false);

			var result = dlg.ShowDialog();
			// ShowDialog returns a nullable bool, so a closed or cancelled dialog (false or null)
			// deletes nothing.
			if (result == true)
			{
				//Delete account
				Parent.Delete(this);
			}
		}


		public void Refresh()
		{
			Parent.AddUpdateGoogleAccount(Account.UserName);
		}

		#endregion Functions
	}
}
