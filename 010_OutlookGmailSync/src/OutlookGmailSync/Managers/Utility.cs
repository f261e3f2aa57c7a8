/*
 * Static helpers for downloading images, comparing values, rendering them as strings, hashing text
 * and pictures into hex strings, creating objects while capturing construction errors, and writing
 * log files under an ErrorLogs folder. The comparison helpers share one rule set: null equals only
 * null, strings compare after trimming and newline normalisation, and lists compare by membership.
 * Both hash methods funnel through CreateHashString, and SafeCreate hands failures to
 * WriteExceptionLogFile when given a folder.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Reflection;
using System.Net;
using System.Security.Cryptography;
using System.Drawing.Imaging;
using System.IO;
using OutlookGmailSync.Core;
using Shared.Managers;
using CalendarAPI;
using Shared.Constants;
using System.Runtime.InteropServices;

namespace OutlookGmailSync.Managers
{
    public static class Utility
    {
        public static Image DownloadImage(string _URL)
        {
            Image img = null;
            try
            {
                HttpWebRequest webRequest = ((HttpWebRequest)WebRequest.Create(_URL));
                webRequest.AllowWriteStreamBuffering = true;
                // Timeout is in milliseconds, so 20000 gives up after 20 seconds.
                webRequest.Timeout = 20000;
                WebResponse webResponse = webRequest.GetResponse();
                Stream stream = webResponse.GetResponseStream();
                // The response is copied into memory and rewound so Image.FromStream decodes from
                // the first byte and the image does not depend on the network stream staying open.
                MemoryStream imageStream = new MemoryStream();
                stream.CopyTo(imageStream);
                imageStream.Position = 0;
                img = Image.FromStream(imageStream);
                webResponse.Close();
                webResponse.Close();
            }
            catch (Exception e)
            {                
                // Any failure, such as a bad URL, a timeout or non-image data, is logged and
                // reported as null rather than thrown.
                LogManager.Log(e);
                return null;
            }
            return img;
        }

        public static bool ImageCompareString(Image firstImage, Image secondImage)
        {
            // The same reference, including both null, is equal; exactly one null is unequal.
            if (firstImage == secondImage)
                return true;

            if ((firstImage == null && secondImage != null) || (firstImage != null && secondImage == null))
                return false;

            // Each image is re-encoded as BMP and then Base64 text, so equality means identical
            // BMP encodings rather than identical source files.
            MemoryStream ms = new MemoryStream();
            firstImage.Save(ms, ImageFormat.Bmp);
            string firstBitmap = Convert.ToBase64String(ms.ToArray());
            // The stream is rewound and reused, so the second Save writes over the first image's
            // bytes from the start.
            ms.Position = 0;
            secondImage.Save(ms, ImageFormat.Bmp);
            string secondBitmap = Convert.ToBase64String(ms.ToArray());

            return firstBitmap.Equals(secondBitmap);
        }

        /// <summary>
        /// Walks the public fields returned by GetFields, not properties, and collects whatever
        /// prepare returns for each.
        /// </summary>
        public static List<string> GetPropertyValues(Type t, Func<FieldInfo, string> prepare)
        {
            var list = new List<string>();

            foreach (var propertyInfo in t.GetFields())
                list.Add(prepare(propertyInfo));

            return list;
        }

        /// <summary>
        /// Order-insensitive: counts must match and every o1 item must be found in o2 through
        /// Contains, which uses Equals, so [a,b] and [b,a] are equal.
        /// </summary>
        private static bool CompareLists<T>(List<T> o1, List<T> o2)
        {
            if (o1.Count != o2.Count)
                return false;

            foreach (var item in o1)
            {
                if (!o2.Contains(item))
                    return false;
            }
            return true;
        }

        public static bool CompareItems(object o1, object o2)
        {
            if (o1 == null && o2 == null)
                return true;
            if ((o1 == null && o2 != null) || (o1 != null && o2 == null))
                return false;

            // Strings match after trimming both ends and turning CRLF into LF, so " a\r\nb "
            // equals "a\nb".
            if (o1 is string && o2 is string)
                return (((string)o1).Trim().Replace("\r\n", "\n")).Equals(((string)o2).Trim().Replace("\r\n", "\n"));
            
            if (o1 is List<string> && o2 is List<string>)
                return CompareLists(o1 as List<string>, o2 as List<string>);

            if ((o1 is List<GeneralAppointment>) && (o2 is List<GeneralAppointment>))
                return CompareLists(o1 as List<GeneralAppointment>, o2 as List<GeneralAppointment>);

            // Dictionaries match when key counts agree and each key of d1 exists in d2 with an
            // equal value.
            if ((o1 is Dictionary<string, string>) && (o2 is Dictionary<string, string>))
            {
                Dictionary<string, string> d1 = o1 as Dictionary<string, string>;
                Dictionary<string, string> d2 = o2 as Dictionary<string, string>;
                if (d1.Keys.Count != d2.Keys.Count)
                    return false;
                foreach (string k in d1.Keys)
                {
                    if (!d2.Keys.Contains(k) || !d2[k].Equals(d1[k]))
                        return false;
                }
                return true;
            }

            // Any other type falls back to its own Equals, which for a reference type without an
            // override means identity.
            return o1.Equals(o2);
        }

        /// <summary>
        /// Formats a compared value for display: null gives an empty string, a list gives ['a,b']
        /// with the quotes around the whole joined text, a dictionary gives 'k1':'v1','k2':'v2',
        /// and anything else is wrapped in double quotes.
        /// </summary>
        public static string ObjectToString(object obj)
        {
            if (obj == null)
                return "";
            if (obj is List<string>)
                return string.Format("['{0}']", string.Join(",", obj as List<string>));
            if (obj is Dictionary<string, string>)
                return string.Format("{0}", string.Join(",", (obj as Dictionary<string, string>).Select(x => string.Format("'{0}':'{1}'", x.Key, x.Value))));

            return string.Format("\"{0}\"", obj);
        }
     

        /// <summary>
        /// SHA-256 over the UTF-8 bytes; string.Format turns a null phrase into empty text, so null
        /// and "" give the same hash.
        /// </summary>
        public static string CreateSHAHash(string Phrase)
        {
            return CreateHashString(Encoding.UTF8.GetBytes(string.Format("{0}", Phrase)), new SHA256Managed());
        }

        /// <summary>
        /// Hashes the picture's BMP encoding, so the result follows the decoded pixels rather than
        /// the bytes of an original file.
        /// </summary>
        public static string CreateSHA512Hash(Image picture)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                picture.Save(ms, ImageFormat.Bmp);
                return CreateSHA512Hash(ms.ToArray());
            }
        }

        public static string CreateSHA512Hash(byte[] data)
        {
            return CreateHashString(data, new SHA512Managed());
        }

        /// <summary>
        /// Output is uppercase hex, two characters per byte: 64 characters for SHA-256 and 128 for
        /// SHA-512; Clear releases the algorithm instance after its single use.
        /// </summary>
        private static string CreateHashString(byte[] data, HashAlgorithm HashTool)
        {
            byte[] hash = HashTool.ComputeHash(data);
            HashTool.Clear();
            StringBuilder hashValue = new StringBuilder();
            for (int i = 0; i < hash.Length; i++)
            {
                hashValue.Append(hash[i].ToString("X2"));
            }
            return hashValue.ToString();
        }

        /// <summary>
        /// Builds a T through the constructor matching parameters and returns null on failure
        /// instead of throwing, except for the COM cancel case, which propagates.
        /// </summary>
        public static T SafeCreate<T>(object[] parameters, string logFolderPath = null) where T : class
        {
            T o = null;

            try
            {
                o = (T)Activator.CreateInstance(typeof(T), parameters);
            }
            catch (Exception e)
            {
                // Exceptions thrown inside the constructor arrive wrapped by reflection, so the
                // COM error is looked for in InnerException.
                if (e.InnerException != null &&
                    e.InnerException is COMException)
                {
                    if (Marshal.GetHRForException(e.InnerException).ToString("X") ==
                        "80004004" /*COMException "operation aborted"*/ )
                    {
                        //this one we don't want to log, it's thrown on cancel
                        throw e;
                    }
                }

                // The failure is kept for callers to inspect after a null result, and written to a
                // log file only when a folder was given.
                LastSafeCreateException = e;
                if (logFolderPath != null)
                    WriteExceptionLogFile(logFolderPath, e);
            }
            return o;
        }

        /// <summary>
        /// The error of the last SafeCreate that failed; the caller that reads it clears it.
        /// </summary>
        public static Exception LastSafeCreateException { get; set; }

        /// <summary>
        /// Any exception from getFunc yields defaultValue.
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
        /// Writes a new file for each exception into folderPath\ErrorLogs, never overwriting an
        /// earlier report.
        /// </summary>
        public static void WriteExceptionLogFile(string folderPath, Exception ex, string additionalInfo = null)
        {

            String subFolderPath = Path.Combine(folderPath, "ErrorLogs");
            if (!Directory.Exists(subFolderPath))
                Directory.CreateDirectory(subFolderPath);

            string filename = string.Empty;
            int i = 0;
            // Names are Ex + yyMMdd-HH_mm_ss_fff + -NNN.log; when a name is taken the counter
            // moves from 000 to 001 and onward until a free name appears.
            do
            {
                filename = Path.Combine(subFolderPath, "Ex" + DateTime.Now.ToString("yyMMdd-HH_mm_ss_fff") + "-" + i.ToString("D3") + ".log");
                i++;
            } while (File.Exists(filename));

            TextWriter tw = new StreamWriter(filename);
            tw.WriteLine("RalneLia version: " + ProductInfo.VersionNumber);
            tw.WriteLine("OS version: " + Environment.OSVersion + (Environment.Is64BitOperatingSystem ? " x64" : " x86"));
            tw.WriteLine();
            tw.WriteLine();
            tw.WriteLine("Type: " + ex.GetType());
            tw.WriteLine("Message: \n" + ex.Message);
            tw.WriteLine();
            tw.WriteLine("Inner exception: \n" + ex.InnerException);
            tw.WriteLine();
            tw.WriteLine("Stack trace:\n" + ex.StackTrace);

            if (additionalInfo != null)
            {
                tw.WriteLine();
                tw.WriteLine();
                tw.WriteLine("Additional info:");
                tw.WriteLine(additionalInfo);
            }
            tw.Close();
        }
        /// <summary>
        /// Unlike WriteExceptionLogFile, the name is fixed by the caller and StreamWriter replaces
        /// any existing file of that name.
        /// </summary>
        public static void WriteSyncLogsToFile(string folderPath, string sFileName, string logInfo)
        {

            String subFolderPath = Path.Combine(folderPath, "ErrorLogs");
            if (!Directory.Exists(subFolderPath))
                Directory.CreateDirectory(subFolderPath);

            string filename = Path.Combine(subFolderPath, sFileName + ".log");

            TextWriter tw = new StreamWriter(filename);
            tw.WriteLine("RalneLia version: " + ProductInfo.VersionNumber);
            tw.WriteLine("OS version: " + Environment.OSVersion + (Environment.Is64BitOperatingSystem ? " x64" : " x86"));
            tw.WriteLine();
            tw.WriteLine(logInfo);
            tw.Close();

        }
    }
}
