/*
 * Builds a tabbed sync settings dialog and passes each control to a setup method on the
 * AddinActionsManager.Instance singleton. The constructor first builds the layout, then drops the
 * Synchronization tab for the Spreadsheet application type, then runs SetupControls. SetupControls
 * ends by calling VerifyLicence, so the license check runs after every setup call. When no license
 * is active, VerifyLicence writes some values straight into the shared Settings.Instance as well
 * as into the check boxes.
 */
using Addin.Common.Configuration;
using Addin.Common.Managers;
using Shared.Constants;
using System;
using System.Windows.Forms;

namespace Addin.Common.Dialogs
{
    /// <summary>
    /// A fixed-size dialog with no minimize or maximize box that centers on its parent; btnOk is
    /// the AcceptButton, so pressing Enter also closes it.
    /// </summary>
    public class SyncSettingsForm : Form
    {
        /// <summary>
        /// Container that owns toolTip1; Dispose releases it.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button btnOk;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.CheckBox checkBoxSyncCalendars;
        private System.Windows.Forms.CheckBox checkBoxSyncContacts;
        private System.Windows.Forms.CheckBox checkBoxShowTrayMessages;
        private System.Windows.Forms.TabControl tabMiscellaneous;
        private System.Windows.Forms.TabPage tabOther;
        private System.Windows.Forms.TabPage tabItemsToSync;
        private System.Windows.Forms.PictureBox pictureBox3;
        private System.Windows.Forms.CheckBox chkBoxShowBackupMessage;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.CheckBox checkBoxSyncOnStart;
        private System.Windows.Forms.CheckBox checkBoxSyncOnSchedule;
        private System.Windows.Forms.ComboBox comboboxSyncSchedule;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.CheckBox checkBoxSyncGroups;
        private System.Windows.Forms.CheckBox checkBoxSyncPictures;
        private System.Windows.Forms.CheckBox chkBoxCloseSyncAgent;
        private System.Windows.Forms.TabPage tabContacts;
        private System.Windows.Forms.CheckBox chkAllowToDeleteContacts;
        private System.Windows.Forms.CheckBox showDeleteContactsPrompt;
        private System.Windows.Forms.TabPage tabCalendars;
        private System.Windows.Forms.ComboBox comboBoxEventFreshness;
        private System.Windows.Forms.CheckBox chkBoxFilterEventsByDate;
        private System.Windows.Forms.CheckBox showDeleteCalendarEventsPrompt;
        private System.Windows.Forms.CheckBox chkAllowToDeleteCalendarEvents;
        private System.Windows.Forms.CheckBox checkBoxCheckForUpdates;
        private System.Windows.Forms.CheckBox checkBoxShowBackgroundNotifications;
        private System.Windows.Forms.CheckBox chckSyncReminders;
        private System.Windows.Forms.CheckBox checkBoxCheckCalendarDuplicates;
        private System.Windows.Forms.CheckBox chckSharePointSubfolders;
        private System.Windows.Forms.CheckBox chckSharePointFolders;
        private System.Windows.Forms.TabPage tabConections;
        private System.Windows.Forms.GroupBox groupBoxCustomProxy;
        private System.Windows.Forms.TextBox textBoxProxyPassword;
        private System.Windows.Forms.TextBox textBoxProxyUsername;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox textBoxProxyAddress;
        private System.Windows.Forms.NumericUpDown numericUpDownProxyPort;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.CheckBox checkBoxAuthenticationRequired;
        private System.Windows.Forms.RadioButton radioButtonCustomProxy;
        private System.Windows.Forms.RadioButton radioButtonDefaultProxy;
        private System.Windows.Forms.RadioButton radioButtonNoProxyServer;
        private System.Windows.Forms.CheckBox chckStorageSubfolders;
        private System.Windows.Forms.CheckBox checkBoxCheckContactDuplicates;
        private System.Windows.Forms.CheckBox checkBoxSyncFileAsField;

        public SyncSettingsForm()
        {
            InitializeComponent();

            // Removing the page only hides it: its controls still exist, and SetupControls and
            // VerifyLicence still set them up and change them.
            if (Settings.Instance.ApplicationType == EnumApplicationType.Spreadsheet)
            {
                tabMiscellaneous.TabPages.Remove(tabItemsToSync);
            }

            // Must come after InitializeComponent, because every setup call needs the controls it
            // creates.
            SetupControls();

            // No separator is added, so any spacing before "Settings" has to come from
            // DialogCaption.
            Text = ProductInfo.DialogCaption + "Settings";
        }

        private void SetupControls()
        {
            AddinActionsManager.Instance.SetupDeleteAppointmentsResultCheckBox(chkAllowToDeleteCalendarEvents);
            AddinActionsManager.Instance.SetupShowDeleteAppointmentsPromptCheckBox(showDeleteCalendarEventsPrompt);
            AddinActionsManager.Instance.SetupCheckCalendarDuplicatesCheckBox(checkBoxCheckCalendarDuplicates);
            AddinActionsManager.Instance.SetupCheckContactDuplicatesCheckBox(checkBoxCheckContactDuplicates);
            AddinActionsManager.Instance.SetupSyncFileAsFieldCheckBox(checkBoxSyncFileAsField);
            AddinActionsManager.Instance.SetupDeleteContactsResultCheckBox(chkAllowToDeleteContacts);
            AddinActionsManager.Instance.SetupShowDeletePromptCheckBox(showDeleteContactsPrompt);

            AddinActionsManager.Instance.SetupShowTrayMessagesCheckBox(checkBoxShowTrayMessages);
            AddinActionsManager.Instance.SetupCloseSyncAppCheckBox(chkBoxCloseSyncAgent);
            AddinActionsManager.Instance.SetupCheckForUpdatesCheckBox(checkBoxCheckForUpdates);

            // Each combo box is set up before the check box call that also receives it: schedule
            // before sync-on-schedule, and event freshness before filter-by-date.
            AddinActionsManager.Instance.SetupScheduleCombo(comboboxSyncSchedule);
            AddinActionsManager.Instance.SetupSyncOnStartCheckBox(checkBoxSyncOnStart);
            AddinActionsManager.Instance.SetupSyncOnScheduleCheckBox(checkBoxSyncOnSchedule, comboboxSyncSchedule);
            AddinActionsManager.Instance.SetupEventFreshnessCombo(comboBoxEventFreshness);
            AddinActionsManager.Instance.SetupFilterEventsByDateCheckBox(chkBoxFilterEventsByDate, comboBoxEventFreshness);
            AddinActionsManager.Instance.SetupShowBackgroundNotifications(checkBoxShowBackgroundNotifications);

            AddinActionsManager.Instance.SetupSyncCalendarsCheckBox(checkBoxSyncCalendars);

            // The contacts call also receives the pictures and groups boxes, which then get their
            // own setup calls on the next two lines.
            AddinActionsManager.Instance.SetupSyncContactsCheckBox(checkBoxSyncContacts, checkBoxSyncPictures, checkBoxSyncGroups);
            AddinActionsManager.Instance.SetupSyncPicturesCheckBox(checkBoxSyncPictures);
            AddinActionsManager.Instance.SetupSyncCategoriesCheckBox(checkBoxSyncGroups);
            AddinActionsManager.Instance.SetupSyncEventReminderCheckBox(chckSyncReminders);

            AddinActionsManager.Instance.SetupBackupBeforeSyncCheckBox(chkBoxShowBackupMessage);
            AddinActionsManager.Instance.SetupStorageSubfoldersCheckBoxes(chckStorageSubfolders, chckSharePointSubfolders);
            AddinActionsManager.Instance.SetupSharePointCheckBoxes(chckSharePointFolders, chckSharePointSubfolders);

            // Each radio button is mapped to the proxy type it selects, and the custom proxy group
            // box is passed along with the map.
            AddinActionsManager.Instance.SetupProxyRadioButtons(
                new System.Collections.Generic.Dictionary<RadioButton, EnumProxyType>()
                {
                    { radioButtonNoProxyServer, EnumProxyType.None },
                    { radioButtonDefaultProxy, EnumProxyType.System },
                    { radioButtonCustomProxy, EnumProxyType.Custom }
                },
                groupBoxCustomProxy
            );

            AddinActionsManager.Instance.SetupProxyAuthCheckBox(checkBoxAuthenticationRequired);

            #region hidden elements

            // Still set up and still cleared by VerifyLicence; it just isn't shown.
            chckSyncReminders.Visible = false;
            #endregion

            // OK only closes the form; nothing else runs from this handler.
            btnOk.Click += (s, e) => Close();

            comboboxSyncSchedule.SelectedIndexChanged += (s, e) => { OptionsChanged(); };
            checkBoxSyncOnStart.CheckedChanged += (s, e) => { OptionsChanged(); };
            checkBoxSyncOnSchedule.CheckedChanged += (s, e) => { OptionsChanged(); };

            // These two use Click rather than CheckedChanged, so they fire on user clicks only.
            // When code sets Checked, as VerifyLicence does, OptionsChanged is not reached through
            // them.
            checkBoxSyncCalendars.Click += (s, e) => { OptionsChanged(); };

            checkBoxSyncContacts.Click += (s, e) => { OptionsChanged(); };

            // Runs last so the license restrictions override whatever the setup calls applied.
            VerifyLicence();
        }

        #region UpdateSettings
        private void OptionsChanged()
        {
        }
        #endregion

        #region License
        /// <summary>
        /// Disables the whole sync tab and both calendar deletion boxes when Licensing.Verify
        /// returns false. In that case it also forces contacts on and pictures, categories and
        /// calendars off in both Settings and the boxes. Reminders, sync on start and sync on
        /// schedule are cleared in the UI only.
        /// </summary>
        void VerifyLicence()
        {
            bool licenseActive = Shared.Core.Licensing.Verify();
            tabItemsToSync.Enabled = licenseActive;

            chkAllowToDeleteCalendarEvents.Enabled = showDeleteCalendarEventsPrompt.Enabled = licenseActive;

            if (!licenseActive)
            {
                // Only the setting is changed here; checkBoxSyncContacts itself is left as it is.
                Settings.Instance.SyncContacts = true;
                checkBoxSyncPictures.Checked = Settings.Instance.SyncPictures = false;
                checkBoxSyncGroups.Checked = Settings.Instance.SyncCategories = false;
                checkBoxSyncCalendars.Checked = Settings.Instance.SyncCalendars = false;
                chckSyncReminders.Checked = false;
                // Setting Checked on these two raises CheckedChanged, which reaches the
                // OptionsChanged handlers attached in SetupControls.
                checkBoxSyncOnStart.Checked = false;
                checkBoxSyncOnSchedule.Checked = false;
            }

            // Both boxes are enabled only if the license is active and SyncContacts is true. For
            // example, an active license with SyncContacts false leaves both disabled. An inactive
            // license always disables them, because SyncContacts was just forced to true but
            // licenseActive is false.
            checkBoxSyncPictures.Enabled = checkBoxSyncGroups.Enabled = licenseActive && Settings.Instance.SyncContacts;
        }
        /// <summary>
        /// Attached to checkBoxSyncContacts.CheckedChanged in InitializeComponent. It only toggles
        /// the groups box; the pictures box is enabled only in VerifyLicence.
        /// </summary>
        private void OnSyncContacts(object sender, EventArgs e)
        {
            checkBoxSyncGroups.Enabled = checkBoxSyncContacts.Checked;
        }
        #endregion

        /// <summary>
        /// Disposes the components container, and with it toolTip1, before the base form releases
        /// its controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Generated layout: five tab pages, with the proxy port limited to 0–65535 and the proxy
        /// password masked with '*'.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SyncSettingsForm));
            this.btnOk = new System.Windows.Forms.Button();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.chkBoxCloseSyncAgent = new System.Windows.Forms.CheckBox();
            this.chkBoxFilterEventsByDate = new System.Windows.Forms.CheckBox();
            this.chckSyncReminders = new System.Windows.Forms.CheckBox();
            this.checkBoxCheckForUpdates = new System.Windows.Forms.CheckBox();
            this.checkBoxShowBackgroundNotifications = new System.Windows.Forms.CheckBox();
            this.checkBoxSyncCalendars = new System.Windows.Forms.CheckBox();
            this.checkBoxSyncContacts = new System.Windows.Forms.CheckBox();
            this.checkBoxShowTrayMessages = new System.Windows.Forms.CheckBox();
            this.tabMiscellaneous = new System.Windows.Forms.TabControl();
            this.tabItemsToSync = new System.Windows.Forms.TabPage();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.checkBoxSyncOnStart = new System.Windows.Forms.CheckBox();
            this.checkBoxSyncOnSchedule = new System.Windows.Forms.CheckBox();
            this.comboboxSyncSchedule = new System.Windows.Forms.ComboBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.checkBoxSyncGroups = new System.Windows.Forms.CheckBox();
            this.checkBoxSyncPictures = new System.Windows.Forms.CheckBox();
            this.pictureBox3 = new System.Windows.Forms.PictureBox();
            this.tabContacts = new System.Windows.Forms.TabPage();
            this.checkBoxCheckContactDuplicates = new System.Windows.Forms.CheckBox();
            this.chkAllowToDeleteContacts = new System.Windows.Forms.CheckBox();
            this.showDeleteContactsPrompt = new System.Windows.Forms.CheckBox();
            this.tabCalendars = new System.Windows.Forms.TabPage();
            this.checkBoxCheckCalendarDuplicates = new System.Windows.Forms.CheckBox();
            this.comboBoxEventFreshness = new System.Windows.Forms.ComboBox();
            this.showDeleteCalendarEventsPrompt = new System.Windows.Forms.CheckBox();
            this.chkAllowToDeleteCalendarEvents = new System.Windows.Forms.CheckBox();
            this.tabOther = new System.Windows.Forms.TabPage();
            this.chckStorageSubfolders = new System.Windows.Forms.CheckBox();
            this.chckSharePointSubfolders = new System.Windows.Forms.CheckBox();
            this.chckSharePointFolders = new System.Windows.Forms.CheckBox();
            this.chkBoxShowBackupMessage = new System.Windows.Forms.CheckBox();
            this.tabConections = new System.Windows.Forms.TabPage();
            this.groupBoxCustomProxy = new System.Windows.Forms.GroupBox();
            this.textBoxProxyPassword = new System.Windows.Forms.TextBox();
            this.textBoxProxyUsername = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.textBoxProxyAddress = new System.Windows.Forms.TextBox();
            this.numericUpDownProxyPort = new System.Windows.Forms.NumericUpDown();
            this.label2 = new System.Windows.Forms.Label();
            this.checkBoxAuthenticationRequired = new System.Windows.Forms.CheckBox();
            this.radioButtonCustomProxy = new System.Windows.Forms.RadioButton();
            this.radioButtonDefaultProxy = new System.Windows.Forms.RadioButton();
            this.radioButtonNoProxyServer = new System.Windows.Forms.RadioButton();
            this.checkBoxSyncFileAsField = new System.Windows.Forms.CheckBox();
            this.tabMiscellaneous.SuspendLayout();
            this.tabItemsToSync.SuspendLayout();
            this.groupBox2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox3)).BeginInit();
            this.tabContacts.SuspendLayout();
            this.tabCalendars.SuspendLayout();
            this.tabOther.SuspendLayout();
            this.tabConections.SuspendLayout();
            this.groupBoxCustomProxy.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownProxyPort)).BeginInit();
            this.SuspendLayout();
            // 
            // btnOk
            // 
            this.btnOk.Location = new System.Drawing.Point(330, 376);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(75, 23);
            this.btnOk.TabIndex = 0;
            this.btnOk.Text = "OK";
            this.btnOk.UseVisualStyleBackColor = true;
            // 
            // chkBoxCloseSyncAgent
            // 
            this.chkBoxCloseSyncAgent.AutoSize = true;
            this.chkBoxCloseSyncAgent.Checked = true;
            this.chkBoxCloseSyncAgent.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkBoxCloseSyncAgent.Location = new System.Drawing.Point(12, 50);
            this.chkBoxCloseSyncAgent.Name = "chkBoxCloseSyncAgent";
            this.chkBoxCloseSyncAgent.Size = new System.Drawing.Size(229, 17);
            this.chkBoxCloseSyncAgent.TabIndex = 7;
            this.chkBoxCloseSyncAgent.Text = "Auto close of sync agent on sync complete";
            this.toolTip1.SetToolTip(this.chkBoxCloseSyncAgent, "Automatic close of synchronization agent on synchronization complete. Helps to free memory.");
            this.chkBoxCloseSyncAgent.UseVisualStyleBackColor = true;
            // 
            // chkBoxFilterEventsByDate
            // 
            this.chkBoxFilterEventsByDate.AutoSize = true;
            this.chkBoxFilterEventsByDate.Checked = true;
            this.chkBoxFilterEventsByDate.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkBoxFilterEventsByDate.Location = new System.Drawing.Point(12, 98);
            this.chkBoxFilterEventsByDate.Name = "chkBoxFilterEventsByDate";
            this.chkBoxFilterEventsByDate.Size = new System.Drawing.Size(321, 17);
            this.chkBoxFilterEventsByDate.TabIndex = 10;
            this.chkBoxFilterEventsByDate.Text = "Do not process regular events with start date (UTC) older than:";
            this.toolTip1.SetToolTip(this.chkBoxFilterEventsByDate, "Skip old non-recurrent events");
            this.chkBoxFilterEventsByDate.UseVisualStyleBackColor = true;
            // 
            // chckSyncReminders
            // 
            this.chckSyncReminders.AutoSize = true;
            this.chckSyncReminders.Location = new System.Drawing.Point(12, 79);
            this.chckSyncReminders.Name = "chckSyncReminders";
            this.chckSyncReminders.Size = new System.Drawing.Size(298, 17);
            this.chckSyncReminders.TabIndex = 12;
            this.chckSyncReminders.Text = "Synchronize appointment reminder and event notifications";
            this.toolTip1.SetToolTip(this.chckSyncReminders, "Skip old non-recurrent events");
            this.chckSyncReminders.UseVisualStyleBackColor = true;
            // 
            // checkBoxCheckForUpdates
            // 
            this.checkBoxCheckForUpdates.AutoSize = true;
            this.checkBoxCheckForUpdates.Checked = true;
            this.checkBoxCheckForUpdates.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxCheckForUpdates.Location = new System.Drawing.Point(12, 69);
            this.checkBoxCheckForUpdates.Name = "checkBoxCheckForUpdates";
            this.checkBoxCheckForUpdates.Size = new System.Drawing.Size(113, 17);
            this.checkBoxCheckForUpdates.TabIndex = 8;
            this.checkBoxCheckForUpdates.Text = "Check for updates";
            this.checkBoxCheckForUpdates.UseVisualStyleBackColor = true;
            // 
            // checkBoxShowBackgroundNotifications
            // 
            this.checkBoxShowBackgroundNotifications.AutoSize = true;
            this.checkBoxShowBackgroundNotifications.Checked = true;
            this.checkBoxShowBackgroundNotifications.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxShowBackgroundNotifications.Location = new System.Drawing.Point(12, 88);
            this.checkBoxShowBackgroundNotifications.Name = "checkBoxShowBackgroundNotifications";
            this.checkBoxShowBackgroundNotifications.Size = new System.Drawing.Size(314, 17);
            this.checkBoxShowBackgroundNotifications.TabIndex = 9;
            this.checkBoxShowBackgroundNotifications.Text = "Show background synchronization warnings and notifications";
            this.checkBoxShowBackgroundNotifications.UseVisualStyleBackColor = true;
            // 
            // checkBoxSyncCalendars
            // 
            this.checkBoxSyncCalendars.AutoSize = true;
            this.checkBoxSyncCalendars.Location = new System.Drawing.Point(73, 81);
            this.checkBoxSyncCalendars.Name = "checkBoxSyncCalendars";
            this.checkBoxSyncCalendars.Size = new System.Drawing.Size(73, 17);
            this.checkBoxSyncCalendars.TabIndex = 3;
            this.checkBoxSyncCalendars.Text = "Calendars";
            this.checkBoxSyncCalendars.UseVisualStyleBackColor = true;
            // 
            // checkBoxSyncContacts
            // 
            this.checkBoxSyncContacts.AutoSize = true;
            this.checkBoxSyncContacts.Location = new System.Drawing.Point(73, 19);
            this.checkBoxSyncContacts.Name = "checkBoxSyncContacts";
            this.checkBoxSyncContacts.Size = new System.Drawing.Size(68, 17);
            this.checkBoxSyncContacts.TabIndex = 0;
            this.checkBoxSyncContacts.Text = "Contacts";
            this.checkBoxSyncContacts.UseVisualStyleBackColor = true;
            this.checkBoxSyncContacts.CheckedChanged += new System.EventHandler(this.OnSyncContacts);
            // 
            // checkBoxShowTrayMessages
            // 
            this.checkBoxShowTrayMessages.AutoSize = true;
            this.checkBoxShowTrayMessages.Checked = true;
            this.checkBoxShowTrayMessages.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxShowTrayMessages.Location = new System.Drawing.Point(12, 12);
            this.checkBoxShowTrayMessages.Name = "checkBoxShowTrayMessages";
            this.checkBoxShowTrayMessages.Size = new System.Drawing.Size(181, 17);
            this.checkBoxShowTrayMessages.TabIndex = 2;
            this.checkBoxShowTrayMessages.Text = "Show system tray balloon tooltips";
            this.checkBoxShowTrayMessages.UseVisualStyleBackColor = true;
            // 
            // tabMiscellaneous
            // 
            this.tabMiscellaneous.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tabMiscellaneous.Controls.Add(this.tabItemsToSync);
            this.tabMiscellaneous.Controls.Add(this.tabContacts);
            this.tabMiscellaneous.Controls.Add(this.tabCalendars);
            this.tabMiscellaneous.Controls.Add(this.tabOther);
            this.tabMiscellaneous.Controls.Add(this.tabConections);
            this.tabMiscellaneous.Location = new System.Drawing.Point(6, 8);
            this.tabMiscellaneous.Name = "tabMiscellaneous";
            this.tabMiscellaneous.SelectedIndex = 0;
            this.tabMiscellaneous.Size = new System.Drawing.Size(404, 358);
            this.tabMiscellaneous.TabIndex = 0;
            // 
            // tabItemsToSync
            // 
            this.tabItemsToSync.Controls.Add(this.groupBox2);
            this.tabItemsToSync.Controls.Add(this.groupBox1);
            this.tabItemsToSync.Location = new System.Drawing.Point(4, 22);
            this.tabItemsToSync.Name = "tabItemsToSync";
            this.tabItemsToSync.Padding = new System.Windows.Forms.Padding(3);
            this.tabItemsToSync.Size = new System.Drawing.Size(396, 332);
            this.tabItemsToSync.TabIndex = 2;
            this.tabItemsToSync.Text = "Synchronization";
            this.tabItemsToSync.UseVisualStyleBackColor = true;
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.pictureBox1);
            this.groupBox2.Controls.Add(this.checkBoxSyncOnStart);
            this.groupBox2.Controls.Add(this.checkBoxSyncOnSchedule);
            this.groupBox2.Controls.Add(this.comboboxSyncSchedule);
            this.groupBox2.Location = new System.Drawing.Point(6, 114);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(383, 100);
            this.groupBox2.TabIndex = 47;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Schedule";
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(6, 19);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(50, 62);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.pictureBox1.TabIndex = 46;
            this.pictureBox1.TabStop = false;
            // 
            // checkBoxSyncOnStart
            // 
            this.checkBoxSyncOnStart.AutoSize = true;
            this.checkBoxSyncOnStart.Location = new System.Drawing.Point(73, 19);
            this.checkBoxSyncOnStart.Name = "checkBoxSyncOnStart";
            this.checkBoxSyncOnStart.Size = new System.Drawing.Size(147, 17);
            this.checkBoxSyncOnStart.TabIndex = 0;
            this.checkBoxSyncOnStart.Text = "Sync when Outlook starts";
            this.checkBoxSyncOnStart.UseVisualStyleBackColor = true;
            // 
            // checkBoxSyncOnSchedule
            // 
            this.checkBoxSyncOnSchedule.AutoSize = true;
            this.checkBoxSyncOnSchedule.Location = new System.Drawing.Point(73, 42);
            this.checkBoxSyncOnSchedule.Name = "checkBoxSyncOnSchedule";
            this.checkBoxSyncOnSchedule.Size = new System.Drawing.Size(170, 17);
            this.checkBoxSyncOnSchedule.TabIndex = 1;
            this.checkBoxSyncOnSchedule.Text = "Sync when Outlook is running:";
            this.checkBoxSyncOnSchedule.UseVisualStyleBackColor = true;
            // 
            // comboboxSyncSchedule
            // 
            this.comboboxSyncSchedule.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboboxSyncSchedule.FormattingEnabled = true;
            this.comboboxSyncSchedule.Location = new System.Drawing.Point(94, 65);
            this.comboboxSyncSchedule.Name = "comboboxSyncSchedule";
            this.comboboxSyncSchedule.Size = new System.Drawing.Size(281, 21);
            this.comboboxSyncSchedule.TabIndex = 2;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.checkBoxSyncGroups);
            this.groupBox1.Controls.Add(this.checkBoxSyncPictures);
            this.groupBox1.Controls.Add(this.checkBoxSyncCalendars);
            this.groupBox1.Controls.Add(this.checkBoxSyncContacts);
            this.groupBox1.Controls.Add(this.pictureBox3);
            this.groupBox1.Location = new System.Drawing.Point(6, 4);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(383, 108);
            this.groupBox1.TabIndex = 46;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Items to Sync";
            // 
            // checkBoxSyncGroups
            // 
            this.checkBoxSyncGroups.AutoSize = true;
            this.checkBoxSyncGroups.Location = new System.Drawing.Point(93, 61);
            this.checkBoxSyncGroups.Name = "checkBoxSyncGroups";
            this.checkBoxSyncGroups.Size = new System.Drawing.Size(238, 17);
            this.checkBoxSyncGroups.TabIndex = 2;
            this.checkBoxSyncGroups.Text = "Sync Outlook Categories and Google Groups";
            this.checkBoxSyncGroups.UseVisualStyleBackColor = true;
            // 
            // checkBoxSyncPictures
            // 
            this.checkBoxSyncPictures.AutoSize = true;
            this.checkBoxSyncPictures.Location = new System.Drawing.Point(93, 40);
            this.checkBoxSyncPictures.Name = "checkBoxSyncPictures";
            this.checkBoxSyncPictures.Size = new System.Drawing.Size(158, 17);
            this.checkBoxSyncPictures.TabIndex = 1;
            this.checkBoxSyncPictures.Text = "Sync Contacts with Pictures";
            this.checkBoxSyncPictures.UseVisualStyleBackColor = true;
            // 
            // pictureBox3
            // 
            this.pictureBox3.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox3.Image")));
            this.pictureBox3.Location = new System.Drawing.Point(6, 17);
            this.pictureBox3.Name = "pictureBox3";
            this.pictureBox3.Size = new System.Drawing.Size(50, 62);
            this.pictureBox3.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.pictureBox3.TabIndex = 42;
            this.pictureBox3.TabStop = false;
            // 
            // tabContacts
            // 
            this.tabContacts.Controls.Add(this.checkBoxSyncFileAsField);
            this.tabContacts.Controls.Add(this.checkBoxCheckContactDuplicates);
            this.tabContacts.Controls.Add(this.chkAllowToDeleteContacts);
            this.tabContacts.Controls.Add(this.showDeleteContactsPrompt);
            this.tabContacts.Location = new System.Drawing.Point(4, 22);
            this.tabContacts.Name = "tabContacts";
            this.tabContacts.Padding = new System.Windows.Forms.Padding(3);
            this.tabContacts.Size = new System.Drawing.Size(396, 332);
            this.tabContacts.TabIndex = 4;
            this.tabContacts.Text = "Contacts";
            this.tabContacts.UseVisualStyleBackColor = true;
            // 
            // checkBoxCheckContactDuplicates
            // 
            this.checkBoxCheckContactDuplicates.AutoSize = true;
            this.checkBoxCheckContactDuplicates.Checked = true;
            this.checkBoxCheckContactDuplicates.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxCheckContactDuplicates.Location = new System.Drawing.Point(12, 50);
            this.checkBoxCheckContactDuplicates.Name = "checkBoxCheckContactDuplicates";
            this.checkBoxCheckContactDuplicates.Size = new System.Drawing.Size(232, 17);
            this.checkBoxCheckContactDuplicates.TabIndex = 14;
            this.checkBoxCheckContactDuplicates.Text = "Check on duplicates before synchronization";
            this.checkBoxCheckContactDuplicates.UseVisualStyleBackColor = true;
            // 
            // chkAllowToDeleteContacts
            // 
            this.chkAllowToDeleteContacts.AutoSize = true;
            this.chkAllowToDeleteContacts.Checked = true;
            this.chkAllowToDeleteContacts.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkAllowToDeleteContacts.Location = new System.Drawing.Point(12, 12);
            this.chkAllowToDeleteContacts.Name = "chkAllowToDeleteContacts";
            this.chkAllowToDeleteContacts.Size = new System.Drawing.Size(139, 17);
            this.chkAllowToDeleteContacts.TabIndex = 2;
            this.chkAllowToDeleteContacts.Text = "Allow to delete contacts";
            this.chkAllowToDeleteContacts.UseVisualStyleBackColor = true;
            // 
            // showDeleteContactsPrompt
            // 
            this.showDeleteContactsPrompt.AutoSize = true;
            this.showDeleteContactsPrompt.Checked = true;
            this.showDeleteContactsPrompt.CheckState = System.Windows.Forms.CheckState.Checked;
            this.showDeleteContactsPrompt.Location = new System.Drawing.Point(12, 31);
            this.showDeleteContactsPrompt.Name = "showDeleteContactsPrompt";
            this.showDeleteContactsPrompt.Size = new System.Drawing.Size(275, 17);
            this.showDeleteContactsPrompt.TabIndex = 3;
            this.showDeleteContactsPrompt.Text = "Show a prompt message to confirm contacts deletion";
            this.showDeleteContactsPrompt.UseVisualStyleBackColor = true;
            // 
            // tabCalendars
            // 
            this.tabCalendars.Controls.Add(this.checkBoxCheckCalendarDuplicates);
            this.tabCalendars.Controls.Add(this.chckSyncReminders);
            this.tabCalendars.Controls.Add(this.comboBoxEventFreshness);
            this.tabCalendars.Controls.Add(this.chkBoxFilterEventsByDate);
            this.tabCalendars.Controls.Add(this.showDeleteCalendarEventsPrompt);
            this.tabCalendars.Controls.Add(this.chkAllowToDeleteCalendarEvents);
            this.tabCalendars.Location = new System.Drawing.Point(4, 22);
            this.tabCalendars.Name = "tabCalendars";
            this.tabCalendars.Padding = new System.Windows.Forms.Padding(3);
            this.tabCalendars.Size = new System.Drawing.Size(396, 332);
            this.tabCalendars.TabIndex = 3;
            this.tabCalendars.Text = "Calendars";
            this.tabCalendars.UseVisualStyleBackColor = true;
            // 
            // checkBoxCheckCalendarDuplicates
            // 
            this.checkBoxCheckCalendarDuplicates.AutoSize = true;
            this.checkBoxCheckCalendarDuplicates.Checked = true;
            this.checkBoxCheckCalendarDuplicates.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxCheckCalendarDuplicates.Location = new System.Drawing.Point(12, 50);
            this.checkBoxCheckCalendarDuplicates.Name = "checkBoxCheckCalendarDuplicates";
            this.checkBoxCheckCalendarDuplicates.Size = new System.Drawing.Size(232, 17);
            this.checkBoxCheckCalendarDuplicates.TabIndex = 13;
            this.checkBoxCheckCalendarDuplicates.Text = "Check on duplicates before synchronization";
            this.checkBoxCheckCalendarDuplicates.UseVisualStyleBackColor = true;
            // 
            // comboBoxEventFreshness
            // 
            this.comboBoxEventFreshness.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxEventFreshness.FormattingEnabled = true;
            this.comboBoxEventFreshness.Location = new System.Drawing.Point(33, 121);
            this.comboBoxEventFreshness.Name = "comboBoxEventFreshness";
            this.comboBoxEventFreshness.Size = new System.Drawing.Size(281, 21);
            this.comboBoxEventFreshness.TabIndex = 11;
            // 
            // showDeleteCalendarEventsPrompt
            // 
            this.showDeleteCalendarEventsPrompt.AutoSize = true;
            this.showDeleteCalendarEventsPrompt.Checked = true;
            this.showDeleteCalendarEventsPrompt.CheckState = System.Windows.Forms.CheckState.Checked;
            this.showDeleteCalendarEventsPrompt.Location = new System.Drawing.Point(12, 31);
            this.showDeleteCalendarEventsPrompt.Name = "showDeleteCalendarEventsPrompt";
            this.showDeleteCalendarEventsPrompt.Size = new System.Drawing.Size(310, 17);
            this.showDeleteCalendarEventsPrompt.TabIndex = 7;
            this.showDeleteCalendarEventsPrompt.Text = "Show a prompt message to confirm calendar events deletion";
            this.showDeleteCalendarEventsPrompt.UseVisualStyleBackColor = true;
            // 
            // chkAllowToDeleteCalendarEvents
            // 
            this.chkAllowToDeleteCalendarEvents.AutoSize = true;
            this.chkAllowToDeleteCalendarEvents.Checked = true;
            this.chkAllowToDeleteCalendarEvents.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkAllowToDeleteCalendarEvents.Location = new System.Drawing.Point(12, 12);
            this.chkAllowToDeleteCalendarEvents.Name = "chkAllowToDeleteCalendarEvents";
            this.chkAllowToDeleteCalendarEvents.Size = new System.Drawing.Size(174, 17);
            this.chkAllowToDeleteCalendarEvents.TabIndex = 6;
            this.chkAllowToDeleteCalendarEvents.Text = "Allow to delete calendar events";
            this.chkAllowToDeleteCalendarEvents.UseVisualStyleBackColor = true;
            // 
            // tabOther
            // 
            this.tabOther.Controls.Add(this.chckStorageSubfolders);
            this.tabOther.Controls.Add(this.chckSharePointSubfolders);
            this.tabOther.Controls.Add(this.chckSharePointFolders);
            this.tabOther.Controls.Add(this.checkBoxShowBackgroundNotifications);
            this.tabOther.Controls.Add(this.checkBoxCheckForUpdates);
            this.tabOther.Controls.Add(this.chkBoxCloseSyncAgent);
            this.tabOther.Controls.Add(this.chkBoxShowBackupMessage);
            this.tabOther.Controls.Add(this.checkBoxShowTrayMessages);
            this.tabOther.Location = new System.Drawing.Point(4, 22);
            this.tabOther.Name = "tabOther";
            this.tabOther.Padding = new System.Windows.Forms.Padding(3);
            this.tabOther.Size = new System.Drawing.Size(396, 332);
            this.tabOther.TabIndex = 1;
            this.tabOther.Text = "Miscellaneous";
            this.tabOther.UseVisualStyleBackColor = true;
            // 
            // chckStorageSubfolders
            // 
            this.chckStorageSubfolders.AutoSize = true;
            this.chckStorageSubfolders.Location = new System.Drawing.Point(12, 126);
            this.chckStorageSubfolders.Name = "chckStorageSubfolders";
            this.chckStorageSubfolders.Size = new System.Drawing.Size(181, 17);
            this.chckStorageSubfolders.TabIndex = 12;
            this.chckStorageSubfolders.Text = "Don't scan subfolders on storage";
            this.chckStorageSubfolders.UseVisualStyleBackColor = true;
            // 
            // chckSharePointSubfolders
            // 
            this.chckSharePointSubfolders.AutoSize = true;
            this.chckSharePointSubfolders.Location = new System.Drawing.Point(27, 165);
            this.chckSharePointSubfolders.Name = "chckSharePointSubfolders";
            this.chckSharePointSubfolders.Size = new System.Drawing.Size(213, 17);
            this.chckSharePointSubfolders.TabIndex = 11;
            this.chckSharePointSubfolders.Text = "Scan SharePoint Foundation subfolders";
            this.chckSharePointSubfolders.UseVisualStyleBackColor = true;
            // 
            // chckSharePointFolders
            // 
            this.chckSharePointFolders.AutoSize = true;
            this.chckSharePointFolders.Location = new System.Drawing.Point(12, 145);
            this.chckSharePointFolders.Name = "chckSharePointFolders";
            this.chckSharePointFolders.Size = new System.Drawing.Size(196, 17);
            this.chckSharePointFolders.TabIndex = 10;
            this.chckSharePointFolders.Text = "Scan SharePoint Foundation folders";
            this.chckSharePointFolders.UseVisualStyleBackColor = true;
            // 
            // chkBoxShowBackupMessage
            // 
            this.chkBoxShowBackupMessage.AutoSize = true;
            this.chkBoxShowBackupMessage.Checked = true;
            this.chkBoxShowBackupMessage.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkBoxShowBackupMessage.Location = new System.Drawing.Point(12, 31);
            this.chkBoxShowBackupMessage.Name = "chkBoxShowBackupMessage";
            this.chkBoxShowBackupMessage.Size = new System.Drawing.Size(267, 17);
            this.chkBoxShowBackupMessage.TabIndex = 3;
            this.chkBoxShowBackupMessage.Text = "Show backup confirmation on data synchronization";
            this.chkBoxShowBackupMessage.UseVisualStyleBackColor = true;
            // 
            // tabConections
            // 
            this.tabConections.Controls.Add(this.groupBoxCustomProxy);
            this.tabConections.Controls.Add(this.radioButtonCustomProxy);
            this.tabConections.Controls.Add(this.radioButtonDefaultProxy);
            this.tabConections.Controls.Add(this.radioButtonNoProxyServer);
            this.tabConections.Location = new System.Drawing.Point(4, 22);
            this.tabConections.Name = "tabConections";
            this.tabConections.Padding = new System.Windows.Forms.Padding(3);
            this.tabConections.Size = new System.Drawing.Size(396, 332);
            this.tabConections.TabIndex = 5;
            this.tabConections.Text = "Network";
            this.tabConections.UseVisualStyleBackColor = true;
            // 
            // groupBoxCustomProxy
            // 
            this.groupBoxCustomProxy.Controls.Add(this.textBoxProxyPassword);
            this.groupBoxCustomProxy.Controls.Add(this.textBoxProxyUsername);
            this.groupBoxCustomProxy.Controls.Add(this.label4);
            this.groupBoxCustomProxy.Controls.Add(this.label3);
            this.groupBoxCustomProxy.Controls.Add(this.label1);
            this.groupBoxCustomProxy.Controls.Add(this.textBoxProxyAddress);
            this.groupBoxCustomProxy.Controls.Add(this.numericUpDownProxyPort);
            this.groupBoxCustomProxy.Controls.Add(this.label2);
            this.groupBoxCustomProxy.Controls.Add(this.checkBoxAuthenticationRequired);
            this.groupBoxCustomProxy.Location = new System.Drawing.Point(15, 80);
            this.groupBoxCustomProxy.Name = "groupBoxCustomProxy";
            this.groupBoxCustomProxy.Size = new System.Drawing.Size(367, 131);
            this.groupBoxCustomProxy.TabIndex = 15;
            this.groupBoxCustomProxy.TabStop = false;
            this.groupBoxCustomProxy.Text = "Custom Proxy";
            // 
            // textBoxProxyPassword
            // 
            this.textBoxProxyPassword.Location = new System.Drawing.Point(89, 100);
            this.textBoxProxyPassword.Name = "textBoxProxyPassword";
            this.textBoxProxyPassword.PasswordChar = '*';
            this.textBoxProxyPassword.Size = new System.Drawing.Size(159, 20);
            this.textBoxProxyPassword.TabIndex = 11;
            // 
            // textBoxProxyUsername
            // 
            this.textBoxProxyUsername.Location = new System.Drawing.Point(89, 75);
            this.textBoxProxyUsername.Name = "textBoxProxyUsername";
            this.textBoxProxyUsername.Size = new System.Drawing.Size(159, 20);
            this.textBoxProxyUsername.TabIndex = 10;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(6, 103);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(56, 13);
            this.label4.TabIndex = 9;
            this.label4.Text = "Password:";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(6, 78);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(61, 13);
            this.label3.TabIndex = 8;
            this.label3.Text = "User name:";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(6, 20);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(77, 13);
            this.label1.TabIndex = 4;
            this.label1.Text = "Proxy Address:";
            // 
            // textBoxProxyAddress
            // 
            this.textBoxProxyAddress.Location = new System.Drawing.Point(89, 17);
            this.textBoxProxyAddress.Name = "textBoxProxyAddress";
            this.textBoxProxyAddress.Size = new System.Drawing.Size(159, 20);
            this.textBoxProxyAddress.TabIndex = 5;
            // 
            // numericUpDownProxyPort
            // 
            this.numericUpDownProxyPort.Location = new System.Drawing.Point(299, 18);
            this.numericUpDownProxyPort.Maximum = new decimal(new int[] {
            65535,
            0,
            0,
            0});
            this.numericUpDownProxyPort.Name = "numericUpDownProxyPort";
            this.numericUpDownProxyPort.Size = new System.Drawing.Size(62, 20);
            this.numericUpDownProxyPort.TabIndex = 7;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(264, 20);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(29, 13);
            this.label2.TabIndex = 6;
            this.label2.Text = "Port:";
            // 
            // checkBoxAuthenticationRequired
            // 
            this.checkBoxAuthenticationRequired.AutoSize = true;
            this.checkBoxAuthenticationRequired.Location = new System.Drawing.Point(9, 50);
            this.checkBoxAuthenticationRequired.Name = "checkBoxAuthenticationRequired";
            this.checkBoxAuthenticationRequired.Size = new System.Drawing.Size(135, 17);
            this.checkBoxAuthenticationRequired.TabIndex = 6;
            this.checkBoxAuthenticationRequired.Text = "Authentication required";
            this.checkBoxAuthenticationRequired.UseVisualStyleBackColor = true;
            // 
            // radioButtonCustomProxy
            // 
            this.radioButtonCustomProxy.AutoSize = true;
            this.radioButtonCustomProxy.Location = new System.Drawing.Point(16, 55);
            this.radioButtonCustomProxy.Name = "radioButtonCustomProxy";
            this.radioButtonCustomProxy.Size = new System.Drawing.Size(148, 17);
            this.radioButtonCustomProxy.TabIndex = 14;
            this.radioButtonCustomProxy.TabStop = true;
            this.radioButtonCustomProxy.Text = "Use custom proxy settings";
            this.radioButtonCustomProxy.UseVisualStyleBackColor = true;
            // 
            // radioButtonDefaultProxy
            // 
            this.radioButtonDefaultProxy.AutoSize = true;
            this.radioButtonDefaultProxy.Location = new System.Drawing.Point(16, 32);
            this.radioButtonDefaultProxy.Name = "radioButtonDefaultProxy";
            this.radioButtonDefaultProxy.Size = new System.Drawing.Size(308, 17);
            this.radioButtonDefaultProxy.TabIndex = 13;
            this.radioButtonDefaultProxy.TabStop = true;
            this.radioButtonDefaultProxy.Text = "Use the proxy server specified by the client browser (default)";
            this.radioButtonDefaultProxy.UseVisualStyleBackColor = true;
            // 
            // radioButtonNoProxyServer
            // 
            this.radioButtonNoProxyServer.AutoSize = true;
            this.radioButtonNoProxyServer.Location = new System.Drawing.Point(16, 9);
            this.radioButtonNoProxyServer.Name = "radioButtonNoProxyServer";
            this.radioButtonNoProxyServer.Size = new System.Drawing.Size(146, 17);
            this.radioButtonNoProxyServer.TabIndex = 12;
            this.radioButtonNoProxyServer.TabStop = true;
            this.radioButtonNoProxyServer.Text = "Do not use a proxy server";
            this.radioButtonNoProxyServer.UseVisualStyleBackColor = true;
            // 
            // checkBoxSyncFileAsField
            // 
            this.checkBoxSyncFileAsField.AutoSize = true;
            this.checkBoxSyncFileAsField.Checked = true;
            this.checkBoxSyncFileAsField.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxSyncFileAsField.Location = new System.Drawing.Point(12, 69);
            this.checkBoxSyncFileAsField.Name = "checkBoxSyncFileAsField";
            this.checkBoxSyncFileAsField.Size = new System.Drawing.Size(135, 17);
            this.checkBoxSyncFileAsField.TabIndex = 15;
            this.checkBoxSyncFileAsField.Text = "Sync \"File As\" attribute";
            this.checkBoxSyncFileAsField.UseVisualStyleBackColor = true;
            // 
            // SyncSettingsForm
            // 
            this.AcceptButton = this.btnOk;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(415, 408);
            this.Controls.Add(this.tabMiscellaneous);
            this.Controls.Add(this.btnOk);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SyncSettingsForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.tabMiscellaneous.ResumeLayout(false);
            this.tabItemsToSync.ResumeLayout(false);
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox3)).EndInit();
            this.tabContacts.ResumeLayout(false);
            this.tabContacts.PerformLayout();
            this.tabCalendars.ResumeLayout(false);
            this.tabCalendars.PerformLayout();
            this.tabOther.ResumeLayout(false);
            this.tabOther.PerformLayout();
            this.tabConections.ResumeLayout(false);
            this.tabConections.PerformLayout();
            this.groupBoxCustomProxy.ResumeLayout(false);
            this.groupBoxCustomProxy.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownProxyPort)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion
    }
}
