/*
 * Shows warning balloons from a tray icon, with one method per kind of item (contacts, calendar,
 * tasks) that sets the title. GoogleTasksWrapper uses it to report failed tasks. Setting Silent
 * turns all of them off.
 */
using System.Drawing;
using System.Windows.Forms;
using Shared.Constants;

namespace Tray.Message
{
    /// <summary>
    /// Tells the user, from the tray, about items that failed to sync.
    /// </summary>
    public class TrayMessageWindow
    {
        private static TrayMessageWindow instance;
        private readonly NotifyIcon mNotifyIcon = new NotifyIcon() { Icon = SystemIcons.Information, Text = ProductInfo.FriendlyName.Trim() };

        public static TrayMessageWindow Instance
        {
            // Created on first use and shared from then on.
            get { return instance ?? (instance = new TrayMessageWindow()); }
        }

        /// <summary>
        /// A silent run shows no message.
        /// </summary>
        public static bool Silent { get; set; }

        public void AddContactMessage(string message)
        {
            AddMessage("Contacts", message);
        }

        public void AddCalendarMessage(string message)
        {
            AddMessage("Calendar", message);
        }

        public void AddTaskMessage(string message)
        {
            AddMessage("Tasks", message);
        }

        private void AddMessage(string title, string message)
        {
            if (Silent)
            {
                return;
            }
            // The icon stays hidden until the first message and remains visible after it.
            mNotifyIcon.Visible = true;
            // 5000 is the balloon's timeout in milliseconds.
            mNotifyIcon.ShowBalloonTip(5000, title, message, ToolTipIcon.Warning);
        }
    }
}
