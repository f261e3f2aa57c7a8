/*
 * Gathers static helpers that turn an exception, with product and OS details, into text, which
 * WriteExceptionLogFile saves in an ErrorLogs folder. It also turns strings, byte arrays or images
 * into uppercase hex digests through the shared CreateHashString routine.
 * GenerateContactsRelationFullPath uses CreateSHAHash to name a settings file for each folder and
 * account pair. The methods keep no state between calls, so they can be called in any order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Security.Cryptography;
using Shared.Constants;
using System.Collections;
using System.ServiceProcess;
using System.Drawing;
using System.Drawing.Imaging;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Channels;



namespace Shared.Core
{
    public class SharedUtility
    {
        /// <summary>
        /// Builds the report through a writer on a MemoryStream and reads it back with a reader on
        /// the same stream. ex must not be null, since its members are read directly.
        /// additionalInfo adds a trailing section only when it is not null.
        /// </summary>
        public static string GenerateExceptionText(Exception ex, string additionalInfo = null)
        {
            string ret = "";
            TextWriter tw = null;
            StreamReader sr = null;

            try
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    tw = new StreamWriter(ms);
                    sr = new StreamReader(ms);

                    tw.WriteLine(@"RalneLia version: " + ProductInfo.VersionNumber);
                    tw.WriteLine(@"OS version: " + Environment.OSVersion.VersionString + (Environment.Is64BitOperatingSystem ? " x64" : " x86"));
                    tw.WriteLine("");
                    tw.WriteLine("");
                    tw.WriteLine(@"Type: " + ex.GetType()?.ToString());
                    tw.WriteLine(@"Message: " + '\n' + ex.Message);
                    tw.WriteLine("");
                    // When there is no inner exception, the label is followed by an empty line.
                    tw.WriteLine(@"Inner exception: " + '\n' + ex.InnerException?.ToString());
                    tw.WriteLine("");
                    tw.WriteLine(@"Stack trace:" + '\n' + ex.StackTrace);

                    if ( additionalInfo != null )
                    {
                        tw.WriteLine("");
                        tw.WriteLine("");
                        tw.WriteLine(@"Additional Info:");
                        tw.WriteLine(additionalInfo);
                    }


                    // Without the flush, buffered text would not yet be in the stream. Without
                    // resetting Position, the read would start at the end and return nothing.
                    tw.Flush();
                    ms.Position = 0;

                    ret = sr.ReadToEnd();
                }
            }
            finally
            {
                if (tw != null)
                    tw.Dispose();

                if (sr != null)
                    sr.Dispose();
            }

            return ret;
        }

        public static void WriteExceptionLogFile(string folderPath, Exception ex, string additionalInfo = null)
        {
            // Creates ErrorLogs under folderPath the first time it is needed.
            string exDir = Path.Combine(folderPath, "ErrorLogs");
            if (!Directory.Exists(exDir))
                Directory.CreateDirectory(exDir);

            string logPath = string.Empty;
            int i = 0;
            // Each name holds the time to the millisecond plus a three-digit counter. The first
            // try ends in -000.log, and if that file exists the loop tries -001 and so on, reading
            // the clock again each time.
            do
            {
                logPath = Path.Combine(exDir, "Ex" + DateTime.Now.ToString("yyMMdd-HH_mm_ss_fff-") + i.ToString("D3") + ".log");
                i++;
            }
            while (File.Exists(logPath));

            using (TextWriter tw = new StreamWriter(logPath))
            {
                tw.Write(GenerateExceptionText(ex, additionalInfo));
            }
        }

        public static string CreateSHAHash(string Phrase)
        {
            // Concatenating with "" turns a null Phrase into an empty string, so it is hashed
            // instead of throwing.
            return CreateHashString(Encoding.UTF8.GetBytes(Phrase + ""), new SHA256CryptoServiceProvider());
        }
        public static string CreateSHA512Hash(Byte[] data)
        {
            return CreateHashString(data, new SHA256CryptoServiceProvider());
        }
        private static string CreateHashString(Byte[] data, HashAlgorithm HashTool)
        {
            // The algorithm instance is cleared after this single use, so each caller passes a
            // fresh one. Each digest byte becomes two uppercase hex digits (10 gives "0A"), so a
            // 32-byte digest yields 64 characters.
            Byte[] HashData = HashTool.ComputeHash(data);
            HashTool.Clear();
            StringBuilder result = new StringBuilder();
            for (int i = 0; i < HashData.Length; i++)
                result.Append(HashData[i].ToString("X2"));
            return result.ToString();
        }
        public static string CreateSHA512Hash(Image picture)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                // The image is re-encoded as BMP before hashing, so the digest follows the pixels
                // as saved in that format, not the bytes of its source file.
                picture.Save(ms, ImageFormat.Bmp);
                return CreateSHA512Hash(ms.ToArray());
            }
        }

        public static string GenerateContactsRelationFullPath(string settingsFolderPath, string googleAccountName, string outlookFolderPath, out string relationsKey)
        {
            relationsKey = string.Empty;
            // Backslashes in the folder path become underscores, and the account name is appended
            // up to its first '@', or whole if it has none. For example, "A\B" and "jo" give
            // "A_Bjo". That key is hashed, returned through relationsKey, and used as "<hash>.dat"
            // under settingsFolderPath.
            int index = googleAccountName.IndexOf('@');

            // Format relations key signature = outlookfolderPath_googleEmailAddressWithoutDomain            
            relationsKey = outlookFolderPath.Replace("\\", "_") + (index >= 0 ? googleAccountName.Substring(0, index) : googleAccountName); 

            relationsKey = CreateSHAHash(relationsKey);
            return Path.Combine(settingsFolderPath, relationsKey + ".dat");
        }

    }
}
