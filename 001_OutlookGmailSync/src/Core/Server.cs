/*
 * Hosts the CommunicationManager service as a WCF named-pipe endpoint for ISyncManager and checks
 * whether other pipe hosts registered with wildcard addresses could block it. The constructor
 * builds the ServiceHost and its binding, StartService adds the endpoint, opens the host, then
 * asks PipeInSharedMemory whether the host is mapped and which wildcard hosts exist, and Stop
 * closes the host. When wildcard hosts are reported, StartService pings its own endpoint through
 * PingEndPoint, using a duplex channel whose CallbackReciever does nothing. The Host and
 * PipeBinding fields tie the steps together, so StartService depends on the constructor having
 * filled them, and Stop on StartService having opened the host.
 */
using System;
using System.Linq;
using System.ServiceModel;
using Shared;
using Shared.Management;
using System.Windows;
using OutlookGmailSync.Managers;
using OutlookGmailSync.Management;
using Google.Apis.Calendar.v3.Data;
using Shared.Core;
using Shared.Communication;
using Shared.Common.Sync2.ActiveSync.AS;
using Google.Contacts;
using System.Xml.Serialization;
using Ionic.Zip;
using Shared.Managers;

namespace OutlookGmailSync.Core
{
    /// <summary>
    /// This class configure and initialize a Service Host.
    /// In our Application the Service Host Uses NetNamedPipeBinding to establish messages between client and host.
    /// </summary>
    internal class Server
    {
        #region Host Service Implementation

        /// <summary>
        /// Host to serve the Sync Service
        /// </summary>
        ServiceHost Host = null;

        /// <summary>
        /// Binding that serve the host to communicate with client.
        /// </summary>
        NetNamedPipeBinding PipeBinding = null;

        /// <summary>
        /// That's the Wcf segment uri for communication which means that any service host that was
        /// created during this application is now served under this uri segment
        /// </summary>
        private string SegmentUri = SynchronizationProcessesManager.SegmentUri;

        /// <summary>
        /// This is the base pipe uri of the host
        /// </summary>
        private string BasePipeUri = SynchronizationProcessesManager.BasePipeUri;
        /// <summary>
        /// This is the wcf service name
        /// </summary>
        private string PipeServiceName = SynchronizationProcessesManager.ServiceName;
        /// <summary>
        /// This is a Wcf concept and we can use it to create connections without using service references
        /// </summary>
        private string PipeEndpointUri = SynchronizationProcessesManager.PipeEndpointUri;
        /// <summary>
        /// Uri to serve pipe with wcf wildcard
        /// </summary>
        private string BaseServiceMappedName = string.Empty;

        /// <summary>
        /// Public Constructor and the initializer of host and binding
        /// </summary>
        public Server()
        {
            // The do/while(false) body runs exactly once and never breaks early, so the
            // constructor always creates both the host and the binding.
            do
            {
                // The base address comes from BasePipeUri; the endpoint added in StartService uses
                // PipeServiceName as a relative address, so the service listens at the base
                // address plus that name.
                Host = new ServiceHost(typeof(CommunicationManager), new Uri[] { new Uri(BasePipeUri) });
                // With TimeSpan.MaxValue for both timeouts, sends and receives on this binding are
                // never cut off by a timeout.
                PipeBinding = new NetNamedPipeBinding() { SendTimeout = TimeSpan.MaxValue, ReceiveTimeout = TimeSpan.MaxValue };
                PipeBinding.Name = PipeServiceName;
                PipeBinding.HostNameComparisonMode = HostNameComparisonMode.Exact;

                // The security mode is set to None, so no transport security is negotiated on this
                // pipe; a client binding has to use a matching mode to connect.
                PipeBinding.Security.Mode = NetNamedPipeSecurityMode.None;
            } while (false);
        }

        /// <summary>
        /// Starts host and add the service endpoint to it.
        /// </summary>
        /// <returns></returns>
        public void StartService()
        {
            // The do/while(false) gives a single pass where break is the normal exit; the throw at
            // the end is reached only when Host is null.
            do
            {
                if (Host != null)
                {
                    //Adding a service endpoint to the host
                    SyncEvents.Log("Initializing Synchronization Host Service Endpoint: " + PipeServiceName, SyncEvents.Type.Default);

                    // Adding the endpoint must happen before Host.Open, because a WCF host's
                    // description cannot take new endpoints once it is open.
                    Host.AddServiceEndpoint(typeof(ISyncManager), PipeBinding, PipeServiceName);

                    SyncEvents.Log("Causing a Communication Object to transition from the Created state into the Opened state, Comparison Mode is \"" + PipeBinding.HostNameComparisonMode.ToString() + "\"", SyncEvents.Type.Default);

                    // Open moves the host from Created to Opened and starts listening on the pipe;
                    // a failure here propagates out of StartService.
                    Host.Open();
                    Console.WriteLine("Synchronization Host Service Created and Opened Successfully and now is Available.");
                    SyncEvents.Log("Synchronization Host Service Created and Opened Successfully and now is Available, with State \"" + Host.State.ToString() + "\"", SyncEvents.Type.Default);


                    // Collects every listen address into one log line; each address is followed by
                    // ", ", so the text ends with a trailing separator before the newline.
                    string sEndPoints = "Host Service Available in following endpoints: ";
                    foreach (System.ServiceModel.Description.ServiceEndpoint endPoint in Host.Description.Endpoints)
                    {
                        sEndPoints = sEndPoints + endPoint.ListenUri.AbsoluteUri.ToString() + ", ";
                    }

                    sEndPoints += Environment.NewLine;

                    SyncEvents.Log(sEndPoints, SyncEvents.Type.Default);

                    string sBaseServiceMappedNmae;
                    string sServiceName;
                    bool bIsServiceMapped;
                    string sWildcardHosts;
                    // Reports through the out parameters the mapped base name, the service name,
                    // whether the service itself is mapped, and any wildcard hosts found; a false
                    // result aborts startup with an exception.
                    bool bIsHostInizialized = PipeInSharedMemory.IsHostStartedAndMapped(out sBaseServiceMappedNmae, out sServiceName, out bIsServiceMapped, out sWildcardHosts);
                    if (!bIsHostInizialized)
                        throw new Exception("!! Service host is not ready. Host is not mapped in memory.");

                    // Placeholder {4} (the optional wildcard-hosts suffix) comes before {3} (the
                    // newline). With sWildcardHosts empty the message ends with State
                    // "Initialized" or "Not Initialized" followed directly by the newline.
                    string sLog = @"Synchronization Host Service ""{0}"" Successfully mapped in memory as ""{1}"" with State ""{2}""{4}{3}";

                    sLog = string.Format(sLog, sBaseServiceMappedNmae
                                             , sServiceName
                                             , (bIsServiceMapped ? "Initialized" : "Not Initialized")
                                             , Environment.NewLine
                                             , string.IsNullOrEmpty(sWildcardHosts) ? string.Empty : "; found Wildcard Host(s): " + sWildcardHosts);

                    SyncEvents.Log(sLog, SyncEvents.Type.Default);

                    // This check is always true here, because a false value already threw above;
                    // its block finishes with break, so the loop is exited at one point or the
                    // other.
                    if (bIsHostInizialized)
                    {
                        // A non-empty wildcard list triggers a self-ping on the default endpoint;
                        // the empty name makes PingEndPoint use PipeEndpointUri, and its
                        // true/false result is discarded, so the outcome only shows in the log.
                        if (!string.IsNullOrEmpty(sWildcardHosts))
                        {
                            PingEndPoint(string.Empty);
                        }

                        string sPipeHosts = string.Empty;
                        // Each wildcard host is compared by meta name with this service's name: a
                        // match goes to InvestigateHost, and every other host is appended to
                        // sPipeHosts as an indented Address/Meta block.
                        foreach (PipeInSharedMemory.PipeDetails details in PipeInSharedMemory.CatchWildcardHosts())
                        {
                            if (details.sMetaHostName.Equals(sServiceName))
                            {
                                Server.InvestigateHost(sServiceName);
                            }
                            else
                            {
                                sPipeHosts += Environment.NewLine;
                                sPipeHosts += "\t\t\t\tLocal Pipe WildHost:";
                                sPipeHosts = sPipeHosts + Environment.NewLine + "\t\t\t\t\t";
                                sPipeHosts = sPipeHosts + "Address: " + details.sHostAddress;
                                sPipeHosts = sPipeHosts + Environment.NewLine + "\t\t\t\t\t";
                                sPipeHosts = sPipeHosts + "Meta: " + details.sMetaHostName;
                            }
                        }

                        // The Garmin note is added only when at least one foreign wildcard host
                        // was listed, so a running Garmin service alone produces no warning.
                        if (!string.IsNullOrEmpty(sPipeHosts) && SynchronizationProcessesManager.IsGarminStarted())
                        {
                            sPipeHosts = sPipeHosts + Environment.NewLine + "\t\t\t\t\"Garmin Core Update\" service is Found and is in \"Running\" state";
                        }

                        // The warning is logged only for foreign wildcard hosts; hosts matching
                        // this service's own name never reach sPipeHosts.
                        if (!string.IsNullOrEmpty(sPipeHosts))
                        {
                            sPipeHosts += Environment.NewLine;
                            SyncEvents.Log("!!! Pipe WildCard Host is Found which can completely blocking all listeners that are using a local scope: " + sPipeHosts, SyncEvents.Type.Default);
                        }

                        // Reaching this log means the endpoint is open, mapping was confirmed, and
                        // any wildcard-host checks are done.
                        SyncEvents.Log(SegmentUri + " " + "Service Host Initialization is finished.", SyncEvents.Type.Default);

                        break;
                    }
                    break;
                }

                throw new Exception("Service host is not ready. Host is null.");
            } while (false);
        }


        /// <summary>
        /// Close the service host
        /// </summary>
        public void Stop()
        {
            // Close moves the host to Closed and stops listening; the state is logged after the
            // close so the final state is recorded.
            SyncEvents.Log("Causing a Communication Object to transition from it's Current state into the Closed state", SyncEvents.Type.Default);
            if (Host != null)
            {
                Host.Close();
            }
            SyncEvents.Log("Synchronization Host Service with State \"" + Host.State.ToString() + "\" now", SyncEvents.Type.Default);
        }

        /// <summary>
        /// This is an investigation;
        /// Pinging the host himself to check if the host was blocked by a wild-card host such as GarminCoreService
        /// </summary>
        /// <param name="sBaseServiceMappedNmae">Pipe Meta host name to initialize host end point</param>
        /// <returns>True if connection was established and else otherwise</returns>
        private bool PingEndPoint(string sBaseServiceMappedNmae)
        {
            // The method returns true only when Ping returns normally on an opened factory; every
            // other path, including exceptions, leaves it false.
            bool bWellDone = false;
            DuplexChannelFactory<ISyncManager> pipeFactory = null;
            NetNamedPipeBinding pipeBinding = null;
            ISyncManager syncManagerProxy = null;
            CallbackReciever callback = null;

            try
            {
                do
                {
                    // A callback instance is required because DuplexChannelFactory needs a
                    // callback object to build a duplex channel, even though this one ignores
                    // every call.
                    callback = new CallbackReciever();

                    pipeBinding = new NetNamedPipeBinding();
                    pipeBinding.SendTimeout = TimeSpan.MaxValue;
                    pipeBinding.ReceiveTimeout = TimeSpan.MaxValue;
                    pipeBinding.HostNameComparisonMode = HostNameComparisonMode.Exact;
                    // The binding name and the target address both follow the same rule: an empty
                    // argument selects the configured service name and PipeEndpointUri, otherwise
                    // the given name is used.
                    pipeBinding.Name = string.IsNullOrEmpty(sBaseServiceMappedNmae) ? PipeServiceName : sBaseServiceMappedNmae;

                    if (string.IsNullOrEmpty(sBaseServiceMappedNmae))
                    {
                        pipeFactory = new DuplexChannelFactory<ISyncManager>(callback, pipeBinding, new EndpointAddress(PipeEndpointUri));
                    }
                    else
                    {
                        pipeFactory = new DuplexChannelFactory<ISyncManager>
                            (callback, pipeBinding, new EndpointAddress(Uri.UriSchemeNetPipe +
                                   "://" + sBaseServiceMappedNmae));
                    }

                    SyncEvents.Log("Duplex Channel Factory now is in State \"" + pipeFactory.State.ToString() + "\", Comparison Mode is \"" + pipeBinding.HostNameComparisonMode.ToString() + "\"", SyncEvents.Type.Default);
                    // A channel is created only from a factory still in Created; CreateChannel
                    // opens the factory, which is why the next check looks for Opened.
                    if (pipeFactory.State == CommunicationState.Created)
                    {
                        syncManagerProxy = pipeFactory.CreateChannel();
                        SyncEvents.Log("Duplex Channel now is in State \"" + ((IClientChannel)syncManagerProxy).State.ToString() + "\"", SyncEvents.Type.Default);
                    }

                    SyncEvents.Log("Duplex Channel Factory now is in State \"" + pipeFactory.State.ToString() + "\"", SyncEvents.Type.Default);
                    try
                    {
                        // If the factory did not reach Opened, Ping is skipped and the method
                        // reports false without an error.
                        if (pipeFactory.State == CommunicationState.Opened)
                        {
                            SyncEvents.Log("Ping: Duplex Channel now is in State \"" + ((IClientChannel)syncManagerProxy).State.ToString() + "\"", SyncEvents.Type.Default);
                            // The channel itself opens on this first call, so connection failures
                            // to the pipe surface here as exceptions.
                            syncManagerProxy.Ping(false);
                            SyncEvents.Log("Ping: Duplex Channel now is in State \"" + ((IClientChannel)syncManagerProxy).State.ToString() + "\"", SyncEvents.Type.Default);
                            bWellDone = true;
                        }
                    }
                    catch (EndpointNotFoundException)
                    {
                        SyncEvents.Log("!Synchronization Host Service cannot Ping itself with Endpoint Not Found Exception.", SyncEvents.Type.Default);
                    }
                    break;
                } while (false);
            }
            catch (Exception ex)
            {
                // Any other failure, including one from creating the factory or channel, is logged
                // with its exception details instead of being rethrown, so StartService keeps
                // running.
                SyncEvents.Log(string.Empty, SyncEvents.Type.Default);
                SyncEvents.Log("!Ping Host End Point failed with Exception", SyncEvents.Type.Default);
                SyncEvents.Log(ex);
            }
            finally
            {
                if (pipeFactory != null)
                    SyncEvents.Log("Fin: Duplex Channel Factory now is in State \"" + pipeFactory.State.ToString() + "\"", SyncEvents.Type.Default);
                if (syncManagerProxy != null)
                    SyncEvents.Log("Fin: Duplex Channel now is in State \"" + ((IClientChannel)syncManagerProxy).State.ToString() + "\"", SyncEvents.Type.Default);
                // The channel is aborted only when the factory is Opened; Abort drops the
                // connection at once with no graceful close exchange.
                if (syncManagerProxy != null && pipeFactory.State == CommunicationState.Opened)
                {
                    ((IClientChannel)syncManagerProxy).Abort();
                }
                if (syncManagerProxy != null)
                    SyncEvents.Log("Fin: Duplex Channel now is in State \"" + ((IClientChannel)syncManagerProxy).State.ToString() + "\"", SyncEvents.Type.Default);
                if (pipeFactory != null)
                {
                    // The factory is aborted in Created or Opened; a factory already Faulted or
                    // Closed is left as it is.
                    if (pipeFactory.State == CommunicationState.Created || pipeFactory.State == CommunicationState.Opened)
                    {
                        pipeFactory.Abort();
                    }
                }
                if (pipeFactory != null)
                    SyncEvents.Log("Fin: Duplex Channel Factory now is in State \"" + pipeFactory.State.ToString() + "\"" + Environment.NewLine, SyncEvents.Type.Default);

                // Clearing the locals drops the references to the factory, callback and proxy
                // after they have been aborted.
                pipeFactory = null;
                callback = null;
                syncManagerProxy = null;
            }

            return bWellDone;
        }

        /// <summary>
        /// Investigates the given pipe host.
        /// </summary>
        /// <param name="sMetaDataHostName">Meta data pipe for pipe client factory</param>
        public static void InvestigateHost(string sMetaDataHostName)
        {
        }

        /// <summary>
        /// This is a callback dummy, reciever does not implement an actual callback, it's is here
        /// only for sake of creating a valid communication.
        /// </summary>
        [ServiceKnownType(typeof(GoogleCalendarInfo))]
        private class CallbackReciever : IStateCallback
        {

            /// <summary>
            /// Every member of this callback class has an empty body, so any callback the service
            /// sends during a ping is accepted and discarded; the ServiceKnownType attribute lets
            /// GoogleCalendarInfo be serialized.
            /// </summary>
            public void UpdateState(int percent, string state)
            {
            }


            public void UpdateConfigOptions(ConfigChangesInfo info)
            {
            }

            public void ReturnResult(SyncCalendarsResult result)
            {
            }

            public void ReturnCalendars(GetCalendarsResult result)
            {
            }

            public void ReturnAccount(GmailAccount result)
            {
            }

            public void ActionResult(object result)
            {
            }

            public void WorkCompleted()
            {

            }

            public void UpdateCurrentDate(string sOnlineCurDate)
            {
            }
        }
        #endregion
    }
}
