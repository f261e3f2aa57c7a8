/*
 * Drives three combo boxes that make up the contacts rule: the Outlook folder, the sync direction
 * and the conflict resolution. The host hands in callbacks through Initialize and
 * InitializeActions, fills the lists with InitializeFolderControl and InitializeControls, and then
 * shows a saved rule with SetVerifyedAccountRule. Choosing the refresh entry enumerates folders
 * through GetAllContactFolders on a BackgroundWorker and rebinds the folder list. Any other user
 * selection calls RulesChanged. The RefreshingFolders flag silences both selection handlers
 * whenever the code itself changes a list or its selection.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Shared.Core;

namespace WPFControls.GoogleAccountSettings
{
    /// <summary>
    /// Contacts rule of the account rules dialog: the Outlook contacts folder, the sync direction
    /// and the conflict resolution. The folder list holds the default folder and a refresh entry
    /// (Id "12") that enumerates all contact folders.
    /// </summary>
    public class ContactsRule : UserControl
    {
        #region Data Elements

        /// <summary>
        /// Items with this Id are treated as a command that starts folder enumeration, not as a
        /// folder choice.
        /// </summary>
        private const string RefreshFolderId = "12";

        /// <summary>
        /// Stays null until InitializeFolderControl or a refresh creates it; each of those replaces
        /// it with a new collection.
        /// </summary>
        private ObservableCollection<OlFolder> olContactFolderCollection = null;
        private ComboBox cmbOutlookContactFolders;
        private ComboBox cmbContactDirection;
        private ComboBox cmbConflictResolution;

        #endregion

        #region Properties

        /// <summary>
        /// With no SelectedValuePath set, this is the selected OlFolder object itself, which may be
        /// the refresh entry.
        /// </summary>
        public object SelectedOutlookFolder { get { return cmbOutlookContactFolders.SelectedValue; } }
        /// <summary>
        /// Index of the chosen sync direction
        /// </summary>
        public int ContactDirection { get { return cmbContactDirection.SelectedIndex; } }
        /// <summary>
        /// Index of the chosen conflict resolution
        /// </summary>
        public int SelectedConflictResolution { get { return cmbConflictResolution.SelectedIndex; } }

        /// <summary>
        /// Stops the selection handler while the program fills the folder list
        /// </summary>
        private bool RefreshingFolders { get; set; }

        #endregion

        #region Initialzation

        public ContactsRule()
        {
            cmbOutlookContactFolders = new ComboBox() { DisplayMemberPath = "DisplayName", Margin = new Thickness(0, 0, 0, 4) };
            cmbContactDirection = new ComboBox() { Margin = new Thickness(0, 0, 0, 4) };
            cmbConflictResolution = new ComboBox();

            cmbOutlookContactFolders.SelectionChanged += OnFolderSelectionChanged;
            cmbContactDirection.SelectionChanged += OnRuleChanged;
            cmbConflictResolution.SelectionChanged += OnRuleChanged;

            StackPanel pnlRule = new StackPanel();
            pnlRule.Children.Add(cmbOutlookContactFolders);
            pnlRule.Children.Add(cmbContactDirection);
            pnlRule.Children.Add(cmbConflictResolution);
            Content = pnlRule;
        }

        #endregion

        #region Protected Properties

        /// <summary>
        /// These stay null until the Initialize calls and are null-checked before use;
        /// GetAllContactFolders is checked before the worker that calls it is started.
        /// </summary>
        Func<GoogleAccountRules.OutlookFolders> GetAllContactFolders { get; set; }
        Action<string, VerificationEventArgs> LogVerificationEvents { get; set; }
        Action<bool> ShowWaitingAnimationAction { get; set; }
        Action RulesChanged { get; set; }

        #endregion

        #region Public Methods

        public void Initialize(Action<string, VerificationEventArgs> lLogVerificationEvents, Action<bool> lShowWaitingAnimationAction)
        {
            LogVerificationEvents = lLogVerificationEvents;
            ShowWaitingAnimationAction = lShowWaitingAnimationAction;
        }

        public void InitializeActions(Func<GoogleAccountRules.OutlookFolders> lGetAllContactFolders, Action lRulesChanged)
        {
            GetAllContactFolders = lGetAllContactFolders;
            RulesChanged = lRulesChanged;
        }

        /// <summary>
        /// Lists the default Outlook contacts folder, selected, and the refresh entry.
        /// </summary>
        public void InitializeFolderControl(OlFolder olDefaultFolder)
        {
            List<OlFolder> olFolders = new List<OlFolder>();
            if (olDefaultFolder != null)
            {
                olFolders.Add(olDefaultFolder);
            }
            olFolders.Add(new OlFolder() { Id = RefreshFolderId, Name = "Refresh Outlook Folders...", IsDefault = false, IsReadOnly = false });
            // For example, a default folder with Id "A" gives the list [A, refresh] with A
            // selected; with no default folder, nothing is selected.
            InitializeOutlookFolders(olFolders, olDefaultFolder != null ? olDefaultFolder.Id : null);
        }

        /// <summary>
        /// Fills the direction and conflict lists in key order and selects the first of each.
        /// </summary>
        public void InitializeControls(Dictionary<int, string> lSourceItems, Dictionary<int, string> lConflictItems)
        {
            FillList(cmbContactDirection, lSourceItems);
            FillList(cmbConflictResolution, lConflictItems);
        }

        /// <summary>
        /// Shows a saved rule; a folder missing from the list is added at its top.
        /// </summary>
        public void SetVerifyedAccountRule(OlFolder olSelectedFolder, int nDirectionIndex, int nConflictIndex)
        {
            // Creates a list holding only the refresh entry, so the lookup and Insert below have a
            // collection to work on.
            if (olContactFolderCollection == null)
            {
                InitializeFolderControl(null);
            }

            // Setting SelectedItem and SelectedIndex raises SelectionChanged synchronously, so the
            // flag must be set first to keep the saved values from reporting a rule change.
            RefreshingFolders = true;
            if (olSelectedFolder != null)
            {
                // Matching by Id means a saved folder that is already listed selects the listed
                // instance, instead of adding a second entry for it.
                OlFolder RuleFolder = olContactFolderCollection.FirstOrDefault(x => { return x.Id == olSelectedFolder.Id; });
                if (RuleFolder == null)
                {
                    RuleFolder = olSelectedFolder;
                    olContactFolderCollection.Insert(0, RuleFolder);
                }
                cmbOutlookContactFolders.SelectedItem = RuleFolder;
            }
            cmbContactDirection.SelectedIndex = nDirectionIndex;
            cmbConflictResolution.SelectedIndex = nConflictIndex;
            RefreshingFolders = false;
        }

        #endregion

        #region Events - Update Outlook Folders

        void FillList(ComboBox cmbList, Dictionary<int, string> lItems)
        {
            cmbList.Items.Clear();
            // The position in the list follows sorted key order: {2:"c", 0:"a", 1:"b"} gives a, b,
            // c. A SelectedIndex therefore equals the key only when the keys run 0..n-1.
            foreach (int nKey in lItems.Keys.OrderBy(x => x))
            {
                cmbList.Items.Add(lItems[nKey]);
            }
            // An empty dictionary leaves no selection (-1).
            cmbList.SelectedIndex = cmbList.Items.Count > 0 ? 0 : -1;
        }

        void InitializeOutlookFolders(List<OlFolder> olFolders, string sDefaultFolderId)
        {
            // Replacing ItemsSource and setting SelectedItem both raise SelectionChanged, which
            // would otherwise call RulesChanged or start another refresh.
            RefreshingFolders = true;
            olContactFolderCollection = new ObservableCollection<OlFolder>(olFolders);
            // Later Insert calls on this ObservableCollection appear in the combo box through this
            // binding.
            cmbOutlookContactFolders.SetBinding(ItemsControl.ItemsSourceProperty, new Binding() { Source = olContactFolderCollection });
            // If no Id matches, the result is null and nothing is selected.
            cmbOutlookContactFolders.SelectedItem = olContactFolderCollection.FirstOrDefault(x => { return x.Id == sDefaultFolderId; });
            RefreshingFolders = false;
        }

        /// <summary>
        /// Shared by the direction and conflict lists, and reached from the folder handler for
        /// ordinary folder choices.
        /// </summary>
        void OnRuleChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!RefreshingFolders && RulesChanged != null)
            {
                RulesChanged();
            }
        }

        void OnFolderSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (RefreshingFolders)
            {
                return;
            }
            OlFolder SelectedValue = cmbOutlookContactFolders.SelectedValue as OlFolder;
            // Without GetAllContactFolders, picking the refresh entry counts as an ordinary rule
            // change.
            if (SelectedValue != null && SelectedValue.Id == RefreshFolderId && GetAllContactFolders != null)
            {
                RefreshOutlookContactFolders();
                return;
            }
            OnRuleChanged(sender, e);
        }

        void RefreshOutlookContactFolders()
        {
            if (LogVerificationEvents != null)
                LogVerificationEvents("Enumerating Outlook Contact Folders ...", null);
            if (ShowWaitingAnimationAction != null)
                ShowWaitingAnimationAction(true);

            // Enumeration runs off the UI thread. RunWorkerCompleted is raised back on the UI
            // thread that called RunWorkerAsync, so the collection and combo box can be touched
            // there.
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += (o, args) =>
            {
                args.Result = GetAllContactFolders();
            };
            worker.RunWorkerCompleted += (o, args) =>
            {
                if (ShowWaitingAnimationAction != null)
                    ShowWaitingAnimationAction(false);
                // On failure the error is logged and the list and its selection stay as they were;
                // the waiting animation has already been turned off above.
                if (args.Error != null)
                {
                    if (LogVerificationEvents != null)
                        LogVerificationEvents(args.Error.Message, null);
                    return;
                }
                GoogleAccountRules.OutlookFolders olFolders = (GoogleAccountRules.OutlookFolders)args.Result;
                if (LogVerificationEvents != null)
                    LogVerificationEvents(string.Format("{0} items found", olFolders.olFolders.Count), null);
                // The list becomes exactly the enumerated folders; the refresh entry is not added
                // back.
                InitializeOutlookFolders(olFolders.olFolders, olFolders.olDefaultFolder);
                // Raised here because the flag suppressed the handlers during the rebinding.
                if (RulesChanged != null)
                    RulesChanged();
            };
            worker.RunWorkerAsync();
        }

        #endregion
    }
}
