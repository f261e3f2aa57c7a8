/*
 * WCF service contract for the sync back end. It requires a session and declares IStateCallback as
 * its callback contract. Contact and calendar sync, backup and restore, Google calendar listing
 * and creation, trial-key requests and account setup are each a single operation returning
 * ServiceReturnObject<bool>; Close and Ping return nothing.
 */
namespace Shared.Communication
{
    using Shared;
    using Shared.Core;
    using Shared.Managers;
    using System;
    using System.Collections.Generic;
    using System.ServiceModel;

    /// <summary>
    /// SessionMode.Required rejects bindings that can't carry a session, and the callback contract
    /// needs a duplex channel.
    /// </summary>
    [ServiceContract(SessionMode = SessionMode.Required, CallbackContract = typeof(Shared.Communication.IStateCallback))]
    public interface ISyncManager
    {
        /// <summary>
        /// The two ref flags are sent to the service, and the values the service leaves in them are
        /// returned to the caller with the reply.
        /// </summary>
        [OperationContract]
        ServiceReturnObject<bool> SyncContacts(List<GmailAccount> credentials, SyncSettings settings, bool silentSync, ref bool showDeleteDialog, ref bool deleteDialogresult);

        [OperationContract]
        void Close();

        [OperationContract]
        ServiceReturnObject<bool> GenerateContactsFileAsField(OutlookFolderInfo folder, SyncSettings settings);

        [OperationContract]
        ServiceReturnObject<bool> BackupContacts(String fileName, OutlookFolderInfo folder, SyncSettings settings);

        [OperationContract]
        ServiceReturnObject<bool> BackupAppointments(String fileName, OutlookFolderInfo folder, SyncSettings settings);

        [OperationContract]
        ServiceReturnObject<bool> RestoreContacts(String fileName, OutlookFolderInfo folder, SyncSettings settings);

        [OperationContract]
        ServiceReturnObject<bool> RestoreAppointments(String fileName, OutlookFolderInfo folder, SyncSettings settings);

        [OperationContract]
        ServiceReturnObject<bool> FindSimilarAppointments(Dictionary<GmailAccount, List<CalendarSyncRelation>> syncRelations, SyncSettings settings);

        [OperationContract]
        void Ping(bool bChannel = true);

        [OperationContract]
        ServiceReturnObject<bool> GetGoogleCalendars(List<GmailAccount> credentials, Shared.Core.SyncSettings settings, bool silentSync);

        [OperationContract]
        ServiceReturnObject<bool> CreateGoogleCalendar(GmailAccount credentials, String calendarName, Shared.Core.SyncSettings settings);

        [OperationContract]
        ServiceReturnObject<bool> SyncCalendars(Dictionary<GmailAccount, List<CalendarSyncRelation>> syncRelations, SyncSettings settings, bool silentSync);

        [OperationContract]
        ServiceReturnObject<bool> RequestTrialKey(String sMail, String sIssuedTo, String sCompany, SyncSettings settings);

        [OperationContract]
        ServiceReturnObject<bool> AddNewAccount(SyncSettings settings);
    }
}
