/*
 * Runs one action on a BackgroundWorker and shows its progress, collecting any errors into a list
 * and a copyable text report. On the first Shown event, StartWork starts the worker, which runs
 * DialogAction through CommunicationManager.DoSafe. The action reports progress through
 * UpdateStatus, and the progress bar only ever moves forward. When the action ends, any error it
 * raised is logged with AddErrorDetail. A non-empty report turns the dialog into a finished error
 * summary. The dialog closes itself only if the work reached 100, was not canceled and logged no
 * errors.
 */
using OutlookGmailSync.Managers;
using Shared.Communication;
using Shared.Core;
using Shared.Managers;
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Threading;
using System.Windows.Forms;

namespace OutlookGmailSync.Dialogs
{
    public partial class ProgressDialog : FormOnFront
    {
        public Action DialogAction { get; set; }
        public Action OnExceptionAction { get; set; }
        public bool ActionCanceled { get; set; }
        /// <summary>
        /// The bar's range is 0 to 100, so a report of 100 is what counts as finished.
        /// </summary>
        public bool IsWorkFinished { get { return progressBar.Value == 100; } }
        public SyncSettings Settings { get; set; }
        public OperationContext CurrentOperationContext { get; set; }

        private bool mDetailedView;
        /// <summary>
        /// Prevents the worker from starting twice. For example, if StartWork was called before the
        /// form was shown, or if DoWork calls ShowDialog itself, the Shown handler does not restart
        /// the worker.
        /// </summary>
        private bool workStarted;

        private string mReport;

        public Core.Logger EventsLogger { get; set; }

        bool mIsShown;
        string sSystemDetails;
        public ProgressDialog()
        {
            mReport = "";
            sSystemDetails = string.Empty;

            InitializeComponent();

            var outlookInfo = new InstallHelpers.OutlookInfo();
            object sysObject = null;
            try
            {
                // Takes the Caption of the first Win32_OperatingSystem result, or null if there is
                // none.
                sysObject = new System.Management.ManagementObjectSearcher("SELECT * FROM Win32_OperatingSystem")
                                .Get().OfType<System.Management.ManagementObject>()
                                .Select(x => x.GetPropertyValue("Caption")).FirstOrDefault();
            }
            catch (NotImplementedException) { /* Mono has no WMI: the OSVersion string below is used. */ }

            // For example, Caption "Microsoft Windows 10 Pro" with OSVersion "Microsoft Windows NT
            // 10.0.19045.0" gives "Microsoft Windows 10 Pro (10.0.19045.0)". Without a caption,
            // the raw OSVersion string is used.
            var osDetails = sysObject != null ?
                            string.Format("{0} ({1})", sysObject.ToString(), Environment.OSVersion.ToString().Replace("Microsoft Windows NT ", "")) :
                            Environment.OSVersion.ToString();

            // The version is suffixed ".1" or ".0", depending on what Licensing.Verify returns.
            sSystemDetails += "RalneLia version: " + Shared.Constants.ProductInfo.AppVer + (Licensing.Verify() ? ".1" : ".0") + Environment.NewLine;
            sSystemDetails += "Outlook version: " + string.Format("{0} {1} ({2})", outlookInfo.FrendlyVersion, outlookInfo.Outlook64 ? "x64" : "x86", outlookInfo.ProductVersion) + Environment.NewLine;
            sSystemDetails += "System version: " + osDetails + (Environment.Is64BitOperatingSystem ? " x64" : " x86");

            progressBar.Minimum = 0;
            progressBar.Maximum = 100;
            progressBar.Value = 0;

            DialogAction = null;
            ActionCanceled = false;

            labelStatus.Text = "Initializing...";

            this.Shown += (s, e) =>
            {
                if (!workStarted)
                {
                    StartWork();
                }
            };
            // Cancel and Done both only close the form.
            buttonCancelDone.Click += (s, e) =>
            {
                this.Close();
            };
            buttonDetails.Click += buttonDetails_Click;
            buttonReport.Click += (s, e) =>
            {
                // Clipboard access needs an STA thread. RunAsSTAThread blocks until the copy is
                // done, and an ExternalException raised by a busy clipboard is ignored.
                RunAsSTAThread(() =>
                {
                    if (!string.IsNullOrWhiteSpace(mReport))
                    {
                        // The system details and the report are separated by one blank line.
                        string allData = string.Format("{0}{2}{2}{1}", sSystemDetails, mReport, Environment.NewLine);
                        try
                        {
                            Clipboard.SetText(allData);
                        }
                        catch (ExternalException)
                        {
                        }
                    }
                });
            };

            this.Shown += (s, e) =>
            {
                mIsShown = true;

                if (EventsListView.Columns.Count > 1)
                {
                    EventsListView.Columns[0].Width = 125;
                    // The first column gets 125 pixels and the second fills the rest of the list's
                    // client width. This runs on Shown, once the layout is final.
                    EventsListView.Columns[1].Width = EventsListView.ClientSize.Width - 125;
                }
            };

            // The dialog starts collapsed at height 108, because mDetailedView starts false.
            ShowHideDetails();
        }

        public void StartWork()
        {
            workStarted = true;
            backgroundWorker.RunWorkerAsync();
        }

        void buttonDetails_Click(object sender, EventArgs e)
        {
            mDetailedView = !mDetailedView;
            ShowHideDetails();
        }

        void ShowHideDetails()
        {
            if (mDetailedView)
            {
                Height = 307;
                buttonDetails.Text = "<< Errors log";

                // Scrolls to the newest error whenever the log is expanded.
                if (EventsListView.Items.Count > 0)
                {
                    EventsListView.Items[EventsListView.Items.Count - 1].EnsureVisible();
                }
                return;
            }

            buttonDetails.Text = "Errors log >>";
            Height = 108;
        }

        public void UpdateStatus(string status)
        {
            // Passing the current value keeps the bar in place. The value passes the >= check in
            // ProgressChanged, so only the status text changes.
            backgroundWorker.ReportProgress(progressBar.Value, status);
        }

        public void UpdateStatus(int progress, string status)
        {
            backgroundWorker.ReportProgress(progress, status);
        }

        void backgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            if (DialogAction != null)
            {
                // Runs on the worker thread. Everything that touches controls is bundled into
                // showErrors and marshalled to the UI thread.
                var invokeResult = CommunicationManager.DoSafe<bool>(DialogAction, Settings, CurrentOperationContext, OnExceptionAction);
                MethodInvoker showErrors = () =>
                {
                    if (invokeResult.HasError)
                    {
                        AddErrorDetail(invokeResult.ErrorString, invokeResult.StackTrace);
                    }

                    // A non-empty report means errors were logged, either just now or earlier
                    // through AddErrorDetail. Setting the bar to 100 makes IsWorkFinished true for
                    // RunWorkerCompleted.
                    if (!string.IsNullOrWhiteSpace(mReport ))
                    {
                        buttonCancelDone.Text = "Done";
                        labelStatus.Text = "Some errors occured. Please see errors log for more details.";
                        progressBar.Value = 100;

                        if (!mIsShown)
                        {
                            // When the dialog was never shown, ShowDialog opens it as the error
                            // summary and blocks this call until the user closes it.
                            this.ShowDialog();
                        }
                    }
                };
                // A dialog never shown has no handle yet, so the worker uses and shows it itself.
                if (InvokeRequired) Invoke(showErrors); else showErrors();
            }
        }

        public void AddErrorDetail(string message, string stackTrace)
        {
            // Enabling buttonDetails also keeps the dialog open at completion. This method touches
            // controls, so callers off the UI thread must go through Invoke, as DoWork does.
            buttonReport.Enabled = true;
            buttonDetails.Enabled = true;
            mReport += string.Format("Message:\r\n{0}\r\nStack Trace:\r\n{1}\r\n\r\n\r\n", message, stackTrace);
            EventsListView.Items.Add(new ListViewItem(new string[] { string.Format("{0} {1}", DateTime.Now.ToShortDateString(), DateTime.Now.ToShortTimeString()), message }));
        }

        void backgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (!ActionCanceled && IsWorkFinished)
            {
                buttonCancelDone.Text = "Done";

                // buttonDetails is enabled only by AddErrorDetail. A run with at least one logged
                // error therefore stays open showing Done, and a clean run closes on its own.
                if (!buttonDetails.Enabled)
                    this.Close();
          }
        }

        void backgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // The bar only moves forward. A report of 40 after 60 is dropped, and its status text
            // is dropped with it.
            if (e.ProgressPercentage >= progressBar.Value)
            {
                progressBar.Value = e.ProgressPercentage;
                labelStatus.Text = (e.UserState as string).PrepareCut(60);
            }
        }

        internal static void RunAsSTAThread(Action goForIt)
        {
            // Starts the action on a new STA thread and blocks the caller until the thread signals
            // doneEvent.
            var doneEvent = new AutoResetEvent(false);

            Thread appThread = new Thread(() => {
                goForIt.Invoke();
                doneEvent.Set();
            });

            appThread.SetApartmentState(ApartmentState.STA);
            appThread.Start();

            doneEvent.WaitOne();
        }
    }
}
