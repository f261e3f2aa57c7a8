/*
 * An empty calendar wrapper with only a parameterless constructor.
 */
using Google.GData.Client;
using System.Windows.Forms;
using OutlookGmailSync.Core;
using Shared.Managers;
using Ionic.Zip;
using Google.GData.Extensions;

namespace OutlookGmailSync.Wrappers
{
    public class GmailCalendarWrapper
    {
        public GmailCalendarWrapper()
        { }
    }
}
