using Addin.Common.Managers;
using Microsoft.Office.Core;
using Outlook = Microsoft.Office.Interop.Outlook;
using Shared.Constants;
using Shared.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using InstallHelpers;

namespace Addin.Common.Configuration
{
    /// <summary>
    /// The add-in's own menu on Outlook 2003's menu bar (tags ol4gmMenu*), the toolbar placement that
    /// is loaded from and saved to the settings, and the removal of both when the explorer closes.
    /// The menu repeats the toolbar's commands and adds the schedule, the contacts source and conflict
    /// choices, and the backup, restore and repair tools; the translation (UpdateMsoCommandItemsText)
    /// and licence code (VerifyLicence, UpdateMsoCommandItems) address its items by these tags.
    /// </summary>
    public partial class MenuToolBar
    {
        /// <summary>Tag of the add-in's own top-level menu; its caption is the product name and is not translated.</summary>
        private const string Ol4GmMenuGeneralTag = "ol4gmMenuGeneral";

        private Outlook.Explorer molClosingExplorer;

        /// <summary>
        /// Builds the RalneLia menu on the active explorer's menu bar. Every button is registered in
        /// mMsoCommandButtons under its tag, first-level popups in mMsoPopupGroups and the popups below
        /// them in mMsoPopupSubGroups, as the toolbar code does. A failure is logged and leaves the menu
        /// as far as it got.
        /// </summary>
        private void addMenuOl4GmItems()
        {
            if (molApplication == null)
            {
                return;
            }

            string ExIdDescr = "Add RalneLia Menu: ";
            try
            {
                CommandBar lMenuBar = molApplication.ActiveExplorer().CommandBars.ActiveMenuBar;
                if (lMenuBar == null)
                {
                    InstallLogger.Log(string.Format("{0}Active Explorer menu bar is NULL", ExIdDescr), true);
                    return;
                }

                mlOl4GmMenuGeneral = addMenuPopup(lMenuBar.Controls, Ol4GmMenuGeneralTag, "RalneLia", mMsoPopupGroups);

                CommandBarControls lMenu = mlOl4GmMenuGeneral.Controls;
                addCommandBarButtonItem(MenuAndToolbar.SyncNow, lMenu, "ol4gmMenuGeneralSyncNow");
                addCommandBarButtonItem(MenuAndToolbar.Accounts, lMenu, "ol4gmMenuAccounts");

                // Contacts, Calendars and Tasks: the rules dialog and the "sync on schedule" box each
                CommandBarPopup lPopup = addMenuPopup(lMenu, "ol4gmMenuContactsMenu", "Contacts".Translate(), mMsoPopupGroups);
                lPopup.BeginGroup = true;
                addCommandBarButtonItem(MenuAndToolbar.ContactsMenuSettings, lPopup.Controls, "ol4gmMenuContactsMenuSettings");
                addCommandBarButtonItem(MenuAndToolbar.ContactsMenuEnable, lPopup.Controls, "ol4gmMenuContactsMenuEnable");

                lPopup = addMenuPopup(lMenu, "ol4gmMenuCalendarsMenu", "Calendars".Translate(), mMsoPopupGroups);
                addCommandBarButtonItem(MenuAndToolbar.CalendarsMenuSettings, lPopup.Controls, "ol4gmMenuCalendarsMenuSettings");
                addCommandBarButtonItem(MenuAndToolbar.CalendarsMenuEnable, lPopup.Controls, "ol4gmMenuCalendarsMenuEnable");

                lPopup = addMenuPopup(lMenu, "ol4gmMenuTasksMenu", "Tasks".Translate("Tasks"), mMsoPopupGroups);
                addCommandBarButtonItem(MenuAndToolbar.TasksMenuSettings, lPopup.Controls, "ol4gmMenuTasksMenuSettings");
                addCommandBarButtonItem(MenuAndToolbar.TasksMenuEnable, lPopup.Controls, "ol4gmMenuTasksMenuEnable");

                // Schedule: sync on start, sync while running, and the interval choices (one per
                // EnumSchedulePeriod msoTag; Daily shares EveryDay's tag, so each tag is made once)
                lPopup = addMenuPopup(lMenu, "ol4gmMenuSchedule", "Sync Schedule".Translate(), mMsoPopupGroups);
                lPopup.BeginGroup = true;
                addMenuCheckItem(lPopup.Controls, "ol4gmMenuSyncWithStart", "Sync when Outlook starts".Translate(), SyncScheduleItemClick);
                addMenuCheckItem(lPopup.Controls, "ol4gmMenuSyncPeriodicaly", "Sync when Outlook is running".Translate(), SyncScheduleItemClick);
                CommandBarPopup lIntervals = addMenuPopup(lPopup.Controls, "ol4gmMenuIntervals", "Sync Schedule Intervals".Translate(), mMsoPopupSubGroups);
                foreach (string sTag in EnumUtlity.GetAllMsoTags(typeof(EnumSchedulePeriod)).Distinct())
                {
                    addMenuCheckItem(lIntervals.Controls, sTag, GetDescriptionFromTag<EnumSchedulePeriod>(sTag), SyncScheduleItemClick);
                }

                // Contacts source and conflict resolution, each a radio group
                CommandBarPopup lSource = addMenuPopup(lMenu, "ol4gmMenuSource", "Sync Source".Translate(), mMsoPopupGroups);
                addMenuCheckItem(lSource.Controls, "ol4gmMenuGmailOnly", "Google only".Translate(), SyncSourceItemClick);
                addMenuCheckItem(lSource.Controls, "ol4gmMenuOutlookOnly", "Outlook only".Translate(), SyncSourceItemClick);
                addMenuCheckItem(lSource.Controls, "ol4gmMenuBothGmailOutlook", "Both Google and Outlook".Translate(), SyncSourceItemClick);

                CommandBarPopup lConflicts = addMenuPopup(lMenu, "ol4gmMenuConflicts", "Conflict Resolution".Translate(), mMsoPopupGroups);
                addMenuCheckItem(lConflicts.Controls, "ol4gmMenuReplaceOutlook", "Google data always wins".Translate(), SyncConflictsItemClick);
                addMenuCheckItem(lConflicts.Controls, "ol4gmMenuLeaveOutlook", "My data always wins".Translate(), SyncConflictsItemClick);
                addMenuCheckItem(lConflicts.Controls, "ol4gmMenuRecentlyUpdated", "Newest always wins".Translate(), SyncConflictsItemClick);

                checkSourceConflictItems();
                UpdateSourceConflictControls();

                // Tools: export (backup), import (restore) and repairs, per kind of item
                CommandBarPopup lTools = addMenuPopup(lMenu, "ol4gmMenuTools", "tools".Translate(), mMsoPopupGroups);
                lTools.TooltipText = "tools-screentip".Translate();
                lPopup = addMenuPopup(lTools.Controls, "ol4gmMenuBackupContacts", "Contacts".Translate(), mMsoPopupSubGroups);
                addCommandBarButtonItem(MenuAndToolbar.Export, lPopup.Controls, "ol4gmMenuExport");
                addCommandBarButtonItem(MenuAndToolbar.Import, lPopup.Controls, "ol4gmMenuImport");
                addCommandBarButtonItem(MenuAndToolbar.FileAs, lPopup.Controls, "ol4gmMenuFileAs");
                addCommandBarButtonItem(MenuAndToolbar.FixBirthday, lPopup.Controls, "ol4gmMenuFixBirthday");

                lPopup = addMenuPopup(lTools.Controls, "ol4gmMenuBackupCakendars", "Calendars".Translate(), mMsoPopupSubGroups);
                addCommandBarButtonItem(MenuAndToolbar.CalendarExport, lPopup.Controls, "ol4gmMenuCalendarExport");
                addCommandBarButtonItem(MenuAndToolbar.CalendarImport, lPopup.Controls, "ol4gmMenuCalendarImport");
                addCommandBarButtonItem(MenuAndToolbar.CalendarFixShiftedAppointments, lPopup.Controls, "ol4gmMenuCalendarFixShiftedAppointments");

                lPopup = addMenuPopup(lTools.Controls, "ol4gmMenuBackupTasks", "Tasks".Translate("Tasks"), mMsoPopupSubGroups);
                addCommandBarButtonItem(MenuAndToolbar.TaskExport, lPopup.Controls, "ol4gmMenuTasksExport");
                addCommandBarButtonItem(MenuAndToolbar.TaskImport, lPopup.Controls, "ol4gmMenuTasksImport");

                addCommandBarButtonItem(MenuAndToolbar.Other, lMenu, "ol4gmMenuOtherSettings");

                // Help
                lPopup = addMenuPopup(lMenu, "ol4gmMenuHelp", "help".Translate(), mMsoPopupGroups);
                lPopup.BeginGroup = true;
                addCommandBarButtonItem(MenuAndToolbar.EventLog, lPopup.Controls, "ol4gmMenuHelpEventLog");
                addCommandBarButtonItem(MenuAndToolbar.Activate, lPopup.Controls, "ol4gmMenuHelpActivate");
                addCommandBarButtonItem(MenuAndToolbar.Online, lPopup.Controls, "ol4gmMenuHelpOnline");
                addCommandBarButtonItem(MenuAndToolbar.FAQ, lPopup.Controls, "ol4gmMenuHelpFAQ");
                addCommandBarButtonItem(MenuAndToolbar.SendFeedback, lPopup.Controls, "ol4gmMenuHelpFeedback");
                addCommandBarButtonItem(MenuAndToolbar.RequestTrial, lPopup.Controls, "ol4gmMenuHelpRequestTrial");
                addCommandBarButtonItem(MenuAndToolbar.LcnsFull, lPopup.Controls, "ol4gmMenuHelpLcnsDetails");
                addCommandBarButtonItem(MenuAndToolbar.RequestCoupon, lPopup.Controls, "ol4gmMenuHelpRequestCoupon");
                addCommandBarButtonItem(MenuAndToolbar.About, lPopup.Controls, "ol4gmMenuHelpAbout");
                addCommandBarButtonItem(MenuAndToolbar.AboutCompany, lPopup.Controls, "ol4gmMenuHelpAboutCompany");
            }
            catch (Exception exAdd)
            {
                InstallLogger.Log(string.Format("{2}" + "\n"
                                            + "{0}" + "\n" + "{1}",
                                    exAdd.Message, exAdd.StackTrace, ExIdDescr), true);
            }
        }

        /// <summary>Adds a temporary popup with the given tag and caption and registers it in lGroups.</summary>
        private CommandBarPopup addMenuPopup(CommandBarControls lControls, string sTag, string sCaption,
            Dictionary<string, OfficeCommandBarControl> lGroups)
        {
            CommandBarPopup lPopup = (CommandBarPopup)lControls.Add(
                                        MsoControlType.msoControlPopup,
                                        Type.Missing, sTag, Type.Missing, true);
            lPopup.Caption = sCaption;
            lPopup.Tag = sTag;
            lPopup.Enabled = true;
            lPopup.Visible = true;

            lGroups[sTag] = new OfficeCommandBarControl(lPopup);
            return lPopup;
        }

        /// <summary>
        /// Adds a menu item that shows a setting: it starts unchecked (face 7621, as CheckMsoButton
        /// uses) and runs the given handler on Click. It is registered in mMsoCommandButtons.
        /// </summary>
        private CommandBarButton addMenuCheckItem(CommandBarControls lControls, string sTag, string sCaption,
            _CommandBarButtonEvents_ClickEventHandler lClick)
        {
            CommandBarButton lButton = (CommandBarButton)lControls.Add(
                                            MsoControlType.msoControlButton,
                                            Type.Missing, Type.Missing, Type.Missing, true);
            lButton.Caption = sCaption;
            lButton.Tag = sTag;
            lButton.Enabled = true;
            lButton.Visible = true;
            lButton.FaceId = 7621;
            lButton.State = MsoButtonState.msoButtonUp;
            lButton.Click += lClick;

            mMsoCommandButtons.Add(sTag, new OfficeCommandBarControl(lButton));
            return lButton;
        }

        /// <summary>Checks the source and conflict items that match the saved settings.</summary>
        private void checkSourceConflictItems()
        {
            switch (Settings.Instance.SourceType)
            {
                case EnumContactsSourceTypes.GmailOnly:
                    CheckMsoButton("ol4gmMenuGmailOnly", true);
                    break;
                case EnumContactsSourceTypes.OutlookOnly:
                    CheckMsoButton("ol4gmMenuOutlookOnly", true);
                    break;
                case EnumContactsSourceTypes.Both:
                    CheckMsoButton("ol4gmMenuBothGmailOutlook", true);
                    break;
            }

            switch (Settings.Instance.ConflictType)
            {
                case EnumConflictTypes.ReplaceOutlook:
                    CheckMsoButton("ol4gmMenuReplaceOutlook", true);
                    break;
                case EnumConflictTypes.LeaveOutlook:
                    CheckMsoButton("ol4gmMenuLeaveOutlook", true);
                    break;
                case EnumConflictTypes.RecentlyUpdated:
                    CheckMsoButton("ol4gmMenuRecentlyUpdated", true);
                    break;
            }
        }

        /// <summary>
        /// Places the toolbar as the settings saved it (olCommandBars_OnUpdate saves it), then listens
        /// for the command bars' OnUpdate, which saves a changed placement, and for the explorer's
        /// Close, which removes the menu and toolbar. A row index below 0 means none was saved; top and
        /// left apply to a floating toolbar only.
        /// </summary>
        private void loadOl4GmCommandBarSettings()
        {
            if (mol4GmToolBar == null || molCommandBars == null)
            {
                return;
            }

            try
            {
                mol4GmToolBar.Position = (MsoBarPosition)Settings.Instance.ToolBarPosition;
                if (Settings.Instance.ToolBarRowIndex >= 0)
                {
                    mol4GmToolBar.RowIndex = (int)Settings.Instance.ToolBarRowIndex;
                }
                if (mol4GmToolBar.Position == MsoBarPosition.msoBarFloating)
                {
                    mol4GmToolBar.Top = (int)Settings.Instance.ToolBarTop;
                    mol4GmToolBar.Left = (int)Settings.Instance.ToolBarLeft;
                }
                mol4GmToolBar.Visible = Settings.Instance.ToolBarIsVisible;
            }
            catch (Exception exLoad)
            {
                InstallLogger.Log(string.Format("Load RalneLia toolbar settings failed:" + "\n"
                                            + "{0}" + "\n" + "{1}",
                                    exLoad.Message, exLoad.StackTrace), true);
            }

            molCommandBars.OnUpdate += olCommandBars_OnUpdate;
            if (molExplorer != null)
            {
                molClosingExplorer = molExplorer;
                ((Outlook.ExplorerEvents_10_Event)molClosingExplorer).Close += olExplorer_Close;
            }
        }

        /// <summary>
        /// Saves the toolbar's placement, stops listening to the command bars and the explorer, and
        /// deletes the toolbar, the RalneLia menu and the Tools menu group. Each step that fails is
        /// logged and the others still run. sCaller names who asked, for the log.
        /// </summary>
        public void RemoveOwnMenuAndToolbar(string sCaller)
        {
            InstallLogger.LogExtended(string.Format("MenuToolBar: removing own menu and toolbar ({0}) ...", sCaller));

            saveOl4GmCommandBarSettings();

            try
            {
                if (molCommandBars != null)
                {
                    molCommandBars.OnUpdate -= olCommandBars_OnUpdate;
                }
                if (molClosingExplorer != null)
                {
                    ((Outlook.ExplorerEvents_10_Event)molClosingExplorer).Close -= olExplorer_Close;
                    molClosingExplorer = null;
                }
            }
            catch (Exception exEvents)
            {
                InstallLogger.Log(string.Format("Remove RalneLia event handlers failed:" + "\n"
                                            + "{0}" + "\n" + "{1}",
                                    exEvents.Message, exEvents.StackTrace), true);
            }

            Action<string, Action> remove = (sWhat, lDelete) =>
            {
                try
                {
                    lDelete();
                }
                catch (Exception exDelete)
                {
                    InstallLogger.Log(string.Format("Remove RalneLia {2} failed:" + "\n"
                                                + "{0}" + "\n" + "{1}",
                                        exDelete.Message, exDelete.StackTrace, sWhat), true);
                }
            };

            remove("toolbar", () => { if (mol4GmToolBar != null) mol4GmToolBar.Delete(); });
            remove("menu", () => { if (mlOl4GmMenuGeneral != null) mlOl4GmMenuGeneral.Delete(); });
            remove("Tools menu group", () =>
            {
                if (mMsoPopupGroups.ContainsKey("ol4gmMenuToolsGeneral")
                    && mMsoPopupGroups["ol4gmMenuToolsGeneral"].mCommandBarPopup != null)
                {
                    mMsoPopupGroups["ol4gmMenuToolsGeneral"].mCommandBarPopup.Delete();
                }
            });

            mol4GmToolBar = null;
            mlOl4GmMenuGeneral = null;
            molCommandBars = null;
            molExplorer = null;
            mMsoCommandButtons.Clear();
            mMsoPopupSubGroups.Clear();
            mMsoPopupGroups.Clear();

            InstallLogger.LogExtended("MenuToolBar: own menu and toolbar removed.");
        }
    }
}
