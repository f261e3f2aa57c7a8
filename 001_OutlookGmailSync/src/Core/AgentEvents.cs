using System;
using System.IO;
using Shared.Managers;
using OutlookGmailSync.Managers;

namespace OutlookGmailSync.Core
{
  /// <summary>
  /// The Agent logger
  /// </summary>
  class AgentEvents : SyncEvents
  {
    /// <summary>
    /// Logs the specified message.
    /// </summary>
    /// <param name="message">The message.</param>
    public new static void Log(string message)
    {
      // Always logs with the forced default type and console output to the agent log file.
      SyncEvents.Log(message, Type.DefaultForced, true, logFileName, logFileAccessMutex);
    }

    /// <summary>
    /// Logs the synchronization specified message with small appication
    /// </summary>
    /// <param name="message">The message.</param>
    public new static void LogSml(string message)
    {
    }

    /// <summary>
    /// Logs the specified message.
    /// </summary>
    /// <param name="message">The message.</param>
    /// <param name="lType">Type of the l.</param>
    /// <param name="writeToConsole">if set to <c>true</c> [write to console].</param>
    /// <param name="logFilePath">The log file path.</param>
    public static void Log(string message, Type lType = Type.Default, bool writeToConsole = true, string logFilePath = null)
    {
      // The logFilePath argument is not used; every message goes to the agent log file.
      SyncEvents.Log(message, lType, writeToConsole, logFileName, logFileAccessMutex);
    }

    /// <summary>
    /// Cleanups this instance.
    /// </summary>
    public static void Cleanup()
    {
      try
      {
        // Waits up to 5000 ms for the named global mutex so that trimming the file does not
        // overlap other writers.
        using (new SingleGlobalInstance(logFileAccessMutex, 5000))
        {
          // Trims the log to acceptableLinesNumber (800) lines.
          FileManager.CutFile(logFileName, acceptableLinesNumber);
        }
      }
      catch (Exception ex)
      {
        var resEx = new Exception("ERROR: exception with AgentEvents.Cleanup()", ex);
        // A failed cleanup is written to the exception log rather than thrown.
        Utility.WriteExceptionLogFile(resEx);
      }
    }

    /// <summary>
    /// The acceptable lines number
    /// </summary>
    static int acceptableLinesNumber = 800;
    /// <summary>
    /// The log file name
    /// </summary>
    protected static string logFileName = System.IO.Path.Combine(logFolderName, @"AgentEvents.log");
    /// <summary>
    /// The log file access mutex
    /// </summary>
    protected static string logFileAccessMutex = String.Format(@"Global\{{{0}}}", "OL4GM-AGENTEVENTS-E1C01827-17E7-40A1-9B5E-D5681DB0F666");
  }
}
