/*
 * Declares types nested in RedemptionWrapper: a three-way choice of how Outlook folders are
 * opened, a struct pairing a body text with a start time and an original start time, and a list of
 * appointment columns.
 */
using Google.Apis.Calendar.v3.Data;
using Google.Apis.Tasks.v1;
using Google.Apis.PeopleService.v1.Data;
using System;
using Google.Apis.Calendar.v3;
using Google.GData.Client;
using OutlookGmailSync.Logger;
using OutlookGmailSync.Managers.PeopleManager;
using OutlookGmailSync.HelperClasses;
using OutlookGmailSync.ExceptionTypes;
using OutlookGmailSync.GoogleAccessManager;
using OutlookGmailSync.RateLimits;
using OutlookGmailSync.Shared.Converters;
using Outlook = Factory.Outlook;
using Redemption;
using OutlookGmailSync.Shared.Trackers;
using OutlookGmailSync.Managers.SyncIgnoreManager;
using OutlookGmailSync.Shared.UserSettings;
using OutlookGmailSync.Classes;
using OutlookGmailSync.Trays.GoogleConnect;
using RDOFolder = Redemption.RDOFolder;
using RDOFolders = Redemption.RDOFolders;
using RDOStore = Redemption.RDOStore;
using RDOStores = Redemption.RDOStores;
using OutlookGmailSync.Shared.Filters;
using OutlookGmailSync.Shared.WindowsAPIWrappers;
using OutlookGmailSync.FolderSelection;
using OutlookGmailSync.Shared.EventArguments;
using OutlookGmailSync.Trays.Sync;
using System.Windows.Forms;
using MapiAccounts = Redemption.MapiAccounts;
namespace OutlookGmailSync.Wrappers
{
    public partial class RedemptionWrapper
    {
        #region MAIN METHODS
        public enum OutlookFoldersBootOptions
        {
            RDO,
            MAPI,
            ExMAPI
        }
        /// <summary>
        /// A plain value type with public fields; a default instance holds a null Body and
        /// DateTime.MinValue for both times.
        /// </summary>
        public struct ExceptionalStruct
        {
            public string Body;
            public DateTime StartTime;
            public DateTime OriginalStartTime;
        }
        /// <summary>
        /// Members take the default values 0 through 19 in declared order.
        /// </summary>
        public enum AppointmentRow
        {
            EntryID,
            Store,
            Subject,
            AllDayEvent,
            LastModificationTime,
            Start,
            End,
            RecurrenceState,
            Location,
            Body,
            RecurrencePattern,
            MessageClass,
            ReminderSet,
            ReminderMinutesBeforeStart,
            StartTimeZone,
            EndTimeZone,
            AppointmentRecurrencePattern,
            AppointmentStartTimeZone,
            AppointmentEndTimeZone,
            /// <summary>
            /// Its value, 19, equals the number of columns declared before it, so it can serve as
            /// the length of an array indexed by the other members.
            /// </summary>
            ProperiesCount
        }
        #endregion
    }
}
