/*
 * Hosts the synchronization service over a named pipe and logs each step of its startup. The
 * constructor builds the host and the binding, and StartService adds the endpoint, opens the host
 * and then checks through the shared-memory lookup that the host is mapped. If it is not mapped,
 * StartService throws. Otherwise it fires the started event, sends a self-ping when wildcard hosts
 * are found, and logs every wildcard pipe host that is detected. Stop closes the host.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;

using Shared.Managers;
using Ionic.Zip;
using Shared.Communication;
using Shared.Core;
using OutlookGmailSync.Managers;
using OutlookGmailSync.Dialogs;

namespace OutlookGmailSync.Core
{
    /// <summary>
    /// Every address and name comes from SynchronizationProcessesManager, so the host and any
    /// client that uses the same values meet at the same pipe.
    /// </summary>
    internal class Server
    {
        ServiceHost Host;

        NetNamedPipeBinding PipeBinding;
        string SegmentUri = Shared.Managers.SynchronizationProcessesManager.SegmentUri;
        /// <summary>  
        /// Pipe Address for Host that will be mapped In Shared Address Space  
        /// </summary>
        string BasePipeUri = SynchronizationProcessesManager.BasePipeUri;

        /// <summary>  
        /// Service name for Host that will be mapped In Shared Address Space  
        /// </summary>
        string PipeServiceName = SynchronizationProcessesManager.ServiceName;
        /// <summary>  
        /// Host Service Endpoint Uri for Host Mapped In Shared Address Space  
        /// </summary>
        string PipeEndpointUri = SynchronizationProcessesManager.PipeEndpointUri;

        /// <summary>  
        /// Base Host that will be mapped as In Shared Address Space  
        /// </summary>
        string BaseServiceMappedName = String.Empty;

        public Server()
        {
            // The pipe URI passed here is the base address, and the relative endpoint address
            // added in StartService is resolved against it.
            Host = new ServiceHost(typeof(CommunicationManager),
                                   new Uri[] { new Uri(BasePipeUri) });

            PipeBinding = new NetNamedPipeBinding();
            // The self-ping gives its client binding this same name when no other name is passed,
            // so both sides stay in step.
            PipeBinding.Name = PipeServiceName; // Provides a configuration name for the service endpoint

            //strictly enforced matches between the URI port and the requested hostname.
            PipeBinding.HostNameComparisonMode = HostNameComparisonMode.Exact;
        }

        /// <summary>
        /// Must run after the constructor and before Stop. It throws when Host is null, and also
        /// when the host opened but is not found mapped in shared memory.
        /// </summary>
        public void StartService()
        {
            if (Host != null)
            {
                InternalLogger.Log("Initializing Synchronization Host Service Endpoint: " + PipeServiceName);

                // Needs to happen before Open, because a WCF host cannot take new endpoints once
                // it has been opened.
                Host.AddServiceEndpoint(typeof(ISyncManager), PipeBinding, PipeServiceName);

                InternalLogger.Log("Causing a Communication Object to transition from the Created state into the Opened state" +
                                        ", Comparison Mode is \"" + PipeBinding.HostNameComparisonMode.ToString() + "\"");
                // Moves the host from Created to Opened, after which the pipe accepts requests.
                // Open throws if the pipe address is already in use.
                Host.Open();

                Console.WriteLine("Synchronization Host Service Created and Opened Successfully and now is Available.");
                InternalLogger.Log("Synchronization Host Service Created and Opened Successfully and now is Available, with State \"" +
                                        Host.State.ToString() + "\"");

                string sBaseServiceMappedNmae = "Host Service Available in following endpoints: ";

                // Logs each listen URI followed by ", ", so the line ends with a trailing
                // separator before the newline.
                foreach (var endpoint in Host.Description.Endpoints)
                {
                    sBaseServiceMappedNmae += endpoint.ListenUri.AbsoluteUri.ToString() + ", ";
                }

                sBaseServiceMappedNmae += Environment.NewLine;

                InternalLogger.Log(sBaseServiceMappedNmae);

                string sServiceHostAddress,
                        sMetaHostName,
                        sWildcardHostNames;
                bool bServiceHostIsInitializedInitialized;
                // Reports whether the opened host is visible in shared memory, along with its
                // address, its meta name, whether it is initialized and a list of any wildcard
                // host names.
                bool bServiceIsStartedAndMapped = PipeInSharedMemory.IsHostStartedAndMapped(out sServiceHostAddress,
                                                                                            out sMetaHostName,
                                                                                            out bServiceHostIsInitializedInitialized, 
                                                                                            out sWildcardHostNames);

                if (!bServiceIsStartedAndMapped) throw new Exception("!! Service host is not ready. Host is not mapped in memory.");

                // Format slots: {1} is the state text, {2} is the optional wildcard suffix and {0}
                // ends the line. For example, an initialized host with wildcard "w" ends with:
                // with State "Initialized"; found Wildcard Host(s): w.
                string sServiceOutput = "Synchronization Host Service \"" + sServiceHostAddress +
                                                                            "\" Successfully mapped in memory as \"" + sMetaHostName +
                                                                            "\" with State \"{1}\"{2}{0}";
                InternalLogger.Log(String.Format(sServiceOutput,
                                                    Environment.NewLine,
                                                    bServiceHostIsInitializedInitialized ? "Initialized" : "Not Initialized",
                                                    String.IsNullOrEmpty(sWildcardHostNames) ? String.Empty :
                                                         "; found Wildcard Host(s): " + sWildcardHostNames));
                                        

                InternalLogger.Log("Fire Event - Synchronization Host Service Endpoint ready for Requests processing" + Environment.NewLine);
                // The started event is fired only once the host is open and mapped. Any failure
                // earlier in this method throws before this point is reached.
                SynchronizationProcessesManager.FireEvent(SynchronizationProcessesManager.SyncUtilityStartedEventName);

                // Chekning Connectivity with Service Host using Endpoint
                if (bServiceIsStartedAndMapped && !String.IsNullOrEmpty(sWildcardHostNames)) PingEndPoint(String.Empty);

                // Collects the wildcard hosts again, this time with address and meta name, so each
                // one can be logged as an indented block.
                List<PipeInSharedMemory.PipeDetails> listWildcardHosts =
                    PipeInSharedMemory.CatchWildcardHosts();

                string sCatchWildcardHosts = String.Empty;
                foreach (PipeInSharedMemory.PipeDetails details in listWildcardHosts)
                {
                    sCatchWildcardHosts += Environment.NewLine;
                    sCatchWildcardHosts += "\t\t\t\tLocal Pipe WildHost:";
                    sCatchWildcardHosts += Environment.NewLine + "\t\t\t\t\t";
                    sCatchWildcardHosts += "Address: " + details.sHostAddress;
                    sCatchWildcardHosts += Environment.NewLine + "\t\t\t\t\t";
                    sCatchWildcardHosts += "Meta: " + details.sMetaHostName;
                }

                // When SynchronizationProcessesManager reports that other service as started, a
                // line for it is added to the same warning block.
                if (SynchronizationProcessesManager.IsGarminStarted())
                {
                    sCatchWildcardHosts += Environment.NewLine;
                    sCatchWildcardHosts += "\t\t\t\t\"Garmin Core Update\" service is Started";
                }

                // The warning is written only when at least one wildcard host or the started
                // service was found. If neither was found, nothing is logged here.
                if (!String.IsNullOrEmpty(sCatchWildcardHosts))
                {
                    sCatchWildcardHosts += Environment.NewLine;
                    InternalLogger.Log("!!! Pipe WildCard Host is Found which can" +
                                        " completely blocking all listeners that are using a local scope: " +
                                            sCatchWildcardHosts);
                }

                InternalLogger.Log(SegmentUri + " Service Host Initialization is finished.");
            }
            else throw new Exception("Service host is not ready. Host is null.");
        }

        /// <summary>
        /// Close moves the host to Closed and lets calls already in progress finish. The state
        /// logged afterwards shows the result.
        /// </summary>
        public void Stop()
        {
            InternalLogger.Log("Causing a Communication Object to transition from it's Current state into the Closed state");

            if (Host != null) Host.Close();

            InternalLogger.Log("Synchronization Host Service with State \"" +
                                    Host.State.ToString() + "\" now");
        }

        private bool PingEndPoint(String sBaseServiceMappedNmae)
        {
            bool bPingSuccessful = false;

            DuplexChannelFactory<Shared.Communication.ISyncManager> channelFactory = null;

            NetNamedPipeBinding binding = null;
            CallbackReciever callback = null;
            Shared.Communication.ISyncManager client = null;

            try
            {
                // A duplex factory needs an instance that implements the callback contract.
                // CallbackReciever ignores everything it receives.
                callback = new CallbackReciever();

                binding = new NetNamedPipeBinding();
                // With no send or receive timeout, the Ping call waits for as long as the host
                // takes to answer.
                binding.SendTimeout = TimeSpan.MaxValue;
                binding.ReceiveTimeout = TimeSpan.MaxValue;
                binding.HostNameComparisonMode = HostNameComparisonMode.Exact;

                binding.Name = String.IsNullOrEmpty(sBaseServiceMappedNmae) ? PipeServiceName : sBaseServiceMappedNmae;

                if (String.IsNullOrEmpty(sBaseServiceMappedNmae))
                    channelFactory = new DuplexChannelFactory<ISyncManager>(callback, binding,
                                                    new EndpointAddress(PipeEndpointUri));
                else
                    channelFactory = new DuplexChannelFactory<ISyncManager>(callback, binding,
                                        new EndpointAddress(Uri.UriSchemeNetPipe + "://" +
                                        sBaseServiceMappedNmae));

                InternalLogger.Log("Duplex Channel Factory now is in State \"" +
                                    channelFactory.State.ToString() + "\", Comparison Mode is \"" + binding.HostNameComparisonMode.ToString() + "\"");

                // CreateChannel opens a factory that is still in the Created state, so the Opened
                // check below is what lets the ping run.
                if (channelFactory.State == CommunicationState.Created)
                {
                    client = channelFactory.CreateChannel();

                    InternalLogger.Log("Duplex Channel now is in State \"" +
                                        (client as IClientChannel).State.ToString() + "\"");
                }
                InternalLogger.Log("Duplex Channel Factory now is in State \"" +
                                    channelFactory.State.ToString() + "\"");
                try
                {
                    if (channelFactory.State == CommunicationState.Opened)
                    {
                        InternalLogger.Log("Ping: Duplex Channel now is in State \"" +
                                             (client as IClientChannel).State.ToString() + "\"");
                        // Only reached when the factory is Opened. A missing endpoint lands in the
                        // catch below, and any other exception falls through to the outer catch,
                        // which logs it in full.
                        client.Ping(false);

                        InternalLogger.Log("Ping: Duplex Channel now is in State \"" +
                                             (client as IClientChannel).State.ToString() + "\"");
                        bPingSuccessful = true;
                    }
                }
                catch (EndpointNotFoundException)
                {
                    InternalLogger.Log("!Synchronization Host Service cannot Ping itself" +
                                            " with Endpoint Not Found Exception.");
                }
            }
            catch (Exception ex)
            {
                // The empty line separates the exception dump from the log entries before it.
                InternalLogger.Log(String.Empty);
                InternalLogger.Log("!Ping Host End Point failed with Exception");
                InternalLogger.Log(ex);
            }
            finally
            {
                if (channelFactory != null)
                    InternalLogger.Log("Fin: Duplex Channel Factory now is in State \"" +
                                    channelFactory.State.ToString() + "\"");
                if (client != null)
                    InternalLogger.Log("Fin: Duplex Channel now is in State \"" +
                                     (client as IClientChannel).State.ToString() + "\"");

                // Abort tears down the channel at once without waiting for a graceful close, so
                // this cleanup does not block.
                if (client != null &&
                    channelFactory.State == System.ServiceModel.CommunicationState.Opened)
                {
                    (client as IClientChannel).Abort();
                }

                if (client != null)
                    InternalLogger.Log("Fin: Duplex Channel now is in State \"" +
                                    (client as IClientChannel).State.ToString() + "\"");

                // Aborts the factory in both the Created and Opened states, so it is released
                // whether or not the ping ran.
                if (channelFactory != null)
                    if (channelFactory.State == CommunicationState.Created ||
                        channelFactory.State == System.ServiceModel.CommunicationState.Opened)
                        channelFactory.Abort();

                if (channelFactory != null)
                    InternalLogger.Log("Fin: Duplex Channel Factory now is in State \"" +
                                   channelFactory.State.ToString() + "\"" +
                                   Environment.NewLine);

                channelFactory = null;
                callback = null;
                client = null;
            }
            return bPingSuccessful;
        }

        /// <summary>
        /// Has only empty methods, because the self-ping needs a callback endpoint but not the data
        /// the host sends back.
        /// </summary>
        private class CallbackReciever : IStateCallback
        {
            public CallbackReciever()
            {
                // nothing to do now
            }

            /// <summary> Call back to updating state </summary>
            /// <param name="percent">Percent of completion</param>
            /// <param name="state">State of Synchronization process</param>
            public void UpdateState(int percent, string state)
            {
                // nothing to do now
            }

            /// <summary> Call back to update config options </summary>
            /// <param name="info">Options changed by the host</param>
            public void UpdateConfigOptions(ConfigChangesInfo info)
            {
                // nothing to do now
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
    }
}
