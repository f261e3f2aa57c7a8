/*
 * Diagnostics helpers: a text trace listener that writes to a fixed web log under the user's
 * roaming application data and deletes the old log when created, and a source switch that starts
 * off.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace Shared.Core
{
    public class TxtWebTraceListener : TextWriterTraceListener
    {
        /// <summary>
        /// Fixed log location used by every instance of the listener.
        /// </summary>
        private static string sTraceTxtPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Microsoft\\Outlook\\RalneLia\\ol4gm.net.web.log");

        public TxtWebTraceListener(string filename) : base(sTraceTxtPath)
        {
            // Removes the previous log. Any failure, such as the file being in use, is swallowed
            // so the listener is still constructed.
            try
            {
                if(File.Exists(sTraceTxtPath))
                {
                    File.Delete(sTraceTxtPath);
                }
            }
            catch (Exception)
            {
            }
        }

    }
    public class SMLSourceSwitch : SourceSwitch
    {
        private static string sSwitchValue = "Off";

        public SMLSourceSwitch(string displayName) : base(displayName)
        {
            // sSwitchValue holds "Off", so both branches, here and in the other constructor, leave
            // the switch off. "System.Net" is also set off explicitly.
            if (displayName.Equals("System.Net"))
            {
                Value = "Off";
            }
            else
            {
                Value = sSwitchValue; 
            }
        }
        public SMLSourceSwitch(string displayName, string defaultSwitchValue) : base(displayName, sSwitchValue)
        {
            if (displayName.Equals("System.Net"))
            {
                Value = "Off";
            }
            else
            {
                Value = sSwitchValue;
            }
        }
    }
}
