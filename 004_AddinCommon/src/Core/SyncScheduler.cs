/*
 * Runs automatic syncs. A lazily created singleton owns a Windows Forms timer whose Tick starts a
 * full sync through SyncManager, but only when the settings report a license. Initialize syncs
 * immediately if sync-on-start is set or a scheduled sync was missed since LatestSyncDate. It then
 * starts or stops the timer from the schedule settings. UpdateSchedule can be called again
 * whenever those settings change.
 */
using System;
using Addin.Common.Configuration;
using RalneLia.Communication;
using Shared.Constants;
using Shared.Extensions;

namespace Addin.Common.Core
{
    public class SyncScheduler
    {
        private static SyncScheduler instance;

        public static SyncScheduler Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new SyncScheduler();
                }
                return instance;
            }
        }

        private System.Windows.Forms.Timer timer;
        public SyncScheduler()
        {
            // A Windows Forms timer raises Tick on the thread running its message loop, so syncs
            // start on that thread.
            timer = new System.Windows.Forms.Timer();
            timer.Stop();
            timer.Tick += UpdateBySchedule;
        }

        public static bool IsInitialized()
        {
            return instance != null;
        }

        public void Initialize()
        {
            if (Configuration.Settings.Instance.IsSyncOnStart || IsScheduleSyncMissed())
            {
                UpdateBySchedule(null, null);
            }
            UpdateSchedule(Configuration.Settings.Instance.IsSyncOnSchedule, Configuration.Settings.Instance.SchedulePeriod);
        }

        public void UpdateSchedule(bool isSyncOnSchedule, EnumSchedulePeriod schedulePeriod)
        {
            if (isSyncOnSchedule)
            {
                int value = schedulePeriod.GetTimeValue();
                if (value > 0)
                {
                    timer.Stop();
                    // Interval is in milliseconds and GetTimeValue is taken as seconds; for
                    // example, 3600 gives 3600000 ms, and the stop and start restart the countdown
                    // from now.
                    timer.Interval = 1000 * value;
                    timer.Start();
                }
                else
                {
                    // When this throws, the timer keeps its previous state.
                    throw new Exception(string.Format("Wrong time interval value \"{0}\"", value));
                }
            }
            else
            {
                timer.Stop();
            }
        }

        void UpdateBySchedule(object sender, EventArgs e)
        {
            if (!Settings.Instance.IsLicensed)
                return;
            SyncManager.Instance.SyncNow(true, SyncManager.SyncNowType.All);
        }


        private bool IsScheduleSyncMissed()
        {
            var missed = false;
            if (Configuration.Settings.Instance.IsSyncOnSchedule)
            {
                try
                {
                    var latest = Configuration.Settings.Instance.LatestSyncDate;
                    // A sync counts as missed when more than one period has passed; for example,
                    // with a 3600-second period and a last sync 7200 seconds ago, it is missed.
                    missed = ((DateTime.Now - latest).TotalSeconds > Configuration.Settings.Instance.SchedulePeriod.GetTimeValue());
                }
                catch (Exception ex)
                {
                    // Any error reading the date or period is logged and treated as not missed.
                    Settings.WriteExceptionLogFile(ex);
                }
            }
            return missed;
        }
    }
}
