/*
 * Runs periodic update checks on a Windows Forms timer and reports installation data with them.
 * After Initialize, the first tick comes after 160 seconds and later ticks come every four hours.
 * A tick runs the public update check when 20 hours have passed since the stored check date, or at
 * once when the running version is newer than the stored checked version. The check gathers the
 * edition, key and sync counts and hands them to the sync manager. The same check runs on a new
 * thread whenever settings invoke the registered post-action.
 */
using System;
using System.Net;
using System.Windows.Forms;
using System.Xml.Linq;
using Addin.Common.Configuration;
using InstallHelpers;
using RalneLia.Communication;
using Shared;
using Shared.Constants;
using Shared.Core;
using Shared.Managers;

namespace Addin.Common.Core {
  public class ProductUpdater {
    static private ProductUpdater instance = null;
    private object RequestSyncObject = new object();
    private Timer timer;
    private bool mIsRequestSended;

    public ProductUpdater() {

      // Registering here lets settings trigger an update check as soon as the singleton exists,
      // even before the timer starts.
      Settings.Instance.UpdatedPostAction = new Action<bool>(this.LicenseUpdatedPostAction);

      this.timer = new Timer();
      // The timer stays idle until Initialize is called.
      this.timer.Stop();
      this.timer.Tick += new EventHandler(this.PingProductInstanceAndPublicUpdate);
    }

    public void SetUpdatePostAction() {
    }

    public void Initialize() {
      this.timer.Stop();
      this.timer.Interval = 160000; // Start Ping 
      this.timer.Start();
    }

    private void SendRequest()
    {
      String strRequestNext;

      String strActualVesionXmlUrlCustom;

      strActualVesionXmlUrlCustom = "http://updates.example/downloads/ActualVersion.xml";

      var OL4GM_LatestVersion = new Version(Settings.Instance.LatestProductVersion);
      var OL4GM_CheckedVersion = new Version(Settings.Instance.CheckedProductVersion);

      using (var c = new WebClient()) {
        // WebClient exp
        c.DownloadStringCompleted += new DownloadStringCompletedEventHandler((s, ee) => {
          InstallLogger.LogExtended(
            String.Format("SendRequest.DownloadStringCompleted."), false);

          if (ee.Error != null) {
            mIsRequestSended = false;
            return;
          }

          try {
            // The check date is stored before parsing, so a response that fails to parse still
            // counts as a check for the 20-hour rule.
            Settings.Instance.LatestProductUpdateDate = DateTime.Now;

            // https://stackoverflow.com/questions/1117860/parse-xmldocument-to-linq-xdocument
            var xdoc = XDocument.Parse(ee.Result);
            if (xdoc != null && xdoc.Root != null) {
              var xeProgram_Info = xdoc.Root.Element("Program_Info");
              if ((xeProgram_Info != null) && (xeProgram_Info.Element("Program_Version") != null)) {
                String strVersion2 = xeProgram_Info.Element("Program_Version").Value;
                OL4GM_LatestVersion = new Version(strVersion2);
                // Only a version newer than the stored checked version is recorded, and the What's
                // New text is kept only when it is present and non-empty.
                if (OL4GM_LatestVersion > OL4GM_CheckedVersion) {
                  Settings.Instance.LatestProductVersion = strVersion2;
                  if (xeProgram_Info.Element("Program_WhatsNew") != null && !String.IsNullOrEmpty(xeProgram_Info.Element("Program_WhatsNew").Value)) {
                    Settings.Instance.LatestProductWhatsNew = xeProgram_Info.Element("Program_WhatsNew").Value;

                    InstallLogger.LogExtended(
                      String.Format("SendRequest.DownloadStringCompleted. {0}.", Settings.Instance.LatestProductWhatsNew), false);
                  }
                  mIsRequestSended = false;
                  return;
                }

              }
            }
          }
          catch (Exception) { }

          // The early returns also clear the request flag, and a parse error that is swallowed
          // falls through to this line, so the flag is reset on each completed download.
          mIsRequestSended = false;
        });

        // Operation exp 
        try {
          strRequestNext = strActualVesionXmlUrlCustom;
          InstallLogger.LogExtended(
            string.Format("SendRequest.DownloadStringAsync. {0}.", strRequestNext),
            false);

          c.DownloadStringAsync(new Uri(strRequestNext));
        }
        catch (Exception) {
          return;
        }
      }
    }

    private void PingProductInstanceAndPublicUpdate(object sender, EventArgs e) {
      // Stopping first keeps the timer from ticking again while the check runs; from the first
      // tick on, the interval is four hours.
      this.timer.Stop();

      int iPingPeriod = 240 * 60 * 1000; // 4 hours
      this.timer.Interval = iPingPeriod;

      short sHours = 20; // 20 hours from last request
      double dPingTime = 21;
      double dPingNeeded = sHours;

      try {
        DateTime dLastRequested = Settings.Instance.LatestProductUpdateDate;
        // This is the number of hours since the last recorded check. For example, a check 21 hours
        // ago gives 21, which meets the 20-hour threshold.
        dPingTime = DateTime.Now.Subtract(dLastRequested).TotalHours;
      }
      catch (Exception exGet) {
        Settings.WriteExceptionLogFile(
          new Exception("Failed to ping Instance: exception with get LatestProductUpdateDate!", exGet));
        // When the date can't be read, the elapsed time counts as zero, so a check then happens
        // only through the version rule below.
        dPingTime = 0;
      }

      // if the checked version is less than the current one
      Version vCheckedVersion = new Version(String.IsNullOrEmpty(Settings.Instance.CheckedProductVersion) ? ProductInfo.ProductVer : Settings.Instance.CheckedProductVersion);
      Version vProductVersionUpdated = new Version(ProductInfo.ProductVer);
      // A running version newer than the stored one drops the threshold to zero, which forces a
      // check on this tick. It also stores the running version, so later ticks go back to the
      // 20-hour rule. An empty stored version is read as the running one and forces nothing.
      if (vCheckedVersion < vProductVersionUpdated) {
        dPingNeeded = 0;
        Settings.Instance.CheckedProductVersion = ProductInfo.ProductVer;
      }

      if (dPingTime >= dPingNeeded) { // Ping Public update
        this.CheckPublicUpdate();
      }

      this.timer.Start();
    }

    private String CheckPublicUpdate(bool fmanualcheck = false) {
      string strEdition = "FREE";
      if (Settings.Instance.LicenseType == EnumLicenseType.TRIAL)
        strEdition = "TRIAL";
      else
        if (Settings.Instance.LicenseType == EnumLicenseType.FULL)
          strEdition = "FULL";

      string strKeyDate = String.IsNullOrEmpty(Settings.Instance.ProductKeyStoredOn) ? "2016-01-20" : Settings.Instance.ProductKeyStoredOn;
      string strStat = "00G-00C-00A-00T";
      int iGAccSyncCount = Settings.Instance.GetGoogleAccounts().Count;
      int iContactsSyncCount = Settings.Instance.GetGoogleOutlookContactsRelations(true).Count;
      int iCalendarsSyncCount = Settings.Instance.GetGoogleOutlookCalendarsRelations(true).Count;
      int iTasksSyncCount = Settings.Instance.GetGoogleOutlookTasksRelations(true).Count;
      // Each count is padded to two digits. For example, 3 accounts, 1 contacts relation, 2
      // calendar relations and 0 task relations give 03G-01C-02A-00T.
      strStat = String.Format("{0,2:D2}G-{1,2:D2}C-{2,2:D2}A-{3,2:D2}T", iGAccSyncCount, iContactsSyncCount, iCalendarsSyncCount, iTasksSyncCount);

      // The stored key is sent only for non-FREE licenses; the FREE edition sends a single space
      // in its place.
      SyncManager.Instance.CheckPublicUpdate(ProductInfo.ProductVer, strEdition,
                                             (Settings.Instance.LicenseType != EnumLicenseType.FREE) ? Settings.Instance.StoredProductKey : " ",
                                             strKeyDate, strStat, fmanualcheck);
      return "0.0.0.0";
    }

    private void CheckLicenseStatus(string sLicStatus, string sLicActDate) 
    {
      // An unchanged status returns early, so the licensing update runs only when the status
      // differs from the stored one.
      if (Settings.Instance.ProductKeyStatus.Equals(sLicStatus))
        return;

      Settings.Instance.ProductKeyStatus = sLicStatus;
      Licensing.UpdateStatus(sLicStatus, sLicActDate, Settings.Instance.KeyIssuedMail);

    }
    public void LicenseUpdatedPostAction(bool fmanualcheck = false) 
    {
      // Hands the check to a thread through the processes manager and passes the manual-check flag
      // on to the sync manager.
      SynchronizationProcessesManager.StartThreadWithoutWait(() => this.CheckPublicUpdate(fmanualcheck), true);
    }

    /// <summary>
    /// Global instance of the product updater
    /// </summary>
    static public ProductUpdater Instance {
      get {
        // The instance is created on first access. Constructing it registers the post-action with
        // settings, but the timer waits for Initialize.
        if (instance == null) {
          instance = new ProductUpdater();
        }
        return instance;
      }
    }
  }
}
