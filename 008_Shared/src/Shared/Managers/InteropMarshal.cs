/*
 * Releases COM runtime-callable wrappers and keeps an application-wide tally of wrappers that stay
 * referenced after release. The ReleaseComObject overloads call Marshal.ReleaseComObject and pass
 * the remaining count, and any exception it threw, to CheckRefCount. CheckRefCount adds a nonzero
 * count to the static counter and reports a GeneralException to ExceptionAgregator, naming the
 * Outlook object class when the object exposes one. The FinalReleaseComObject overloads drop every
 * reference at once and swallow any failure.
 */
using Microsoft.Office.Interop.Outlook;
using Shared.Core;
using System;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Shared.Managers
{
    public static class InteropMarshal
    {
        // Need to be static cause we want to keep track of this number application wide
        private static int unreleasedObjectCount;
        public static int UnreleasedObjects { get { return unreleasedObjectCount; } }
        /// <summary>
        /// Turns a nonzero remaining count, or a failed release, into a logged exception. Example:
        /// a release that leaves 2 references adds 2 to the tally and logs a message with the
        /// current stack trace. A release that throws arrives here with a count of 1, and the
        /// thrown exception becomes the inner exception with no stack trace appended.
        /// </summary>
        private static void CheckRefCount<T>(int refRCWCount, T o, Exception exceptionRelease = null, bool fCheckRefCount = true)
            where T : class
        {
            if (refRCWCount == 0) 
                return;
            string sTargetType = string.Format("{0}, {1}", o.GetType().Name, o.GetType().Namespace);
            try
            {
                // Late-bound read of a "Class" property, which Outlook items return as an
                // OlObjectClass value; objects without it throw, are caught, and keep the .NET
                // type name.
                object oClass = o.GetType().InvokeMember("Class", BindingFlags.GetProperty, null, o, null);
                int nIdOlObjectClass = Convert.ToInt32(oClass);
                OlObjectClass oObjectType = (OlObjectClass)Enum.ToObject(typeof(OlObjectClass), nIdOlObjectClass);
                sTargetType = string.Format("{0}, {1}", oObjectType.ToString(), typeof(OlObjectClass).Namespace);
            }
            catch (Exception )
            {
            }
            string sText = string.Format("COM object is not released successfully.{0}The Reference Count ({1}) of the RCW associated with the specified object still not equal 0 (zero).{0}Object type: {2}{0}",
                Environment.NewLine, refRCWCount, sTargetType);

            if(fCheckRefCount)
                unreleasedObjectCount += refRCWCount;

            // A zero count has already returned above, so this logs whenever fCheckRefCount is set
            // or the release threw.
            if ((fCheckRefCount && refRCWCount != 0) || exceptionRelease != null)
                ExceptionAgregator.AddException(new ExceptionAgregator.GeneralException(
                    new System.Exception(string.Format("{0}{1}{1}{2}", sText, exceptionRelease == null ? Environment.NewLine : string.Empty,
                        exceptionRelease == null ? Environment.StackTrace : string.Empty),
                    exceptionRelease)));
        }

        /// <summary>
        /// Clears the caller's variable through ref, so the released wrapper cannot be used again
        /// from there; returns 0 for null or non-COM input.
        /// </summary>
        public static int ReleaseComObject<T>(ref T o, bool fCheckRefCount = true, bool gcCollect = true) where T : class
        {
            int refRUniqueCOM = InteropMarshal.ReleaseComObject(((object)o), fCheckRefCount);
            o = null;
            return refRUniqueCOM;
        }
        public static int ReleaseComObject(object o, bool fCheckRefCount = true)
        {
            // Starts at 1 for a COM object so that, if ReleaseComObject throws, CheckRefCount
            // still receives a nonzero count and logs the exception.
            int refRUniqueCOM = o == null ? 0 : (Marshal.IsComObject(o) == true ? 1 : 0);
            Exception exceptionERelease = null;
            if (refRUniqueCOM > 0)
            {
                try
                {
                    refRUniqueCOM = Marshal.ReleaseComObject(o);
                }
                catch (Exception e)
                {
                    exceptionERelease = e;
                }
                finally
                {
                    InteropMarshal.CheckRefCount(refRUniqueCOM, o, exceptionERelease, fCheckRefCount: fCheckRefCount);
                    o = null;
                }
            }
            
            return refRUniqueCOM;
        }
        public static int FinalReleaseComObject<T>(ref T o) where T : class
        {
            // Returns 0 for null, Marshal's result (normally 0) on success, or 1 when the call
            // throws, for example on a non-COM object; the variable is then left unchanged.
            int refRCWCount = (o==null?0:1);
            if (o != null)
            {
                try
                {
                    refRCWCount = Marshal.FinalReleaseComObject(((object)o));
                    o = null;
                }
                catch (Exception ) 
                {
                }
            }
            
            return refRCWCount;
        }
        public static int FinalReleaseComObject(object o)
        {
            int refRCWCount = (o == null ? 0 : 1);
            if (o != null)
            {
                try
                {
                    refRCWCount = Marshal.FinalReleaseComObject(o);
                    o = null;
                }
                catch (Exception)
                {
                }
            }
            
            return refRCWCount;
        }
        public static long ForceMemoryReclaim(int stepCount = 1, bool fForceFinalize = false, bool fLogEvent = true)
        {
           int MAX_COUNTER = 200;
           if (fForceFinalize)
               stepCount = MAX_COUNTER;
           return 0;
        }
    }
}
