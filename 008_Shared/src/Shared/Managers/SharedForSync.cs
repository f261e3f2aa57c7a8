/*
 * Provides the cross-process primitives for the sync components: named mutexes for single-instance
 * work, and named manual-reset events for signalling between processes. SingleGlobalInstance
 * blocks until it owns a mutex and releases it on Dispose. RunSingletonAction only tries the
 * mutex, and runs its action when the lock is free. Event helpers go through GetEventHandle, which
 * caches one handle per name for the life of the process. The remaining helpers detect Outlook
 * through its mutex, start worker threads, build the FQDN used in pipe paths and check a Windows
 * service.
 */
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Net;
using System.Threading;
using System.ServiceProcess;
using Microsoft.Win32;
using System.Security.Principal;
using System.Security.AccessControl;
using System.IO;

namespace Shared.Managers
{
    /// <summary>
    /// Acquire inside a using block: the constructor waits for ownership or throws
    /// TimeoutException, and Dispose releases it.
    /// </summary>
    public class SingleGlobalInstance : IDisposable
    {
        /// <summary>
        /// ReleaseMutex throws when the caller does not own the mutex, so Dispose releases only
        /// when this is true.
        /// </summary>
        public bool hasHandle = false;
        private Mutex mutex;


        private void InitMutex(string mutexId)
        {
            // Not initially owned; ownership comes only from the WaitOne in the constructor.
            mutex = new Mutex(false, mutexId);
            // Full control for the World SID lets processes running under other accounts open the
            // same mutex.
            MutexAccessRule allowEveryoneRule = new MutexAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), MutexRights.FullControl, AccessControlType.Allow);
            MutexSecurity mSec = new MutexSecurity();
            mSec.AddAccessRule(allowEveryoneRule);
            // Mono keeps no access lists on named mutexes and throws here; the mutex works without one.
            try { mutex.SetAccessControl(mSec); } catch (PlatformNotSupportedException) { }
        }

        public SingleGlobalInstance(string mutexId, int timeOut = -1)
        {
           InitMutex(mutexId);
            try
            {
                // Any negative timeout waits forever, and 0 just tries once; a failed wait throws,
                // so no instance reaches the caller.
                hasHandle = mutex.WaitOne(timeOut < 0 ? Timeout.Infinite : timeOut, false);
                if (hasHandle == false)
                {
                    throw new System.TimeoutException("Timeout waiting for exclusive access on SingleInstance");
                }
            }
            catch (AbandonedMutexException)
            {
                // An abandoned mutex is still acquired by the wait that reports it, so this
                // instance owns it.
                hasHandle = true;
            }
        }

        public void Dispose()
        {
            if (mutex != null)
            {
                if (hasHandle)
                {
                    mutex.ReleaseMutex();
                }
                mutex.Dispose();
            }
        }
    }
    public static class SynchronizationProcessesManager
    {
        /// <summary>
        /// The doubled braces wrap the id in literal braces, giving "Local\{OL4GM-MO-...}"; the
        /// Local\ prefix keeps each name per session.
        /// </summary>
        public static string SyncUtilityMutexName = string.Format(@"Local\{{{0}}}", "OL4GM-MO-A8F4B92C-F7D6-4FD2-A03A-21C09BA75DE9");
        public static string SyncUtilityStartedEventName = string.Format(@"Local\{{{0}}}", "OL4GM-EO-SS-402901FA-D947-4961-9A33-F6496DEEFD8E");
        public static string CloseSyncUtilityEventName = string.Format(@"Local\{{{0}}}", "OL4GM-EO-SF-2F4D26A9-F942-42F0-A66F-F9B218FF1F98");
        /// <summary>
        /// The current process id is appended, so each process gets its own cancel event while the
        /// other names are shared across the session.
        /// </summary>
        public static string SyncCanceledEventName = string.Format(@"Local\{{{0}}}-{1}", "OL4GM-EO-SC-3DD12E22-F8AB-40F5-89BB-8CD435A24013", System.Diagnostics.Process.GetCurrentProcess().Id);
        public static string StoreMessageInSyncAppLogEventName = string.Format(@"Local\{{{0}}}", "OL4GM-SAL-84D58941-73FC-45A9-ADBB-B1C7E39C79D2");
        /// <summary>
        /// No namespace prefix, unlike the names above.
        /// </summary>
        public static string OutlookMutexName = @"_outlook_mutex_";
        public static string ServiceName = @"SYNCM-24237239-839B-49BF-A825-55CB8F9A1951";
        public static string SegmentUri = "0L4GM";


        public static string BasePipeUri = Uri.UriSchemeNetPipe + @"://127.0.0.1/" + SegmentUri;
        public static string PipeEndpointUri = BasePipeUri + @"/" + ServiceName;

        /// <summary>
        /// One handle per event name, reused and never closed, so the named event stays open while
        /// this process runs.
        /// </summary>
        static Dictionary<string, EventWaitHandle> SyncEventHandles = new Dictionary<string, EventWaitHandle>();

        /// <summary>
        /// Tries the mutex without waiting. If another holder has it, it returns false and the
        /// action never runs. Otherwise it runs the action and returns true. The finally block
        /// releases the mutex even when the action throws; the exception then propagates.
        /// </summary>
        public static bool RunSingletonAction(System.Action action, string mutexName, Action<string> eventlogs = null)
        {
            bool fReturn = false;
            using (System.Threading.Mutex mutex = new System.Threading.Mutex(false, mutexName))
            {
                MutexAccessRule allowEveryoneRule = new MutexAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), MutexRights.FullControl, AccessControlType.Allow);
                MutexSecurity mSec = new MutexSecurity();
                mSec.AddAccessRule(allowEveryoneRule);
                // Mono keeps no access lists on named mutexes and throws here; the mutex works without one.
            try { mutex.SetAccessControl(mSec); } catch (PlatformNotSupportedException) { }

                bool haveLock = false;
                try
                {
                    haveLock = mutex.WaitOne(0, false);
                }
                catch (AbandonedMutexException)
                {
                    // Log the fact that the mutex was abandoned in another process,
                    // it will still get acquired
                    haveLock = true;
                }
                try
                {
                    if (haveLock)
                    {
                        // execute action
                        action();
                        fReturn = true;
                        if (eventlogs != null)
                            eventlogs("Main Action Thread finished successfully");
                    }
                    else
                    {
                        fReturn = false;
                    }

                }
                finally
                {
                    if (haveLock)
                    {
                        mutex.ReleaseMutex();
                        if (eventlogs != null)
                            eventlogs("Main Action Mutex released successfully");
                    }
                }
            }
            return fReturn;
        }

        public static bool IsMutexAlreadyCreated(string mutexName)
        {
            // True only when another holder owns the mutex right now. A mutex that merely exists
            // unowned gives false, and so does a call from a thread that already owns it, because
            // the wait re-enters.
            return !RunSingletonAction( delegate () { return; }, mutexName );
        }

        /// <summary>
        /// Outlook counts as running when its named mutex exists, even if opening it is denied.
        /// </summary>
        public static bool IsOutlookRunning()
        {
            try
            {
                using (Mutex m = Mutex.OpenExisting(SynchronizationProcessesManager.OutlookMutexName))
                {
                    if (m != null)
                        return true;
                }
            }
            catch (UnauthorizedAccessException)
            {
                // Oups, we got the mutex but we did not obtain access to this operation. We don't make it a big deal and stay quite.
                return true;
            }
            catch (WaitHandleCannotBeOpenedException)
            {
                // There was no mutex with this name, so Outlook is not running.
                return false;
            }
            return false;
        }

        /// <summary>
        /// Creating a named event with an existing name opens that event with its current state;
        /// the initial false applies only when this call creates it.
        /// </summary>
        static EventWaitHandle GetEventHandle(string sEventName)
        {
            EventWaitHandle eventSyncHandle = null;
            if (!SyncEventHandles.ContainsKey(sEventName))
            {
                eventSyncHandle = new EventWaitHandle(false, EventResetMode.ManualReset, sEventName); //In order to keep track on events ManualReset is best candidate.
                SyncEventHandles.Add(sEventName, eventSyncHandle);
            }
            else
            {
                eventSyncHandle = SyncEventHandles[sEventName];
            }
            return eventSyncHandle;
        }

        /// <summary>
        /// Manual reset: the event stays signalled for every waiter in every process until
        /// something calls this.
        /// </summary>
        public static void ResetEvent(string name)
        {
            EventWaitHandle resetEvent = GetEventHandle(name);
            resetEvent.Reset();
        }
        /// <summary>
        /// Zero-timeout poll; it neither blocks nor changes the state.
        /// </summary>
        public static bool CheckIfEventSignaled(string name)
        {
            EventWaitHandle resetEvent = GetEventHandle(name);
            return resetEvent.WaitOne(0);
        }
        public static void FireEvent(string name)
        {
            EventWaitHandle resetEvent = GetEventHandle(name);
            resetEvent.Set();
        }
        /// <summary>
        /// A timeout of 0 blocks until the event is set and then returns true, unlike the poll in
        /// CheckIfEventSignaled. Any other value is passed to WaitOne, where -1 also waits forever.
        /// </summary>
        public static bool WaitForEvent(string name, int millisecondsTimeout = 0)
        {
            EventWaitHandle resetEvent = GetEventHandle(name);
            if (millisecondsTimeout == 0)
                resetEvent.WaitOne();
            else
                return resetEvent.WaitOne(millisecondsTimeout);
            return true;
        }


        /// <summary>
        /// The apartment state has to be set before Start. STA is the default here.
        /// </summary>
        public static void StartThreadWithoutWait(System.Action action, bool  staThread = true)
        {
            Thread workerThread = new Thread(action.Invoke);
            if (staThread)
                workerThread.SetApartmentState(ApartmentState.STA); 
            workerThread.Start();
        }

        /// <summary>
        /// Example: host "pc1" and domain "lan" give "pc1.lan". An empty domain name is contained
        /// in every string, so the host name alone comes back, as it does when the host name
        /// already contains the domain text.
        /// </summary>
        public static string GetFQDN()
        {
            string domainName = IPGlobalProperties.GetIPGlobalProperties().DomainName;
            string hostName = Dns.GetHostName();
            string sFQN = "";
            if (!hostName.Contains(domainName))
                sFQN = hostName + "." + domainName;
            else
                sFQN = hostName;
            return sFQN;
        }

        /// <summary>
        /// Any failure, such as the service not being installed, is caught and reported as not
        /// running.
        /// </summary>
        public static bool IsGarminStarted()
        {
            try
            {
                ServiceController garminService = new ServiceController("Garmin Core Update Service");
                if (garminService.Status == ServiceControllerStatus.Running)
                    return true;
            }
            catch (Exception)
            {
            }
            return false;
        }
         
        /// <summary>
        /// Resets the started, close and per-process cancel events, creating them if absent; the
        /// log event is left untouched.
        /// </summary>
        public static void ResetAllEvents()
        {
            new List<string>() { SyncUtilityStartedEventName, CloseSyncUtilityEventName, SyncCanceledEventName }.ForEach(name =>
             {
                 ResetEvent(name);
             });
        }
    }
}
