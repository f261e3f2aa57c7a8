using WPFControls.GoogleAccountSettings;
using WPFControls.Templates;
using Shared.Core;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace WPFControls
{
    public class GoogleAccountRules : Window, System.Windows.Markup.IComponentConnector
    {
        public static GoogleAccountRules instance;

        private FrameworkElement _title;

        #region Public events

        /// <summary>
        /// Event occured as user applies new account verification rules
        /// </summary>
        public event EventHandler ApplyAccountWithRules;
        /// <summary>
        /// Event occured as user chooses to configure new account and skip assistant
        /// </summary>
        public event EventHandler SkipAccountManager;
        /// <summary>
        /// Event occured as user signes in with new google account
        /// </summary>
        public event EventHandler<GenericEventArgs<GmailAccount>> OnSignedIn;

        #endregion

        #region Public properties

        /// <summary>
        /// Gets/Sets flag that is changed depending on window loaded/closed, true - window is loaded
        /// </summary>
        public static bool IsWindowLoaded { get; set; }
        /// <summary>
        /// Flag that indicates whether settings changed or not
        /// </summary>
        /// <remarks>
        /// Flag may be used for disabling App close action as there are unsaved changes
        /// </remarks>
        public static bool RulesChangedForVerifyedAccount { get; set; }

        /// <summary>
        /// Gets Sync button
        /// </summary>
        public System.Windows.Controls.Button BtnSynchronize { get { return btnSynchronize; } }
        /// <summary>
        /// Gets Backup Contacts menu button
        /// </summary>
        public System.Windows.Controls.MenuItem BtnBackupContacts { get { return btnBackupContacts; } }
        /// <summary>
        /// Gets Restore Contacts menu button
        /// </summary>
        public System.Windows.Controls.MenuItem BtnRestoreContacts { get { return btnRestoreContacts; } }
        /// <summary>
        /// Gets Logs button
        /// </summary>
        public System.Windows.Controls.Button BtnEventLogs { get { return btnEventLogs; } }
        /// <summary>
        /// Gets Settings button
        /// </summary>
        public System.Windows.Controls.Button BtnOtherSettings { get { return btnOtherSettings; } }
        /// <summary>
        /// Gets License button
        /// </summary>
        public System.Windows.Controls.Button BtnLicense { get { return btnLicense; } }
        /// <summary>
        /// Gets Manual menu button
        /// </summary>
        public System.Windows.Controls.MenuItem BtnManual { get { return btnManual; } }
        /// <summary>
        /// Gets FAQ menu button
        /// </summary>
        public System.Windows.Controls.MenuItem BtnFAQ { get { return btnFAQ; } }
        /// <summary>
        /// Gets FeedBack menu button
        /// </summary>
        public System.Windows.Controls.MenuItem BtnSendFeedback { get { return btnSendFeedback; } }
        /// <summary>
        /// Gets About menu button
        /// </summary>
        public System.Windows.Controls.MenuItem BtnAbout { get { return btnAbout; } }

        #endregion

        private bool _contentLoaded;

        /// <summary>
        /// GoogleAccountRules Singleton Instance
        /// </summary>
        public static GoogleAccountRules Instance
        {
            get
            {
                if (instance == null)
                {
                    IsWindowLoaded = false;
                    instance = new GoogleAccountRules();
                }
                return instance;
            }
        }

        /// <summary>
        /// Shows rules dialog window of the application
        /// </summary>        
        public void ShowRulesDialog()
        {
            this.ShowDialog();
        }

        /// <summary>
        /// Returns callback method of the application used for providing logging of events 
        /// during application exceution
        /// </summary>
        /// <returns>Callback method</returns>
        public Action<int, string> GetLogCallbackAction()
        {
            return LogEventsCallback;
        }

        /// <summary>
        /// Initialize events that should be fired in application flow on some events 
        /// occured in dialog
        /// </summary>
        /// <param name="lVerifyPerCalendars">Google Calendar verify action</param>
        /// <param name="lLogVerificationEvents">Service message logging action</param>
        /// <param name="lLogEventsCallback">MAIN callback of app, used for logging events</param>
        /// <param name="lUpdateSyncTimer">Sync timer refresh action</param>
        public void InitializeActions(
            Func<string, string, GetCalendarsResult> lVerifyPerCalendars,
            Action<string, VerificationEventArgs> lLogVerificationEvents,
            Action<int, string> lLogEventsCallback,
            Action lUpdateSyncTimer = null)
        {
            if (lVerifyPerCalendars != null)
                VerifyPerCalendars = lVerifyPerCalendars;
            if (lLogVerificationEvents != null)
                LogVerificationEvents = lLogVerificationEvents;
            if (lLogEventsCallback != null)
                LogEventsCallback = lLogEventsCallback;
            if (lUpdateSyncTimer != null)
                UpdateSyncTimer = lUpdateSyncTimer;
        }

        /// <summary>
        /// Initialization of additional parameters used for customizing dialog
        /// </summary>
        /// <param name="lLicenseType">Application type, Free, Lite or Full</param>
        /// <param name="lAccounts">Configured Google Accounts that are not recommended to sync with Lite Version</param>
        /// <param name="fAutoShowSkip">Key that defines whether show config assistant or not</param>
        /// <param name="fLiteApplication">Key that defines whether current version is lite version or not</param>
        public void InitializeProperties(
            LicenseType lLicenseType,
            List<string> lAccounts,
            bool fAutoShowSkip,
            bool fLiteApplication = false)
        {
            LoadingData = true;
            AppLicenseType = lLicenseType;
            ApplicationType = fLiteApplication ? LicenseType.Lite : LicenseType.Full;
            //lite version dialog is not kept on top
            if (ApplicationType == LicenseType.Lite)
            {
                Topmost = false;
            }

            GooggleAccounts = new List<string>();
            foreach (string lAccount in lAccounts)
            {
                GooggleAccounts.Add(lAccount);
            }
            Topmost = fAutoShowSkip && GooggleAccounts.Count == 0;

            #region Assistant UI changes

            var lIsLiteAndSaved = ApplicationType == LicenseType.Lite && GooggleAccounts.Count > 0;

            cnlCaption.Initialize(
                AppLicenseType,
                ApplicationType,
                string.Empty,
                NewAccountToVerify);
            //propergate signin from caption
            cnlCaption.OnSignedIn += (s, e) =>
            {
                if (OnSignedIn != null)
                    OnSignedIn(s, e);
            };
            cnlCredentials.Initialize(
                lLicenseType,
                ApplicationType,
                GooggleAccounts,
                VerifyGoogleAccount,
                NewAccountToVerify,
                ResetTopmost,
                EnableRulesBeforeGeneralVerify);
            //pass parameterd and events to contact and calendar control
            pnlContacts.Initialize(
                LogVerificationEvents,
                ShowWaitingAnimation);
            //initialize footer
            cnlFooter.Initialize(
                Topmost,
                ApplyWithRules,
                CloseWithoutAplly);

            IsLiteVersion = fLiteApplication;

            //hide ribbon when not lite application
            if (!fLiteApplication)
            {
                Height -= 108;
                grdGeneral.RowDefinitions[1].Height = new GridLength(0);
                grdRibbon.Height = 0;
                grdRibbon.Visibility = Visibility.Hidden;
                pnlError.Margin = new Thickness(pnlError.Margin.Left, pnlError.Margin.Top - 108, pnlError.Margin.Right, pnlError.Margin.Bottom);
                pnlWarning.Margin = new Thickness(pnlWarning.Margin.Left, pnlWarning.Margin.Top - 108, pnlWarning.Margin.Right, pnlWarning.Margin.Bottom);
            }

            //hide account panel when lite application already has configured accounts
            if (lIsLiteAndSaved)
            {
                Height -= 118;
                grdGeneral.RowDefinitions[2].Height = new GridLength(0);
                pnlGoogleAccount.Height = 0;
                pnlGoogleAccount.Visibility = Visibility.Hidden;
                msgError.ShowLikeBaloon(ErrorMessage.BaloonType.FromTop);
                pnlError.Margin = new Thickness(pnlError.Margin.Left - 30, pnlError.Margin.Top - 130, pnlError.Margin.Right, pnlError.Margin.Bottom);
                pnlWarning.Margin = new Thickness(pnlWarning.Margin.Left, pnlWarning.Margin.Top - 118, pnlWarning.Margin.Right, pnlWarning.Margin.Bottom);
                return;
            }

            msgError.ShowLikeBaloon(ErrorMessage.BaloonType.FromLeft);

            #endregion
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public GoogleAccountRules()
        {
            LoadingData = true;

            InitializeComponent();
            Loaded += OnWindowLoaded;
            Closed += OnWindowClosed;

            //set default initializations
            cnlFooter.Initialize(
                false,
                null,
                CloseWithoutAplly);
            chkTunonContacts.Checked += OnContactsChecked;
            chkTunonContacts.Unchecked += OnContactsChecked;
            chkTunonCalendar.Checked += OnCalendarChecked;
            chkTunonCalendar.Unchecked += OnCalendarChecked;
            chkIsSyncOnSchedule.Checked += OnSyncByScheduleChanged;
            chkIsSyncOnSchedule.Unchecked += OnSyncByScheduleChanged;
            cmbSchedule.SelectionChanged += OnSyncScheduleChanged;

            pnlPeferences.IsEnabled = false;
            cnlFooter.EnableApply(false);
            ShowWaitingAnimation(false);
        }

        /// <summary>
        /// Event handler on window loaded
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">event handler</param>
        private void OnWindowLoaded(object sender, RoutedEventArgs e)
        {
            IsWindowLoaded = true;

            _title = FindName("PART_Title") as FrameworkElement;
            if (_title != null)
            {
                _title.MouseLeftButtonDown += OnFrameworkMouseLeftButtonDown;
            }
        }

        /// <summary>
        /// Event handler of title control
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnFrameworkMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        /// <summary>
        /// Event handler on window closed
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">event args</param>
        private void OnWindowClosed(object sender, EventArgs e)
        {
            //check donot raise key
            GoogleAccount lAccount = new GoogleAccount();
            lAccount.fSkipAutoShowManager = this.cnlFooter.IsDonotRaiseChecked;
            //raise event and initalize main
            if (SkipAccountManager != null)
                SkipAccountManager(lAccount, null);

            GoogleAccountRules.IsWindowLoaded = false;
            instance = null;
        }

        /// <summary>
        /// Reset Window topmost as there is no needed for it
        /// </summary>
        public void ResetTopmost()
        {
            this.Topmost = false;
        }

        /// <summary>
        /// Handles changes in UI settings of dialog
        /// </summary>
        public void RulesChanged()
        {
            if (LoadingData || (!pnlContacts.IsEnabled && !pnlCalendar.IsEnabled))
                return;

            GoogleAccountRules.RulesChangedForVerifyedAccount = true;
            this.cnlFooter.EnableApply(cnlCredentials.IsVerifyed);
        }

        /// <summary>
        /// Just close dialog
        /// </summary>
        private void CloseWithoutAplly()
        {
            this.Close();
        }

        /// <summary>
        /// Enables rules when credentials input, regardless of account verification
        /// </summary>
        public void EnableRulesBeforeGeneralVerify()
        {
            chkTunonContacts.IsChecked = true;
            pnlContacts.IsEnabled = true;
            chkTunonCalendar.IsChecked = AppLicenseType != LicenseType.Free;
            pnlCalendar.IsEnabled = AppLicenseType != LicenseType.Free;
        }

        /// <summary>
        /// Controls visibility to the animation of vaiting during verification
        /// </summary>
        /// <param name="fShow">defines whether animation should render or not</param>
        public void ShowWaitingAnimation(bool fShow = true)
        {
            this.gifVerifying.Visibility = fShow == true ? Visibility.Visible : Visibility.Hidden;
        }

        #region Dialog initialization

        /// <summary>
        /// Initializes action that control uses from outlook when verifiyng Credentials
        /// </summary>
        /// <param name="olGetAllContactFolders">Action Item that retraives all contacts folders from Outlook</param>
        public void InitializeContactActions(Func<OutlookFolders> olGetAllContactFolders)
        {
            pnlContacts.InitializeActions(olGetAllContactFolders, RulesChanged);
        }

        /// <summary>
        /// Initializes Contact rule folders obtained from Outlook after credentials verification
        /// </summary>
        /// <param name="olDefaultFolder">Outlook folder object</param>
        public void InitializeContactFoldersControl(OlFolder olDefaultFolder)
        {
            LoadingData = true;
            pnlContacts.InitializeFolderControl(olDefaultFolder);
        }

        /// <summary>
        /// Initializes Contact rule direction and conflict 
        /// </summary>
        public void InitializeContactControls(
            Dictionary<int, string> lSourceItems,
            Dictionary<int, string> lConflictItems)
        {
            LoadingData = true;
            pnlContacts.InitializeControls(lSourceItems, lConflictItems);
        }

        /// <summary>
        /// Initializes dialog ribbon buttons 
        /// </summary>
        /// <param name="fSyncWithSchedule">Sync every so often key</param>
        /// <param name="nPeriod">Sync period in index</param>
        /// <param name="lScheduleItems">Sync period collection</param>
        public void InitializeRibbonControls(bool fSyncWithSchedule, int nPeriod, Dictionary<int, string> lScheduleItems)
        {
            LoadingData = true;
            this.chkIsSyncOnSchedule.IsChecked = fSyncWithSchedule;
            this.cmbSchedule.Items.Clear();
            foreach (int nSchedule in lScheduleItems.Keys.OrderBy(x => x))
            {
                cmbSchedule.Items.Add(lScheduleItems[nSchedule]);
            }
            cmbSchedule.SelectedIndex = nPeriod;
            LoadingData = false;
        }

        /// <summary>
        /// Initializes Calendar Action that Control uses from Outlook and Google when verifying Credentials
        /// </summary>
        /// <param name="olGetAllCalendarFolders">Action Item that retraives all calendar folders from Outlook</param>
        public void InitializeCalendarActions(Func<OutlookFolders> olGetAllCalendarFolders)
        {
            pnlCalendar.InitializeActions(
                 olGetAllCalendarFolders,
                 LogVerificationEvents,
                 ShowWaitingAnimation,
                 RulesChanged,
                 ResetTopmost);
            pnlCalendar.InitializeVerifyAction(VerifyGoogleAccount);        
        }

        /// <summary>
        /// Initializes Calendar rule folders obtained from Outlook after credentials verification
        /// </summary>
        /// <param name="olCalendarFolders">Outlook folder object</param>
        /// <param name="sDefaultFolderId">Outlook default folder Id</param>
        /// <param name="lItems">Sync direction collection</param>
        public void InitializeCalendarRule(List<OlFolder> olCalendarFolders, string sDefaultFolderId, Dictionary<int, string> lItems)
        {
            LoadingData = true;
            pnlCalendar.InitializeOutlookFolders(olCalendarFolders, sDefaultFolderId);
            pnlCalendar.InitializeDirection(lItems);
            LoadingData = false;
        }

        #endregion

        /// <summary>
        /// Verify account without Credentials verification, and dialog rules
        /// </summary>
        /// <remarks>
        /// Currently used after version update
        /// </remarks>
        /// <param name="lVerifyedAccount">Account with settings</param>
        public void SetVerifyedAccountWithRules(GoogleAccount lVerifyedAccount)
        {
            LoadingData = true;

            //Set google account
            this.cnlCaption.Initialize(
                AppLicenseType, ApplicationType, lVerifyedAccount.GoogleEMail, null);

            bool lIsVerified = !string.IsNullOrEmpty(lVerifyedAccount.RefreshToken);

            //reset settings flag, accoutn is verified
            GoogleAccountRules.RulesChangedForVerifyedAccount = false;

            //Verify account credentials
            cnlCredentials.SetVerifyedAccountData(lVerifyedAccount.GoogleEMail, lVerifyedAccount.Password);
            cnlCredentials.Verifyed(lIsVerified);                                  

            //set contacts
            pnlContacts.SetVerifyedAccountRule(
                lVerifyedAccount.OutlookContactFolder,
                lVerifyedAccount.ContactSourceIndex,
                lVerifyedAccount.ContactConflictIndex);
            this.chkTunonContacts.IsEnabled = lIsVerified;
            this.chkTunonContacts.IsChecked = lVerifyedAccount.fContactSyncRule;
            this.pnlContacts.IsEnabled = lIsVerified && lVerifyedAccount.fContactSyncRule;

            //set calendar
            this.pnlCalendar.SetVerifyedAccountRule(
                lVerifyedAccount.OutlookCalendarFolder,
                lVerifyedAccount.CalendarDirectionIndex,
                lVerifyedAccount.GoogleCalendars,
                lVerifyedAccount.GoogleCalendar,
                cnlCredentials.Username);
            this.chkTunonCalendar.IsEnabled = lIsVerified;
            this.chkTunonCalendar.IsChecked = AppLicenseType != LicenseType.Free && lVerifyedAccount.fCalendarSyncRule;
            this.pnlCalendar.IsEnabled = AppLicenseType != LicenseType.Free && lIsVerified && lVerifyedAccount.fCalendarSyncRule;

            this.cnlFooter.EnableApply(false);

            LoadingData = false;
        }

        /// <summary>
        /// Collects settings and apllies them
        /// </summary>
        private void ApplyWithRules()
        {
            this.ShowWaitingAnimation(true);

            //read all data from account settings window
            GoogleAccount lVerifyedAccount = new GoogleAccount();
            //save credentials
            lVerifyedAccount.GoogleEMail = cnlCredentials.Username;
            lVerifyedAccount.Password = cnlCredentials.Password;
            //save contacts
            lVerifyedAccount.fContactSyncRule = chkTunonContacts.IsChecked == true;
            lVerifyedAccount.OutlookContactFolder = (OlFolder)this.pnlContacts.SelectedOutlookFolder;
            lVerifyedAccount.ContactSourceIndex = this.pnlContacts.ContactDirection;
            lVerifyedAccount.ContactConflictIndex = this.pnlContacts.SelectedConflictResolution;
            //save calendar
            lVerifyedAccount.fCalendarSyncRule = chkTunonCalendar.IsChecked == true;
            lVerifyedAccount.OutlookCalendarFolder = (OlFolder)this.pnlCalendar.SelectedOutlookFolder;
            lVerifyedAccount.CalendarDirectionIndex = this.pnlCalendar.CalendarDirection;
            lVerifyedAccount.GoogleCalendar = (OlFolder)this.pnlCalendar.SelectedGoogleCalendar;
            //save ribbon
            lVerifyedAccount.SyncOnSchedule = chkIsSyncOnSchedule.IsChecked == true;
            lVerifyedAccount.ScheduleInterval = cmbSchedule.SelectedIndex;

            //save google calendars cached
            if (lVerifyedAccount.GoogleCalendars == null)
                lVerifyedAccount.GoogleCalendars = new List<OlFolder>();
            foreach (OlFolder lGoogleCalendarFolder in this.pnlCalendar.GoogleCalendars as ObservableCollection<OlFolder>)
            {
                if (!lGoogleCalendarFolder.Id.Equals("12"))
                lVerifyedAccount.GoogleCalendars.Add(lGoogleCalendarFolder);
            }
            
            if (ApplyAccountWithRules != null)
                ApplyAccountWithRules(lVerifyedAccount, null);

            if (!IsLiteVersion)
            {
                Close();
            }
            else
            {
                //liteapp doesn't close dialog, but supports applying rules on sync
                GoogleAccountRules.RulesChangedForVerifyedAccount = false;
                this.cnlFooter.EnableApply(false);
                ShowWaitingAnimation(false);

                //Update sync timer on settigns change
                if (UpdateSyncTimer != null)
                    UpdateSyncTimer();
            }            
        }

        /// <summary>
        /// Handles window on event raised as account is verified
        /// </summary>
        /// <param name="fVerifyed">Account verification key</param>
        private void NewAccountToVerify(bool fVerifyed)
        {
            pnlPeferences.IsEnabled = fVerifyed;
            this.cnlFooter.EnableApply(fVerifyed && RulesChangedForVerifyedAccount);
        }

        /// <summary>
        /// Verify account with user provided credentials
        /// </summary>
        public void VerifyGoogleAccount()
        {
            ResetTopmost();

            //check account verification before process if Full 
            if (
                //bacground and startup verification on full version
                AppLicenseType == LicenseType.Full &&
                //not lite app or credentials change through settings
                !this.IsLiteVersion &&                
                //configured accounts
                GooggleAccounts.Count > 0 && 
                //only new credentials
                GooggleAccounts.Contains(cnlCredentials.Username))
            {
                msgError.SetMessageText(ErrorMessage.Type.Exist, cnlCredentials.Username);
                return;
            }

            if (VerifyPerCalendars == null)
                return;

            this.ShowWaitingAnimation(true);
            this.cnlCredentials.Enable(false);

            BackgroundWorker lWorker = new BackgroundWorker();
            lWorker.WorkerReportsProgress = true;
            lWorker.DoWork += (o, args) =>
            {
                BackgroundWorker lBGWorker = o as BackgroundWorker;

                GoogleAccount lAccount = (GoogleAccount)args.Argument;
                args.Result = VerifyPerCalendars(lAccount.GoogleEMail, lAccount.Password);
                lBGWorker.ReportProgress(100);
            };
            lWorker.RunWorkerCompleted += (o, args) =>
            {
                GetCalendarsResult lResult = (GetCalendarsResult)args.Result;

                List<OlFolder> lCalendarFolders = new List<OlFolder>();
                foreach (GoogleCalendarInfo lN in lResult.CalendarFolders)
                {
                    lCalendarFolders.Add(new OlFolder() 
                    {
                        Id = lN.Id,
                        Name = lN.Name, 
                        IsReadOnly = lN.IsReadOnly,
                        IsDefault = lN.Name.Equals(cnlCredentials.Username)                        
                    });
                }

                this.VerificationComplete(lResult.ErrorType, lCalendarFolders, lResult.EventMessage);
            };
            GoogleAccount lVerifyedAccount = new GoogleAccount();
            lVerifyedAccount.GoogleEMail = cnlCredentials.Username;
            lVerifyedAccount.Password = cnlCredentials.Password;
            lWorker.RunWorkerAsync(lVerifyedAccount);
        }

         /// <summary>
        /// Handles dialog on verification complete event
        /// </summary>
        /// <param name="lexResult">Account verification result</param>
        /// <param name="olCalendarFolders">Google calendars obtained during verification</param>
        /// <param name="sExcMessage">Verification error message</param>
        private void VerificationComplete(VerificationExceptions lexResult, List<OlFolder> olCalendarFolders, string sExcMessage)
        {
            bool lVerifyed = lexResult == VerificationExceptions.Successfully || olCalendarFolders.Count > 0;
            if (lVerifyed)
            {
                //verifyed or invalid calendar
                this.pnlCalendar.InitializeGoogleCalendars(olCalendarFolders, cnlCredentials.Username);

                GoogleAccountRules.RulesChangedForVerifyedAccount = lVerifyed;
            }
            else if (lexResult == VerificationExceptions.InvalidCredentialsException)
            {
                //wrong credentials
                msgError.SetMessageText(ErrorMessage.Type.InvalidCredentials, null);
            }
            else if (lexResult == VerificationExceptions.WebException)
            {
                //network inaccessibility
                msgError.SetMessageText(ErrorMessage.Type.Web, sExcMessage);
            }
            else if (lexResult == VerificationExceptions.Other)
            {
                //other type of exeptions tp be cetched with error message
                msgError.SetMessageText(ErrorMessage.Type.Other, sExcMessage);
            }
            this.cnlCredentials.Verifyed(lVerifyed);

            this.pnlPeferences.IsEnabled = lVerifyed;

            this.cnlFooter.EnableApply(lVerifyed);

            ShowWaitingAnimation(false);
        }

        /// <summary>
        /// Event handler on Contacts check box checked
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">event args</param>
        void OnContactsChecked(object sender, RoutedEventArgs e)
        {
            pnlContacts.IsEnabled = chkTunonContacts.IsChecked == true;
            RulesChanged();
        }

        /// <summary>
        /// Event handler on Calendars check box checked
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">event args</param>
        void OnCalendarChecked(object sender, RoutedEventArgs e)
        {
            if (AppLicenseType != LicenseType.Free)
            {
                pnlCalendar.IsEnabled = chkTunonCalendar.IsChecked == true;
                RulesChanged();
            }
            else
            {
                if (chkTunonCalendar.IsChecked == true)
                {
                    this.chkTunonCalendar.IsChecked = false;
                    pnlCalendar.IsEnabled = false;

                    msgWarning.ShowMessage(true);
                }
            }
        }

        /// <summary>
        /// Event handled on synchronize schedule period change
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnSyncScheduleChanged(object sender, SelectionChangedEventArgs e)
        {
            RulesChanged();
        }

        /// <summary>
        /// Event handled on synchronize by schedule checked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnSyncByScheduleChanged(object sender, RoutedEventArgs e)
        {
            cmbSchedule.IsEnabled = chkIsSyncOnSchedule.IsChecked == true;
            RulesChanged();
        }

        #region Private data

        /// <summary>
        /// Flag used from some properties as to set their text only once before first showing of animation
        /// </summary>
        private bool LoadingData { get; set; }
        /// <summary>
        /// Defines whether current dialog window used in lite version
        /// </summary>
        private bool IsLiteVersion { get; set; }
        /// <summary>
        /// Application type (free,lite,full)
        /// </summary>
        private LicenseType ApplicationType { get; set; }
        /// <summary>
        /// Main registered application license type
        /// </summary>
        private LicenseType AppLicenseType { get; set; }

        /// <summary>
        /// All configured accounts
        /// </summary>
        private List<string> GooggleAccounts { get; set; }

        /// <summary>
        /// Callbacks for passing diferent events raised during dialog workflow
        /// Action for saving verification event to saved to events report
        /// </summary>
        private Action<string, VerificationEventArgs> LogVerificationEvents { get; set; }
        /// <summary>
        /// Main callback action
        /// </summary>
        private Action<int, string> LogEventsCallback { get; set; }
        /// <summary>
        /// Callback for Google Calendar verification
        /// </summary>
        private Func<string, string, GetCalendarsResult> VerifyPerCalendars { get; set; }
        /// <summary>
        /// Callback event that resets application sync timer on changed rules
        /// </summary>
        private Action UpdateSyncTimer { get; set; }

        #endregion

        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/WPFControls;component/googleaccountsettings/googleaccountsettings.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\..\GoogleAccountSettings\GoogleAccountSettings.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }
        
        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        internal System.Delegate _CreateDelegate(System.Type delegateType, string handler) {
            return System.Delegate.CreateDelegate(delegateType, this, handler);
        }
        
        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            this.grdGeneral = ((System.Windows.Controls.Grid)(target));
            return;
            case 2:
            this.PART_Title = ((System.Windows.Controls.Grid)(target));
            return;
            case 3:
            this.cnlCaption = ((WPFControls.GoogleAccountSettings.Caption)(target));
            return;
            case 4:
            this.grdRibbon = ((System.Windows.Controls.Grid)(target));
            return;
            case 5:
            this.btnSynchronize = ((WPFControls.Templates.RibbonButton)(target));
            return;
            case 6:
            this.chkIsSyncOnSchedule = ((System.Windows.Controls.CheckBox)(target));
            return;
            case 7:
            this.cmbSchedule = ((WPFControls.Templates.ModernComboBox)(target));
            return;
            case 8:
            this.btnOtherSettings = ((WPFControls.Templates.RibbonButton)(target));
            return;
            case 9:
            this.btnBackupContacts = ((System.Windows.Controls.MenuItem)(target));
            return;
            case 10:
            this.btnRestoreContacts = ((System.Windows.Controls.MenuItem)(target));
            return;
            case 11:
            this.btnEventLogs = ((WPFControls.Templates.RibbonButton)(target));
            return;
            case 12:
            this.btnLicense = ((WPFControls.Templates.RibbonButton)(target));
            return;
            case 13:
            this.btnManual = ((System.Windows.Controls.MenuItem)(target));
            return;
            case 14:
            this.btnFAQ = ((System.Windows.Controls.MenuItem)(target));
            return;
            case 15:
            this.btnSendFeedback = ((System.Windows.Controls.MenuItem)(target));
            return;
            case 16:
            this.btnAbout = ((System.Windows.Controls.MenuItem)(target));
            return;
            case 17:
            this.pnlGoogleAccount = ((System.Windows.Controls.Grid)(target));
            return;
            case 18:
            this.cnlCredentials = ((WPFControls.GoogleAccountSettings.Account)(target));
            return;
            case 19:
            this.pnlPeferences = ((System.Windows.Controls.Grid)(target));
            return;
            case 20:
            this.chkTunonContacts = ((System.Windows.Controls.CheckBox)(target));
            return;
            case 21:
            this.chkTunonCalendar = ((System.Windows.Controls.CheckBox)(target));
            return;
            case 22:
            this.pnlContacts = ((WPFControls.GoogleAccountSettings.ContactsRule)(target));
            return;
            case 23:
            this.pnlCalendar = ((WPFControls.GoogleAccountSettings.CalendarRule)(target));
            return;
            case 24:
            this.gifVerifying = ((GifImage)(target));
            return;
            case 25:
            this.pnlActions = ((System.Windows.Controls.Grid)(target));
            return;
            case 26:
            this.cnlFooter = ((WPFControls.GoogleAccountSettings.ActionFooter)(target));
            return;
            case 27:
            this.pnlError = ((System.Windows.Controls.Grid)(target));
            return;
            case 28:
            this.msgError = ((WPFControls.GoogleAccountSettings.ErrorMessage)(target));
            return;
            case 29:
            this.pnlWarning = ((System.Windows.Controls.Grid)(target));
            return;
            case 30:
            this.msgWarning = ((WPFControls.GoogleAccountSettings.WarningMessage)(target));
            return;
            }
            this._contentLoaded = true;
        }

        /// <summary>
        /// OutlookData is used as co−variant type inorder to save time on copying data before and after
        /// </summary>
        public class OutlookFolders
        {
            public List<OlFolder> olFolders { get; set; }

            public string olDefaultFolder { get; set; }
        }

        /// <summary>
        /// Application type
        /// </summary>
        public enum LicenseType
        {
            Free,
            Lite,
            Full
        }

        internal System.Windows.Controls.Grid grdGeneral;

        internal System.Windows.Controls.Grid PART_Title;

        internal WPFControls.GoogleAccountSettings.Caption cnlCaption;

        internal System.Windows.Controls.Grid grdRibbon;

        internal WPFControls.Templates.RibbonButton btnSynchronize;

        internal System.Windows.Controls.CheckBox chkIsSyncOnSchedule;

        internal WPFControls.Templates.ModernComboBox cmbSchedule;

        internal WPFControls.Templates.RibbonButton btnOtherSettings;

        internal System.Windows.Controls.MenuItem btnBackupContacts;

        internal System.Windows.Controls.MenuItem btnRestoreContacts;

        internal WPFControls.Templates.RibbonButton btnEventLogs;

        internal WPFControls.Templates.RibbonButton btnLicense;

        internal System.Windows.Controls.MenuItem btnManual;

        internal System.Windows.Controls.MenuItem btnFAQ;

        internal System.Windows.Controls.MenuItem btnSendFeedback;

        internal System.Windows.Controls.MenuItem btnAbout;

        internal System.Windows.Controls.Grid pnlGoogleAccount;

        internal WPFControls.GoogleAccountSettings.Account cnlCredentials;

        internal System.Windows.Controls.Grid pnlPeferences;

        internal System.Windows.Controls.CheckBox chkTunonContacts;

        internal System.Windows.Controls.CheckBox chkTunonCalendar;

        internal WPFControls.GoogleAccountSettings.ContactsRule pnlContacts;

        internal WPFControls.GoogleAccountSettings.CalendarRule pnlCalendar;

        internal GifImage gifVerifying;

        internal System.Windows.Controls.Grid pnlActions;

        internal WPFControls.GoogleAccountSettings.ActionFooter cnlFooter;

        internal System.Windows.Controls.Grid pnlError;

        internal WPFControls.GoogleAccountSettings.ErrorMessage msgError;

        internal System.Windows.Controls.Grid pnlWarning;

        internal WPFControls.GoogleAccountSettings.WarningMessage msgWarning;
    }
}
