using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using OutlookGmailSync;
using OutlookGmailSync.Core;
using OutlookGmailSync.Managers;
using Shared;
using Shared.Communication;
using Shared.Core;
using Shared.Extensions;
using Shared.Managers;
using Shared.Constants;


namespace OutlookGmailSync.DialogsWpf
{
  /// <summary>
  /// Interaction logic for ProgressDialog.xaml
  /// </summary>
  public partial class ProgressDialog : WPFControls.Templates.MultiLangCustomWindow
  {
    /// <summary>
    /// The background worker
    /// </summary>
    BackgroundWorker backgroundWorker;
    /// <summary>
    /// The report
    /// </summary>
    string mReport = "";

    /// <summary>
    /// Gets or sets the dialog action.
    /// </summary>
    /// <value>
    /// The dialog action.
    /// </value>
    public Action DialogAction { get; set; }
    /// <summary>
    /// Gets or sets a value indicating whether [use dispatcher].
    /// </summary>
    /// <value>
    /// <c>true</c> if [use dispatcher]; otherwise, <c>false</c>.
    /// </value>
    public bool UseDispatcher { get; set; }
    /// <summary>
    /// Gets or sets the on exception action.
    /// </summary>
    /// <value>
    /// The on exception action.
    /// </value>
    public Action OnExceptionAction { get; set; }
    /// <summary>
    /// Gets or sets a value indicating whether [action canceled].
    /// </summary>
    /// <value>
    /// <c>true</c> if [action canceled]; otherwise, <c>false</c>.
    /// </value>
    public bool ActionCanceled { get; set; }
    /// <summary>
    /// The action event
    /// </summary>
    AutoResetEvent _actionEvent = new AutoResetEvent(false);
    /// <summary>
    /// The m detailed view
    /// </summary>
    private bool mDetailedView;

    /// <summary>
    /// Gets a value indicating whether this instance is work finished.
    /// </summary>
    /// <value>
    /// <c>true</c> if this instance is work finished; otherwise, <c>false</c>.
    /// </value>
    public bool IsWorkFinished
    {
      // Work counts as finished only when the bar reaches exactly 100; any value below that,
      // including a cancelled run, reads as unfinished.
      get { return (int)progressBar.Value == 100; }
    }
    /// <summary>
    /// Gets or sets the settings.
    /// </summary>
    /// <value>
    /// The settings.
    /// </value>
    public SyncSettings Settings { get; set; }

    /// <summary>
    /// Gets or sets the events logger.
    /// </summary>
    /// <value>
    /// The events logger.
    /// </value>
    public Logger EventsLogger { get; set; }
    /// <summary>
    /// Gets or sets the callbacks.
    /// </summary>
    /// <value>
    /// The callbacks.
    /// </value>
    public CallbackActions Callbacks { get; set; }
    /// <summary>
    /// The work started
    /// </summary>
    private bool workStarted = false;

    /// <summary>
    /// The progress dialogs count
    /// </summary>
    public static int ProgressDialogsCount = 0;

    /// <summary>
    /// Initializes a new instance of the <see cref="ProgressDialog"/> class.
    /// </summary>
    public ProgressDialog() : base(false)
    {
      InitializeComponent();
      // Registers this window as the current UI context for time zone handling, so the most
      // recently built dialog takes that role.
      TimeZoneUtility.Instance.CurrentUiContext = this;

      // Progress reporting must be enabled because UpdateStatus routes every status change through
      // ReportProgress, which throws otherwise.
      backgroundWorker = new BackgroundWorker() { WorkerReportsProgress = true, WorkerSupportsCancellation = true };
      backgroundWorker.DoWork += backgroundWorker_DoWork;
      backgroundWorker.ProgressChanged += backgroundWorker_ProgressChanged;
      backgroundWorker.RunWorkerCompleted += backgroundWorker_RunWorkerCompleted;

      progressBar.Minimum = 0;
      progressBar.Maximum = 100;
      progressBar.Value = 0;
      DialogAction = null;
      ActionCanceled = false;

      labelStatus.Text = "initializing".Translate();


      // Showing the window starts the work once; the workStarted flag keeps a second Loaded event
      // from starting the worker again.
      Loaded += (s, e) =>
      {
        if (!workStarted)
          StartWork();
      };
      
      buttonCancelDone.Click += (s, e) =>
      {
        Close();
      };

      buttonDetails.Click += buttonDetails_Click;

      buttonReport.Click += (s, e) =>
        {
          // The clipboard needs an STA thread, so the report is copied on a dedicated STA thread
          // while the caller blocks until it finishes.
          RunAsSTAThread(CopyReportToClipboard);
        };

      // The static count tracks how many dialogs are open; it is only decremented on Closed, so a
      // hidden dialog still counts.
      ProgressDialogsCount++;

      Closed += (s, e) =>
      {
        ProgressDialogsCount--;
      };

      // Applies the initial collapsed layout, so the log and report rows start at zero height.
      ShowHideDetails();
    }

    /// <summary>
    /// Updates the status.
    /// </summary>
    /// <param name="status">The status.</param>
    public void UpdateStatus(string status)
    {
      // Keeps the current bar value and only changes the status text.
      backgroundWorker.ReportProgress(Dispatcher.Invoke(() => (int)progressBar.Value), status);
    }

    /// <summary>
    /// Updates UI progress-bar - value and current action
    /// </summary>
    /// <param name="progress">The progress value.</param>
    /// <param name="status">Current actions</param>
    /// <remarks>
    /// To hide dialog send to method .UpdateState(500, "HideProgressDialog")
    /// </remarks>
    public void UpdateStatus(int progress, string status)
    {
      // Progress 500 with this exact text hides the window instead of reporting progress; any
      // other pair goes to ReportProgress.
      if (progress == 500 && status.Equals("HideProgressDialog"))
        Dispatcher.BeginInvoke(new Action(() =>
        {
          Hide();
        }), null);
      else
        backgroundWorker.ReportProgress(progress, status);
    }

    /// <summary>
    /// Starts the work.
    /// </summary>
    public void StartWork()
    {
      workStarted = true;
      // The worker only waits on _actionEvent, so its completion signals that the action thread
      // has ended.
      backgroundWorker.RunWorkerAsync();
      RunActionAsSTASeparateThread();
    }

    /// <summary>
    /// The set error state delegate
    /// </summary>
    delegate void SetErrorState(string message, string stackTrace, bool fActionCompleteWithError = false);

    /// <summary>
    /// Invokes the adds the error detail.
    /// </summary>
    /// <param name="message">The message.</param>
    /// <param name="stackTrace">The stack trace.</param>
    /// <param name="fActionCompleteWithError">if set to <c>true</c> [f action complete with error].</param>
    public void InvokeAddErrorDetail(string message, string stackTrace, bool fActionCompleteWithError = false)
    {
      // The log and its buttons belong to the UI thread, so calls from other threads are queued to
      // the dispatcher without waiting.
      if (!Dispatcher.Thread.Equals(System.Threading.Thread.CurrentThread))
        Dispatcher.BeginInvoke(new SetErrorState(AddErrorDetail), new object[] { message, stackTrace, fActionCompleteWithError });
      else
        AddErrorDetail(message, stackTrace, fActionCompleteWithError);

    }

    /// <summary>
    /// Adds the error detail.
    /// </summary>
    /// <param name="message">The message.</param>
    /// <param name="stackTrace">The stack trace.</param>
    /// <param name="fActionCompleteWithError">if set to <c>true</c> [f action complete with error].</param>
    public void AddErrorDetail(string message, string stackTrace, bool fActionCompleteWithError = false)
    {
      buttonReport.IsEnabled = true;
      buttonDetails.IsEnabled = true;
      // Each error is appended as message and stack trace followed by blank lines, and the
      // accumulated text becomes the copied report.
      mReport += string.Format("{0}:\r\n{1}\r\n{2}:\r\n{3}\r\n\r\n\r\n",
        "Message".Translate(), message,
        "Stack Trace".Translate(),
            stackTrace);

      var listViewItemDisplay = new ListViewItemDisplay
      {
        TimeStamp = string.Format("{0} {1}", DateTime.Now.ToShortDateString(), DateTime.Now.ToShortTimeString()),
        Desc = message
      };

      EventsListView.Items.Add(listViewItemDisplay);
      // A failed action finishes the dialog: the bar is forced to 100 so IsWorkFinished holds when
      // the worker completes.
      if (fActionCompleteWithError)
      {
        buttonCancelDone.Content = "Done".Translate();
        labelStatus.Text = "some-errors-occurred".Translate().Replace(@"\r\n", Environment.NewLine);
        progressBar.Value = 100;
        workStarted = true;
      }
    }

    /// <summary>
    /// Handles the PreviewMouseWheel event of the ScrollViewer control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="MouseWheelEventArgs"/> instance containing the event data.</param>
    private void ScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
    {
      var scrollviewer = (ScrollViewer)sender;
      // The wheel is handled here so the outer viewer scrolls by the wheel delta instead of the
      // inner list swallowing it.
      scrollviewer.ScrollToVerticalOffset(scrollviewer.VerticalOffset - e.Delta);
      e.Handled = true;
    }

    /// <summary>
    /// Copies the report to clipboard.
    /// </summary>
    private void CopyReportToClipboard()
    {
      // Nothing is copied until at least one error has been recorded.
      if (!string.IsNullOrWhiteSpace(mReport))
      {
        var results = new ManagementObjectSearcher("SELECT * FROM Win32_OperatingSystem")
                      .Get().OfType<ManagementObject>().Select(x => x.GetPropertyValue("Caption")).FirstOrDefault();
        // The WMI caption is preferred; when no row is returned the runtime version string is used
        // instead.
        var os = (results != null) ? string.Format("{0} ({1})", results.ToString().Trim(), Environment.OSVersion.Version.ToString()) : Environment.OSVersion.VersionString;

        var sbInfo = new StringBuilder();

        sbInfo.Append("RalneLia version".Translate() + " " + ProductInfo.AppVer +
            (Licensing.Verify() ? ".1" : ".0") + Environment.NewLine);
        sbInfo.Append("Outlook version".Translate() + " " +
              string.Format("{0} {1} ({2}{3})",
                InstallHelpers.OutlookInfo.FrendlyVersion,
                InstallHelpers.OutlookInfo.Outlook64 ? "x64" : "x86",
                InstallHelpers.OutlookInfo.ProductVersion,
                !string.IsNullOrEmpty(InstallHelpers.OutlookInfo.CentennialVersion) ? ("-" + InstallHelpers.OutlookInfo.CentennialVersion) : string.Empty
                ) + Environment.NewLine);

        if (!string.IsNullOrEmpty(InstallHelpers.OutlookInfo.CentennialLocation))
            sbInfo.Append("Centennial location: " + InstallHelpers.OutlookInfo.CentennialLocation + Environment.NewLine);

        sbInfo.Append("System version".Translate() + " " + os + (Environment.Is64BitOperatingSystem ? " x64" : " x86"));
        // Layout is system info, a blank line, then the error report.
        try
        {
          Clipboard.SetText(string.Format("{0}{2}{2}{1}", sbInfo.ToString(), mReport, Environment.NewLine));
        }
        catch (ExternalException)
        {
        }
      }
    }

    /// <summary>
    /// Handles the Click event of the buttonDetails control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
    void buttonDetails_Click(object sender, EventArgs e)
    {
      mDetailedView = !mDetailedView;
      ShowHideDetails();
      UpdateLayout();
    }

    /// <summary>
    /// Shows the hide details.
    /// </summary>
    private void ShowHideDetails()
    {
      if (mDetailedView)
      {
        ListViewRow.Height = new GridLength(1, GridUnitType.Star);
        BottomButtonRow.Height = new GridLength(36);
        buttonDetails.Content = "errors log btn close".Translate();
      }
      else
      {
        buttonDetails.Content = "errors log btn open".Translate();
        ListViewRow.Height = new GridLength(0);
        BottomButtonRow.Height = new GridLength(0);
      }
    }

    /// <summary>
    /// Handles the DoWork event of the backgroundWorker control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="System.ComponentModel.DoWorkEventArgs"/> instance containing the event data.</param>
    void backgroundWorker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
    {
      // Blocks the worker thread until the action thread signals, keeping the worker busy for the
      // whole action.
      _actionEvent.WaitOne();
    }

    /// <summary>
    /// Handles the ProgressChanged event of the backgroundWorker control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="System.ComponentModel.ProgressChangedEventArgs"/> instance containing the event data.</param>
    void backgroundWorker_ProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
    {
      // Progress never moves backwards; a report lower than the current value changes neither bar
      // nor status.
      if (e.ProgressPercentage >= progressBar.Value)
      {
        progressBar.Value = e.ProgressPercentage;
        // Status text is cut to 55 characters to fit the label.
        labelStatus.Text = (e.UserState as string).PrepareCut(55);
      }
    }

    /// <summary>
    /// Handles the RunWorkerCompleted event of the backgroundWorker control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="System.ComponentModel.RunWorkerCompletedEventArgs"/> instance containing the event data.</param>
    void backgroundWorker_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
    {
      // With no errors recorded the Details button stays disabled and the dialog closes itself;
      // with errors, a hidden dialog is shown again.
      if (!ActionCanceled && IsWorkFinished)
      {
        buttonCancelDone.Content = "Done".Translate();
        if (!buttonDetails.IsEnabled)
        {
          Close();
        }
        else
        {
          if (Visibility != Visibility.Visible)
          {
            labelStatus.Text = ("Some errors occurred Please see errors log for more details").Translate();
            Show();
          }
        }
      }

      else if (ActionCanceled)
      {
        // A cancelled run shuts down the dispatcher of the current thread.
        Dispatcher.CurrentDispatcher.InvokeShutdown();
      }
    }

    /// <summary>
    /// Runs as STA thread.
    /// </summary>
    /// <param name="action">The action.</param>
    static void RunAsSTAThread(Action action)
    {
      var resetEvent = new AutoResetEvent(false);
      var thread = new Thread(() =>
      {
        action.Invoke();
        resetEvent.Set();
      });
      thread.SetApartmentState(ApartmentState.STA);
      thread.Start();
      resetEvent.WaitOne();
    }

    /// <summary>
    /// Runs the action as STA separate thread.
    /// </summary>
    void RunActionAsSTASeparateThread()
    {
      // With no action there is nothing to run, so the worker is released at once and completes.
      if (DialogAction == null)
      {
        _actionEvent.Set();
        return;
      }

      Action doAction = () =>
                      {
                        // Runs the action through DoSafe, which returns the error or Outlook exit
                        // state.
                        var returningStatus = CommunicationManager.DoSafe<bool>(DialogAction, Settings, OnExceptionAction, Callbacks);
                        if (returningStatus.HasError)
                        {
                          InvokeAddErrorDetail(returningStatus.ErrorString, returningStatus.StackTrace, true);
                        }
                        else
                        {
                          if (returningStatus.OutlookExited)
                          {
                            // If Outlook exited, the bar is driven to 100 so completion counts as
                            // finished.
                            UpdateStatus(100, "");
                          }
                        }

                      };

      var thread = new Thread(() =>
                              {
                                // When UseDispatcher is set, the action runs on the UI thread
                                // while this thread waits, and the worker is released only
                                // afterwards.
                                if (UseDispatcher)
                                  Dispatcher.Invoke(doAction);
                                else
                                  doAction();

                                // Signalled in every case so the worker always completes.
                                _actionEvent.Set();
                              });
      thread.SetApartmentState(ApartmentState.STA);
      thread.Start();
    }
  }
}
