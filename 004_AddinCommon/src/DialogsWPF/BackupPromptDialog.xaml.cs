/*
 * Asks whether to back up Outlook items before a sync. The constructor picks a translated question
 * by item type; OK closes with DialogResult true, while Cancel closes without setting it, which
 * ShowDialog reports as false. The caller reads ShowAgain afterwards.
 */
using System.Windows;

namespace Addin.Common.DialogsWPF
{
    using Shared.Constants;
    using Shared.Core;
    using Shared.Extensions;

    /// <summary>
    /// Interaction logic for BackupPromptDialog.xaml
    /// </summary>
    public partial class BackupPromptDialog
    {
        public BackupPromptDialog(EnumItemType olItemType)
        {
            InitializeComponent();
            this.Title = ProductInfo.DialogCaption + "Backup".Translate();

            string msg = string.Empty;

            if (olItemType == EnumItemType.Contacts)
            {
                msg = "do-you-want-to-backup-your-contacts".Translate("Do you want to backup your Сontacts before sync?");
            }
            else if (olItemType == EnumItemType.Calendar)
            {
                msg = "do-you-want-to-backup-your-calendars".Translate("Do you want to backup your Сalendars before sync?");
            }
            else if (olItemType == EnumItemType.Tasks)
            {
                msg = "do-you-want-to-backup-your-task".Translate("Do you want to backup your Tasks before sync?");
            }
            else
            {
                msg = "do-you-want-to-backup-your-items".Translate("Do you want to backup your Outlook Items before sync?");
                // Any type besides Contacts, Calendar and Tasks still gets the generic question,
                // and a debug exception is also raised through ExceptionAgregator.
                ExceptionAgregator.RaiseDebugException("Exception");
            }

            BackupMessage.Text = msg;
        }

        void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        void btnOk_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }

        /// <summary>
        /// Inverse of the check box; an unset (null) state counts as unchecked, so ShowAgain is
        /// then true.
        /// </summary>
        public bool ShowAgain { get { return !chbDontShowAgain.IsChecked.GetValueOrDefault(); } }
    }
}
