/*
 * Extracts a contact's picture from its Outlook attachments. It scans the contact's attachments
 * and takes the first one whose display name contains "contactpicture" or "contactphoto", ignoring
 * case. It saves that attachment to a temporary file and loads it as an in-memory bitmap.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Interop.Outlook;
using System.IO;
using System.Drawing;

namespace OutlookGmailSync.Managers
{
    public static class OutlookExtensions
    {
        public static Image GetPicture(this ContactItem contact)
        {
            List<string> contactPictures = new List<string>() { "contactpicture", "contactphoto" };
            foreach (Attachment att in contact.Attachments)
            {
                // Only the first matching attachment is tried: if saving it produces no file, null
                // is returned rather than going on to later attachments.
                if (contactPictures.Exists(x=>att.DisplayName.ToLower().Contains(x)))
                {
                    string imagePath = FileManager.GetTempFileName();
                    att.SaveAsFile(imagePath);
                    if (File.Exists(imagePath))
                    {
                        using (Image img = Image.FromFile(imagePath))
                        {
                            // Image.FromFile keeps the file locked until the image is disposed, so
                            // the pixels are copied into a new Bitmap that outlives the using
                            // block.
                            return new Bitmap(img);
                        }
                    }
                    return null;
                }
            }
            return null; 
        }
    }
}
