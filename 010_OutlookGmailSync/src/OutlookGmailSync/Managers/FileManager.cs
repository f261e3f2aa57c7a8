using System;
using System.Collections.Generic;
using System.IO;

namespace OutlookGmailSync.Managers
{
    /// <summary>
    /// Manages the Temporary working folder.
    /// </summary>
    public static class FileManager
    {
        /// <summary>
        /// Get location of the Application Temporary working Folder.
        /// </summary>
        public static string ApplicationTempFolder = Path.Combine(Path.GetDirectoryName(Path.GetTempPath()), "O4GTemp");

        /// <summary>
        /// Get uri path to temporary file folder.
        /// </summary>
        /// <param name="folderName">If you want to get specialized temp folder name.</param>
        /// <returns>Uri path to temporary file folder.</returns>
        public static string GetTempFolder(string folderName = null)
        {
            if (folderName != null)
            {
                return Path.Combine(ApplicationTempFolder, folderName);
            }

            return ApplicationTempFolder;
        }

        /// <summary>
        /// Get uri path to the new temporary file.
        /// </summary>
        /// <param name="folderName">If you want to specify folder name.</param>
        /// <param name="stringfileNamePrefix">If you need some prefix that there will be in file name.</param>
        /// <returns>Uri path to the new temporary file.</returns>
        public static string GetTempFileName(string folderName = null, string stringfileNamePrefix = null)
        {
            return Path.Combine(GetTempFolder(folderName),
                                ((string.IsNullOrEmpty(stringfileNamePrefix) ? "" : stringfileNamePrefix + "-") +
                                 Guid.NewGuid()));
        }

        /// <summary>
        /// Cleaning temporary folder (remove all files in folder or create it).
        /// </summary>
        /// <param name="folderName">Folder name what you want to clean up.</param>
        public static void CleanTempFolder(string folderName = null)
        {
            string folder = GetTempFolder(folderName);
            try
            {
                if (Directory.Exists(folder))
                {
                    foreach (string item in Directory.GetFiles(folder))
                    {
                        File.Delete(item);                        
                    }
                }
                else
                {
                    Directory.CreateDirectory(folder);
                }
            }
            catch(Exception ex)
            {
                LogManager.Log(ex);                
            }            
        }

        /// <summary>
        /// Get list of all files in folder.
        /// </summary>
        /// <param name="folder">folder in that files should be fetched.</param>
        /// <returns>List of absolute paths for each file in folder.</returns>
        public static List<string> GetFolderFilesList(string folder)
        {
            var list = new List<string>();

            // A missing folder gives an empty list.
            if (Directory.Exists(folder))
            {
                foreach (string item in Directory.GetFiles(folder))
                {
                    list.Add(item);
                }
            }

            return list;
        }
    }
}
