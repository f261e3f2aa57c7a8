/*
 * Passes progress percents, status text and error details to whichever handlers are assigned to
 * its three Action properties. LogCurrentState stores the percent and the last text before
 * forwarding them. SendCallback notifies the callback handler and then the state handler. Each
 * forward is skipped when its Action is null.
 */
using System;

namespace OutlookGmailSync.Core
{
    public class Logger : ILogger
    {
        public int Laboriousness { get; set; }
        public int Completeness { get; set; }

        public Action<int, string> LogCurrentStateAction { get; set; }
        public Action<int, string> SendCallbackAction { get; set; }
        public Action<string, string> AddErrorDetailAction { get; set; }

        private string mLastStateString = String.Empty;

        public Logger()
        {
            LogCurrentStateAction = null;
            SendCallbackAction = null;
            Completeness = 0;
        }

        protected void LogCurrentState(String state)
        {
            if (LogCurrentStateAction != null)
            {
                // When the state handler belongs to an ILogger, that object's Completeness is
                // reported instead of this one's, so a logger chained to another one reports its
                // owner's percent.
                ILogger logger = LogCurrentStateAction.Target as ILogger;
                LogCurrentState(logger == null ? Completeness : logger.Completeness, state);
            }
        }

        /// <summary>
        /// Changes only the percent and resends the last stored state text alongside it.
        /// </summary>
        protected void SetCompletness(int percent)
        {
            LogCurrentState(percent, mLastStateString);
        }
        protected void LogCurrentState(int percent, String state)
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
                SendCallbackAction(Completeness, message);
			LogCurrentState(message);
        }

        protected void SendCallback(string message, int itemsCount)
        {
            // A zero count sends nothing, and a negative count sends the message without a prefix.
            // For example, 3 with "updated" gives "3 items updated", and 1 gives "1 item updated".
            if (itemsCount == 0) return;

			if (itemsCount > 0)
				message = String.Format("{0} item{1} {2}", itemsCount, itemsCount == 1 ? "" : "s", message);

            if (SendCallbackAction != null)
                SendCallbackAction(Completeness, message);

            LogCurrentState(message);
        }

        protected void AddErrorDetail(string message, string stackTrace)
        {
            if(AddErrorDetailAction != null)
                AddErrorDetailAction(message, stackTrace);
        }
    }
}
