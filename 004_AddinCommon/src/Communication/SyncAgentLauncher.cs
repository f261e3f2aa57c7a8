/*
 * Starts the external sync agent executable and keeps a static registry of running agents, keyed
 * by their argument string, so the same sync request cannot run twice at once. RunProcess builds
 * the arguments through PrepareArguments. It refuses to launch when a matching agent is still
 * running, and otherwise starts a new SyncAgentInfo and records it. The in-progress properties
 * first purge entries whose callback has completed. They then look for a key that has the given
 * command and is bound to the current settings database. lockProcessInfoAccess guards the registry
 * during purge and launch.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using Addin.Common.Configuration;
using Addin.Common.Core;
using InstallHelpers;
using RalneLia.Factories.Outlook;
using Shared;
using Shared.Extensions;
using Shared.InstallHelpers;
using WPFControls.Dialogs;
using OutlookInfo = Shared.InstallHelpers.OutlookInfo;

namespace Addin.Common.Communication
{
	public class SyncAgentLauncher
	{
		/// <summary>
		/// Keys are PrepareArguments output with -s and --silent removed, so two requests that
		/// differ only in silence share one entry.
		/// </summary>
		static Dictionary<string, SyncAgentInfo> runningAgents = new Dictionary<string, SyncAgentInfo>();
		static object lockProcessInfoAccess = new object();


		private static string SyncAgentPath
		{
			get
			{
				// The agent build matches the bitness of the host process; for example, a 64-bit
				// host yields OutlookGmailSync.x64.exe.
				string destinationFileName = string.Format("OutlookGmailSync.{0}.exe", Environment.Is64BitProcess ? "x64" : "x86");
				string applicationFolderPath = Settings.ApplicationFolderPath;

				return Path.Combine(applicationFolderPath, destinationFileName);
			}
		}

		/// <summary>
		/// When the Centennial local cache is active, the working folder part of the path is
		/// swapped for the Centennial one. The swapped path is used only if both files exist;
		/// otherwise the instance path is returned unchanged.
		/// </summary>
		private static string GetEffectiveSettingsDBFilePath()
		{
			string instanceSettingsDBFilePath = Settings.Instance.SettingsDBFilePath;
			if (OutlookInfo.CentennialLocalCache)
			{
				string centennialLocalCacheSettingsDBFilePath = instanceSettingsDBFilePath.Replace(OutlookInfo.AddinWorkingFolder, OutlookInfo.CentennialAddinWorkingFolder);
				if (File.Exists(instanceSettingsDBFilePath) && File.Exists(centennialLocalCacheSettingsDBFilePath))
					instanceSettingsDBFilePath = centennialLocalCacheSettingsDBFilePath;
			}
			return instanceSettingsDBFilePath;
		}

		public static bool IsContactsSyncInProgress
		{
			get
			{
				RemoveCompletedProcessesFromRunningAgents();
				string settingsDBFilePath = GetEffectiveSettingsDBFilePath();
				// Keys begin with the command name and embed the quoted database path, so the
				// match is a prefix test plus a substring test.
				return runningAgents.Keys.Any(x => x.StartsWith("sync-contacts") && x.Contains(settingsDBFilePath));
			}
		}

		public static bool IsCalendarsSyncInProgress
		{
			get
			{
				RemoveCompletedProcessesFromRunningAgents();
				string settingsDBFilePath = GetEffectiveSettingsDBFilePath();
				return runningAgents.Keys.Any(x => x.StartsWith("sync-calendars") && x.Contains(settingsDBFilePath));
			}
		}

		public static bool IsTasksSyncInProgress
		{
			get
			{
				RemoveCompletedProcessesFromRunningAgents();
				string settingsDBFilePath = GetEffectiveSettingsDBFilePath();
				return runningAgents.Keys.Any(x => x.StartsWith("sync-tasks") && x.Contains(settingsDBFilePath));
			}
		}


		/// <summary>
		/// Completed entries are disposed and collected first and removed afterwards, because the
		/// dictionary cannot be modified while it is being enumerated.
		/// </summary>
		private static void RemoveCompletedProcessesFromRunningAgents()
		{
			lock (lockProcessInfoAccess)
			{
				List<string> keysToRemove = new List<string>();
				foreach (var pair in runningAgents)
				{
					if (pair.Value.IsCallbackCompleted)
					{
						pair.Value.Dispose();
						keysToRemove.Add(pair.Key);
					}
				}
				foreach (string key in keysToRemove)
				{
					runningAgents.Remove(key);
				}
			}
		}

		/// <summary>
		/// Produces the command followed by space-separated key "value" pairs. These come from the
		/// caller's parameters, --db-path unless skipped, --outlookVersion and --profile.
		/// Dictionary.Add throws if a caller parameter already uses one of those added keys.
		/// </summary>
		private static string PrepareArguments(string command, Dictionary<string, string> parameters,
			List<string> excludeParams = null, bool skipDBPath = false, bool fLogEvents = false)
		{
			Dictionary<string, string> dicParameters = new Dictionary<string, string>();

			if (parameters != null)
				foreach (var parameter in parameters)
					dicParameters.Add(parameter.Key, parameter.Value);

			if (!skipDBPath)
				dicParameters.Add("--db-path", GetEffectiveSettingsDBFilePath());

			var profileName = OutlookFactory.CurrentProfileName;
			var outlookVersion = OutlookFactory.OutlookVersion;
			dicParameters.Add("--outlookVersion", outlookVersion);
			// Logs the empty profile only when asked, and RunProcess asks in just one of its two
			// calls, so the message appears once per launch.
			if (String.IsNullOrEmpty(profileName) & fLogEvents)
				InstallLogger.LogExtended(String.Format(" + !ERROR ! : Outlook profile name is empty ({2})!{0}{1}", Environment.NewLine, OutlookFactory.OverviewInfo, command), false);
			dicParameters.Add("--profile", profileName);


			// Exclusion compares the trimmed, lower-cased key, so excludeParams entries must be
			// lower case. For example, a key written " -S" is dropped when excludeParams holds
			// "-s".
			var parametersString = string.Join(" ", from x in dicParameters
													where excludeParams == null || !excludeParams.Contains(x.Key.Trim().ToLower())
													select string.Format("{0} \"{1}\"", x.Key, x.Value));


			return string.Format("{0} {1}", command, parametersString);
		}

		/// <summary>
		/// Everything, including diagnostics, runs under the registry lock, so checking for a
		/// duplicate and registering the new agent cannot interleave with another caller.
		/// </summary>
		internal static void RunProcess(string command, Dictionary<string, string> parameters = null, Action callback = null, bool silent = false, bool skipDBPath = false, bool showerrors = false)
		{
			try
			{
				lock (lockProcessInfoAccess)
				{
					// The diagnostic block has its own catch, so a failure to read Outlook details
					// is logged without stopping the launch.
					try
					{
						string applicationVersion = OutlookFactory.Application.Version;
						var outlookVersion = OutlookInfo.UpdateOutlookInfoFromSystem();
						var currentStatus = (OutlookInfo.AddinLocalCacheStates)OutlookInfo.IsInLocalCache;
						string localcache = "Undefined";
						switch (currentStatus)
						{
							case OutlookInfo.AddinLocalCacheStates.NoWorkingFolderFound:
								localcache = "Failed to find Working Folder";
								break;
							case OutlookInfo.AddinLocalCacheStates.BothWorkingFoldersFound:
								localcache = "Standart and Centennial working folders are exists";
								break;
							case OutlookInfo.AddinLocalCacheStates.DefaultWorkingFolderFound:
								localcache = "Standart working folder is exists only";
								break;
							case OutlookInfo.AddinLocalCacheStates.CentennialWorkingFolderFound:
								localcache = "Noone working folders found";
								break;
						}

						InstallLogger.LogExtended(string.Format(
								"SyncAgentLauncher.RunProcess check Application object:" +
								"{0}- action: {1}" +
								"{0}- Centennial local cache check: {2} ({8})" +
								"{0}- Outlook version: {3}/{4}" +
								"{0}- CentennialLocalCache: {6}" +
								"{0}- OutlookStoreVersion: {7}" +
								"{0}- Default Outlook application is CentennialStore: {9} ({11})" +
								"{0}- Outlook process exe is CentennialStore: {10} ({12})" +
								"{0}- CentennialVersionDesc: {13}"
							, Environment.NewLine
							, command
							, localcache
							, applicationVersion
							, outlookVersion
							, string.Empty
							, OutlookInfo.CentennialLocalCache
							, OutlookInfo.OutlookStoreVersion
							, (int)currentStatus
							, OutlookInfo.IsPathFromCentennialStore(OutlookInfo.OutlookAppDefaultLocation)
							, OutlookInfo.IsPathFromCentennialStore(OutlookInfo.OutlookProcessFileName)
							, OutlookInfo.OutlookAppDefaultLocation
							, OutlookInfo.OutlookProcessFileName
							, OutlookInfo.CentennialVersionDesc
							), false);
					}
					catch (Exception ex)
					{
						InstallLogger.LogExtended(string.Format("!SyncAgentLauncher.RunProcess check Application object failed ({1}): {0}", ex.Message, command), false);
					}

					// The first string keeps every parameter and is passed to the agent. The
					// second drops the silent flags and serves as the registry key.
					string argumentsWithoutSilent = PrepareArguments(command, parameters, skipDBPath: skipDBPath, fLogEvents: true);
					string argumentsWithSilent = PrepareArguments(command, parameters, new List<string>() { "-s", "--silent" }, skipDBPath: skipDBPath);

					if (runningAgents.ContainsKey(argumentsWithSilent))
					{
						var syncAgentInfo = runningAgents[argumentsWithSilent];
						int procId = syncAgentInfo?.Process?.Id ?? 0;
						// CheckProcessAlive may find the agent gone and run its callback, which
						// flips IsCallbackCompleted before the next check.
						if (!syncAgentInfo.IsCallbackCompleted)
						{
							InstallLogger.LogExtended(string.Format("INFO: {3} ({0}) [{1}] - \"Sync Task is already in progress\", {2}", command, procId, runningAgents.Count, "SyncAgentLauncher.RunProcess"), false);
							if (!syncAgentInfo.CheckProcessAlive("OutlookGmailSync", argumentsWithSilent))
							{
								InstallLogger.LogExtended(string.Format("INFO: {2} ({0}) [{1}] - \"Sync Task not found in progress and disposed\"", command, procId, "SyncAgentLauncher.RunProcess"), false);
							}
						}
						// If the callback is still not completed, the agent is taken to be
						// running: warn unless silent, and return without starting another.
						if (!syncAgentInfo.IsCallbackCompleted)
						{
							InstallLogger.LogExtended(string.Format("WARNING: {3} ({0}) [{1}] - \"Sync Task is already in progress\", {2}", command, syncAgentInfo?.Process?.Id, Utility.GetProcessNameById(procId), "SyncAgentLauncher.RunProcess"), false);
							if (!silent)
							{
								try
								{
									Action doWarning = () =>
									{
										SimpleDialog.ShowError("task-is-already-in-progress".Translate("Task is already in progress"));
									};
									if (!System.Windows.Threading.Dispatcher.CurrentDispatcher.Thread.Equals(System.Threading.Thread.CurrentThread))
										System.Windows.Threading.Dispatcher.CurrentDispatcher.Invoke(doWarning);
									else
										doWarning();
								}
								catch (Exception ex)
								{
									string warningFailedWarning = string.Format("WARNING: {1} ({0}) - failed to show warning message \"Task is already in progress\"", command, "SyncAgentLauncher.RunProcess");
									InstallLogger.LogExtended(warningFailedWarning, false);
									Settings.WriteExceptionLogFile(new Exception(warningFailedWarning, ex));
								}
							}
							return;
						}
						// A completed entry is disposed and removed so the new agent can be added
						// under the same key.
						runningAgents[argumentsWithSilent].Dispose();
						runningAgents.Remove(argumentsWithSilent);
					}

					string path = SyncAgentPath;

					// EnableRaisingEvents is needed for the Exited handler in SyncAgentInfo to
					// fire. Using no shell and no window keeps the agent hidden.
					SyncAgentInfo synchProcessInfo = new SyncAgentInfo(new System.Diagnostics.Process
					{
						StartInfo = new System.Diagnostics.ProcessStartInfo(path, argumentsWithoutSilent)
						{
							UseShellExecute = false,
							CreateNoWindow = true
						},
						EnableRaisingEvents = true
					}, callback, argumentsWithoutSilent);

					// The agent is registered only when Start reports success, so a failed start
					// leaves no entry to block later attempts.
					if (synchProcessInfo.StartProcess())
					{
						runningAgents.Add(argumentsWithSilent, synchProcessInfo);

						InstallLogger.LogExtended(string.Format("Outlook.SyncAgentLauncher.RunProcess [{1}]: {0}", argumentsWithoutSilent, synchProcessInfo.Process.Id), false);
					}
				}
			}
			catch (Exception ex)
			{
				// Write failure to log
				InstallLogger.Log(string.Format("!SyncAgentLauncher.RunProcess failed ({1}): {0}", ex.Message, command), true);
				Settings.WriteExceptionLogFile(
					new Exception(string.Format("SyncAgentLauncher.RunProcess failed ({0})!", command), ex));

				// Display a warning to the user
				if (!silent | showerrors)
				{
					// When not silent, or when showerrors forces it, the failure is recorded as a
					// new log session with two events. The dialog then points the user to the
					// event log.
					long syncSessionKey = Settings.Instance.NewLogSession(command);
					string messageErrorSessionStart = string.Format("Failed to start new \"{0}\" process.", command);
					Settings.Instance.AddLogEvent(syncSessionKey, messageErrorSessionStart);
					Settings.Instance.AddLogEvent(syncSessionKey, ex.Message);

					Action doWarning = () =>
					{
						SimpleDialog.ShowError("Could not start sync process. Please check \"View event logs\" for details.");
					};
					if (!System.Windows.Threading.Dispatcher.CurrentDispatcher.Thread.Equals(System.Threading.Thread.CurrentThread))
						System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(doWarning);
					else
						doWarning();
				}
			}
		}
	}
}
