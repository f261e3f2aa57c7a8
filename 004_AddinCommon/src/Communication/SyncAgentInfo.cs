/*
 * Wraps one launched sync agent process together with a callback that runs once when the process
 * ends. StartProcess hooks the Exited event and a 5-second polling timer before starting the
 * process, so that either path, or a call to CheckProcessAlive, reaches ProcessExited.
 * ProcessExited runs the callback a single time and then sets IsCallbackCompleted, which the
 * launcher reads.
 */
using Addin.Common.Core;
using System;
using System.Diagnostics;
using System.Timers;

namespace Addin.Common.Communication
{
	public class SyncAgentInfo : IDisposable
	{
		public Process Process { get; set; }
		public Action Callback { get; set; }
		public string Arguments { get; set; }

		public bool IsCallbackCompleted { get; private set; }

		object lockCallbackObject = new object();
		Timer processCheckTimer = new Timer(5000);

		public SyncAgentInfo(Process process, Action callback, string arguments)
		{
			Process = process;
			Callback = callback;
			Arguments = arguments;
			IsCallbackCompleted = false;
		}


		public bool StartProcess()
		{
			Process.Exited += (sender, args) => ProcessExited();

			processCheckTimer.Elapsed += (sender, args) =>
				{
					if (Process == null || !Utility.CheckIfProcessRunning(Process.Id))
						ProcessExited();
				};

			if (Process.Start())
			{
				processCheckTimer.Start();
				return true;
			}
			else
				return false;
		}

		public bool CheckProcessAlive(string processName, string arguments)
		{
			if (Process == null || !Utility.CheckIfProcessRunning(Process.Id) || !Utility.CheckIfProcessRunningByName(Process.Id, processName, arguments))
			{
				ProcessExited();
				return false;
			}
			return true;
		}


		/// <summary>
		/// This can be entered at the same time from the Exited event and from the timer thread.
		/// Because the flag is checked and set inside the lock, repeat calls cannot run the
		/// callback again.
		/// </summary>
		private void ProcessExited()
		{
			processCheckTimer.Stop();
			lock (lockCallbackObject)
			{
				if (!IsCallbackCompleted && Callback != null)
				{
					Callback();
				}
				IsCallbackCompleted = true;
			}
		}


		public void Dispose()
		{
			Process = null;
			Callback = null;
		}
	}
}
