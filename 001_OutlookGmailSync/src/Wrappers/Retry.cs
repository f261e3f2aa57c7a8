/*
 * Runs a delegate up to a given number of times, sleeping with exponential backoff between failed
 * attempts, and returns the first successful result. Google OAuth token errors, credential errors
 * and authentication errors are rethrown at once as authentication exceptions instead of being
 * retried. A WebException, direct or inner, with no response and a non-Success status also stops
 * retrying. Other failures are retried, and the last one is thrown once every attempt fails.
 */
using Google;
using Google.Apis.Auth.OAuth2.Responses;
using Google.GData.Client;
using System;
using System.Collections.Generic;
using System.Net;

namespace OutlookGmailSync.Wrappers
{
    public static class Retry
    {
        /// <summary>
        /// Backoff is 2^retryNumber seconds plus 0 to 0.998 s of random jitter; for retryNumber 3
        /// that is 8.000 to 8.998 s.
        /// </summary>
        public static TimeSpan GetRetryInterval(int retryNumber)
        {
            Random r = new Random();
            return TimeSpan.FromSeconds(Math.Pow(2, retryNumber) + 1.0 * r.Next(0, 999) / 1000.0);
        }

        /// <summary>
        /// Wraps a void action as a function returning null, so both overloads follow the same
        /// retry rules.
        /// </summary>
        public static void Do(Action action, int retryCount = 5)
        {
            Do<object>(() =>
            {
                action();
                return null;
            }, retryCount);
        }

        public static T Do<T>(Func<T> action, int retryCount = 5)
        {
            List<Exception> exceptions = new List<Exception>();

            // With zero or negative retryCount the action is never run and default(T) is returned.
            if (retryCount <= 0)
            {
                return default(T);
            }

            int i = 0;
            Exception ex = null;
            DateTime dStart = DateTime.Now;
            TimeSpan tsSpent = DateTime.Now - dStart;

            TimeSpan dtInterval = GetRetryInterval(i);
            DateTime dAction = DateTime.Now;
            TimeSpan tsAction = DateTime.Now - dAction;

            // A WebException with no response and a status other than Success is rethrown, which
            // ends retrying; one that carries a response falls through and is retried.
            Action<Exception> checkWebException = (Exception exc) => {
                WebException ocurredWeb = (exc is WebException) ? exc as WebException :
                            (exc.InnerException != null ? exc.InnerException as WebException : null);

                if (ocurredWeb != null && ocurredWeb.Response == null && ocurredWeb.Status != WebExceptionStatus.Success)
                {
                    throw exc;
                }
            };

            Func<TimeSpan, string> ts2String = (dtSpent) =>
            {
                string timePeriod = dtSpent.ToString("hh\\:mm\\:ss\\.ffff");

                if (dtSpent.Hours <= 0)
                {
                    timePeriod = dtSpent.ToString("mm\\:ss\\.ffff");
                }

                if (dtSpent.Hours <= 0 && dtSpent.Minutes <= 0)
                {
                    timePeriod = dtSpent.ToString("ss\\.ffff");
                }

                return timePeriod;
            };

            Action calcSpentTime = delegate()
            {
                tsSpent = DateTime.Now - dStart;
            };

            for (i = 0; i < retryCount; i++)
            {
                // The wait grows with the attempt index: with the default 5 attempts the sleeps
                // are about 1, 2, 4, 8 and 16 seconds.
                dtInterval = GetRetryInterval(i);
                try
                {
                    ex = null;
                    dAction = DateTime.Now;
                    return action();
                }
                catch (Google.Apis.Auth.OAuth2.Responses.TokenResponseException ex1)
                {
                    ex = ex1;
                    exceptions.Add(ex1);

                    throw new AuthenticationException(ex1.Message, ex1);
                }
                catch (InvalidCredentialsException ex2)
                {
                    ex = ex2;
                    exceptions.Add(ex2);

                    throw new InvalidCredentialsException(ex2.Message, ex2);
                }
                catch (AuthenticationException ex2)
                {
                    ex = ex2;
                    exceptions.Add(ex2);

                    throw new AuthenticationException(ex2.Message, ex2);
                }
                catch (GoogleApiException ex3)
                {
                    ex = ex3;
                    exceptions.Add(ex3);
                    checkWebException(ex3);
                }
                catch (GDataRequestException exc)
                {
                    ex = exc;
                    exceptions.Add(exc);

                    // HTTP 401 from GData counts as an authentication failure and is not retried.
                    if (exc.Response != null && ((HttpWebResponse)exc.Response).StatusCode == HttpStatusCode.Unauthorized)
                    {
                        throw new AuthenticationException(exc.Message, exc);
                    }

                    checkWebException(exc);
                }
                catch (Exception exc)
                {
                    ex = exc;
                    exceptions.Add(exc);

                    checkWebException(exc);
                }
                finally
                {
                    tsAction = DateTime.Now - dAction;
                    calcSpentTime();
                }
                // Runs after each failed attempt that was not rethrown, including the last one,
                // before the loop ends.
                System.Threading.Thread.Sleep(dtInterval);
            }

            // All attempts failed in a retryable way, so the last exception is thrown.
            throw ex;
        }
    }
}
