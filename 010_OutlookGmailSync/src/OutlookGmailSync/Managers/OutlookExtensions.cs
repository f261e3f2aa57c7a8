/*
 * Finds an Outlook contact's photo by scanning its attachments for a name that looks like a
 * contact picture, saving the first match to a temporary file and loading it as an image; null
 * when nothing matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Interop.Outlook;
using Shared.Managers;
using System.Drawing;
using System.IO;

namespace OutlookGmailSync.Managers
{
    public static class OutlookExtensions
    {
        public static Image GetPicture(this ContactItem contact)
        {
            List<string> fileNames = new List<string>() { "contactpicture", "contactphoto" };

            foreach (Attachment att in contact.Attachments)
            {
                    //selection all attachments with Name "contactpicture|", or "contactphoto|"
                    //because these might be the contact photos. 
                if (fileNames.Exists( x => att.DisplayName.ToLower().Contains(x)))
                {
                    string fileName = FileManager.GetTempFileName();
                    att.SaveAsFile(fileName);

                        if (File.Exists(fileName))
                        {
                            // Copying into a new Bitmap lets the loaded image be disposed,
                            // releasing the lock Image.FromFile keeps on the temp file.
                            using (Image rimage = Image.FromFile(fileName))
                            {
                                return new Bitmap(rimage);
                            }
                        }
                        else
                            return null;
                    }
            }
            return null;
        }
    }
}
