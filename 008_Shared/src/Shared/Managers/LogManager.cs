/*
 * Collects timestamped, type-labelled log lines in a static in-memory list. Every add and clear
 * takes the same lock object, so calls from several threads are serialized on the list.
 */
namespace Shared.Managers
{
    using System;
    using System.Collections.Generic;

    public static class LogManager
    {
        private static object mLogMessagesAccess = new Object();
        private static List<String> mLogMessages = new List<String>();

        public static void Initialize()
        {

        }

        /// <summary>
        /// The line is formatted before the lock is taken; only the list update happens under the
        /// lock.
        /// </summary>
        public static void Log(String str, LogMessageType type = LogMessageType.Success)
        {
            String logItem = CreateLogItem(str, type);
            lock (mLogMessagesAccess)
            {
                mLogMessages.Add(logItem);
            }
        }

        /// <summary>
        /// Logged as an Error: the source, the trimmed message, the inner exception's message or
        /// nothing, then the stack trace on a new line.
        /// </summary>
        public static void Log(System.Exception ex)
        {
            Log(String.Format("{0}: {1}\n   InnerException: {2}\n{3}", ex.Source,
                                    ex.Message.Trim(), ex.InnerException != null ? ex.InnerException.Message : String.Empty, ex.StackTrace),
                                                                                            LogMessageType.Error);
        }

        /// <summary>
        /// Current local time as HH:mm:ss, then the type label, then the text; an Error entry is
        /// the time, " Error", two tabs and the message.
        /// </summary>
        public static string CreateLogItem(String str, LogMessageType type)
        {
            return DateTime.Now.ToString("HH:mm:ss") + GetTextByType(type) + str;
        }

        /// <summary>
        /// Labels are padded with tabs so the messages line up; any other value, such as 0, gets
        /// blank spaces instead of a word.
        /// </summary>
        public static string GetTextByType(LogMessageType type)
        {
            LogMessageType messageType = type;
            switch (messageType)
            {
                case LogMessageType.Error:
                    return " Error\t\t";
                case LogMessageType.Success:
                    return " Success\t";
                case LogMessageType.Warning:
                    return " Warning\t";
                default:
                    return "        \t";
            }
        }

        public static void Clear()
        {
            lock (mLogMessagesAccess)
            {
                mLogMessages.Clear();
            }
        }

    }
}
