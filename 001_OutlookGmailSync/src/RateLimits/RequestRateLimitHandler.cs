/*
 * Enforces a sliding-window limit of Rate requests per Duration with a queue of UTC request times,
 * oldest first. OnRequestDone appends the current time; GetTimeWaitForNextRequest drops times
 * older than Duration and, if the queue is full, returns the time until the oldest entry leaves
 * the window.
 */
using System;
using System.Collections.Generic;

namespace OutlookGmailSync.RateLimits
{
    public class RequestRateLimitHandler : IDisposable
    {
        #region PROPERTIES

        /// <summary>
        /// Rate in request/duration
        /// </summary>
        public int Rate { get; set; }
        public TimeSpan Duration { get; set; }

        public Queue<DateTime> RequestTimes { get; private set; }

        #endregion

        #region METHODS

        /// <summary>
        /// Remove outdated records in RequestTimes
        /// </summary>
        private void SynchronizeQueue()
        {
            //Dequeue outdated records
            while (RequestTimes.Count > 0 && RequestTimes.Peek().Add(Duration) < DateTime.UtcNow)
            {
                RequestTimes.Dequeue();
            }
        }

        public TimeSpan GetTimeWaitForNextRequest()
        {
            SynchronizeQueue();
            // With Rate 40 and Duration 60 seconds, a 41st request waits until 60 seconds after
            // the oldest of the 40 held; the Count check keeps Peek off an empty queue when Rate
            // is 0 or less.
            if (RequestTimes.Count >= Rate && RequestTimes.Count > 0)
            {
                return (RequestTimes.Peek().Add(Duration)).Subtract(DateTime.UtcNow);
            }
            return TimeSpan.Zero;
        }

        public void OnRequestDone()
        {
            RequestTimes.Enqueue(DateTime.UtcNow);
        }

        public void Dispose()
        {
            RequestTimes.Clear();
        }

        #endregion

        #region CONSTRUCTORS

        public RequestRateLimitHandler(int rate, TimeSpan duration)
        {
            this.RequestTimes = new Queue<DateTime>();
            this.Rate = rate;
            this.Duration = duration;
        }
        #endregion
    }
}
