/*
 * Holds one lazily created Outlook Application for the process and passes session, folder and item
 * lookups through to its current session.
 */
using Microsoft.Office.Interop.Outlook;

namespace OutlookGmailSync.Managers
{
    /// <summary>
    /// The agent's one Outlook Application, with the session, folder and item lookups the
    /// wrappers share.
    /// </summary>
    public class OutlookApplication
    {
        private static OutlookApplication instance;

        public static OutlookApplication Instance
        {
            // The Application COM object is created on the first read of Instance and reused after
            // that.
            get { return instance ?? (instance = new OutlookApplication()); }
        }

        private OutlookApplication()
        {
            Outlook = new Application();
        }

        public Application Outlook { get; private set; }

        public NameSpace CurrentSession
        {
            get { return Outlook.Session; }
        }

        public Folder GetFolderFromID(string entryId, string storeId = null)
        {
            return (Folder)CurrentSession.GetFolderFromID(entryId, storeId);
        }

        /// <summary>
        /// Returned as dynamic because an entry id can name a mail, task, appointment or other item
        /// type.
        /// </summary>
        public dynamic GetItemFromID(string entryId)
        {
            return CurrentSession.GetItemFromID(entryId);
        }
    }
}
