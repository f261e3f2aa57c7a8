/*
 * Keeps an application's settings and sync rules in a SQLite file and maps C# objects to its
 * tables by reflection. Construction first fixes the connection string and reads the stored schema
 * version. It then runs the pending entries of dbUpdateQueries, optionally imports an XML settings
 * file, and applies data fix-ups chosen by the version the file had before upgrading. Object
 * methods find the table through the SQLiteTable attribute and the columns through
 * SQLiteColumnName attributes, and they build SQL text with values inlined by
 * SQLiteDataTypesConverter. Every call opens and closes its own connection; ExecuteNonQuery and
 * ExecuteTransaction also hold a named mutex, while GetDataTable and ExecuteScalar do not.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using System.Xml.Serialization;
using DBWrapper.Interfaces;
using Shared.Core;
using Shared.Extensions;
using SqliteProcessing.DbObjects;
using RestoreSettings = SqliteProcessing.RestoreObjects.Settings;
using GmailAccount = SqliteProcessing.RestoreObjects.GmailAccount;
using CalendarSyncrelation = SqliteProcessing.RestoreObjects.CalendarSyncRelation;

namespace SqliteProcessing
{
    /// <summary>
    /// All state is the path and the connection string fixed in the constructor. Each method
    /// creates its own connection and nothing is cached between calls, so one instance can serve
    /// any number of calls in sequence.
    /// </summary>
    public class DBWrapper
    {
        #region Mutex

        /// <summary>
        /// The Global\ prefix places the name in the session-independent kernel namespace, so
        /// processes in different sessions share one mutex. ExecuteNonQuery and ExecuteTransaction
        /// both pass this name to RunSingletonAction, so their writes wait for each other across
        /// instances and processes.
        /// </summary>
        private const string lockWriteOperationMutexId = "Global\\O4G-SQLITE-{22E95FDB-05B8-42F7-97EF-7BEFA3F727D6}";

        #endregion

        #region DB vars

        // DB connection
        private string dbConnection;

        // DB path
        private string dbPath;

        #endregion

        #region DB version

        /// <summary>
        /// Entry i upgrades the schema from version i to i + 1, and Info.dbversion counts the
        /// entries already run. Entries must therefore only be appended: inserting, removing or
        /// reordering one would make existing files skip or repeat steps. Example: a file at
        /// version 94 runs entries 94, 95 and 96 and ends at 97. The unlabelled entry 9 inserts the
        /// Settings row that LoadObject later reads. SQLite's ALTER TABLE cannot change a column's
        /// type, so the later entries widen columns another way. They rename the table, create it
        /// anew, and copy the rows with their ids; the next entry drops the old copy.
        /// </summary>
        private List<string> dbUpdateQueries = new List<string>()
        {
            // schema init

            /*0*/         @"CREATE TABLE IF NOT EXISTS Info(id integer primary key autoincrement, dbversion INTEGER);",
            /*1*/         @"INSERT INTO Info(dbversion) values(0);",

            /*2*/       @"CREATE TABLE IF NOT EXISTS GoogleAccounts(id INTEGER primary key autoincrement, username VARCHAR(100) unique, refresh_token TEXT, is_lite_rules INTEGER, is_verified INTEGER);",
            /*3*/       @"CREATE TABLE IF NOT EXISTS OutlookContactFolders(id INTEGER primary key autoincrement, name VARCHAR(255), outlook_folder_id VARCHAR(255), outlook_folder_path VARCHAR(255));",
            /*4*/       @"CREATE TABLE IF NOT EXISTS GoogleOutlookContactRelations(id INTEGER primary key autoincrement, outlook_folder_id INTEGER, google_account_id INTEGER, is_enabled INTEGER, merge_direction INTEGER);",
            /*5*/       @"CREATE TABLE IF NOT EXISTS GoogleCalendars(id INTEGER primary key autoincrement, google_account_id INTEGER, name VARCHAR(255), google_calendar_id VARCHAR(255), is_readonly INTEGER, font_weight VARCHAR(50));",
            /*6*/       @"CREATE TABLE IF NOT EXISTS OutlookCalendars(id INTEGER primary key autoincrement, outlook_profile_name VARCHAR(255), name VARCHAR(255), outlook_calendar_id VARCHAR(255) unique, is_readonly INTEGER, font_weight VARCHAR(50));",
            /*7*/       @"CREATE TABLE IF NOT EXISTS GoogleOutlookCalendarRelations(id INTEGER primary key autoincrement, outlook_calendar_id INTEGER, google_calendar_id INTEGER, is_enabled INTEGER, merge_direction INTEGER);",
            /*8*/       @"CREATE TABLE IF NOT EXISTS Settings(
                id INTEGER primary key autoincrement, 
                application_type INTEGER, 
                source_type INTEGER, 
                conflict_type INTEGER, 
                is_real_time_update INTEGER, 
                is_sync_on_start INTEGER, 
                is_sync_on_schedule INTEGER, 
                filter_events_by_date INTEGER, 
                event_freshness_value INTEGER, 
                sync_pictures INTEGER, 
                sync_categories INTEGER, 
                sync_reminders INTEGER, 
                clean_categories INTEGER, 
                sync_calendars INTEGER, 
                show_enable_sync_contacts_message INTEGER, 
                sync_contacts INTEGER, 
                show_delete_appointments INTEGER, 
                delete_appointments_result INTEGER, 
                show_delete_contacts INTEGER, 
                delete_contacts_result INTEGER, 
                show_backup_dialog_before_start INTEGER, 
                filter_contacts_by_email INTEGER, 
                filter_contacts_by_phone INTEGER, 
                do_not_show_trial_messages INTEGER, 
                tool_bar_is_visible INTEGER, 
                latest_product_version VARCHAR(50), 
                latest_product_whats_new TEXT, 
                checked_product_version VARCHAR(50), 
                latest_product_update_date REAL, 
                latest_sync_date REAL, 
                show_tray_messages INTEGER, 
                show_google_account_manager INTEGER, 
                close_sync_application INTEGER, 
                check_for_updates INTEGER, 
                show_background_notifications INTEGER, 
                check_calendars_on_duplicates INTEGER, 
                check_contacts_on_duplicates INTEGER, 
                sync_field_as INTEGER, 
                scan_sharepoint_folders INTEGER, 
                scan_strange_subfolders INTEGER, 
                scan_sharepoint_subfolders INTEGER, 
                proxy_type INTEGER, 
                use_proxy_auth INTEGER, 
                proxy_address VARCHAR(50),
                schedule_period INTEGER,
                language_value INTEGER 
                );",

            @"INSERT INTO 
                Settings(
                    application_type, source_type, conflict_type, is_real_time_update, is_sync_on_start, is_sync_on_schedule, filter_events_by_date, event_freshness_value, sync_pictures, sync_categories, 
                    sync_reminders, clean_categories, sync_calendars, show_enable_sync_contacts_message, sync_contacts, show_delete_appointments, delete_appointments_result, show_delete_contacts, 
                    delete_contacts_result, show_backup_dialog_before_start, filter_contacts_by_email, filter_contacts_by_phone, do_not_show_trial_messages, tool_bar_is_visible, latest_product_version,
                    latest_product_whats_new, checked_product_version, latest_product_update_date, latest_sync_date, show_tray_messages, show_google_account_manager, close_sync_application,
                    check_for_updates, show_background_notifications, check_calendars_on_duplicates, check_contacts_on_duplicates, sync_field_as, scan_sharepoint_folders, scan_strange_subfolders,
                    scan_sharepoint_subfolders, proxy_type, use_proxy_auth, proxy_address, schedule_period, language_value)
                values(
                    0, 0, 1, 0, 0, 0, 1, 1, 0, 0,
                    1, 0, 0, 1, 1, 1, 0, 1,
                    0, 1, 1, 1, 0, 1, '0.0',
                    '', '0.0', 0, julianday('now'), 1, 1, 1,
                    1, 1, 1, 1, 0, 0, 1, 
                    0, 0, 0, '', 1, 0
                );",

            /*10*/          @"CREATE TABLE IF NOT EXISTS LogSessions(id integer primary key autoincrement, action_timestamp REAL, action VARCHAR(100));",
            /*11*/          @"CREATE TABLE IF NOT EXISTS LogEvents(id integer primary key autoincrement, log_session_id INTEGER, message TEXT, timestamp REAL);",
            /*12*/          @"ALTER TABLE Settings ADD COLUMN scan_subfolders_depth integer DEFAULT 7;",
            /*13*/          @"ALTER TABLE GoogleAccounts ADD COLUMN is_new INTEGER DEFAULT 0;",
            /*14*/          @"CREATE TABLE IF NOT EXISTS HashStorageInfo(id integer primary key autoincrement, key VARCHAR(255), source TEXT, type INTEGER);",
            /*15*/          @"CREATE TABLE IF NOT EXISTS HashStringRelations(id integer primary key autoincrement, storage_key INTEGER, item_id TEXT, value TEXT);",
            /*16*/          @"CREATE TABLE IF NOT EXISTS HashLongRelations(id integer primary key autoincrement, storage_key INTEGER, item_id TEXT, value INTEGER);",
            /*17*/          @"ALTER TABLE Settings ADD COLUMN skip_bad_birthdays INTEGER DEFAULT 0;",

            /*18*/          @"ALTER TABLE GoogleOutlookContactRelations ADD COLUMN is_picture_sync INTEGER DEFAULT 0;",
            /*19*/          @"ALTER TABLE GoogleOutlookContactRelations ADD COLUMN is_group_sync INTEGER DEFAULT 0;",
            /*20*/          @"ALTER TABLE GoogleOutlookContactRelations ADD COLUMN is_group_cleaning INTEGER DEFAULT 0;",
            /*21*/          @"ALTER TABLE GoogleOutlookContactRelations ADD COLUMN is_email_filter INTEGER DEFAULT 1;",
            /*22*/          @"ALTER TABLE GoogleOutlookContactRelations ADD COLUMN is_phone_filter INTEGER DEFAULT 1;",

            /*23*/          @"ALTER TABLE Settings ADD COLUMN proxy_port VARCHAR(10);",
            /*24*/          @"ALTER TABLE Settings ADD COLUMN user_name VARCHAR(128);",
            /*25*/          @"ALTER TABLE Settings ADD COLUMN user_password VARCHAR(512);",
            /*26*/          @"ALTER TABLE Settings ADD COLUMN delete_appointments_result_by_schedule INTEGER DEFAULT 0;",
            /*27*/          @"ALTER TABLE Settings ADD COLUMN delete_contacts_result_by_schedule INTEGER DEFAULT 0;",
            /*28*/          @"ALTER TABLE OutlookContactFolders ADD COLUMN is_read_only INTEGER DEFAULT 0;",
            /*29*/          @"ALTER TABLE OutlookContactFolders ADD COLUMN is_default INTEGER DEFAULT 0;",
            /*30*/          @"ALTER TABLE GoogleOutlookContactRelations ADD COLUMN bypass_phone_type INTEGER DEFAULT 0;",
            /*31*/          @"ALTER TABLE Settings ADD COLUMN scan_public_folders INTEGER DEFAULT 0;",
            /*32*/          @"ALTER TABLE GoogleOutlookContactRelations ADD COLUMN is_initial_backup_performed INTEGER DEFAULT 0;",
            /*33*/          @"ALTER TABLE GoogleOutlookCalendarRelations ADD COLUMN is_initial_backup_performed INTEGER DEFAULT 0;",
            /*34*/          @"ALTER TABLE GoogleOutlookContactRelations ADD COLUMN conflict_resolve_type INTEGER DEFAULT 2;",
            /*35*/          @"UPDATE Settings SET sync_reminders=1;",
            /*36*/          @"ALTER TABLE Settings ADD COLUMN tool_bar_position INTEGER DEFAULT 1;",
            /*37*/          @"ALTER TABLE Settings ADD COLUMN tool_bar_row_index INTEGER DEFAULT -1;",
            /*38*/          @"ALTER TABLE Settings ADD COLUMN tool_bar_top INTEGER DEFAULT 0;",
            /*39*/          @"ALTER TABLE Settings ADD COLUMN tool_bar_left INTEGER DEFAULT 0;",
            /*40*/          @"ALTER TABLE GoogleOutlookContactRelations ADD COLUMN sync_only_google_my_contacts INTEGER DEFAULT 1;",
            /*41*/          @"ALTER TABLE Settings ADD COLUMN sync_tasks INTEGER DEFAULT 0;",
            /*42*/          @"ALTER TABLE Settings ADD COLUMN show_enable_sync_tasks_message INTEGER DEFAULT 1;",

            /*43*/          @"CREATE TABLE IF NOT EXISTS OutlookTasksFolders(id INTEGER primary key autoincrement, name VARCHAR(255), outlook_folder_id VARCHAR(255), outlook_folder_path VARCHAR(255), is_read_only INTEGER DEFAULT 0);",
            /*44*/          @"CREATE TABLE IF NOT EXISTS GoogleTasksLists(id INTEGER primary key autoincrement, google_account_id INTEGER, name VARCHAR(255), google_tasks_list_id VARCHAR(255), is_readonly INTEGER, font_weight VARCHAR(50));",
            /*45*/          @"CREATE TABLE IF NOT EXISTS GoogleOutlookTasksRelations(id INTEGER primary key autoincrement, outlook_tasks_folder_id INTEGER, google_tasks_list_id INTEGER, is_enabled INTEGER, merge_direction INTEGER, is_initial_backup_performed INTEGER);",

            /*46*/          @"ALTER TABLE Settings ADD COLUMN show_delete_tasks INTEGER DEFAULT 1;",
            /*47*/          @"ALTER TABLE Settings ADD COLUMN delete_tasks_result INTEGER DEFAULT 0;",
            /*48*/          @"ALTER TABLE Settings ADD COLUMN check_tasks_on_duplicates INTEGER DEFAULT 1;",
            /*49*/          @"ALTER TABLE Settings ADD COLUMN filter_tasks_by_date INTEGER DEFAULT 1;",
            /*50*/          @"ALTER TABLE Settings ADD COLUMN task_freshness_value INTEGER DEFAULT 1;",
            /*51*/          @"ALTER TABLE Settings ADD COLUMN use_mapi INTEGER DEFAULT 1;",

            /*52*/          @"CREATE TABLE IF NOT EXISTS GoogleGroups(id INTEGER primary key autoincrement, google_account_id INTEGER, name VARCHAR(255), google_id VARCHAR(255), system_group VARCHAR(255), is_root INTEGER, is_readonly INTEGER, font_weight VARCHAR(50));",
            /*53*/          @"ALTER TABLE GoogleOutlookContactRelations ADD COLUMN google_group_id INTEGER;",
            /*54*/          @"ALTER TABLE GoogleOutlookContactRelations ADD COLUMN delete_google_contact_when_removing_from_group INTEGER DEFAULT 0;",
            /*55*/          @"ALTER TABLE GoogleOutlookContactRelations ADD COLUMN left_item_display_name VARCHAR(255);",
            /*56*/          @"ALTER TABLE GoogleOutlookContactRelations ADD COLUMN right_item_display_name VARCHAR(255);",
            /*57*/          @"ALTER TABLE GoogleOutlookCalendarRelations ADD COLUMN google_account_id INTEGER DEFAULT -1;",
            /*58*/          @"ALTER TABLE GoogleOutlookCalendarRelations ADD COLUMN left_item_display_name VARCHAR(255);",
            /*59*/          @"ALTER TABLE GoogleOutlookCalendarRelations ADD COLUMN right_item_display_name VARCHAR(255);",
            /*60*/          @"ALTER TABLE GoogleOutlookTasksRelations ADD COLUMN google_account_id INTEGER DEFAULT -1;",
            /*61*/          @"ALTER TABLE GoogleOutlookTasksRelations ADD COLUMN left_item_display_name VARCHAR(255);",
            /*62*/          @"ALTER TABLE GoogleOutlookTasksRelations ADD COLUMN right_item_display_name VARCHAR(255);",

            /*63*/          @"ALTER TABLE Settings ADD COLUMN show_outlookinitialize_retry INTEGER DEFAULT 1;",
            /*64*/          @"ALTER TABLE Settings ADD COLUMN exclude_notresponded_meetings INTEGER DEFAULT 1;",

            /*65*/          @"ALTER TABLE GoogleOutlookContactRelations ADD COLUMN is_birthday_anniversary_sync INTEGER DEFAULT 1;",
            /*66*/          @"ALTER TABLE GoogleOutlookContactRelations ADD COLUMN prevsync_is_birthday_anniversary INTEGER DEFAULT 1;",

            //67 
            /*67*/          @"
                PRAGMA foreign_keys=off;

                BEGIN TRANSACTION;

                ALTER TABLE GoogleGroups RENAME TO _GoogleGroups_old;

                CREATE TABLE GoogleGroups
                (id INTEGER primary key autoincrement,
                 google_account_id INTEGER,
                 name VARCHAR(1000),
                 google_id VARCHAR(255),
                 system_group VARCHAR(255),
                 is_root INTEGER,
                 is_readonly INTEGER,
                 font_weight VARCHAR(50));

                INSERT INTO GoogleGroups (id, google_account_id, name, google_id, system_group, is_root, is_readonly, font_weight)
                  SELECT id, google_account_id, name, google_id, system_group, is_root, is_readonly, font_weight
                  FROM _GoogleGroups_old;

                COMMIT;

                PRAGMA foreign_keys=on;
             ",
            /*68*/ "DROP TABLE IF EXISTS _GoogleGroups_old",

            //69
            @"
                PRAGMA foreign_keys=off;

                BEGIN TRANSACTION;

                ALTER TABLE GoogleGroups RENAME TO _GoogleGroups_old;

                CREATE TABLE GoogleGroups
                (id INTEGER primary key autoincrement,
                 google_account_id INTEGER,
                 name VARCHAR(1024),
                 google_id VARCHAR(255),
                 system_group VARCHAR(255),
                 is_root INTEGER,
                 is_readonly INTEGER,
                 font_weight VARCHAR(50));

                INSERT INTO GoogleGroups (id, google_account_id, name, google_id, system_group, is_root, is_readonly, font_weight)
                  SELECT id, google_account_id, name, google_id, system_group, is_root, is_readonly, font_weight
                  FROM _GoogleGroups_old;

                COMMIT;

                PRAGMA foreign_keys=on;
             ",
            /*70*/ "DROP TABLE IF EXISTS _GoogleGroups_old",

            //71
            @"
                PRAGMA foreign_keys=off;
                BEGIN TRANSACTION;
                ALTER TABLE GoogleOutlookContactRelations RENAME TO _GoogleOutlookContactRelations_old;
                CREATE TABLE GoogleOutlookContactRelations(
                    id INTEGER primary key autoincrement,
                    outlook_folder_id INTEGER,
                    google_account_id INTEGER,
                    is_enabled INTEGER,
                    merge_direction INTEGER,
                    is_picture_sync INTEGER DEFAULT 0,
                    is_group_sync INTEGER DEFAULT 0,
                    is_group_cleaning INTEGER DEFAULT 0,
                    is_email_filter INTEGER DEFAULT 1,
                    is_phone_filter INTEGER DEFAULT 1,
                    bypass_phone_type INTEGER DEFAULT 0,
                    is_initial_backup_performed INTEGER DEFAULT 0,
                    conflict_resolve_type INTEGER DEFAULT 2,
                    sync_only_google_my_contacts INTEGER DEFAULT 1,
                    google_group_id INTEGER,
                    delete_google_contact_when_removing_from_group INTEGER DEFAULT 0,
                    left_item_display_name VARCHAR(1024),
                    right_item_display_name VARCHAR(255),
                    is_birthday_anniversary_sync INTEGER DEFAULT 1,
                    prevsync_is_birthday_anniversary INTEGER DEFAULT 1);

                INSERT INTO GoogleOutlookContactRelations (
                    id,
                    outlook_folder_id,
                    google_account_id,
                    is_enabled,
                    merge_direction,
                    is_picture_sync,
                    is_group_sync,
                    is_group_cleaning,
                    is_email_filter,
                    is_phone_filter,
                    bypass_phone_type,
                    is_initial_backup_performed,
                    conflict_resolve_type,
                    sync_only_google_my_contacts,
                    google_group_id,
                    delete_google_contact_when_removing_from_group,
                    left_item_display_name,
                    right_item_display_name,
                    is_birthday_anniversary_sync,
                    prevsync_is_birthday_anniversary)
                  SELECT 
                    id,
                    outlook_folder_id,
                    google_account_id,
                    is_enabled,
                    merge_direction,
                    is_picture_sync,
                    is_group_sync,
                    is_group_cleaning,
                    is_email_filter,
                    is_phone_filter,
                    bypass_phone_type,
                    is_initial_backup_performed,
                    conflict_resolve_type,
                    sync_only_google_my_contacts,
                    google_group_id,
                    delete_google_contact_when_removing_from_group,
                    left_item_display_name,
                    right_item_display_name,
                    is_birthday_anniversary_sync,
                    prevsync_is_birthday_anniversary
                  FROM _GoogleOutlookContactRelations_old;

                COMMIT;
                PRAGMA foreign_keys=on;
            ",

            // 72
            "DROP TABLE IF EXISTS _GoogleOutlookContactRelations_old",

            /*73*/         @"
                PRAGMA foreign_keys=off;
                BEGIN TRANSACTION;
                ALTER TABLE GoogleTasksLists RENAME TO _GoogleTasksLists_old;
                CREATE TABLE GoogleTasksLists(
                    id INTEGER primary key autoincrement,
                    google_account_id INTEGER,
                    name VARCHAR(1024),
                    google_tasks_list_id VARCHAR(255),
                    is_readonly INTEGER,
                    font_weight VARCHAR(50));
                INSERT INTO GoogleTasksLists (
                    id,
                    google_account_id,
                    name,
                    google_tasks_list_id,
                    is_readonly,
                    font_weight)
                  SELECT 
                    id,
                    google_account_id,
                    name,
                    google_tasks_list_id,
                    is_readonly,
                    font_weight
                  FROM _GoogleTasksLists_old;

                COMMIT;
                PRAGMA foreign_keys=on;
            ",

            /*74*/ "DROP TABLE IF EXISTS _GoogleTasksLists_old",

            @"
                PRAGMA foreign_keys=off;
                BEGIN TRANSACTION;
                ALTER TABLE GoogleOutlookTasksRelations RENAME TO _GoogleOutlookTasksRelations_old;
                CREATE TABLE GoogleOutlookTasksRelations(
                    id INTEGER primary key autoincrement,
                    outlook_tasks_folder_id INTEGER,
                    google_tasks_list_id INTEGER,
                    is_enabled INTEGER,
                    merge_direction INTEGER,
                    is_initial_backup_performed INTEGER,
                    google_account_id INTEGER DEFAULT -1,
                    left_item_display_name VARCHAR(1024),
                    right_item_display_name VARCHAR(255));
                INSERT INTO GoogleOutlookTasksRelations (
                    id,
                    outlook_tasks_folder_id,
                    google_tasks_list_id,
                    is_enabled,
                    merge_direction,
                    is_initial_backup_performed,
                    google_account_id,
                    left_item_display_name,
                    right_item_display_name)
                  SELECT 
                    id,
                    outlook_tasks_folder_id,
                    google_tasks_list_id,
                    is_enabled,
                    merge_direction,
                    is_initial_backup_performed,
                    google_account_id,
                    left_item_display_name,
                    right_item_display_name
                  FROM _GoogleOutlookTasksRelations_old;

                COMMIT;
                PRAGMA foreign_keys=on;
            ",

            /*76*/ "DROP TABLE IF EXISTS _GoogleOutlookTasksRelations_old",

            @"
                PRAGMA foreign_keys=off;
                BEGIN TRANSACTION;
                ALTER TABLE GoogleCalendars RENAME TO _GoogleCalendars_old;

                CREATE TABLE GoogleCalendars (id INTEGER primary key autoincrement, google_account_id INTEGER, 
                    name TEXT, google_calendar_id TEXT, 
                    is_readonly INTEGER, font_weight VARCHAR(50));

                INSERT INTO GoogleCalendars (id, google_account_id, name, google_calendar_id, is_readonly, font_weight)
                  SELECT id, google_account_id, name, google_calendar_id, is_readonly, font_weight
                  FROM _GoogleCalendars_old;

                COMMIT;
                PRAGMA foreign_keys=on;
            ",
            /*78*/ "DROP TABLE IF EXISTS _GoogleCalendars_old",

            @"
                PRAGMA foreign_keys=off;
                BEGIN TRANSACTION;
                ALTER TABLE GoogleGroups RENAME TO _GoogleGroups_old;

                CREATE TABLE GoogleGroups (id INTEGER primary key autoincrement, google_account_id INTEGER, 
                    name TEXT, google_id TEXT, system_group TEXT, 
                    is_root INTEGER, is_readonly INTEGER, font_weight VARCHAR(50));

                INSERT INTO GoogleGroups (id, google_account_id, name, google_id, system_group, is_root, is_readonly, font_weight)
                  SELECT id, google_account_id, name, google_id, system_group, is_root, is_readonly, font_weight
                  FROM _GoogleGroups_old;

                COMMIT;
                PRAGMA foreign_keys=on;
             ",
            /*80*/ "DROP TABLE IF EXISTS _GoogleGroups_old",

            @"
                PRAGMA foreign_keys=off;
                BEGIN TRANSACTION;
                ALTER TABLE GoogleOutlookCalendarRelations RENAME TO _GoogleOutlookCalendarRelations_old;

                CREATE TABLE GoogleOutlookCalendarRelations (id INTEGER primary key autoincrement, outlook_calendar_id INTEGER, google_calendar_id INTEGER, is_enabled INTEGER, merge_direction INTEGER, is_initial_backup_performed INTEGER DEFAULT 0, google_account_id INTEGER DEFAULT -1, 
                    left_item_display_name TEXT, right_item_display_name TEXT);

                INSERT INTO GoogleOutlookCalendarRelations (id, outlook_calendar_id, google_calendar_id, is_enabled, merge_direction, is_initial_backup_performed, google_account_id, left_item_display_name, right_item_display_name)
                  SELECT id, outlook_calendar_id, google_calendar_id, is_enabled, merge_direction, is_initial_backup_performed, google_account_id, left_item_display_name, right_item_display_name
                  FROM _GoogleOutlookCalendarRelations_old;

                COMMIT;
                PRAGMA foreign_keys=on;
             ",
            /*82*/ "DROP TABLE IF EXISTS _GoogleOutlookCalendarRelations_old",

            //83

            @"
                PRAGMA foreign_keys=off;
                BEGIN TRANSACTION;
                ALTER TABLE GoogleOutlookContactRelations RENAME TO _GoogleOutlookContactRelations_old;

                CREATE TABLE GoogleOutlookContactRelations (id INTEGER primary key autoincrement, outlook_folder_id INTEGER, google_account_id INTEGER, is_enabled INTEGER, merge_direction INTEGER, is_picture_sync INTEGER DEFAULT 0,
                    is_group_sync INTEGER DEFAULT 0, is_group_cleaning INTEGER DEFAULT 0, is_email_filter INTEGER DEFAULT 1, is_phone_filter INTEGER DEFAULT 1, bypass_phone_type INTEGER DEFAULT 0, is_initial_backup_performed INTEGER DEFAULT 0,
                    conflict_resolve_type INTEGER DEFAULT 2, sync_only_google_my_contacts INTEGER DEFAULT 1, google_group_id INTEGER, delete_google_contact_when_removing_from_group INTEGER DEFAULT 0,
                    left_item_display_name TEXT, right_item_display_name TEXT,
                    is_birthday_anniversary_sync INTEGER DEFAULT 1, prevsync_is_birthday_anniversary INTEGER DEFAULT 1);

                INSERT INTO GoogleOutlookContactRelations (id, outlook_folder_id, google_account_id, is_enabled, merge_direction, is_picture_sync, is_group_sync, is_group_cleaning, is_email_filter, is_phone_filter, bypass_phone_type, is_initial_backup_performed, conflict_resolve_type, sync_only_google_my_contacts, google_group_id, delete_google_contact_when_removing_from_group, left_item_display_name, right_item_display_name, is_birthday_anniversary_sync, prevsync_is_birthday_anniversary)
                  SELECT id, outlook_folder_id, google_account_id, is_enabled, merge_direction, is_picture_sync, is_group_sync, is_group_cleaning, is_email_filter, is_phone_filter, bypass_phone_type, is_initial_backup_performed, conflict_resolve_type, sync_only_google_my_contacts, google_group_id, delete_google_contact_when_removing_from_group, left_item_display_name, right_item_display_name, is_birthday_anniversary_sync, prevsync_is_birthday_anniversary
                  FROM _GoogleOutlookContactRelations_old;

                COMMIT;
                PRAGMA foreign_keys=on;
             ",
            /*84*/ "DROP TABLE IF EXISTS _GoogleOutlookContactRelations_old",

            @"
                PRAGMA foreign_keys=off;
                BEGIN TRANSACTION;
                ALTER TABLE GoogleOutlookTasksRelations RENAME TO _GoogleOutlookTasksRelations_old;

                CREATE TABLE GoogleOutlookTasksRelations (id INTEGER primary key autoincrement, outlook_tasks_folder_id INTEGER, google_tasks_list_id INTEGER, is_enabled INTEGER, merge_direction INTEGER, is_initial_backup_performed INTEGER, google_account_id INTEGER DEFAULT -1,
                    left_item_display_name TEXT, right_item_display_name TEXT);
                INSERT INTO GoogleOutlookTasksRelations (id, outlook_tasks_folder_id, google_tasks_list_id, is_enabled, merge_direction, is_initial_backup_performed, google_account_id, left_item_display_name, right_item_display_name)
                  SELECT id, outlook_tasks_folder_id, google_tasks_list_id, is_enabled, merge_direction, is_initial_backup_performed, google_account_id, left_item_display_name, right_item_display_name
                  FROM _GoogleOutlookTasksRelations_old;

                COMMIT;
                PRAGMA foreign_keys=on;
             ",
            /*86*/ "DROP TABLE IF EXISTS _GoogleOutlookTasksRelations_old",

            @"
                PRAGMA foreign_keys=off;
                BEGIN TRANSACTION;
                ALTER TABLE GoogleTasksLists RENAME TO _GoogleTasksLists_old;

                CREATE TABLE GoogleTasksLists (id INTEGER primary key autoincrement, google_account_id INTEGER,
                    name TEXT, google_tasks_list_id TEXT,
                    is_readonly INTEGER, font_weight VARCHAR(50));
                INSERT INTO GoogleTasksLists (id, google_account_id, name, google_tasks_list_id, is_readonly, font_weight)
                  SELECT id, google_account_id, name, google_tasks_list_id, is_readonly, font_weight
                  FROM _GoogleTasksLists_old;

                COMMIT;
                PRAGMA foreign_keys=on;
             ",
            /*88*/ "DROP TABLE IF EXISTS _GoogleTasksLists_old",

            @"
                PRAGMA foreign_keys=off;
                BEGIN TRANSACTION;
                ALTER TABLE OutlookCalendars RENAME TO _OutlookCalendars_old;

                CREATE TABLE OutlookCalendars (id INTEGER primary key autoincrement, 
                    outlook_profile_name TEXT, name TEXT, outlook_calendar_id TEXT unique, 
                    is_readonly INTEGER, font_weight VARCHAR(50));
                INSERT INTO OutlookCalendars (id, outlook_profile_name, name, outlook_calendar_id, is_readonly, font_weight)
                  SELECT id, outlook_profile_name, name, outlook_calendar_id, is_readonly, font_weight
                  FROM _OutlookCalendars_old;

                COMMIT;
                PRAGMA foreign_keys=on;
             ",
            /*90*/ "DROP TABLE IF EXISTS _OutlookCalendars_old",

            @"
                PRAGMA foreign_keys=off;
                BEGIN TRANSACTION;
                ALTER TABLE OutlookContactFolders RENAME TO _OutlookContactFolders_old;

                CREATE TABLE OutlookContactFolders (id INTEGER primary key autoincrement, 
                    name TEXT, outlook_folder_id TEXT, outlook_folder_path TEXT, 
                    is_read_only INTEGER DEFAULT 0, is_default INTEGER DEFAULT 0);
                INSERT INTO OutlookContactFolders (id, name, outlook_folder_id, outlook_folder_path, is_read_only, is_default)
                  SELECT id, name, outlook_folder_id, outlook_folder_path, is_read_only, is_default
                  FROM _OutlookContactFolders_old;

                COMMIT;
                PRAGMA foreign_keys=on;
             ",
            /*92*/ "DROP TABLE IF EXISTS _OutlookContactFolders_old",

            @"
                PRAGMA foreign_keys=off;
                BEGIN TRANSACTION;
                ALTER TABLE OutlookTasksFolders RENAME TO _OutlookTasksFolders_old;

                CREATE TABLE OutlookTasksFolders (id INTEGER primary key autoincrement, 
                    name TEXT, outlook_folder_id TEXT, outlook_folder_path TEXT, 
                    is_read_only INTEGER DEFAULT 0);
                INSERT INTO OutlookTasksFolders (id, name, outlook_folder_id, outlook_folder_path, is_read_only)
                  SELECT id, name, outlook_folder_id, outlook_folder_path, is_read_only
                  FROM _OutlookTasksFolders_old;

                COMMIT;
                PRAGMA foreign_keys=on;
             ",
            /*94*/ "DROP TABLE IF EXISTS _OutlookTasksFolders_old",


            /*95*/ @"ALTER TABLE GoogleOutlookContactRelations ADD COLUMN is_starred_group_first_sync INTEGER DEFAULT 1;",
            /*96*/ @"ALTER TABLE Settings ADD COLUMN use_rdo INTEGER DEFAULT 1;",

        };

        #endregion

        #region DBWrapper initializer

        /// <summary>
        /// Opening the file, reading its version and running migrations all happen here. A failure
        /// in any of them throws out of the constructor with the SQLite error as the inner
        /// exception. The XML import, by contrast, only logs its errors.
        /// </summary>
        public DBWrapper(string inputFile, bool restoreFromXML = false, string settingsFilePath = null)
        {
            // A path that starts with two backslashes gets two more in front:
            // \\server\share\app.db becomes \\\\server\share\app.db in the Data Source value. Any
            // other path passes through unchanged.
            this.dbPath = inputFile.StartsWith(@"\\")
                ? @"\\" + inputFile
                : inputFile;

            this.dbConnection = string.Format("Data Source={0}", this.dbPath);

            // This is read before UpgradeDB so that the checks below see the version the file had
            // when it was opened. Zero means the Info table was missing, as it is for a newly
            // created file. The fix-ups guarded by currentDbVersion > 0 therefore skip new files,
            // whose rows come straight from the current schema and its column defaults.
            int currentDbVersion = GetDBCurrentVersion();

            // update to latest version
            UpgradeDB();

            // The import runs after UpgradeDB so every table it writes to already exists. It runs
            // before the fix-ups, so a new file (version 0) restores picture hashes only after its
            // accounts and folders have been imported, and those hashes can match them.
            if (restoreFromXML && !string.IsNullOrEmpty(settingsFilePath))
            {
                RestoreFromXml(settingsFilePath);
            }

            // This check has no lower bound, so version 0 also qualifies. A new file, with or
            // without imported settings, picks up any .dat hash files already present in the
            // settings folder. Example: a file opened at version 12 gets hash rows; one opened at
            // 15 or later does not.
            if (currentDbVersion < 15 /*hash relations*/)
            {
                RestorePictureHashes();
            }

            // A file below 19 had not yet run entry 18, which adds is_picture_sync. Entries 18 to
            // 22 add the per-rule flags with fixed defaults, so RestoreContactSyncRuleSettings
            // replaces those defaults with the matching global Settings values.
            if ((currentDbVersion > 0 && currentDbVersion < 19) /*contact sync rule*/)
            {
                RestoreContactSyncRuleSettings();
            }
            // Entry 40 adds sync_only_google_my_contacts with default 1. For files that predate
            // it, InitializeContactSyncFilter clears the flag on rules whose relation file already
            // exists on disk.
            if ((currentDbVersion > 0 && currentDbVersion < 41) /*contact sync filter*/)
            {
                InitializeContactSyncFilter();
            }
            // Entries 55 and 56 add the display-name columns to contact rules. A file below 57
            // therefore has them filled from each rule's loaded folder and account.
            if ((currentDbVersion > 0 && currentDbVersion < 57) /*contact rule display names*/)
            {
                UpdateContactsRulesDisplayNames();
            }
            if ((currentDbVersion > 0 && currentDbVersion < 60) /*calendar/tasks rule display names*/)
            {
                // Calendar and task relations got their google_account_id and display name columns
                // at versions 58-60 and 61-63, so each is refilled below its own threshold.
                UpdateCalendarRulesDisplayNames();
            }
            if ((currentDbVersion > 0 && currentDbVersion < 63) /*tasks rule display names*/)
            {
                UpdateTaskRulesDisplayNames();
            }
        }

        /// <summary>
        /// Does nothing when the imported account has no folder. Otherwise the folder row is
        /// inserted first, because the relation stores the folder's new DbId. The merge direction
        /// is the Settings source type shifted by one: SourceType value 0 becomes
        /// CalendarSyncSource value 1. The picture, group and filter flags come from the imported
        /// settings, while BypassPhoneType and SyncOnlyGoogleMyContacts are written as false.
        /// </summary>
        private void RestoreContactsSync(GmailAccount account, GoogleAccount googleAccount, Settings settings, RestoreSettings oldSettings)
        {
            if (account.Folder != null)
            {
                var outlookFolder = DbObject.Add(this, new OutlookContactFolder()
                {
                    Name = account.Folder.FolderName,
                    OutlookFolderPath = account.Folder.FolderPath,
                    OutlookFolderId = account.Folder.FolderId,
                    IsReadOnly = account.Folder.IsReadOnly
                });

                DbObject.Add(this, new GoogleOutlookContactRelation()
                {
                    IsEnabled = account.IsEnabled,
                    MergeDirection = (Shared.Constants.CalendarSyncSource)((int)settings.SourceType + 1),
                    ConflictResolutionType = settings.ConflictType,
                    OutlookFolderId = outlookFolder.DbId,
                    GoogleAccountId = googleAccount.DbId,
                    IsPictureSync = oldSettings.SyncPictures,
                    IsGroupSync = oldSettings.SyncCategories,
                    IsGroupCleaning = oldSettings.CleanCategories,
                    IsEmailFilter = oldSettings.FilterContactsByEmail,
                    IsPhoneFilter = oldSettings.FilterContactsByPhone,
                    BypassPhoneType = false,
                    SyncOnlyGoogleMyContacts = false
                });
            }
        }

        /// <summary>
        /// Registers every calendar listed on the account first. It then builds one relation for
        /// each CalendarRelations entry whose two ends are both present, resolving each end again
        /// through GetOrCreate. A relation is skipped when either end is missing from the import or
        /// GetOrCreate returns null. Only the two calendar ids, IsEnabled and MergeDirection are
        /// set on the new relation row.
        /// </summary>
        private void RestoreCalendarsSync(GmailAccount account, GoogleAccount googleAccount, Settings settings)
        {
            // google calendars
            if (account.GoogleCalendars != null) account.GoogleCalendars.ForEach(x => { SqliteProcessing.DbObjects.GoogleCalendar.GetOrCreate(this, x, googleAccount); });

            if (account.CalendarRelations != null)
            {
                foreach (var calendarRelation in account.CalendarRelations)
                {
                    if (calendarRelation.GoogleCalendar != null && calendarRelation.OutlookCalendar != null)
                    {
                        var googleCalendar = SqliteProcessing.DbObjects.GoogleCalendar.GetOrCreate(this, calendarRelation.GoogleCalendar, googleAccount);
                        var outlookCalendar = SqliteProcessing.DbObjects.OutlookCalendar.GetOrCreate(this, calendarRelation.OutlookCalendar);
                        if (googleCalendar != null && outlookCalendar != null)
                        {
                            // create calendars relation
                            DbObject.Add(this, new GoogleOutlookCalendarRelation()
                            {
                                GoogleCalendarId = googleCalendar.DbId,
                                IsEnabled = calendarRelation.IsEnabled,
                                MergeDirection = calendarRelation.MergeDirection,
                                OutlookCalendarId = outlookCalendar.DbId
                            });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Imports a serialized RestoreSettings file into this database and returns true only when
        /// every step finished. The newest Settings row is loaded first, so CopyPropertiesFrom
        /// overlays the imported values on a fully loaded object. For each imported account a
        /// GoogleAccount row is inserted, followed by its contact and calendar rules. Any
        /// exception, such as a missing file or malformed XML, is logged to the XML file's folder
        /// and yields false. Rows inserted before the failure stay, because the steps do not share
        /// a transaction.
        /// </summary>
        public bool RestoreFromXml(string filePath)
        {
            var result = false;
            try
            {
                var serializer = new XmlSerializer(typeof(RestoreSettings));

                using (TextReader reader = new StreamReader(filePath))
                {
                    var oldSettings = (RestoreSettings)serializer.Deserialize(reader);

                    var settings = new Settings()
                    {
                        DBWrapper = this
                    };

                    // load objects
                    LoadObject(settings);

                    settings.CopyPropertiesFrom(oldSettings);

                    // A null GmailCredentials list is treated as empty, so the settings are still
                    // copied and the result is true.
                    foreach (var account in oldSettings.GmailCredentials ?? new List<GmailAccount>())
                    {
                        // create account
                        SqliteProcessing.DbObjects.GoogleAccount googleAccount = CreateFromObject<GoogleAccount>(account);

                        RestoreContactsSync(account, googleAccount, settings, oldSettings);
                        RestoreCalendarsSync(account, googleAccount, settings);
                    }

                    result = true;
                }
            }
            catch (Exception ex)
            {
                SharedUtility.WriteExceptionLogFile(Path.GetDirectoryName(filePath), ex, null);
                result = false;
            }

            return result;
        }


        /// <summary>
        /// Scans dataFolder under the settings folder for .dat files and restores only those whose
        /// name, without extension, is a key of allowedStorages. Each file holds a serialized
        /// Dictionary&lt;string, TValue&gt; mapping item id to value. Its entries become relation
        /// rows built by generateRelation, each pointing at a HashStorageInfo row named dataFolder
        /// plus the storage name. A missing folder does nothing.
        /// </summary>
        private void RestoreHashData<TRelation, TValue>(Dictionary<string, string> allowedStorages, string settingsPath, string dataFolder, Func<HashStorageInfo, KeyValuePair<string, TValue>, TRelation> generateRelation)
        {
            // restore pictures
            var picturesFolder = Path.Combine(settingsPath, dataFolder);
            if (Directory.Exists(picturesFolder))
                foreach (var pictureFile in Directory.GetFiles(picturesFolder, "*.dat"))
                {
                    var hash = Path.GetFileNameWithoutExtension(pictureFile);
                    if (allowedStorages.ContainsKey(hash))
                    {
                        // The dictionary starts empty and is replaced only when the
                        // deserialization callback runs. A file that fails to load therefore gives
                        // no relation rows, because BulkInsertObjects skips an empty sequence, but
                        // the storage row below is still looked up or inserted.
                        Dictionary<string, TValue> pictureHashes = new Dictionary<string, TValue>();
                        BinarySerializableObject pictureHashesObj = new BinarySerializableObject(pictureFile)
                        {
                            SetObjectAfterDeserialization = (obj) =>
                            {
                                pictureHashes = (Dictionary<string, TValue>)obj;
                            }
                        };

                        pictureHashesObj.LoadFromFile(ex =>
                        {
                            SharedUtility.WriteExceptionLogFile(settingsPath, ex, null);
                        });

                        // create storage

                        var pictureStorageKey = dataFolder + allowedStorages[hash];
                        // Example: dataFolder "Pictures" with storage name "user1" followed by the
                        // ContactType.GoogleFile text gives the plain key "Pictures" + "user1" +
                        // that text. GetOrInsertByKey receives both the SHA hash of that key and
                        // the key itself.
                        var pictureStorage = HashStorageInfo.GetOrInsertByKey(this, SharedUtility.CreateSHAHash(pictureStorageKey), pictureStorageKey);

                        // The Select is lazy. BulkInsertObjects enumerates it several times
                        // (Count, First, then the query list), and each pass calls
                        // generateRelation again and builds fresh objects.
                        var pictures = pictureHashes.Select(p => generateRelation(pictureStorage, p));

                        BulkInsertObjects(pictures);
                    }
                }
        }


        /// <summary>
        /// Returns true when dbPath is empty or when nothing failed; any exception is logged next
        /// to the database and gives false. The two passes match differently named files. Pictures
        /// files are named by the hash of the full suffixed string, and PictureUpdates files by the
        /// hash of the bare name. Both passes name their storage with the suffixed form.
        /// </summary>
        public bool RestorePictureHashes()
        {
            var result = true;

            if (!string.IsNullOrEmpty(this.dbPath))
            {
                var settingsPath = Path.GetDirectoryName(this.dbPath);
                try
                {
                    // Keys are file-name hashes and values the storage names. User names come from
                    // a column declared unique. Two folders sharing an OutlookFolderId would make
                    // ToDictionary throw, and the catch below would turn the whole restore into a
                    // false result.
                    var contactAllowedStorages = GetObjects<GoogleAccount>().Select(x => x.UserName + Shared.Constants.ContactType.GoogleFile.ToString())
                        .ToDictionary(x => SharedUtility.CreateSHAHash(x), x => x);

                    // Union drops pairs that match in both key and value, and the final
                    // ToDictionary turns the merged sequence back into a dictionary keyed by
                    // file-name hash.
                    contactAllowedStorages = contactAllowedStorages.Union(GetObjects<OutlookContactFolder>().Select(x => "Outlook" + x.OutlookFolderId + Shared.Constants.ContactType.OutlookFolder.ToString())
                        .ToDictionary(x => SharedUtility.CreateSHAHash(x), x => x)).ToDictionary(k => k.Key, v => v.Value);

                    // restore contact pictures
                    RestoreHashData<HashStringRelation, string>(contactAllowedStorages, settingsPath, "Pictures", (s, p) => new HashStringRelation
                    {
                        ItemId = p.Key,
                        Value = p.Value,
                        StorageKey = s.DbId
                    });


                    // restore contact picture hashes
                    var contactPictureUpdateAllowedStorages = GetObjects<GoogleAccount>().Select(x => x.UserName).ToDictionary(x => SharedUtility.CreateSHAHash(x), x => x + Shared.Constants.ContactType.GoogleFile.ToString());

                    // Here the hash covers only the bare name while the value carries the suffix.
                    // A user "user1" is therefore found through the file named by hash("user1").
                    // Its rows go under the storage "PictureUpdates" + "user1" + the GoogleFile
                    // text.
                    contactPictureUpdateAllowedStorages = contactPictureUpdateAllowedStorages.Union(GetObjects<OutlookContactFolder>().Select(x => "Outlook" + x.OutlookFolderId)
                        .ToDictionary(x => SharedUtility.CreateSHAHash(x), x => x + Shared.Constants.ContactType.OutlookFolder.ToString())).ToDictionary(k => k.Key, v => v.Value);

                    RestoreHashData<HashLongRelation, long>(contactPictureUpdateAllowedStorages, settingsPath, "PictureUpdates", (s, p) => new HashLongRelation
                    {
                        ItemId = p.Key,
                        Value = p.Value,
                        StorageKey = s.DbId
                    });
                }
                catch (Exception ex)
                {
                    SharedUtility.WriteExceptionLogFile(settingsPath, ex, null);
                    result = false;
                }

                return result;
            }

            return result;
        }

        /// <summary>
        /// Copies the picture, group, email and phone flags of the newest Settings row onto each
        /// contact rule, and clears BypassPhoneType and SyncOnlyGoogleMyContacts. The method only
        /// assigns properties and issues no update of its own, so any write to the file happens
        /// through the rule class's property setters.
        /// </summary>
        public void RestoreContactSyncRuleSettings()
        {
            var settings = new Settings() { DBWrapper = this };
            LoadObject(settings);

            var contactFilters = GetObjects<GoogleOutlookContactRelation>();
            foreach (var filter in contactFilters)
            {
                filter.IsPictureSync = settings.SyncPictures;
                filter.IsGroupSync = settings.SyncCategories;
                filter.IsGroupCleaning = settings.CleanCategories;
                filter.IsEmailFilter = settings.FilterContactsByEmail;
                filter.IsPhoneFilter = settings.FilterContactsByPhone;
                filter.BypassPhoneType = false;
                filter.SyncOnlyGoogleMyContacts = false;
            }
        }

        /// <summary>
        /// Clears SyncOnlyGoogleMyContacts on each contact rule whose relation file exists. The
        /// file path is built from the settings folder, the account user name and the folder path.
        /// Associations are loaded first because building that path needs each rule's GoogleAccount
        /// and OutlookContactFolder. Rules without such a file keep the value 1 that entry 40 gave
        /// them.
        /// </summary>
        public void InitializeContactSyncFilter()
        {
            var settings = new Settings() { DBWrapper = this };
            LoadObject(settings);

            var appSettingsFolder = Path.GetDirectoryName(this.dbPath);

            var contactFilters = GetObjects<GoogleOutlookContactRelation>();

            contactFilters = GoogleOutlookContactRelation.LoadAssociations(this, contactFilters);

            foreach (var filter in contactFilters)
            {
                string storageItemId;
                // storageItemId is only there to satisfy the call's out parameter; what matters
                // here is whether the generated path exists.
                if (File.Exists(SharedUtility.GenerateContactsRelationFullPath(appSettingsFolder, filter.GoogleAccount.UserName, filter.OutlookContactFolder.OutlookFolderPath, out storageItemId)))
                {
                    filter.SyncOnlyGoogleMyContacts = false;
                }
            }
        }

        /// <summary>
        /// Loads each contact rule's associated objects, passing true as the third argument, and
        /// then has each rule refresh its two display-name fields from them.
        /// </summary>
        public void UpdateContactsRulesDisplayNames()
        {
            var contactFilters = GetObjects<GoogleOutlookContactRelation>();

            contactFilters = GoogleOutlookContactRelation.LoadAssociations(this, contactFilters, true);

            foreach (var filter in contactFilters)
            {
                filter.UpdateItemsDisplayNames();
            }
        }

        /// <summary>
        /// Fills google_account_id, which entry 57 adds with default -1, and the display names of
        /// calendar rules. Calendars for all rules are fetched in one query by distinct id and
        /// indexed by DbId, so each rule can copy its account id from its calendar. With no rules
        /// the id list is empty, GetObjects then applies no id filter, and every calendar is
        /// loaded.
        /// </summary>
        public void UpdateCalendarRulesDisplayNames()
        {
            var calendarRelations = GetObjects<GoogleOutlookCalendarRelation>();

            var googleCalendarsDict = GetObjects<GoogleCalendar>(calendarRelations.Select(x => x.GoogleCalendarId).Distinct().ToList()).ToDictionary(x => x.DbId, x => x);

            foreach (var filter in calendarRelations)
            {
                // TryGetValue writes the out field even on a miss, setting GoogleCalendar to null.
                // A rule whose calendar row is gone therefore keeps its stored account id.
                googleCalendarsDict.TryGetValue(filter.GoogleCalendarId, out filter.GoogleCalendar);
                if (filter.GoogleCalendar != null)
                {
                    filter.GoogleAccountId = filter.GoogleCalendar.GoogleAccountId;
                }
            }

            // load associations
            calendarRelations = GoogleOutlookCalendarRelation.LoadAssociations(this, calendarRelations, true);

            foreach (var filter in calendarRelations)
            {
                filter.UpdateItemsDisplayNames();
            }
        }

        /// <summary>
        /// Follows the same steps as UpdateCalendarRulesDisplayNames, but for task rules. The
        /// account id column, added by entry 60 with default -1, is copied from each rule's
        /// GoogleTasksList. Those lists are fetched in a single query by distinct id, before
        /// associations and display names are refreshed.
        /// </summary>
        public void UpdateTaskRulesDisplayNames()
        {
            var taskRelations = GetObjects<GoogleOutlookTasksRelation>();

            var googleTasksListsDict = GetObjects<GoogleTasksList>(taskRelations.Select(x => x.GoogleTasksListId).Distinct().ToList()).ToDictionary(x => x.DbId, x => x);

            foreach (var filter in taskRelations)
            {
                // A miss sets GoogleTasksList to null and leaves GoogleAccountId as stored.
                googleTasksListsDict.TryGetValue(filter.GoogleTasksListId, out filter.GoogleTasksList);
                if (filter.GoogleTasksList != null)
                {
                    filter.GoogleAccountId = filter.GoogleTasksList.GoogleAccountId;
                }
            }

            // load associations
            taskRelations = GoogleOutlookTasksRelation.LoadAssociations(this, taskRelations, true);

            foreach (var filter in taskRelations)
            {
                filter.UpdateItemsDisplayNames();
            }
        }

        #endregion

        #region operation functions

        /// <summary>
        /// Runs the action once the named mutex is acquired. WaitOne waits until another thread
        /// or process holding the mutex releases or abandons it.
        /// </summary>
        public static bool RunSingletonAction(Action action, string mutexName)
        {
            bool result = false;

            // With initiallyOwned false, the constructor opens the mutex if the name already
            // exists and creates it otherwise. In neither case does it take ownership; ownership
            // comes only from WaitOne.
            using (var dBWrapperMutex = new Mutex(false, mutexName))
            {
                // Grants full control to the World SID (Everyone), so processes running under
                // other accounts can open and wait on the same named mutex.
                MutexAccessRule everyoneRule = new MutexAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), MutexRights.FullControl, AccessControlType.Allow);
                MutexSecurity dBWrapperSecurity = new MutexSecurity();
                dBWrapperSecurity.AddAccessRule(everyoneRule);
                // Mono keeps no access lists on named mutexes and throws here; the mutex works without one.
                try { dBWrapperMutex.SetAccessControl(dBWrapperSecurity); } catch (PlatformNotSupportedException) { }

                bool haveHandle = false;
                try
                {
                    // Waits for the mutex to become free.
                    haveHandle = dBWrapperMutex.WaitOne();
                }
                catch (AbandonedMutexException)
                {
                    // A mutex abandoned by its owner is acquired all the same.
                    haveHandle = true;
                }
                // An exception from the action is not caught here. It reaches the caller after the
                // finally block releases the mutex, so ExecuteNonQuery's wrapped exception
                // surfaces instead of a false result.
                try
                {
                    if (haveHandle)
                    {
                        action();
                        result = true;
                    }
                }
                finally
                {
                    // ReleaseMutex must run on the acquiring thread and only after a successful
                    // acquire, which the haveHandle flag ensures. A mutex is owned per thread, so
                    // an action that itself calls ExecuteNonQuery acquires it again on the same
                    // thread without blocking, and that inner call releases its own acquisition.
                    if (haveHandle)
                        dBWrapperMutex.ReleaseMutex();
                }
            }

            // WaitOne without a timeout either returns true or throws. A normal return therefore
            // means the action ran and the result is true.
            return result;
        }

        /// <summary>
        /// Re-reads the version, then runs each pending entry as a separate write and records i + 1
        /// after it. The stored version thus always counts the entries that completed. If an entry
        /// throws, the loop stops with the version at the last completed entry and the constructor
        /// fails; the next start begins again at the failed entry.
        /// </summary>
        private void UpgradeDB()
        {
            int queriesCount = dbUpdateQueries.Count;
            int currentDbVersion = GetDBCurrentVersion();

            if (queriesCount > currentDbVersion)
            {
                // we have new items
                for (int i = currentDbVersion; i < queriesCount; i++)
                {
                    ExecuteNonQuery(dbUpdateQueries[i]);
                    // SQLite matches table names without regard to case, so info refers to the
                    // Info table. On a new file the pass for i = 0 updates no row, because Info
                    // was only just created and is empty. Entry 1 then inserts the row with 0, and
                    // the next update sets it to 2.
                    ExecuteNonQuery(string.Format("UPDATE info SET dbversion = {0};", (i + 1)));
                }
            }
        }

        /// <summary>
        /// Returns the message text alone. Callers attach the original SQL failure as the
        /// InnerException of the exception they throw.
        /// </summary>
        private string GetErrorMessage(string message, string sql, Exception ex)
        {
            return message;
        }

        #endregion

        #region basic operations

        /// <summary>
        /// Returns 0 when the Info table is absent. When it exists but has no row, max() yields
        /// NULL and ExecuteScalar returns DBNull, whose text does not parse, so the result is again
        /// 0. With several rows, the highest dbversion wins.
        /// </summary>
        public int GetDBCurrentVersion()
        {
            if (string.IsNullOrEmpty(ExecuteScalar("SELECT name FROM sqlite_master WHERE type='table' AND name='Info';") as string))
            {
                return 0;
            }
            else
            {
                int result = 0;
                int.TryParse(ExecuteScalar("SELECT max(dbversion) from Info;").ToString(), out result);
                return result;
            }
        }

        /// <summary>
        /// Reads the whole result into a DataTable on its own connection, without taking the write
        /// mutex. Any failure is rethrown as a new Exception carrying the original as
        /// InnerException.
        /// </summary>
        public DataTable GetDataTable(string sql)
        {
            DataTable dt = new DataTable();
            try
            {
                using (SQLiteConnection cnn = new SQLiteConnection(this.dbConnection))
                {
                    cnn.Open();
                    using (SQLiteCommand mycommand = new SQLiteCommand(cnn))
                    {
                        mycommand.CommandText = sql;
                        using (SQLiteDataReader reader = mycommand.ExecuteReader())
                        {
                            dt.Load(reader);
                            reader.Close();
                        }
                    }
                    cnn.Close();
                }
            }
            catch (Exception ex)
            {
                throw new Exception(GetErrorMessage("Failed to get data from data table \"" + dt.TableName + "\"", sql, ex), ex);
            }
            return dt;

        }

        /// <summary>
        /// Writes go through the cross-process mutex. If the mutex is busy, the SQL runs once it
        /// is free.
        /// </summary>
        public int ExecuteNonQuery(string sql)
        {
            // Assigned inside the lambda, which runs synchronously within RunSingletonAction, so
            // the count is ready when that call returns.
            int rowsUpdated = 0;

            // lock
            RunSingletonAction(() =>
            {
                try
                {
                    using (SQLiteConnection cnn = new SQLiteConnection(this.dbConnection))
                    {
                        cnn.Open();
                        using (SQLiteCommand mycommand = new SQLiteCommand(cnn))
                        {
                            // System.Data.SQLite runs every statement in the command text, which
                            // the multi-statement migration entries depend on. The returned count
                            // is the number of rows changed.
                            mycommand.CommandText = sql;
                            rowsUpdated = mycommand.ExecuteNonQuery();
                        }
                        cnn.Close();
                    }
                }
                catch (Exception ex)
                {
                    throw new Exception(GetErrorMessage("Failed to execute non query", sql, ex), ex);
                }
            }, lockWriteOperationMutexId);

            return rowsUpdated;
        }

        /// <summary>
        /// Returns the first column of the first row, or null when the statement yields no row.
        /// With returnLastRowId, the second query must run on the same connection, because
        /// last_insert_rowid is tracked per connection. Its value comes back as a boxed long, which
        /// InsertObject unboxes. This method takes no write mutex, including for the deletes and
        /// updates that DeleteObjectById, DeleteObjectsByIds and UpdateObjectById send through it.
        /// </summary>
        public object ExecuteScalar(string sql, bool returnLastRowId = false)
        {
            object value = null;
            try
            {
                using (SQLiteConnection cnn = new SQLiteConnection(this.dbConnection))
                {
                    cnn.Open();
                    using (SQLiteCommand mycommand = new SQLiteCommand(cnn))
                    {
                        mycommand.CommandText = sql;
                        value = mycommand.ExecuteScalar();
                        if (returnLastRowId)
                        {
                            mycommand.CommandText = @"select last_insert_rowid()";
                            value = mycommand.ExecuteScalar();
                        }
                    }
                    cnn.Close();
                }
            }
            catch (Exception ex)
            {
                throw new Exception(GetErrorMessage("Failed to execute scalar", sql, ex), ex);
            }
            return value;
        }

        /// <summary>
        /// All statements commit together or none do, since Commit is reached only if every
        /// statement succeeded. Like ExecuteNonQuery, it waits for the mutex if it is busy.
        /// </summary>
        public void ExecuteTransaction(IEnumerable<string> sql)
        {
            // lock
            RunSingletonAction(() =>
                {
                    try
                    {

                        using (SQLiteConnection cnn = new SQLiteConnection(this.dbConnection))
                        {
                            cnn.Open();
                            using (SQLiteCommand mycommand = new SQLiteCommand(cnn))
                            {

                                // Leaving this using block without reaching Commit disposes the
                                // transaction, which rolls back every statement already run.
                                using (var transaction = cnn.BeginTransaction())
                                {
                                    // sql is enumerated here, inside the mutex. A lazy sequence,
                                    // such as the one BulkInsertObjects passes, therefore builds
                                    // its INSERT text only now. The catch below enumerates it a
                                    // second time to build its message.
                                    foreach (var query in sql)
                                    {
                                        mycommand.CommandText = query;
                                        mycommand.ExecuteNonQuery();
                                    }

                                    transaction.Commit();
                                }

                            }
                            cnn.Close();
                        }
                    }
                    catch (Exception ex)
                    {
                        throw new Exception(GetErrorMessage("Failed to execute transaction", string.Join("||" + Environment.NewLine, sql) ?? "", ex), ex);
                    }
                }, lockWriteOperationMutexId);
        }

        #endregion

        #region reflection operations

        /// <summary>
        /// Looks up a non-public instance field on the runtime type, then on its direct base type.
        /// Reflection on a derived type does not return private fields declared in a base class,
        /// which is why the second lookup is needed. Fields further up the hierarchy and public
        /// fields are not found, and the method throws.
        /// </summary>
        private FieldInfo GetFieldInfo<T>(T obj, string fieldName)
        {
            var type = obj.GetType();
            var field = type.GetField(fieldName, BindingFlags.NonPublic | BindingFlags.Instance);
            if (field == null && type.BaseType != null)
            {
                field = type.BaseType.GetField(fieldName, BindingFlags.NonPublic | BindingFlags.Instance);
            }
            if (field == null)
            {
                throw new Exception("Field is not found");
            }
            return field;
        }

        private string GetTableName<T>(T obj)
        {
            var type = obj.GetType();
            return GetTableName(type);
        }

        /// <summary>
        /// Reads the SQLiteTable attribute from the type or, failing that, its direct base type, so
        /// a subclass of a mapped class uses the parent's table. Types further up are not
        /// consulted, and a miss throws.
        /// </summary>
        private string GetTableName(Type objectType)
        {
            var tableName = EnumExtensions.GetAttributeValue<SQLiteTable>(objectType);
            if (string.IsNullOrEmpty(tableName) && objectType.BaseType != null)
            {
                tableName = EnumExtensions.GetAttributeValue<SQLiteTable>(objectType.BaseType);
            }

            if (string.IsNullOrEmpty(tableName))
            {
                throw new Exception("Table Name is not found");
            }

            return tableName;
        }

        private Dictionary<string, FieldInfo> GetObjectFields<T>(T obj, List<string> excludeFields = null)
        {
            return GetObjectFields(obj.GetType(), excludeFields);
        }

        /// <summary>
        /// Maps column names, exactly as written in each field's SQLiteColumnName attribute, to
        /// their fields; fields without the attribute are skipped. excludeFields is compared with
        /// the lower-cased column name, so its entries must be lower case, like the "id" that
        /// callers pass. Two fields with the same column name make Add throw.
        /// </summary>
        private Dictionary<string, FieldInfo> GetObjectFields(Type objectType, List<string> excludeFields = null)
        {
            Dictionary<string, FieldInfo> result = new Dictionary<string, FieldInfo>();
            foreach (var field in SQLiteDataTypesConverter.GetAllFields(objectType))
            {
                if (!string.IsNullOrEmpty(EnumExtensions.GetAttributeValue<SQLiteColumnName>(field)))
                {
                    var fieldName = EnumExtensions.GetAttributeValue<SQLiteColumnName>(field);
                    if (excludeFields == null || excludeFields.IndexOf(fieldName.ToLower()) < 0)
                    {
                        result.Add(EnumExtensions.GetAttributeValue<SQLiteColumnName>(field), field);
                    }
                }
            }
            return result;
        }

        #endregion

        #region class operations

        /// <summary>
        /// Writes one mapped field of obj into the row whose id is objId. fieldName is the C# field
        /// name, not the column name. The value is converted by SQLiteDataTypesConverter and
        /// inlined, and the update runs under the write mutex through ExecuteNonQuery. Example: a
        /// field mapped to is_enabled with objId 4 gives "UPDATE table SET is_enabled = value where
        /// id=4;".
        /// </summary>
        public void WriteObjectProperty<T>(T obj, string fieldName, long objId)
        {
            var objectTable = this.GetTableName(obj);
            var propertyType = GetFieldInfo(obj, fieldName);
            var columnName = EnumExtensions.GetAttributeValue<SQLiteColumnName>(propertyType);
            if (string.IsNullOrEmpty(columnName))
            {
                throw new Exception("Column Name is not found");
            }

            ExecuteNonQuery((string.Format("UPDATE {0} SET {1} = {2} where id={3};",
                objectTable, columnName, SQLiteDataTypesConverter.ConvertToSQLValue(propertyType, obj), objId)));
        }

        /// <summary>
        /// Reads one column into the named field. The SELECT applies no id or WHERE clause, so the
        /// value comes from the first row SQLite returns.
        /// </summary>
        public void LoadObjectProperty<T>(T obj, string fieldName)
        {
            var objectTable = this.GetTableName(obj);
            var propertyType = GetFieldInfo(obj, fieldName);
            var columnName = EnumExtensions.GetAttributeValue<SQLiteColumnName>(propertyType);
            if (string.IsNullOrEmpty(columnName))
            {
                throw new Exception("Column Name is not found");
            }

            var propertyValue = ExecuteScalar(string.Format("SELECT {0} FROM {1};", columnName, objectTable));
            SQLiteDataTypesConverter.SetSQLValue(propertyType, obj, propertyValue);
        }

        /// <summary>
        /// Loads the row with the highest id: every row is read in descending id order and only the
        /// first is used. Example: Settings rows with ids 1 and 2 give the values of id 2. An empty
        /// table leaves obj untouched and does not set DBWrapper.
        /// </summary>
        public void LoadObject<T>(T obj) where T : DbObject
        {
            var objectTable = this.GetTableName(obj);
            Dictionary<string, FieldInfo> allFields = GetObjectFields(obj);
            var query = string.Format("select {0} from {1} order by id desc;", string.Join(",", allFields.Keys), objectTable);
            DataTable result = GetDataTable(query);

            if (result.Rows.Count > 0)
            {
                DataRow objData = result.Rows[0];
                LoadObject(obj, objData);

                obj.DBWrapper = this;
            }
        }

        /// <summary>
        /// For an IDBRecord the query is limited to its DbId; for any other type it behaves like
        /// LoadObject and takes the highest id. If the row no longer exists, obj keeps its current
        /// values.
        /// </summary>
        public void ReloadObject<T>(T obj) where T : DbObject
        {
            var objectTable = this.GetTableName(obj);
            Dictionary<string, FieldInfo> allFields = GetObjectFields(obj);
            var objectIdCondition = string.Empty;
            if (obj as IDBRecord != null)
            {
                objectIdCondition = string.Format(" where id={0}", (obj as IDBRecord).DbId);
            }
            var query = "select " + string.Join(",", allFields.Keys) + " from " + objectTable + objectIdCondition + " order by id desc;";
            DataTable result = GetDataTable(query);

            if (result.Rows.Count > 0)
            {
                DataRow objData = result.Rows[0];
                LoadObject(obj, objData);

                obj.DBWrapper = this;
            }
        }

        public void DeleteObjectById<T>(long id)
        {
            DeleteObjectById(id, typeof(T));
        }

        /// <summary>
        /// Removes the row with this id from the table mapped to type, going through ExecuteScalar
        /// and so without the write mutex. A missing id deletes nothing and raises no error.
        /// </summary>
        public void DeleteObjectById(long id, Type type)
        {
            var objectTable = this.GetTableName(type);

            var deleteQuery = string.Format("delete from {0} where id={1};", objectTable, id);
            ExecuteScalar(deleteQuery);
        }

        /// <summary>
        /// Example: ids 3 and 5 give "delete from T where id in (3,5);". An empty list gives "in
        /// ()", which SQLite accepts and which matches no row.
        /// </summary>
        public void DeleteObjectsByIds<T>(List<long> ids)
        {
            var objectTable = this.GetTableName(typeof(T));

            var deleteQuery = string.Format("delete from {0} where id in ({1});", objectTable, string.Join(",", ids));
            ExecuteScalar(deleteQuery);
        }

        /// <summary>
        /// Rewrites every mapped column except id from obj's current field values, so fields still
        /// at their defaults overwrite the stored data. Example: columns name and is_readonly with
        /// id 5 give "update T set name=…,is_readonly=… where id=5;".
        /// </summary>
        public void UpdateObjectById<T>(T obj, long id)
        {
            var objectTable = this.GetTableName(obj);
            Dictionary<string, FieldInfo> allFields = GetObjectFields(obj, new List<string> { "id" });
            List<string> items = new List<string>();
            foreach (var field in allFields)
            {
                items.Add(string.Format("{0}={1}", field.Key, SQLiteDataTypesConverter.ConvertToSQLValue(field.Value, obj)));
            }
            var updateQuery = string.Format("update {0} set {1} where id={2};", objectTable, string.Join(",", items), id);
            ExecuteScalar(updateQuery);
        }

        /// <summary>
        /// Leaves id out so that autoincrement assigns it. Keys and values are added in the same
        /// loop, so each column stays aligned with its value.
        /// </summary>
        private string PrepareInsertQuery<T>(T obj, string tableName)
        {
            Dictionary<string, FieldInfo> allFields = GetObjectFields(obj, new List<string> { "id" });
            List<string> keys = new List<string>();
            List<string> values = new List<string>();
            foreach (var field in allFields)
            {
                keys.Add(field.Key);
                values.Add(SQLiteDataTypesConverter.ConvertToSQLValue(field.Value, obj));
            }
            return string.Format("insert into {0}({1}) values ({2});", tableName, string.Join(",", keys), string.Join(",", values));
        }

        /// <summary>
        /// Returns the new row's id, read with last_insert_rowid on the same connection as the
        /// insert; the cast expects the boxed long that SQLite returns.
        /// </summary>
        public long InsertObject<T>(T obj)
        {
            var objectTable = this.GetTableName(obj);

            var insertQuery = PrepareInsertQuery(obj, objectTable);
            return (long)ExecuteScalar(insertQuery, true);
        }

        /// <summary>
        /// Inserts every object in one transaction under the write mutex, so either all rows are
        /// added or none are. The table comes from the first element's runtime type, and every
        /// element is treated as mapping to it. Count and First each enumerate objs, and
        /// ExecuteTransaction enumerates the derived queries again, so a lazy source is evaluated
        /// several times. An empty sequence does nothing.
        /// </summary>
        public void BulkInsertObjects<T>(IEnumerable<T> objs)
        {
            if (objs.Count() > 0)
            {
                var objectTable = this.GetTableName(objs.First());
                var insertQueries = objs.Select(x => PrepareInsertQuery(x, objectTable));
                ExecuteTransaction(insertQueries);
            }
        }

        /// <summary>
        /// Strings are quoted with any embedded single quote doubled: it's becomes 'it''s'. Every
        /// other type is inlined through ToString, and a null parameter throws at GetType.
        /// </summary>
        private string PrapareSqlParameter(object parameter)
        {
            if (parameter.GetType() == typeof(string))
            {
                return string.Format("'{0}'", parameter.ToString().Replace("'", "''"));
            }
            else
            {
                return parameter.ToString();
            }
        }

        /// <summary>
        /// Fetches through a one-element id list with associations loaded, and returns null when no
        /// row has that id.
        /// </summary>
        public T GetObjectById<T>(long id) where T : class
        {
            return this.GetObjects<T>(new List<long>() { id }, loadAssociations: true).FirstOrDefault();
        }

        /// <summary>
        /// Builds "select columns from table where 1=1" so that each filter can be appended as "
        /// AND …" however many apply. A null or empty id list adds no id filter, so every row is
        /// returned. Condition keys are inlined as column names. An IList value becomes a
        /// comma-joined IN list; any other value becomes an equality formatted by
        /// PrapareSqlParameter. Example: ids [2, 7] and {is_enabled: 1} give "… where 1=1 AND id in
        /// (2,7) AND is_enabled = 1;".
        /// </summary>
        public List<T> GetObjects<T>(IList<long> ids = null, Dictionary<string, object> conditions = null, bool loadAssociations = false) where T : class
        {
            var objType = typeof(T);
            var objectTable = GetTableName(objType);
            Dictionary<string, FieldInfo> allFields = GetObjectFields(objType);

            var query = string.Format("select {0} from {1} where 1=1", string.Join(",", allFields.Keys), objectTable);

            if (ids != null && ids.Count > 0)
            {
                query += string.Format(" AND id in ({0})", string.Join(",", ids));
            }

            if (conditions != null && conditions.Keys.Count > 0)
            {
                foreach (var oneParam in conditions)
                {
                    if (oneParam.Value is IList)
                    {
                        var items = oneParam.Value as IList;
                        query += string.Format(" AND {0} in ({1})", oneParam.Key, items.Join(","));
                    }
                    else
                    {
                        query += string.Format(" AND {0} = {1}", oneParam.Key, PrapareSqlParameter(oneParam.Value));
                    }
                }
            }
            query = query + ";";

            return GetObjects<T>(query, loadAssociations);
        }

        /// <summary>
        /// Creates one T per row through its public parameterless constructor. DbObject instances
        /// get this wrapper before their fields are filled, and LoadObject then matches columns by
        /// name. Only columns whose names match mapped column names reach the object.
        /// </summary>
        public List<T> GetObjects<T>(string sqlQuery, bool loadAssociations = false) where T : class
        {
            var result = new List<T>();

            var objType = typeof(T);
            var objectRawValues = GetDataTable(sqlQuery);

            foreach (DataRow objData in objectRawValues.Rows)
            {
                var dbObj = Activator.CreateInstance(objType) as T;
                if (dbObj as DbObject != null) (dbObj as DbObject).DBWrapper = this;
                LoadObject(dbObj, objData);
                result.Add(dbObj);
            }

            if (loadAssociations)
            {
                // LoadAssociations is found by name among public methods and invoked with a null
                // target, so it must be static and accept (DBWrapper, List<T>, bool). Its result
                // replaces the list; if that result is not a List<T>, this method returns null.
                // Without such a method the plain list is returned. Several public overloads of
                // that name would make GetMethod throw AmbiguousMatchException.
                var methodInfo = objType.GetMethod("LoadAssociations");
                if (methodInfo != null)
                    return methodInfo.Invoke(null, new object[] { this, result, true }) as List<T>;
            }

            return result;
        }

        /// <summary>
        /// Copies each column whose lower-cased name is a key of fields into the matching field.
        /// Keys are compared exactly, so only lower-case column attributes can match. Columns
        /// without a field are ignored, and fields missing from the row keep their values. Passing
        /// fields in skips the reflection scan.
        /// </summary>
        public void LoadObject<T>(T obj, DataRow row, Dictionary<string, FieldInfo> fields = null)
        {
            if (fields == null) fields = GetObjectFields(obj);
            foreach (DataColumn col in row.Table.Columns)
            {
                var colName = col.ColumnName.ToLower();
                if (fields.ContainsKey(colName))
                {
                    var propertyType = fields[colName];
                    var objectValue = row[col.ColumnName];
                    SQLiteDataTypesConverter.SetSQLValue(propertyType, obj, objectValue);
                }
            }
        }

        /// <summary>
        /// count(*) comes back as a boxed long, which the cast unboxes; an empty table gives 0.
        /// </summary>
        public long GetCount<T>()
        {
            var objectTable = GetTableName(typeof(T));
            return (long)ExecuteScalar(string.Format("select count(*) from {0}", objectTable));
        }

        /// <summary>
        /// Builds a new T through its parameterless constructor and copies matching properties from
        /// obj with CopyPropertiesFrom. It then hands the object to DbObject.Add and returns
        /// whatever Add returns; RestoreFromXml relies on that object's DbId for the account's
        /// rules.
        /// </summary>
        public T CreateFromObject<T>(object obj) where T : class
        {
            T dbObj = Activator.CreateInstance<T>();
            dbObj.CopyPropertiesFrom(obj);
            dbObj = DbObject.Add<T>(this, dbObj);
            return dbObj;
        }

        #endregion
    }
}
