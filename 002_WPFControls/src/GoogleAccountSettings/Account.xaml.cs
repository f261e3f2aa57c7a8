using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace WPFControls.GoogleAccountSettings
{
    /// <summary>
    /// Interaction logic for Account.xaml
    /// </summary>
    public partial class Account : UserControl
    {
        #region Data Elements

        string VerfiedUsername = string.Empty;
        string VerfiedPassword = string.Empty;

        #endregion

        #region Properties

        public string Username { get { return edtEMailAddress.Text; } }
        public string Password { get { return edtPassword.Password; } }
        /// <summary>
        /// Verified only when both saved values are non-empty and the current box contents still
        /// match them exactly, so any edit after a successful check drops the flag.
        /// </summary>
        public bool IsVerifyed { get { return VerfiedUsername.Length > 0 && VerfiedPassword.Length > 0 && Username.Equals(VerfiedUsername) && Password.Equals(VerfiedPassword); } }

        #endregion

        #region Initialzation

        public Account()
        {
            InitializeComponent();
            LoadingData = false;
        }

        #endregion

        #region Protected Properties

        List<string> GooggleAccounts { get; set; }
        GoogleAccountRules.LicenseType LicenseType { get; set; }
        GoogleAccountRules.LicenseType ApplicationType { get; set; }
        System.Action ResetWindowTopmostAction { get; set; }
        System.Action EnableRulesBeforeGeneralVerify { get; set; }
        System.Action VerifyAction { get; set; }
        System.Action<bool> NewAccountToVerifyAction { get; set; }
        bool LoadingData { get; set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Must run before the user can edit the boxes: the change handler reads GooggleAccounts
        /// and would fail on a null list.
        /// </summary>
        public void Initialize(GoogleAccountRules.LicenseType lLicenseType, GoogleAccountRules.LicenseType lApplicationType, List<string> lGooggleAccounts, System.Action lVerifyAction, System.Action<bool> lNewAccountToVerifyAction, System.Action lResetWindowTopmostAction, System.Action lEnableRulesBeforeGeneralVerify)
        {
            //Data
            LicenseType = lLicenseType;
            ApplicationType = lApplicationType;
            GooggleAccounts = lGooggleAccounts;
            VerifyAction = lVerifyAction;
            NewAccountToVerifyAction = lNewAccountToVerifyAction;
            ResetWindowTopmostAction = lResetWindowTopmostAction;
            EnableRulesBeforeGeneralVerify = lEnableRulesBeforeGeneralVerify;

            //Events
            btnVerifyGoogleAccount.Click += OnVerifyGoogleAccount;
            edtEMailAddress.TextChanged += OnAccountTextChanged;
            edtPassword.PasswordChanged += OnAccountTextChanged;

            //Check Mark
            pctGoogleAccountVerified.Visibility = Visibility.Hidden;

            //Verify Button. Must have values in Email Adress and Password
            btnVerifyGoogleAccount.IsEnabled = false;
        }

        public void SetVerifyedAccountData(string sVerfiedUsername, string sVerfiedPassword)
        {
            //Set the Flag that all of these text changes are by the program and not the user
            LoadingData = true;

            // Keeps the saved pair and the boxes equal, so IsVerifyed is true right after this
            // call as long as both values are non-empty.
            edtEMailAddress.Text = VerfiedUsername = sVerfiedUsername;
            edtPassword.Password = VerfiedPassword = sVerfiedPassword;            

            //This will reset the Verify Dialog (sVerfiedUsername and sVerfiedPassword) if the user opens up this screen by a right click on the tray
            if (NewAccountToVerifyAction != null)
            {
                // Called unconditionally with true here, because the change handler skips this
                // callback while LoadingData is set.
                NewAccountToVerifyAction(true);
            }         

            //Set the Flags back to that all the text changed are by the user
            LoadingData = false;
        }

        public void Enable(bool IsEnabled = true)
        {
            edtEMailAddress.IsEnabled = IsEnabled;
            edtPassword.IsEnabled = IsEnabled;
            btnVerifyGoogleAccount.IsEnabled = IsEnabled;
        }

        public void Verifyed(bool IsVerifyed = true)
        {
            if (IsVerifyed)
            {
                // Stores the current box contents as the verified pair, so a later edit that
                // restores the same text counts as verified again.
                SetVerifyedAccountData(Username, Password);
            }
            // A verified account needs no new check, so the button stays disabled until the
            // credentials change.
            btnVerifyGoogleAccount.IsEnabled = !IsVerifyed;
            edtEMailAddress.IsEnabled = true;
            edtPassword.IsEnabled = true;
            pctGoogleAccount.Visibility = IsVerifyed ? Visibility.Hidden : Visibility.Visible;
            pctGoogleAccountVerified.Visibility = IsVerifyed ? Visibility.Visible : Visibility.Hidden;
        }

        #endregion

        #region Events - Credentials

        /// <summary>
        /// Authentication against Google API's for the entered credentials.
        /// </summary>
        void OnVerifyGoogleAccount(object sender, RoutedEventArgs e)
        {
            if (VerifyAction != null)
            {
                // EnableRulesBeforeGeneralVerify is called without a null check, so it has to be
                // set whenever VerifyAction is.
                EnableRulesBeforeGeneralVerify();
                VerifyAction();
            }
        }

        /// <summary>
        /// Change the Appearance of the Google EMail text box depending on if the user changes the text to an existing google account
        /// </summary>
        void OnAccountTextChanged(object sender, RoutedEventArgs e)
        {
            if (ResetWindowTopmostAction != null)
            {
                ResetWindowTopmostAction();
            }
            edtWaterMarkEMailAddress.Visibility = Username.Length == 0 ? Visibility.Visible : Visibility.Hidden;
            edtWaterMarkPassword.Visibility = Password.Length == 0 ? Visibility.Visible : Visibility.Hidden;
            //If we are the full version and the entered account alread exists, mark it red
            if (ApplicationType != GoogleAccountRules.LicenseType.Lite && LicenseType == GoogleAccountRules.LicenseType.Full && GooggleAccounts.Count > 0 && GooggleAccounts.Contains(Username))
            {
                edtEMailAddress.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Red);
            }
            else
            {
                edtEMailAddress.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Black);
            }
            
            // While verified the button stays off; otherwise it is enabled only when both boxes
            // hold text.
            if (IsVerifyed)
            {
                btnVerifyGoogleAccount.IsEnabled = !IsVerifyed;
            }
            else
            {
                btnVerifyGoogleAccount.IsEnabled = !IsVerifyed && Username.Length > 0 && Password.Length > 0;
            }
            pctGoogleAccount.Visibility = IsVerifyed ? Visibility.Hidden : Visibility.Visible;
            pctGoogleAccountVerified.Visibility = IsVerifyed ? Visibility.Visible : Visibility.Hidden;

            // Skipped while SetVerifyedAccountData fills the boxes, so changes made by the program
            // are not reported as user edits.
            if (NewAccountToVerifyAction != null && !LoadingData)
            {
                NewAccountToVerifyAction(IsVerifyed);
            }
        }

        #endregion
    }
}
