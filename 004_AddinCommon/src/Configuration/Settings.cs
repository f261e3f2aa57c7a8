/*
 * Keeps the add-in's configuration as one shared object backed by a SQLite database that lives in
 * a folder per Outlook profile. The Instance getter builds it in a fixed order: load the SQLite
 * library, choose and create the profile folder, give licensing that folder, construct the object,
 * then verify the license. Construction opens the database, restoring it from the XML file if
 * needed, and loads the object's own fields. The Google/Outlook methods find a Google account,
 * find or insert the matching Outlook folder record, and reuse or insert a relation row joining
 * them. License results are cached in instance fields under a static lock, while log sessions and
 * events go to the database and exceptions go to timestamped files.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

using DBWrapper.Utilities;

using InstallHelpers;

using Shared;
using Shared.Constants;
using Shared.Core;
using Shared.Extensions;
using Shared.InstallHelpers;
using Shared.Managers;

using SqliteProcessing;
using SqliteProcessing.DbObjects;

using RalneLia.Factories.Outlook;

using WPFControls.Dialogs;
using System.Linq;
using DBWrapper.Interfaces;
using Microsoft.Win32;
using OutlookInfo = Shared.InstallHelpers.OutlookInfo;

namespace Addin.Common.Configuration
{
    /// <summary>
    /// Extends the database-mapped settings class, so dbWrapper and stored settings such as
    /// SchedulePeriod come from the base; this class adds file locations, singleton creation,
    /// relation management, licensing and logging.
    /// </summary>
    public class Settings : SqliteProcessing.DbObjects.Settings
    {
        /// <summary>
        /// Bare file names; GetFullPathForFile joins each one with the profile folder once
        /// SetCurrentProfileFolderName has run.
        /// </summary>
        static string mSettingsDBFileName = "Settings.db";
        static string mSettingsFileName = "Settings.xml";
        static string mSettingsBackupFileName = "Settings.xml.bak";
        public static string LogsFilePath
        {
            get
            {
                // Before the profile folder is set this yields just "logs.dat", a path relative to
                // the process's current directory.
                return GetFullPathForFile(mLogsFileName);
            }
        }

        static string mLogsFileName = "logs.dat";
        
        #region Settings Related Controls

        /// <summary>
        /// Static state shared by every path property and by WriteExceptionLogFile. It stays null
        /// until SetCurrentProfileFolderName runs, which the Instance getter does before
        /// constructing the object.
        /// </summary>
        private static string mSettingsFolderPath = null;
        private static string mSettingsProfileName = null;

        /// <summary>
        /// Lazily created singleton returned by Instance and cleared by Reset.
        /// </summary>
        static Settings instance;

        private static string SettingsFilePath
        {
            get
            {
                // The XML file is read only by the constructor, as the restore source when no
                // database file exists yet.
                return GetFullPathForFile(mSettingsFileName);
            }
        }

        /// <summary>
        /// An instance property, but derived from the static folder, so every Settings object
        /// resolves the same database path.
        /// </summary>
        public string SettingsDBFilePath
        {
            get
            {
                return GetFullPathForFile(mSettingsDBFileName);
            }
        }
        public string SettingsOutlookProfileName
        {
            get
            {
                // Holds the profile name after invalid path characters were hex-encoded, not the
                // raw Outlook profile name.
                return mSettingsProfileName;
            }
        }
        #endregion



        #region Methods
            #region -- Google / Outlook Relationship Properties / Methods

        /// <summary>
        /// Loads every contact relation row, then lets LoadAssociations attach the linked account,
        /// folder and group objects; includeEmptyContactFolder is passed to LoadAssociations
        /// unchanged.
        /// </summary>
        public List<GoogleOutlookContactRelation> GetGoogleOutlookContactsRelations(bool includeEmptyContactFolder = false)
        {
            // GetObjects of simple classes is for the lack of SQLite knowledge.
            var simpleObjects = dbWrapper.GetObjects<GoogleOutlookContactRelation>();

            // LoadAssociations depends on the objects dictionary to keep the association valid.
            return GoogleOutlookContactRelation.LoadAssociations(dbWrapper, simpleObjects, includeEmptyContactFolder);
        }

        /// <summary>
        /// Bypass slow Outlook access, re-implementdata from DB
        /// </summary>
        /// <returns></returns>
        public List<GoogleOutlookCalendarRelation> GetGoogleOutlookCalendarsRelations(bool loadBrokenRules = false)
        {
            // GetObjects of simple classes is for the lack of SQLite knowledge.
            var simpleObjects = dbWrapper.GetObjects<GoogleOutlookCalendarRelation>();
            // LoadAssociations depends on the objects dictionary to keep the association valid.
            return GoogleOutlookCalendarRelation.LoadAssociations(dbWrapper, simpleObjects, loadBrokenRules);
        }


        /// <summary>
        /// Same two-step load as the contact and calendar variants: plain rows first, then
        /// LoadAssociations fills in the linked objects.
        /// </summary>
        public List<GoogleOutlookTasksRelation> GetGoogleOutlookTasksRelations(bool loadBrokenRules = false)
        {
            // GetObjects of simple classes is for the lack of SQLite knowledge.
            var simpleObjects = dbWrapper.GetObjects<GoogleOutlookTasksRelation>();
            // LoadAssociations depends on the objects dictionary to keep the association valid.
            return GoogleOutlookTasksRelation.LoadAssociations(dbWrapper, simpleObjects, loadBrokenRules);
        }

        /// <summary>
        /// Links an Outlook contact folder to a whole Google account, with no group. Returns null
        /// and a translated message when no stored account matches googleUserName; otherwise
        /// returns the new or reused relation, reloaded through LoadAssociations.
        /// </summary>
        public GoogleOutlookContactRelation AddGoogleOutlookContactRelation(OutlookFolderInfo outlookFolder, string googleUserName, out string errorMesssage)
        {
            errorMesssage = string.Empty;

            // Both sides are lowercased, so user names that differ only in letter case still
            // match.
            GoogleAccount account = GetGoogleAccounts().FirstOrDefault(x => x.UserName.ToLower() == googleUserName.ToLower());
            if (account == null)
            {
                errorMesssage = "Google account not found".Translate();
                return null;
            }
            // Makes sure a folder record exists, so folder.DbId is valid both for the lookup below
            // and for a new relation.
            OutlookContactFolder folder = UpdateOrCreateOutlookContactFolder(outlookFolder);

            // Matches on account and folder among account-wide relations only, so a group-specific
            // relation for the same pair is not reused here.
            GoogleOutlookContactRelation relation = GetGoogleOutlookContactsRelations().FirstOrDefault(x => x.GoogleAccountId == account.DbId && x.OutlookFolderId == folder.DbId && x.GoogleGroupId <= 0);
            if (relation == null)
            {
                // Defaults for a fresh relation. A folder marked read-only gets GoogleToOutlook
                // and any other folder gets TwoWay. Unlike the group-aware overload,
                // SyncOnlyGoogleMyContacts starts false here.
                relation = new GoogleOutlookContactRelation
                {
                    GoogleAccountId = account.DbId,
                    OutlookFolderId = folder.DbId,
                    IsEnabled = true,
                    MergeDirection = folder.IsReadOnly ? CalendarSyncSource.GoogleToOutlook : CalendarSyncSource.TwoWay,
                    ConflictResolutionType = EnumConflictTypes.LatestTakesPriority,
                    IsPictureSync = false,
                    IsBirthdaysSync = true,
                    IsGroupSync = false,
                    IsGroupCleaning = false,
                    IsEmailFilter = true,
                    IsPhoneFilter = true,
                    BypassPhoneType = false,
                    SyncOnlyGoogleMyContacts = false
                };

                // The object returned by the insert is kept, so the code after it works with the
                // stored record and its DbId.
                relation = InsertIntoDB(relation);
            }
            else
            {
                relation.OutlookFolderId = folder.DbId;
            }
            account.IsNew = false;

	        // Wrapping the single relation in a list lets the same LoadAssociations used for full
	        // loads fill its linked objects; the first element is returned.
	        var relationsList = GoogleOutlookContactRelation.LoadAssociations(dbWrapper, new List<GoogleOutlookContactRelation> { relation });

            return relationsList.FirstOrDefault();
        }

		/// <summary>
		/// Group-aware variant. With googleGroup null it looks up account-wide relations like the
		/// other overload; otherwise a relation is keyed by account, folder and group together.
		/// Display names for both sides are set on the result before it is reloaded.
		/// </summary>
		public GoogleOutlookContactRelation AddGoogleOutlookContactRelation(OutlookFolderInfo outlookFolder, GoogleGroup googleGroup, bool isMyContactsSelected, string googleUserName, out string errorMesssage)
        {
			errorMesssage = string.Empty;

			GoogleAccount account = GetGoogleAccounts().FirstOrDefault(x => x.UserName.ToLower() == googleUserName.ToLower());
			if (account == null)
			{
				errorMesssage = "Google account not found".Translate();
				return null;
			}

            OutlookContactFolder folder = UpdateOrCreateOutlookContactFolder(outlookFolder);

            // search the stored relations for one that already links this account and folder.
            GoogleOutlookContactRelation relation;

            // Account-wide relations are recognised by GoogleGroupId <= 0 and group relations by
            // the exact group DbId. The lookup therefore treats one account-wide relation and one
            // relation per group, for the same account and folder, as separate entries.
            if (googleGroup == null)
                relation = GetGoogleOutlookContactsRelations().FirstOrDefault(x => x.GoogleAccountId == account.DbId && x.OutlookFolderId == folder.DbId && x.GoogleGroupId <= 0);
            else
                relation = GetGoogleOutlookContactsRelations().FirstOrDefault(x => x.GoogleAccountId == account.DbId && x.OutlookFolderId == folder.DbId && x.GoogleGroupId == googleGroup.DbId);

            if (relation == null)
			{
                // The merge direction comes from GoogleOutlookRelationUtilities, using both the
                // group and the folder, rather than from the read-only flag alone as in the other
                // overload.
                CalendarSyncSource mergeDirection = GoogleOutlookRelationUtilities.GetMergeDirection(googleGroup, folder);

				// assume defaults for new relation objects, if needed.
				relation = new GoogleOutlookContactRelation
				{
					GoogleAccountId = account.DbId,
					OutlookFolderId = folder.DbId,
					IsEnabled = true,
                    MergeDirection = mergeDirection,
					ConflictResolutionType = EnumConflictTypes.LatestTakesPriority,
					IsPictureSync = false,
					IsBirthdaysSync = true,
					IsGroupSync = false,
					IsGroupCleaning = false,
					IsEmailFilter = true,
					IsPhoneFilter = true,
					BypassPhoneType = false,
					SyncOnlyGoogleMyContacts = true
				};

				// only assign/update if a valid selection was made.
				if (googleGroup != null)
					relation.GoogleGroupId = googleGroup.DbId;
	
                // The group id is assigned before inserting, so the stored row already carries it;
                // a new account-wide relation keeps the default group id.
                relation = InsertIntoDB(relation);
            }
			else
			{
				// If the entry is being reused, it's assumed the user has custom settings.
				// Since only ContactFolder is being updated here, no custom changes need to be 
				// made to that existing DB record.
                relation.OutlookFolderId = folder.DbId;
            }

            // The left side shows the group name when a group was chosen and the account's user
            // name otherwise; the right side shows the Outlook folder.
            relation.LeftItemDisplayName = (googleGroup != null) ? googleGroup.DisplayName : account.UserName;
            relation.RightItemDisplayName = folder.DisplayName;

            account.IsNew = false;

			var relationsList = GoogleOutlookContactRelation.LoadAssociations(dbWrapper, new List<GoogleOutlookContactRelation> { relation });

            return relationsList.FirstOrDefault();
        }

        /// <summary>
        /// Moves an existing relation to another Google group, or to the whole account when
        /// isMyContactsSelected is true or googleGroup is null. Returns false with a translated
        /// message when the account id is unknown or another relation already covers the same
        /// account, folder and group. On success only fields of the relation object change; this
        /// method calls no add or delete helper.
        /// </summary>
        public bool UpdateGoogleOutlookContactRelation(GoogleOutlookContactRelation relation, GoogleGroup googleGroup, bool isMyContactsSelected, long googleAccountId, out string errorMesssage)
        {
            errorMesssage = string.Empty;


            // The account is looked up by primary key here, not by user name as in the Add
            // methods.
            GoogleAccount account = dbWrapper.GetObjects<GoogleAccount>(new List<long>() { googleAccountId }).FirstOrDefault();
            if (account == null)
            {
                errorMesssage = "Google account not found".Translate();
                return false;
            }
            var folder = relation.OutlookContactFolder;
            // When the relation has no linked contact folder, the duplicate check is skipped and
            // the change is accepted.
            if (folder != null)
            {
                // reject any attempt to create a duplicate entry...
                // check: if My Contacts are selected, then any entry with googleGroupId <= 0 is an exclusive indicator of
                // conflict. If specific group entry is being updated, then the converse scenario will not produce unique relations.

                List<GoogleOutlookContactRelation> query;
                // The database filter matches only account and folder, and the <= 0 test is
                // applied in memory afterwards. Example: relation 7 is switched to My Contacts
                // while relation 5 for the same account and folder has GoogleGroupId -1. The query
                // returns relation 5, its DbId differs from 7, and the call fails.
                if (isMyContactsSelected || (googleGroup == null))
                {
                    // Use linq over broader DB query...
                    var fullQuery = dbWrapper.GetObjects<GoogleOutlookContactRelation>(
                        null, new Dictionary<string, object>
                        {
                            {"google_account_id", account.DbId },
                            {"outlook_folder_id", folder.DbId }
                        });
                    query = fullQuery.Where(x => x.GoogleGroupId <= 0).ToList();
                }
                else
                {
                    query = dbWrapper.GetObjects<GoogleOutlookContactRelation>(
                       null, new Dictionary<string, object>
                       {
                            {"google_account_id", account.DbId },
                            {"outlook_folder_id", folder.DbId },
                            {"google_group_id", googleGroup.DbId }
                       }).ToList();
                }
                // The relation's own DbId is excluded, so saving a relation again with its current
                // group does not count as a conflict.
                if (query.Any(x => x.DbId != relation.DbId))
                {
                    errorMesssage = "relation-already-exists".Translate();
                    return false;
                }
            }
            if (isMyContactsSelected || (googleGroup == null))
            {
                // -1 is written as the account-wide marker that the <= 0 tests here and in the Add
                // methods recognise, and the linked group object is cleared to match.
                relation.GoogleGroupId = -1;
                relation.GoogleAccountId = account.DbId;
                relation.LeftItemDisplayName = account.UserName;
                relation.GoogleGroup = null;
            }
            else
            {
                relation.GoogleGroupId = googleGroup.DbId;
                relation.LeftItemDisplayName = googleGroup.DisplayName;
                relation.GoogleGroup = googleGroup;
            }

            account.IsNew = false;
            return true;
        }

        /// <summary>
        /// Points a calendar relation at another Google calendar. It refuses when a different
        /// relation already joins the same account, Outlook calendar and Google calendar. Like the
        /// contact variant, it only edits the relation object and returns false with a translated
        /// message on failure.
        /// </summary>
        public bool ChangeGoogleCalendarInRelation(GoogleOutlookCalendarRelation relation, GoogleCalendar googleCalendar, long googleAccountId, out string errorMesssage)
        {
            errorMesssage = string.Empty;


            GoogleAccount account = dbWrapper.GetObjects<GoogleAccount>(new List<long>() { googleAccountId }).FirstOrDefault();
            if (account == null)
            {
                errorMesssage = "Google account not found".Translate();
                return false;
            }
            var outlookCalendar = relation.OutlookCalendar;
            if (outlookCalendar != null)
            {

                // The three-column filter finds rows that would become exact duplicates of the
                // changed relation; the relation itself is excluded by DbId.
                if (dbWrapper.GetObjects<GoogleOutlookCalendarRelation>(null, new Dictionary<string, object>
                    {
                        {"google_account_id", account.DbId },
                        {"outlook_calendar_id", outlookCalendar.DbId },
                        {"google_calendar_id", googleCalendar.DbId  },
                    }).Any(x => x.DbId != relation.DbId))
                {
                    errorMesssage = "relation-already-exists".Translate();
                    return false;
                }
            }

            // The id, display name and linked object are updated together, so the relation reads
            // the same whether it is read by id or by object.
            relation.GoogleCalendarId = googleCalendar.DbId;
            relation.LeftItemDisplayName = googleCalendar.DisplayName;
            relation.GoogleCalendar = googleCalendar;


            account.IsNew = false;
            return true;
        }

        /// <summary>
        /// Tasks counterpart of ChangeGoogleCalendarInRelation: the same account lookup, the same
        /// skip when no Outlook folder is linked, and uniqueness over account, tasks folder and
        /// tasks list.
        /// </summary>
        public bool ChangeGoogleTasksListInRelation(GoogleOutlookTasksRelation relation, GoogleTasksList googleTasksList, long googleAccountId, out string errorMesssage)
        {
            errorMesssage = string.Empty;


            GoogleAccount account = dbWrapper.GetObjects<GoogleAccount>(new List<long>() { googleAccountId }).FirstOrDefault();
            if (account == null)
            {
                errorMesssage = "Google account not found".Translate();
                return false;
            }
            var OutlookTasksFolder = relation.OutlookTasksFolder;
            if (OutlookTasksFolder != null)
            {

                if (dbWrapper.GetObjects<GoogleOutlookTasksRelation>(null, new Dictionary<string, object>
                    {
                        {"google_account_id", account.DbId },
                        {"outlook_tasks_folder_id", OutlookTasksFolder.DbId },
                        {"google_tasks_list_id", googleTasksList.DbId  },
                    }).Any(x => x.DbId != relation.DbId))
                {
                    errorMesssage = "relation-already-exists".Translate();
                    return false;
                }
            }
 
            relation.GoogleTasksListId = googleTasksList.DbId;
            relation.LeftItemDisplayName = googleTasksList.DisplayName;
            relation.GoogleTasksList = googleTasksList;


            account.IsNew = false;
            return true;
        }

        #endregion            


        #region -- Google Accounts Properties / Methods
        /// <summary>
        /// Never returns null, because a null result from the wrapper becomes an empty list; the
        /// Add methods rely on this when they chain FirstOrDefault directly.
        /// </summary>
        public List<GoogleAccount> GetGoogleAccounts()
        {
            return dbWrapper.GetObjects<GoogleAccount>() ?? new List<GoogleAccount>();
        }

        /// <summary>
        /// Deletes the account row and then each contact relation that referenced it. The relation
        /// list is loaded into memory before the account is deleted, so the Where filter runs over
        /// rows read while the account still existed.
        /// </summary>
        public void RemoveGoogleAccount(GoogleAccount account)
        {
            IEnumerable<GoogleOutlookContactRelation> relations = GetGoogleOutlookContactsRelations()
                .Where(x => x.GoogleAccountId == account.DbId);

            DeleteFromDB(account);

            foreach (GoogleOutlookContactRelation relation in relations)
            {
                DeleteFromDB(relation);
            }
        }

        public List<GoogleTasksList> GetGoogleTasksLists()
        {
            return dbWrapper.GetObjects<GoogleTasksList>();
        }


		/// <summary>
		/// Group rows pass through GoogleGroup.CleanUpDuplicates before they are returned.
		/// </summary>
		public List<GoogleGroup> GetGoogleGroups()
		{
			return GoogleGroup.CleanUpDuplicates(dbWrapper.GetObjects<GoogleGroup>());
		}

		public List<GoogleCalendar> GetGoogleCalendars()
        {
            return dbWrapper.GetObjects<GoogleCalendar>();
        }

        #endregion            

        #region -- Outlook Contact Folder Properties / Methods

        public List<OutlookContactFolder> GetOutlookContactFolders()
        {
            return dbWrapper.GetObjects<OutlookContactFolder>();
        }
        public List<OutlookCalendar> GetOutlookCalendarFolders()
        {
            return dbWrapper.GetObjects<OutlookCalendar>();
        }
        public List<OutlookTasksFolder> GetOutlookTaskFolders()
        {
            return dbWrapper.GetObjects<OutlookTasksFolder>();
        }
        /// <summary>
        /// Generic read of any mapped type, without the association loading that the relation
        /// getters perform.
        /// </summary>
        public List<T> GetAllFromDB<T>() where T : class
        {
            return dbWrapper.GetObjects<T>();
        }

        /// <summary>
        /// Delegates to DbObject.Add; every caller in this class keeps the returned object instead
        /// of the one it passed in.
        /// </summary>
        public T InsertIntoDB<T>(T item) where T : class
        {
            return DbObject.Add(dbWrapper, item);
        }

        public void DeleteFromDB<T>(T item) where T : class, IDBRecord
        {
            DbObject.Delete<T>(dbWrapper, item);
        }

        public long GetDBCount<T>() 
        {
            return dbWrapper.GetCount<T>();
        }


        /// <summary>
        /// Finds the tasks folder record by Outlook folder id and inserts one when it is missing.
        /// For an existing record only Name and IsReadOnly are refreshed on the object. The insert
        /// goes through the shared Instance, so it lands in the singleton's database whichever
        /// Settings object is called.
        /// </summary>
        public OutlookTasksFolder UpdateOrCreateOutlookTaskFolder(OutlookFolderInfo outlookFolder)
        {
            OutlookTasksFolder folder = dbWrapper.GetObjects<OutlookTasksFolder>().FirstOrDefault(x => x.OutlookFolderId == outlookFolder.FolderId);
            if (folder == null)
            {
                folder = new OutlookTasksFolder
                {
                    IsReadOnly = outlookFolder.IsReadOnly,
                    Name = outlookFolder.NameWithStorage,
                    OutlookFolderId = outlookFolder.FolderId,
                };

                folder = Instance.InsertIntoDB(folder);
            }
            else
            {
                folder.Name = outlookFolder.NameWithStorage;
                folder.IsReadOnly = outlookFolder.IsReadOnly;
            }

            return folder;
        }

        /// <summary>
        /// Contact-folder counterpart. A new record also stores the folder path, while an existing
        /// one has only Name and IsReadOnly refreshed; the insert goes through this object rather
        /// than Instance.
        /// </summary>
        public OutlookContactFolder UpdateOrCreateOutlookContactFolder(OutlookFolderInfo outlookFolder)
        {
            OutlookContactFolder folder = GetOutlookContactFolders().FirstOrDefault(x => x.OutlookFolderId == outlookFolder.FolderId);
            if (folder == null)
            {
                folder = new OutlookContactFolder
                {
                    Name = outlookFolder.NameWithStorage,
                    OutlookFolderId = outlookFolder.FolderId,
					OutlookFolderPath = outlookFolder.FolderPath,
					IsReadOnly = outlookFolder.IsReadOnly
				};

                folder = InsertIntoDB(folder);
            }
            else
            {
                folder.Name = outlookFolder.NameWithStorage;
				folder.IsReadOnly = outlookFolder.IsReadOnly;
			}

            return folder;
        }

        /// <summary>
        /// Calendar records are matched by OutlookCalendarIdString against the Outlook folder id,
        /// and new ones are inserted through Instance, as in the tasks variant.
        /// </summary>
        public OutlookCalendar UpdateOrCreateOutlookCalendarFolder(OutlookFolderInfo outlookFolder)
        {
            OutlookCalendar folder = dbWrapper.GetObjects<OutlookCalendar>().FirstOrDefault(x => x.OutlookCalendarIdString == outlookFolder.FolderId);
            if (folder == null)
            {
                folder = new OutlookCalendar
                {
                    IsReadOnly = outlookFolder.IsReadOnly,
                    Name = outlookFolder.NameWithStorage,
                    OutlookCalendarIdString = outlookFolder.FolderId,
                };

                folder = Instance.InsertIntoDB(folder);
            }
            else
            {
                folder.Name = outlookFolder.NameWithStorage;
                folder.IsReadOnly = outlookFolder.IsReadOnly;
            }

            return folder;
        }

        #endregion

        #endregion




        public int StartupTime { get; set; }
		public static int InstanceLoadTime { get; set; }

		/// <summary>
		/// Creates the singleton on first access, and the order matters. The SQLite library must
		/// load before the constructor builds the DBWrapper. SetCurrentProfileFolderName must run
		/// before it so that SettingsDBFilePath resolves inside the profile folder instead of to a
		/// bare file name. License verification runs last, with fCheckRequest false, so no
		/// post-update callback fires during creation.
		/// </summary>
		public static Settings Instance
        {
            get
            {
                if (instance == null)
                {
                    InstallLogger.LogExtended("Settings.Instance: initializing new Settings Instance ...");

                    InstallLogger.LogExtended("Settings.Instance: System.Data.SQLite assembly loading ...");
                    AssemblyHelper.HandleSqliteLibraryLoading(ApplicationFolderPath);

                    InstallLogger.LogExtended("Settings.Instance: initializing Working Folders ...");
                    // The current Outlook profile folder name decides which settings folder, and
                    // so which database, is used.
                    var sProfileName = OutlookFactory.CurrentProfileFolderName;
					var sStorageName = SetCurrentProfileFolderName(sProfileName);

					InstallLogger.LogExtended("Settings.Instance: initializing Licensing working folders ...");
                    // Licensing is given the same folder path that the settings files use.
                    Licensing.SetLogsFilePath(sStorageName);

                    InstallLogger.LogExtended("Settings.Instance: creating new Settings object ...");
                    instance = new Settings(); // this will call SqliteProcessing c'tor, which needs system.data.sqlite.dll

					// append license status
					InstallLogger.LogExtended("Settings.Instance: verifying License Status ...");
                    instance.UpdateLicenseInfo(fUpdateUI: true, fCheckRequest: false);

                    // append diagnostic info
                    var currentProfile = sProfileName;
                    // Only the last path segment, the encoded profile folder name, is logged as
                    // the storage name.
                    var currentStorageName = Path.GetFileName(sStorageName);
                    var other = -1;
                    var other2 = false;

					var settingsPath = instance.SettingsDBFilePath;

                    InstallLogger.LogExtended(
						$"Settings.Instance: Outlook profile name: {currentProfile}, Storage name: {currentStorageName}, " +
							$"Is in Centennial: {other} ({other2})");
                    InstallLogger.LogExtended(
						$"Settings.Instance: Working folder: {settingsPath}");


                    InstallLogger.LogExtended("Settings.Instance: Instance created and initialized successfully.");
                }
                return instance;
            }
            
        }

        /// <summary>
        /// After Reset, the next Instance access rebuilds everything, including reading the profile
        /// folder again and reopening the database.
        /// </summary>
        public static void Reset()
        {
            instance = null;
        }

        /// <summary>
        /// Lets callers test for an existing singleton without the side effects of creating one
        /// through Instance.
        /// </summary>
        public static bool IsInitialized()
        {
            return (instance != null);
        }


        // Constructor
        public Settings()
        {
            InstallLogger.LogExtended($"Settings.Instance: check restoreFromXML ...");
            // True only when the database file is missing and the XML file exists. For example, no
            // Settings.db and a present Settings.xml gives true; when both exist, the database is
            // used and the XML is ignored.
            bool restoreFromXML = !File.Exists(SettingsDBFilePath) && File.Exists(SettingsFilePath);

            InstallLogger.LogExtended($"Settings.Instance: SqliteProcessing constructor ...");
            dbWrapper = new SqliteProcessing.DBWrapper(SettingsDBFilePath, restoreFromXML, SettingsFilePath);

            InstallLogger.LogExtended($"Settings.Instance: DBWrapper.LoadObject ...");
            // Fills this object's stored fields from the database; ValidateOnLoad then corrects
            // values read here.
            dbWrapper.LoadObject(this);

            InstallLogger.LogExtended($"Settings.Instance: ValidateOnLoad ...");
            ValidateOnLoad();

            InstallLogger.LogExtended($"Settings.Instance: Settings object created successfully.");
        }

        

        /// <summary>
        /// Turns a profile name into a folder under the roaming application data Outlook directory,
        /// creates the folder when it is missing, and stores both name and path in static fields.
        /// Returns the folder path. If creating the folder throws, an error dialog is shown and the
        /// path is still kept and returned.
        /// </summary>
        public static string SetCurrentProfileFolderName(string profileFolderName)
        {
            if (string.IsNullOrEmpty(profileFolderName))
            {
                // Null and empty profile names share the folder "Default".
                profileFolderName = "Default";
            }

            // transforms to hex values the characters that we cannot use in the file and directory path
            profileFolderName = Path.GetInvalidFileNameChars().Aggregate(profileFolderName, (current, c) => current.Replace(c.ToString(), Convert.ToInt32(c).ToString("X4")));

            try
            {
                // After encoding, each invalid character becomes its code as four hex digits:
                // "Work:Mail" becomes "Work003AMail" because ':' is 0x3A. Backslash is encoded
                // too, so a profile name cannot add subfolders.
                mSettingsProfileName = profileFolderName;
                // The path sits under the user's roaming application data, so each Windows user
                // gets separate settings.
                mSettingsFolderPath = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), 
                    $@"Microsoft\Outlook\RalneLia\{profileFolderName}");
                if (!Directory.Exists(mSettingsFolderPath))
                {
                    Directory.CreateDirectory(mSettingsFolderPath);
                }
            }
            catch (Exception ex)
            {
                SimpleDialog.ShowError(ex.Message);
            }

            return mSettingsFolderPath;
        }

        /// <summary>
        /// Returns fileName unchanged when no folder has been set, which makes it relative to the
        /// current directory.
        /// </summary>
        public static string GetFullPathForFile(string fileName)
        {
            if (mSettingsFolderPath != null)
            {
                return Path.Combine(mSettingsFolderPath, fileName);
            }

            return fileName;
        }

        /// <summary>
        /// Directory of the executing assembly, passed to the SQLite loader when Instance is first
        /// created.
        /// </summary>
        public static string ApplicationFolderPath
        {
            get
            {
                return AssemblyHelper.GetAssemblyDirectory(Assembly.GetExecutingAssembly());
            }
        }

        #region Dialog Warning Properties

        /// <summary>
        /// Flags for skipping per-type warning dialogs, exposed through plain pass-through
        /// properties.
        /// </summary>
        private bool skipContactsWarning;
        private bool skipCalendarsWarning;
        private bool skipTasksWarning;

        public bool SkipContactsWarning
        {
            get
            {
                return skipContactsWarning;

            }
            set
            {
                skipContactsWarning = value;
            }
        }

        public bool SkipCalendarsWarning
        {
            get
            {
                return skipCalendarsWarning;

            }
            set
            {
                skipCalendarsWarning = value;
            }
        }

        public bool SkipTasksWarning
        {
            get
            {
                return skipTasksWarning;
            }
            set
            {
                skipTasksWarning = value;
            }
        }

        #endregion


		#region Private Properties


		/// <summary>
		/// Cached license results. A geLicenseType of None means not verified yet: the LicenseType
		/// getter then calls Licensing.Verify and refills all these fields together under
		/// gLicenseAccessLockObject. The other initial values apply only until that first
		/// verification.
		/// </summary>
		private EnumLicenseType geLicenseType = EnumLicenseType.None;
        private bool gfLicensed;
        private bool gfLite;
        private string gsTrialStartsFrom = string.Empty;
        private string gsTrialGoogleAccount = string.Empty;
        private string gsIssuedMail = string.Empty;
        private Licensing.LicenseError geLicenseLastError = Licensing.LicenseError.NONE;
        private uint gnLicenseValidVersion = 4;
        private string gsProductKey = string.Empty;
        private string gsApplied = string.Empty;
        private string gsLicStatus = "VALID";

        #endregion


        #region Public Properties

        /// <summary>
        /// Lazy check: while the cached type is None, it verifies and maps the Licensing type.
        /// ELITE becomes Full; TRIAL becomes Trial, or Free when the last error is TRIALEXPIRED;
        /// anything else becomes Free. Once the type is set, later reads return the cache without
        /// calling Verify.
        /// </summary>
        public EnumLicenseType LicenseType
        {
            get
            {
				lock (gLicenseAccessLockObject)
				{
					if (EnumLicenseType.None == geLicenseType)
					{
						string sIssuedMail = string.Empty;
						string sIssuedTime = string.Empty;
						string sIssuedApp = string.Empty;
						string sProductKey = string.Empty;
						// The ref outputs sIssuedMail and sProductKey feed the cached issued mail
						// and product key below.
						bool bRes = Licensing.Verify(ref sIssuedMail, ref sIssuedTime, ref sIssuedApp, ref sProductKey);

						switch (Licensing.LicenseType)
						{
							case Licensing.eType.ELITE: geLicenseType = EnumLicenseType.Full; break;
							case Licensing.eType.TRIAL:
								if (Licensing.LastError != Licensing.LicenseError.TRIALEXPIRED)
									geLicenseType = EnumLicenseType.Trial;
								else
									geLicenseType = EnumLicenseType.Free;
								break;

							default:
								geLicenseType = EnumLicenseType.Free;
								break;
						}

						// IsLicensed comes from Verify's result, independent of the mapped type; a
						// Trial type with a false result gives IsLicensed false.
						gfLicensed = bRes;
						gfLite = (ApplicationType == EnumApplicationType.Lite);
						gsTrialStartsFrom = Licensing.TrialStartDate;
						gsTrialGoogleAccount = Licensing.LicensedMail;
						gsIssuedMail = sIssuedMail;
						geLicenseLastError = Licensing.LastError;
						gnLicenseValidVersion = Licensing.LicenseValidForVersion;
						gsProductKey = sProductKey;
						gsApplied = Licensing.AppliedDate;
						gsLicStatus = Licensing.KeyStatus;
					}
				}
				return geLicenseType;
            }
            // Setting the type bypasses the lock and Verify; setting None makes the next read
            // verify again.
            set
            {
                geLicenseType = value;
            }
        }

        public bool IsLicensed
        {
            get { return gfLicensed; }
            set { gfLicensed = value; }
        }

        public bool IsLite
        {
            get { return gfLite; }
            set { gfLite = value; }
        }

        public string TrialStartsFrom
        {
            get { return gsTrialStartsFrom; }
            set { gsTrialStartsFrom = value; }
        }

        public Licensing.LicenseError LicenseLastError
        {
            get { return geLicenseLastError; }
            set { geLicenseLastError = value; }
        }

        public uint LicenseValidVersion
        {
            get { return gnLicenseValidVersion; }
            set { gnLicenseValidVersion = value; }
        }

        public string StoredProductKey
        {
            get { return gsProductKey; }
        }

        public string KeyIssuedMail
        {
            get { return gsIssuedMail; }
        }

        public string ProductKeyStoredOn
        {
            get { return gsApplied; }
        }

        public string ProductKeyStatus
        {
            get { return gsLicStatus; }
            set { gsLicStatus = value; }
        }

        /// <summary>
        /// The derived flags combine IsLicensed, the cached type and the last error. Licensed with
        /// Full gives IsFullLicense; not licensed with TRIALEXPIRED gives IsTrialExpired; not
        /// licensed, type Free and another error gives IsFreeLicense. They read geLicenseType
        /// directly, so before the first LicenseType read they see None.
        /// </summary>
        public bool IsFullLicense
        {
            get { return (IsLicensed && geLicenseType == EnumLicenseType.Full); }
        }

        public bool IsTrialLicense
        {
            get { return (IsLicensed && geLicenseType == EnumLicenseType.Trial && LicenseLastError != Licensing.LicenseError.TRIALEXPIRED); }
        }

        public bool IsTrialExpired
        {
            get { return (!IsLicensed && LicenseLastError == Licensing.LicenseError.TRIALEXPIRED); }
        }

        public bool IsFreeLicense
        {
            get { return (!IsLicensed && geLicenseType != EnumLicenseType.Trial && LicenseLastError != Licensing.LicenseError.TRIALEXPIRED); }
        }


        #endregion


        #region Public Methods

        /// <summary>
        /// Forces a fresh verification by resetting the cached type to None and reading
        /// LicenseType. It then compares licensed flag, type, last error, product key, key status
        /// and stored-on value with the snapshot. Only when one differs does it run the post-update
        /// callback and refresh ribbon, toolbar and options UI; it always returns the new type.
        /// </summary>
        public EnumLicenseType UpdateLicenseInfo(bool fUpdateUI = true, bool fCheckRequest = true)
        {
            // reset saved license status...
            bool oldLicensed = IsLicensed;
            EnumLicenseType oldLicenseType = geLicenseType;
            Licensing.LicenseError oldLError = LicenseLastError;
            string oldPKey = StoredProductKey;
            string oldLStatus = this.ProductKeyStatus;
            string oldStored = this.ProductKeyStoredOn;

            geLicenseType = EnumLicenseType.None;
            // Reading the property performs Verify; the comparisons below read LicenseType again
            // but get the filled cache.
            EnumLicenseType licenseType = LicenseType;

            if (oldLicensed != IsLicensed || 
                oldLicenseType != LicenseType ||
                oldLError != LicenseLastError ||
                oldPKey != StoredProductKey ||
                oldLStatus != ProductKeyStatus ||
                !oldStored.Equals(ProductKeyStoredOn))
            {
                // force evaluate right after license update...
                try
                {
                    // The callback is skipped when the old type was None, so the first
                    // verification after creation, or after the type was set to None, does not
                    // trigger it; when it runs it receives false.
                    if (fCheckRequest && mUpdatedPostAction != null && oldLicenseType != EnumLicenseType.None)
                    {
                        mUpdatedPostAction(false);
                    }

                    // UI refresh failures, such as a server busy error, are caught and written to
                    // an exception log instead of reaching the caller.
                    if (fUpdateUI)
                    {
                        // try catch is because sometimes we get a Server Busy error here.  need to wrap this...
                        OutlookFactory.RibbonUpdateControls();
                        OutlookFactory.ToolbarUpdateControls();
                        OutlookFactory.AddinOptionsUpdate();
                    }
                }
                catch (Exception exRibbonUpdate)
                {
                    WriteExceptionLogFile(new Exception("Failed to update UI controls with UpdateLicenseInfo!", exRibbonUpdate));
                }
            }
            return LicenseType;
        }

        Action<bool> mUpdatedPostAction;
        public Action<bool> UpdatedPostAction
        {
            get
            {
                return mUpdatedPostAction;
            }
            set
            {
                mUpdatedPostAction = value;
            }
        }


        /// <summary>
        /// Writes each exception to its own file in an ErrorLogs subfolder of the profile folder.
        /// Before a profile folder is set it falls back to AddinWorkingFolder\Default, so errors
        /// during startup are still recorded. A null exception is ignored.
        /// </summary>
        public static void WriteExceptionLogFile(Exception ex)
        {
            if (ex == null)
            {
                return;
            }

            string exceptionsFolderPath = Path.Combine(
                string.IsNullOrEmpty(mSettingsFolderPath) ? Path.Combine(OutlookInfo.AddinWorkingFolder, "Default") : mSettingsFolderPath,
                "ErrorLogs");
            if (!Directory.Exists(exceptionsFolderPath))
            {
                Directory.CreateDirectory(exceptionsFolderPath);
            }

            string exceptionLogFilePath = string.Empty;
            // The name joins a millisecond timestamp with a three-digit counter starting at 000.
            // If that file exists, the counter moves to 001 and so on, so two exceptions in the
            // same millisecond get separate files. The timestamp is recomputed on each pass.
            int counter = 0;
            do
            {
                exceptionLogFilePath = Path.Combine(exceptionsFolderPath, "Ex" + DateTime.Now.ToString("yyMMdd-HH_mm_ss_fff-") + counter.ToString("D3") + ".log");
                ++counter;
            } while (File.Exists(exceptionLogFilePath));

            // The file records product version, OS version with bitness, then exception type,
            // message, inner exception and stack trace.
            StreamWriter writer = new StreamWriter(exceptionLogFilePath);
            writer.WriteLine("RalneLia version: " + ProductInfo.VersionNumber);
            writer.WriteLine("OS version: " + Environment.OSVersion.VersionString + (Environment.Is64BitOperatingSystem ? " x64" : " x86"));
            writer.WriteLine("");
            writer.WriteLine("");
            writer.WriteLine("Type: " + ex.GetType());
            writer.WriteLine("Message: \n" + ex.Message);
            writer.WriteLine("");
            writer.WriteLine("Inner exception: \n" + ex.InnerException);
            writer.WriteLine("");
            writer.WriteLine("Stack trace:\n" + ex.StackTrace);
            writer.Close();

        }

        #region Logging History

        /// <summary>
        /// Passes sessionCount straight to LogEvent.GetLatestSessions and returns its dictionary as
        /// it is.
        /// </summary>
        public Dictionary<long, List<LogEvent>> GetLogEvents(int sessionCount)
        {
            return LogEvent.GetLatestSessions(DBWrapper, sessionCount);
        }

        /// <summary>
        /// Register data for the session start. Only operation-specific information is provided in the summary description.
        /// </summary>
        /// <param name="action"></param>
        /// <returns></returns>
        public long NewLogSession(string action)
        {
            // Inserts a session row stamped with local time and returns its DbId, which callers
            // pass to AddLogEvent as sessionID.
            var logSession = new LogSession
            {
                Action = action,
                ActionTimestamp = DateTime.Now
            };

            logSession = DbObject.Add(dbWrapper, logSession);

            return logSession.DbId;
        }

        /// <summary>
        /// Normalises the message, then stores it as an event of the given session with the current
        /// local time.
        /// </summary>
        public void AddLogEvent(long sessionID, string message)
        {
            // Collapse repeated escaped and plain line breaks and repeated spaces
            // before the message is stored in the log.

            message = message.Replace(" &#x0d;&#x0a; &#x0d;&#x0a;", "&#x0d;&#x0a;");
            message = message.Replace("&#x0d;&#x0a; &#x0d;&#x0a;", "&#x0d;&#x0a;");
            message = message.Replace("&#x0d;&#x0a;&#x0d;&#x0a;", "&#x0d;&#x0a;");
            // Escaped CR LF pairs are collapsed first, then turned into Environment.NewLine, and
            // then doubled real line breaks are collapsed. For example, "A &#x0d;&#x0a;
            // &#x0d;&#x0a;B" becomes "A&#x0d;&#x0a;B" after the first replace and "A", a newline,
            // "B" here.
            message = message.Replace("&#x0d;&#x0a;", Environment.NewLine);
            message = message.Replace($" {Environment.NewLine} {Environment.NewLine}", Environment.NewLine);
            message = message.Replace($"{Environment.NewLine} {Environment.NewLine}", Environment.NewLine);
            message = message.Replace($"{Environment.NewLine}{Environment.NewLine}", Environment.NewLine);
            // Runs of three spaces become one, then pairs become one; four spaces, for example,
            // shrink to two after the first replace and to one after the second.
            message = message.Replace("   ", " ");
            message = message.Replace("  ", " ");

            LogEvent logEvent = new LogEvent
            {
                LogSessionId = sessionID,
                Message = message,
                Timestamp = DateTime.Now
            };

            DbObject.Add(dbWrapper, logEvent);
        }

        #endregion

        // appy user profile with no other considerations...
        void ValidateOnLoad()
        {
            // validate content...
            if ((int)SchedulePeriod < 0)
            {
                // Any negative SchedulePeriod loaded from the database is replaced with Daily;
                // zero and positive values stay as read.
                SchedulePeriod = EnumSchedulePeriod.Daily;
            }
        }

		/// <summary>
		/// Static, so a single lock guards license verification across all Settings objects,
		/// including one created after Reset while an older one is still in use.
		/// </summary>
		private static object gLicenseAccessLockObject = new object();

        #endregion
    }
}
