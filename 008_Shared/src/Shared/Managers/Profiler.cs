using System;
using System.Diagnostics;

namespace Shared.Managers
{
    /// <summary>
    /// Measures how long a piece of work takes, from its creation until Stop.
    /// </summary>
    public class Profiler
    {
        private readonly Stopwatch mStopwatch = Stopwatch.StartNew();

        /// <summary>
        /// Stops the measure; with fLogElapsed the time taken is written to the install log.
        /// </summary>
        public void Stop(bool fLogElapsed = true)
        {
            mStopwatch.Stop();
            if (fLogElapsed)
            {
                global::InstallHelpers.InstallLogger.LogExtended(string.Format("Elapsed {0}", GetElapsed()));
            }
        }

        public TimeSpan GetElapsed()
        {
            return mStopwatch.Elapsed;
        }
    }
}
