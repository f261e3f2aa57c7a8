/*
 * Starts the synchronization utility: a "/log" argument in any letter case turns on internal
 * logging, and the real work is handed to SynchronizationProcessesManager.RunSingletonAction
 * together with the utility's mutex name. RunApplication installs the dump handler and empties or
 * creates the temporary folder. It then starts a Server and blocks in a Windows Forms message loop
 * that has no main form. The server is stopped only when that loop ends without an exception, and
 * the utility-started event is fired on every path out of the try block.
 */
using System;
using System.Windows.Forms;
using Google.GData.Client;
using System.Linq;
using OutlookGmailSync.Core;
using OutlookGmailSync.Managers;
using Shared.Managers;

namespace OutlookGmailSync
{
    class Program
    {
        /// <summary>
        /// Windows Forms needs the main thread to run in a single-threaded apartment.
        /// </summary>
        [STAThread]
        static int Main(string[] args)
        {
            // Lower-casing every argument makes the "/log" check case-insensitive, so "/LOG" also
            // enables logging.
            var argsLower = args.Select(x => x.ToLower());
            InternalLogger.AllowLogging = argsLower.Contains("/log");
            
            InternalLogger.Log(string.Empty);
            InternalLogger.Log(string.Empty);
            InternalLogger.Log("// New Session Started: ");
            InternalLogger.Log("Synchronization module Initialized and Started Successfully");
			
			SynchronizationProcessesManager.RunSingletonAction(() => RunApplication(), SynchronizationProcessesManager.SyncUtilityMutexName);

			return 0;
        }

		static void RunApplication()
		{
 			InternalLogger.Log("Initializing Dump Manager component");
            DumpManager.InitializeDumpHandler();


            InternalLogger.Log("Cleaning up Temporary working Folder");
            // CleanTempFolder deletes the files directly in the folder but not its subfolders,
            // creates the folder when it is missing, and only logs its own failures.
            FileManager.CleanTempFolder();

            try
            {
                InternalLogger.Log(string.Empty);
                InternalLogger.Log("Initializing Synchronization Host Server object");
                var taskServer = new Server();

                InternalLogger.Log("Starting Synchronization Host Server ");
                taskServer.StartService();

                InternalLogger.Log("Synchronization Host Server Initialized and Started Successfully");
                InternalLogger.Log(string.Empty);

                InternalLogger.Log("Enabling Visual Styles of application");
                // Both rendering calls have to run before any window is created;
                // SetCompatibleTextRenderingDefault throws once a window exists.
                Application.EnableVisualStyles();

                InternalLogger.Log("Setting Compatible Text Rendering value");
                Application.SetCompatibleTextRenderingDefault(false);

                InternalLogger.Log("Initializing and Start User Interface component");

                InternalLogger.Log("Going to Synchronization Life cycle");
                InternalLogger.Log(string.Empty);
                // With no form, Run pumps messages until Application.Exit or ExitThread is called
                // somewhere else; only then does execution reach the Stop call.
                Application.Run();
                InternalLogger.Log(string.Empty);
                InternalLogger.Log("Finishing Synchronization Life cycle");

                // Stop is skipped whenever an exception leaves the try block, including when the
                // Server constructor or StartService fails.
                taskServer.Stop();
            }
            catch (GDataRequestException gex)
            {
                InternalLogger.Log("!Goggle Data Request Exception: Creating Server Object");
                LogManager.Log(gex);
                InternalLogger.Log(gex);
            }
            catch (InvalidCredentialsException icex)
            {
                InternalLogger.Log("!Goggle Data Invalid Credentials Exception");
                LogManager.Log(icex);
                InternalLogger.Log(icex);
            }
            catch (Exception ex)
            {
                LogManager.Log("Contacts sync failed", LogMessageType.Error);
                LogManager.Log(ex);
                InternalLogger.Log(string.Empty);
                InternalLogger.Log("!Contact Action failed with Exception");
                InternalLogger.Log(ex);
            }
            finally
            {
                InternalLogger.Log("Fire Event - Synchronization Module cleaned all Objects and stop to process any Action Requests");
                // This runs after normal completion and after each of the caught exceptions alike.
                SynchronizationProcessesManager.FireEvent(SynchronizationProcessesManager.SyncUtilityStartedEventName);
            }   

            InternalLogger.Log("Synchronization module Complete requested Actions Successfully and Exit");
		}
    }
}
