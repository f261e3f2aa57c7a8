using Microsoft.Win32;
using System;

namespace Shared.InstallHelpers
{
    public class InternetExplorerHelper
    {
        /// <summary>
        /// On 64-bit Windows both the Wow6432Node and native keys are written so 32-bit and 64-bit
        /// processes see the setting.
        /// </summary>
        public static void SetupEmulationVersion()
        {
            //for 64bit
            if (Environment.Is64BitOperatingSystem)
            {
                //for 64bit
                SetupEmulationVersion(@"Software\Wow6432Node\Microsoft\Internet Explorer\MAIN\FeatureControl\FEATURE_BROWSER_EMULATION");
            }

            //for 32bit
            SetupEmulationVersion(@"Software\Microsoft\Internet Explorer\MAIN\FeatureControl\FEATURE_BROWSER_EMULATION");
        }

        private static void SetupEmulationVersion(string key)
        {
            using (RegistryKey rootKey = Registry.LocalMachine.OpenSubKey(key, true))
            {
                // Only an existing FeatureControl key is updated; none is created, so a missing
                // key leaves emulation unchanged.
                if (rootKey == null)
                {
                    return;
                }

                //(Dword) Developer Mode = 11001 (0x2AF9)
                //(Dword) IE10 = 10001 (0x2711)
                //(Dword) IE9 (standards mode) = 9999 (0x270F)
                //(Dword) IE8 (standards mode) = 8888 (0x22B8)
                //(Dword) IE7 (quirks mode) = 7000 (0x1B58)
                rootKey.SetValue("OutlookGmailSync.x86.exe", 8000);
                rootKey.SetValue("OutlookGmailSync.x64.exe", 8000);
            }
        }
    }
}
