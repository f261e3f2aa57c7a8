using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using Addin.Common.Controls;
using Addin.Common.Managers;
using Microsoft.Office.Interop.Outlook;
using RalneLia.Factories.Outlook;
using Shared.Extensions;

namespace RalneLia.Connect
{
    /// <summary>
    /// The add-in's page in Outlook's Options dialog (added by ol4gm.AddOwnPropertyPage). It shows the
    /// options that Addin.Common holds for it: the page logo and the Google accounts list (WPF controls,
    /// built when the page is shown), the general sync options, and the buttons that open the settings
    /// dialogs. Every option is wired through AddinActionsManager, as the toolbar's are, so a change is
    /// stored at once; Apply then refreshes the toolbar. OutlookFactory.AddinOptionsUpdate refreshes the
    /// page when a setting changes elsewhere.
    /// </summary>
    [ComVisible(true), Guid("75208256-B2AA-48E5-AFA5-65CF77554048"), ProgId("RalneLia.Connect.AddinPropertyPage")]
    [ClassInterface(ClassInterfaceType.AutoDispatch)]
    public class AddinPropertyPage : UserControl, PropertyPage
    {
        private readonly CheckBox checkContacts = new CheckBox();
        private readonly CheckBox checkCalendars = new CheckBox();
        private readonly CheckBox checkTasks = new CheckBox();
        private readonly CheckBox checkSyncOnStart = new CheckBox();
        private readonly CheckBox checkBackupBeforeSync = new CheckBox();
        private readonly CheckBox checkShowTrayMessages = new CheckBox();
        private readonly CheckBox checkForUpdates = new CheckBox();
        private readonly Button buttonAccounts = new Button();
        private readonly Button buttonContacts = new Button();
        private readonly Button buttonCalendars = new Button();
        private readonly Button buttonTasks = new Button();
        private readonly Button buttonOther = new Button();
        private readonly Button buttonActivate = new Button();
        private readonly Button buttonAbout = new Button();
        private readonly FlowLayoutPanel panelOptions = new FlowLayoutPanel();

        /// <summary>
        /// Set when the user changes an option; Outlook asks for it to enable its Apply button.
        /// </summary>
        private bool fDirty = false;

        /// <summary>
        /// Builds the page's WinForms part and wires it; Outlook makes a new page each time its Options
        /// dialog opens.
        /// </summary>
        public AddinPropertyPage()
        {
            this.panelOptions.Dock = DockStyle.Fill;
            this.panelOptions.FlowDirection = FlowDirection.TopDown;
            this.panelOptions.AutoScroll = true;
            this.panelOptions.WrapContents = false;
            this.Controls.Add(this.panelOptions);

            AddOption(checkContacts, "enable-contacts-schedulesync".Translate("Enable Contacts to sync on Schedule"));
            AddOption(checkCalendars, "enable-calendars-schedulesync".Translate("Enable Calendars to sync on Schedule"));
            AddOption(checkTasks, "enable-tasks-schedulesync".Translate("Enable Tasks to sync on Schedule"));
            AddOption(checkSyncOnStart, "sync-when-outlook-starts".Translate("Sync when Outlook starts"));
            AddOption(checkBackupBeforeSync, "backup-before-sync".Translate("Show backup dialog before sync"));
            AddOption(checkShowTrayMessages, "show-tray-messages".Translate("Show tray messages"));
            AddOption(checkForUpdates, "check-for-updates".Translate("Check for updates"));
            AddButton(buttonAccounts, "Accounts".Translate());
            AddButton(buttonContacts, "Contacts".Translate());
            AddButton(buttonCalendars, "Calendars".Translate());
            AddButton(buttonTasks, "tasks".Translate("Tasks"));
            AddButton(buttonOther, "Other".Translate());
            AddButton(buttonActivate, "activate".Translate());
            AddButton(buttonAbout, "about".Translate());

            AddinActionsManager actions = AddinActionsManager.Instance;
            Action postUpdate = this.OptionsChanged;
            actions.SetupContactsEnableCheckBox(checkContacts, postUpdate);
            actions.SetupCalendarsEnableCheckBox(checkCalendars, postUpdate);
            actions.SetupTasksEnableCheckBox(checkTasks, postUpdate);
            actions.SetupSyncOnStartCheckBox(checkSyncOnStart);
            actions.SetupBackupBeforeSyncCheckBox(checkBackupBeforeSync);
            actions.SetupShowTrayMessagesCheckBox(checkShowTrayMessages);
            actions.SetupCheckForUpdatesCheckBox(checkForUpdates);
            foreach (CheckBox checkBox in new[] { checkSyncOnStart, checkBackupBeforeSync, checkShowTrayMessages, checkForUpdates })
            {
                checkBox.CheckedChanged += (s, e) => OptionsChanged();
            }
            actions.SetupAccountsButton(buttonAccounts);
            actions.SetupContactsSettingsButton(buttonContacts, null, postUpdate);
            actions.SetupCalendarSettingsButton(buttonCalendars, null, postUpdate);
            actions.SetupTaskSettingsButton(buttonTasks, null, postUpdate);
            actions.SetupOtherPreferencesButton(buttonOther, postUpdate);
            actions.SetupProductActivateButton(buttonActivate);
            actions.SetupAboutButton(buttonAbout);

            // Set-once: the page removes its hook when it is disposed, so the next page sets its own.
            OutlookFactory.GlobalsAddinOptionsUpdate = new OutlookFactory.AddinOptionsUpdateDelegate(this.UpdateControls);
        }

        private void AddOption(CheckBox checkBox, string sCaption)
        {
            checkBox.Text = sCaption;
            checkBox.AutoSize = true;
            this.panelOptions.Controls.Add(checkBox);
        }

        private void AddButton(Button button, string sCaption)
        {
            button.Text = sCaption;
            button.AutoSize = true;
            this.panelOptions.Controls.Add(button);
        }

        /// <summary>
        /// The logo and the accounts list are WPF controls; they are built when Outlook shows the page.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            AddWpfControls();
        }

        private void AddWpfControls()
        {
            var hostLogo = new System.Windows.Forms.Integration.ElementHost { Child = new PropertiesPageLogo(), Height = 60, Dock = DockStyle.Top };
            var hostAccounts = new System.Windows.Forms.Integration.ElementHost { Child = new GoogleAccountsList(), Height = 150, Dock = DockStyle.Bottom };
            this.Controls.Add(hostAccounts);
            this.Controls.Add(hostLogo);
        }

        private void OptionsChanged()
        {
            this.fDirty = true;
        }

        /// <summary>
        /// Shows the stored settings again; called through OutlookFactory.AddinOptionsUpdate when they
        /// change elsewhere (the licence, the toolbar, a settings dialog).
        /// </summary>
        public void UpdateControls()
        {
            if (this.IsDisposed)
            {
                return;
            }
            if (this.IsHandleCreated && this.InvokeRequired)
            {
                this.BeginInvoke(new Action(this.UpdateControls));
                return;
            }

            AddinActionsManager actions = AddinActionsManager.Instance;
            actions.UpdateContactsEnableCheckBox(checkContacts);
            actions.UpdateCalendarsEnableCheckBox(checkCalendars);
            actions.UpdateTasksEnableCheckBox(checkTasks);
            actions.UpdateSyncOnStartCheckBox(checkSyncOnStart);
        }

        #region Microsoft.Office.Interop.Outlook.PropertyPage

        /// <summary>
        /// True once an option changed since the page was opened or last applied.
        /// </summary>
        public bool Dirty => this.fDirty;

        /// <summary>
        /// The options are stored when they change; Apply refreshes the menu and toolbar to match them.
        /// </summary>
        public void Apply()
        {
            OutlookFactory.ToolbarUpdateControls();
            this.fDirty = false;
        }

        /// <summary>
        /// The page has no help file.
        /// </summary>
        public void GetPageInfo(ref string HelpFile, ref int HelpContext)
        {
            HelpFile = string.Empty;
            HelpContext = 0;
        }

        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                OutlookFactory.m_GlobalsAddinOptionsUpdate -= new OutlookFactory.AddinOptionsUpdateDelegate(this.UpdateControls);
            }
            base.Dispose(disposing);
        }
    }
}
