/*
 * A window base that opens centred on screen and, once shown, comes in front of Outlook without
 * staying pinned above other windows.
 */
using System;

namespace OutlookGmailSync.Dialogs
{
    // used to show progress bar window over outlook
    public class FormOnFront : System.Windows.Forms.Form
    {
        public FormOnFront()
            : base()
        {
            Shown += FormOnFront_Shown;
            StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
        }

        private void FormOnFront_Shown(object sender, EventArgs e)
        {
            ShowInTaskbar = true;

            // Switching TopMost on and straight off again lifts the window over the others once.
            // Leaving it on would keep it above every window.
            TopMost = true;
            this.Focus();
            this.BringToFront();
            TopMost = false;
        }
    }
}
