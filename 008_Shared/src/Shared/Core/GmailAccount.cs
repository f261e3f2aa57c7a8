/*
 * Holds one Google account's credentials, its target Outlook folder and its calendar settings. It
 * raises OnObjectChanged when either of its two event lists changes; assigning the scalar
 * properties raises nothing.
 */
namespace Shared.Core
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class GmailAccount : IChangableObject
    {
        private EventHandler OnObjectChangedEv;

        #region Public Properties
        public event EventHandler OnObjectChanged
        {
            add
            {
                OnObjectChangedEv += value;
            }
            remove
            {
                OnObjectChangedEv -= value;
            }
        }

        public String Username { get; set; }

        public String Password { get; set; }

        public String RefreshToken { get; set; }

        public OutlookFolderInfo Folder { get; set; }

        public bool IsEnabled { get; set; }

        public ListWithEvents<CalendarSyncRelation> CalendarRelations { get; set; }

        public ListWithEvents<GoogleCalendarInfo> GoogleCalendars { get; set; }

        public Boolean IsLiteRules { get; set; }

        public Boolean IsVerifyed { get; set; }
        #endregion

        #region Constructors
        public GmailAccount()
        {
            // Both credential strings start empty rather than null.
            this.Username = this.Password = String.Empty;
            this.IsEnabled = false;
            Init();
        }

        public GmailAccount(String username, String password, bool enabled = false)
        {
            this.Username = username;
            this.Password = password;
            this.IsEnabled = enabled;
            Init();
        }

        /// <summary>
        /// Both constructors end here, so every instance starts with no folder and two fresh lists
        /// that are already subscribed. A list assigned later through a setter isn't subscribed by
        /// this class.
        /// </summary>
        private void Init()
        {
            this.Folder = null;
            this.CalendarRelations = new ListWithEvents<CalendarSyncRelation>();
            this.GoogleCalendars = new ListWithEvents<GoogleCalendarInfo>();

            this.CalendarRelations.OnListChanged += OnListChanged;
            this.GoogleCalendars.OnListChanged += OnListChanged;
        }

        private void OnListChanged(object sender, EventArgs e)
        {
            // Forwards the event with null EventArgs rather than EventArgs.Empty, so handlers must
            // not dereference e.
            if (OnObjectChangedEv != null)
                OnObjectChangedEv(this, null);
        }
        #endregion

        /// <summary>
        /// Lazily keeps only relations with both calendars set; the query reflects the list at the
        /// time it is enumerated.
        /// </summary>
        public IEnumerable<CalendarSyncRelation> GetCalendarRelations()
        {
            return CalendarRelations.Where(x => x.GoogleCalendar != null && x.OutlookCalendar != null);
        }

        #region Format Properties
        /// <summary>
        /// Falls back to "Contacts" when no folder is chosen, while FolderPath falls back to an
        /// empty string.
        /// </summary>
        public String FolderName
        {
            get
            {
                return Folder != null ? Folder.FolderName : "Contacts";
            }
        }

        public String FolderPath
        {
            get
            {
                return Folder != null ? Folder.FolderPath : "";
            }
        }
        #endregion

    }
}
