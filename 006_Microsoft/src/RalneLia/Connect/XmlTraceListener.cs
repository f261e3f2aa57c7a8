/*
 * Writes System.Diagnostics trace output as XML to one fixed file under the user's application
 * data folder.
 */
using System;
using System.Diagnostics;

namespace RalneLia.Connect
{
    public class XmlTraceListener : XmlWriterTraceListener
    {
        static string sTraceXmlPath =
            string.Concat(
                System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData),
                @"\Microsoft\Outlook\RalneLia\ol4gmidte.svclog");

        /// <summary>
        /// The filename argument is not used; the base listener always gets sTraceXmlPath.
        /// </summary>
        public XmlTraceListener(string filename)
            : base(sTraceXmlPath)
        {            
        }
    }
}
