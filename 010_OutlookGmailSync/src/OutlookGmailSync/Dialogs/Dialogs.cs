/*
 * Shows a small window with a progress bar and a status line while DialogAction runs on a
 * BackgroundWorker. An expandable errors list and a clipboard report sit below. Showing the window
 * starts the work once. Status updates go through ReportProgress, and the progress handler ignores
 * any percent lower than the current one. When the action reports an error or report text has
 * built up, the dialog switches to "Done", sets 100 percent, tells the EventsLogger callback and
 * shows itself if it is hidden.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace OutlookGmailSync.Dialogs
{
    // Progress dialog class
    public class ProgressDialog : FormOnFront
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ProgressDialog));
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.labelStatus = new System.Windows.Forms.Label();
            this.backgroundWorker = new System.ComponentModel.BackgroundWorker();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.buttonCancelDone = new System.Windows.Forms.Button();
            this.buttonDetails = new System.Windows.Forms.Button();
            this.EventsListView = new System.Windows.Forms.ListView();
            this.timestamp = new System.Windows.Forms.ColumnHeader();
            this.description = new System.Windows.Forms.ColumnHeader();
            this.buttonReport = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // progressBar
            // 
            this.progressBar.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.progressBar.Location = new System.Drawing.Point(67, 13);
            this.progressBar.Margin = new System.Windows.Forms.Padding(3, 10, 3, 3);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(304, 20);
            this.progressBar.TabIndex = 0;
            // 
            // labelStatus
            // 
            this.labelStatus.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.labelStatus.AutoSize = true;
            this.labelStatus.Location = new System.Drawing.Point(64, 49);
            this.labelStatus.Name = "labelStatus";
            this.labelStatus.Size = new System.Drawing.Size(32, 13);
            this.labelStatus.TabIndex = 1;
            this.labelStatus.Text = "State";
            this.labelStatus.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // backgroundWorker
            // 
            this.backgroundWorker.WorkerReportsProgress = true;
            this.backgroundWorker.WorkerSupportsCancellation = true;
            this.backgroundWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorker_DoWork);
            this.backgroundWorker.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.backgroundWorker_ProgressChanged);
            this.backgroundWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.backgroundWorker_RunWorkerCompleted);
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(5, 12);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(56, 56);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pictureBox1.TabIndex = 2;
            this.pictureBox1.TabStop = false;
            // 
            // buttonCancelDone
            // 
            this.buttonCancelDone.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonCancelDone.Location = new System.Drawing.Point(377, 12);
            this.buttonCancelDone.Name = "buttonCancelDone";
            this.buttonCancelDone.Size = new System.Drawing.Size(75, 23);
            this.buttonCancelDone.TabIndex = 3;
            this.buttonCancelDone.Text = "Cancel";
            this.buttonCancelDone.UseVisualStyleBackColor = true;
            // 
            // buttonDetails
            // 
            this.buttonDetails.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonDetails.Enabled = false;
            this.buttonDetails.Location = new System.Drawing.Point(377, 44);
            this.buttonDetails.Name = "buttonDetails";
            this.buttonDetails.Size = new System.Drawing.Size(75, 23);
            this.buttonDetails.TabIndex = 4;
            this.buttonDetails.Text = "Errors log >>";
            this.buttonDetails.UseVisualStyleBackColor = true;
            // 
            // EventsListView
            // 
            this.EventsListView.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.EventsListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.timestamp,
            this.description});
            this.EventsListView.Location = new System.Drawing.Point(12, 83);
            this.EventsListView.Name = "EventsListView";
            this.EventsListView.Size = new System.Drawing.Size(440, 154);
            this.EventsListView.TabIndex = 5;
            this.EventsListView.UseCompatibleStateImageBehavior = false;
            this.EventsListView.View = System.Windows.Forms.View.Details;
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
            this.buttonReport.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonReport.Enabled = false;
            this.buttonReport.Location = new System.Drawing.Point(342, 246);
            this.buttonReport.Name = "buttonReport";
            this.buttonReport.Size = new System.Drawing.Size(110, 23);
            this.buttonReport.TabIndex = 6;
            this.buttonReport.Text = "Copy to clipboard";
            this.buttonReport.UseVisualStyleBackColor = true;
            // 
            // ProgressDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(464, 279);
            this.Controls.Add(this.buttonReport);
            this.Controls.Add(this.EventsListView);
            this.Controls.Add(this.buttonDetails);
            this.Controls.Add(this.buttonCancelDone);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.labelStatus);
            this.Controls.Add(this.progressBar);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "ProgressDialog";
            this.Text = "Synchronization state";
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.ProgressBar progressBar;
        private System.Windows.Forms.Label labelStatus;
        private System.ComponentModel.BackgroundWorker backgroundWorker;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Button buttonCancelDone;
        private System.Windows.Forms.Button buttonDetails;
        private System.Windows.Forms.ListView EventsListView;
        private System.Windows.Forms.ColumnHeader timestamp;
        private System.Windows.Forms.ColumnHeader description;
        private System.Windows.Forms.Button buttonReport;

        /// <summary> Action delegate that should be executed </summary>
        public Action DialogAction { get; set; }
        /// <summary> Indicate that the action has been cancelled </summary>
        public bool ActionCanceled { get; set; }
        /// <summary> Indicate that the work is finished </summary>
        public bool IsWorkFinished { get { return progressBar.Value == 100; } }

        /// <summary> Synchronization settings </summary>
        public CommunicationCore.Core.SyncSettings Settings { get; set; }
        public OutlookGmailSync.Core.Logger EventsLogger { get; set; }

        /// <summary> Create a dialog instance </summary>
        public ProgressDialog()
        {
            // The report text starts empty, and both the clipboard button and the errors branch
            // after the work skip their step when it is blank.
            mReport = "";

            InitializeComponent();
            // Construction
            progressBar.Minimum = 0;
            progressBar.Maximum = 100;
            progressBar.Value = 0;

            DialogAction = null;
            ActionCanceled = false;

            labelStatus.Text = "Initializing...";
            // The workStarted flag keeps a second Shown event, or an earlier StartWork call, from
            // calling RunWorkerAsync again. A second call on a busy worker throws.
            Shown += delegate(object sender, EventArgs e) { if (!workStarted) StartWork(); };
            // This is the button's only action, whether its text reads "Cancel" or "Done".
            buttonCancelDone.Click += delegate(object sender, EventArgs e) { Close(); };

            buttonDetails.Click += new EventHandler(buttonDetails_Click);
            buttonReport.Click += delegate(object sender, EventArgs e)
                                  {
                                      // Builds the clipboard text from the product version, the OS
                                      // version with x64 or x86, and the collected error blocks.
                                      // Nothing is copied when the report is blank.
                                      if (!String.IsNullOrWhiteSpace(mReport)) Clipboard.SetText(String.Format("RalneLia version: {0}\r\nOS version:{1}\r\n\r\n{2}", 
                                           Shared.Constants.ProductInfo.VersionNumber, 
                                           Environment.OSVersion + (Environment.Is64BitOperatingSystem ? " x64" : " x86"),  
                                           mReport));
                                  };
            
            this.Shown += delegate(object sender, EventArgs e)
            {
                // Sizes the columns once the window has its final client size: 125 for the time
                // and the rest for the description. For example, a client width of 436 gives 311.
                if (EventsListView.Columns.Count > 1)
                {
                    EventsListView.Columns[0].Width = 125;
                    EventsListView.Columns[1].Width = EventsListView.ClientSize.Width - 125;
                }
            };

            // mDetailedView starts out false, so the dialog opens in its compact 108-pixel form.
            ShowHideDetails();
        }

        public void StartWork()
        {
            workStarted = true;
            // DoWork runs on a thread-pool thread, so DialogAction must not touch controls
            // directly. It should report through UpdateStatus instead.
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
                this.Height = 307;
                buttonDetails.Text = "<< Errors log";
                if (EventsListView.Items.Count > 0)
                {
                    // Scrolls to the newest error when the list is expanded.
                    EventsListView.Items[EventsListView.Items.Count - 1].EnsureVisible();
                }
            }
            else
            {
                buttonDetails.Text = "Errors log >>";
                this.Height = 108;
            }
       }

        /// <summary> Update status of this dialog </summary>
        /// <param name="status">New status</param>
        public void UpdateStatus(System.String status)
        {
            // Reuses the current bar value, so the text-only update always passes the
            // no-lower-percent check in ProgressChanged.
            backgroundWorker.ReportProgress(progressBar.Value, status);
        }

        /// <summary> Update status of this dialog </summary>
        /// <param name="progress">Progress value</param>
        /// <param name="status">New status</param>
        public void UpdateStatus(int progress, System.String status)
        {
            // A percent below the current bar value is dropped along with its text. For example,
            // at 40 a call with (30, "x") changes nothing.
            backgroundWorker.ReportProgress(progress, status);
        }

        private void backgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            if (DialogAction != null)
            {
                // Runs the action with the current settings through DoSafe, which returns the
                // error state instead of throwing here.
                var result = Managers.CommunicationManager.DoSafe<bool>(DialogAction, Settings);
                MethodInvoker showErrors = delegate
                {
                    // Adding the error first makes mReport non-empty, so the check below takes the
                    // errors branch. Errors added earlier by other callers lead to the same
                    // branch.
                    if (result.HasError) AddErrorDetail(result.ErrorString, result.StackTrace);

                    if (!String.IsNullOrWhiteSpace(mReport))
                    {
                        buttonCancelDone.Text = "Done";

                        labelStatus.Text = "Some errors occured. Please see errors log for more details.";
                        progressBar.Value = 100;
                        if (EventsLogger != null && EventsLogger.SendCallbackAction != null)
                        {
                            EventsLogger.SendCallbackAction(100, labelStatus.Text);
                        }
                        // When the dialog was never shown, ShowDialog is called here and blocks
                        // until the user closes it.
                        if (!Visible) ShowDialog();
                    }
                };
                // A dialog never shown has no handle yet, so the worker uses and shows it itself.
                if (InvokeRequired) Invoke(showErrors); else showErrors();
            }
        }

        /// <summary> Add error details in dialog </summary>
        /// <param name="message">Error message</param>
        /// <param name="stackTrace">Error stack trace</param>
        public void AddErrorDetail(string message, string stackTrace)
        {
            // Enabling both buttons lets the user open the list and copy the report once there is
            // something in them.
            buttonReport.Enabled = true;
            buttonDetails.Enabled = true;

            mReport += String.Format("Message:\r\n{0}\r\nStack Trace:\r\n{1}\r\n\r\n\r\n", message, stackTrace);
            // Adds one row per error, with the short date and time next to the message, and leaves
            // the stack trace in mReport only.
            this.EventsListView.Items.Add(new ListViewItem(new string[] { String.Format("{0} {1}", DateTime.Now.ToShortDateString(), DateTime.Now.ToShortTimeString()), message }));    
        }

        private void backgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The text changes to "Done" only when the bar reached 100 and ActionCanceled is
            // false. Otherwise it keeps reading "Cancel".
            if (!ActionCanceled && IsWorkFinished)  // button must be changed if whole operation was finished 
            {
                buttonCancelDone.Text = "Done";
            }
        }

        private void backgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            var progressValue = e.ProgressPercentage;
            if (progressValue >= progressBar.Value)
            {
                progressBar.Value = progressValue;
                labelStatus.Text = e.UserState as System.String;
            }
        }

        string mReport;
        bool workStarted;
        bool mDetailedView;
    }
}
