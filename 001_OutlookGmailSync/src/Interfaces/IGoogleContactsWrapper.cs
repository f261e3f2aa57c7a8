/*
 * Declares contact operations against a Google account: reading contacts as GeneralContact
 * objects, batch add, update and delete, group cleanup and picture upload. It also exposes shared
 * state such as picture hashes, counters and an Outlook lookup function. InitializeActions takes
 * logging, progress, error and cancellation callbacks, and InitializeRequest takes settings and
 * the account.
 */
using Google.GData.Contacts;
using Google.GData.Extensions;
using OutlookGmailSync.Core;
using OutlookGmailSync.Managers;
using SqliteProcessing.DbObjects;
using Shared.Core;
using System;
using System.Collections.Generic;

namespace OutlookGmailSync.Interfaces
{
    public interface IGoogleContactsWrapper
    {
        string Username { get; }
        string MyContactsGroupId { get; set; }
        PicturesHashes PictureHashes { get; set; }
        PicturesHashes PictureOldHashes { get; set; }
        bool IsIllegalPersonFound { get; set; }
        int DuplicatedIDCount { get; set; }
        int QueryAttempts { get; set; }
        Func<string, string> GetRelatedOutlookItem { get; set; }
        void InitializeActions(Action<int, string> LogCurrentState, Action<int, string> SendCallback, Action<string, string> AddErrorDetail, Func<bool> IsCanceled);
        void InitializeRequest(SyncSettings settings, GoogleAccount account);
        /// <summary>
        /// Both collections are passed by ref, so an implementation may replace the caller's list
        /// and dictionary objects, not just fill them.
        /// </summary>
        List<GeneralContact> GetContacts(ref List<string> failedToParse, ref Dictionary<string, List<string>> allContacts, GoogleGroup googleGroup);
        void BatchUpdateContacts(IEnumerable<GeneralContact> contacts);
        List<GeneralContact> BatchAddContacts(IEnumerable<GeneralContact> contacts, GoogleGroup googleGroup);
        void BatchDeleteContacts(IEnumerable<GeneralContact> contacts);
        Dictionary<string, GroupCandidate> CleanupGroups(Dictionary<string, GroupCandidate> GroupsToDelete = null);
        void AddPictureForNewGmailAccount(GeneralContact googleContact, int nTotal = 0, int nIndex = 0);
        void InitializeContactGroups();
    }
}
