/*
 * Runs an action up to a given number of times, sleeping with growing, randomized back-off after
 * each failure. If no attempt succeeds, all collected exceptions are thrown together.
 */
namespace Shared.Core
{
    using System;
    using System.Collections.Generic;
    using System.Threading;

    public static class Retry
    {
        private static TimeSpan GetRetryInterval(int retryNumber)
        {
            Random random = new Random();
            // 2^retry seconds plus a random fraction below one second: retry 0 waits 1 to 1.999 s,
            // and retry 3 waits 8 to 8.999 s.
            double timeSpanSize = Math.Pow(2, retryNumber) + 1 * random.Next(0, 1000) / 1000d;
            return TimeSpan.FromSeconds(timeSpanSize);
        }

        public static void Do(Action action, int retryCount = 5)
        {
            Do<Object>(() =>
            {
                action();
                return null;
            }, retryCount);
        }

        public static T Do<T>(Func<T> action, int retryCount = 5)
        {
            var exceptionList = new List<Exception>();

            // A zero or negative count returns default without calling the action.
            if (retryCount <= 0)
                return default(T);

            for (int retry = 0; retry < retryCount; retry++)
            {
                try
                {
                    return action();
                }
                catch (Exception ex)
                {
                    exceptionList.Add(ex);
                    // A wait also follows the last failed attempt, before the AggregateException
                    // is thrown.
                    Thread.Sleep(GetRetryInterval(retry));
                }
            }

            throw new AggregateException(exceptionList);
        }
    }
}
