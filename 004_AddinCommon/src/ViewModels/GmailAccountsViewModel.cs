/*
 * Keeps an observable list of Google account view models for a settings control and rebuilds it
 * from stored settings after each add, refresh or delete. Adding and refreshing go through
 * SyncManager with a callback that reloads the list; that callback is marshalled through the
 * control's dispatcher when it runs off the UI thread. Deleting removes the account from settings
 * inside DoSafe and then reloads.
 */
using Addin.Common.Configuration;
using Shared.Extensions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Addin.Common.Managers;
using Addin.Common;
using SqliteProcessing.DbObjects;
using Shared.Constants;
using RalneLia.Communication;

namespace Addin.Common.ViewModels
{
	public class GmailAccountsViewModel : ViewModelBase
	{
		UserControl _userControl;

		public GmailAccountsViewModel(UserControl userControl)
		{
			_userControl = userControl;
			Accounts = new ObservableCollection<GoogleAccountViewModel>();

			GetAccountsList();
		}

		public ObservableCollection<GoogleAccountViewModel> Accounts { get; set; }


		#region Private Methods

		void GetAccountsList()
		{
			// Clearing and refilling the same collection instance keeps bindings to Accounts
			// valid. An account counts as verified only if it is flagged verified and has a
			// non-empty refresh token.
			Accounts.Clear();

			//set-up account list
			foreach (var googleAccountViewModel in Addin.Common.Configuration.Settings.Instance.GetGoogleAccounts().Select(x => new GoogleAccountViewModel() { GoogleFolderName = x.UserName, Parent = this, Account = x, IsVerified = x.IsVerified && !string.IsNullOrEmpty(x.RefreshToken) }))
			{
				Accounts.Add(googleAccountViewModel);
			}
		}

		#endregion Private Methods

		#region Functions

		private delegate void ActionDelegate();

		public void AddGoogleAccount()
		{
			AddUpdateGoogleAccount(null);
		}

		public void AddUpdateGoogleAccount(string username = null)
		{
			Dictionary<string, string> param = null;
			// A null or empty username sends no parameters, as AddGoogleAccount does; Refresh
			// passes the account's user name as --google-account.
			if (!string.IsNullOrEmpty(username))
				param = new Dictionary<string, string>() { { "--google-account", username } };

			Action actionUpdateAccounts = () =>
			{
				// CheckAccess is false off the control's UI thread, so the reload is invoked
				// synchronously on its dispatcher before it touches the observable collection.
				if (!_userControl.CheckAccess())
					_userControl.Dispatcher.Invoke(new ActionDelegate(() => GetAccountsList()));
				else
					GetAccountsList();
			};

			SyncManager.Instance.AddRefreshGoogleAccount(param, actionUpdateAccounts);
		}


		public void Delete(GoogleAccountViewModel accountViewModel)
		{
			DoSafe(() =>
			{
				//Delete account
				Addin.Common.Configuration.Settings.Instance.RemoveGoogleAccount(accountViewModel.Account);

				GetAccountsList();
			});
		}

		#endregion Functions
	}
}
