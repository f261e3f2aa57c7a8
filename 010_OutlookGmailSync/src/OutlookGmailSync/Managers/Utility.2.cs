/*
 * Provides small helpers: fetching an image over HTTP, comparing two images by their JPEG
 * encoding, and building one string from each public field of a type through reflection. Constants
 * uses that last helper for Google relation and protocol names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Net;
using System.Windows.Forms;
using System.IO;
using System.Drawing;

namespace OutlookGmailSync.Managers
{
    public static class Utility
    {
        public static Image DownloadImage(string _URL)
        {
            Image _tmpImage = null;
            try
            {
                HttpWebRequest _HttpWebRequest = (HttpWebRequest)WebRequest.Create(_URL);
                _HttpWebRequest.AllowWriteStreamBuffering = true;
                // Waits at most 20 seconds. A timeout, like any other failure, is logged and
                // returns null.
                _HttpWebRequest.Timeout = 20000;
                WebResponse _WebResponse = _HttpWebRequest.GetResponse();
                Stream _WebStream = _WebResponse.GetResponseStream();
                using (Image _streamImage = Image.FromStream(_WebStream))
                    _tmpImage = new Bitmap(_streamImage);
                _WebStream.Close();
                _WebResponse.Close();
            }
            catch (Exception exc)
            {
                LogManager.Log(exc);
                return null;
            }
            return _tmpImage;

        }

        public static bool ImageCompareString(Image firstImage, Image secondImage)
        {

            // The same reference counts as equal, and that includes both being null. Exactly one
            // null counts as different.
            if (firstImage == secondImage)
                return true;

            if ((firstImage == null && secondImage != null) || (firstImage != null && secondImage == null)) return false;

            var ms = new System.IO.MemoryStream();
            // Both images are encoded as JPEG into one stream, and their Base64 strings are
            // compared. Equality here means equal encoded bytes, not a pixel-by-pixel match.
            firstImage.Save(ms, System.Drawing.Imaging.ImageFormat.Jpeg);
            var first = Convert.ToBase64String(ms.ToArray());
            ms.Position = 0;
            secondImage.Save(ms, System.Drawing.Imaging.ImageFormat.Jpeg);
            var second = Convert.ToBase64String(ms.ToArray());
      
            return first.Equals(second);
        }

        public static List<string> GetPropertyValues(Type t, Func<FieldInfo,string> prepare)
        {            
           
            List<string> ret = new List<string>();
            // With no flags, GetFields returns only public fields, static and instance alike.
            // prepare decides the string for each field.
            foreach (FieldInfo fi in t.GetFields())
            {
               ret.Add(prepare(fi));                
            }
            return ret;
        }
    }
}
