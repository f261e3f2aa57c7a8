using System;
using System.Runtime.InteropServices;

using RalneLia.Factories.Outlook;

using Microsoft.Office.Interop.Outlook;
using System.Threading;

using Extensibility;
using RalneLia.Communication;
using InstallHelpers;
using Shared.Managers;

namespace RalneLia.Connect
{
    /// <summary>
    /// The entry point class of the Outlook Add-In.
    /// </summary>
    [Guid("C377FB97-6DE2-47E6-A609-BAAC3820ED8D"), ProgId("RalneLia.Connect.IDTExt")]
    public partial class ol4gm : IDTExtensibility2
    {

        /// <summary>
        /// Guards UnloadAddin, which OnBeginShutdown and OnDisconnection both call.
        /// </summary>
        private static object mSyncAccessLockObject = new object();

        /// <summary>
        /// The add-in's own Tools menu group, menu and toolbar on Outlook 2003; null until the active
        /// explorer's CommandBars exist, and on other versions.
        /// </summary>
        Addin.Common.Configuration.MenuToolBar mMenuAndToolbarItems = null;

        /// <summary>
        /// Holds a reference to the PropertyPages collection for the current session.
        /// </summary>
        PropertyPages m_olPropertyPages = null;
        /// <summary>
        /// The Outlook Application object provided by this COM Add-In through OnConnection.
        /// </summary>
        Microsoft.Office.Interop.Outlook.Application m_olApplication = null;

        /// <summary>
        /// Executes add-in constructor code.
        /// </summary>
        public ol4gm() {
        }

        /// <summary>
        /// Timer that waits until the active explorer provides its CommandBars.
        /// </summary>
        System.Windows.Forms.Timer timerActiveExplorerCommandBars = null;

        /// <summary>
        /// Adds the add-in specific menu and toolbar items to the Outlook UI.
        /// </summary>
        void AddMenuItem()
        {

            // Toolbar items are only built for major version 11; any other version returns here
            // and never reaches the scheduler setup below.
            if (OutlookFactory.MajorVersion != 11)
            {
                return;
            }

            // The active explorer may not exist or may not expose its CommandBars yet this early,
            // so the check falls back to polling.
            if (OutlookFactory.Application.ActiveExplorer() != null && OutlookFactory.Application.ActiveExplorer().CommandBars != null)
            {
                mMenuAndToolbarItems = new Addin.Common.Configuration.MenuToolBar(OutlookFactory.Application);

                #region Hook the callback for the UpdateControls method to the RalneLia.Factories.Outlook.OutlookFactory.GlobalsToolbarUpdateControls event
                // Set before the schedulers start so toolbar update requests can reach this
                // instance.
                OutlookFactory.GlobalsToolbarUpdateControls = new OutlookFactory.ToolbarUpdateControlsDelegate(this.ToolbarUpdateControls);
                #endregion

                // The schedulers receive the toolbar refresh as their callback, so they can update
                // the command items.
                SyncManager.InitializeCoreSchedulers(new Action(mMenuAndToolbarItems.UpdateMsoCommandItems));
            }
            else
            {
                this.timerActiveExplorerCommandBars = new System.Windows.Forms.Timer();
                this.timerActiveExplorerCommandBars.Tick += new System.EventHandler(this.CheckActiveExplorerCommandBars);
                // Polls every 100 ms on the UI thread.
                this.timerActiveExplorerCommandBars.Interval = 100;
                this.timerActiveExplorerCommandBars.Start();
            }
        }

        /// <summary>
        /// Counts timer ticks; after 51 ticks, roughly five seconds at 100 ms, polling gives up.
        /// </summary>
        int nTimerActiveExplorerCommandBars = 0;
        void CheckActiveExplorerCommandBars(object sender, EventArgs e)
        {
            if (OutlookFactory.Application.ActiveExplorer() != null && OutlookFactory.Application.ActiveExplorer().CommandBars != null)
            {
                // Stopped first so a later tick cannot build the toolbar a second time.
                this.timerActiveExplorerCommandBars.Stop();

                mMenuAndToolbarItems = new Addin.Common.Configuration.MenuToolBar(OutlookFactory.Application);

                #region Hook the callback for the UpdateControls method to the RalneLia.Factories.Outlook.OutlookFactory.GlobalsToolbarUpdateControls event
                OutlookFactory.GlobalsToolbarUpdateControls = new OutlookFactory.ToolbarUpdateControlsDelegate(this.ToolbarUpdateControls);
                #endregion

                SyncManager.InitializeCoreSchedulers(new Action(mMenuAndToolbarItems.UpdateMsoCommandItems));
            }

            // This increment also runs on the tick that succeeded, but the timer is already
            // stopped by then.
            this.nTimerActiveExplorerCommandBars++;
            // On timeout the schedulers still start, but with no toolbar callback.
            if (this.nTimerActiveExplorerCommandBars > 50)
            {
                this.timerActiveExplorerCommandBars.Stop();
                SyncManager.InitializeCoreSchedulers(null);
            }
        }

        #region Implementation of Extensibility.IDTExtensibility2

        /// <summary>
        /// Implements the Extensibility.IDTExtensibility2 method: Outlook hands over its Application.
        /// The Application is kept here and in OutlookFactory (set once per process), the Outlook
        /// version is recorded for the shared helpers, the options page is offered whenever the
        /// Options dialog opens, and the menu and toolbar are built (Outlook 2003 only).
        /// </summary>
        public void OnConnection(object Application, ext_ConnectMode ConnectMode, object AddInInst, ref Array custom)
        {
            InstallLogger.LogExtended(string.Format("ol4gm.OnConnection: connecting ({0}) ...", ConnectMode));
            try
            {
                m_olApplication = Application as Microsoft.Office.Interop.Outlook.Application;
                if (m_olApplication == null)
                {
                    InstallLogger.Log("ol4gm.OnConnection: the host gave no Outlook Application; the add-in stays idle.", true);
                    return;
                }

                OutlookFactory.Application = m_olApplication;
                Shared.InstallHelpers.OutlookInfo.SetOutlookInfo(m_olApplication.Version);

                m_olApplication.OptionsPagesAdd += new ApplicationEvents_11_OptionsPagesAddEventHandler(this.AddOwnPropertyPage);

                AddMenuItem();
                InstallLogger.LogExtended("ol4gm.OnConnection: connected.");
            }
            catch (Exception exConnect)
            {
                InstallLogger.Log(string.Format("ol4gm.OnConnection failed:{2}{0}{2}{1}",
                    exConnect.Message, exConnect.StackTrace, System.Environment.NewLine), true);
                throw;
            }
        }

        /// <summary>
        /// Implements the Extensibility.IDTExtensibility2 method.
        /// </summary>
        /// 
        public void OnDisconnection(ext_DisconnectMode disconnectMode, ref Array custom)
        {
            // Both OnDisconnection and OnBeginShutdown call UnloadAddin, so it can run twice in
            // one session.
            UnloadAddin();
        }

        /// <summary>
        /// Implements the Extensibility.IDTExtensibility2 method.
        /// </summary>
        /// 
        public void OnBeginShutdown(ref Array custom)
        {
            UnloadAddin();
        }
        /// <summary>
        /// Implements the Extensibility.IDTExtensibility2 method.
        /// </summary>
        public void OnAddInsUpdate(ref Array custom) { }
        /// <summary>
        /// Implements the Extensibility.IDTExtensibility2 method.
        /// </summary>
        public void OnStartupComplete(ref Array custom) { }
        #endregion

        /// <summary>
        /// Declares and registers an event handler to add a new PropertyPage on the Outlook Options Dialog/Property Pages.
        /// </summary>
        internal void AddOwnPropertyPage(PropertyPages propertyPages)
        {
            // The collection is stored even when null; a page is only added when it is non-null.
            this.m_olPropertyPages = propertyPages;
            if (this.m_olPropertyPages != null)
            {
                this.m_olPropertyPages.Add(new AddinPropertyPage(), "RalneLia");
            }
        }

        /// <summary>
        /// Undoes OnConnection. OnBeginShutdown and OnDisconnection both call it, so a second call
        /// finds everything already released and does nothing. The schedulers that AddMenuItem
        /// started have no stop method and end with Outlook's process.
        /// </summary>
        void UnloadAddin()
        {
            lock (mSyncAccessLockObject)
            {
                if (this.timerActiveExplorerCommandBars != null)
                {
                    this.timerActiveExplorerCommandBars.Stop();
                    this.timerActiveExplorerCommandBars.Tick -= new System.EventHandler(this.CheckActiveExplorerCommandBars);
                    this.timerActiveExplorerCommandBars.Dispose();
                    this.timerActiveExplorerCommandBars = null;
                }

                if (mMenuAndToolbarItems != null)
                {
                    mMenuAndToolbarItems.RemoveOwnMenuAndToolbar("UnloadAddin");
                    mMenuAndToolbarItems = null;
                }
                // The set-once hook would keep calling this instance; a later connection sets its own.
                OutlookFactory.m_GlobalsToolbarUpdateControls -= new OutlookFactory.ToolbarUpdateControlsDelegate(this.ToolbarUpdateControls);

                if (m_olApplication != null)
                {
                    try
                    {
                        m_olApplication.OptionsPagesAdd -= new ApplicationEvents_11_OptionsPagesAddEventHandler(this.AddOwnPropertyPage);
                    }
                    catch (Exception exEvents)
                    {
                        InstallLogger.Log(string.Format("ol4gm.UnloadAddin: removing the OptionsPagesAdd handler failed:{2}{0}{2}{1}",
                            exEvents.Message, exEvents.StackTrace, System.Environment.NewLine), true);
                    }
                }

                InteropMarshal.ReleaseComObject(ref m_olPropertyPages);
                InteropMarshal.ReleaseComObject(ref m_olApplication);
                OutlookFactory.ResetApplication();
            }
        }

        /// <summary>
        /// Callback invoked whenever an UpdateControls event is raised.
        /// Before this code is executed for outlook versions 11 and 12 CommandBars must be initialized (options button shown).
        /// </summary>
        public void ToolbarUpdateControls()
        {
            // Stays null until the CommandBars become available, and for hosts other than version
            // 11.
            if (mMenuAndToolbarItems != null)
            {
                mMenuAndToolbarItems.UpdateMsoCommandItems();
            }
        }
    }
}
