/*
 * Binds the add-in's ribbon, WinForms and WPF controls to the shared Settings singleton and to
 * SyncManager commands. Each button setup method passes a lambda to SetupButton. Checkbox and
 * combo setup methods build a change callback that reads the control's state, writes it into
 * Settings and sometimes refreshes the scheduler or a dependent control, then pass that callback
 * and the current setting to SetupCheckBox or SetupComboBox. The Update methods call the same
 * helpers with a null callback and an update flag, so they re-show the stored value without adding
 * items or handlers. Combo values are item positions cast to enum values, so item order must
 * follow enum order.
 */
using System;
using Microsoft.Office.Tools.Ribbon;
using DBWrapper;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Forms;
using Shared.Constants;
using Shared.Extensions;
using Microsoft.Office.Core;
using WPFControls.Templates;
using System.Linq;
using Outlook = Microsoft.Office.Interop.Outlook;
using Office = Microsoft.Office.Core;
using Addin.Common.Configuration;
using Addin.Common.Core;
using Shared.Core;
using Addin.Common.DialogsWPF;
using Addin.Common.Managers;
using WPFControls.Templates.CustomizedWindow;
using RalneLia.Communication;
using SqliteProcessing.DbObjects;
using Settings = Addin.Common.Configuration.Settings;
using RibbonButton = Microsoft.Office.Tools.Ribbon.RibbonButton;

namespace Addin.Common.Managers
{
	public partial class AddinActionsManager
	{
		
		/// <summary>
		/// Lazily created singleton, reached only through Instance.
		/// </summary>
		private static AddinActionsManager instance = null;
		/// <summary>
		/// Created in the same Instance getter branch as the singleton, so it stays null until
		/// Instance is first read; GetRibbonHandlersCount reports -1 for that case.
		/// </summary>
		private static Dictionary<string, RibbonControlEventHandler> edRibbonHandlers = null;
		private static object mHandlersAccessLockObject = new object();

		/// <summary>
		/// The first read creates both the manager and the handler dictionary. A later read returns
		/// the same object and keeps the existing dictionary.
		/// </summary>
		public static AddinActionsManager Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new AddinActionsManager();
					edRibbonHandlers = new Dictionary<string, RibbonControlEventHandler>();
				}
				return instance;
			}
		}

		/// <summary>
		/// Mask bits for the msvcrt _controlfp floating-point control word. _CW_DEFAULT is their
		/// sum: 0 + 0x10000 + 0x10 + 0x80000 + 8 + 4 + 2 + 1 = 589855.
		/// </summary>
		const int _RC_NEAR = 0;
		const int _PC_53 = 0x10000;
		const int _EM_INVALID = 0x10;
		const int _EM_UNDERFLOW = 2;
		const int _EM_ZERODIVIDE = 8;
		const int _EM_OVERFLOW = 4;
		const int _EM_INEXACT = 1;
		const int _EM_DENORMAL = 0x80000;
		const int _CW_DEFAULT = _RC_NEAR + _PC_53 +
		  _EM_INVALID + _EM_DENORMAL +
		  _EM_ZERODIVIDE + _EM_OVERFLOW + _EM_UNDERFLOW + _EM_INEXACT; //589855
		/// <summary>
		/// Maps to the C runtime _controlfp, which sets the bits of the floating-point control word
		/// selected by mask to the matching bits of n.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("msvcrt.dll", EntryPoint = "_controlfp", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		public static extern uint _controlfp(uint n, uint mask);

		/// <summary>
		/// Opens a URL with the shell's default handler. Any failure of that first attempt is
		/// swallowed, so callers never see an exception from here.
		/// </summary>
		public void OpenLink(string sUrl)
		{
			try
			{
				System.Diagnostics.Process.Start(sUrl);
			}
			catch (Exception ex)
			{
				// A Win32Exception from the first attempt ends the method with nothing opened. Any
				// other exception type leads to one retry with IExplore.exe, whose errors are also
				// ignored.
				if (ex.GetType().ToString() != "System.ComponentModel.Win32Exception")
				{
					try
					{
						System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("IExplore.exe", sUrl));
					}
					catch (Exception) {}
				}
			}
		}

		/// <summary>
		/// Fills a ribbon drop-down, ribbon menu, WinForms ComboBox or ModernComboBox from an
		/// enum's texts and selects defaultValue. With isUpdate true, no items are built and no
		/// handler is attached; only the selection is set. Each full setup call subscribes a new
		/// handler. Any other control type is left unchanged.
		/// </summary>
		public void SetupComboBox<T>(T control, Action<object> selectionChangedAction, Type enumType, int defaultValue, Func<object> createComboItem, bool isUpdate = false)
		{
			if (control is RibbonDropDown)
			{
				RibbonDropDown ribbonDropDown = control as RibbonDropDown;
				if (!isUpdate)
				{
					ribbonDropDown.Items.Clear();
					Dictionary<int, string> allTexts = Shared.Constants.EnumUtlity.GetAllTexts(enumType);
					foreach (var textValue in allTexts.Keys.OrderBy(x => x))
					{
						// createComboItem must produce a RibbonDropDownItem. When it returns
						// something else or null, that entry is skipped, which shifts the
						// positions of all later items.
						RibbonDropDownItem item = createComboItem() as RibbonDropDownItem;
						if (item != null)
						{
							item.Label = allTexts[textValue].Translate(allTexts[textValue]);
							// The tag holds the untranslated enum text, while the label shows its
							// translation.
							item.Tag = allTexts[textValue];
							ribbonDropDown.Items.Add(item);
						}
					}
					if (selectionChangedAction != null)
					{
						ribbonDropDown.SelectionChanged += delegate (object s, RibbonControlEventArgs e)
						{
							selectionChangedAction(s);
						};
					}
				}
				// This selects the item only when the index is in range. Example: with three
				// items, a defaultValue of 3 leaves the current selection in place.
				if (ribbonDropDown.Items.Count > defaultValue)
					ribbonDropDown.SelectedItemIndex = defaultValue;
				return;
			}

			// The menu variant acts like a radio list of RibbonCheckBox items tagged with the int
			// enum value. It adds a "No" entry tagged -1, which sorts first.
			if (control is RibbonMenu)
			{
				RibbonMenu ribbonDropDown = control as RibbonMenu;
				if (!isUpdate)
				{
					// A menu whose Items collection is null is skipped entirely, including the
					// selection step.
					if (ribbonDropDown.Items == null) return;
					ribbonDropDown.Items.Clear();
					Dictionary<int, string> allTexts = Shared.Constants.EnumUtlity.GetAllTexts(enumType);

					// The -1 key is added to the returned dictionary. Every text lookup below
					// indexes by key, so it must be present before the loop.
					allTexts.Add(-1, "no".Translate("No"));

					foreach (var textValue in allTexts.Keys.OrderBy(x => x))
					{
						RibbonCheckBox item = createComboItem() as RibbonCheckBox;
						if (item != null)
						{
							item.Label = allTexts[textValue].Translate(allTexts[textValue]);
							item.Tag = textValue;
							item.Checked = false;

							if (selectionChangedAction != null)
							{
								item.Click += delegate (object s, RibbonControlEventArgs e)
								{
									selectionChangedAction(s);
								};
							}
							// Checks only the item whose key equals defaultValue. A default of -1
							// checks the "No" entry.
							if (textValue == defaultValue)
								item.Checked = true;
							ribbonDropDown.Items.Add(item);
						}

					}
				}

				// In update mode, every menu item is cleared and the one whose boxed int Tag
				// equals defaultValue is checked. With -1 the "No" item is checked, because Count
				// > -1 is always true.
				if (isUpdate && ribbonDropDown.Items.Count > 0 && ribbonDropDown.Items.Count > defaultValue)
				{
					foreach (RibbonCheckBox item in ribbonDropDown.Items)
					{
						item.Checked = false;
						// object.Equals compares the boxed int values. Here 2 matches a tag of 2
						// even though they are separate boxes.
						if (object.Equals(item.Tag, defaultValue))
							item.Checked = true;
					}
				}
				return;
			}

			// The WinForms branch does not clear Items first. Repeated full setups append the
			// texts again and attach another SelectedIndexChanged handler.
			if (control is System.Windows.Forms.ComboBox)
			{
				System.Windows.Forms.ComboBox ribbonDropDown = control as System.Windows.Forms.ComboBox;
				if (!isUpdate)
				{
					Dictionary<int, string> allTexts = Shared.Constants.EnumUtlity.GetAllTexts(enumType);
					foreach (var textValue in allTexts.Keys.OrderBy(x => x))
						ribbonDropDown.Items.Add(allTexts[textValue].Translate(allTexts[textValue]));
					if (selectionChangedAction != null)
					{
						ribbonDropDown.SelectedIndexChanged += delegate (Object s, EventArgs e)
						{
							selectionChangedAction(s);
						};
					}
				}
				// The WinForms SelectedIndex setter accepts only -1 or a valid index. Any other
				// value throws, so defaultValue must fit the item list.
				ribbonDropDown.SelectedIndex = defaultValue;
				return;
			}

			// The WPF branch creates plain ComboBoxItems holding translated text. It ignores
			// createComboItem, so callers may pass null for it.
			if (control is ModernComboBox)
			{
				ModernComboBox ribbonDropDown = control as ModernComboBox;
				if (!isUpdate)
				{
					ribbonDropDown.Items.Clear();
					Dictionary<int, string> allTexts = Shared.Constants.EnumUtlity.GetAllTexts(enumType);
					foreach (var textValue in allTexts.Keys.OrderBy(x => x))
					{
						ComboBoxItem item = new ComboBoxItem();
						item.Content = allTexts[textValue].Translate(allTexts[textValue]);
						ribbonDropDown.Items.Add(item);
					}
					if (selectionChangedAction != null)
					{
						ribbonDropDown.SelectionChanged += delegate (object s, SelectionChangedEventArgs e)
						{
							selectionChangedAction(s);
						};
					}
				}
				ribbonDropDown.SelectedIndex = defaultValue;
			}
		}

		/// <summary>
		/// Returns the selected position for the three list-style controls. Any other sender type
		/// gives -1, the same value as "nothing selected".
		/// </summary>
		public int GetComboBoxValue(object sender)
		{
			if (sender is RibbonDropDown)
				return (sender as RibbonDropDown).SelectedItemIndex;
			if (sender is System.Windows.Forms.ComboBox)
				return (sender as System.Windows.Forms.ComboBox).SelectedIndex;
			if (sender is ModernComboBox)
				return (sender as ModernComboBox).SelectedIndex;
			return -1;
		}

		public int GetRibbonHandlersCount()
		{
			if (edRibbonHandlers == null) return -1;
			return edRibbonHandlers.Count;
		}

		#region Ribbon buttons methods
		/// <summary>
		/// eRulesTypes is captured by the lambda, so each click runs SyncNow with the scope chosen
		/// when the button was set up.
		/// </summary>
		public void SetupSyncNowButton<T>(T button, SyncManager.SyncNowType eRulesTypes = SyncManager.SyncNowType.All)
		{
			SetupButton(button, () => SyncManager.Instance.SyncNow(eRulesTypes: eRulesTypes));
		}

		public void SetupBackupButton<T>(T button)
		{
			SetupButton(button, () => SyncManager.Instance.BackupContacts());
		}

		public void SetupGenerateFileAsButton<T>(T button)
		{
			SetupButton(button, () => SyncManager.Instance.GenerateContactsFileAsField());
		}

		public void SetupSettingGoogleBirthdaysButton<T>(T button)
		{
			SetupButton(button, () => SyncManager.Instance.SettingGoogleContactBirthdays());
		}

		public void SetupBackupCalendarButton<T>(T button)
		{
			SetupButton(button, () => SyncManager.Instance.BackupAppointments());
		}

		public void SetupBackupTaskButton<T>(T button)
		{
			SetupButton(button, () => SyncManager.Instance.BackupTasks());
		}

		public void SetupRestoreButton<T>(T button)
		{
			SetupButton(button, () => SyncManager.Instance.RestoreContacts());
		}

		public void SetupRestoreCalendarButton<T>(T button)
		{
			SetupButton(button, () => SyncManager.Instance.RestoreAppointments());
		}

		public void SetupRestoreTasksButton<T>(T button)
		{
			SetupButton(button, () => SyncManager.Instance.RestoreTasks());
		}

		public void SetupFindSimilarAppointmentsButton<T>(T button)
		{
			SetupButton(button, () => SyncManager.Instance.FindSimilarAppointments());
		}

		public void SetupCheckDuplicatesInOutlookFolder<T>(T button)
		{
			SetupButton(button, () => SyncManager.Instance.CheckDuplicatesInOutlookFolder());
		}

		public void SetupResetPublicEventsInGoogleCalendar<T>(T button)
		{
			SetupButton(button, () => SyncManager.Instance.ResetPublicEventsInGoogleCalendar());
		}

		public void SetupAboutButton<T>(T button)
		{
			SetupButton(button, () => CustomizedWindow.ShowInstance<AboutDialog>(null));
		}

		/// <summary>
		/// Each click runs the configured update action with true, if one is set. When
		/// UpdatedPostAction is null the button does nothing.
		/// </summary>
		public void SetupCheckUpdateButton<T>(T button)
		{
			SetupButton(button, () =>
			{
				if (Settings.Instance.UpdatedPostAction != null)
					Settings.Instance.UpdatedPostAction(true);
			});
		}

		public void SetupAboutCompanyButton<T>(T button)
		{
			SetupButton(button, () => CustomizedWindow.ShowInstance<AboutCompanyDialog>(null));
		}
		/// <summary>
		/// Calls Process.Start directly, not OpenLink, so a failure to open the renewal address is
		/// not caught here.
		/// </summary>
		public void SetupLicenseExpiredButton<T>(T button)
		{
			SetupButton(button, () =>
			{
				System.Diagnostics.Process.Start(Licensing.uriRenew);
			}
			);
		}

		public void SetupFeedbackButton<T>(T button)
		{
			SetupButton(button, () => SyncManager.SendFeedbackMail());
		}

		public void SetupProductActivateButton<T>(T button)
		{
			SetupButton(button, () => CustomizedWindow.ShowInstance<ProductActivationDialog>(null));
		}

		public void SetupRequestTrialButton<T>(T button)
		{
			SetupButton(button, () => RequestTrialProductKey());
		}

		/// <summary>
		/// Decides whether to show the trial dialog and reports what the user chose. It returns
		/// NoGrounds when the license is not free. Without the first-time flag, it also returns
		/// NoGrounds when the user opted out of the message or there are no Google accounts. With
		/// the flag, it shows the dialog only when an account with DbId 1 exists.
		/// </summary>
		public CueAction ShowFreeVersionWarningCue(bool fCheckIfAccountAddedFirstTime = false, System.Windows.Window oOwner = null, Action actnAheadRequestTrial = null)
		{
			if (!Settings.Instance.IsFreeLicense) return CueAction.NoGrounds;

			if (!fCheckIfAccountAddedFirstTime)
			{
				if (Settings.Instance.DoNotShowTrialMessage == true)
					return CueAction.NoGrounds;
				if (Settings.Instance.GetGoogleAccounts().Count == 0)
					return CueAction.NoGrounds;
			}

			// In first-time mode, the account with DbId 1 counts as the first added account. If no
			// such account is stored, no dialog appears.
			bool fDefaultAccount = fCheckIfAccountAddedFirstTime &&
									Settings.Instance.GetGoogleAccounts().Count > 0 &&
									Settings.Instance.GetGoogleAccounts().FirstOrDefault(x => x.DbId == 1) != null;
			if (fCheckIfAccountAddedFirstTime && fDefaultAccount == false)
				return CueAction.NoGrounds;

			TrialModeDialog oDlg = new TrialModeDialog();
			// With no owner window given, the dialog is parented to Outlook.
			if (oOwner == null) oDlg.SetOutlookAsOwner();
			else oDlg.Owner = oOwner;

			// Yes requests a trial, after the optional pre-step. No maps to Purchase. Any other
			// result, such as closing the dialog, maps to Skip.
			DialogResult oRes = oDlg.ExtendShowDialog(fCheckIfAccountAddedFirstTime);
			if (oRes == DialogResult.Yes)
			{
				if (actnAheadRequestTrial != null)
					actnAheadRequestTrial();
				RequestTrialProductKey();
				return CueAction.RequestTrial;
			}
			else if (oRes == DialogResult.No)
			{
				return CueAction.Purchase;
			}
			return CueAction.Skip;
		}

		/// <summary>
		/// Opens the trial request dialog with a list of candidate account names. If there are no
		/// Google accounts, it shows the account warning cue and returns.
		/// </summary>
		public void RequestTrialProductKey()
		{
			if (Settings.Instance.GetGoogleAccounts().Count == 0)
			{
				SyncManager.Instance.ShowGoogleAccountWarningCue();
				return;
			}

			// The dialog later calls this with the entered mail, name and company. The call is
			// forwarded to SyncManager.
			Action<string, string, string> actnRequestTrial =
				(sMail, sIssuedTo, sCompany) => SyncManager.Instance.RequestTrialProductKey(sMail, sIssuedTo, sCompany);

			// The order matters for the dialog list. Trimmed names from enabled contact relations
			// come first, without de-duplication among themselves. Next come names from the
			// remaining relations not yet listed, then verified accounts not yet listed.
			List<string> accountNames = new List<string>();
			foreach (GoogleOutlookContactRelation googleOutlookContactRelation in Settings.Instance.GetGoogleOutlookContactsRelations(false).Where(x => x.IsEnabled))
				accountNames.Add(googleOutlookContactRelation.GoogleAccount.UserName.Trim());

			foreach (GoogleOutlookContactRelation googleOutlookContactRelation in Settings.Instance.GetGoogleOutlookContactsRelations(false))
			{
				if (!accountNames.Contains(googleOutlookContactRelation.GoogleAccount.UserName.Trim()))
					accountNames.Add(googleOutlookContactRelation.GoogleAccount.UserName.Trim());
			}

			foreach (GoogleAccount oAccont in Settings.Instance.GetGoogleAccounts())
			{
				if (!accountNames.Contains(oAccont.UserName.Trim()) && oAccont.IsVerified)
					accountNames.Add(oAccont.UserName.Trim());
			}

			// The dialog reads these static properties, so they must be set before ShowInstance
			// opens it.
			RequestTrialDialog.GoogleAccounts = accountNames;
			RequestTrialDialog.RequestTrial = actnRequestTrial;
			CustomizedWindow.ShowInstance<RequestTrialDialog>(null);
		}

		public void SetupEventsButton<T>(T button)
		{
			SetupButton(button, () =>
			{
				// Passes 20 to GetLogEvents and shows the result in the events dialog.
				var events = Settings.Instance.GetLogEvents(20);
				CustomizedWindow.ShowInstance<EventsDialogWpf>(events);
			});
		}

		/// <summary>
		/// Enables or disables the buttons together, depending on whether any Google account
		/// exists. Nothing happens unless the first two are RibbonButtons. The third is optional,
		/// may be null, and is cast without a type check.
		/// </summary>
		public void UpdateNewGroup<T>(T button1, T button2, T button3)
		{
			if (button1 is RibbonButton && button2 is RibbonButton)
			{
				bool accountExists = Settings.Instance.GetGoogleAccounts().Count > 0;
				(button1 as RibbonButton).Enabled = accountExists;
				(button2 as RibbonButton).Enabled = accountExists;
				// button3 is cast with "as", so a non-ribbon third control becomes null here.
				if (button3 != null) (button3 as RibbonButton).Enabled = accountExists;
			}
		}

		public void SetupAccountsButton<T>(T button, bool fAddNew = false)
		{
			// Without fAddNew, the accounts dialog opens with false and -1. With fAddNew, the add
			// or refresh flow runs directly with null arguments.
			if (!fAddNew)
			{
				SetupButton(button, () => CustomizedWindow.ShowInstance<GoogleAccountsDialog>(fAddNew, -1));
			}
			else
			{
				SetupButton(button, () => SyncManager.Instance.AddRefreshGoogleAccount(null, null));
			}
		}

		public void SetupAddNewAccountRulesButton<T>(T button, Action actnPostUpdate)
		{
			// Clicking resets ApplicationType to Undefined. actnPostUpdate is not called here.
			SetupButton(button, () => { Settings.Instance.ApplicationType = EnumApplicationType.Undefined; });
		}

		public void SetupContactsSettingsButton<T>(T button, Action actnPreUpdate, Action actnPostUpdate)
		{
			// The contacts settings dialog opens without the free-version cue that the task and
			// calendar settings buttons show first.
			SetupButton(button, () =>
			{
				CustomizedWindow.ShowInstance<ObjectSyncDialog>(EnumItemType.Contact, actnPostUpdate);
			});
		}

		/// <summary>
		/// Each toggle writes SyncContacts from the control's state and then runs the optional
		/// post-update callback.
		/// </summary>
		public void SetupContactsEnableCheckBox<T>(T control, Action actnPostUpdate)
		{
			Action<object> changeValue = sender =>
			{
				Settings.Instance.SyncContacts = IsCheckBoxChecked(sender);

				if (actnPostUpdate != null)
					actnPostUpdate();
			};
			SetupCheckBox(control, changeValue, Settings.Instance.SyncContacts, false);
		}

		public void UpdateContactsEnableCheckBox<T>(T control)
		{
			// Refresh-only variant: it shows the stored SyncContacts value without attaching a
			// handler.
			SetupCheckBox(control, changeValueAction: null, checkConditionFunc: Settings.Instance.SyncContacts, fUpdateOnly: true);
		}

		public void SetupOtherPreferencesButton<T>(T button, Action actnPostUpdate)
		{
			SetupButton(button, () =>
			{
				CustomizedWindow.ShowInstance<SyncSettingsForm>(actnPostUpdate);
			});
		}

		public void SetupTaskSettingsButton<T>(T button, Action actnPreUpdate, Action actnPostUpdate)
		{
			SetupButton(button, () =>
			{
				// Free-license users may see the trial cue first. When isAction reports the cue
				// result as an action, the task settings dialog is not opened.
				if (CueActionExtensions.isAction(ShowFreeVersionWarningCue()))
					return;

				CustomizedWindow.ShowInstance<ObjectSyncDialog>(EnumItemType.Task, actnPostUpdate);
			});
		}

		public void SetupTaskEnableCheckBox<T>(T control, Action actnPostUpdate)
		{
			Action<object> changeValue = sender =>
			{
				Settings.Instance.SyncTasks = IsCheckBoxChecked(sender);

				if (actnPostUpdate != null)
					actnPostUpdate();
			};
			SetupCheckBox(control, changeValue, Settings.Instance.SyncTasks, false);
		}

		public void UpdateTasksEnableCheckBox<T>(T control)
		{
			SetupCheckBox(control, changeValueAction: null, checkConditionFunc: Settings.Instance.SyncTasks, fUpdateOnly: true);
		}

		public void SetupCalendarSettingsButton<T>(T button, Action actnPreUpdate, Action actnPostUpdate)
		{
			SetupButton(button, () =>
			{
				// Uses the same free-license gate as the task settings button.
				if (CueActionExtensions.isAction(ShowFreeVersionWarningCue()))
					return;

				CustomizedWindow.ShowInstance<ObjectSyncDialog>(EnumItemType.Calendar, actnPostUpdate);
			});
		}

		public void SetupCalendarsEnableCheckBox<T>(T control, Action actnPostUpdate)
		{
			Action<object> changeValue = sender =>
			{
				Settings.Instance.SyncCalendars = IsCheckBoxChecked(sender);

				if (actnPostUpdate != null)
					actnPostUpdate();
			};
			SetupCheckBox(control, changeValue, Settings.Instance.SyncCalendars, false);
		}

		/// <summary>
		/// Writes the same SyncTasks setting as SetupTaskEnableCheckBox, so either method can bind
		/// a task toggle.
		/// </summary>
		public void SetupTasksEnableCheckBox<T>(T control, Action actnPostUpdate)
		{
			Action<object> changeValue = sender =>
			{
				Settings.Instance.SyncTasks = IsCheckBoxChecked(sender);

				if (actnPostUpdate != null)
					actnPostUpdate();
			};
			SetupCheckBox(control, changeValue, Settings.Instance.SyncTasks, false);
		}

		public void UpdateCalendarsEnableCheckBox<T>(T control)
		{
			SetupCheckBox(control, changeValueAction: null, checkConditionFunc: Settings.Instance.SyncCalendars, fUpdateOnly: true);
		}


		public void SetupOnlineButton<T>(T button)
		{
			SetupButton(button, () =>
			{
				OpenLink(ProductInfo.uriHelpManual);
			});
		}

		/// <summary>
		/// The uriFAQ parameter is captured. On the first click with no value, it is replaced by
		/// the product FAQ address, and later clicks reuse that.
		/// </summary>
		public void SetupFAQButton<T>(T button, string uriFAQ = null)
		{
			SetupButton(button, () =>
			{
				if (string.IsNullOrEmpty(uriFAQ))
					uriFAQ = ProductInfo.uriHelpFAQ;
				OpenLink(uriFAQ);
			});
		}

		public void SetupPurchaseButton<T>(T button)
		{
			SetupButton(button, () =>
			{
				OpenLink(Licensing.uriPurchase);
			});
		}
		#endregion

		#region Ribbon checkboxes

		/// <summary>
		/// Gives the new checked state of any supported checkbox kind, or false for other senders.
		/// A WPF checkbox in the indeterminate state counts as unchecked.
		/// </summary>
		private bool IsCheckBoxChecked(object sender)
		{
			bool fRes = false;
			if (sender is RibbonCheckBox)
				fRes = (sender as RibbonCheckBox).Checked;
			else if (sender is System.Windows.Forms.CheckBox)
				fRes = (sender as System.Windows.Forms.CheckBox).Checked;
			else if (sender is System.Windows.Controls.CheckBox)
				fRes = (sender as System.Windows.Controls.CheckBox).IsChecked.GetValueOrDefault();
			else if (sender is CommandBarButton)
				fRes = ((sender as CommandBarButton).FaceId != FaceIdChecked);
			return fRes;
		}

		public void SetupBackupBeforeSyncCheckBox<T>(T control)
		{
			Action<object> changeValue = sender => Settings.Instance.ShowBackupDialogBeforeSync = IsCheckBoxChecked(sender);
			SetupCheckBox(control, changeValue, Settings.Instance.ShowBackupDialogBeforeSync);
		}

		public void SetupSyncOnStartCheckBox<T>(T control)
		{
			Action<object> changeValue = sender => Settings.Instance.IsSyncOnStart = IsCheckBoxChecked(sender);
			SetupCheckBox(control, changeValue, Settings.Instance.IsSyncOnStart);
		}

		public void UpdateSyncOnStartCheckBox<T>(T control)
		{
			SetupCheckBox(control, changeValueAction: null, checkConditionFunc: Settings.Instance.IsSyncOnStart, fUpdateOnly: true);
		}

		public void SetupSyncPicturesCheckBox<T>(T control)
		{
			Action<object> changeValue = sender =>
			{
				Settings.Instance.SyncPictures = IsCheckBoxChecked(sender);
				if (sender is CommandBarButton)
				{
					(sender as CommandBarButton).FaceId = Settings.Instance.SyncPictures ? FaceIdChecked : FaceIdUnchecked;
					(sender as CommandBarButton).State = Settings.Instance.SyncPictures ?
						MsoButtonState.msoButtonDown : MsoButtonState.msoButtonUp;
				}
			};
			SetupCheckBox(control, changeValue, Settings.Instance.SyncPictures);
			// For ordinary checkboxes, the callback runs once right away so the setting is written
			// back from the control's initial state. It is skipped for CommandBarButton, since
			// IsCheckBoxChecked would read that button's face as a toggle and flip the setting.
			if (!(control is CommandBarButton)) changeValue(control);
		}


		public void SetupSyncEventReminderCheckBox<T>(T control)
		{
			Action<object> changeValue = sender =>
			{
				Settings.Instance.SyncReminders = IsCheckBoxChecked(sender);
				if (sender is CommandBarButton)
				{
					(sender as CommandBarButton).FaceId = Settings.Instance.SyncReminders ? FaceIdChecked : FaceIdUnchecked;
					(sender as CommandBarButton).State = Settings.Instance.SyncReminders ?
						MsoButtonState.msoButtonDown : MsoButtonState.msoButtonUp;
				}
			};
			SetupCheckBox(control, changeValue, Settings.Instance.SyncReminders);
			if (!(control is CommandBarButton)) changeValue(control);
		}

		public void SetupCleanCategoriesCheckBox<T>(T control)
		{
			Action<object> changeValue = sender =>
			{
				Settings.Instance.CleanCategories = IsCheckBoxChecked(sender);
				if (sender is CommandBarButton)
				{
					(sender as CommandBarButton).FaceId = Settings.Instance.CleanCategories ? FaceIdChecked : FaceIdUnchecked;
					(sender as CommandBarButton).State = Settings.Instance.CleanCategories ?
						MsoButtonState.msoButtonDown : MsoButtonState.msoButtonUp;
				}
			};
			SetupCheckBox(control, changeValue, Settings.Instance.CleanCategories);
			if (!(control is CommandBarButton)) changeValue(control);
		}

		/// <summary>
		/// Turning calendar sync on is refused when no calendar rule belongs to a stored Google
		/// account. The user sees an error and the setting is forced to false.
		/// </summary>
		public void SetupSyncCalendarsCheckBox<T>(T control)
		{
			Action<object> changeValue = sender =>
			{
				Func<bool, bool> correctValue = checkboxState =>
				{
					// Keeps only calendar relations whose Google calendar's account id matches a
					// stored account's DbId.
					var accounts = Settings.Instance.GetAllFromDB<GoogleAccount>();
					var accountIds = accounts.Select(x => x.DbId);
					IEnumerable<GoogleOutlookCalendarRelation> relations =
						Settings.Instance.GetGoogleOutlookCalendarsRelations()
						.Where(x => accountIds.Contains(x.GoogleCalendar.SafeGet(y => y.GoogleAccountId)));

					// The refusal applies only to a requested true value. A false value always
					// passes through unchanged.
					if (checkboxState == true && relations.Count() == 0)
					{
						ErrorDialog.ShowError("calendar rules is not defined".Translate());
						return false;
					}
					return checkboxState;
				};

				// The raw checkbox value is stored first and then replaced by the corrected one.
				// The final stored value is what the face update below uses.
				Settings.Instance.SyncCalendars = IsCheckBoxChecked(sender);
				Settings.Instance.SyncCalendars = correctValue(Settings.Instance.SyncCalendars);
				if (sender is CommandBarButton)
				{
					(sender as CommandBarButton).FaceId = Settings.Instance.SyncCalendars ? FaceIdChecked : FaceIdUnchecked;
					(sender as CommandBarButton).State = Settings.Instance.SyncCalendars ?
						MsoButtonState.msoButtonDown : MsoButtonState.msoButtonUp;
				}
			};
			SetupCheckBox(control, changeValue, Settings.Instance.SyncCalendars);
			// For ordinary checkboxes, this immediate call can already show the "rules not
			// defined" error at setup time, if the control reads as checked and no rule exists.
			if (!(control is CommandBarButton)) changeValue(control);
		}

		/// <summary>
		/// Writes IsSyncOnSchedule, pushes it to the scheduler if the scheduler exists, and enables
		/// the period control only while scheduled sync is on. Supported period controls are a
		/// ribbon drop-down, WinForms ComboBox or ModernComboBox.
		/// </summary>
		public void SetupSyncOnScheduleCheckBox<T>(T control, object schedulePeriodControl)
		{
			Action<object> changeValue = sender =>
			{
				Settings.Instance.IsSyncOnSchedule = IsCheckBoxChecked(sender);
				if (SyncScheduler.IsInitialized())
					SyncScheduler.Instance.UpdateSchedule(Settings.Instance.IsSyncOnSchedule, Settings.Instance.SchedulePeriod);

				if (schedulePeriodControl is RibbonDropDown)
					(schedulePeriodControl as RibbonDropDown).Enabled = Settings.Instance.IsSyncOnSchedule;
				else if (schedulePeriodControl is System.Windows.Forms.ComboBox)
					(schedulePeriodControl as System.Windows.Forms.ComboBox).Enabled = Settings.Instance.IsSyncOnSchedule;
				else if (schedulePeriodControl is ModernComboBox)
					(schedulePeriodControl as ModernComboBox).IsEnabled = Settings.Instance.IsSyncOnSchedule;
			};
			SetupCheckBox(control, changeValue, Settings.Instance.IsSyncOnSchedule);
			// Runs once at setup so the period control's enabled state matches the checkbox from
			// the start.
			changeValue(control);
		}

		public void UpdateSyncOnScheduleCheckBox<T>(T control)
		{
			SetupCheckBox(control, changeValueAction: null, checkConditionFunc: Settings.Instance.IsSyncOnSchedule, fUpdateOnly: true);
		}

		/// <summary>
		/// Refreshes the schedule ribbon menu. Normally it re-checks the item for the current
		/// period, or "No" (-1) when scheduled sync is off. With fTranslateOnly, it only rewrites
		/// labels from each item's int tag and leaves check states alone.
		/// </summary>
		public void UpdateSyncOnScheduleMenu<T>(T control, bool fTranslateOnly = false)
		{
			if (fTranslateOnly == false)
			{
				SetupComboBox(control, selectionChangedAction: null, enumType: typeof(EnumSchedulePeriod),
					defaultValue: Settings.Instance.IsSyncOnSchedule ? (int)Settings.Instance.SchedulePeriod : -1, createComboItem: null, isUpdate: true);
			}
			else
			{
				Dictionary<int, string> allTexts = Shared.Constants.EnumUtlity.GetAllTexts(typeof(EnumSchedulePeriod));

				// The -1 key is added so the "No" item is relabelled too. Its text goes through
				// Translate below like the others.
				allTexts.Add(-1, "no");

				// The control must be a RibbonMenu of RibbonCheckBox items with int tags, as
				// SetupComboBox builds them.
				foreach (RibbonCheckBox item in (control as RibbonMenu).Items)
				{
					if (item.Tag != null && allTexts.ContainsKey((int)item.Tag))
						item.Label = allTexts[(int)item.Tag].Translate(allTexts[(int)item.Tag]);
				}
			}
		}

		/// <summary>
		/// Only WinForms and WPF checkboxes are handled. Null and other control types are ignored.
		/// </summary>
		public void EnabledCheckBox<T>(T control, bool fEnabled)
		{
			if (control == null) return;
			if (control is System.Windows.Forms.CheckBox)
				(control as System.Windows.Forms.CheckBox).Enabled = fEnabled;
			else if (control is System.Windows.Controls.CheckBox)
				(control as System.Windows.Controls.CheckBox).IsEnabled = fEnabled;
		}

		/// <summary>
		/// The dependent checkbox is usable only while the delete prompt setting is off. It is set
		/// once at setup and again on every change.
		/// </summary>
		public void SetupShowDeletePromptCheckBox<T>(T control, T dependedcontrol)
		{
			Action<object> changeValue = sender =>
			{
				Settings.Instance.ShowDeleteContacts = IsCheckBoxChecked(sender);
				EnabledCheckBox(dependedcontrol, !Settings.Instance.ShowDeleteContacts);
			};
			SetupCheckBox(control, changeValue, Settings.Instance.ShowDeleteContacts);
			EnabledCheckBox(dependedcontrol, !Settings.Instance.ShowDeleteContacts);
		}

		public void SetupShowTrayMessagesCheckBox<T>(T control)
		{
			Action<object> changeValue = sender => Settings.Instance.ShowTrayMessages = IsCheckBoxChecked(sender);
			SetupCheckBox(control, changeValue, Settings.Instance.ShowTrayMessages);
		}

		public void SetupCloseSyncAppCheckBox<T>(T control)
		{
			Action<object> changeValue = sender => Settings.Instance.CloseSyncApplication = IsCheckBoxChecked(sender);
			SetupCheckBox(control, changeValue, Settings.Instance.CloseSyncApplication);
		}

		public void SetupCheckForUpdatesCheckBox<T>(T control)
		{
			Action<object> changeValue = sender => Settings.Instance.CheckForUpdates = IsCheckBoxChecked(sender);
			SetupCheckBox(control, changeValue, Settings.Instance.CheckForUpdates);
		}

		/// <summary>
		/// Same pattern as the schedule checkbox. The freshness control is enabled only while
		/// filtering by date is on, and the callback runs once at setup to set that state.
		/// </summary>
		public void SetupFilterEventsByDateCheckBox<T>(T control, object eventFreshnessControl)
		{
			Action<object> changeValue = sender =>
			{
				Settings.Instance.FilterEventsByDate = IsCheckBoxChecked(sender);
				if (eventFreshnessControl is RibbonDropDown)
					(eventFreshnessControl as RibbonDropDown).Enabled = Settings.Instance.FilterEventsByDate;
				else if (eventFreshnessControl is System.Windows.Forms.ComboBox)
					(eventFreshnessControl as System.Windows.Forms.ComboBox).Enabled = Settings.Instance.FilterEventsByDate;
				else if (eventFreshnessControl is ModernComboBox)
					(eventFreshnessControl as ModernComboBox).IsEnabled = Settings.Instance.FilterEventsByDate;
			};
			SetupCheckBox(control, changeValue, Settings.Instance.FilterEventsByDate);
			changeValue(control);
		}

		public void SetupFilterTasksByDateCheckBox<T>(T control, object eventFreshnessControl)
		{
			Action<object> changeValue = sender =>
			{
				Settings.Instance.FilterTasksByDate = IsCheckBoxChecked(sender);
				if (eventFreshnessControl is RibbonDropDown)
					(eventFreshnessControl as RibbonDropDown).Enabled = Settings.Instance.FilterTasksByDate;
				else if (eventFreshnessControl is System.Windows.Forms.ComboBox)
					(eventFreshnessControl as System.Windows.Forms.ComboBox).Enabled = Settings.Instance.FilterTasksByDate;
				else if (eventFreshnessControl is ModernComboBox)
					(eventFreshnessControl as ModernComboBox).IsEnabled = Settings.Instance.FilterTasksByDate;
			};
			SetupCheckBox(control, changeValue, Settings.Instance.FilterTasksByDate);
			changeValue(control);
		}

		public void SetupShowBackgroundNotifications<T>(T control)
		{
			Action<object> changeValue = sender => Settings.Instance.ShowBackgroundNotifications = IsCheckBoxChecked(sender);
			SetupCheckBox(control, changeValue, Settings.Instance.ShowBackgroundNotifications);
		}

		public void SetupDeleteContactsResultCheckBox<T>(T control)
		{
			Action<object> changeValue = sender => Settings.Instance.DeleteContactsResult = IsCheckBoxChecked(sender);
			SetupCheckBox(control, changeValue, Settings.Instance.DeleteContactsResult);
		}
		#endregion

		#region Ribbon comboboxes
		/// <summary>
		/// The selected position is cast straight to EnumConflictTypes, which relies on the
		/// sorted-key item order built in SetupComboBox.
		/// </summary>
		public void SetupConflictsCombo<T>(T control, Func<object> createComboItem)
		{
			Action<object> valueChanged = sender =>
			{
				if (sender is RibbonDropDown)
					Settings.Instance.ConflictType = (EnumConflictTypes)(sender as RibbonDropDown).SelectedItemIndex;
				else if (sender is System.Windows.Forms.ComboBox)
					Settings.Instance.ConflictType = (EnumConflictTypes)(sender as System.Windows.Forms.ComboBox).SelectedIndex;
				else if (sender is ModernComboBox)
					Settings.Instance.ConflictType = (EnumConflictTypes)(sender as ModernComboBox).SelectedIndex;
			};
			SetupComboBox(control, valueChanged, typeof(EnumConflictTypes), (int)Settings.Instance.ConflictType, createComboItem);
		}

		public void SetupScheduleCombo<T>(T control, Func<object> createComboItem)
		{
			// Every supported control type stores the new period and, if the scheduler is already
			// initialized, reapplies the schedule with the current on or off flag.
			Action<object> valueChanged = sender =>
			{
				if (sender is RibbonDropDown)
				{
					Settings.Instance.SchedulePeriod = (EnumSchedulePeriod)(sender as RibbonDropDown).SelectedItemIndex;
					if (SyncScheduler.IsInitialized())
						SyncScheduler.Instance.UpdateSchedule(Settings.Instance.IsSyncOnSchedule, Settings.Instance.SchedulePeriod);
				}
				else if (sender is System.Windows.Forms.ComboBox)
				{
					Settings.Instance.SchedulePeriod = (EnumSchedulePeriod)(sender as System.Windows.Forms.ComboBox).SelectedIndex;
					if (SyncScheduler.IsInitialized())
						SyncScheduler.Instance.UpdateSchedule(Settings.Instance.IsSyncOnSchedule, Settings.Instance.SchedulePeriod);
				}
				else if (sender is ModernComboBox)
				{
					Settings.Instance.SchedulePeriod = (EnumSchedulePeriod)(sender as ModernComboBox).SelectedIndex;
					if (SyncScheduler.IsInitialized())
						SyncScheduler.Instance.UpdateSchedule(Settings.Instance.IsSyncOnSchedule, Settings.Instance.SchedulePeriod);
				}
			};
			SetupComboBox(control, valueChanged, typeof(EnumSchedulePeriod), (int)Settings.Instance.SchedulePeriod, createComboItem);
		}

		/// <summary>
		/// Builds the schedule menu as a radio group of checkboxes with a "No" entry tagged -1. The
		/// default is the stored period when scheduled sync is on, else -1.
		/// </summary>
		public void SetupSyncOnScheduleMenu<T>(T control, Action actnPreUpdate, Func<object> createCheckItem)
		{
			Action<object> valueChanged = sender =>
			{
				if (sender is RibbonCheckBox)
				{
					// Unchecks every sibling in the parent menu and re-checks the clicked one. The
					// == on the two object tags compares references, which always matches the
					// sender's own tag.
					foreach (RibbonCheckBox item in ((sender as RibbonCheckBox).Parent as RibbonMenu).Items)
					{
						item.Checked = false;
						if (item.Tag == (sender as RibbonCheckBox).Tag)
							item.Checked = true;
					}

					// Picking "No" (tag -1) turns scheduled sync off. Any tag of 0 or more turns
					// it on.
					Settings.Instance.IsSyncOnSchedule = (((int)(sender as RibbonCheckBox).Tag >= 0) == true);

					// The period is stored only for a real period, so choosing "No" keeps the last
					// period for when sync is turned back on.
					if ((int)(sender as RibbonCheckBox).Tag >= 0)
						Settings.Instance.SchedulePeriod = (EnumSchedulePeriod)(sender as RibbonCheckBox).Tag;
					if (SyncScheduler.IsInitialized())
						SyncScheduler.Instance.UpdateSchedule(Settings.Instance.IsSyncOnSchedule, Settings.Instance.SchedulePeriod);

					// Runs after the settings and scheduler have been updated, despite its name.
					if (actnPreUpdate != null) actnPreUpdate();
				}

			};
			SetupComboBox(control, valueChanged, typeof(EnumSchedulePeriod),
				defaultValue: Settings.Instance.IsSyncOnSchedule ? (int)Settings.Instance.SchedulePeriod : -1, createComboItem: createCheckItem);
		}

		/// <summary>
		/// The selected position becomes the UILanguage value, so items must stay in enum order.
		/// </summary>
		public void SetupLanguagesCombo<T>(T control, Func<object> createComboItem)
		{
			Action<object> valueChanged = sender =>
			{
				if (sender is RibbonDropDown)
				{
					Settings.Instance.Language = ((UILanguage)((sender as RibbonDropDown).SelectedItemIndex));
				}
				else if (sender is System.Windows.Forms.ComboBox)
				{
					Settings.Instance.Language = ((UILanguage)((sender as System.Windows.Forms.ComboBox).SelectedIndex));
				}
				else if (sender is ModernComboBox)
				{
					Settings.Instance.Language = ((UILanguage)((sender as ModernComboBox).SelectedIndex));
				}
			};
			SetupComboBox(control, valueChanged, typeof(UILanguage), (int)Settings.Instance.Language, createComboItem);
		}

		public void SetupEventFreshnessCombo<T>(T control, Func<object> createComboItem)
		{
			Action<object> valueChanged = sender =>
			{
				if (sender is RibbonDropDown)
				{
					Settings.Instance.EventFreshnessValue = (EventFreshness)((sender as RibbonDropDown).SelectedItemIndex);
				}
				else if (sender is System.Windows.Forms.ComboBox)
				{
					Settings.Instance.EventFreshnessValue = (EventFreshness)((sender as System.Windows.Forms.ComboBox).SelectedIndex);
				}
				else if (sender is ModernComboBox)
				{
					Settings.Instance.EventFreshnessValue = (EventFreshness)((sender as ModernComboBox).SelectedIndex);
				}
			};
			SetupComboBox(control, valueChanged, typeof(EventFreshness), (int)Settings.Instance.EventFreshnessValue, createComboItem);
		}

		/// <summary>
		/// Uses the EventFreshness enum, the same as the event freshness combo, but stores the
		/// value in TaskFreshnessValue.
		/// </summary>
		public void SetupTaskFreshnessCombo<T>(T control, Func<object> createComboItem)
		{
			Action<object> valueChanged = sender =>
			{
				if (sender is RibbonDropDown)
				{
					Settings.Instance.TaskFreshnessValue = (EventFreshness)((sender as RibbonDropDown).SelectedItemIndex);
				}
				else if (sender is System.Windows.Forms.ComboBox)
				{
					Settings.Instance.TaskFreshnessValue = (EventFreshness)((sender as System.Windows.Forms.ComboBox).SelectedIndex);
				}
				else if (sender is ModernComboBox)
				{
					Settings.Instance.TaskFreshnessValue = (EventFreshness)((sender as ModernComboBox).SelectedIndex);
				}
			};
			SetupComboBox(control, valueChanged, typeof(EventFreshness), (int)Settings.Instance.TaskFreshnessValue, createComboItem);
		}

		public void UpdateScheduleCombo<T>(T control)
		{
			SetupComboBox(control, selectionChangedAction: null, enumType: typeof(EnumSchedulePeriod),
				defaultValue: (int)Settings.Instance.SchedulePeriod, createComboItem: null, isUpdate: true);
		}

		/// <summary>
		/// Applies the contact source choice and forces the conflict control to match. The setters
		/// start as no-ops, so an unsupported sender leaves the source unchanged and touches
		/// nothing. conflictsControl must be the same kind of control as sender.
		/// </summary>
		private void SourceSelectionChangedHandler(object sender, object conflictsControl)
		{
			Action<int> setConflictsControlIndex = idx => { };
			Action<bool> enableConflictsControl = state => { };

			EnumContactsSourceTypes eType = Settings.Instance.SourceType;
			if (sender is RibbonDropDown)
			{
				setConflictsControlIndex = idx => (conflictsControl as RibbonDropDown).SelectedItemIndex = idx;
				enableConflictsControl = state => (conflictsControl as RibbonDropDown).Enabled = state;
				eType = (EnumContactsSourceTypes)(sender as RibbonDropDown).SelectedItemIndex;
			}
			else if (sender is System.Windows.Forms.ComboBox)
			{
				setConflictsControlIndex = idx => (conflictsControl as System.Windows.Forms.ComboBox).SelectedIndex = idx;
				enableConflictsControl = state => (conflictsControl as System.Windows.Forms.ComboBox).Enabled = state;
				eType = (EnumContactsSourceTypes)(sender as System.Windows.Forms.ComboBox).SelectedIndex;
			}
			else if (sender is ModernComboBox)
			{
				setConflictsControlIndex = idx => (conflictsControl as ModernComboBox).SelectedIndex = idx;
				enableConflictsControl = state => (conflictsControl as ModernComboBox).IsEnabled = state;
				eType = (EnumContactsSourceTypes)(sender as ModernComboBox).SelectedIndex;
			}

			// Computed before the new value is stored. Setup and refresh calls, where the control
			// already shows the stored source, see false here.
			bool fChanged = (eType != Settings.Instance.SourceType);

			Settings.Instance.SourceType = eType;
			switch (Settings.Instance.SourceType)
			{
				// A fixed source fixes the conflict rule. Outlook means KeepOutlook, and the
				// conflict control is locked.
				case EnumContactsSourceTypes.Outlook:
					Settings.Instance.ConflictType = EnumConflictTypes.KeepOutlook;
					setConflictsControlIndex((int)EnumConflictTypes.KeepOutlook);
					enableConflictsControl(false);
					break;
				case EnumContactsSourceTypes.Google:
					Settings.Instance.ConflictType = EnumConflictTypes.KeepGoogle;
					setConflictsControlIndex((int)EnumConflictTypes.KeepGoogle);
					enableConflictsControl(false);
					break;
				// Asking the user resets the rule to Combine only when the source has just
				// changed, so a previously chosen rule survives refreshes. The conflict control
				// stays editable.
				case EnumContactsSourceTypes.AskUser:
					if (fChanged)
					{
						Settings.Instance.ConflictType = EnumConflictTypes.Combine;
						setConflictsControlIndex((int)EnumConflictTypes.Combine);
					}
					enableConflictsControl(true);
					break;
				default:
					enableConflictsControl(true);
					break;
			}

		}

		/// <summary>
		/// After filling the combo, the handler runs once so the conflict setting and conflict
		/// control's enabled state match the stored source from the start.
		/// </summary>
		public void SetupSourceCombo<T>(T control, T conflictsControl, Func<object> createComboItem)
		{
			Action<object> valueChanged = sender =>
			{
				SourceSelectionChangedHandler(sender, conflictsControl);
			};
			SetupComboBox(control, valueChanged, typeof(EnumContactsSourceTypes), (int)Settings.Instance.SourceType, createComboItem);
			valueChanged(control);
		}

		/// <summary>
		/// Re-selects the stored source and reapplies the conflict rules. Because the source is
		/// unchanged, an AskUser choice keeps its current conflict type.
		/// </summary>
		public void UpdateSourceControl<T>(T control, T conflictsControl)
		{
			SetupComboBox(control, selectionChangedAction: null, enumType: typeof(EnumContactsSourceTypes),
				defaultValue: (int)Settings.Instance.SourceType, createComboItem: null, isUpdate: true);
			SourceSelectionChangedHandler(control, conflictsControl);
		}

		public void UpdateConflictsControl<T>(T control)
		{
			SetupComboBox(control, selectionChangedAction: null, enumType: typeof(EnumConflictTypes),
				defaultValue: (int)Settings.Instance.ConflictType, createComboItem: null, isUpdate: true);
		}


		public void SetupFilterContactsByEmailCheckBox<T>(T control)
		{
			Action<object> changeValue = sender => Settings.Instance.FilterContactsByEmail = IsCheckBoxChecked(sender);
			SetupCheckBox(control, changeValue, Settings.Instance.FilterContactsByEmail);
		}

		public void SetupFilterContactsByPhoneCheckBox<T>(T control)
		{
			Action<object> changeValue = sender => Settings.Instance.FilterContactsByPhone = IsCheckBoxChecked(sender);
			SetupCheckBox(control, changeValue, Settings.Instance.FilterContactsByPhone);
		}

		/// <summary>
		/// Checks the radio button for the stored proxy type and enables the custom proxy group
		/// only for Custom. Each button's handler captures its own proxy type.
		/// </summary>
		internal void SetupProxyRadioButtons(Dictionary<System.Windows.Forms.RadioButton, EnumProxyType> dictionary, System.Windows.Forms.GroupBox groupCustomProxy)
		{
			Action<EnumProxyType> updateGroupCustomProxy = proxyType =>
			{
				groupCustomProxy.Enabled = proxyType == EnumProxyType.Custom;
			};

			updateGroupCustomProxy(Settings.Instance.ProxyType);

			foreach (var proxyTypeInfo in dictionary)
			{
				proxyTypeInfo.Key.Checked = proxyTypeInfo.Value == Settings.Instance.ProxyType;
				proxyTypeInfo.Key.CheckedChanged += delegate (object s, EventArgs e)
				{
					System.Windows.Forms.RadioButton control = s as System.Windows.Forms.RadioButton;
					// CheckedChanged fires on both the button being unchecked and the one being
					// checked. Only the newly checked button writes the setting, so each switch
					// writes it once.
					if (control != null && control.Checked)
					{
						Settings.Instance.ProxyType = proxyTypeInfo.Value;
						updateGroupCustomProxy(Settings.Instance.ProxyType);
					}
				};
			}
		}

		/// <summary>
		/// WPF counterpart of the method above. The Checked event fires only when a button becomes
		/// checked, and the IsChecked test repeats that condition.
		/// </summary>
		internal void SetupProxyRadioButtons(Dictionary<System.Windows.Controls.RadioButton, EnumProxyType> dictionary, System.Windows.Controls.GroupBox groupCustomProxy)
		{
			Action<EnumProxyType> updateGroupCustomProxy = proxyType =>
			{
				groupCustomProxy.IsEnabled = proxyType == EnumProxyType.Custom;
			};

			updateGroupCustomProxy(Settings.Instance.ProxyType);

			foreach (var proxyTypeInfo in dictionary)
			{
				proxyTypeInfo.Key.IsChecked = proxyTypeInfo.Value == Settings.Instance.ProxyType;
				proxyTypeInfo.Key.Checked += delegate (object s, RoutedEventArgs e)
				{
					System.Windows.Controls.RadioButton control = s as System.Windows.Controls.RadioButton;
					if (control != null)
					{
						// A null IsChecked counts as unchecked, so nothing is written in that
						// case.
						if (control.IsChecked.GetValueOrDefault())
						{
							Settings.Instance.ProxyType = proxyTypeInfo.Value;
							updateGroupCustomProxy(Settings.Instance.ProxyType);
						}
					}
				};
			}
		}

		/// <summary>
		/// Stores the proxy authentication flag whenever the checkbox changes.
		/// </summary>
		public void SetupProxyAuthCheckBox<T>(T control)
		{
			Action<object> changeValue = sender => Settings.Instance.UseProxyAuth = IsCheckBoxChecked(sender);
			SetupCheckBox(control, changeValue, Settings.Instance.UseProxyAuth);
		}

		public void SetupProxyAddressTextBox<T>(T control)
		{
		}

		#endregion
	}
}
