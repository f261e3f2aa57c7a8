/*
 * Collects exceptions and log events into a static, keyed store and turns them into one text
 * report, and provides a list type that raises an event whenever it or one of its items changes.
 * Callers must call ExceptionAgregator.Initialize first, because every add is ignored while
 * Initialized is false. Each added entry gets a key built from its type and HRESULT, and entries
 * whose first stored item compares equal under the custom == are grouped under that key.
 * GetComplexEventLog orders the groups by time, writes the report and then resets the store, so
 * collection stops until Initialize is called again.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Shared.Core
{
    public static class ExceptionAgregator
    {
        /// <summary>
        /// Number of distinct keys (groups) held, not the number of exceptions added.
        /// </summary>
        public static int Count { get { return gGeneralExceptions.Count; } }
        /// <summary>
        /// Running total of adds while initialized; Reset does not zero it, so it keeps growing
        /// across report cycles and feeds key suffixes and default order numbers.
        /// </summary>
        public static int ExceptionCount { get { return gExceptionCount; } }

        public static bool Initialized { get { return gInitialized; } set { gInitialized = value; } }

        public static void Initialize()
        {
            Reset();
            Initialized = true;
        }

        /// <summary>
        /// Clears the groups and turns collection off.
        /// </summary>
        public static void Reset()
        {
            gGeneralExceptions.Clear();
            Initialized = false;
        }

        /// <summary>
        /// Bumps the counter without storing anything, so ExceptionCount can exceed the number of
        /// stored entries.
        /// </summary>
        public static void IncreaseExceptionsCount()
        {
            if (Initialized)
            {
                gExceptionCount++;
            }
        }

        /// <summary>
        /// The counter is raised before storing, so the key suffix chosen in
        /// GeneralExceptions.AddException already reflects this entry.
        /// </summary>
        public static void AddException(GeneralException lGeneralException)
        {
            if (Initialized)
            {
                gExceptionCount++;
                gGeneralExceptions.AddException(lGeneralException);
            }
        }

        /// <summary>
        /// Only stores when fSMLOnly is false; with the default true the call has no effect.
        /// </summary>
        public static void AddLogEvent(string textEvent, bool fSMLOnly = true)
        {
            if (!fSMLOnly)
            {
                // Each Replace is a single pass, so "...." becomes ".." and four spaces become
                // two.
                textEvent = textEvent.Replace("..", ".");
                textEvent = textEvent.Replace("  ", " ");
                AddException(new GeneralException(textEvent) { AddMessageOnly = true });
            }
        }

        /// <summary>
        /// The argument is passed on, but the count shown in the report is recomputed inside
        /// GenerateComplexEventLog.
        /// </summary>
        public static string GetComplexEventLog(int lItemsCount = 0)
        {
            var lPresentedTextLogMessage = string.Empty;

            try
            {
                lPresentedTextLogMessage = gGeneralExceptions.GenerateComplexEventLog(lItemsCount);
            }
            catch (Exception lException)
            {
                // If building the report throws, the text of that exception is returned instead of
                // the report.
                lPresentedTextLogMessage = SharedUtility.GenerateExceptionText(lException);
            }
            finally
            {
                // Runs on success and failure alike, so the store is emptied and Initialized is
                // false after every call.
                Reset();
            }

            return lPresentedTextLogMessage;
        }

        public static void RaiseDebugException(string message = "Exception")
        {
        }

        private static GeneralExceptions gGeneralExceptions = new GeneralExceptions();
        private static bool gInitialized = false;
        private static int gExceptionCount = 0;
        /// <summary>
        /// One captured exception or log event with the fields used for grouping, ordering and
        /// report text.
        /// </summary>
        public class GeneralException
        {
            public int Order;
            /// <summary>
            /// Set only on the first entry of a group, to the group size, while the report is
            /// built.
            /// </summary>
            public int Count;
            public Exception SafeCreateException { get; set; }
            public bool IsInnerException { get; set; }
            public bool AddMessageOnly { get; set; }
            public DateTime Fired = DateTime.Now;
            public string Message = string.Empty;
            public string ExceptionText = string.Empty;
            public string InstanceType = string.Empty;
            public string HResult = string.Empty;
            public string StackTrace = string.Empty;
            public string ExceptionStackTrace = string.Empty;
            public string Key = string.Empty;

            public GeneralException(Exception lException, int lOrderNumber)
            {
                SafeCreateException = lException;
                Fired = DateTime.Now;
                Message = lException.Message.Trim();
                InstanceType = lException.GetType().ToString();
                // Holds the outer stack trace here and is replaced by the inner exception's full
                // text when an inner exception exists.
                ExceptionText = (lException.StackTrace != null) ? $"{lException.StackTrace}" : string.Empty;
                HResult = Marshal.GetHRForException(lException).ToString("X");
                // ExceptionStackTrace always keeps the outer trace for the report, while
                // StackTrace may be switched to the inner one below for comparisons.
                StackTrace = ExceptionStackTrace = lException.StackTrace;
                Order = lOrderNumber;
                IsInnerException = false;
                AddMessageOnly = false;

                // When wrapped, type, HRESULT and stack trace come from the inner exception, so
                // differently wrapped failures of the same inner kind can share a key.
                if (lException.InnerException != null)
                {
                    IsInnerException = true;
                    ExceptionText = $"{lException.InnerException}";
                    InstanceType = lException.InnerException.GetType().ToString();
                    HResult = Marshal.GetHRForException(lException.InnerException).ToString("X");
                    StackTrace = lException.InnerException.StackTrace;
                }

                // Keeps the last four hex digits, for example "ABCD1234" becomes "1234".
                if (HResult.Length > 4)
                {
                    HResult = HResult.Substring(HResult.Length - 4);
                }

                // Key is "type-HRESULT", for example "System.IO.IOException-1234"; with an empty
                // HRESULT or a negative order the hex exception counter replaces it.
                Key = string.Format("{0}-{1}", InstanceType, (!string.IsNullOrEmpty(HResult) && (lOrderNumber >= 0)) ? HResult : ExceptionCount.ToString("X"));
            }

            /// <summary>
            /// Uses the current exception counter as the order number.
            /// </summary>
            public GeneralException(Exception lException) : this(lException, ExceptionCount)
            {
            }

            /// <summary>
            /// Builds a message-only entry; StackTrace and HResult stay empty, and Key stays empty
            /// unless set elsewhere.
            /// </summary>
            public GeneralException(string logEvent)
            {
                AddMessageOnly = true;
                Order = 0;
                Fired = DateTime.Now;
                Message = ExceptionText = logEvent.Trim();
                InstanceType = "EventException";
                SafeCreateException = null;
            }

            // comparers
            public static bool operator ==(GeneralException lhs, GeneralException rhs)
            {
                bool lIs = true;
                // If both are null, return true.

                if (((object)lhs == null) || ((object)rhs == null))
                {
                    // Two nulls are equal; one null is not.
                    return ((object)lhs == null) && ((object)rhs == null);
                }

                // Message-only entries never match, so each event gets its own group.
                if (lhs.AddMessageOnly || rhs.AddMessageOnly)
                {
                    return false;
                }

                // Two entries without stack traces are never treated as the same exception.
                if (string.IsNullOrEmpty(lhs.StackTrace) && string.IsNullOrEmpty(rhs.StackTrace))
                {
                    return false;
                }

                lIs &= Compare.CompareItems(lhs.InstanceType, rhs.InstanceType, false, false, false);
                lIs &= Compare.CompareItems(lhs.HResult, rhs.HResult, false, false, false);
                lIs &= Compare.CompareItems(lhs.StackTrace, rhs.StackTrace, false, false, false);
                // Equality also requires both entries to agree on whether they wrap an inner
                // exception.
                lIs &= (lhs.IsInnerException == rhs.IsInnerException);
                return lIs;
            }

            public static bool operator !=(GeneralException lhs, GeneralException rhs)
            {
                bool lIs = false;
                // If only one is null, return true.
                if (((object)lhs == null) || ((object)rhs == null))
                {
                    // Both null gives false; exactly one null gives true.
                    return ((object)lhs != null) || ((object)rhs != null);
                }

                if (lhs.AddMessageOnly || rhs.AddMessageOnly)
                {
                    // Mirrors ==, which never matches message-only entries.
                    return true;
                }

                lIs |= !Compare.CompareItems(lhs.InstanceType, rhs.InstanceType, false, false, false);
                lIs |= !Compare.CompareItems(lhs.HResult, rhs.HResult, false, false, false);
                lIs |= !Compare.CompareItems(lhs.StackTrace, rhs.StackTrace, false, false, false);

                return lIs;
            }
        }

        /// <summary>
        /// Groups entries by key; the first entry in each list represents the group in the report.
        /// </summary>
        private class GeneralExceptions
        {
            protected Dictionary<string, List<GeneralException>> ExceptionsByType = new Dictionary<string, List<GeneralException>>();

            public int Count { get { return ExceptionsByType.Count; } }

            public void Clear()
            {
                ExceptionsByType.Clear();
            }

            public void AddException(GeneralException lException)
            {
                // A new list is needed when the key is absent, or when it exists but its first
                // entry does not compare equal; a matching entry falls through and joins the
                // existing list.
                if (!ExceptionsByType.ContainsKey(lException.Key) || !(ExceptionsByType[lException.Key][0] == lException))
                {
                    if (ExceptionsByType.ContainsKey(lException.Key))
                    {
                        // On a key clash with a non-matching entry, the hex counter is appended,
                        // for example "X-1234" becomes "X-1234-1F".
                        lException.Key += ("-" + ExceptionCount.ToString("X"));
                    }

                    ExceptionsByType.Add(lException.Key, new List<GeneralException>());
                }

                ExceptionsByType[lException.Key].Add(lException);
            }

            public string GenerateComplexEventLog(int lItemsCount)
            {
                // The incoming value is discarded and replaced by the count gathered in the loop.
                lItemsCount = 0;

                var lSortedDictionary = new SortedDictionary<long, GeneralException>();

                foreach (var lExceptionsElement in ExceptionsByType)
                {
                    // Count only Exceptions
                    if (!lExceptionsElement.Value[0].AddMessageOnly)
                    {
                        // Counts every entry in groups whose first entry is a real exception;
                        // groups of log events add nothing.
                        lItemsCount += lExceptionsElement.Value.Count;
                    }

                    // add additional messages
                    if (lExceptionsElement.Value.Count > 1)
                    {
                        // Compares against the first message as it was before merging, so later
                        // messages equal to it are skipped.
                        string lFirstMessage = lExceptionsElement.Value[0].Message;

                        for (int i = 1; i < lExceptionsElement.Value.Count; i++)
                        {
                            if (!lFirstMessage.Equals(lExceptionsElement.Value[i].Message))
                            {
                                // Appends differing messages with their 1-based position, for
                                // example messages "A", "A", "B" give "A", a blank line, then
                                // "Message #3: B".
                                lExceptionsElement.Value[0].Message = string.Format("{0}{1}{1}Message #{3}: {2}",
                                    lExceptionsElement.Value[0].Message,
                                    Environment.NewLine,
                                    lExceptionsElement.Value[i].Message,
                                    i + 1);
                            }
                        }

                        // A trailing newline is added only if something was merged.
                        if (!lFirstMessage.Equals(lExceptionsElement.Value[0].Message))
                        {
                            lExceptionsElement.Value[0].Message += Environment.NewLine;
                        }
                    }

                    lExceptionsElement.Value[0].Count = lExceptionsElement.Value.Count;

                    // Groups are keyed by the first entry's timestamp in ticks so the report comes
                    // out in time order.
                    var lCurrentItem = lExceptionsElement.Value[0].Fired;

                    var lMaxLoopCountIterator = 1;

                    do
                    {
                        // On a tick collision the time is moved forward one tick and retried;
                        // after 39 occupied ticks the group is left out of the report.
                        if (!lSortedDictionary.ContainsKey(lCurrentItem.Ticks))
                        {
                            lSortedDictionary.Add(lCurrentItem.Ticks, lExceptionsElement.Value[0]);
                            lMaxLoopCountIterator = 100;
                            break;
                        }
                        else
                        {
                            lCurrentItem = lCurrentItem.AddTicks(1);
                            lMaxLoopCountIterator++;
                        }

                    } while (lMaxLoopCountIterator < 40);
                }

                var lTextLogMessage = string.Empty;

                // The header uses the count of exception entries, not the number of groups.
                lTextLogMessage += string.Format("{1}Total Exception Items detected in Complex Event Log: {0}{1}{1}", lItemsCount, Environment.NewLine);

                foreach (var lSortedDictionaryElement in lSortedDictionary)
                {
                    if (!lSortedDictionaryElement.Value.AddMessageOnly)
                    {
                        lTextLogMessage += string.Format("{2}{0} - General Exception details [Count: {1}]: {2}",
                            lSortedDictionaryElement.Value.Fired.ToString("yyMMdd HH:mm:ss:fff"),
                            lSortedDictionaryElement.Value.Count,
                            Environment.NewLine);
                        lTextLogMessage += string.Format("Type: {0} ({1}){2}", lSortedDictionaryElement.Value.InstanceType, lSortedDictionaryElement.Value.Key, Environment.NewLine);
                        // The label reads "Message #1" only when merged messages are present,
                        // matching the "Message #n" parts that follow.
                        lTextLogMessage += string.Format("Message{2}: {0}{1}", lSortedDictionaryElement.Value.Message, Environment.NewLine, (lSortedDictionaryElement.Value.Message.Contains((Environment.NewLine + Environment.NewLine + "Message #")) ? " #1" : string.Empty));

                        if (!string.IsNullOrEmpty(lSortedDictionaryElement.Value.ExceptionText))
                        {
                            lTextLogMessage += string.Format("Exception details: {0}{1}", lSortedDictionaryElement.Value.ExceptionText, Environment.NewLine);
                        }

                        if (!string.IsNullOrEmpty(lSortedDictionaryElement.Value.ExceptionStackTrace))
                        {
                            lTextLogMessage += string.Format("Stack trace:{1}{0}{1}", lSortedDictionaryElement.Value.ExceptionStackTrace, Environment.NewLine);
                        }

                        lTextLogMessage += string.Format("{0}", Environment.NewLine);
                    }
                    else
                    {
                        // Log events are written on one line with their time and text only.
                        lTextLogMessage += string.Format("{0} Event Message: {1}{2}", lSortedDictionaryElement.Value.Fired.ToString("yyMMdd HH:mm:ss:fff"), lSortedDictionaryElement.Value.Message, Environment.NewLine);
                    }
                }

                return lTextLogMessage;
            }
        }

        public class AppointmentBodiesException : Exception
        {
            public AppointmentBodiesException() : base() { }
            public AppointmentBodiesException(string message) : base(message) { }
            public AppointmentBodiesException(string message, Exception inner) : base(message, inner) { }
        }

        public class AppointmentExceptionOccurrence : Exception
        {
            public AppointmentExceptionOccurrence() : base() { }
            public AppointmentExceptionOccurrence(string message) : base(message) { }
            public AppointmentExceptionOccurrence(string message, Exception inner) : base(message, inner) { }
        }

        public class EventException : Exception
        {
            public EventException() : base() { }
            public EventException(string message) : base(message) { }
        }
    }

    /// <summary>
    /// A List that raises OnListChanged when items are added or removed through these methods, or
    /// when a contained item raises OnObjectChanged.
    /// </summary>
    public class ListWithEvents<T> : List<T> where T : IChangableObject
    {
        public event EventHandler OnListChanged;

        /// <summary>
        /// Hides List.Add instead of overriding it, so calls made through a List&lt;T&gt; or
        /// IList&lt;T&gt; reference, and methods such as Insert or AddRange, neither subscribe nor
        /// raise the event.
        /// </summary>
        public new void Add(T item)
        {
            base.Add(item);
            // Adding the same item twice subscribes twice, so a change on that item raises
            // OnListChanged twice.
            item.OnObjectChanged += item_OnObjectChanged;
            FireChangedEvent();
        }

        private void item_OnObjectChanged(object sender, EventArgs e)
        {
            FireChangedEvent();
        }

        public new void Remove(T item)
        {
            // Unsubscribes before removing, so the list stops hearing from the item even if it was
            // not in the list.
            item.OnObjectChanged -= item_OnObjectChanged;
            base.Remove(item);
            FireChangedEvent();
        }

        private void FireChangedEvent()
        {
            // Listeners receive this list as sender and null event arguments.
            if (this.OnListChanged != null)
                this.OnListChanged(this, null);
        }
    }
}
