/*
 * Collects progress, status messages and error details from sync code and forwards them to
 * optional delegates that a host wires up. Progress is a percentage held in Completeness, and each
 * state update stores it together with the last state text, so a later percentage change can
 * resend that text. Without delegates, state and callback messages go nowhere, while error details
 * are kept in ErrorsList. Derived loggers also get helpers for item-count messages, total-time
 * messages, a per-sync merge-details file path and running work on a parent window's dispatcher.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using Shared.Core;
using Shared.Extensions;
using Shared.Managers;

namespace OutlookGmailSync.Core
{ 
    public class Logger : ILogger
    {
        #region Properties

        public int Laboriousness { get; set; }

        public int Completeness { get; set; }

        public System.Windows.Threading.DispatcherObject Parent { get; set; }

        public Action<int, string> LogCurrentStateAction { get; set; }

        public Action<int, string> SendCallbackAction { get; set; }

        public Action<string> ShowTrayMessageAction { get; set; }

        public Action<string, string> AddErrorDetailAction { get; set; }

        public Func<bool> ActionCanceled { get; set; }

        protected string mMergeDetailsFilePath { get; set; }

        #endregion

        #region Variables

        private string mLastStateString = string.Empty;
        public List<Tuple<String,String>> ErrorsList = new List<System.Tuple<string, string>>();

        #endregion

        #region Constructor

        public Logger()
        {
            LogCurrentStateAction = null;
            SendCallbackAction = null;
            ShowTrayMessageAction = null;
            mMergeDetailsFilePath = null;
            Completeness = 0;
            // Defaults to returning false so callers can test for cancellation without a null
            // check.
            ActionCanceled = () => { return false; };
        }

        #endregion

        #region Methods

        public void LogCurrentState(string state)
        {
            if (LogCurrentStateAction != null)
            {
                // When the delegate is bound to another ILogger, that logger's percentage is
                // reused, so a child logger reports its parent's progress instead of its own;
                // otherwise the local Completeness is used. Either way the value is then stored
                // here as Completeness.
                var parentLogger = LogCurrentStateAction.Target as ILogger;
                LogCurrentState((parentLogger == null) ? Completeness : parentLogger.Completeness, state);
            }
        }

        public void LogCurrentStateWithEllipsis(string state)
        {
            state = $"{state} ...";
            LogCurrentState(state);
        }

        public void LogCurrentStateWithEllipsis(int percent, string state)
        {
            state = $"{state} ...";
            LogCurrentState(percent, state);
        }

        public void LogCurrentStateWithDot(string state)
        {
            state = $"{state}.";
            LogCurrentState(state);
        }

        public void LogCurrentStateWithDot(int percent, string state)
        {
            state = $"{state}.";
            LogCurrentState(percent, state);
        }

        public void SetCompletness(int percent)
        {
            // Resends the last state text with the new percentage, so a step logged at 40 is sent
            // again with the same text at 60.
            LogCurrentState(percent, this.mLastStateString);
        }

        public void LogCurrentState(int percent, string state)
        {
            Completeness = percent;
            mLastStateString = state;
            if (LogCurrentStateAction != null)
            {
                LogCurrentStateAction(Completeness, state);
            }
        }

        public void SendCallback(string message)
        {
            if (SendCallbackAction != null)
            {
                SendCallbackAction(Completeness, message);
            }
            LogCurrentState(message);
        }

        protected void SendTotalTimeCallback(Profiler pr)
        {
            // Uses the Minutes, Seconds and Milliseconds parts of the elapsed time, so 1 min 5 s
            // 30 ms gives the translated "Total time" followed by 01:05.030.
            SendCallback(String.Format("{3} {0:D2}:{1:D2}.{2:D3}",
                pr.GetElapsed().Minutes,
                pr.GetElapsed().Seconds,
                pr.GetElapsed().Milliseconds,
                 "Total time".Translate()));
        }

        protected string GenerateItemsMessage(string message, int itemsCount, bool skipIfNull = true)
        {
            if (skipIfNull && itemsCount == 0)
            {
                return "";
            }

            // A count of 1 takes the singular word and any other count the plural, so ("copied",
            // 3) gives "3 items copied" with item or items translated.
            return string.Format("{0} {1} {2}",
                itemsCount,
                (itemsCount == 1)
                    ? "item".Translate()
                    : "items".Translate(),
                message);
        }

        protected void SendCallback(string message, int itemsCount, bool skipIfNull = true)
        {
            if (skipIfNull && itemsCount == 0)
            {
                return;
            }

            // After the early return this is false only for a negative count with skipIfNull set,
            // in which case the raw message is sent without a count.
            if (!skipIfNull || itemsCount > 0)
            {
                message = GenerateItemsMessage(message, itemsCount, skipIfNull);
            }

            if (SendCallbackAction != null)
            {
                SendCallbackAction(Completeness, message);
            }
            LogCurrentState(message);
        }

        public void AddErrorDetail(string message, string stackTrace)
        {
            // Details go either to the delegate or to ErrorsList, never both.
            if (AddErrorDetailAction != null)
            {
                AddErrorDetailAction(message, stackTrace);
            }
            else
            {
                //create own 
                ErrorsList.Add(new Tuple<string, string>(message, stackTrace));
            }
        }

        public void ShowTrayMessage(string message)
        {
            if (ShowTrayMessageAction != null &&
                !string.IsNullOrWhiteSpace(message))
            {
                ShowTrayMessageAction(message);
            }
        }

        protected void InitializeMergeDetailsDirectory(SyncSettings settings, string fileName)
        {
            // Combine path
            mMergeDetailsFilePath = System.IO.Path.Combine(settings.SettingsFolderPath, "MergeDetails");

            // Create all necessary directories if they does not exist
            if (!Directory.Exists(mMergeDetailsFilePath))
            {
                Directory.CreateDirectory(mMergeDetailsFilePath);
            }

            // Each invalid file-name character is replaced by its code as four hex digits, so
            // "a:b" becomes "a003Ab"; after this the field holds the full file path, not the
            // directory.
            fileName = System.IO.Path.GetInvalidFileNameChars().Aggregate(fileName, (current, c) => current.Replace(c.ToString(), Convert.ToInt32(c).ToString("X4")));

            mMergeDetailsFilePath = System.IO.Path.Combine(mMergeDetailsFilePath, fileName);
        }

        /// <summary>
        /// Invokes a given action on parent window thread
        /// </summary>
        /// <param name="action">Action to be executed</param>
        protected void ParentInvoke(Action action)
        {
            if(Parent != null)
            {
                // Runs synchronously on the parent's UI thread; with no Parent set, the action is
                // not run at all.
                Parent.Dispatcher.Invoke(action);
            }
        }

        #endregion
    }
}
