/*
 * Trace listener that writes its XML trace to ol4gmsync.svclog under Microsoft\Outlook\RalneLia in
 * the user's roaming application data folder.
 */
using System.Diagnostics;

namespace OutlookGmailSync
{
    public class XmlTraceListener : XmlWriterTraceListener
    {
        private static string sTraceXmlPath =
            System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) +
            @"\Microsoft\Outlook\RalneLia\ol4gmsync.svclog";

        public XmlTraceListener(string filename) : base(sTraceXmlPath)
        {
        }
    }
}
