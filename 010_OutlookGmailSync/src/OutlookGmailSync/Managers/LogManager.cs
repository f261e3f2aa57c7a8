using System;
using System.Windows.Forms;
using Shared.Managers;

namespace OutlookGmailSync.Managers
{
    /// <summary>
    /// Keeps log lines in a static in-memory List&lt;string&gt; that grows until Clear.
    /// List&lt;string&gt; gives no thread safety of its own.
    /// </summary>
    public static class LogManager
    {
        /// <summary> Initialize a Log manager </summary>
        public static void Initialize()
        {
        }

        /// <summary> Log a message with type </summary>
        /// <param name="str">Message string</param>
        /// <param name="type">Type of message</param>
        public static void Log(string str, LogMessageType type = LogMessageType.Success)
        {
            var logItem = CreateLogItem(str, type);
            mLogMessages.Add(logItem);
        }

        /// <summary> Log a Google Request exception </summary>
        /// <param name="ex">Exception</param>
        public static void Log(Google.GData.Client.GDataRequestException ex)
        {
            // A null ResponseString is replaced with an empty string, so the block keeps the same
            // layout.
            Log(string.Format("\n{0}\nResponse:\n{1}\nStack Trace:\n{2}", ex.Message.Trim(), ex.ResponseString != null ? ex.ResponseString : string.Empty, ex.StackTrace), LogMessageType.Error);
        }

        /// <summary> Log a Google Invalid Credentials exception </summary>
        /// <param name="ex">Exception</param>
        public static void Log(Google.GData.Client.InvalidCredentialsException ex)
        {
            Log(string.Format("\n{0}\nStack Trace:\n{1}", ex.Message.Trim(), ex.StackTrace), LogMessageType.Error);
        }
     
        /// <summary> Log a general exception </summary>
        /// <param name="ex">Exception</param>
        public static void Log(Exception ex)
        {
            // Only the inner exception's message is kept, not its stack trace or any deeper inner
            // exceptions.
            Log(string.Format("{0}: {1}\n   InnerException: {2}\n{3}", ex.Source, ex.Message.Trim(), ex.InnerException != null ? ex.InnerException.Message : string.Empty, ex.StackTrace), LogMessageType.Error);
        }

        /// <summary> Return a created log item </summary>
        /// <param name="str">Message string</param>
        /// <param name="type">Type of message</param>
        /// <returns>Created item</returns>
        public static string CreateLogItem(string str, LogMessageType type)
        {
            // Local time without a date, e.g. "14:05:09 Error\t\tmessage".
            return (DateTime.Now).ToString("HH:mm:ss") + GetTextByType(type) + str;
        }

        /// <summary> Return text description of message type </summary>
        /// <param name="type">Message type</param>
        /// <returns>Text description</returns>
        public static string GetTextByType(LogMessageType type)
        {
            switch (type)
            {
                case LogMessageType.Error:
                    // With 8-column tabs every type ends at column 24. "HH:mm:ss" is 8 characters,
                    // and " Error" is too short for one tab, so it takes two.
                    return " Error\t\t";

                case LogMessageType.Success:
                    return " Success\t";

                case LogMessageType.Warning:
                    return " Warning\t";

                default:
                    return "        \t";
            }
        }

        /// <summary> Clear log </summary>
        public static void Clear()
        {
            mLogMessages.Clear();
        }

        static System.Collections.Generic.List<string> mLogMessages = new System.Collections.Generic.List<string>();
    }
}
