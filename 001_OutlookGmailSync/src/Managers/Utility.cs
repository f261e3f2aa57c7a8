/*
 * Static helpers for error-log files, exception notes, image download and comparison, progress-log
 * throttling, timeouts and getting an Outlook COM Application object. Error paths meet in
 * WriteExceptionLogFile, which writes one timestamped file per exception under an ErrorLogs folder
 * and then clears the shared notes string, so notes added through AddExceptionNote land in the
 * next log file written. GetOutlookApplication drives the Outlook work: it probes the running
 * process with CheckOutlookProcessInfo, tries to attach to the active object, then retries or
 * creates a new instance on a schedule set by silent mode and exponential back-off, verifying each
 * candidate against the configured item type. When attempts run out it hands its collected log
 * lines to ThrowOutlookInstance, which appends registry findings from GetRegisteredTypeLib and
 * throws.
 */
using Google.Apis.Tasks.v1;
using InstallHelpers;
using Microsoft.Office.Interop.Outlook;
using OutlookGmailSync.Core;
using Shared;
using Shared.Core;
using Shared.Extensions;
using Shared.ExtMAPI;
using Shared.InstallHelpers;
using Shared.Managers;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using Tray.Message;
using TrayMessageAPI;
using WPFControls.Templates.CustomizedWindow;
using Action = System.Action;
using Application = Microsoft.Office.Interop.Outlook.Application;
using Exception = System.Exception;
using UnmanagedMethods = WPFControls.Templates.CustomizedWindow.CustomizedWindow.UnmanagedMethods;

namespace OutlookGmailSync.Managers
{
    public static class Utility
    {
        /// <summary>
        /// Backing store for the notes text; it starts empty and is reset to empty after each file
        /// written by the folder-path WriteExceptionLogFile overload.
        /// </summary>
        private static string mExceptionNotes = string.Empty;
        public static string ExceptionNotes
        {
            get { return mExceptionNotes; }
            set { mExceptionNotes = value; }
        }

        /// <summary>
        /// Appends a note, putting ';' before it only when notes already exist; the format always
        /// inserts a space, so adding 'a' then 'b' to empty notes gives ' a; b'.
        /// </summary>
        public static void AddExceptionNote(string sNote)
        {
            mExceptionNotes += string.Format("{0} {1}", (string.IsNullOrEmpty(mExceptionNotes) ? "" : ";"), sNote);
        }

        /// <summary>
        /// Holds the exception from the most recent failed SafeCreate; a later successful call does
        /// not clear it.
        /// </summary>
        public static Exception LastSafeCreateException { get; set; }

        /// <summary>
        /// Checks with an HTTP HEAD request whether the URL answers 200 with an image content type,
        /// and on success sets type to the subtype, e.g. 'image/png' becomes 'png'. type is reset
        /// to 'unknown' at the start of each attempt, so after a failure it holds 'unknown'.
        /// </summary>
        public static bool IsValidPictureUrl(string url, ref string type)
        {
            // Two attempts, each with a pause before it (0 ms, then 400 ms) and its own request
            // timeout (500 ms, then 1200 ms), so a failing check waits roughly 2.1 s in all before
            // returning false.
            var repTime = new List<int>() { 0, 400 };
            var sltTime = new List<int>() { 500, 1200 };
            for (var i = 0; i < 2; i++)
            {
                Thread.Sleep(repTime[i]);
                try
                {
                    type = "unknown";
                    var request = WebRequest.Create(url);
                    request.Timeout = sltTime[i];
                    // HEAD asks for headers only, so no image body is transferred.
                    request.Method = "HEAD";
                    using (var response = (HttpWebResponse)request.GetResponse())
                    {
                        var contentType = response.ContentType;
                        // The content-type test ignores case; a 200 answer with 'text/html' falls
                        // through to the warning and the next attempt.
                        if (response.StatusCode == HttpStatusCode.OK && contentType.ToLower().Contains("image"))
                        {
                            type = contentType.Replace("image/", string.Empty);
                            return true;
                        }

                        // The log call's second argument is true only for the first attempt.
                        ExceptionAgregator.AddLogEvent(string.Format("... Warning: failed to validate picture Uri ({2}): {0} {1}", response.StatusCode, response.StatusDescription, sltTime[i]), i < 1);
                        response.Close();
                    }
                }
                catch (Exception ex)
                {
                    // Timeouts, connection failures and non-success status codes (which
                    // GetResponse raises as WebException) all land here and move on to the next
                    // attempt.
                    ExceptionAgregator.AddLogEvent(string.Format("... Warning: failed to validate picture Uri ({1}): {0}", ex.Message, sltTime[i]), i < 1);
                }
            }

            // Reached only after both attempts fail.
            return false;
        }

        /// <summary>
        /// Returns the response stream from WebClient.OpenRead; the caller reads and disposes it.
        /// </summary>
        public static Stream SaveImageInStream(Uri imageUrl)
        {
            using (var wc = new WebClient() { })
            {
                return wc.OpenRead(imageUrl);
            }
        }

        /// <summary>
        /// Downloads the URL with a 20 s timeout and returns a Bitmap, or null after logging any
        /// failure such as a network error, a timeout or data that cannot be decoded as an image.
        /// </summary>
        public static Image DownloadImage(string _URL)
        {
            Image _tmpImage = null;

            try
            {
                // Open a connection
                var _HttpWebRequest = (HttpWebRequest)WebRequest.Create(_URL);
                _HttpWebRequest.AllowWriteStreamBuffering = true;
                _HttpWebRequest.Timeout = 20000;

                // The Bitmap copy is needed because an Image from Image.FromStream depends on its
                // stream staying open, and both the response stream and the decoded image are
                // disposed when these usings end; the copy owns its own pixels.
                using (var _WebResponse = _HttpWebRequest.GetResponse())
                using (var _WebStream = _WebResponse.GetResponseStream())
                    // Convert the downloaded stream to a System.Drawing.Image                
                using (Image _streamImage = Image.FromStream(_WebStream))
                    _tmpImage = new Bitmap(_streamImage);

            }
            catch (Exception ex)
            {
                // Logs through the settings-folder overload, or to the sync event log when no
                // settings folder is known.
                WriteExceptionLogFile(ex);
                return null;
            }

            //Return the image
            return _tmpImage;
        }

        /// <summary>
        /// Compares two images by content rather than reference: both are saved as BMP and the
        /// base64 texts compared, so two separately loaded images with the same pixels compare
        /// true.
        /// </summary>
        public static bool ImageCompareString(Image firstImage, Image secondImage)
        {
            // If the references are the same, the instances must be the same
            if (ReferenceEquals(firstImage, secondImage)) return true;
            // If either image is null, return false (reference check above would
            // return true if they were both null)
            if (firstImage == null || secondImage == null)
            {
                return false;
            }

            // One stream serves both encodings; Position is set back to 0 before the second Save
            // so it writes from the start.
            var ms = new MemoryStream();
            firstImage.Save(ms, ImageFormat.Bmp);
            var firstData = Convert.ToBase64String(ms.ToArray());
            ms.Position = 0;
            secondImage.Save(ms, ImageFormat.Bmp);
            var secondData = Convert.ToBase64String(ms.ToArray());
            return firstData.Equals(secondData);
        }

        /// <summary>
        /// Uses the same BMP encoding as ImageCompareString, so two results can be compared as
        /// strings.
        /// </summary>
        public static string ConvertImageToBase64String(Image image)
        {
            using (var ms = new MemoryStream())
            {
                image.Save(ms, ImageFormat.Bmp);
                return Convert.ToBase64String(ms.ToArray());
            }
        }

        /// <summary>
        /// Maps each public field of t through prepare; Type.GetFields with no flags returns public
        /// instance and static fields, in an order the runtime does not guarantee.
        /// </summary>
        public static List<string> GetPropertyValues(Type t, Func<FieldInfo, string> prepare)
        {
            var output = new List<string>();
            foreach (var f in t.GetFields()) output.Add(prepare.Invoke(f));
            return output;
        }

        /// <summary>
        /// Renders values for text output: null gives empty, a string list {a,b} gives ['a,b'] with
        /// one pair of quotes around the whole join, a string dictionary gives 'k':'v','k2':'v2'
        /// without braces, and anything else its ToString in double quotes.
        /// </summary>
        public static string ObjectToString(object obj)
        {
            if (obj == null) return string.Empty;
            else if (obj is List<string>) return string.Format("['{0}']", string.Join(",", obj as List<string>));
            else if (obj is Dictionary<string, string>) return string.Format("{0}", string.Join(",", (obj as Dictionary<string, string>).Select(x => string.Format("'{0}':'{1}'", x.Key, x.Value))));
            else return string.Format("\"{0}\"", obj);
        }

        /// <summary>
        /// Creates T through the constructor that matches parameters, found by reflection, and
        /// returns null instead of throwing for most failures.
        /// </summary>
        public static T SafeCreate<T>(object[] parameters, string logFolderPath = null) where T : class
        {
            var output = null as T;
            try
            {
                // Activator wraps constructor exceptions in TargetInvocationException, which is
                // why the real cause is read from InnerException below.
                output = Activator.CreateInstance(typeof(T), parameters) as T;
            }
            catch (Exception ex)
            {
                // A MessagingAPIException from the constructor is rethrown on its own and escapes,
                // unlike every other failure.
                if (ex.InnerException != null && ex.InnerException is MessagingAPIException)
                    throw ex.InnerException;

                // Other failures are recorded here and in the aggregator; the method then returns
                // null.
                LastSafeCreateException = ex;
                ExceptionAgregator.AddException(new ExceptionAgregator.GeneralException(ex));
                // This is the first exception in flow - need to write exception to the log
                if (logFolderPath != null && !ExceptionAgregator.Initialized)
                    WriteExceptionLogFile(logFolderPath, ex);

                // The constructor's inner exception is also passed to the Outlook-access check.
                if (ex.InnerException != null)
                    CommunicationManager.CheckOutlookAccessExceptions(ex.InnerException);
            }
            return output;
        }

        /// <summary>
        /// Chooses where to log: a file under the settings folder when one is set, otherwise a
        /// forced entry in the sync event log with message and stack trace.
        /// </summary>
        public static void WriteExceptionLogFile(Exception ex)
        {
            if (!string.IsNullOrEmpty(ApplicationSettingsManager.SettingsFolderPath))
                WriteExceptionLogFile(ApplicationSettingsManager.SettingsFolderPath, ex);
            else
            {
                SyncEvents.Log(string.Format("Error: {0}\r\n{1}", ex.Message, ex.StackTrace), SyncEvents.Type.DefaultForced, true);
            }
        }

        /// <summary>
        /// Writes one new file per exception into folderPath\ErrorLogs, creating the folder if
        /// needed, holding a header, the collected notes, the type, any HTTP status codes, the
        /// message, inner exception, stack trace and optional extra text.
        /// </summary>
        public static void WriteExceptionLogFile(string folderPath, Exception ex, string additionalInfo = null)
        {
            var sFolderErrorLogsPath = Path.Combine(folderPath, "ErrorLogs");
            if (!Directory.Exists(sFolderErrorLogsPath))
                Directory.CreateDirectory(sFolderErrorLogsPath);

            var lErrorResponses = new List<HttpStatusCode>();
            // Walks the whole InnerException chain, outermost first, collecting the status code of
            // every GData request failure that carries an HTTP response; a wrapper around a GData
            // 401 failure yields Unauthorized.
            Exception exInner = ex;
            // scan all exception
            do
            {
                if (exInner is Google.GData.Client.GDataRequestException)
                {
                    var errorResponse = (exInner as Google.GData.Client.GDataRequestException).Response as HttpWebResponse;
                    if (errorResponse != null)
                    {
                        lErrorResponses.Add(errorResponse.StatusCode);
                    }
                }
                exInner = exInner.InnerException;
            } while (exInner != null);

            var logFilename = string.Empty;
            int nDuplicateFileNameRetry = 0;
            do
            {
                // The name is 'Ex' plus a millisecond timestamp and a three-digit counter; if the
                // '-000' name already exists the counter moves to '-001' and so on, recomputing
                // the timestamp each time, until a free name is found.
                logFilename = Path.Combine(sFolderErrorLogsPath, "Ex" + DateTime.Now.ToString("yyMMdd-HH_mm_ss_fff-") + nDuplicateFileNameRetry.ToString("D3") + ".log");
                nDuplicateFileNameRetry++;
            }
            while (File.Exists(logFilename));

            // StreamWriter creates or overwrites; the name loop above keeps it from overwriting an
            // earlier log.
            var sw = new StreamWriter(logFilename);

            // Header lines give product version, OS with bitness, entry module and the notes added
            // since the last log.
            sw.WriteLine("RalneLia version: " + Constants.ProductInfo.VersionNumber);
            sw.WriteLine("OS version: " + Environment.OSVersion.VersionString + (Environment.Is64BitOperatingSystem ? " x64" : " x86"));
            sw.WriteLine("Module: " + Assembly.GetEntryAssembly()?.GetName().Name);
            sw.WriteLine("Notes: " + ExceptionNotes);
            sw.WriteLine("");

            sw.WriteLine("");

            sw.WriteLine("Type: " + ex.GetType());

            if (lErrorResponses.Count > 0)
                sw.WriteLine("HTTP Resposnse Status Codes: " + string.Join(",", lErrorResponses));

            sw.WriteLine("Message: \n" + ex.Message);

            // Inner exception and stack trace are written together when either exists; an
            // exception that was created but never thrown has no stack trace and, without an inner
            // one, skips this block.
            if (ex.InnerException != null || !string.IsNullOrEmpty(ex.StackTrace))
            {
                sw.WriteLine("");
                sw.WriteLine("Inner exception: \n" + ex.InnerException);

                sw.WriteLine("");
                sw.WriteLine("Stack trace:\n" + ex.StackTrace);
            }

            if (additionalInfo != null)
            {
                sw.WriteLine("");
                sw.WriteLine("");
                sw.WriteLine("Additional Info:");
                sw.WriteLine(additionalInfo);
            }

            sw.Close();

            // Clearing here ties each note to the one log file written after it; the event-log
            // fallback in the one-argument overload does not clear the notes.
            mExceptionNotes = string.Empty;
        }

        /// <summary>
        /// Writes a sync log as ErrorLogs\sFileName.log under folderPath, replacing any file of
        /// that name, with the same version and OS header as the exception logs.
        /// </summary>
        public static void WriteSyncLogsToFile(string folderPath, string sFileName, string logInfo)
        {
            var sFolderErrorLogsPath = Path.Combine(folderPath, "ErrorLogs");
            if (!Directory.Exists(sFolderErrorLogsPath))
                Directory.CreateDirectory(sFolderErrorLogsPath);

            var sw = new StreamWriter(Path.Combine(sFolderErrorLogsPath, sFileName + ".log"));

            sw.WriteLine("RalneLia version: " + Constants.ProductInfo.VersionNumber);
            sw.WriteLine("OS version: " + Environment.OSVersion.VersionString + (Environment.Is64BitOperatingSystem ? " x64" : " x86"));
            sw.WriteLine("");

            sw.WriteLine(logInfo);

            sw.Close();
        }

        /// <summary>
        /// Writes or appends text to fileName, creating its directory first; fileName must include
        /// a directory, since GetDirectoryName returns empty for a bare name and CreateDirectory
        /// rejects an empty path.
        /// </summary>
        public static void WriteDataToFile(string fileName, string data, bool append = false)
        {
            var dataFolderPath = Path.GetDirectoryName(fileName);
            if (!Directory.Exists(dataFolderPath))
                Directory.CreateDirectory(dataFolderPath);

            var sw = new StreamWriter(fileName, append);

            sw.Write(data);

            sw.Close();
        }

        /// <summary>
        /// Appends one block per merged item to the merge-details file: a blank line, the display
        /// name with the optional modified text, then each side's changes as their ToString text,
        /// one per tab-indented line. For title 'Ann', one Google change and no Outlook changes,
        /// the block ends with 'Outlook changes:' and a lone tab.
        /// </summary>
        public static void AddMergeInfo(string title, List<MergeChange> googleMergeChanges, List<MergeChange> outlookMergeChanges, string mergeDetailsFilePath, string sModified = null)
        {
            var data = string.Format("{0}Display Name - '{1}'{4}{0}Google changes:{0}\t{2}{0}Outlook changes:{0}\t{3}{0}",
                                     Environment.NewLine,
                                     title,
                                     string.Join(string.Format("{0}\t", Environment.NewLine), googleMergeChanges),
                                     string.Join(string.Format("{0}\t", Environment.NewLine), outlookMergeChanges),
                                     (sModified == null ? string.Empty : string.Format(" {0}", sModified)));
            WriteDataToFile(mergeDetailsFilePath, data, true);
        }

        /// <summary>
        /// Formats the elapsed time and restarts the stopwatch, so each call reports the time since
        /// the previous one. Hours and minutes are dropped while zero, and the part after the dot
        /// is the total milliseconds: 75.25 s gives '01:15.75250' and 3.5 s gives '03.3500'.
        /// </summary>
        public static string GetTotalElapsedTime(Stopwatch lStopwatch)
        {
            var ts = lStopwatch.Elapsed;
            var hh = (ts.Hours == 0) ? string.Empty : ts.Hours.ToString("D2") + ":";
            var mm = (ts.Hours == 0 && ts.Minutes == 0) ? string.Empty : ts.Minutes.ToString("D2") + ":";
            var output = string.Format("{0}{1}{2}.{3}", hh, mm, ts.Seconds.ToString("D2"), ts.TotalMilliseconds);
            lStopwatch.Restart();
            return output;
        }
        
        /// <summary>
        /// Returns how many items pass between progress callbacks, growing with the total: up to
        /// 100 items gives 5, 101 to 500 gives 20, 501 to 1000 gives 45, 1001 to 3000 gives 105 and
        /// above 3000 gives 155.
        /// </summary>
        public static int GetCallbackStep(int nTotal)
        {
            var nStep = 5;
            if (nTotal > 100)
                nStep = 20;
            if (nTotal > 500)
                nStep = 45;
            if (nTotal > 1000)
                nStep = 105;
            if (nTotal > 3000)
                nStep = 155;

            return nStep;
        }
        
        /// <summary>
        /// Decides whether item nCurrent gets a progress log: always for indices below 5, every
        /// 15th below 150 when the total exceeds 500, otherwise every GetCallbackStep item. With
        /// 600 items, 30 logs (30 % 15 = 0), 200 does not (200 % 45 = 20) and 225 does.
        /// </summary>
        public static bool AddEnumerateLog(int nTotal, int nCurrent)
        {
            if (nCurrent < 5 || (nCurrent < 150 && nTotal > 500 && (nCurrent % 15) == 0))
                return true;

            return nCurrent % Utility.GetCallbackStep(nTotal) == 0;
        }

        /// <summary>
        /// Probes three separate signs of a running Outlook and returns true only when all three
        /// are present.
        /// </summary>
        public static bool CheckOutlookProcessInfo(ref List<string> lLogEvents, ref Dictionary<string, int> lInfoEvents, int nTryAttempt)
        {
            var logEvent = string.Empty;

            // First sign: the process manager's running check, which the log text attributes to a
            // named mutex.
            bool fOutlookExist = SynchronizationProcessesManager.IsOutlookRunning();

            logEvent = string.Format("INFO: Microsoft Outlook {0} by \"_outlook_mutex_\".", (fOutlookExist ? "Found" : "NOT FOUND"));
            // lInfoEvents maps each message to the attempt that first produced it, so across
            // retries a message is added to lLogEvents only once; a process whose window title
            // changed gives a new message and is logged again.
            if (!lInfoEvents.ContainsKey(logEvent))
            {
                lLogEvents.Add(logEvent);
                lInfoEvents.Add(logEvent, nTryAttempt);
            }

            var fInstanceExist = false;
            // Second sign: any process named OUTLOOK; each one found is listed with its id and
            // main window title.
            var lOutlookProcesses = Process.GetProcessesByName("OUTLOOK");
            foreach (var p in lOutlookProcesses)
            {
                fInstanceExist = true;
                logEvent = string.Format("INFO: Microsoft Outlook Found in Process: {0}, {1}, \"{2}\"", p.ProcessName, p.Id, p.MainWindowTitle);
                if (!lInfoEvents.ContainsKey(logEvent))
                {
                    lLogEvents.Add(logEvent);
                    lInfoEvents.Add(logEvent, nTryAttempt);
                }
            }

            // Third sign: a top-level window of the class the log text names.
            var fClassNameFound = UnmanagedMethods.FindWindow("rctrl_renwnd32", null) != IntPtr.Zero;
            logEvent = string.Format("INFO: Microsoft Outlook {0} by Window class name \"rctrl_renwnd32\".", (fClassNameFound ? "Found" : "NOT FOUND"));
            if (!lInfoEvents.ContainsKey(logEvent))
            {
                lLogEvents.Add(logEvent);
                lInfoEvents.Add(logEvent, nTryAttempt);
            }

            return fOutlookExist && fInstanceExist && fClassNameFound;
        }

        /// <summary>
        /// Returns a verified Outlook Application object, or null or an exception once attempts run
        /// out. fMustBeClosed tells the caller the object came from a new instance created here;
        /// codeErrorGetActiveObject holds the HRESULT of the latest failed attempt, 0 for non-COM
        /// errors; fShowRetry is passed in and out for the retry prompt.
        /// </summary>
        public static Application GetOutlookApplication(bool fGetActiveObject, bool fExponentialBackoff, bool fInSilentMode, ref bool fShowRetry, Logger lLogObject, out int codeErrorGetActiveObject, out bool fMustBeClosed)
        {
            Application olInstance = null;
            var fInitializedAndVerified = false;

            var lLogEvents = new List<string>();
            var lInfoEvents = new Dictionary<string, int>();

            codeErrorGetActiveObject = 0;
            var codeLastCOMError = 0;

            fMustBeClosed = false;
            var fOutlookIsUnavailable = false;

            var logEvent = string.Empty;

            var tryStopwatch = new Stopwatch();
            tryStopwatch.Start();

            // Elevation is only reported in the log lines.
            var fProcessIsInElevatedMode = MSOfficeFixes.IsElevated(Process.GetCurrentProcess());

            // Verification shared by the first attempt and every retry: it sets
            // fInitializedAndVerified only when the object reports a version, gives a MAPI
            // namespace and opens the default folder for the configured item type; for calendars
            // it must also create an appointment item. The COM objects it obtains are released in
            // finally, leaving olInstance to the caller.
            Action VerifyOutlookInstance = new Action(() =>
            {
                NameSpace olNamespace = null;
                Folder olFolder = null;
                ContactItem olContactItem = null;
                AppointmentItem olAppointmentItem = null;
                try
                {
                    // A null instance or a major version of 0 skips all checks and leaves the flag
                    // false.
                    var nVersion = olInstance == null ? 0 : (new Version(olInstance.Version)).Major;
                    olNamespace = nVersion > 0 ? olInstance.GetNamespace("MAPI") : null;
                    if (olNamespace != null)
                    {
                        var fItemsVerified = true;
                        // An item type other than these three leaves fItemsVerified true, so the
                        // namespace alone passes verification.
                        if (ApplicationSettingsManager.ItemType == Constants.EnumItemType.Contact)
                        {
                            olFolder = olNamespace.GetDefaultFolder(OlDefaultFolders.olFolderContacts) as Folder;
                            fItemsVerified = olFolder != null;
                        }
                        else if (ApplicationSettingsManager.ItemType == Constants.EnumItemType.Calendar)
                        {
                            olFolder = olNamespace.GetDefaultFolder(OlDefaultFolders.olFolderCalendar) as Folder;
                            olAppointmentItem = (olFolder != null ? olInstance.CreateItem(OlItemType.olAppointmentItem) : null) as AppointmentItem;
                            fItemsVerified = olAppointmentItem != null;
                        }
                        else if (ApplicationSettingsManager.ItemType == Constants.EnumItemType.Task)
                        {
                            olFolder = olNamespace.GetDefaultFolder(OlDefaultFolders.olFolderTasks) as Folder;
                            fItemsVerified = olFolder != null;
                        }

                        if (fItemsVerified)
                        {
                            fInitializedAndVerified = true;
                        }
                    }

                }
                catch (Exception ex)
                {
                    // Only COM failures keep their HRESULT; other failures record 0.
                    codeLastCOMError = ex is COMException ? Marshal.GetHRForException(ex) : 0;
                    // This line can clear the unavailable flag but never set it: it stays true
                    // only if it already was and this error is also MK_E_UNAVAILABLE.
                    fOutlookIsUnavailable = fOutlookIsUnavailable && codeLastCOMError == (int)MSOfficeFixes.ErrorOutlook.MK_E_UNAVAILABLE;

                    logEvent = string.Format("Failed to Validate Outlook Object ({0}, INFO Process: Elevated Mode - {1}).", ApplicationSettingsManager.ItemType, fProcessIsInElevatedMode);
                    WriteExceptionLogFile(new Exception(logEvent, ex));

                    logEvent = String.Format("{0} Exception: {1}.", logEvent, ex.Message);
                    lLogEvents.Add(logEvent);
                    ExceptionAgregator.AddLogEvent(logEvent);
                }
                finally
                {
                    InteropMarshal.ReleaseComObject(ref olContactItem);
                    InteropMarshal.ReleaseComObject(ref olAppointmentItem);
                    InteropMarshal.ReleaseComObject(ref olFolder);
                    InteropMarshal.ReleaseComObject(ref olNamespace);
                }
            });

            // These lines start the diagnostic trail that is later written to a log or put into
            // the thrown exception.
            lLogEvents.Add(string.Format("INFO: current Process Elevated Mode - {0}, Sync process is in Silent mode - {1}.", fProcessIsInElevatedMode.ToString().ToUpper(), fInSilentMode.ToString().ToUpper()));
            lLogEvents.Add(string.Format("INFO: Use Exponential Backoff - {0}", fExponentialBackoff));

            // The first process probe is tagged as attempt 1.
            var fOutlookInProcess = CheckOutlookProcessInfo(ref lLogEvents, ref lInfoEvents, 1);

            int i = 0;
            // Tray messages use the category of the configured item type, defaulting to contacts.
            EnumMessageType nMessageType = EnumMessageType.Contact;
            if (ApplicationSettingsManager.ItemType == Constants.EnumItemType.Calendar) nMessageType = TrayMessageAPI.EnumMessageType.Calendar;
            else if (ApplicationSettingsManager.ItemType == Constants.EnumItemType.Task) nMessageType = TrayMessageAPI.EnumMessageType.Task;

            // Fast path: one attempt to attach to a running Outlook, made only when asked and all
            // three process signs were found.
            if (fGetActiveObject & fOutlookInProcess)
            {
                try
                {
                    ExceptionAgregator.AddLogEvent(StringExtensions.Translate("initialing-outlook-application", "Initialing Outlook application object"));

                    i++;
                    // GetActiveObject reads the running object table; MK_E_UNAVAILABLE there means
                    // no Outlook object is registered yet.
                    olInstance = Marshal.GetActiveObject("Outlook.Application") as Application;

                    VerifyOutlookInstance();
                    if (fInitializedAndVerified)
                    {
                        tryStopwatch.Stop();
                        return olInstance;
                    }
                }
                catch (Exception ex)
                {
                    var errorCode = ex is COMException ? Marshal.GetHRForException(ex) : 0;
                    codeErrorGetActiveObject = errorCode;
                    codeLastCOMError = errorCode;
                    // That error is treated as 'not registered yet': no log file is written for
                    // it, and in silent mode it lengthens the retry schedule.
                    fOutlookIsUnavailable = codeLastCOMError == (int)MSOfficeFixes.ErrorOutlook.MK_E_UNAVAILABLE;

                    if (!fOutlookIsUnavailable)
                        WriteExceptionLogFile(new Exception(string.Format("Failed to Get Active Outlook instance [{2}] ({0}, INFO Process: Elevated Mode - {1}).", nMessageType.ToString(), fProcessIsInElevatedMode, i), ex));

                    logEvent = string.Format("WARNING: Failed to Get Active Outlook instance [{3}] ({0}, INFO Process: Elevated Mode - {1}): {2}.", nMessageType.ToString(), fProcessIsInElevatedMode, ex.Message, i);
                    lLogEvents.Add(logEvent);

                    logEvent = string.Format("WARNING: Failed to Get Active Outlook instance: {0}.", ex.Message);
                    ExceptionAgregator.AddLogEvent(logEvent);
                }

                // An unverified fast-path object is released before the retries.
                InteropMarshal.ReleaseComObject(ref olInstance);
            }

            // Recomputed from the fast-path HRESULT; when the fast path was skipped this is 0 and
            // the flag is false.
            fOutlookIsUnavailable = codeErrorGetActiveObject == (int)MSOfficeFixes.ErrorOutlook.MK_E_UNAVAILABLE;

            if (olInstance == null)
            {
                // Base pause and attempt limit; i already counts the fast-path attempt, so in
                // interactive mode with it tried, three more attempts run (i = 2 to 4). Silent
                // mode allows 6, or 8 when Outlook was not yet registered.
                var nSleepInterval = (fInSilentMode ? 8000 : 2000);
                var nTryRepeats = (fInSilentMode ? (fOutlookIsUnavailable ? 8 : 6) : 4);

                var s = "Get Active Outlook instance";
                var _fNeedToPerformRetry = false;
                var fTrayMessageRaised = false;

                try
                {
                    // Success leaves through return, so the loop ends only when the limit is
                    // reached or an exception escapes.
                    while (olInstance == null && i < nTryRepeats)
                    {
                        try
                        {
                            i++;

                            var hForegroundWindow = IntPtr.Zero;
                            // Pauses and the retries themselves depend on back-off; without it the
                            // else branch zeroes both interval and limit, so one attempt runs
                            // without a pause and the loop ends.
                            if (fExponentialBackoff)
                            {
                                // Silent, not-registered schedule by attempt i: 32 s at 3, 5 and
                                // 6, 64 s at 7, 128 s at 8 and 16 s otherwise, so i = 2 waits 16
                                // s.
                                if (fInSilentMode && fOutlookIsUnavailable)
                                {
                                    nSleepInterval = 16000;
                                    if (i == 3 || i == 5 || i == 6)
                                        nSleepInterval = 32000;

                                    if (i > 6) nSleepInterval = 64000;
                                    if (i > 7) nSleepInterval = 128000;
                                }
                                else
                                {
                                    // Other back-off schedule: the base pause up to i = 2, then 4
                                    // s (8 s when silent) at 3 and 8 s (16 s when silent) from 4
                                    // on; silent pauses for i = 2, 3, 4 run 8, 8, 16 s.
                                    if (i > 2) nSleepInterval = (fInSilentMode ? 8000 : 4000);
                                    if (i > 3) nSleepInterval = (fInSilentMode ? 16000 : 8000);
                                }

                                var hello = StringExtensions.Translate("initialing-outlook-application", "Initialing Outlook application object");
                                // At attempts 4 and 6 of a silent, not-registered run a tray
                                // message is shown; the foreground window captured first is
                                // restored only if the attempt in this same pass succeeds, since
                                // hForegroundWindow is reset each pass.
                                if (fInSilentMode && (i == 4 || i == 6) && fOutlookIsUnavailable)
                                {
                                    fTrayMessageRaised = true;
                                    hForegroundWindow = UnmanagedMethods.GetForegroundWindow();
                                    TrayMessageWindow.Instance.AddMessage(hello, nMessageType, true);

                                    // The foreground window is sampled again after 2 s and 3 s,
                                    // only for the log line below.
                                    Thread.Sleep(2000);

                                    var hFocusedElement = UnmanagedMethods.GetForegroundWindow();

                                    var fSuccessfullyMinimized = false;

                                    Thread.Sleep(1000);
                                    var hFocusedElementNext = UnmanagedMethods.GetForegroundWindow();

                                    lLogEvents.Add(string.Format("WARNING: Raise Tray Message - {0}, \"{1}\" (0x{2:X8}, 0x{3:X8}, {5} 0x{4:X8})", nMessageType, hello, hForegroundWindow, hFocusedElement, hFocusedElementNext, fSuccessfullyMinimized));
                                    ExceptionAgregator.AddLogEvent("Raise Tray Message");
                                }
                                else if (fInSilentMode && i == 7 && fOutlookIsUnavailable)
                                {
                                    var sError = StringExtensions.Translate("initialing-outlook-application", "Initialing Outlook application object");
                                    var sHello = string.Format("{0}{1}{2}", StringExtensions.Translate("initialing-outlook-unavailable", "Silent synchronization could not be started.\r\nOutlook could not register running objects because it keeps in foreground."),
                                                                            Environment.NewLine,
                                                                            StringExtensions.Translate("initialing-outlook-unavailable-retry", "Click \"Retry\" to initialize synchronization process."));
                                    var _fShowRetry = fShowRetry;
                                    fShowRetry = false;
                                    _fShowRetry = true;
                                    if (fShowRetry)
                                    {
                                        lLogEvents.Add(string.Format("WARNING: Raise Warning Message - {0}, \"{1}\" (0x{2:X8})", nMessageType, sError, hForegroundWindow));
                                        ExceptionAgregator.AddLogEvent("Raise Warning Message");

                                        if (lLogObject != null)
                                            lLogObject.SendCallback(StringExtensions.Translate("initialing-outlook-unavailable-message", "Could not get Outlook active Application object because it keeps in foreground or busy with inner initialization."));

                                        var dialog = new WPFControls.Dialogs.YesNoDialog(sError, sHello);
                                        dialog.MessageAlignments(TextAlignment.Left, HorizontalAlignment.Right);
                                        dialog.SetBottonsText(StringExtensions.Translate("retry", "Retry"), StringExtensions.Translate("Cancel", "Cancel"));
                                        dialog.ShowDontShowAgainCheckbox(true);

                                        bool? bRes = dialog.ShowDialog();
                                        const bool _value = true;
                                        _fShowRetry = bRes.GetValueOrDefault() == _value && bRes.HasValue;
                                        fShowRetry = !dialog.CheckBoxValue;
                                    }
                                    else
                                    {
                                        lLogEvents.Add(string.Format("SKIPED BY USER: Raise Warning Message - {0}, \"{1}\" (0x{2:X8})", nMessageType, sError, hForegroundWindow));
                                        ExceptionAgregator.AddLogEvent("Raise Warning Message - SKIPED BY USER");

                                        TrayMessageWindow.Instance.AddMessage(hello, nMessageType, true);
                                    }

                                    // A false retry choice ends the method with null after writing
                                    // the collected log lines as one exception log.
                                    if (!_fShowRetry)
                                    {
                                        tryStopwatch.Stop();
                                        InteropMarshal.ReleaseComObject(ref olInstance);
                                        var sThrowInfo = "ERROR: Failed to Outlook active Application object with Exponential Back-off." + Environment.NewLine;
                                        foreach (var sLE in lLogEvents)
                                            sThrowInfo += sLE + Environment.NewLine;

                                        WriteExceptionLogFile(new Exception(sThrowInfo));

                                        if (lLogObject != null && _fNeedToPerformRetry)
                                            lLogObject.SendCallback(StringExtensions.Translate("initialing-outlook-failed", "Failed to get Outlook active Application object."));

                                        return null;
                                    }
                                }

                                // After the pause the process signs are probed again, tagged with
                                // this attempt number, and they choose the strategy below.
                                Thread.Sleep(nSleepInterval);
                                fOutlookInProcess = CheckOutlookProcessInfo(ref lLogEvents, ref lInfoEvents, i);
                            }
                            else
                            {
                                nSleepInterval = 0;
                                nTryRepeats = 0;
                            }

                            // Reset each pass so a flag from an earlier pass cannot affect this
                            // pass's success message or the caller's duty to close.
                            _fNeedToPerformRetry = false;
                            fMustBeClosed = false;

                            // Attaches to the running object only when asked, backing off and all
                            // three process signs are present; if any sign is missing, a new
                            // instance is created from the class id instead, and the caller must
                            // later close it.
                            if (fGetActiveObject && fExponentialBackoff && fOutlookInProcess)
                            {
                                s = "Get Active Outlook instance";
                                olInstance = Marshal.GetActiveObject("Outlook.Application") as Application;
                                _fNeedToPerformRetry = true;
                            }
                            else if (!fOutlookInProcess)
                            {
                                s = "Create New Outlook instance";
                                // The class id is the one the registry diagnostics below label as
                                // the Outlook application class; the object is created by id
                                // rather than by name.
                                var olAppType = Type.GetTypeFromCLSID(new Guid("0006F03A-0000-0000-C000-000000000046"));
                                olInstance = (Application)Activator.CreateInstance(olAppType);
                                fMustBeClosed = true;
                            }
                            else if (!fOutlookInProcess && !fExponentialBackoff)
                            {
                                s = "Start New Outlook process";
                                var olProcess = new Process();
                                olProcess.StartInfo.FileName = "outlook.exe";
                                olProcess.StartInfo.Arguments = "";
                                olProcess.StartInfo.WindowStyle = ProcessWindowStyle.Minimized;
                                olProcess.Start();
                                Thread.Sleep(2500);
                                fMustBeClosed = false;
                                olInstance = Marshal.GetActiveObject("Outlook.Application") as Application;
                            }
                            else
                            {
                                // Reached when the process signs are present but attaching was not
                                // asked for or back-off is off; no object is obtained, so
                                // verification below fails.
                                lLogEvents.Add(string.Format("WARNING: skip try to get Outlook object: fGetActiveObject \"{0}\", fExponentialBackoff \"{1}\", fOutlookIsInProcess \"{2}\", .", fGetActiveObject, fExponentialBackoff, fOutlookInProcess));
                            }

                            // Every strategy is checked the same way; on success the logged time
                            // is measured since the start or since the last GetTotalElapsedTime
                            // call, which restarts the stopwatch.
                            VerifyOutlookInstance();
                            if (fInitializedAndVerified)
                            {
                                if (lLogObject != null && _fNeedToPerformRetry)
                                    lLogObject.SendCallback(StringExtensions.Translate("initialing-outlook-success", "Successfully got Outlook active Application object."));

                                logEvent = string.Format("{0}: Successfully got and verify Outlook active Application.", GetTotalElapsedTime(tryStopwatch));
                                lLogEvents.Add(logEvent);
                                ExceptionAgregator.AddLogEvent(logEvent);

                                tryStopwatch.Stop();

                                if (fTrayMessageRaised && hForegroundWindow != IntPtr.Zero)
                                {
                                    UnmanagedMethods.SetForegroundWindow(hForegroundWindow);
                                }

                                return olInstance;
                            }

                            // A newly created instance that failed verification is quit so it does
                            // not stay running, then released before the next pass.
                            if (fMustBeClosed)
                            {
                                olInstance.Quit();
                            }
                            InteropMarshal.ReleaseComObject(ref olInstance);
                        }
                        catch (Exception ex)
                        {
                            // Every attempt failure lands here; the HRESULT is kept both for the
                            // caller and for the not-registered test.
                            var errorCode = ex is COMException ? Marshal.GetHRForException(ex) : 0;
                            codeErrorGetActiveObject = errorCode;
                            codeLastCOMError = errorCode;
                            fOutlookIsUnavailable = fOutlookIsUnavailable && codeLastCOMError == (int)MSOfficeFixes.ErrorOutlook.MK_E_UNAVAILABLE;

                            // No log file is written while failures are still the not-registered
                            // error.
                            if (!fOutlookIsUnavailable)
                                WriteExceptionLogFile(new Exception(string.Format("Failed to {3} [{0}/{1}s/{4}]: {2}.", i, nSleepInterval / 1000, ex.Message, s, nTryRepeats), ex));

                            InteropMarshal.ReleaseComObject(ref olInstance);

                            logEvent = string.Format("{5}: Failed to {3} [{1}/{2}s/{4}]: {0}", ex.Message, i, nSleepInterval / 1000, s, nTryRepeats, GetTotalElapsedTime(tryStopwatch));
                            lLogEvents.Add(logEvent);
                            ExceptionAgregator.AddLogEvent(logEvent);

                            // On the last attempt, silent back-off runs still in the
                            // not-registered state return null with a tray notice; every other
                            // case throws through ThrowOutlookInstance with the collected log
                            // lines.
                            if (i >= nTryRepeats)
                            {
                                tryStopwatch.Stop();

                                if (fExponentialBackoff && fInSilentMode && fOutlookIsUnavailable)
                                {
                                    InteropMarshal.ReleaseComObject(ref olInstance);
                                    var sThrowInfo = "ERROR: Failed to Outlook active Application object with Exponential Back-off." + Environment.NewLine;
                                    foreach (var sLE in lLogEvents)
                                        sThrowInfo += sLE + Environment.NewLine;

                                    WriteExceptionLogFile(new Exception(sThrowInfo));

                                    if (lLogObject != null && _fNeedToPerformRetry)
                                        lLogObject.SendCallback(StringExtensions.Translate("initialing-outlook-failed", "Failed to get Outlook active Application object."));

                                    TrayMessageWindow.Instance.AddMessage(StringExtensions.Translate("initialing-outlook-failed", "Failed to get Outlook active Application object."), nMessageType, false);
                                    return null;
                                }

                                ThrowOutlookInstance(ex, lLogEvents, lLogObject, String.Format("Failed to {0}, Application Object is null", s), fExponentialBackoff);
                            }
                        }

                        // Progress text shows the attempt and the limit, e.g. '[3/4]'.
                        if (lLogObject != null)
                            lLogObject.LogCurrentState(string.Format("{2} [{0}/{1}] ...", i, nTryRepeats, StringExtensions.Translate("Please wait Obtain Outlook objects")));

                    } // while

                }
                finally
                {
                    // After a success that took more than two attempts under back-off, the whole
                    // trail is written as a warning log, unless the run is in the not-registered
                    // state.
                    if (fInitializedAndVerified && i > 2 && fExponentialBackoff)
                    {
                        var sThrowInfo = "WARNING: Successfully got Outlook active Application object with Exponential Back-off." + Environment.NewLine;
                        foreach (var sLE in lLogEvents)
                            sThrowInfo += sLE + Environment.NewLine;

                        if (!fOutlookIsUnavailable)
                            WriteExceptionLogFile(new Exception(sThrowInfo));
                    }
                }
            }

            // Reached when the loop ends without returning; ThrowOutlookInstance throws by
            // default, so the method ends here with an exception.
            tryStopwatch.Stop();

            InteropMarshal.ReleaseComObject(ref olInstance);
            ThrowOutlookInstance(new Exception("Failed to get Outlook instance, Application Object is null"), lLogEvents, lLogObject, "Failed to initialize the Outlook application object! ");
            return olInstance;
        }

        /// <summary>
        /// Builds one diagnostic text from the title, the exception, the collected log lines and,
        /// optionally, system details and registry findings for the Outlook COM registration. By
        /// default it logs the text, notifies the logger and throws it with the original exception
        /// as inner; with fThrowException false it returns the text.
        /// </summary>
        public static string ThrowOutlookInstance(Exception lOutlookInstanceException, List<string> lLogEvents, Logger lLogObject, string sExceptionTitle = "Failed to initialize the Outlook application object! ",
                                                  bool fInspectRegestry = true, bool fThrowException = true)
        {
            var sThrowString = Environment.NewLine;
            sThrowString = sThrowString + sExceptionTitle + Environment.NewLine;
            sThrowString = sThrowString + Environment.NewLine + "Exception: " + lOutlookInstanceException.ToString() + Environment.NewLine + Environment.NewLine;

            foreach (var sLogEvent in lLogEvents)
                sThrowString = sThrowString + sLogEvent + Environment.NewLine;

            // The registry reads are wrapped so that a failure part-way keeps whatever was
            // gathered; the closing marker is added in finally either way.
            if (fInspectRegestry)
            {
                try
                {
                    sThrowString = sThrowString + Environment.NewLine + OutlookInfo.GetSystemDetails() + Environment.NewLine;
                }
                catch (Exception ex)
                {
                    sThrowString = sThrowString + String.Format("Failed to check Office and System versions, error: \"{0}\"", ex.Message) + Environment.NewLine;
                }

                sThrowString = sThrowString + Environment.NewLine + "- Inspecting system Registry for Outlook TypeLib:" + Environment.NewLine;

                // Each probe passes a label and how many values the key should hold; required
                // probes add a 'NOT FOUND' or 'HAVE NO VALUES' line when they fail, optional ones
                // add nothing.
                try
                {
                    sThrowString = sThrowString + Environment.NewLine + "Microsoft Outlook Store version (Centennial)" + Environment.NewLine;
                    sThrowString = sThrowString + GetRegisteredTypeLib(Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(@"PackagedCom\TypeLibIndex\{00062FFF-0000-0000-C000-000000000046}", false), @"PackagedCom\TypeLibIndex", 1, true);
                    sThrowString = sThrowString + GetRegisteredTypeLib(Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(@"PackagedCom\InterfaceIndex\{00063001-0000-0000-C000-000000000046}", false), @"PackagedCom\InterfaceIndex", 1, true);

                    sThrowString = sThrowString + Environment.NewLine + "Microsoft Outlook object model - Outlook.Application" + Environment.NewLine;
                    sThrowString = sThrowString + GetRegisteredTypeLib(Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(@"Outlook.Application", false), @"CR\Outlook.Application", 1, true);
                    sThrowString = sThrowString + GetRegisteredTypeLib(Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(@"Outlook.Application.15", false), @"CR\Outlook.Application.15", 1, true);
                    sThrowString = sThrowString + GetRegisteredTypeLib(Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(@"Outlook.Application.16", false), @"CR\Outlook.Application.16", 1, true);
                    sThrowString = sThrowString + GetRegisteredTypeLib(Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(@"Interface\{000C0339-0000-0000-C000-000000000046}\TypeLib", false), @"CR\Interface\COMAddIns", 2, true);
                    sThrowString = sThrowString + GetRegisteredTypeLib(Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(@"Wow6432Node\Interface\{000C0339-0000-0000-C000-000000000046}\TypeLib", false), @"CR\Wow6432Node\Interface\COMAddIns", 2, true);

                    sThrowString = sThrowString + Environment.NewLine + "Microsoft Outlook ProgID ApplicationClass {0006F03A-0000-0000-C000-000000000046}" + Environment.NewLine;
                    sThrowString = sThrowString + GetRegisteredTypeLib(Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(@"AppID\{0006F03A-0000-0000-C000-000000000046}", false), @"CR\AppID", 1, true);
                    sThrowString = sThrowString + GetRegisteredTypeLib(Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(@"Wow6432Node\AppID\{0006F03A-0000-0000-C000-000000000046}", false), @"CR\Wow6432Node\AppID", 1);
                    sThrowString = sThrowString + GetRegisteredTypeLib(Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Classes\AppID\{0006F03A-0000-0000-C000-000000000046}", false), @"LM\Classes\AppID", 1, true);
                    sThrowString = sThrowString + GetRegisteredTypeLib(Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Classes\Wow6432Node\AppID\{0006F03A-0000-0000-C000-000000000046}", false), @"LM\Classes\Wow6432Node\AppID", 1);
                    sThrowString = sThrowString + GetRegisteredTypeLib(Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Wow6432Node\Classes\AppID\{0006F03A-0000-0000-C000-000000000046}", false), @"LM\Wow6432Node\Classes\AppID", 1);
                    sThrowString = sThrowString + GetRegisteredTypeLib(Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(@"CLSID\{0006F03A-0000-0000-C000-000000000046}\Typelib", false), @"CR\Typelib", 1, true);
                    sThrowString = sThrowString + GetRegisteredTypeLib(Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(@"CLSID\{0006F03A-0000-0000-C000-000000000046}\InprocServer32", false), @"CR\Typelib\InprocServer32: ", 2);
                    sThrowString = sThrowString + GetRegisteredTypeLib(Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(@"Wow6432Node\CLSID\{0006F03A-0000-0000-C000-000000000046}\Typelib", false), @"CR\Wow6432Node\CLSID\Typelib", 1);
                    sThrowString = sThrowString + GetRegisteredTypeLib(Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Classes\CLSID\{0006F03A-0000-0000-C000-000000000046}\Typelib", false), @"LM\Classes\CLSID", 1, true);
                    sThrowString = sThrowString + GetRegisteredTypeLib(Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Classes\Wow6432Node\CLSID\{0006F03A-0000-0000-C000-000000000046}\Typelib", false), @"LM\Classes\Wow6432Node\CLSID", 1);
                    sThrowString = sThrowString + GetRegisteredTypeLib(Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Classes\Wow6432Node\CLSID\{0006F03A-0000-0000-C000-000000000046}\InprocServer32", false), @"LM\Classes\Wow6432Node\CLSID\InprocServer32: ", 2);
                    sThrowString = sThrowString + GetRegisteredTypeLib(Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Wow6432Node\Classes\CLSID\{0006F03A-0000-0000-C000-000000000046}\Typelib", false), @"LM\Wow6432Node\Classes\CLSID", 1);
                    sThrowString = sThrowString + GetRegisteredTypeLib(Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Wow6432Node\Classes\CLSID\{0006F03A-0000-0000-C000-000000000046}\InprocServer32", false), @"LM\Wow6432Node\Classes\CLSID\InprocServer32: ", 2);

                    sThrowString = sThrowString + Environment.NewLine + "Interface _Application {00063001-0000-0000-C000-000000000046}" + Environment.NewLine;
                    sThrowString = sThrowString + GetRegisteredTypeLib(Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(@"Interface\{00063001-0000-0000-C000-000000000046}\TypeLib", false), @"CR\Interface\...\", 2, true);
                    sThrowString = sThrowString + GetRegisteredTypeLib(Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(@"Wow6432Node\Interface\{00063001-0000-0000-C000-000000000046}\TypeLib", false), @"CR\Wow6432\Interface\...\");
                    sThrowString = sThrowString + GetRegisteredTypeLib(Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Classes\Interface\{00063001-0000-0000-C000-000000000046}\TypeLib", false), @"LM\Interface\...\");
                    sThrowString = sThrowString + GetRegisteredTypeLib(Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Classes\Wow6432Node\Interface\{00063001-0000-0000-C000-000000000046}\TypeLib", false), @"LM\Classes\Wow6432\Interface\...\");
                    sThrowString = sThrowString + GetRegisteredTypeLib(Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Wow6432Node\Classes\Interface\{00063001-0000-0000-C000-000000000046}\TypeLib", false), @"LM\Wow6432\Classes\Interface\...\");

                    sThrowString = sThrowString + Environment.NewLine + "TypeLib {00062FFF-0000-0000-C000-000000000046}" + Environment.NewLine;
                    sThrowString = sThrowString + GetRegisteredTypeLib(Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(@"TypeLib\{00062FFF-0000-0000-C000-000000000046}", false), @"CR\TypeLib\...\", 1, true);
                    sThrowString = sThrowString + GetRegisteredTypeLib(Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(@"Wow6432Node\TypeLib\{00062FFF-0000-0000-C000-000000000046}", false), @"CR\Wow6432\TypeLib\...\");
                    sThrowString = sThrowString + GetRegisteredTypeLib(Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Classes\TypeLib\{00062FFF-0000-0000-C000-000000000046}", false), @"LM\TypeLib\...\");
                    sThrowString = sThrowString + GetRegisteredTypeLib(Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Classes\Wow6432Node\TypeLib\{00062FFF-0000-0000-C000-000000000046}", false), @"LM\Classes\Wow6432\TypeLib\...\");
                    sThrowString = sThrowString + GetRegisteredTypeLib(Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Wow6432Node\Classes\TypeLib\{00062FFF-0000-0000-C000-000000000046}", false), @"LM\Wow6432\Classes\TypeLib\...\");

                }
                catch (Exception)
                {
                }
                finally
                {
                    sThrowString += "- Inspection of system Registry complete" + Environment.NewLine + Environment.NewLine;
                }
            }

            if (fThrowException)
            {
                OutlookGmailSync.Core.SyncEvents.Log(sThrowString, SyncEvents.Type.Special, true);

                if (lLogObject != null)
                    lLogObject.SendCallback(StringExtensions.Translate("initialing-outlook-failed", "Failed to get Outlook active Application object."));

                throw new Exception(sThrowString, lOutlookInstanceException);
            }

            return sThrowString;
        }

        /// <summary>
        /// Reports a registry key and its subkeys as 'prefix\name' lines and closes rk when done. A
        /// subkey with a child named '0' is read as a typelib version and its 0\win32 and 0\win64
        /// file paths are looked up; otherwise its default value is listed if set. The key counts
        /// as having values when such a version is found, when it has a sole default value and
        /// nValuesCount is 1, or when it has more than one value.
        /// </summary>
        private static string GetRegisteredTypeLib(Microsoft.Win32.RegistryKey rk, string sPrefix, int nValuesCount = 2, bool fRequired = false)
        {
            var fKeyExist = false;
            var fNoErrors = false;
            var fValueFound = true;
            var result = string.Empty;

            try
            {
                if (rk != null)
                {
                    fKeyExist = true;
                    foreach (var sKey in rk.GetSubKeyNames())
                    {
                        result = result + sPrefix + "\\" + sKey + Environment.NewLine;

                        using (var rkSubKey = rk.OpenSubKey(sKey, false))
                        {
                            if (rkSubKey != null)
                            {
                                // After the first such version subkey, the key's own values are no
                                // longer reported.
                                if (rkSubKey.GetSubKeyNames().ToList().IndexOf("0") >= 0)
                                {
                                    fValueFound = false;
                                    // The prefix passed on is joined without a separator, so
                                    // 'CR\Typelib' with subkey '1.0' gives 'CR\Typelib1.0\Win32:
                                    // '.
                                    result += GetRegisteredTypeLib(rkSubKey, "0\\win32", sPrefix + sKey + "\\Win32: ");
                                    result += GetRegisteredTypeLib(rkSubKey, "0\\win64", sPrefix + sKey + "\\win64: ");
                                    fNoErrors = true;
                                }
                                else
                                {
                                    if (rkSubKey.GetValue(null) != null)
                                        result = result + sPrefix + string.Format("\\{0}\\(Default): ", sKey) + (rkSubKey.GetValue(null) != null ? rkSubKey.GetValue(null).ToString() : "value not set") + Environment.NewLine;
                                }
                            }
                        }
                    }

                    if (fValueFound && rk.ValueCount == 1 && rk.GetValue(null) != null)
                    {
                        result = result + sPrefix + "\\(Default): " + (rk.GetValue(null) != null ? rk.GetValue(null).ToString() : "value not set") + Environment.NewLine;
                        if (nValuesCount == 1) fNoErrors = true;
                    }

                    if (fValueFound && rk.ValueCount > 1)
                    {
                        if (rk.GetValue(null) != null)
                            result = result + sPrefix + "\\(Default): " + (rk.GetValue(null) != null ? rk.GetValue(null).ToString() : "value not set") + Environment.NewLine;

                        // With several values, Version is shown when the caller expects more than
                        // one value; the key counts as having values either way.
                        if (nValuesCount > 1 && rk.GetValue("Version") != null)
                        {
                            result = result + sPrefix + "\\Version: " + rk.GetValue("Version").ToString() + Environment.NewLine;
                            fNoErrors = true;
                        }
                        else
                        {
                            fNoErrors = true;
                        }
                    }

                    rk.Close();
                }
            }
            catch (Exception)
            {
            }

            // Missing key and missing values are reported separately, so an absent required key
            // gets both lines.
            if (fRequired && !fKeyExist)
                result = result + "Required Key NOT FOUND: " + sPrefix + Environment.NewLine;
            if (fRequired && !fNoErrors)
                result = result + "Required Key HAVE NO VALUES: " + sPrefix + Environment.NewLine;

            return result;
        }

        /// <summary>
        /// Reads the default value of rkRoot\sKey as a file path and tags it '(exist)' or '(cannot
        /// be found)' by checking the file system; a key with no values yields nothing. Access
        /// errors are put into the text, and a newline is added only when there is text.
        /// </summary>
        private static string GetRegisteredTypeLib(Microsoft.Win32.RegistryKey rkRoot, string sKey, string sPrefix)
        {
            var result = string.Empty;

            try
            {
                using (var rk = rkRoot.OpenSubKey(sKey, false))
                {
                    try
                    {
                        if (rk != null && rk.ValueCount > 0)
                        {
                            result = result + sPrefix + (rk.GetValue(null) != null ? rk.GetValue(null).ToString() : "value not set");
                            if (rk.GetValue(null) != null && File.Exists(rk.GetValue(null).ToString()))
                                result = result + " (exist)";
                            else
                                result = result + " (cannot be found)";
                        }
                    }
                    catch (Exception ex)
                    {
                        if (!string.IsNullOrEmpty(result))
                            result = result + string.Format(" (problems with access to msoutl.olb, reason: {0})", ex.Message);
                        else
                            result = result + string.Format("{1} - problems with access to msoutl.olb, reason: {0}", ex.Message, sKey);
                    }

                    if (!string.IsNullOrEmpty(result))
                        result = result + Environment.NewLine;
                }
            }
            catch (Exception)
            {
            }

            return result;
        }

        /// <summary>
        /// Runs getFunc and returns its value, or defaultValue if it throws; a null result from
        /// getFunc is returned as null, not replaced.
        /// </summary>
        public static object SafeGetValue(Func<object> getFunc, object defaultValue = null)
        {
            try
            {
                return getFunc();
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Downloads the URL as a string with the given headers added; any failure is rethrown
        /// wrapped in an exception naming the URL, so an empty result comes only from an empty
        /// response.
        /// </summary>
        public static string TryToGetAndSaveResponse(string requestUrl, Dictionary<string, string> headers = null)
        {
            var result = string.Empty;
            try
            {
                var client = new WebClient();
                if (headers != null)
                {
                    foreach (var key in headers.Keys)
                        client.Headers.Add(key, headers[key]);
                }
                result = client.DownloadString(requestUrl);
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Failed to retrieve information from URL: {0}", requestUrl), ex);
            }

            return result;
        }

        /// <summary>
        /// Runs action on a thread-pool thread through delegate BeginInvoke, which .NET Framework
        /// supports, and waits up to the timeout. In time, EndInvoke rethrows any exception the
        /// action raised; on timeout the worker thread captured by the wrapper is aborted and a
        /// TimeoutException thrown.
        /// </summary>
        public static void CallWithTimeout(Action action, int timeoutMilliseconds)
        {
            Thread threadToKill = null;
            Action wrappedAction = () =>
            {
                // Capturing the running thread gives the timeout branch a thread to abort.
                threadToKill = Thread.CurrentThread;
                action();
            };

            IAsyncResult result = wrappedAction.BeginInvoke(null, null);
            if (result.AsyncWaitHandle.WaitOne(timeoutMilliseconds))
            {
                wrappedAction.EndInvoke(result);
            }
            else
            {
                threadToKill.Abort();
                throw new TimeoutException();
            }
        }

        /// <summary>
        /// Runs func under CallWithTimeout and returns its result, or null when it times out or
        /// throws; either failure is written to an error log in folderPath rather than passed on.
        /// </summary>
        public static T AvoidFreezing<T>(string folderPath, Func<T> func, int maxTimeToWait = 5000) where T : class
        {
            T result = null;
            try
            {
                Utility.CallWithTimeout(() => result = func(), maxTimeToWait);
            }
            catch (TimeoutException ex)
            {
                WriteExceptionLogFile(folderPath, new Exception("Timeout when processing action", ex));
            }
            catch (Exception ex)
            {
                WriteExceptionLogFile(folderPath, ex);
            }
            return result;
        }

        /// <summary>
        /// Packs the sync options into a 9-bit mask that starts with all bits set (511 = 0x1FF) and
        /// loses one bit per disabled option, returned as upper-case hex without leading zeros.
        /// nConflict 0 clears both 0x100 and 0x80, 1 clears 0x100, 2 clears 0x80 and any other
        /// value keeps both.
        /// </summary>
        public static string BuildfPreferences(int nConflict, bool fPictures, bool fBypassPhone, bool fGroupSync, bool fGroupCleaning, bool fOnlyGoogleMyContacts, bool fEmailFilter, bool fPhoneFilter)
        {
            var sPreferences = string.Empty;

            // Bits from high to low: the two conflict bits 0x100 and 0x80, then pictures, phone
            // bypass, group sync, group cleaning, Google My Contacts only, email filter and phone
            // filter.
            int fPreferences = 511;
            if (nConflict == 0)
            {
                fPreferences &= ~0x100;
                fPreferences &= ~0x80;
            }
            else if (nConflict == 1)
            {
                fPreferences &= ~0x100;
            }
            else if (nConflict == 2)
            {
                fPreferences &= ~0x80;
            }
            if (!fPictures)
            {
                fPreferences &= ~0x40;
            }
            if (!fBypassPhone)
            {
                fPreferences &= ~0x20;
            }
            if (!fGroupSync)
            {
                fPreferences &= ~0x10;
            }
            if (!fGroupCleaning)
            {
                fPreferences &= ~0x8;
            }
            if (!fOnlyGoogleMyContacts)
            {
                fPreferences &= ~0x4;
            }
            if (!fEmailFilter)
            {
                fPreferences &= ~0x2;
            }
            if (!fPhoneFilter)
            {
                fPreferences &= ~0x1;
            }

            // nConflict 1 with every option true gives 511 - 0x100 = 0xFF, returned as 'FF';
            // nConflict 0 with every option false gives '0'.
            var sHexPref = string.Format("{0}", Convert.ToString(fPreferences, 16).ToUpperInvariant());
            var sBinPref = string.Format("{0}", Convert.ToString(fPreferences, 2).ToUpperInvariant());
            _ = sBinPref;
            return sHexPref;
        }

        /// <summary>
        /// Returns 'S' on every read.
        /// </summary>
        public static string BuildChar
        {
            get
            {
                return "S";
            }
        }
    }
}
