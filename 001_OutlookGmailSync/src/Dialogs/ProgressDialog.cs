/*
 * Runs a caller-supplied action on a BackgroundWorker the first time the window is shown, passing
 * it through CommunicationManager.DoSafe along with the Settings, CurrentOperationContext and
 * OnExceptionAction set beforehand. Progress and status text come back through UpdateStatus and
 * ReportProgress, and the bar only ever moves forward. Errors, from the action's result or from
 * outside callers, are added to a list view and to a text report. That report can be copied to the
 * clipboard together with app, Outlook and OS version details. When the worker completes with the
 * bar at 100 and no error recorded, the dialog closes itself.
 */
#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Threading;
using System.Windows.Forms;
using OutlookGmailSync.Core;
using OutlookGmailSync.Managers;
using Shared;
using Shared.Communication;
using Shared.Core;
using Shared.Dialogs;
using Shared.Exceptions;

#endregion

namespace OutlookGmailSync.Dialogs
{
	public class ProgressDialog : FormOnFront
	{
		/// <summary>
		/// Incremented in the constructor and decremented on FormClosed, so it counts dialogs
		/// created but not yet closed.
		/// </summary>
		public static int ProgressDialogsCount = 0;
		public Action DialogAction { get; set; }
		public Action OnExceptionAction { get; set; }
		public bool ActionCanceled { get; set; }

		/// <summary>
		/// Becomes true either through a progress report of 100 or through AddErrorDetail with the
		/// completion flag.
		/// </summary>
		public bool IsWorkFinished
		{
			get { return progressBar.Value == 100; }
		}

		public SyncSettings Settings { get; set; }
		public OperationContext CurrentOperationContext { get; set; }
		public Logger EventsLogger { get; set; }

		public ProgressDialog()
		{
			mReport = "";
			InitializeComponent();

			progressBar.Minimum = 0;
			progressBar.Maximum = 100;
			progressBar.Value = 0;
			DialogAction = null;
			ActionCanceled = false;
			labelStatus.Text = "Initializing...";
			// Checks workStarted so that an earlier StartWork call, or a completing error, stops
			// RunWorkerAsync from being called a second time.
			this.Shown += delegate
			{
				if (!workStarted)
					StartWork();
			};
			buttonCancelDone.Click += delegate { Close(); };
			buttonDetails.Click += buttonDetails_Click;
			// Clipboard access needs an STA thread, so the copy runs on one while the UI thread
			// waits for it.
			buttonReport.Click += delegate { RunAsSTAThread(CopyReportToClipboard); };

			this.Shown += delegate
			{
				// The second column takes whatever width the first 125 pixels leave; for example,
				// a client width of 436 gives it 311.
				if (EventsListView.Columns.Count > 1)
				{
					EventsListView.Columns[0].Width = 125;
					EventsListView.Columns[1].Width = EventsListView.ClientSize.Width - 125;
				}
			};
			ProgressDialogsCount++;
			FormClosed += (s, e) => { ProgressDialogsCount--; };

			ShowHideDetails();
		}

		private void CopyReportToClipboard()
		{
			// Nothing is copied until at least one error has been recorded.
			if (!String.IsNullOrWhiteSpace(mReport))
			{
				var outlookInfo = new InstallHelpers.OutlookInfo();
				var system = new ManagementObjectSearcher("SELECT * FROM Win32_OperatingSystem")
					.Get().OfType<ManagementObject>()
					.Select(x => x.GetPropertyValue("Caption")).FirstOrDefault();
				string version = system != null
					? String.Format("{0} ({1})", system.ToString(),
						Environment.OSVersion.ToString().Replace("Microsoft Windows NT ", ""))
					: Environment.OSVersion.ToString();

				string currentInfo = string.Empty;

				// The version gets a ".1" suffix when Licensing.Verify succeeds and ".0" when it
				// does not.
				currentInfo += string.Format("{0}{1}", "RalneLia version: ",
					Constants.ProductInfo.AppVer + (Licensing.Verify() ? ".1" : ".0")) + Environment.NewLine;

				currentInfo +=
					String.Format("{0}{1} {2} ({3})", "Outlook version: ",
						outlookInfo.FrendlyVersion,
						outlookInfo.Outlook64 ? "x64" : "x86", outlookInfo.ProductVersion) + Environment.NewLine;

				currentInfo += String.Format("{0}{1}{2}", "System version: ",
					version, Environment.Is64BitOperatingSystem ? " x64" : " x86");
				var reportMessage = string.Format("{0}{2}{2}{1}", currentInfo, mReport, Environment.NewLine);
				// Clipboard.SetText throws ExternalException when another process holds the
				// clipboard; in that case the copy is quietly skipped.
				try
				{
					Clipboard.SetText(reportMessage);
				}
				catch (ExternalException)
				{
				}
			}
		}


		private bool workStarted = false;
		private bool mDetailedView = false;
		private string mReport;

		public void StartWork()
		{
			workStarted = true;
			backgroundWorker.RunWorkerAsync();
		}

		private void buttonDetails_Click(object sender, EventArgs e)
		{
			mDetailedView = !mDetailedView;
			ShowHideDetails();
		}

		private void ShowHideDetails()
		{
			if (mDetailedView)
			{
				// The taller height shows the error list, and the shorter one hides it below the
				// buttons.
				SetHeight(307);
				buttonDetails.Text = "<< Errors log";
				if (EventsListView.Items.Count > 0)
					EventsListView.Items[EventsListView.Items.Count - 1].EnsureVisible();
			}
			else
			{
				buttonDetails.Text = "Errors log >>";
				SetHeight(108);
			}
		}

		public void UpdateStatus(string status)
		{
			// Passes the current bar value so only the status text changes; the handler accepts a
			// value equal to the current one.
			backgroundWorker.ReportProgress(progressBar.Value, status);
		}

		public void UpdateStatus(int progress, string status)
		{
			backgroundWorker.ReportProgress(progress, status);
		}

		private void backgroundWorker_DoWork(object sender, DoWorkEventArgs e)
		{
			if (DialogAction != null)
			{
				// DoWork runs on the worker thread, so any error has to be marshalled to the UI
				// thread before controls can be touched.
				var result = CommunicationManager.DoSafe<bool>(DialogAction, Settings, CurrentOperationContext, OnExceptionAction);
				if (result.HasError)
				{
					if (this.InvokeRequired)
					{
						this.Invoke(new SetErrorState(AddErrorDetail), result.ErrorString, result.StackTrace, true);
						// ReSharper disable once RedundantJumpStatement
						return;
					}
					else
						AddErrorDetail(result.ErrorString, result.StackTrace, true);
				}
			}
		}

		public void AddErrorDetail(string message, string stackTrace, bool fActionCompleteWithError = false)
		{
			// Enabling buttonDetails here is also what later stops RunWorkerCompleted from closing
			// the dialog automatically.
			buttonReport.Enabled = buttonDetails.Enabled = true;
			mReport += string.Format("Message:\r\n{0}\r\nStack Trace:\r\n{1}\r\n\r\n\r\n", message, stackTrace);
			EventsListView.Items.Add(new ListViewItem(new[]
			{
				string.Format("{0} {1}", DateTime.Now.ToShortDateString(), DateTime.Now.ToShortTimeString()),
				message
			}));

			if (fActionCompleteWithError)
			{
				buttonCancelDone.Text = "Done";
				labelStatus.Text = "Some errors occurred. Please see errors log for more details.";
				// Forcing the bar to 100 makes IsWorkFinished true, and setting workStarted stops
				// a later Shown event from starting the work.
				progressBar.Value = 100;
				workStarted = true;
			}
		}


		#region delegates

		private delegate void SetErrorState(string message, string stackTrace, bool fActionCompleteWithError = false);

		#endregion

		private void backgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			// Closes automatically only after a clean run; after an error the window stays open
			// with a "Done" button.
			if (!ActionCanceled && IsWorkFinished)
			{
				buttonCancelDone.Text = "Done";
				if (!buttonDetails.Enabled)
					Close();
			}
		}

		private void backgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			// Reports below the current value are dropped along with their status text; for
			// example, with the bar at 40, a report of 30 changes nothing.
			if (e.ProgressPercentage >= progressBar.Value)
			{
				progressBar.Value = e.ProgressPercentage;
				labelStatus.Text = (e.UserState as string).PrepareCut(60);
			}
		}

		private static void RunAsSTAThread(Action goForIt)
		{
			var resetEvent = new AutoResetEvent(false);
			var staThread = new Thread(() =>
			{
				goForIt.Invoke();
				resetEvent.Set();
			});

			staThread.SetApartmentState(ApartmentState.STA);
			staThread.Start();

			// Blocks the caller until the action signals that it has finished.
			resetEvent.WaitOne();
		}

		#region Windows Form Designer generated code

		private IContainer components = null;
		private ProgressBar progressBar;
		private Label labelStatus;
		private BackgroundWorker backgroundWorker;
		private PictureBox pictureBox1;
		private Button buttonCancelDone;
		private Button buttonDetails;
		private ListView EventsListView;
		private ColumnHeader timestamp;
		private ColumnHeader description;
		private Button buttonReport;

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Wires the worker's three handlers, so this must run before StartWork, which the
		/// constructor ensures.
		/// </summary>
		private void InitializeComponent()
		{
			var resources = new ComponentResourceManager(typeof(ProgressDialog));
			this.progressBar = new ProgressBar();
			this.labelStatus = new Label();
			this.backgroundWorker = new BackgroundWorker();
			this.pictureBox1 = new PictureBox();
			this.buttonCancelDone = new Button();
			this.buttonDetails = new Button();
			this.EventsListView = new ListView();
			this.timestamp = new ColumnHeader();
			this.description = new ColumnHeader();
			this.buttonReport = new Button();
			((ISupportInitialize)(this.pictureBox1)).BeginInit();
			this.SuspendLayout();
			// 
			// progressBar
			// 
			this.progressBar.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.progressBar.Location = new Point(67, 13);
			this.progressBar.Margin = new Padding(3, 10, 3, 3);
			this.progressBar.Name = "progressBar";
			this.progressBar.Size = new Size(304, 20);
			this.progressBar.TabIndex = 0;
			// 
			// labelStatus
			// 
			this.labelStatus.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.labelStatus.AutoSize = true;
			this.labelStatus.Location = new Point(64, 49);
			this.labelStatus.Name = "labelStatus";
			this.labelStatus.Size = new Size(32, 13);
			this.labelStatus.TabIndex = 1;
			this.labelStatus.Text = "State";
			this.labelStatus.TextAlign = ContentAlignment.MiddleLeft;
			// 
			// backgroundWorker
			// 
			this.backgroundWorker.WorkerReportsProgress = true;
			this.backgroundWorker.WorkerSupportsCancellation = true;
			this.backgroundWorker.DoWork += new DoWorkEventHandler(this.backgroundWorker_DoWork);
			this.backgroundWorker.ProgressChanged += new ProgressChangedEventHandler(this.backgroundWorker_ProgressChanged);
			this.backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.backgroundWorker_RunWorkerCompleted);
			// 
			// pictureBox1
			// 
			this.pictureBox1.Image = ((Image)(resources.GetObject("pictureBox1.Image")));
			this.pictureBox1.Location = new Point(5, 12);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new Size(56, 56);
			this.pictureBox1.SizeMode = PictureBoxSizeMode.StretchImage;
			this.pictureBox1.TabIndex = 2;
			this.pictureBox1.TabStop = false;
			// 
			// buttonCancelDone
			// 
			this.buttonCancelDone.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			this.buttonCancelDone.Location = new Point(377, 12);
			this.buttonCancelDone.Name = "buttonCancelDone";
			this.buttonCancelDone.Size = new Size(75, 23);
			this.buttonCancelDone.TabIndex = 3;
			this.buttonCancelDone.Text = "Cancel";
			this.buttonCancelDone.UseVisualStyleBackColor = true;
			// 
			// buttonDetails
			// 
			this.buttonDetails.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			this.buttonDetails.Enabled = false;
			this.buttonDetails.Location = new Point(377, 44);
			this.buttonDetails.Name = "buttonDetails";
			this.buttonDetails.Size = new Size(75, 23);
			this.buttonDetails.TabIndex = 4;
			this.buttonDetails.Text = "Errors log >>";
			this.buttonDetails.UseVisualStyleBackColor = true;
			// 
			// EventsListView
			// 
			this.EventsListView.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.EventsListView.Columns.AddRange(new ColumnHeader[] { this.timestamp, this.description });
			this.EventsListView.Location = new Point(12, 83);
			this.EventsListView.Name = "EventsListView";
			this.EventsListView.Size = new Size(440, 154);
			this.EventsListView.TabIndex = 5;
			this.EventsListView.UseCompatibleStateImageBehavior = false;
			this.EventsListView.View = View.Details;
			// 
			// timestamp
			// 
			this.timestamp.Text = "Date/Time";
			this.timestamp.Width = 110;
			// 
			// description
			// 
			this.description.Text = "Description";
			// 
			// buttonReport
			// 
			this.buttonReport.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			this.buttonReport.Enabled = false;
			this.buttonReport.Location = new Point(342, 246);
			this.buttonReport.Name = "buttonReport";
			this.buttonReport.Size = new Size(110, 23);
			this.buttonReport.TabIndex = 6;
			this.buttonReport.Text = "Copy to clipboard";
			this.buttonReport.UseVisualStyleBackColor = true;
			// 
			// ProgressDialog
			// 
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.ClientSize = new Size(464, 279);
			this.Controls.Add(this.buttonReport);
			this.Controls.Add(this.EventsListView);
			this.Controls.Add(this.buttonDetails);
			this.Controls.Add(this.buttonCancelDone);
			this.Controls.Add(this.pictureBox1);
			this.Controls.Add(this.labelStatus);
			this.Controls.Add(this.progressBar);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.Name = "ProgressDialog";
			this.Text = "Synchronization state";
			((ISupportInitialize)(this.pictureBox1)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion
	}
}
