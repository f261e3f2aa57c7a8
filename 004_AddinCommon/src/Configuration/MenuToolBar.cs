/*
 * Builds and maintains an Office CommandBar interface inside Outlook: an entry under the existing
 * Tools menu, a separate top toolbar with popups, and the state of their check-style buttons. The
 * constructor loads the UI language, creates the controls, and registers every created button or
 * popup under its Tag string in one of the dictionaries, which later updates use to find it again.
 * UpdateMsoCommandItems re-reads Settings to refresh check marks, enabled and visible states,
 * license-dependent controls and translated captions. The click handlers write Settings first and
 * then adjust the same registered controls. Toolbar visibility and position are written back to
 * Settings only when they differ from the stored values.
 */
using Addin.Common.Core;
using Addin.Common.Managers;
using Addin.Common.Properties;
using Microsoft.Office.Core;
using Outlook = Microsoft.Office.Interop.Outlook;
using RalneLia.Communication;
using Shared;
using Shared.Constants;
using Shared.Extensions;
using Shared.Localizations;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using RalneLia.Factories.Outlook;
using InstallHelpers;
using Constants = Shared.Constants;

namespace Addin.Common.Configuration
{
    public partial class MenuToolBar
    {
        #region Members

        /// <summary>
        /// Outlook application handed to the constructor. When it is null, the constructor returns
        /// right after creating the dictionaries, and the menu and toolbar builders also return
        /// early, so no controls exist.
        /// </summary>
        private Microsoft.Office.Interop.Outlook.Application molApplication;
        /// <summary>
        /// Explorer whose CommandBars receive the toolbar. It is assigned from ActiveExplorer()
        /// while the toolbar is built, so it is whichever explorer was active at construction time.
        /// </summary>
        private Microsoft.Office.Interop.Outlook.Explorer molExplorer;
        /// <summary>
        /// CommandBars collection the toolbar was added to. It is assigned only after a non-null
        /// check, and saveOl4GmCommandBarSettings does nothing while it is still null.
        /// </summary>
        private CommandBars molCommandBars;
        /// <summary>
        /// The created toolbar. It is set only after every toolbar control has been added without
        /// an exception, so a failure partway leaves it null and turns the visibility and position
        /// save into a no-op.
        /// </summary>
        private CommandBar mol4GmToolBar;

        private CommandBarPopup mlOl4GmMenuGeneral;

        /// <summary>
        /// Popup controls keyed by their Tag string. Both the Tools menu builder and the toolbar
        /// builder fill it, and the enable, visibility, caption and translation helpers search it.
        /// </summary>
        private Dictionary<string, OfficeCommandBarControl> mMsoPopupGroups;
        private Dictionary<string, OfficeCommandBarControl> mMsoPopupSubGroups;
        /// <summary>
        /// Individual buttons keyed by Tag, filled only through addCommandBarButtonItem. Every
        /// check-state, picture and button lookup goes through this map; for a tag that was never
        /// registered, those helpers return without effect or report false.
        /// </summary>
        private Dictionary<string, OfficeCommandBarControl> mMsoCommandButtons;

        /// <summary>
        /// Language the captions were last translated into. UpdateMsoCommandItemsText compares it
        /// with Settings.Instance.Language and re-translates only when the two differ or when an
        /// initial pass is forced.
        /// </summary>
        private Constants.UILanguage mCurrentLanguage;

        private static object mSyncAccessLockObject = new object();
        #endregion Members

        #region Constructor

        /// <summary>
        /// Builds the whole UI in a fixed order and then aligns its state with Settings. If
        /// construction stops early, the instance still exists but holds no controls, and the
        /// tag-based helpers find nothing to change.
        /// </summary>
        public MenuToolBar(Microsoft.Office.Interop.Outlook.Application olApplication)
        {
            // Take its children Dynamic Menu from msoTags
            mMsoPopupGroups = new Dictionary<string, OfficeCommandBarControl>();
            // The maps are created before any early return, so the tag-based helpers can call
            // ContainsKey on them even when the application is null or Settings failed to load.
            mMsoPopupSubGroups = new Dictionary<string, OfficeCommandBarControl>();
            mMsoCommandButtons = new Dictionary<string, OfficeCommandBarControl>();

            InstallLogger.LogExtended("MenuToolBar: Menu and Toolbar initialization ...");

            molApplication = olApplication;
            // A null application ends construction here with only the empty maps; only an extended
            // log entry is written, not an error.
            if (molApplication == null)
            {
                InstallLogger.LogExtended("MenuToolBar: skipped with Outlook.Application empty object.");
                return;
            }

            // To setup Settings instance
            try
            {
                // The UI language is read from Settings and applied to TranslationManager before
                // any control is created, so the Translate() calls made while building captions
                // already use it. Storing it in mCurrentLanguage also means the later text pass
                // sees no language change.
                mCurrentLanguage = Settings.Instance.Language;
                TranslationManager.Instance.ChangeLanguage(mCurrentLanguage);

                // The log label is chosen by comparing the Outlook major version with 12; only the
                // message text differs between the two cases.
                InstallLogger.LogExtended(string.Format("ol4gm.{0}.MenuToolBar: Settings initialized.",
                    (OutlookFactory.MajorVersion < 12
                    ? "IDTExt" : "VSTO")));
            }
            catch (Exception exc)
            {
                // If Settings cannot be read, the failure is logged with message and stack trace,
                // and construction stops before any menu or toolbar is created, because the state
                // update at the end reads Settings throughout.
                InstallLogger.Log(string.Format(
                        "Create own Menu and Toolbar critical error: Failed to initialize Settings database!{2}{0}{2}{1}",
                        exc.Message, exc.StackTrace, System.Environment.NewLine), true);
                return;
            }

            // create own RalneLia Tools menu
            // Tools - RalneLia - 
            //        Synchronize Now
            addMenuToolsItems();
            // Each builder catches and logs its own exceptions, so one failing part does not stop
            // the next. The builders run in this order, and the state updates run last, after all
            // tags are registered.
            InstallLogger.LogExtended("MenuToolBar: Outlook menu Tools initialized.");

            // create own RalneLia Menu here with Groups
            addMenuOl4GmItems();
            InstallLogger.LogExtended("MenuToolBar: RalneLia Menu initialized.");

            // Add RalneLia toolbar
            addOl4GmToolbarItems();
            // The forced text pass is needed because mCurrentLanguage was just set equal to the
            // Settings language, so a plain call would see no change and leave the hard-coded
            // English captions in place. UpdateMsoCommandItems then applies check, enable and
            // license states to the registered controls.
            InstallLogger.LogExtended("MenuToolBar: RalneLia Toolbar initialized.");

            // That Text will be translated at first start after Install
            UpdateMsoCommandItemsText(true);
            // Common
            UpdateMsoCommandItems();

            InstallLogger.LogExtended("MenuToolBar: initialized successfully.");
        }

        #endregion Constructor

        #region functions

        /// <summary>
        /// Looks up a top-level popup on the active explorer's menu bar, matching either its
        /// CommandBar name or its control Id. The first match wins, and either criterion alone is
        /// enough; the Tools lookup passes "Tools" and 30007.
        /// </summary>
        private CommandBarPopup getHeadMenuItemByName(string sCaption, int nID)
        {
            CommandBarPopup retVal = null;
            if (molApplication == null)
            {
                return (retVal);
            }

            // To find need Head menu at View, Actions, Tools etc and merge there
            try
            {
                // ActiveExplorer() is queried here rather than using molExplorer, which is set
                // later by the toolbar builder. A null menu bar leaves the result null.
                CommandBar lMenu = molApplication.ActiveExplorer().CommandBars.ActiveMenuBar;
                if (retVal == null)
                {
                    if (lMenu != null)
                    {
                        foreach (var item in lMenu.Controls)
                        {
                            // Every menu-bar control is cast to CommandBarPopup. Any exception
                            // raised during the loop is caught below and logged with the requested
                            // caption, and the method returns null so the caller skips its menu.
                            CommandBarPopup lItem = (CommandBarPopup)item;
                            if (lItem.CommandBar.Name == sCaption || lItem.Id == nID)
                            {
                                retVal = (CommandBarPopup)item;
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception exMenu)
            {
                InstallLogger.Log(string.Format("Find Active Menu Item \"{2}\" failed:" + "\n"
                                            + "{0}" + "\n" + "{1}",
                                    exMenu.Message, exMenu.StackTrace, sCaption), true);
            }

            return (retVal);
        }

        /// <summary>
        /// Adds a popup group at the end of the Tools menu that holds one Sync Now button. If the
        /// Tools menu is not found, the method returns without logging; a COM failure while adding
        /// is logged and swallowed.
        /// </summary>
        private void addMenuToolsItems()
        {
            if (molApplication == null)
            {
                return;
            }

            // Add Group
            try
            {
                //get Tools menu of Outlook
                CommandBarPopup lMenuTools = getHeadMenuItemByName("Tools", 30007);
                if (lMenuTools == null)
                {
                    // Without a Tools menu, no group is created and nothing is registered; the
                    // rest of construction still continues.
                    return;
                }

                // Create Group
                CommandBarPopup lMenuGroup = (CommandBarPopup)lMenuTools.Controls.Add(
                                        MsoControlType.msoControlPopup,
                                        Type.Missing, "ol4gmMenuToolsGeneral", Type.Missing, true);

                // Customize the group
                lMenuGroup.Caption = "RalneLia";
                // The tag matches the literal key used when registering the group below.
                // Controls.Add was called with Temporary = true, so Office does not keep the
                // control after the session ends.
                lMenuGroup.Tag = "ol4gmMenuToolsGeneral";
                lMenuGroup.Enabled = true;
                lMenuGroup.Visible = true;
                lMenuGroup.BeginGroup = true; //Set to true to display a horizontal group separator above the control
                // The button is registered in mMsoCommandButtons under "ol4gmMenuToolsSyncNow",
                // which the text pass translates together with the toolbar's Sync Now button.
                addCommandBarButtonItem(MenuAndToolbar.SyncNow, lMenuGroup.Controls, "ol4gmMenuToolsSyncNow");

                // Only the group is guarded against a repeated key. The button registration inside
                // addCommandBarButtonItem uses Dictionary.Add, which throws on a repeated tag, and
                // that exception would land in the catch below.
                if (!mMsoPopupGroups.ContainsKey("ol4gmMenuToolsGeneral"))
                {
                    mMsoPopupGroups.Add("ol4gmMenuToolsGeneral", new OfficeCommandBarControl(lMenuGroup));
                }
            }
            catch (Exception exAdd)
            {
                InstallLogger.Log(string.Format("Add Menu Item failed:" + "\n"
                                            + "{0}" + "\n" + "{1}",
                                    exAdd.Message, exAdd.StackTrace), true);
            }

            return;
        }

        /// <summary>
        /// Creates the separate toolbar and fills it left to right: Sync Now and Accounts come
        /// first. Contacts, Calendars and Tasks each get an icon-only button followed by a popup
        /// with a settings item and a schedule check item. Other, Event Log, Activate and a Help
        /// popup follow. The toolbar is created hidden, and its saved settings are loaded only
        /// after every control exists.
        /// </summary>
        private void addOl4GmToolbarItems()
        {
            if (molApplication == null)
            {
                return;
            }

            // ExIdDescr records the current stage and is extended before each step, so the single
            // catch at the end can report where building stopped. For example, a failure while
            // adding the Help popup logs "Create and Stuff own Toolbar failed: Stuff Help Group: "
            // followed by the message and the stack trace.
            string ExId = "Create and Stuff own Toolbar failed: ";
            string ExIdDescr = ExId;

            // Add Group
            try
            {
                ExIdDescr = ExId + "Get ActiveExplorer CommandBars: ";
                molExplorer = molApplication.ActiveExplorer();
                // A null CommandBars collection is logged and ends building. molCommandBars then
                // stays null, which also keeps the settings save from running.
                CommandBars lCommandBars = molExplorer.CommandBars;

                if (lCommandBars == null)
                {
                    InstallLogger.Log(string.Format("{0}Active Explorer CommandBars is NULL", ExIdDescr), true);
                    return;
                }
                else
                {
                    molCommandBars = lCommandBars;
                }

                CommandBarPopup lMsoPopupGroup = null;
                // Create RalneLia toolbar
                ExIdDescr = ExId + "Create RalneLia toolbar";
                // Add(name, msoBarTop, MenuBar false, Temporary true) creates a non-menu bar
                // docked at the top, which Office discards when the session ends. It is created
                // hidden on the next line.
                CommandBar lToolBar = molCommandBars.Add("RalneLia", MsoBarPosition.msoBarTop, false, true);
                lToolBar.Visible = false;

                // ----------Synchronization----------
                //Create Sync Ctrl
                ExIdDescr = ExId + "Stuff Synchronization Group";
                // Each addCommandBarButtonItem call appends to the given Controls collection, so
                // the order of the calls is the on-screen order.
                addCommandBarButtonItem(MenuAndToolbar.SyncNow, lToolBar.Controls, "ol4gmToolBarSyncNow");

                // ----------Settings----------
                // Create Settings Ctrl
                ExIdDescr = ExId + "Stuff Settings Group: ";
                // Accounts sets BeginGroup, which draws a separator between Sync Now and the
                // settings part.
                addCommandBarButtonItem(MenuAndToolbar.Accounts, lToolBar.Controls, "ol4gmToolBarAccounts");
                addCommandBarButtonItem(MenuAndToolbar.Contacts, lToolBar.Controls, "ol4gmToolBarContacts");

                // Add second menu and section named Contacts there

                lMsoPopupGroup = (CommandBarPopup)lToolBar.Controls.Add(
                                            MsoControlType.msoControlPopup,
                                            Type.Missing, "ol4gmToolBarContactsMenu", Type.Missing, true);
                // Popup captions go through Translate() at creation. The Tasks popup passes a
                // fallback string, while Contacts and Calendars use the key as is. The text pass
                // later replaces these non-empty captions again.
                lMsoPopupGroup.Caption = "Contacts".Translate();
                lMsoPopupGroup.Tag = "ol4gmToolBarContactsMenu";
                lMsoPopupGroup.Enabled = true;
                lMsoPopupGroup.Visible = true;

                // Fill Contacts section datas
                addCommandBarButtonItem(MenuAndToolbar.ContactsMenuSettings, lMsoPopupGroup.Controls, "ol4gmToolBarContactsMenuSettings");
                addCommandBarButtonItem(MenuAndToolbar.ContactsMenuEnable, lMsoPopupGroup.Controls, "ol4gmToolBarContactsMenuEnable");

                // Popups are registered under their own Tag property, which was just set to the
                // string passed as Parameter to Controls.Add. Add throws on a repeated key, and
                // that would end building through the catch.
                mMsoPopupGroups.Add(lMsoPopupGroup.Tag, new OfficeCommandBarControl(lMsoPopupGroup));

                // Add second menu and section named Calendars there

                addCommandBarButtonItem(MenuAndToolbar.Calendars, lToolBar.Controls, "ol4gmToolBarCalendar");

                lMsoPopupGroup = (CommandBarPopup)lToolBar.Controls.Add(
                                            MsoControlType.msoControlPopup,
                                            Type.Missing, "ol4gmToolBarCalendarsMenu", Type.Missing, true);
                lMsoPopupGroup.Caption = "Calendars".Translate();
                lMsoPopupGroup.Tag = "ol4gmToolBarCalendarsMenu";
                lMsoPopupGroup.Enabled = true;
                lMsoPopupGroup.Visible = true;

                // Fill Calendars section datas
                addCommandBarButtonItem(MenuAndToolbar.CalendarsMenuSettings, lMsoPopupGroup.Controls, "ol4gmToolBarCalendarsMenuSettings");
                addCommandBarButtonItem(MenuAndToolbar.CalendarsMenuEnable, lMsoPopupGroup.Controls, "ol4gmToolBarCalendarsMenuEnable");

                mMsoPopupGroups.Add(lMsoPopupGroup.Tag, new OfficeCommandBarControl(lMsoPopupGroup));

                // Add third menu and section named Tasks there
                addCommandBarButtonItem(MenuAndToolbar.Tasks, lToolBar.Controls, "ol4gmToolBarTasks");

                lMsoPopupGroup = (CommandBarPopup)lToolBar.Controls.Add(
                                            MsoControlType.msoControlPopup,
                                            Type.Missing, "ol4gmToolBarTasksMenu", Type.Missing, true);
                lMsoPopupGroup.Caption = "Tasks".Translate("Tasks");
                lMsoPopupGroup.Tag = "ol4gmToolBarTasksMenu";
                lMsoPopupGroup.Enabled = true;
                lMsoPopupGroup.Visible = true;

                // Fill Tasks section datas
                addCommandBarButtonItem(MenuAndToolbar.TasksMenuSettings, lMsoPopupGroup.Controls, "ol4gmToolBarTasksMenuSettings");
                addCommandBarButtonItem(MenuAndToolbar.TasksMenuEnable, lMsoPopupGroup.Controls, "ol4gmToolBarTasksMenuEnable");

                mMsoPopupGroups.Add(lMsoPopupGroup.Tag, new OfficeCommandBarControl(lMsoPopupGroup));

                // Add Other preferences button
                ExIdDescr = ExId + "Stuff Settings Group (ol4gmToolBarOther): ";
                // Other is added after the three popups. Its stage text is updated first, so
                // failures from here on are attributed to it.
                addCommandBarButtonItem(MenuAndToolbar.Other, lToolBar.Controls, "ol4gmToolBarOther");

                // ----------Help----------
                // Create Help Ctrl
                ExIdDescr = ExId + "Stuff Help Group: ";
                // Event Log sets BeginGroup and opens the help part with a separator. Activate
                // follows as a top-level button; VerifyLicence later changes its caption, icon and
                // visibility.
                addCommandBarButtonItem(MenuAndToolbar.EventLog, lToolBar.Controls, "ol4gmToolBarHelpEventLog");
                addCommandBarButtonItem(MenuAndToolbar.Activate, lToolBar.Controls, "ol4gmToolBarHelpActivate");

                lMsoPopupGroup = (CommandBarPopup)lToolBar.Controls.Add(
                                            MsoControlType.msoControlPopup,
                                            Type.Missing, "ol4gmToolBarHelp", Type.Missing, true);
                // The Help popup starts with a literal English caption. The constructor's forced
                // text pass translates it under the key "help" because the caption is non-empty.
                lMsoPopupGroup.Caption = "Help";
                lMsoPopupGroup.Tag = "ol4gmToolBarHelp";
                lMsoPopupGroup.Enabled = true;
                lMsoPopupGroup.Visible = true;

                // Fill Help subsection datas
                addCommandBarButtonItem(MenuAndToolbar.Online, lMsoPopupGroup.Controls, "ol4gmToolBarHelpOnline");
                addCommandBarButtonItem(MenuAndToolbar.FAQ, lMsoPopupGroup.Controls, "ol4gmToolBarHelpFAQ");
                addCommandBarButtonItem(MenuAndToolbar.SendFeedback, lMsoPopupGroup.Controls, "ol4gmToolBarHelpFeedback");
                // RequestTrial, LcnsFull and About each set BeginGroup, which splits the Help
                // popup into separated blocks. VerifyLicence later hides whichever of the trial,
                // coupon and license details entries do not apply.
                addCommandBarButtonItem(MenuAndToolbar.RequestTrial, lMsoPopupGroup.Controls, "ol4gmToolBarHelpRequestTrial");
                addCommandBarButtonItem(MenuAndToolbar.LcnsFull, lMsoPopupGroup.Controls, "ol4gmToolBarHelpLcnsDetails");
                addCommandBarButtonItem(MenuAndToolbar.RequestCoupon, lMsoPopupGroup.Controls, "ol4gmToolBarHelpRequestCoupon");
                addCommandBarButtonItem(MenuAndToolbar.About, lMsoPopupGroup.Controls, "ol4gmToolBarHelpAbout");
                addCommandBarButtonItem(MenuAndToolbar.AboutCompany, lMsoPopupGroup.Controls, "ol4gmToolBarHelpAboutCompany");

                // Unlike the other popups, Help is registered under a literal key, which equals
                // its Tag.
                mMsoPopupGroups.Add("ol4gmToolBarHelp", new OfficeCommandBarControl(lMsoPopupGroup));

                // Store reference to group
                ExIdDescr = ExId + "Add reference to member: ";
                // Assigned only after every control was added, so an exception above leaves
                // mol4GmToolBar null.
                mol4GmToolBar = lToolBar;

                // Load Saved setttings
                loadOl4GmCommandBarSettings();
            }
            catch (Exception exAdd)
            {
                InstallLogger.Log(string.Format("{2}" + "\n"
                                            + "{0}" + "\n" + "{1}",
                                    exAdd.Message, exAdd.StackTrace, ExIdDescr), true);
            }
        }

        /// <summary>
        /// Writes the toolbar's visibility into Settings and, when fSavePosition is true, also its
        /// Position, RowIndex, Top and Left, but only if at least one of the five differs from what
        /// Settings holds. Example: the stored visibility is false and the toolbar is now visible
        /// but unmoved, so fVisible is true; visibility and all four position values are written,
        /// or only visibility when fSavePosition is false.
        /// </summary>
        private void saveOl4GmCommandBarSettings(bool fSavePosition = true)
        {
            if (mol4GmToolBar == null || molCommandBars == null)
            {
                return;
            }

            bool fNeedToWrite = false;
            try
            {
                // Reading the COM properties or Settings can throw. In that case the empty catch
                // swallows the error, fNeedToWrite stays false, and nothing is saved.
                bool fVisible = (Settings.Instance.ToolBarIsVisible != mol4GmToolBar.Visible);
                bool fPosition = (Settings.Instance.ToolBarPosition != (long)mol4GmToolBar.Position);
                bool fRowIndex = (Settings.Instance.ToolBarRowIndex != mol4GmToolBar.RowIndex);
                bool fTop = (Settings.Instance.ToolBarTop != mol4GmToolBar.Top);
                bool fLeft = (Settings.Instance.ToolBarLeft != mol4GmToolBar.Left);

                fNeedToWrite = (fVisible || fPosition || fRowIndex || fTop || fLeft);
            }
            catch (Exception)
            {
            }

            if (!fNeedToWrite)
            {
                return;
            }

            // The writes below are outside any try block, so an exception here propagates to the
            // caller.
            Settings.Instance.ToolBarIsVisible = mol4GmToolBar.Visible;
            if (!fSavePosition)
            {
                return;
            }

            Settings.Instance.ToolBarPosition = (long)mol4GmToolBar.Position;
            Settings.Instance.ToolBarRowIndex = (long)mol4GmToolBar.RowIndex;
            Settings.Instance.ToolBarTop = (long)mol4GmToolBar.Top;
            Settings.Instance.ToolBarLeft = (long)mol4GmToolBar.Left;
        }

        /// <summary>
        /// Creates one button of the given kind in the given Controls collection, styles it, wires
        /// it to AddinActionsManager and registers it under sTag. A kind that no branch handles
        /// adds nothing and registers nothing. Every branch calls Controls.Add with Temporary =
        /// true, and the registration at the end throws if sTag is already present.
        /// </summary>
        private void addCommandBarButtonItem(MenuAndToolbar eButtonType, CommandBarControls lControls, string sTag)
        {
            CommandBarButton lCommandBarButton = null;
            if (eButtonType == MenuAndToolbar.SyncNow)
            {
                //Sync Now button
                lCommandBarButton = (CommandBarButton)lControls.Add(
                                                MsoControlType.msoControlButton,
                                                Type.Missing, Type.Missing, Type.Missing, true);

                lCommandBarButton.Caption = "Sync Now";
                // The caption and tooltip are English text that a text pass replaces through the
                // sync-now keys, because both are non-empty.
                lCommandBarButton.TooltipText = "Start Synchronization of all active rules";
                lCommandBarButton.Tag = sTag;
                lCommandBarButton.Enabled = true;
                lCommandBarButton.Visible = true;
                // Style is combined with OR, so the icon-and-caption flag is added to whatever
                // style Office assigned. Picture and Mask come from getImage, and the mask
                // supplies the transparent areas of the picture.
                lCommandBarButton.Style = lCommandBarButton.Style | MsoButtonStyle.msoButtonIconAndCaption;
                lCommandBarButton.Picture = this.getImage(MenuAndToolbar.SyncNow);
                lCommandBarButton.Mask = this.getImage(MenuAndToolbar.SyncNowMask);

                // Sync Now is wired with SyncNowType.All. The Tools menu copy and the toolbar copy
                // both go through this branch and are set up the same way.
                AddinActionsManager.Instance.SetupSyncNowButton(lCommandBarButton, SyncManager.SyncNowType.All);
            }
            else if (eButtonType == MenuAndToolbar.SyncCalendars)
            {
                // Sync Calendars check box
                lCommandBarButton = (CommandBarButton)lControls.Add(
                                                MsoControlType.msoControlButton,
                                                Type.Missing, Type.Missing, Type.Missing, true);

                lCommandBarButton.Caption = "Calendars".Translate();
                lCommandBarButton.Tag = sTag;
                lCommandBarButton.TooltipText = "Synchronize Calendars with general Sync process";
                lCommandBarButton.Enabled = true;
                lCommandBarButton.Visible = true;
                // Check-style buttons start unchecked. FaceId 7621 with State msoButtonUp is the
                // pair CheckMsoButton writes for false; for true it writes 7623 with
                // msoButtonDown.
                lCommandBarButton.FaceId = 7621;
                lCommandBarButton.State = MsoButtonState.msoButtonUp;

                AddinActionsManager.Instance.SetupSyncCalendarsCheckBox(lCommandBarButton);
            }
            else if (eButtonType == MenuAndToolbar.SyncContacts)
            {
                // Sync Contacts check box
                lCommandBarButton = (CommandBarButton)lControls.Add(
                                                MsoControlType.msoControlButton,
                                                Type.Missing, Type.Missing, Type.Missing, true);

                lCommandBarButton.Caption = "Contacts".Translate();
                lCommandBarButton.Tag = sTag;
                lCommandBarButton.TooltipText = "Synchronize Contacts with general Sync process";
                lCommandBarButton.Enabled = true;
                lCommandBarButton.Visible = true;
                lCommandBarButton.FaceId = 7621;
                lCommandBarButton.State = MsoButtonState.msoButtonUp;
            }
            else if (eButtonType == MenuAndToolbar.SyncPictures)
            {
                // Sync Pictures check box
                lCommandBarButton = (CommandBarButton)lControls.Add(
                                                MsoControlType.msoControlButton,
                                                Type.Missing, Type.Missing, Type.Missing, true);

                lCommandBarButton.Caption = "Pictures";
                lCommandBarButton.Tag = sTag;
                lCommandBarButton.TooltipText =
                            "Synchronize Contact Pictures with general Sync process, possible if Contact Sync option is selected above";
                lCommandBarButton.Enabled = true;
                lCommandBarButton.Visible = true;
                lCommandBarButton.FaceId = 7621;
                lCommandBarButton.State = MsoButtonState.msoButtonUp;

                AddinActionsManager.Instance.SetupSyncPicturesCheckBox(lCommandBarButton);
            }
            else if (eButtonType == MenuAndToolbar.Accounts)
            {
                //Accounts button of Submenu
                lCommandBarButton = (CommandBarButton)lControls.Add(
                                                MsoControlType.msoControlButton,
                                                Type.Missing, Type.Missing, Type.Missing, true);
                lCommandBarButton.BeginGroup = true; //Set to true to display a horizontal group separator above the control;
                lCommandBarButton.Caption = "Accounts";
                lCommandBarButton.TooltipText = "You can add\\setup\\modify\\select Google accounts in this section";
                lCommandBarButton.Tag = sTag;
                lCommandBarButton.Enabled = true;
                lCommandBarButton.Visible = true;
                lCommandBarButton.Style = lCommandBarButton.Style | MsoButtonStyle.msoButtonIconAndCaption;
                lCommandBarButton.Picture = this.getImage(MenuAndToolbar.Accounts);
                lCommandBarButton.Mask = this.getImage(MenuAndToolbar.AccountsMask);

                AddinActionsManager.Instance.SetupAccountsButton(lCommandBarButton, false);
            }
            else if (eButtonType == MenuAndToolbar.Contacts)
            {
                //Contacts button top (0-level access)
                lCommandBarButton = (CommandBarButton)lControls.Add(
                                                MsoControlType.msoControlButton,
                                                Type.Missing, Type.Missing, Type.Missing, true);

                // The top-level Contacts button is icon-only: caption and tooltip are empty. The
                // text pass replaces only non-empty text, so the button stays without a caption.
                // Its picture is assigned later by CheckContactsMsoButton, not here.
                lCommandBarButton.Caption = "";
                lCommandBarButton.TooltipText = "";
                lCommandBarButton.Tag = sTag;
                lCommandBarButton.Enabled = true;
                lCommandBarButton.Visible = true;
                lCommandBarButton.Style = lCommandBarButton.Style | MsoButtonStyle.msoButtonIcon;

                // The icon button and the popup settings item use the same settings setup, and
                // both pass UpdateMsoCommandItems to the actions manager as the callback.
                AddinActionsManager.Instance.SetupContactsSettingsButton(lCommandBarButton, null, this.UpdateMsoCommandItems);
            }
            else if (eButtonType == MenuAndToolbar.ContactsMenuSettings)
            {
                //Contacts button of Submenu
                lCommandBarButton = (CommandBarButton)lControls.Add(
                                                MsoControlType.msoControlButton,
                                                Type.Missing, Type.Missing, Type.Missing, true);

                lCommandBarButton.Caption = "Configure Contacts Sync Options";
                lCommandBarButton.TooltipText = "";
                lCommandBarButton.Tag = sTag;
                lCommandBarButton.Enabled = true;
                lCommandBarButton.Visible = true;
                lCommandBarButton.Style = lCommandBarButton.Style | MsoButtonStyle.msoButtonIconAndCaption;
                lCommandBarButton.Picture = this.getImage(MenuAndToolbar.Contacts);
                lCommandBarButton.Mask = this.getImage(MenuAndToolbar.ContactsMask);

                AddinActionsManager.Instance.SetupContactsSettingsButton(lCommandBarButton, null, this.UpdateMsoCommandItems);
            }
            else if (eButtonType == MenuAndToolbar.ContactsMenuEnable)
            {
                lCommandBarButton = (CommandBarButton)lControls.Add(
                                                MsoControlType.msoControlButton,
                                                Type.Missing, Type.Missing, Type.Missing, true);

                // The schedule check item is translated by key with an English fallback.
                // VerifyLicence can force its check state and disable it when there is no license.
                lCommandBarButton.Caption = "enable-contacts-schedulesync".Translate("Enable Contacts to sync on Schedule");
                lCommandBarButton.TooltipText = "";
                lCommandBarButton.Tag = sTag;
                lCommandBarButton.Enabled = true;
                lCommandBarButton.Visible = true;

                lCommandBarButton.FaceId = 7621;
                lCommandBarButton.State = MsoButtonState.msoButtonUp;

                AddinActionsManager.Instance.SetupContactsEnableCheckBox(lCommandBarButton, this.UpdateMsoCommandItems);
            }
            // Calendars settings
            else if (eButtonType == MenuAndToolbar.Calendars)
            {
                //Calendars button top (0-level access)
                lCommandBarButton = (CommandBarButton)lControls.Add(
                                                MsoControlType.msoControlButton,
                                                Type.Missing, Type.Missing, Type.Missing, true);

                lCommandBarButton.Caption = "";
                // Unlike the Contacts icon button, this one keeps a non-empty tooltip. Its tag
                // "ol4gmToolBarCalendar" has no case in the text pass, so this English tooltip is
                // never replaced; the Tasks icon button with "ol4gmToolBarTasks" is treated the
                // same way.
                lCommandBarButton.TooltipText = "Outlook and Google Calendars\\Appointments Synchronization settings";
                lCommandBarButton.Tag = sTag;
                lCommandBarButton.Enabled = true;
                lCommandBarButton.Visible = true;
                lCommandBarButton.Style = lCommandBarButton.Style | MsoButtonStyle.msoButtonIcon;

                AddinActionsManager.Instance.SetupCalendarSettingsButton(lCommandBarButton, null, this.UpdateMsoCommandItems);
            }
            else if (eButtonType == MenuAndToolbar.CalendarsMenuSettings)
            {
                //Calendars button of Submenu
                lCommandBarButton = (CommandBarButton)lControls.Add(
                                                MsoControlType.msoControlButton,
                                                Type.Missing, Type.Missing, Type.Missing, true);

                lCommandBarButton.Caption = "Configure Calendars Sync Rules";
                lCommandBarButton.TooltipText = "Outlook and Google Calendars\\Appointments Synchronization settings";
                lCommandBarButton.Tag = sTag;
                lCommandBarButton.Enabled = true;
                lCommandBarButton.Visible = true;
                lCommandBarButton.Style = lCommandBarButton.Style | MsoButtonStyle.msoButtonIconAndCaption;
                lCommandBarButton.Picture = this.getImage(MenuAndToolbar.Calendars);
                lCommandBarButton.Mask = this.getImage(MenuAndToolbar.CalendarsMask);

                AddinActionsManager.Instance.SetupCalendarSettingsButton(lCommandBarButton, null, this.UpdateMsoCommandItems);
            }
            else if (eButtonType == MenuAndToolbar.CalendarsMenuEnable)
            {
                lCommandBarButton = (CommandBarButton)lControls.Add(
                                                MsoControlType.msoControlButton,
                                                Type.Missing, Type.Missing, Type.Missing, true);

                lCommandBarButton.Caption = "enable-calendars-schedulesync".Translate("Enable Calendars to sync on Schedule");
                lCommandBarButton.TooltipText = "";
                lCommandBarButton.Tag = sTag;
                lCommandBarButton.Enabled = true;
                lCommandBarButton.Visible = true;
                lCommandBarButton.FaceId = 7621;
                lCommandBarButton.State = MsoButtonState.msoButtonUp;

                AddinActionsManager.Instance.SetupCalendarsEnableCheckBox(lCommandBarButton, this.UpdateMsoCommandItems);
            }
            // Tasks settings
            else if (eButtonType == MenuAndToolbar.Tasks)
            {
                //Tasks button top (0-level access)
                lCommandBarButton = (CommandBarButton)lControls.Add(
                                                MsoControlType.msoControlButton,
                                                Type.Missing, Type.Missing, Type.Missing, true);

                lCommandBarButton.Caption = "";
                lCommandBarButton.TooltipText = "Outlook and Google Tasks Synchronization settings";
                lCommandBarButton.Tag = sTag;
                lCommandBarButton.Enabled = true;
                lCommandBarButton.Visible = true;
                lCommandBarButton.Style = lCommandBarButton.Style | MsoButtonStyle.msoButtonIcon;

                AddinActionsManager.Instance.SetupTaskSettingsButton(lCommandBarButton, null, this.UpdateMsoCommandItems);
            }
            else if (eButtonType == MenuAndToolbar.TasksMenuSettings)
            {
                //Tasks button of Submenu
                lCommandBarButton = (CommandBarButton)lControls.Add(
                                                MsoControlType.msoControlButton,
                                                Type.Missing, Type.Missing, Type.Missing, true);

                lCommandBarButton.Caption = "Configure Tasks Sync Rules";
                lCommandBarButton.TooltipText = "Outlook and Google Tasks Synchronization settings";
                lCommandBarButton.Tag = sTag;
                lCommandBarButton.Enabled = true;
                lCommandBarButton.Visible = true;
                lCommandBarButton.Style = lCommandBarButton.Style | MsoButtonStyle.msoButtonIconAndCaption;
                lCommandBarButton.Picture = this.getImage(MenuAndToolbar.Tasks);
                lCommandBarButton.Mask = this.getImage(MenuAndToolbar.TasksMask);

                AddinActionsManager.Instance.SetupTaskSettingsButton(lCommandBarButton, null, this.UpdateMsoCommandItems);
            }
            else if (eButtonType == MenuAndToolbar.TasksMenuEnable)
            {
                lCommandBarButton = (CommandBarButton)lControls.Add(
                                                MsoControlType.msoControlButton,
                                                Type.Missing, Type.Missing, Type.Missing, true);

                lCommandBarButton.Caption = "enable-tasks-schedulesync".Translate("Enable Tasks to sync on Schedule");
                lCommandBarButton.TooltipText = "";
                lCommandBarButton.Tag = sTag;
                lCommandBarButton.Enabled = true;
                lCommandBarButton.Visible = true;
                lCommandBarButton.FaceId = 7621;
                lCommandBarButton.State = MsoButtonState.msoButtonUp;

                AddinActionsManager.Instance.SetupTaskEnableCheckBox(lCommandBarButton, this.UpdateMsoCommandItems);
            }
            else if (eButtonType == MenuAndToolbar.Other)
            {
                //Other button
                lCommandBarButton = (CommandBarButton)lControls.Add(
                                                MsoControlType.msoControlButton,
                                                Type.Missing, Type.Missing, Type.Missing, true);

                // The text pass translates the caption under "ol4gmToolBarOther" or
                // "ol4gmMenuOtherSettings"; the empty tooltip stays empty.
                lCommandBarButton.Caption = "Other";
                lCommandBarButton.TooltipText = "";
                lCommandBarButton.Tag = sTag;
                lCommandBarButton.Enabled = true;
                lCommandBarButton.Visible = true;
                lCommandBarButton.Style = lCommandBarButton.Style | MsoButtonStyle.msoButtonIconAndCaption;
                lCommandBarButton.Picture = this.getImage(MenuAndToolbar.Other);
                lCommandBarButton.Mask = this.getImage(MenuAndToolbar.OtherMask);

                AddinActionsManager.Instance.SetupOtherPreferencesButton(lCommandBarButton, this.UpdateMsoCommandItems);
            }
            else if (eButtonType == MenuAndToolbar.Export)
            {
                //Backup button
                lCommandBarButton = (CommandBarButton)lControls.Add(
                                                MsoControlType.msoControlButton,
                                                Type.Missing, Type.Missing, Type.Missing, true);

                // The contacts, calendar and task Export and Import branches share the same Export
                // and Import images; only the tooltip and the actions-manager setup differ.
                lCommandBarButton.Caption = "Export";
                lCommandBarButton.Tag = sTag;
                lCommandBarButton.TooltipText = "Here you can export all your Outlook contacts to the computer";
                lCommandBarButton.Enabled = true;
                lCommandBarButton.Visible = true;
                lCommandBarButton.Style = lCommandBarButton.Style | MsoButtonStyle.msoButtonIconAndCaption;
                lCommandBarButton.Picture = this.getImage(MenuAndToolbar.Export);
                lCommandBarButton.Mask = this.getImage(MenuAndToolbar.ExportMask);

                AddinActionsManager.Instance.SetupBackupButton(lCommandBarButton);
            }
            else if (eButtonType == MenuAndToolbar.Import)
            {
                //Restore button
                lCommandBarButton = (CommandBarButton)lControls.Add(
                                                MsoControlType.msoControlButton,
                                                Type.Missing, Type.Missing, Type.Missing, true);

                lCommandBarButton.Caption = "Import";
                lCommandBarButton.Tag = sTag;
                lCommandBarButton.TooltipText = "You can import contacts from the computer to Outlook";
                lCommandBarButton.Enabled = true;
                lCommandBarButton.Visible = true;
                lCommandBarButton.Style = lCommandBarButton.Style | MsoButtonStyle.msoButtonIconAndCaption;
                lCommandBarButton.Picture = this.getImage(MenuAndToolbar.Import);
                lCommandBarButton.Mask = this.getImage(MenuAndToolbar.ImportMask);

                AddinActionsManager.Instance.SetupRestoreButton(lCommandBarButton);
            }
            else if (eButtonType == MenuAndToolbar.FileAs)
            {
                //Regenerate FileAs button
                lCommandBarButton = (CommandBarButton)lControls.Add(
                                                MsoControlType.msoControlButton,
                                                Type.Missing, Type.Missing, Type.Missing, true);

                // Translated at creation. getImage maps FileAs to the same bitmap as the
                // shifted-appointments button.
                lCommandBarButton.Caption = "Generate FileAs".Translate();
                lCommandBarButton.Tag = sTag;
                lCommandBarButton.TooltipText = "generate-fileas-screentip".Translate();
                lCommandBarButton.Enabled = true;
                lCommandBarButton.Visible = true;
                lCommandBarButton.Style = lCommandBarButton.Style | MsoButtonStyle.msoButtonIconAndCaption;
                lCommandBarButton.Picture = this.getImage(MenuAndToolbar.FileAs);
                lCommandBarButton.Mask = this.getImage(MenuAndToolbar.FileAsMask);

                AddinActionsManager.Instance.SetupGenerateFileAsButton(lCommandBarButton);
            }
            else if (eButtonType == MenuAndToolbar.FixBirthday)
            {
                //Fix Birthday
                lCommandBarButton = (CommandBarButton)lControls.Add(
                                                MsoControlType.msoControlButton,
                                                Type.Missing, Type.Missing, Type.Missing, true);

                lCommandBarButton.Caption = "setting-google-birthdays".Translate();
                lCommandBarButton.Tag = sTag;
                lCommandBarButton.TooltipText = "you-can-setup-google-contact-birthdays".Translate();
                lCommandBarButton.Enabled = true;
                lCommandBarButton.Visible = true;
                lCommandBarButton.Style = lCommandBarButton.Style | MsoButtonStyle.msoButtonIconAndCaption;
                lCommandBarButton.Picture = this.getImage(MenuAndToolbar.FixBirthday);
                lCommandBarButton.Mask = this.getImage(MenuAndToolbar.FixBirthdayMask);

                AddinActionsManager.Instance.SetupSettingGoogleBirthdaysButton(lCommandBarButton);
            }

            else if (eButtonType == MenuAndToolbar.CalendarExport)
            {
                //Backup button
                lCommandBarButton = (CommandBarButton)lControls.Add(
                                                MsoControlType.msoControlButton,
                                                Type.Missing, Type.Missing, Type.Missing, true);

                lCommandBarButton.Caption = "Export";
                lCommandBarButton.Tag = sTag;
                lCommandBarButton.TooltipText = "Here you can export all your Outlook appointments to the computer";
                lCommandBarButton.Enabled = true;
                lCommandBarButton.Visible = true;
                lCommandBarButton.Style = lCommandBarButton.Style | MsoButtonStyle.msoButtonIconAndCaption;
                lCommandBarButton.Picture = this.getImage(MenuAndToolbar.Export);
                lCommandBarButton.Mask = this.getImage(MenuAndToolbar.ExportMask);

                AddinActionsManager.Instance.SetupBackupCalendarButton(lCommandBarButton);
            }
            else if (eButtonType == MenuAndToolbar.CalendarImport)
            {
                //Restore button
                lCommandBarButton = (CommandBarButton)lControls.Add(
                                                MsoControlType.msoControlButton,
                                                Type.Missing, Type.Missing, Type.Missing, true);

                lCommandBarButton.Caption = "Import";
                lCommandBarButton.Tag = sTag;
                lCommandBarButton.TooltipText = "You can import appointments from the computer to Outlook";
                lCommandBarButton.Enabled = true;
                lCommandBarButton.Visible = true;
                lCommandBarButton.Style = lCommandBarButton.Style | MsoButtonStyle.msoButtonIconAndCaption;
                lCommandBarButton.Picture = this.getImage(MenuAndToolbar.Import);
                lCommandBarButton.Mask = this.getImage(MenuAndToolbar.ImportMask);

                AddinActionsManager.Instance.SetupRestoreCalendarButton(lCommandBarButton);
            }
            else if (eButtonType == MenuAndToolbar.CalendarFixShiftedAppointments)
            {
                //Fix Shifted Appointments button
                lCommandBarButton = (CommandBarButton)lControls.Add(
                                                MsoControlType.msoControlButton,
                                                Type.Missing, Type.Missing, Type.Missing, true);

                lCommandBarButton.Caption = "Fix Shifted Appointments";
                lCommandBarButton.Tag = sTag;
                lCommandBarButton.TooltipText = "";
                lCommandBarButton.Enabled = true;
                lCommandBarButton.Visible = true;
                lCommandBarButton.Style = lCommandBarButton.Style | MsoButtonStyle.msoButtonIconAndCaption;
                lCommandBarButton.Picture = this.getImage(MenuAndToolbar.CalendarFixShiftedAppointments);
                lCommandBarButton.Mask = this.getImage(MenuAndToolbar.CalendarFixShiftedAppointmentsMask);

                AddinActionsManager.Instance.SetupFindSimilarAppointmentsButton(lCommandBarButton);
            }
            else if (eButtonType == MenuAndToolbar.TaskExport)
            {
                //Backup button
                lCommandBarButton = (CommandBarButton)lControls.Add(
                                                MsoControlType.msoControlButton,
                                                Type.Missing, Type.Missing, Type.Missing, true);

                lCommandBarButton.Caption = "Export";
                lCommandBarButton.Tag = sTag;
                lCommandBarButton.TooltipText = "Here you can export all your Outlook tasks to the computer";
                lCommandBarButton.Enabled = true;
                lCommandBarButton.Visible = true;
                lCommandBarButton.Style = lCommandBarButton.Style | MsoButtonStyle.msoButtonIconAndCaption;
                lCommandBarButton.Picture = this.getImage(MenuAndToolbar.Export);
                lCommandBarButton.Mask = this.getImage(MenuAndToolbar.ExportMask);

                AddinActionsManager.Instance.SetupBackupTaskButton(lCommandBarButton);
            }
            else if (eButtonType == MenuAndToolbar.TaskImport)
            {
                //Restore button
                lCommandBarButton = (CommandBarButton)lControls.Add(
                                                MsoControlType.msoControlButton,
                                                Type.Missing, Type.Missing, Type.Missing, true);

                lCommandBarButton.Caption = "Import";
                lCommandBarButton.Tag = sTag;
                lCommandBarButton.TooltipText = "You can import tasks from the computer to Outlook";
                lCommandBarButton.Enabled = true;
                lCommandBarButton.Visible = true;
                lCommandBarButton.Style = lCommandBarButton.Style | MsoButtonStyle.msoButtonIconAndCaption;
                lCommandBarButton.Picture = this.getImage(MenuAndToolbar.Import);
                lCommandBarButton.Mask = this.getImage(MenuAndToolbar.ImportMask);

                AddinActionsManager.Instance.SetupRestoreTasksButton(lCommandBarButton);
            }
            else if (eButtonType == MenuAndToolbar.Activate)
            {
                //Activate button
                lCommandBarButton = (CommandBarButton)lControls.Add(
                                                MsoControlType.msoControlButton,
                                                Type.Missing, Type.Missing, Type.Missing, true);

                // Activate starts as "Buy and Activate". VerifyLicence later replaces its caption
                // and icon whenever the license is not full, and hides the button when it is full.
                lCommandBarButton.Caption = "Buy and Activate";
                lCommandBarButton.Tag = sTag;
                lCommandBarButton.TooltipText = "Unlimited version Activation after license Key purchasing";
                lCommandBarButton.Enabled = true;
                lCommandBarButton.Visible = true;
                lCommandBarButton.Style = lCommandBarButton.Style | MsoButtonStyle.msoButtonIconAndCaption;
                lCommandBarButton.Picture = this.getImage(MenuAndToolbar.Activate);
                lCommandBarButton.Mask = this.getImage(MenuAndToolbar.ActivateMask);

                AddinActionsManager.Instance.SetupProductActivateButton(lCommandBarButton);
            }
            else if (eButtonType == MenuAndToolbar.EventLog)
            {
                lCommandBarButton = (CommandBarButton)lControls.Add(
                                                MsoControlType.msoControlButton,
                                                Type.Missing, Type.Missing, Type.Missing, true);

                lCommandBarButton.BeginGroup = true;//Set to true to display a horizontal group separator above the control;
                lCommandBarButton.Caption = "View Event log";
                lCommandBarButton.Tag = sTag;
                lCommandBarButton.TooltipText = "View and manage Event logs";
                lCommandBarButton.Enabled = true;
                lCommandBarButton.Visible = true;
                lCommandBarButton.Style = lCommandBarButton.Style | MsoButtonStyle.msoButtonIconAndCaption;
                lCommandBarButton.Picture = this.getImage(MenuAndToolbar.EventLog);
                lCommandBarButton.Mask = this.getImage(MenuAndToolbar.EventLogMask);

                AddinActionsManager.Instance.SetupEventsButton(lCommandBarButton);
            }
            else if (eButtonType == MenuAndToolbar.SendFeedback)
            {
                lCommandBarButton = (CommandBarButton)lControls.Add(
                                                MsoControlType.msoControlButton,
                                                Type.Missing, Type.Missing, Type.Missing, true);

                lCommandBarButton.Caption = "Send Feedback";
                lCommandBarButton.Tag = sTag;
                lCommandBarButton.TooltipText = "Send us Feedback by E-mail";
                lCommandBarButton.Enabled = true;
                lCommandBarButton.Visible = true;
                lCommandBarButton.Style = lCommandBarButton.Style | MsoButtonStyle.msoButtonIconAndCaption;
                lCommandBarButton.Picture = this.getImage(MenuAndToolbar.SendFeedback);
                lCommandBarButton.Mask = this.getImage(MenuAndToolbar.SendFeedbackMask);

                AddinActionsManager.Instance.SetupFeedbackButton(lCommandBarButton);
            }
            else if (eButtonType == MenuAndToolbar.Online)
            {
                lCommandBarButton = (CommandBarButton)lControls.Add(
                                                MsoControlType.msoControlButton,
                                                Type.Missing, Type.Missing, Type.Missing, true);

                lCommandBarButton.Caption = "Online";
                lCommandBarButton.Tag = sTag;
                lCommandBarButton.TooltipText = "Get online User Manual here";
                lCommandBarButton.Enabled = true;
                lCommandBarButton.Visible = true;
                lCommandBarButton.Style = lCommandBarButton.Style | MsoButtonStyle.msoButtonIconAndCaption;
                lCommandBarButton.Picture = this.getImage(MenuAndToolbar.Online);
                lCommandBarButton.Mask = this.getImage(MenuAndToolbar.OnlineMask);

                AddinActionsManager.Instance.SetupOnlineButton(lCommandBarButton);
            }
            else if (eButtonType == MenuAndToolbar.FAQ)
            {
                lCommandBarButton = (CommandBarButton)lControls.Add(
                                                MsoControlType.msoControlButton,
                                                Type.Missing, Type.Missing, Type.Missing, true);

                lCommandBarButton.Caption = "Frequently Asked Questions";
                lCommandBarButton.Tag = sTag;
                lCommandBarButton.TooltipText = "Online Frequently Asked Questions (FAQ)";
                lCommandBarButton.Enabled = true;
                lCommandBarButton.Visible = true;
                lCommandBarButton.Style = lCommandBarButton.Style | MsoButtonStyle.msoButtonIconAndCaption;
                lCommandBarButton.Picture = this.getImage(MenuAndToolbar.FAQ);
                lCommandBarButton.Mask = this.getImage(MenuAndToolbar.FAQMask);

                AddinActionsManager.Instance.SetupFAQButton(lCommandBarButton, null);
            }
            else if (eButtonType == MenuAndToolbar.RequestTrial)
            {
                lCommandBarButton = (CommandBarButton)lControls.Add(
                                                MsoControlType.msoControlButton,
                                                Type.Missing, Type.Missing, Type.Missing, true);

                lCommandBarButton.BeginGroup = true;//Set to true to display a horizontal group separator above the control
                lCommandBarButton.Caption = "Request Trial Key";
                lCommandBarButton.Tag = sTag;
                lCommandBarButton.TooltipText = "Request Trial Key";
                lCommandBarButton.Enabled = true;
                lCommandBarButton.Visible = true;
                lCommandBarButton.Style = lCommandBarButton.Style | MsoButtonStyle.msoButtonIconAndCaption;
                lCommandBarButton.Picture = this.getImage(MenuAndToolbar.RequestTrial);
                lCommandBarButton.Mask = this.getImage(MenuAndToolbar.RequestTrialMask);

                AddinActionsManager.Instance.SetupRequestTrialButton(lCommandBarButton);
            }
            else if (eButtonType == MenuAndToolbar.RequestCoupon)
            {
                lCommandBarButton = (CommandBarButton)lControls.Add(
                                                MsoControlType.msoControlButton,
                                                Type.Missing, Type.Missing, Type.Missing, true);

                // The coupon button shares the request-trial bitmap, and VerifyLicence shows it
                // only while ProductKeyStatus equals "EXPIRED".
                lCommandBarButton.Caption = "Get Coupon to re-new License";
                lCommandBarButton.Tag = sTag;
                lCommandBarButton.TooltipText = "Get Coupon to re-new License";
                lCommandBarButton.Enabled = true;
                lCommandBarButton.Visible = true;
                lCommandBarButton.Style = lCommandBarButton.Style | MsoButtonStyle.msoButtonIconAndCaption;
                lCommandBarButton.Picture = this.getImage(MenuAndToolbar.RequestCoupon);
                lCommandBarButton.Mask = this.getImage(MenuAndToolbar.RequestCouponMask);

                AddinActionsManager.Instance.SetupLicenseExpiredButton(lCommandBarButton);
            }
            else if (eButtonType == MenuAndToolbar.LcnsFull)
            {
                lCommandBarButton = (CommandBarButton)lControls.Add(
                                                MsoControlType.msoControlButton,
                                                Type.Missing, Type.Missing, Type.Missing, true);

                lCommandBarButton.BeginGroup = true; //Set to true to display a horizontal group separator above the control;
                lCommandBarButton.Caption = "License Information";
                lCommandBarButton.Tag = sTag;
                lCommandBarButton.TooltipText = "License Information";
                lCommandBarButton.Enabled = true;
                lCommandBarButton.Visible = true;
                lCommandBarButton.Style = lCommandBarButton.Style | MsoButtonStyle.msoButtonIconAndCaption;
                lCommandBarButton.Picture = this.getImage(MenuAndToolbar.LcnsFull);
                lCommandBarButton.Mask = this.getImage(MenuAndToolbar.LcnsFullMask);

                // License Information uses the same actions-manager setup as Activate.
                // VerifyLicence shows it only with a full license, the opposite of Activate.
                AddinActionsManager.Instance.SetupProductActivateButton(lCommandBarButton);
            }
            else if (eButtonType == MenuAndToolbar.About)
            {
                lCommandBarButton = (CommandBarButton)lControls.Add(
                                                MsoControlType.msoControlButton,
                                                Type.Missing, Type.Missing, Type.Missing, true);

                lCommandBarButton.BeginGroup = true; //Set to true to display a horizontal group separator above the control;
                lCommandBarButton.Caption = "About".Translate();
                lCommandBarButton.Tag = sTag;
                lCommandBarButton.TooltipText = "About RalneLia";
                lCommandBarButton.Enabled = true;
                lCommandBarButton.Visible = true;
                lCommandBarButton.Style = lCommandBarButton.Style | MsoButtonStyle.msoButtonIconAndCaption;
                lCommandBarButton.Picture = this.getImage(MenuAndToolbar.About);
                lCommandBarButton.Mask = this.getImage(MenuAndToolbar.AboutMask);

                AddinActionsManager.Instance.SetupAboutButton(lCommandBarButton);
            }
            else if (eButtonType == MenuAndToolbar.AboutCompany)
            {
                lCommandBarButton = (CommandBarButton)lControls.Add(
                                                MsoControlType.msoControlButton,
                                                Type.Missing, Type.Missing, Type.Missing, true);

                // Translated with an English fallback. No tooltip is assigned in this branch.
                lCommandBarButton.Caption = "about-company".Translate("About Dorrizo");
                lCommandBarButton.Tag = sTag;
                lCommandBarButton.Enabled = true;
                lCommandBarButton.Visible = true;
                lCommandBarButton.Style = lCommandBarButton.Style | MsoButtonStyle.msoButtonIconAndCaption;
                lCommandBarButton.Picture = this.getImage(MenuAndToolbar.AboutCompany);
                lCommandBarButton.Mask = this.getImage(MenuAndToolbar.AboutCompanyMask);

                AddinActionsManager.Instance.SetupAboutCompanyButton(lCommandBarButton);
            }

            // A button is registered only when one of the branches created it. Dictionary.Add
            // throws ArgumentException for a tag that is already present, so each tag can be used
            // once per instance.
            if (lCommandBarButton != null)
            {
                mMsoCommandButtons.Add(sTag, new OfficeCommandBarControl(lCommandBarButton));
            }
        }

        /// <summary>
        /// Returns the registered button for a tag. It returns null when the tag is unknown or the
        /// entry holds a popup instead of a button, and UpdateMsoCommandItems passes that result
        /// straight to the actions manager.
        /// </summary>
        private CommandBarButton GetMsoButton(string msoTag)
        {
            if (!mMsoCommandButtons.ContainsKey(msoTag))
            {
                return (null);
            }

            if (mMsoCommandButtons[msoTag].mCommandBarButton == null)
            {
                return (null);
            }

            return (mMsoCommandButtons[msoTag].mCommandBarButton);
        }

        /// <summary>
        /// Sets the two-state look of a check-style button: checked gives FaceId 7623 with
        /// msoButtonDown, unchecked gives 7621 with msoButtonUp. Unknown tags and popup entries are
        /// ignored, so callers may pass tags of controls that were never created.
        /// </summary>
        private void CheckMsoButton(string msoTag, bool fChecked = false)
        {
            if (!mMsoCommandButtons.ContainsKey(msoTag))
            {
                return;
            }

            if (mMsoCommandButtons[msoTag].mCommandBarButton == null)
            {
                return;
            }

            mMsoCommandButtons[msoTag].mCommandBarButton.FaceId =
                (fChecked ? 7623 : 7621);

            mMsoCommandButtons[msoTag].mCommandBarButton.State =
                (fChecked ? MsoButtonState.msoButtonDown : MsoButtonState.msoButtonUp);
        }

        /// <summary>
        /// A button counts as checked only when its State is msoButtonDown; FaceId is not
        /// consulted. An unknown tag reports false, which in VerifyLicence and
        /// UpdateMsoCommandItems keeps the intervals entry disabled.
        /// </summary>
        private bool IsCheckedMsoButton(string msoTag)
        {
            if (!mMsoCommandButtons.ContainsKey(msoTag))
            {
                return (false);
            }

            if (mMsoCommandButtons[msoTag].mCommandBarButton == null)
            {
                return (false);
            }

            return (mMsoCommandButtons[msoTag].mCommandBarButton.State == MsoButtonState.msoButtonDown);
        }

        /// <summary>
        /// Sets the look of the top-level Contacts icon button. FaceId is reset to 0, and then
        /// Picture and Mask are assigned. getImage maps the enable and disable variants to the same
        /// bitmaps, so checked and unchecked differ only in State.
        /// </summary>
        private void CheckContactsMsoButton(bool fChecked = false)
        {
            if (!mMsoCommandButtons.ContainsKey("ol4gmToolBarContacts"))
            {
                return;
            }

            CommandBarButton lBtn = mMsoCommandButtons["ol4gmToolBarContacts"].mCommandBarButton;
            if (lBtn == null)
            {
                return;
            }

            lBtn.FaceId = 0;
            lBtn.State = (fChecked ? MsoButtonState.msoButtonDown : MsoButtonState.msoButtonUp);
            lBtn.Picture = (fChecked ? this.getImage(MenuAndToolbar.ContactsMenuEnable) : this.getImage(MenuAndToolbar.ContactsMenuDisable));
            lBtn.Mask = (fChecked ? this.getImage(MenuAndToolbar.ContactsMenuEnableMask) : this.getImage(MenuAndToolbar.ContactsMenuDisableMask));
        }

        /// <summary>
        /// Same pattern as the Contacts variant, for the "ol4gmToolBarCalendar" icon button.
        /// </summary>
        private void CheckCalendarsMsoButton(bool fChecked = false)
        {
            if (!mMsoCommandButtons.ContainsKey("ol4gmToolBarCalendar"))
            {
                return;
            }

            CommandBarButton lBtn = mMsoCommandButtons["ol4gmToolBarCalendar"].mCommandBarButton;
            if (lBtn == null)
            {
                return;
            }

            lBtn.FaceId = 0;
            lBtn.State = (fChecked ? MsoButtonState.msoButtonDown : MsoButtonState.msoButtonUp);
            lBtn.Picture = (fChecked ? this.getImage(MenuAndToolbar.CalendarsMenuEnable) : this.getImage(MenuAndToolbar.CalendarsMenuDisable));
            lBtn.Mask = (fChecked ? this.getImage(MenuAndToolbar.CalendarsMenuEnableMask) : this.getImage(MenuAndToolbar.CalendarsMenuDisableMask));
        }

        /// <summary>
        /// Same pattern as the Contacts variant, for the "ol4gmToolBarTasks" icon button.
        /// </summary>
        private void CheckTasksMsoButton(bool fChecked = false)
        {
            if (!mMsoCommandButtons.ContainsKey("ol4gmToolBarTasks"))
            {
                return;
            }

            CommandBarButton lBtn = mMsoCommandButtons["ol4gmToolBarTasks"].mCommandBarButton;
            if (lBtn == null)
            {
                return;
            }

            lBtn.FaceId = 0;
            lBtn.State = (fChecked ? MsoButtonState.msoButtonDown : MsoButtonState.msoButtonUp);
            lBtn.Picture = (fChecked ? this.getImage(MenuAndToolbar.TasksMenuEnable) : this.getImage(MenuAndToolbar.TasksMenuDisable));
            lBtn.Mask = (fChecked ? this.getImage(MenuAndToolbar.TasksMenuEnableMask) : this.getImage(MenuAndToolbar.TasksMenuDisableMask));
        }
            

        /// <summary>
        /// Enables or disables every registered control with this tag in the button, sub-group and
        /// group maps. A tag present in none of them is a no-op, so it can be called for controls
        /// that were never created.
        /// </summary>
        private void EnableMsoControl(string msoTag, bool fEnabled = true)
        {
            if (mMsoCommandButtons.ContainsKey(msoTag))
            {
                if (mMsoCommandButtons[msoTag].mCommandBarButton != null)
                {
                    mMsoCommandButtons[msoTag].mCommandBarButton.Enabled = fEnabled;
                }
            }

            if (mMsoPopupSubGroups.ContainsKey(msoTag))
            {
                if (mMsoPopupSubGroups[msoTag].mCommandBarPopup != null)
                {
                    mMsoPopupSubGroups[msoTag].mCommandBarPopup.Enabled = fEnabled;
                }
            }

            if (mMsoPopupGroups.ContainsKey(msoTag))
            {
                if (mMsoPopupGroups[msoTag].mCommandBarPopup != null)
                {
                    mMsoPopupGroups[msoTag].mCommandBarPopup.Enabled = fEnabled;
                }
            }
        }

        /// <summary>
        /// Same lookup as EnableMsoControl, but it sets Visible instead of Enabled.
        /// </summary>
        private void VisibleMsoControl(string msoTag, bool fVisible = true)
        {
            if (mMsoCommandButtons.ContainsKey(msoTag))
            {
                if (mMsoCommandButtons[msoTag].mCommandBarButton != null)
                {
                    mMsoCommandButtons[msoTag].mCommandBarButton.Visible = fVisible;
                }
            }

            if (mMsoPopupSubGroups.ContainsKey(msoTag))
            {
                if (mMsoPopupSubGroups[msoTag].mCommandBarPopup != null)
                {
                    mMsoPopupSubGroups[msoTag].mCommandBarPopup.Visible = fVisible;
                }
            }

            if (mMsoPopupGroups.ContainsKey(msoTag))
            {
                if (mMsoPopupGroups[msoTag].mCommandBarPopup != null)
                {
                    mMsoPopupGroups[msoTag].mCommandBarPopup.Visible = fVisible;
                }
            }
        }

        /// <summary>
        /// Only buttons take a picture here; a popup with the same tag is left alone. Both images
        /// come from getImage, which returns null for a kind it does not map.
        /// </summary>
        private void SetMsoControlPicture(string msoTag, MenuAndToolbar ePicture, MenuAndToolbar eMask)
        {
            if (mMsoCommandButtons.ContainsKey(msoTag))
            {
                if (mMsoCommandButtons[msoTag].mCommandBarButton != null)
                {
                    mMsoCommandButtons[msoTag].mCommandBarButton.Picture = this.getImage(ePicture);
                    mMsoCommandButtons[msoTag].mCommandBarButton.Mask = this.getImage(eMask);
                }
            }
        }

        /// <summary>
        /// Sets the caption in every map that holds the tag. A later text pass for a known tag
        /// overwrites a caption set here, because that pass replaces any non-empty caption.
        /// </summary>
        private void SetMsoControlCaption(string msoTag, string sCaption)
        {
            if (mMsoCommandButtons.ContainsKey(msoTag))
            {
                if (mMsoCommandButtons[msoTag].mCommandBarButton != null)
                {
                    mMsoCommandButtons[msoTag].mCommandBarButton.Caption = sCaption;
                }
            }

            if (mMsoPopupSubGroups.ContainsKey(msoTag))
            {
                if (mMsoPopupSubGroups[msoTag].mCommandBarPopup != null)
                {
                    mMsoPopupSubGroups[msoTag].mCommandBarPopup.Caption = sCaption;
                }
            }

            if (mMsoPopupGroups.ContainsKey(msoTag))
            {
                if (mMsoPopupGroups[msoTag].mCommandBarPopup != null)
                {
                    mMsoPopupGroups[msoTag].mCommandBarPopup.Caption = sCaption;
                }
            }
        }

        /// <summary>
        /// Aligns the license-dependent controls with Settings. Without a license, the schedule
        /// checks are forced (Contacts checked; Calendars and both sync triggers unchecked) and
        /// those controls are disabled. The Activate button's caption and icon follow the license
        /// kind, and the Help entries for trial, coupon and license details are shown or hidden.
        /// Any exception is logged and the remaining steps are skipped.
        /// </summary>
        private void VerifyLicence()
        {
            try
            {
                bool fIsLicensed = Settings.Instance.IsLicensed;

                // Set 0-level controls (Contacts without picture, License note and cleanup Sync settings)
                if (!fIsLicensed)
                {
                    // Only the visual check state changes here; no Settings value is written.
                    CheckMsoButton("ol4gmToolBarContactsMenuEnable", true);
                    CheckMsoButton("ol4gmMenuContactsMenuEnable", true);

                    CheckMsoButton("ol4gmToolBarCalendarsMenuEnable", false);
                    CheckMsoButton("ol4gmMenuCalendarsMenuEnable", false);

                    CheckMsoButton("ol4gmMenuSyncWithStart", false);
                    CheckMsoButton("ol4gmMenuSyncPeriodicaly", false);
                }

                EnableMsoControl("ol4gmToolBarContactsMenuEnable", fIsLicensed);
                EnableMsoControl("ol4gmMenuContactsMenuEnable", fIsLicensed);
                EnableMsoControl("ol4gmToolBarCalendarsMenuEnable", fIsLicensed);
                EnableMsoControl("ol4gmMenuCalendarsMenuEnable", fIsLicensed);
                EnableMsoControl("ol4gmMenuSyncWithStart", fIsLicensed);
                EnableMsoControl("ol4gmMenuSyncPeriodicaly", fIsLicensed);
                // The intervals entry needs both a checked periodic-sync button and a license. The
                // non-short-circuit & evaluates both operands, and both are plain reads.
                EnableMsoControl("ol4gmMenuIntervals", (IsCheckedMsoButton("ol4gmMenuSyncPeriodicaly") & fIsLicensed));

                // Set activate button
                // Change icon "Available, Trial, Trial is finished"
                if (!Settings.Instance.IsFullLicense)
                {
                    // Caption: an unlicensed state shows "Activate", and licensed but not full
                    // shows "License Information". The constructor's forced text pass runs before
                    // the first call here, so these English captions remain until a later language
                    // change triggers another pass.
                    SetMsoControlCaption("ol4gmToolBarHelpActivate",
                                                            ((fIsLicensed == false) ? "Activate" : "License Information"));

                    SetMsoControlCaption("ol4gmMenuHelpActivate",
                                                            ((fIsLicensed == false) ? "Activate" : "License Information"));

                    // Set Ico in the same manner
                    MenuAndToolbar eP = MenuAndToolbar.Free;
                    MenuAndToolbar eM = MenuAndToolbar.FreeMask;
                    if (Settings.Instance.IsFreeLicense)
                    {
                        eP = MenuAndToolbar.Free;
                        eM = MenuAndToolbar.FreeMask;
                    }
                    else if (Settings.Instance.IsTrialExpired)
                    {
                        eP = MenuAndToolbar.TrialEndl;
                        eM = MenuAndToolbar.TrialEndlMask;
                    }
                    else if (Settings.Instance.IsTrialLicense)
                    {
                        eP = MenuAndToolbar.Trial;
                        eM = MenuAndToolbar.TrialMask;
                    }

                    SetMsoControlPicture("ol4gmToolBarHelpActivate", eP, eM);
                    SetMsoControlPicture("ol4gmMenuHelpActivate", eP, eM);
                }

                // Activate is visible whenever the license is not full, and License Information
                // only when it is, so one of the two shows at a time.
                VisibleMsoControl("ol4gmToolBarHelpActivate", !Settings.Instance.IsFullLicense);
                VisibleMsoControl("ol4gmMenuHelpActivate", !Settings.Instance.IsFullLicense);

                VisibleMsoControl("ol4gmToolBarHelpRequestTrial", !fIsLicensed);
                VisibleMsoControl("ol4gmMenuHelpRequestTrial", !fIsLicensed);

                // The coupon entries appear only when ProductKeyStatus equals "EXPIRED";
                // string.Equals compares ordinally and is case-sensitive.
                VisibleMsoControl("ol4gmToolBarHelpRequestCoupon", Settings.Instance.ProductKeyStatus.Equals("EXPIRED"));
                VisibleMsoControl("ol4gmMenuHelpRequestCoupon", Settings.Instance.ProductKeyStatus.Equals("EXPIRED"));

                VisibleMsoControl("ol4gmToolBarHelpLcnsDetails", Settings.Instance.IsFullLicense);
                VisibleMsoControl("ol4gmMenuHelpLcnsDetails", Settings.Instance.IsFullLicense);
            }
            catch (Exception exRes)
            {

                InstallLogger.Log(string.Format("VerifyLicence failed:" + "\n"
                                            + "{0}" + "\n" + "{1}",
                                    exRes.Message, exRes.StackTrace), true);
            }
        }

        /// <summary>
        /// Maps a MenuAndToolbar kind to a resource bitmap and converts it to the IPictureDisp that
        /// Office buttons take. Several kinds share one bitmap. An unmapped kind returns null, and
        /// a resource or conversion failure shows a message box and also returns null.
        /// </summary>
        private stdole.IPictureDisp getImage(MenuAndToolbar ePicture)
        {
            stdole.IPictureDisp retVal = null;
            try
            {
                Bitmap lImg = null;
                switch (ePicture)
                {
                    case MenuAndToolbar.SyncNow:
                        lImg = Resources.synchronize_16x16;
                        break;
                    case MenuAndToolbar.SyncNowMask:
                        lImg = Resources.synchronize_16x16_mask;
                        break;
                    case MenuAndToolbar.Accounts:
                        lImg = Resources.accounts_16x16;
                        break;
                    case MenuAndToolbar.AccountsMask:
                        lImg = Resources.accounts_16x16_mask;
                        break;
                    case MenuAndToolbar.Other:
                        lImg = Resources.another_preferences_16;
                        break;
                    case MenuAndToolbar.OtherMask:
                        lImg = Resources.another_preferences_mask;
                        break;
                    case MenuAndToolbar.Contacts:
                    // The Contacts, Calendars and Tasks settings entries share one configure
                    // image; their masks share one mask image below.
                    case MenuAndToolbar.Calendars:
                    case MenuAndToolbar.Tasks:
                        lImg = Resources.configure_16;
                        break;
                    case MenuAndToolbar.ContactsMask:
                    case MenuAndToolbar.CalendarsMask:
                    case MenuAndToolbar.TasksMask:
                        lImg = Resources.configure_mask_16;
                        break;
                    case MenuAndToolbar.ContactsMenuEnable:
                    // Each Enable and Disable pair maps to the same image, so the two states
                    // cannot be told apart by picture.
                    case MenuAndToolbar.ContactsMenuDisable:
                        lImg = Resources.contacts_16;
                        break;
                    case MenuAndToolbar.CalendarsMenuEnable:
                    case MenuAndToolbar.CalendarsMenuDisable:
                        lImg = Resources.calendar_16;
                        break;
                    case MenuAndToolbar.TasksMenuEnable:
                    case MenuAndToolbar.TasksMenuDisable:
                        lImg = Resources.tasks_16;
                        break;
                    // The Contacts and Calendars masks share one bitmap, and EventLogMask reuses
                    // it too.
                    case MenuAndToolbar.ContactsMenuEnableMask:
                    case MenuAndToolbar.ContactsMenuDisableMask:
                    case MenuAndToolbar.CalendarsMenuEnableMask:
                    case MenuAndToolbar.CalendarsMenuDisableMask:
                        lImg = Resources.calendar_contacts_events_mask_16;
                        break;
                    case MenuAndToolbar.TasksMenuEnableMask:
                    case MenuAndToolbar.TasksMenuDisableMask:
                        lImg = Resources.tasks_16_mask;
                        break;
                    case MenuAndToolbar.Export:
                    case MenuAndToolbar.CalendarExport:
                        lImg = Resources.export_16x16;
                        break;
                    case MenuAndToolbar.ExportMask:
                    case MenuAndToolbar.CalendarExportMask:
                        lImg = Resources.export_16x16_mask;
                        break;
                    case MenuAndToolbar.Import:
                    case MenuAndToolbar.CalendarImport:
                        lImg = Resources.import_16x16;
                        break;
                    case MenuAndToolbar.ImportMask:
                    case MenuAndToolbar.CalendarImportMask:
                        lImg = Resources.import_16x16_mask;
                        break;
                    case MenuAndToolbar.FileAs:
                    case MenuAndToolbar.CalendarFixShiftedAppointments:
                        lImg = Resources.fix_shifted_events_16;
                        break;
                    case MenuAndToolbar.FixBirthday:
                        lImg = Resources.fix_birthday_16;
                        break;
                    case MenuAndToolbar.FileAsMask:
                    case MenuAndToolbar.CalendarFixShiftedAppointmentsMask:
                        lImg = Resources.fix_shifted_events_16_mask;
                        break;
                    case MenuAndToolbar.FixBirthdayMask:
                        lImg = Resources.fix_birthday_16_mask;
                        break;
                    case MenuAndToolbar.Activate:
                        lImg = Resources.license_16x16;
                        break;
                    case MenuAndToolbar.ActivateMask:
                        lImg = Resources.license_16x16_mask;
                        break;
                    case MenuAndToolbar.EventLog:
                        lImg = Resources.events_16x16;
                        break;
                    case MenuAndToolbar.EventLogMask:
                        lImg = Resources.calendar_contacts_events_mask_16;
                        break;
                    case MenuAndToolbar.SendFeedback:
                        lImg = Resources.feedback_16x16;
                        break;
                    case MenuAndToolbar.SendFeedbackMask:
                        lImg = Resources.feedback_16x16_mask;
                        break;
                    case MenuAndToolbar.Online:
                        lImg = Resources.online_16x16;
                        break;
                    case MenuAndToolbar.OnlineMask:
                        lImg = Resources.online_16x16_mask;
                        break;
                    case MenuAndToolbar.FAQ:
                        lImg = Resources.faq_16x16;
                        break;
                    case MenuAndToolbar.FAQMask:
                        lImg = Resources.faq_16x16_mask;
                        break;
                    case MenuAndToolbar.About:
                        lImg = Resources.about_16x16;
                        break;
                    case MenuAndToolbar.AboutMask:
                        lImg = Resources.about_16x16_mask;
                        break;
                    case MenuAndToolbar.AboutCompany:
                        lImg = Resources.about_company_16x16;
                        break;
                    case MenuAndToolbar.AboutCompanyMask:
                        lImg = Resources.about_company_16x16_mask;
                        break;
                    case MenuAndToolbar.Free:
                        lImg = Resources.free_16;
                        break;
                    case MenuAndToolbar.FreeMask:
                        lImg = Resources.free_16_mask;
                        break;
                    case MenuAndToolbar.Trial:
                        lImg = Resources.trial_16;
                        break;
                    case MenuAndToolbar.TrialMask:
                        lImg = Resources.trial_16_mask;
                        break;
                    case MenuAndToolbar.TrialEndl:
                        lImg = Resources.tria_end_16;
                        break;
                    case MenuAndToolbar.TrialEndlMask:
                        lImg = Resources.tria_end_16_mask;
                        break;
                    case MenuAndToolbar.RequestTrial:
                        lImg = Resources.request_trial_16;
                        break;
                    case MenuAndToolbar.RequestTrialMask:
                        lImg = Resources.request_trial_16_mask;
                        break;
                    case MenuAndToolbar.RequestCoupon:
                        // RequestCoupon reuses the request-trial images, and its mask below does
                        // the same.
                        lImg = Resources.request_trial_16;
                        break;
                    case MenuAndToolbar.RequestCouponMask:
                        lImg = Resources.request_trial_16_mask;
                        break;
                    case MenuAndToolbar.LcnsFull:
                        lImg = Resources.license_16x16;
                        break;
                    case MenuAndToolbar.LcnsFullMask:
                        lImg = Resources.license_16x16_mask;
                        break;
                    default:
                        // A kind not listed returns null directly and skips the conversion.
                        return (null);
                }

                // ConvertImage wraps AxHost.GetIPictureDispFromPicture to produce the OLE picture.
                retVal = ConvertImage.Convert(lImg);
            }
            catch (Exception exRes)
            {
                // Errors are shown in a message box rather than written to the log used elsewhere,
                // and the caller receives null.
                System.Windows.Forms.MessageBox.Show(exRes.Message);
            }

            return (retVal);
        }

        // No Notify Command Events setup, so finally we will change language only 
        // after opening new Outlook process
        // The method will translate menu part on the first of usage after setup too
        private void UpdateMsoCommandItemsText(bool initialTranslate = false)
        {
            // A pass runs when the Settings language differs from the last one applied or when
            // initialTranslate forces it; otherwise nothing changes. On a change,
            // TranslationManager is switched first, so every Translate() call below uses the new
            // language.
            bool fUpdateText = (mCurrentLanguage != Settings.Instance.Language);
            if (fUpdateText || initialTranslate)
            {
                // To get new translation
                if (fUpdateText)
                {
                    mCurrentLanguage = Settings.Instance.Language;
                    TranslationManager.Instance.ChangeLanguage(Settings.Instance.Language);
                }

                // To check next to translate
                string sTranslate = string.Empty;
                string sTooltipText = string.Empty;
                // The three maps are walked as one sequence: buttons, then sub-groups, then
                // groups. A tag present in two maps is processed twice, with the same translation
                // each time.
                foreach (var kvp in mMsoCommandButtons.Concat(mMsoPopupSubGroups.Concat(mMsoPopupGroups)))
                {
                    if (kvp.Value == null)
                    {
                        continue;
                    }

                    // Each entry holds either a button or a popup; an entry with neither is
                    // skipped.
                    if (kvp.Value.mCommandBarButton == null && kvp.Value.mCommandBarPopup == null)
                    {
                        continue;
                    }

                    sTranslate = string.Empty;
                    sTooltipText = string.Empty;
                    // The toolbar tag and the menu tag of the same item share a case. A tag
                    // without a case leaves both strings empty, so the assignments below change
                    // nothing for it.
                    switch (kvp.Key)
                    {
                        case "ol4gmMenuToolsSyncNow":
                        case "ol4gmToolBarSyncNow":
                        case "ol4gmMenuGeneralSyncNow":
                            sTranslate = "sync-now".Translate();
                            sTooltipText = "sync-now-screentip".Translate();
                            break;
                        case "ol4gmToolBarAccounts":
                        case "ol4gmMenuAccounts":
                            sTranslate = "Accounts".Translate();
                            sTooltipText = "accounts-screentip".Translate();
                            break;
                        case "ol4gmToolBarContactsMenu":
                        case "ol4gmMenuContactsMenu":
                            sTranslate = "Contacts".Translate();
                            break;
                        case "ol4gmToolBarContactsMenuSettings":
                        case "ol4gmMenuContactsMenuSettings":
                            sTranslate = "Configure Contacts Sync Options".Translate();
                            break;
                        case "ol4gmToolBarContactsMenuEnable":
                        case "ol4gmMenuContactsMenuEnable":
                            sTranslate = "enable-contacts-schedulesync".Translate("Enable Contacts to sync on Schedule");
                            break;
                        case "ol4gmToolBarCalendarsMenu":
                        case "ol4gmMenuCalendarsMenu":
                            sTranslate = "Calendars".Translate();
                            break;
                        case "ol4gmToolBarCalendarsMenuSettings":
                        case "ol4gmMenuCalendarsMenuSettings":
                            sTranslate = "Configure Calendars Sync Rules".Translate();
                            break;
                        case "ol4gmToolBarCalendarsMenuEnable":
                        case "ol4gmMenuCalendarsMenuEnable":
                            sTranslate = "enable-calendars-schedulesync".Translate("Enable Calendars to sync on Schedule");
                            break;
                        case "ol4gmToolBarTasksMenu":
                        case "ol4gmMenuTasksMenu":
                            sTranslate = "tasks".Translate("Tasks");
                            break;
                        case "ol4gmToolBarTasksMenuSettings":
                        case "ol4gmMenuTasksMenuSettings":
                            sTranslate = "configure-tasks-sync-rules".Translate("Configure Tasks Sync Rules");
                            break;
                        case "ol4gmToolBarTasksMenuEnable":
                        case "ol4gmMenuTasksMenuEnable":
                            sTranslate = "enable-tasks-schedulesync".Translate("Enable Tasks to sync on Schedule");
                            break;
                        case "ol4gmToolBarOther":
                        case "ol4gmMenuOtherSettings":
                            sTranslate = "Other".Translate();
                            break;
                        case "ol4gmToolBarHelpEventLog":
                        case "ol4gmMenuHelpEventLog":
                            sTranslate = "view-event-log".Translate();
                            sTooltipText = "view-event-log-screentip".Translate();
                            break;
                        case "ol4gmToolBarHelpActivate":
                        case "ol4gmMenuHelpActivate":
                            sTranslate = "activate".Translate();
                            sTooltipText = "activate-screentip".Translate();
                            break;
                        case "ol4gmToolBarHelp":
                        case "ol4gmMenuHelp":
                            sTranslate = "help".Translate();
                            break;
                        case "ol4gmToolBarHelpOnline":
                        case "ol4gmMenuHelpOnline":
                            sTranslate = "online".Translate();
                            sTooltipText = "online-screentip".Translate();
                            break;
                        case "ol4gmToolBarHelpFAQ":
                        case "ol4gmMenuHelpFAQ":
                            sTranslate = "frequently-asked-questions".Translate();
                            sTooltipText = "frequently-asked-questions-screentip".Translate();
                            break;
                        case "ol4gmToolBarHelpFeedback":
                        case "ol4gmMenuHelpFeedback":
                            sTranslate = "send-feedback".Translate();
                            sTooltipText = "send-feedback-screentip".Translate();
                            break;
                        case "ol4gmToolBarHelpRequestTrial":
                        case "ol4gmMenuHelpRequestTrial":
                            sTranslate = "request-trial-key".Translate();
                            sTooltipText = "request-trial-key-tooltip".Translate();
                            break;
                        case "ol4gmToolBarHelpRequestCoupon":
                        case "ol4gmMenuHelpRequestCoupon":
                            sTranslate = "licexpdcouponbtn".Translate();
                            sTooltipText = "licexpdcouponbtn-tip".Translate();
                            break;
                        case "ol4gmToolBarHelpLcnsDetails":
                        case "ol4gmMenuHelpLcnsDetails":
                            sTranslate = "license-information".Translate();
                            break;
                        case "ol4gmToolBarHelpAbout":
                        case "ol4gmMenuHelpAbout":
                            sTranslate = "about".Translate();
                            sTooltipText = "about-screentip".Translate();
                            break;
                        case "ol4gmToolBarHelpAboutCompany":
                        case "ol4gmMenuHelpAboutCompany":
                            sTranslate = "about-company".Translate("About Dorrizo");
                            break;
                        case "ol4gmMenuSchedule":
                            sTranslate = "Sync Schedule".Translate();
                            break;
                        case "ol4gmMenuSyncWithStart":
                            sTranslate = "Sync when Outlook starts".Translate();
                            break;
                        case "ol4gmMenuSyncPeriodicaly":
                            sTranslate = "Sync when Outlook is running".Translate();
                            break;
                        case "ol4gmMenuIntervals":
                            sTranslate = "Sync Schedule Intervals".Translate();
                            break;
                        case "ol4gmMenuEvery5Minutes":
                        case "ol4gmMenuEvery30Minutes":
                        case "ol4gmMenuEveryHour":
                        case "ol4gmMenuEvery2Hours":
                        case "ol4gmMenuEvery4Hours":
                        case "ol4gmMenuEvery8Hours":
                        case "ol4gmMenuEvery12Hours":
                        case "ol4gmMenuEvery24Hours":
                            // A schedule period item takes its caption from the Description
                            // attribute of the EnumSchedulePeriod member whose msoTag attribute
                            // matches the tag.
                            sTranslate = GetDescriptionFromTag<EnumSchedulePeriod>(kvp.Key);
                            break;
                        case "ol4gmMenuTools":
                            sTranslate = "tools".Translate();
                            sTooltipText = "tools-screentip".Translate();
                            break;
                        case "ol4gmMenuBackupContacts":
                            sTranslate = "Contacts".Translate();
                            break;
                        case "ol4gmMenuBackupCakendars":
                            sTranslate = "Calendars".Translate();
                            break;
                        case "ol4gmMenuBackupTasks":
                            sTranslate = "Tasks".Translate();
                            break;
                        case "ol4gmMenuExport":
                            sTranslate = "Export".Translate();
                            sTooltipText = "export-contacts-screentip".Translate();
                            break;
                        case "ol4gmMenuCalendarExport":
                            sTranslate = "Export".Translate();
                            sTooltipText = "export-events-screentip".Translate();
                            break;
                        case "ol4gmMenuTasksExport":
                            sTranslate = "Export".Translate();
                            sTooltipText = "export-tasks-screentip".Translate();
                            break;
                        case "ol4gmMenuImport":
                            sTranslate = "Import".Translate();
                            sTooltipText = "import-contacts-screentip".Translate();
                            break;
                        case "ol4gmMenuCalendarImport":
                            sTranslate = "Import".Translate();
                            sTooltipText = "import-events-screentip".Translate();
                            break;
                        case "ol4gmMenuTasksImport":
                            sTranslate = "Import".Translate();
                            sTooltipText = "import-tasks-screentip".Translate();
                            break;
                        case "ol4gmMenuFileAs":
                            sTranslate = "Generate FileAs".Translate();
                            sTooltipText = "generate-fileas-screentip".Translate();
                            break;
                        case "ol4gmMenuFixBirthday":
                            sTranslate = "setting-google-birthdays".Translate();
                            sTooltipText = "you-can-setup-google-contact-birthdays".Translate();
                            break;
                        case "ol4gmMenuCalendarFixShiftedAppointments":
                            sTranslate = "Fix Shifted Appointments".Translate();
                            break;
                    }

                    // AutoTranslations
                    // Translation "screentip"
                    if (kvp.Value.mCommandBarButton != null
                        && !string.IsNullOrEmpty(kvp.Value.mCommandBarButton.Caption)
                        && !string.IsNullOrEmpty(sTranslate))
                    {
                        // Text is replaced only when the control already has non-empty text and a
                        // translation exists. Example: the toolbar Accounts button has both a
                        // caption and a tooltip, so both take the "Accounts" and
                        // "accounts-screentip" translations. The Contacts schedule item has an
                        // empty tooltip, so its tooltip stays empty.
                        kvp.Value.mCommandBarButton.Caption = sTranslate;
                    }
                    if (kvp.Value.mCommandBarButton != null
                        && !string.IsNullOrEmpty(kvp.Value.mCommandBarButton.TooltipText)
                        && !string.IsNullOrEmpty(sTooltipText))
                    {
                        kvp.Value.mCommandBarButton.TooltipText = sTooltipText;
                    }
                    if (kvp.Value.mCommandBarPopup != null
                        && !string.IsNullOrEmpty(kvp.Value.mCommandBarPopup.Caption)
                        && !string.IsNullOrEmpty(sTranslate))
                    {
                        kvp.Value.mCommandBarPopup.Caption = sTranslate;
                    }
                    if (kvp.Value.mCommandBarPopup != null
                        && !string.IsNullOrEmpty(kvp.Value.mCommandBarPopup.TooltipText)
                        && !string.IsNullOrEmpty(sTooltipText))
                    {
                        kvp.Value.mCommandBarPopup.TooltipText = sTooltipText;
                    }
                }
            }
        }

        /// <summary>
        /// Finds the public field of enum T whose msoTag attribute text equals the given tag and
        /// returns its translated Description text. A non-enum T, no matching field, or a matching
        /// field without a Description gives an empty string. An attribute error on one field is
        /// swallowed, and the search continues with the next field.
        /// </summary>
        public static string GetDescriptionFromTag<T>(string lmsoTag)
        {
            Type type = typeof(T);
            if (!type.IsEnum)
            {
                return (string.Empty);
            }

            foreach (var field in type.GetFields())
            {
                try
                {
                    var attribute =
                        Attribute.GetCustomAttribute(field, typeof(Constants.Description))
                        as Constants.Description;

                    var msoTag =
                        Attribute.GetCustomAttribute(field, typeof(Constants.msoTag))
                        as msoTag;

                    // The first matching field wins.
                    if (msoTag != null && msoTag.Text == lmsoTag && attribute != null)
                    {
                        return (attribute.Text.Translate());
                    }
                    
                }
                catch (Exception)
                {
                    // Do Nothing
                }
            }

            return (string.Empty);
        }

        #endregion functions

        #region events

        // All below handlers has also been attached
        // on AddinActionsManager.Attach...(SettingsForms) component

        // Update all controls listed at Start, so "Checked" buttons
        // will be affected too
        // Call after modification settings
        public void UpdateMsoCommandItems()
        {
            // Setup Line 2
            AddinActionsManager.Instance.UpdateContactsEnableCheckBox(GetMsoButton("ol4gmToolBarContactsMenuEnable"));
            // Each call passes the registered button, or null when its tag was never created. The
            // toolbar copies are refreshed first, then the menu copies.
            AddinActionsManager.Instance.UpdateCalendarsEnableCheckBox(GetMsoButton("ol4gmToolBarCalendarsMenuEnable"));
            AddinActionsManager.Instance.UpdateTasksEnableCheckBox(GetMsoButton("ol4gmToolBarTasksMenuEnable"));

            // Setup Line 4
            AddinActionsManager.Instance.UpdateContactsEnableCheckBox(GetMsoButton("ol4gmMenuContactsMenuEnable"));
            AddinActionsManager.Instance.UpdateCalendarsEnableCheckBox(GetMsoButton("ol4gmMenuCalendarsMenuEnable"));
            AddinActionsManager.Instance.UpdateTasksEnableCheckBox(GetMsoButton("ol4gmMenuTasksMenuEnable"));
            AddinActionsManager.Instance.UpdateSyncOnStartCheckBox(GetMsoButton("ol4gmMenuSyncWithStart"));
            AddinActionsManager.Instance.UpdateSyncOnScheduleCheckBox(GetMsoButton("ol4gmMenuSyncPeriodicaly"));
            // The intervals entry follows the check state of the periodic-sync button as it was
            // just refreshed; VerifyLicence later also requires a license for it.
            EnableMsoControl("ol4gmMenuIntervals", IsCheckedMsoButton("ol4gmMenuSyncPeriodicaly"));

            // Uncheck old Schedule settings
            EnumUtlity.GetAllMsoTags(typeof(EnumSchedulePeriod)).ForEach(x => CheckMsoButton(x, false));

            // Activate Preferences -> Schedule\NotRunningOutlook/Every_xx_Minutes
            string sTag = string.Empty;
            // The name of the current SchedulePeriod value selects its enum field, and that
            // field's msoTag attribute names the button to check. Example: if the attribute read
            // "ol4gmMenuEveryHour", all period buttons are unchecked first and then only that one
            // is checked. A missing attribute or empty text leaves every period unchecked.
            msoTag lMsoTag = Attribute.GetCustomAttribute(typeof(EnumSchedulePeriod).GetField(Settings.Instance.SchedulePeriod.ToString()), typeof(msoTag)) as msoTag;
            if (lMsoTag != null)
            {
                sTag = lMsoTag.Text;
            }
            if (!string.IsNullOrEmpty(sTag))
            {
                CheckMsoButton(sTag, true);
            }

            // If Product is not activated we will uncheck all Sync On ... and other

            // Set 0-level controls (Contacts, License note, Settings cleanup)
            VerifyLicence();
            // VerifyLicence runs first, so its forced check states are in place before the icon
            // buttons read them. Each icon button looks checked only when its schedule item is
            // checked and sync on start or sync on schedule is enabled. For example, a checked
            // Contacts item with both triggers off gives the unchecked look.
            CheckContactsMsoButton(IsCheckedMsoButton("ol4gmToolBarContactsMenuEnable")
                && (Settings.Instance.IsSyncOnStart || Settings.Instance.IsSyncOnSchedule));
            CheckCalendarsMsoButton(IsCheckedMsoButton("ol4gmToolBarCalendarsMenuEnable")
                && (Settings.Instance.IsSyncOnStart || Settings.Instance.IsSyncOnSchedule));
            CheckTasksMsoButton(IsCheckedMsoButton("ol4gmToolBarTasksMenuEnable")
                && (Settings.Instance.IsSyncOnStart || Settings.Instance.IsSyncOnSchedule));

            // To Update text language on All controls
            UpdateMsoCommandItemsText();
            
            return;
        }

        /// <summary>
        /// Saves toolbar visibility and position with the default fSavePosition = true; nothing is
        /// written when none of the five values changed.
        /// </summary>
        public void olCommandBars_OnUpdate()
        {
            saveOl4GmCommandBarSettings();
        }

        /// <summary>
        /// Passes its own method name as the argument to RemoveOwnMenuAndToolbar.
        /// </summary>
        private void olExplorer_Close()
        {
            this.RemoveOwnMenuAndToolbar("olExplorer_Close");
        }

        // Synchronization source, source conflict
        // Contacts, Calendars, Both, ...
        public void UpdateSourceConflictControls()
        {
            // c enables or disables the three conflict options together. GmailOnly and OutlookOnly
            // disable them and Both enables them; any other SourceType leaves them as they are.
            Action<bool> c = ConflictState =>
            {
                EnableMsoControl("ol4gmMenuReplaceOutlook", ConflictState);
                EnableMsoControl("ol4gmMenuLeaveOutlook", ConflictState);
                EnableMsoControl("ol4gmMenuRecentlyUpdated", ConflictState);
            };

            switch (Settings.Instance.SourceType)
            {
                case Constants.EnumContactsSourceTypes.GmailOnly:
                    c(false); // "ol4gmMenuGmailOnly"
                    break;

                case Constants.EnumContactsSourceTypes.OutlookOnly:
                    c(false); // "ol4gmMenuOutlookOnly"
                    break;

                case Constants.EnumContactsSourceTypes.Both:
                    // Synchronizing both Gmail and Outlook sets (ol4gmMenuBothGmailOutlook)
                    c(true);
                    break;
            }
        }

        // Setup sync source
        public void SyncSourceItemClick(CommandBarButton Ctrl, ref bool CancelDefault)
        {
            // The source items act as a radio group: all three are unchecked, Settings is updated,
            // and then the clicked one is checked. Each source also selects a matching conflict
            // rule through SyncConflictsItemClick, using a local flag so the caller's
            // CancelDefault is untouched. Example: clicking Outlook-only stores OutlookOnly and
            // checks Leave Outlook, and then all three conflict options are disabled.
            CheckMsoButton("ol4gmMenuGmailOnly", false);
            CheckMsoButton("ol4gmMenuOutlookOnly", false);
            CheckMsoButton("ol4gmMenuBothGmailOutlook", false);

            bool CancelDefault2 = false;
            if (Ctrl.Tag.Equals("ol4gmMenuGmailOnly"))
            {
                Settings.Instance.SourceType = Constants.EnumContactsSourceTypes.GmailOnly;
                // Also check Conflict replace Outlook
                SyncConflictsItemClick("ol4gmMenuReplaceOutlook", ref CancelDefault2);

            }
            else if (Ctrl.Tag.Equals("ol4gmMenuOutlookOnly"))
            {
                Settings.Instance.SourceType = Constants.EnumContactsSourceTypes.OutlookOnly;
                // Also check Conflict leave Outlook
                SyncConflictsItemClick("ol4gmMenuLeaveOutlook", ref CancelDefault2);
            }
            else if (Ctrl.Tag.Equals("ol4gmMenuBothGmailOutlook"))
            {
                Settings.Instance.SourceType = Constants.EnumContactsSourceTypes.Both;
                // Also check Conflict recently updated
                SyncConflictsItemClick("ol4gmMenuRecentlyUpdated", ref CancelDefault2);
            }
            CheckMsoButton(Ctrl.Tag, true);

            // Whether the conflict options are enabled is recomputed from the SourceType just
            // stored.
            this.UpdateSourceConflictControls();
        }

        // Setup sync conflict
        public void SyncConflictsItemClick(CommandBarButton Ctrl, ref bool CancelDefault)
        {
            // Forwards the clicked button's Tag to the string overload.
            this.SyncConflictsItemClick(Ctrl.Tag, ref CancelDefault);
        }
        /// <summary>
        /// The conflict options act as a radio group: all three are unchecked, ConflictType is set
        /// for a recognised tag, and then that tag is checked. An unrecognised tag leaves
        /// ConflictType unchanged and, if it is not registered, checks nothing.
        /// </summary>
        public void SyncConflictsItemClick(string tag, ref bool CancelDefault)
        {
            CheckMsoButton("ol4gmMenuReplaceOutlook", false);
            CheckMsoButton("ol4gmMenuLeaveOutlook", false);
            CheckMsoButton("ol4gmMenuRecentlyUpdated", false);
            if (tag.Equals("ol4gmMenuReplaceOutlook"))
            {
                Settings.Instance.ConflictType = Constants.EnumConflictTypes.ReplaceOutlook;
            }
            else if (tag.Equals("ol4gmMenuLeaveOutlook"))
            {
                Settings.Instance.ConflictType = Constants.EnumConflictTypes.LeaveOutlook;
            }
            else if (tag.Equals("ol4gmMenuRecentlyUpdated"))
            {
                Settings.Instance.ConflictType = Constants.EnumConflictTypes.RecentlyUpdated;
            }

            CheckMsoButton(tag, true);
        }

        // Ol4GmScheduleInterval_Click    
        public void SyncScheduleItemClick(CommandBarButton Ctrl, ref bool CancelDefault)
        {
            // Get Schedule msoTag list
            List<string> lSchedule = EnumUtlity.GetAllMsoTags(typeof(EnumSchedulePeriod));

            // Two toggles and one radio group share this handler. Sync-with-start flips
            // IsSyncOnStart and mirrors it on the button. The periodic item flips
            // IsSyncOnSchedule, re-applies the scheduler and enables the intervals entry to match.
            // A period item unchecks all period tags, stores the period found through its msoTag,
            // updates the scheduler with the current on/off flag and checks itself; choosing a
            // period while scheduling is off only stores it.
            if (Ctrl.Tag.Equals("ol4gmMenuSyncWithStart"))
            {
                Settings.Instance.IsSyncOnStart = !(Settings.Instance.IsSyncOnStart);
                CheckMsoButton(Ctrl.Tag, Settings.Instance.IsSyncOnStart);
            }
            else if (Ctrl.Tag.Equals("ol4gmMenuSyncPeriodicaly"))
            {
                Settings.Instance.IsSyncOnSchedule = !(Settings.Instance.IsSyncOnSchedule);
                // The scheduler receives the new flag together with the stored period, so turning
                // scheduling back on reuses the period chosen last.
                SyncScheduler.Instance.UpdateSchedule(
                                            Settings.Instance.IsSyncOnSchedule, Settings.Instance.SchedulePeriod);
                CheckMsoButton(Ctrl.Tag, Settings.Instance.IsSyncOnSchedule);
                EnableMsoControl("ol4gmMenuIntervals", Settings.Instance.IsSyncOnSchedule);
            }
            // if one of periods
            else if (lSchedule.IndexOf(Ctrl.Tag) >= 0)
            {
                // Remove check on other controls
                lSchedule.ForEach(x => CheckMsoButton(x, false));

                // Setup the setting value
                Settings.Instance.SchedulePeriod = EnumUtlity.GetEnumValueByMsoTag<EnumSchedulePeriod>(Ctrl.Tag);
                // Start the schedule with new setup
                SyncScheduler.Instance.UpdateSchedule(
                                            Settings.Instance.IsSyncOnSchedule, Settings.Instance.SchedulePeriod);

                // Setup check mark
                CheckMsoButton(Ctrl.Tag, true);
            }
        }

        #endregion events

        #region Internal Structures

        /// <summary>
        /// Holds one Office control: the constructor used decides whether mCommandBarPopup or
        /// mCommandBarButton is set, and the other stays null. Each helper checks the field that
        /// matches the map it searches, and the text pass skips an entry that has neither.
        /// </summary>
        public class OfficeCommandBarControl
        {
            public CommandBarPopup mCommandBarPopup;
            public CommandBarButton mCommandBarButton;

            public OfficeCommandBarControl(CommandBarPopup lCommandBarPopup)
            {
                this.mCommandBarPopup = lCommandBarPopup;
            }

            public OfficeCommandBarControl(CommandBarButton lCommandBarButton)
            {
                this.mCommandBarButton = lCommandBarButton;
            }
        }

        /// <summary>
        /// Knowledge Base to Convert *.PNG to Microsoft Office image type 
        /// </summary>
        public sealed class ConvertImage : AxHost
        {
            /// <summary>
            /// The private constructor passes a null CLSID to AxHost and is never called; the class
            /// is used only through its static Convert.
            /// </summary>
            private ConvertImage()
                : base((string)null)
            {
                // Empty
            }
            /// <summary>
            /// Deriving from AxHost exposes its protected static GetIPictureDispFromPicture, which
            /// turns a System.Drawing image into an OLE IPictureDisp that can be used as a
            /// CommandBarButton Picture or Mask.
            /// </summary>
            public static stdole.IPictureDisp Convert(Image image)
            {
                return (stdole.IPictureDisp)AxHost.GetIPictureDispFromPicture(image);
            }
        }

        #endregion Internal Structures
        // End of class    
    }
}
