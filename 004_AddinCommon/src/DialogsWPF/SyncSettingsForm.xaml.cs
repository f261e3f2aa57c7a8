/*
 * Code-behind for the sync settings window. It removes the items-to-sync tab for the contacts-only
 * application type and has the actions manager set up each checkbox and combo. It then sets a view
 * model as DataContext for the proxy and advanced-settings handlers. User changes to the start,
 * schedule and enable controls, and closing the window, call the post-update action passed in by
 * the opener. A license check at the end of setup clears and disables the sync options when the
 * license fails.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls.Primitives;
using Addin.Common.Configuration;
using Addin.Common.Managers;
using Addin.Common.ViewModels;
using Microsoft.Win32;
using Shared;
using Shared.Core;
using Constants = Shared.Constants;

namespace Addin.Common.DialogsWPF {
  /// <summary>
  /// Interaction logic for SyncSettingsForm.xaml
  /// </summary>
  public partial class SyncSettingsForm {
    /// <summary>
    /// This is the callback supplied by the opener; it may be null, and then changes notify no one.
    /// </summary>
    private readonly Action actnSettingsUpdate;

    public SyncSettingsForm(Action actnPostUpdate) {
      this.actnSettingsUpdate = actnPostUpdate;
      this.InitializeComponent();

      if (Settings.Instance.ApplicationType == Constants.EnumApplicationType.GoogleContacts)
        this.tabMiscellaneous.Items.Remove(this.tabItemsToSync);

      this.SetupControls();

      // The view model is assigned only after SetupControls. The proxy handlers cast DataContext
      // to this type, so they depend on this assignment.
      SyncSettingsFormViewModel viewModel = new SyncSettingsFormViewModel();
      this.DataContext = viewModel;

    }

    private void SetupControls() {

      AddinActionsManager.Instance.SetupTaskFreshnessCombo(this.comboBoxTaskFreshness, null);
      // A control that depends on another gets it passed in; for example, the date filter checkbox
      // receives the freshness combo.
      AddinActionsManager.Instance.SetupFilterTasksByDateCheckBox(this.chkBoxFilterTasksByDate, this.comboBoxTaskFreshness);

      AddinActionsManager.Instance.SetupDeleteContactsResultCheckBox(this.chkAllowToDeleteContacts);
      AddinActionsManager.Instance.SetupShowDeletePromptCheckBox(this.showDeleteContactsPrompt, this.chkAllowToDeleteContacts);

      AddinActionsManager.Instance.SetupShowTrayMessagesCheckBox(this.checkBoxShowTrayMessages);
      AddinActionsManager.Instance.SetupCheckForUpdatesCheckBox(this.checkBoxCheckForUpdates);
      AddinActionsManager.Instance.SetupSyncOnStartCheckBox(this.checkBoxSyncOnStart);
      AddinActionsManager.Instance.SetupSyncOnScheduleCheckBox(this.checkBoxSyncOnSchedule, this.comboboxSyncSchedule);
      AddinActionsManager.Instance.SetupScheduleCombo(this.comboboxSyncSchedule, null);
      AddinActionsManager.Instance.SetupEventFreshnessCombo(this.comboBoxEventFreshness, null);
      AddinActionsManager.Instance.SetupFilterEventsByDateCheckBox(this.chkBoxFilterEventsByDate, this.comboBoxEventFreshness);
      AddinActionsManager.Instance.SetupShowBackgroundNotifications(this.checkBoxShowBackgroundNotifications);
      AddinActionsManager.Instance.SetupLanguagesCombo(this.comboBoxLanguages, null);
      AddinActionsManager.Instance.SetupSyncEventReminderCheckBox(this.chckSyncReminders);
      AddinActionsManager.Instance.SetupBackupBeforeSyncCheckBox(this.chkBoxShowBackupMessage);

      AddinActionsManager.Instance.SetupContactsEnableCheckBox(this.checkBoxSyncContacts, null);
      AddinActionsManager.Instance.SetupCalendarsEnableCheckBox(this.checkBoxSyncCalendars, null);
      AddinActionsManager.Instance.SetupTasksEnableCheckBox(this.checkBoxSyncTasks, null);
      
      // Handlers are attached after all setup calls, so values set during setup don't call the
      // post-update action. Click is raised by user clicks, not when IsChecked is set in code.
      this.checkBoxSyncOnStart.Click += new RoutedEventHandler((s, e) => this.OptionsChanged());
      this.checkBoxSyncOnSchedule.Click += new RoutedEventHandler((s, e) => this.OptionsChanged());
      this.comboboxSyncSchedule.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler((s, e) => this.OptionsChanged());
      this.checkBoxSyncContacts.Click += new RoutedEventHandler((s, e) => this.OptionsChanged());
      this.checkBoxSyncCalendars.Click += new RoutedEventHandler((s, e) => this.OptionsChanged());
      this.checkBoxSyncTasks.Click += new RoutedEventHandler((s, e) => this.OptionsChanged());
      this.btnOk.Click += new RoutedEventHandler((s, e) => this.Close());
      // Closing calls the post-update action once more, whether the window closes through OK or
      // through its frame.
      this.Closed += new EventHandler((s, e) => this.OptionsChanged());

      // This runs last so its forced values and enabled states override whatever the setup calls
      // applied.
      this.VerifyLicence();
    }

    // The proxy and advanced controls hand their events to the view model (the DataContext).
    private SyncSettingsFormViewModel ViewModel {
      get { return (SyncSettingsFormViewModel)this.DataContext; }
    }

    private void ProxyAddressChanged(object sender, RoutedEventArgs e) {
      this.ViewModel.AddressChanged(sender, e);
    }

    private void ProxyPortChanged(object sender, RoutedEventArgs e) {
      this.ViewModel.PortChanged(sender, e);
    }

    private void ProxyPasswordChanged(object sender, RoutedEventArgs e) {
      this.ViewModel.PasswordChanged(sender, e);
    }

    private void ToggleAdvancedSettingsClick(object sender, RoutedEventArgs e) {
      this.ViewModel.ToggleAdvancedSettings();
    }

    private void OptionsChanged() {
      if (this.actnSettingsUpdate != null)
        this.actnSettingsUpdate();
    }

    private void VerifyLicence() {
      var licenseVerified = Licensing.Verify();

      if (!licenseVerified) {
        // A failed license check turns off the three sync kinds both in Settings and on screen.
        // Sync on start and on schedule are unchecked only on screen.
        this.checkBoxSyncContacts.IsChecked = Settings.Instance.SyncContacts = false;
        this.checkBoxSyncCalendars.IsChecked = Settings.Instance.SyncCalendars = false;
        this.checkBoxSyncTasks.IsChecked = Settings.Instance.SyncTasks = false;
        this.checkBoxSyncOnStart.IsChecked = false;
        this.checkBoxSyncOnSchedule.IsChecked = false;
      }

      this.checkBoxSyncOnStart.IsEnabled =
      this.checkBoxSyncOnSchedule.IsEnabled = licenseVerified;

      // The schedule combo is usable only when the license is verified and the schedule box is
      // checked; a null IsChecked counts as unchecked.
      this.comboboxSyncSchedule.IsEnabled = licenseVerified && this.checkBoxSyncOnSchedule.IsChecked.GetValueOrDefault();

      this.checkBoxSyncTasks.IsEnabled = this.checkBoxSyncContacts.IsEnabled = this.checkBoxSyncCalendars.IsEnabled = licenseVerified;
    }
  }
}
