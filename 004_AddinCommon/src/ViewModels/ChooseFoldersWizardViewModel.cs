/*
 * Pairs an Outlook calendar folder chosen in step 1 with a Google calendar of the current account
 * chosen in step 2, and stores the pair as a sync relation in the settings database. AddRelation
 * first creates whichever side exists only as a name, picks a merge direction from the read-only
 * flags, then passes the pair to AddNewRelation. AddNewRelation rejects duplicates, inserts the
 * relation and runs the callback. Google calendars are reloaded on a BackgroundWorker that waits
 * for an external sync agent process, then updates the account's existing relations and rebinds
 * the list. New Google calendars are created through SyncManager with a completion callback that
 * finds the new record by name and account id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

using Addin.Common.Communication;
using Addin.Common.Configuration;
using Addin.Common.Core;

using Outlook = Microsoft.Office.Interop.Outlook;
using RalneLia.Communication;

using SqliteProcessing.DbObjects;

using Shared.Constants;
using Shared.Core;
using Shared.Extensions;

namespace Addin.Common.ViewModels
{
	public class ChooseFoldersWizardViewModel : ChooseFoldersWizardBaseViewModel
	{
		#region Protected methods
		protected override string Step1LabelText
		{
			get { return Shared.Extensions.StringExtensions.Translate("please-select-outlook-calendar", null); }
		}

		protected override string Step2LabelText
		{
			get { return Shared.Extensions.StringExtensions.Translate("please-select-google-calendar", null); }
		}
		#endregion
		#region Private methods
		/// <summary>
		/// Обрабатывает создание нового соотношения и передачу на обработку
		/// </summary>
		private void AddNewRelation(GoogleCalendar googleCalendar, OutlookCalendar outlookCalendar, CalendarSyncSource syncSource, GoogleAccount account, bool closeWizard = false)
		{
			// A pair counts as a duplicate when both calendar DbIds match a stored relation; the
			// error is shown and nothing is inserted.
			if (Settings.Instance.GetGoogleOutlookCalendarsRelations().Any(x =>
				x.GoogleCalendarId == googleCalendar.DbId && x.OutlookCalendarId == outlookCalendar.DbId))
			{
				ShowError(StringExtensions.Translate("relation already exists"));
			}
			else
			{
				var googleOutlookCalendarRelation = new GoogleOutlookCalendarRelation
				                                    	{
				                                    		GoogleCalendarId = googleCalendar.DbId,
				                                    		IsEnabled = true,
				                                    		MergeDirection = syncSource,
				                                    		OutlookCalendarId = outlookCalendar.DbId
				                                    	};

				Settings.Instance.InsertIntoDB(googleOutlookCalendarRelation);

				// The callback runs only after a successful insert, never for a duplicate.
				if (_callBackAction != null)
				{
					_callBackAction();
				}
			}

			// The window closes even after the duplicate error; only the delayed path in
			// AddRelation passes true.
			if (closeWizard)
			{
				_parentWindow.Close();
			}
		}

		/// <summary>
		/// Обрабатывает добавление связи между выбранными календарями
		/// </summary>
		protected override void AddRelation()
		{
			//ВЫПОЛНЯЕТСЯ, ЕСЛИ В ОБОИХ СПИСКАХ ВЫДЕЛЕНЫ ЭЛЕМЕНТЫ
			if (!(Step1Item == null || Step2Item == null))
			{
				// Step 2 holds the Google side and step 1 the Outlook side; nothing happens unless
				// both are selected.
				var googleCalendar = (GoogleCalendar)Step2Item;

				//ЕСЛИ ПАПКА OUTLOOK ЕЩЕ НЕ СОЗДАНА, СОЗДАЕМ ЕЕ
				if (string.IsNullOrEmpty(Step1Item.FolderId))
				{
					// An Outlook item with no FolderId has only a typed name; the folder is
					// created with a null parent, and on success the item takes its id and becomes
					// writable.
					var newFolder = RalneLia.Factories.Outlook.OutlookFactory.CreateCalendarFolder(null, Step1Item.FolderName);

					if (newFolder != null)
					{
						Step1Item.IsReadOnly = false;
						Step1Item.Name = Step1Item.FolderName;
						Step1Item.FolderId = newFolder.FolderId;
					}
				}

				// The returned stored record supplies the DbId and read-only flag used below.
				var outlookCalendar = (OutlookCalendar)Settings.Instance.UpdateOrCreateOutlookCalendarFolder(Step1Item);

				// Both sides writable keeps BiDirectional and both read-only gives None; otherwise
				// the direction depends on which one side is read-only.
				var syncSource = CalendarSyncSource.BiDirectional;

				//ОПРЕДЕЛЯЕМ КАЛЕНДАРЬ НА ТОЛЬКО ДЛЯ ЧТЕНИЯ ИЛИ НА ЧТЕНИЕ-ЗАПИСЬ
				//В ЗАВИСИМОСТИ ОТ ЭТОГО УКАЗЫВАЕМ СИНХРОНИЗАЦИЮ В ОДНУ ИЛИ В ДВЕ СТОРОНЫ
				if (googleCalendar.IsReadonly && outlookCalendar.IsReadonly)
					syncSource = CalendarSyncSource.None;
				else if (googleCalendar.IsReadonly)
					syncSource = CalendarSyncSource.OutlookToGoogle;
				else if (outlookCalendar.IsReadonly)
					syncSource = CalendarSyncSource.GoogleToOutlook;

				var account = _currentAccount;

				//ЕСЛИ КАЛЕНДАРЬ GOOGLE ЕЩЕ НЕ СОЗДАН, СОЗДАЕМ ЕГО И ДОБАВЛЯЕМ СВЯЗЬ ПОСЛЕ СОЗДАНИЯ
				if (string.IsNullOrEmpty(Step2Item.GoogleCalendarIdString))
				{
					// A Google item with no id string has not been created yet, so its name is
					// kept to find the record once creation completes.
					string newGoogleCalendarName = (string)Step2Item.Name;

					// If no calendar with that name and account id is found, no relation is added
					// and the wizard stays open. Otherwise AddNewRelation is marshalled onto the
					// window's thread and closes the wizard.
					Action onCreateCalendar = () =>
					{
						var createdCalendar =
							Settings.Instance.GetAllFromDB<GoogleCalendar>().FirstOrDefault(
								x => x.Name == newGoogleCalendarName && x.GoogleAccountId == _currentAccount.DbId);

						if (createdCalendar != null)
						{
							googleCalendar = createdCalendar;
							_parentWindow.Dispatcher.Invoke(new Action(() => AddNewRelation(googleCalendar, outlookCalendar, syncSource, account, true)));
						}
					};

					SyncManager.Instance.CreateGoogleCalendar(account, newGoogleCalendarName, onCreateCalendar, false);
					// Returning here means the relation is added only from the callback, once the
					// new calendar has a DbId.
					return;
				}

				AddNewRelation(googleCalendar, outlookCalendar, syncSource, account);
			}
		}

		protected override void RefreshStep2Collection()
		{
			// The selection is cleared before the list is reloaded.
			Step2Item = null;
			RefreshGoogleCalendars();
		}

		private void RefreshGoogleCalendars()
		{
			// Without a refresh token the account must be re-authorized; the user may open the
			// accounts dialog, but either way this refresh stops without reloading the list.
			if (string.IsNullOrEmpty(_currentAccount.RefreshToken))
			{
				var dialog = new DialogsWPF.YesNoDialog(StringExtensions.Translate("Google accounts management"), string.Format(StringExtensions.Translate("calendars reauthorize google account"), _currentAccount.UserName));
				dialog.ShowDontShowAgainCheckbox(false);
				if(dialog.ShowDialog() == true)
				{
					var googleAccountsForm = new DialogsWPF.GoogleAccountsDialog(false);
					googleAccountsForm.TryShow();
				}
				return;
			}

			// Runs on the worker thread, launches the agent for the account's user name and blocks
			// until its completion callback fires, then returns that account's calendars.
			Func<GoogleAccount, List<GoogleCalendar>> RequestGoogleCalendars = lGoogleAccount =>
												  {
													  var lSyncObject = new Object();
													  var lCalendars = new List<GoogleCalendar>();
													  var lDone = false;

													  Action processResult = () =>
													  {
														  lock (lSyncObject)
														  {
															  // The database is read only after the agent
															  // finishes, so the list includes whatever the agent
															  // stored.
															  lCalendars.AddRange(Settings.Instance.GetAllFromDB<GoogleCalendar>().Where(x => x.GoogleAccountId == lGoogleAccount.DbId));
															  lDone = true;
															  System.Threading.Monitor.Pulse(lSyncObject);
														  }
													  };

													  SyncAgentLauncher.RunProcess("get-google-calendars", new Dictionary<string, string>()
                                                                                          {
                                                                                              {"--google-account", lGoogleAccount.UserName}
                                                                                          }, () => processResult(), false, false);

													  lock (lSyncObject)
													  {
														  // Blocks this background thread until processResult
														  // pulses lSyncObject after the sync agent process
														  // finishes. A result that arrives before this Wait is
														  // entered is seen through lDone, so no wait is needed.
														  while (!lDone)
															  System.Threading.Monitor.Wait(lSyncObject);
													  }

													  return lCalendars;
												  };

			// DoWork runs off the UI thread, and RunWorkerCompleted hands the list to
			// processGoogleCalendars.
			var backgroundWorker = new System.ComponentModel.BackgroundWorker { WorkerReportsProgress = true };
			backgroundWorker.DoWork += (o, args) =>
										   {
											   var aBackgroundWorker = o as System.ComponentModel.BackgroundWorker;
											   args.Result = RequestGoogleCalendars(args.Argument as GoogleAccount);

											   aBackgroundWorker.ReportProgress(100);
										   };
			Action<List<GoogleCalendar>> processGoogleCalendars = lCalendars =>
																	  {
																		  // An empty result leaves the list and relations
																		  // untouched.
																		  if (lCalendars.Count == 0)
																		  {
																			  return;
																		  }

																		  // Loads the account's stored Google calendars once,
																		  // for lookup by DbId in the loop below.
																		  var googleRelatedCalendars =
																			  Settings.Instance.GetGoogleCalendars().Where(
																				  x => x.GoogleAccountId == _currentAccount.DbId).ToList();

                var tempColl = Settings.Instance.GetGoogleOutlookCalendarsRelations()
               .Where(x => x.GoogleCalendar.GoogleAccount.DbId == _currentAccount.DbId);
																		  
                foreach (var calendarRelation in tempColl)
                 {
                        var calendar =
																				  googleRelatedCalendars.FirstOrDefault(
																					  x => x.DbId == calendarRelation.GoogleCalendar.DbId);
                        // Despite its name, this holds the entry from
                        // OutlookInfo.Instance.Calendars whose OutlookCalendarIdString matches the
                        // relation's Outlook calendar.
                        var googleCalendar =
																				  OutlookInfo.Instance.Calendars.FirstOrDefault(
																					  x => x.OutlookCalendarIdString == calendarRelation.OutlookCalendar.OutlookCalendarIdString);
																		  // The relation's Google id is set again from the
																		  // stored record found by DbId when that record is
																		  // not equal to the relation's own calendar object.
																		  if (calendar != null && !calendarRelation.GoogleCalendar.Equals(calendar))
																		  {
																			  calendarRelation.GoogleCalendarId = calendar.DbId;
																		  }
																		  if (googleCalendar != null)
																		  {
																			  // The relation's Outlook calendar is updated from
																			  // the current Outlook entry when one matches.
																			  calendarRelation.OutlookCalendar.Update(googleCalendar);
																		  }
																	  }

																		  // The list is rebuilt and the bound properties
																		  // notified so the view reflects the refreshed
																		  // calendars.
																		  RefreshItemsList();
																		  UpdateReadOnlyItemsNames();
																		  NotifyProperty("ListViewItems");
																		  NotifyProperty("IsOkBtnEnabled");
																	  };

			backgroundWorker.RunWorkerCompleted += (o, args) => Utility.DoSafe(() => processGoogleCalendars(args.Result as List<GoogleCalendar>));

			// The current account arrives in DoWork as args.Argument.
			backgroundWorker.RunWorkerAsync(_currentAccount);
		}

		#endregion

		#region Public methods
		/// <summary>
		/// Инициализирует новую вьюмодель.
		/// </summary>
		public ChooseFoldersWizardViewModel(Window parentWindow, GoogleAccount currentAccount, short wizardStep = 1, Action callBackAction = null) : base(parentWindow, currentAccount, wizardStep, callBackAction)
		{
			// UpdateReadOnlyItemsNames runs after Init has set up the wizard.
			Init(true, false, parentWindow, true, Outlook.OlItemType.olAppointmentItem);
			UpdateReadOnlyItemsNames();
		}
		#endregion

		#region Protected methods
		protected override string GetDialogTitle()
		{
			return StringExtensions.Translate("calendars-to-sync");
		}

		protected override IEnumerable<object> GetStep2GoogleCollections()
		{
			// When the account has no stored calendars and auto-refresh is required, a background
			// refresh starts. The empty sequence is returned now, and the list is filled when the
			// worker completes.
			var googleCalendars = Settings.Instance.GetGoogleCalendars().Where(x => x.GoogleAccountId == _currentAccount.DbId).Select<GoogleCalendar, object>(x => x);

			if (AutoRefreshStep2CollectionRequired)
			{
				if (googleCalendars == null || googleCalendars.Count() <= 0)
				{
					RefreshStep2Collection();
				}
			}

			return googleCalendars;
		}

		protected override OutlookFolderInfo CreateStep1NewItem()
		{
			var newCalendarName = AskForNewName(StringExtensions.Translate("new outlook calendar"), StringExtensions.Translate("Enter Outlook calendar name"));

			// A blank or cancelled name returns null and creates nothing.
			if (string.IsNullOrWhiteSpace(newCalendarName))
				return null;

			// The parent folder id is read from the selected folder view model through SafeGet.
			var newOutlookCalendar = RalneLia.Factories.Outlook.OutlookFactory.CreateCalendarFolder(SelectedFolderViewModel
			                                                                                             	.SafeGet(x => x.Folder).SafeGet(x => x.FolderId),
			                                                                                             newCalendarName);

			if (newOutlookCalendar != null)
			{
				Settings.Instance.UpdateOrCreateOutlookCalendarFolder(newOutlookCalendar);
			}
			else
			{
				// On failure an error naming the folder is shown and null is returned.
				DialogsWPF.ErrorDialog.ShowError(string.Format("{0} \"{1}\"", StringExtensions.Translate("сant create folder"), newCalendarName));
			}

			return newOutlookCalendar;
		}

		protected override void CreateStep2NewItemAsync(Action<object> callback)
		{
			var newCalendarName = AskForNewName(StringExtensions.Translate("new google calendar"),StringExtensions.Translate("Enter Google calendar name"));

			// A blank name returns without ever invoking the callback.
			if (string.IsNullOrWhiteSpace(newCalendarName))
				return;

			Action onCreateCalendars = () =>
					  {
							var googleCalendar =
								Settings.Instance.GetAllFromDB<GoogleCalendar>().FirstOrDefault(
									x => x.Name == newCalendarName && x.GoogleAccountId == _currentAccount.DbId);

					  // The callback fires only if a calendar with that name and account id is
					  // found after creation.
					  if (googleCalendar != null)
					  {
						  callback(googleCalendar);
					  }
				  };

			SyncManager.Instance.CreateGoogleCalendar(_currentAccount, newCalendarName, onCreateCalendars, false);
		}

		protected override bool IsGoogleItemEquals(object googleCollectionInfo)
		{
			// The argument is read through dynamic, so any object exposing GoogleCalendarIdString
			// can be compared; one without it throws at run time.
			return Step2Item.GoogleCalendarIdString == ((dynamic)googleCollectionInfo).GoogleCalendarIdString;
		}
		#endregion
	}
}
