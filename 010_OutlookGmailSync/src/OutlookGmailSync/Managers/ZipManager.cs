/*
 * Packs a list of files into one zip archive and unpacks an archive into a folder, using
 * DotNetZip's ZipFile.
 */
using System.Collections.Generic;
using Ionic.Zip;
using System.IO;
using System.Windows.Forms;

namespace OutlookGmailSync.Managers
{
    public static class ZipManager
    {
        public static void CreateZip(string fileName, List<string> files)
        {
            using (ZipFile zip = new ZipFile())
            {
                foreach (string file in files)
                {
                    // The empty directory puts every file at the archive root, so two files with
                    // the same name from different folders map to the same entry.
                    zip.AddFile(file, "");
                }
                zip.Save(fileName);
            }
        }

        public static void ExtractTo(string fileName, string extractPath)
        {
            // A missing archive is skipped without any error, and existing files at the target are
            // silently overwritten.
            if (File.Exists(fileName))
            {
                using (ZipFile zip = Ionic.Zip.ZipFile.Read(fileName))
                {
                    foreach (ZipEntry e in zip)
                    {
                        e.Extract(extractPath, ExtractExistingFileAction.OverwriteSilently);
                    }
                }
            }
        }
    }
}
