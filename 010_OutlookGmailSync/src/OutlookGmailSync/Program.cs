/*
 * Entry point of the sync agent. A first argument not starting with "/" goes to AgentCommand.Run
 * as a one-off job whose result becomes the exit code; otherwise slash switches are read, logging
 * is optionally enabled, and RunApplication runs through
 * SynchronizationProcessesManager.RunSingletonAction under the sync mutex name. RunApplication
 * starts the host Server, runs a Windows Forms message loop with no main form, stops the server
 * when the loop ends, and signals a named event on the way out whatever happened.
 */
using System;
using System.Windows.Forms;
using OutlookGmailSync.Core;
using OutlookGmailSync.Managers;
using Shared.Managers;
using System.Linq;
using LogManager = OutlookGmailSync.Managers.LogManager;
using FileManager = OutlookGmailSync.Managers.FileManager;

namespace OutlookGmailSync
{
    class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static int Main(string[] args)
        {
            // A command word from the add-in (SyncAgentLauncher) runs that one job; without one the
            // agent starts its service as before.
            if (args.Length > 0 && !args[0].StartsWith("/"))
            {
                return AgentCommand.Run(args);
            }

            // Switches are matched lower-cased, so /LOG and /log both enable the internal logger.
            var argsList = args.Select(x => x.ToLower());

            InternalLogger.AllowLogging = argsList.Contains("/log");

            InternalLogger.Log(string.Empty);
            InternalLogger.Log(string.Empty);
            InternalLogger.Log("// New Session Started: ");
            InternalLogger.Log("Synchronization module Initialized and Started Successfully");

            SynchronizationProcessesManager.RunSingletonAction(() =>
            {
                RunApplication();
            }, SynchronizationProcessesManager.SyncUtilityMutexName);

            // Exit code 0 is returned on this path even when RunApplication caught an error.
            return 0;

        }

        private static void RunApplication()
        {

            InternalLogger.Log("Initializing Dump Manager component");
            // Dump handling and temp cleanup run before the try, so a failure in either is not
            // caught by the handlers below.
            DumpManager.InitializeDumpHandler();

            InternalLogger.Log("Cleaning up Temporary working Folder");
            FileManager.CleanTempFolder();

            try
            {
                InternalLogger.Log(string.Empty);

                InternalLogger.Log("Initializing Synchronization Host Server object");
                Server server = new Server();
                InternalLogger.Log("Starting Synchronization Host Server ");
                server.StartService();
                InternalLogger.Log("Synchronization Host Server Initialized and Started Successfully");

                InternalLogger.Log(string.Empty);
                InternalLogger.Log("Enabling Visual Styles of application");
                Application.EnableVisualStyles();
                InternalLogger.Log("Setting Compatible Text Rendering value");
                Application.SetCompatibleTextRenderingDefault(false);

                InternalLogger.Log("Initializing and Start User Interface component");
                InternalLogger.Log("Going to Synchronization Life cycle");

                InternalLogger.Log(string.Empty);
                // Application.Run with no form blocks until Application.Exit or ExitThread is
                // called, keeping the server running; server.Stop is reached only after that.
                Application.Run();
                InternalLogger.Log(string.Empty);

                InternalLogger.Log("Finishing Synchronization Life cycle");
                server.Stop();
            }
            catch (Google.GData.Client.GDataRequestException gEx)
            {
                // The two Google data exceptions are caught before the general Exception handler,
                // which C# requires for the more specific handlers to be reachable.
                InternalLogger.Log("!Goggle Data Request Exception: Creating Server Object");
                LogManager.Log(gEx);
                InternalLogger.Log(gEx);
            }
            catch (Google.GData.Client.InvalidCredentialsException gEx)
            {
                InternalLogger.Log("!Goggle Data Invalid Credentials Exception");
                LogManager.Log(gEx);
                InternalLogger.Log(gEx);
            }
            catch (Exception e)
            {
                LogManager.Log("Contacts sync failed", LogMessageType.Error);
                LogManager.Log(e);
                InternalLogger.Log(string.Empty);
                InternalLogger.Log("!Contact Action failed with Exception");
                InternalLogger.Log(e);
            }
            finally
            {
                InternalLogger.Log("Fire Event - Synchronization Module cleaned all Objects and stop to process any Action Requests");
                // Runs in every outcome, including caught exceptions, so the event is raised even
                // after a failure.
                SynchronizationProcessesManager.FireEvent(SynchronizationProcessesManager.SyncUtilityStartedEventName);

            }

            InternalLogger.Log("Synchronization module Complete requested Actions Successfully and Exit");
        }
    }
}
