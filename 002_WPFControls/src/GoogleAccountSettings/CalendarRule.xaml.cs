/*
 * A WPF control that pairs an Outlook calendar folder with a Google calendar and picks one of
 * three sync directions through radio buttons. The host first wires in callbacks through
 * InitializeActions and InitializeVerifyAction, then fills the two combo boxes through
 * InitializeOutlookFolders, InitializeGoogleCalendars or SetVerifyedAccountRule. Each of those
 * raises the static RefreshingCalendars flag while it rebinds and selects, so the selection
 * handlers ignore programmatic changes. A list entry whose Id is "12" acts as a command: picked in
 * the Outlook list it reloads folders on a background worker, and picked in the Google list it
 * calls the verify callback. Any other user selection enables or forces the direction buttons from
 * the readonly flags of both chosen folders.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Collections.ObjectModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using Shared.Core;

namespace WPFControls.GoogleAccountSettings
{
    /// <summary>
    /// Interaction logic for CalendarRule.xaml
    /// </summary>
    public partial class CalendarRule : UserControl
    {
        #region Data Elements
        /// <summary>
        /// Bound as the Outlook combo's ItemsSource; SetVerifyedAccountRule inserts into it, so it
        /// must already exist from InitializeOutlookFolders when a missing folder is restored.
        /// </summary>
        ObservableCollection<OlFolder> olCalendarFolderCollection = null;
        ObservableCollection<OlFolder> olGoogleCalendarCollection = null;
        #endregion

        #region Properties

        public object SelectedOutlookFolder { get { return cmbOutlookCalendarFolders.SelectedValue; } }
        public object SelectedGoogleCalendar { get { return cmbGoogleCalendar.SelectedValue; } }
        public object GoogleCalendars { get { return olGoogleCalendarCollection; } }
        /// <summary>
        /// Maps the radio buttons to 0 (Right), 1 (Both) and 2 (Left); the getter starts at 1, so
        /// with no button checked it still reports 1.
        /// </summary>
        public int CalendarDirection
        {
            get
            {
                int nDirection = 1;

                if (CalendarDirectionRight.IsChecked.HasValue && CalendarDirectionRight.IsChecked.Value)
                {
                    nDirection = 0;
                }

                // Checked after Right, so if both were somehow checked Left wins and 2 is
                // returned.
                if (CalendarDirectionLeft.IsChecked.HasValue && CalendarDirectionLeft.IsChecked.Value)
                {
                    nDirection = 2;
                }

                return nDirection;
            }
            set
            {
                // A value outside 0 to 2 unchecks all three buttons, after which the getter reads
                // back 1.
                CalendarDirectionRight.IsChecked = (value == 0) ? true : false;
                CalendarDirectionBoth.IsChecked = (value == 1) ? true : false;
                CalendarDirectionLeft.IsChecked = (value == 2) ? true : false;
            }
        }

        /// <summary>
        /// Static, so the flag is shared by every CalendarRule instance: while one control
        /// refreshes, the selection handlers of all others are skipped too.
        /// </summary>
        protected static bool RefreshingCalendars { get; set; }

        #endregion

        #region Initialzation

        public CalendarRule()
        {
            InitializeComponent();

            //Events
            cmbOutlookCalendarFolders.SelectionChanged += OnCalendarSelectionChanged;
            cmbGoogleCalendar.SelectionChanged += OnGoogleCalendarSelectionChanged;
            // Only Checked is handled; a button becoming unchecked raises no RulesChanged of its
            // own.
            CalendarDirectionRight.Checked += OnDirectionChanged;
            CalendarDirectionBoth.Checked += OnDirectionChanged;
            CalendarDirectionLeft.Checked += OnDirectionChanged;
        }

        #endregion

        #region Protected Properties
        /// <summary>
        /// The selection handlers call RulesChanged, VerifyGoogleAccount and LogVerificationEvents
        /// without null checks, so both Initialize methods must run before the user can change a
        /// selection.
        /// </summary>
        System.Action VerifyGoogleAccount { get; set; }
        Func<GoogleAccountRules.OutlookFolders> GetAllCalendarFolders { get; set; }
        System.Action ResetWindowTopmostAction { get; set; }
        System.Action<string, VerificationEventArgs> LogVerificationEvents { get; set; }
        System.Action<bool> ShowWaitingAnimationAction { get; set; }
        System.Action RulesChanged { get; set; }
        #endregion

        #region Public Methods

        public void InitializeActions(Func<GoogleAccountRules.OutlookFolders> lGetAllCalendarFolders, System.Action<string, VerificationEventArgs> lLogVerificationEvents, Action<bool> lShowWaitingAnimationAction, System.Action lRulesChanged, System.Action lResetWindowTopmostAction)
        {
            GetAllCalendarFolders = lGetAllCalendarFolders;
            LogVerificationEvents = lLogVerificationEvents;
            ShowWaitingAnimationAction = lShowWaitingAnimationAction;
            RulesChanged = lRulesChanged;
            ResetWindowTopmostAction = lResetWindowTopmostAction;
        }
        public void InitializeVerifyAction(System.Action lVerifyGoogleAccount)
        {
            VerifyGoogleAccount = lVerifyGoogleAccount;
        }
        /// <summary>
        /// lItems must hold keys 0, 1 and 2 or the indexer throws; the direction then starts at 1
        /// (Both).
        /// </summary>
        public void InitializeDirection(Dictionary<int, string> lItems)
        {
            CalendarDirectionRight.ToolTip = lItems[0];
            CalendarDirectionBoth.ToolTip = lItems[1];
            CalendarDirectionLeft.ToolTip = lItems[2];
            CalendarDirection = 1;
        }

        /// <summary>
        /// Initializes the Calendars on the UI with the Outlook calendars form the list which is passed in.
        /// </summary>
        /// <param name="olCalendarFolders"></param>
        /// <param name="sDefaultFolderId"></param>
        public void InitializeOutlookFolders(List<OlFolder> olCalendarFolders, string sDefaultFolderId)
        {
            RefreshingCalendars = true;
            olCalendarFolderCollection = new ObservableCollection<OlFolder>(olCalendarFolders);
            cmbOutlookCalendarFolders.SetBinding(ItemsControl.ItemsSourceProperty, new System.Windows.Data.Binding() { Source = olCalendarFolderCollection });
            // Matches by Id; if no folder has sDefaultFolderId the selection becomes null.
            cmbOutlookCalendarFolders.SelectedItem = cmbOutlookCalendarFolders.Items.Cast<OlFolder>().FirstOrDefault(x => { return x.Id == sDefaultFolderId; });
            RefreshingCalendars = false;
        }
        /// <summary>
        /// Initializes the Calendars on the UI with the Google Accounts calendars form the list which is passed in.
        /// </summary>
        /// <param name="olCalendarFolders"></param>
        /// <param name="sGoogleUsername"></param>
        public void InitializeGoogleCalendars(List<OlFolder> olCalendarFolders, string sGoogleUsername)
        {
            RefreshingCalendars = true;
            // Marks the folder whose Name equals the Google username as default; this changes the
            // caller's OlFolder object.
            OlFolder olDefault = olCalendarFolders.FirstOrDefault(x => { return x.Name == sGoogleUsername; });
            if (olDefault != null)
            {
                olDefault.IsDefault = true;    
            }            
            
            //Add in the refresh folders request
            olCalendarFolders.Add(new OlFolder() { Id = "12", Name = "Refresh Google Calendars...", IsDefault = false, IsReadOnly = false });

            // The "12" entry was appended to the caller's own list, so passing the same list twice
            // yields two refresh entries.
            olGoogleCalendarCollection = new ObservableCollection<OlFolder>(olCalendarFolders);
            cmbGoogleCalendar.SetBinding(ItemsControl.ItemsSourceProperty, new System.Windows.Data.Binding() { Source = olGoogleCalendarCollection });

            cmbGoogleCalendar.SelectedItem = cmbGoogleCalendar.Items.Cast<OlFolder>().FirstOrDefault(x => { return x.Name == sGoogleUsername; });
            RefreshingCalendars = false;
        }

        /// <summary>
        /// Restores a saved rule: Outlook folder first, then Google calendars and selection, then
        /// the direction last.
        /// </summary>
        public void SetVerifyedAccountRule(OlFolder olSelectedFolder, int nDirectionIndex, List<OlFolder> glCalendars, OlFolder glSelectedFolder, string sGoogleUsername)
        {
            RefreshingCalendars = true;
            OlFolder RuleFolder = null;

            //First check to see if the folder exists
            if (olSelectedFolder != null)
            {
                // Compared by Id rather than by reference, since the saved folder object is
                // usually not one of the bound items.
                RuleFolder = cmbOutlookCalendarFolders.Items.Cast<OlFolder>().FirstOrDefault(x => { return x.Id == olSelectedFolder.Id; });
            }


            if (RuleFolder != null)
            {
                cmbOutlookCalendarFolders.SelectedItem = RuleFolder;
            }
            //It didn't exist, add it into the collection
            else
            { 
                //For a short life time, just add it to the local collection
                if (olSelectedFolder != null)
                {
                    // A saved folder absent from the current list is put at index 0 so the saved
                    // rule can still be shown and selected.
                    olCalendarFolderCollection.Insert(0, olSelectedFolder);
                }
                cmbOutlookCalendarFolders.SetBinding(ItemsControl.ItemsSourceProperty, new System.Windows.Data.Binding() { Source = olCalendarFolderCollection });

                if (olSelectedFolder != null)
                {
                    cmbOutlookCalendarFolders.SelectedItem = cmbOutlookCalendarFolders.Items.Cast<OlFolder>().FirstOrDefault(x => { return x.Id == olSelectedFolder.Id; });
                }
            }

            // InitializeGoogleCalendars clears RefreshingCalendars on return, so the Google
            // selection and direction set below reach their handlers and raise RulesChanged.
            InitializeGoogleCalendars(glCalendars, sGoogleUsername);
            if (glSelectedFolder != null)
            {
                cmbGoogleCalendar.SelectedItem = cmbGoogleCalendar.Items.Cast<OlFolder>().FirstOrDefault(x => { return x.Id == glSelectedFolder.Id; });
            }
            // Set last so it overrides any direction that CheckCalendarsReadonlyStatus forced
            // while the Google selection was applied.
            CalendarDirection = nDirectionIndex;
            RefreshingCalendars = false;
        }

        #endregion

        #region Events - Update Outlook Folders

        void OnCalendarSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (RefreshingCalendars)
            {
                return;
            }
            // Raised before the refresh check, so picking the refresh entry also counts as a rule
            // change.
            RulesChanged();

            OlFolder SelectedValue = (OlFolder)cmbOutlookCalendarFolders.SelectedValue;
            // If GetAllCalendarFolders is null the "12" entry is treated like a normal folder and
            // goes to the readonly check.
            if (cmbOutlookCalendarFolders.SelectedValue != null && SelectedValue.Id.Equals("12") && GetAllCalendarFolders != null)
            {
                RefreshOutlookCalendarFolders();
            }
            else
            {
                CheckCalendarsReadonlyStatus();    
            }
        }
        void OnGoogleCalendarSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (RefreshingCalendars)
            {
                return;
            }
            RulesChanged();

            OlFolder SelectedValue = (OlFolder)cmbGoogleCalendar.SelectedValue;
            // Picking the Google refresh entry skips the readonly check and hands control to the
            // verify callback.
            if (cmbGoogleCalendar.SelectedValue != null && SelectedValue.Id.Equals("12"))
            {
                VerifyGoogleAccount();
            }
            else
            {
                CheckCalendarsReadonlyStatus();
            }
        }
        void OnDirectionChanged(object sender, RoutedEventArgs e)
        {
            // Unlike the selection handlers this one tolerates a missing RulesChanged, because the
            // constructor hooks it before any actions are set and InitializeDirection can fire it.
            if (RulesChanged != null)
            {
                RulesChanged();
            }
        }
        
        /// <summary>
        /// Fetches folders on a worker thread and rebinds them on completion, with the waiting
        /// animation shown in between.
        /// </summary>
        void RefreshOutlookCalendarFolders()
        {
            LogVerificationEvents("Enumerating Outlook Calendars ...", null);
            ShowWaitingAnimationAction(true);
            BackgroundWorker worker = new BackgroundWorker();
            worker.WorkerReportsProgress = true;
            worker.DoWork += (o, args) =>
            {
                BackgroundWorker bgWorker = o as BackgroundWorker;
                // GetAllCalendarFolders runs off the UI thread, so it must not touch WPF controls;
                // the 1.5 s sleep delays completion by at least that much after the fetch.
                args.Result = GetAllCalendarFolders();
                Thread.Sleep(1500);
                bgWorker.ReportProgress(100);
            };
            worker.RunWorkerCompleted += (o, args) =>
            {
                // An exception from the fetch arrives here; reading args.Result would rethrow it,
                // so the handler logs, hides the animation and returns, leaving the old list
                // bound.
                if (args.Error != null)
                {
                    LogVerificationEvents(args.Error.Message, null);
                    ShowWaitingAnimationAction(false);
                    return;
                }
                GoogleAccountRules.OutlookFolders olFolders = (GoogleAccountRules.OutlookFolders)args.Result;
                // Reports one less than the list size: 5 returned folders log "4 items found".
                LogVerificationEvents(string.Format("{0} items found", (olFolders.olFolders.Count - 1)), null);                
                // Runs on the UI thread, since BackgroundWorker posts completion to the context
                // that started it, so rebinding the combo here is allowed.
                InitializeOutlookFolders(olFolders.olFolders, olFolders.olDefaultFolder);
                ShowWaitingAnimationAction(false);
            };
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Outlook is the source and Google the target; both selections must be non-null or nothing
        /// changes.
        /// </summary>
        void CheckCalendarsReadonlyStatus()
        {
            if (cmbOutlookCalendarFolders.SelectedValue == null || cmbGoogleCalendar.SelectedValue == null)
            {
                return;
            }
            
            OlFolder olSourceFolder = (OlFolder)cmbOutlookCalendarFolders.SelectedValue;
            OlFolder olTargetFolder = (OlFolder)cmbGoogleCalendar.SelectedValue;
            
            if (olSourceFolder.IsReadOnly && olTargetFolder.IsReadOnly)
            {
                //nothing can map
                CalendarDirectionRight.IsEnabled = false;
                // Both readonly: all three buttons are unchecked and disabled, so
                // CalendarDirection then reads 1.
                CalendarDirectionRight.IsChecked = false;
                CalendarDirectionBoth.IsEnabled = false;
                CalendarDirectionBoth.IsChecked = false;
                CalendarDirectionLeft.IsEnabled = false;
                CalendarDirectionLeft.IsChecked = false;
            }
            else if (olSourceFolder.IsReadOnly && !olTargetFolder.IsReadOnly)
            {
                // Only Outlook readonly: Left is the single choice and is forced on.
                CalendarDirectionRight.IsEnabled = false;
                CalendarDirectionRight.IsChecked = false;
                CalendarDirectionBoth.IsEnabled = false;
                CalendarDirectionBoth.IsChecked = false;
                CalendarDirectionLeft.IsEnabled = true;
                CalendarDirectionLeft.IsChecked = true;
            }
            else if (!olSourceFolder.IsReadOnly && olTargetFolder.IsReadOnly)
            {
                // Only Google readonly: Right is the single choice and is forced on.
                CalendarDirectionRight.IsEnabled = true;
                CalendarDirectionRight.IsChecked = true;
                CalendarDirectionBoth.IsEnabled = false;
                CalendarDirectionBoth.IsChecked = false;
                CalendarDirectionLeft.IsEnabled = false;
                CalendarDirectionLeft.IsChecked = false;
            }
            else
            {
                //all can map
                CalendarDirectionRight.IsEnabled = true;
                // Both writable: buttons are re-enabled but their checked state is left alone, so
                // a direction forced by an earlier pair stays selected.
                CalendarDirectionBoth.IsEnabled = true;
                CalendarDirectionLeft.IsEnabled = true;
            }
        }
        #endregion
    }
}
