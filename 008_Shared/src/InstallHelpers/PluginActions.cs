using System;
using System.Reflection;
using System.IO;
using Microsoft.Win32;
using Shared.Constants;
using System.ServiceProcess;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Shared.Core;
using Shared.InstallHelpers;
using Shared.Managers;

namespace InstallHelpers
{
    public static class PluginActions
    {
        private const int HWND_BROADCAST = 0xffff;
        private const uint WM_SETTINGCHANGE = 0x001A;
        static RegistryKey RootKey = Registry.CurrentUser;
        public static string RegistryAddinsPath = @"Software\Microsoft\Office\Outlook\Addins";
        static string PluginRegistryKeyName = "RalneLia.Connect.IDTExt";

        [DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        static extern bool SendNotifyMessage(IntPtr hWnd, uint Msg, UIntPtr wParam, string lParam);

        public static bool IsInstalled()
        {
            bool res = false;
            using (RegistryKey sk = RootKey.OpenSubKey(string.Format(@"{0}\{1}", RegistryAddinsPath, PluginRegistryKeyName)))
            {
                res = (sk != null);
            }
            return res;
        }

        public static int GetLoadBehavior()
        {
            int res = -1;
            using (RegistryKey sk = RootKey.OpenSubKey(string.Format(@"{0}\{1}", RegistryAddinsPath, PluginRegistryKeyName)))
            {
                if (sk != null)
                {
                    // Throws if LoadBehavior is missing or not a DWORD; -1 means the add-in key
                    // does not exist.
                    res = (int)sk.GetValue("LoadBehavior");
                }
            }
            return res;
        }

        /// <summary>
        /// The 32-bit view replaces RootKey for the rest of the process, so later IsInstalled,
        /// Uninstall and GetLoadBehavior calls also use it.
        /// </summary>
        public static void Install(bool fRegistry32 = false)
        {
            // Assign Registry32 if we need if
            if (fRegistry32)
            {
                RootKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry32);
            }

            // Remove all exists Plugins before install
            Uninstall();

            string sManifestPath = string.Format(@"file:///{0}/RalneLia.Connect.VSTO.vsto|vstolocal",
                Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));

            // Plugins key
            RegistryKey rkPlugins = RootKey.OpenSubKey(RegistryAddinsPath, true);
            if (rkPlugins == null)
            {
                rkPlugins = RootKey.CreateSubKey(RegistryAddinsPath);
            }

            if (rkPlugins != null)
            {
                RegistryKey rkMeeting4PlusExt = rkPlugins.OpenSubKey(PluginRegistryKeyName, true);
                if (rkMeeting4PlusExt == null)
                {
                    rkMeeting4PlusExt = rkPlugins.CreateSubKey(PluginRegistryKeyName);
                }

                // Set options
                if (rkMeeting4PlusExt != null)
                {
                    rkMeeting4PlusExt.SetValue(@"Description", ProductInfo.AppDescription);
                    rkMeeting4PlusExt.SetValue(@"FriendlyName", ProductInfo.FriendlyName);
                    rkMeeting4PlusExt.SetValue(@"Manifest", sManifestPath);
                    rkMeeting4PlusExt.SetValue(@"ManifestLocation", sManifestPath);
                    rkMeeting4PlusExt.SetValue(@"ManifestName", sManifestPath);
                    // LoadBehavior 3 asks Outlook to load the add-in at startup.
                    rkMeeting4PlusExt.SetValue(@"LoadBehavior", 0x3);

                    rkMeeting4PlusExt.Close();
                }

                rkPlugins.Close();
            }

            InstallLogger.Log(@"Plugin installed successfully");
        }

        public static void Uninstall()
        {
            using (RegistryKey pluginsKey = RootKey.OpenSubKey(RegistryAddinsPath, true))
            {
                if (pluginsKey != null)
                {
                    // The false argument makes a missing subkey a no-op instead of an exception.
                    pluginsKey.DeleteSubKeyTree(PluginRegistryKeyName, false);
                }
            }

            InstallLogger.Log(@"Plugin uninstalled successfully");
        }

        public static void RemoveVstoLogFile()
        {
            string PluginDirectory = AssemblyHelper.GetAssemblyDirectory();
            string fName = @"RalneLia.Connect.VSTO.vsto.log";
            string fPath = Path.Combine(PluginDirectory, fName);
            if (File.Exists(fPath))
            {
                File.Delete(fPath);
            }
        }

        public static void SetupLoggingOptions()
        {
            // Writes the machine-wide environment under HKLM, so this needs administrator rights;
            // without them OpenSubKey throws.
            using (RegistryKey loggingKey = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\Session Manager\Environment", true))
            {
                if (loggingKey != null)
                {
                    loggingKey.SetValue("VSTO_LOGALERTS", "0", RegistryValueKind.String);

                    // Notify the OS that the VSTO log settings has changed
                    // Mono has no user32 SendNotifyMessage to broadcast through; the value is written all the same.
                    try { SendNotifyMessage((IntPtr)HWND_BROADCAST, WM_SETTINGCHANGE, (UIntPtr)0, "Environment"); } catch (DllNotFoundException) { } catch (EntryPointNotFoundException) { }
                }
            }
        }

        /// <summary>
        /// Add RalneLia addin to trusted addin list
        /// 2 Keys that we need to update
        /// 1) DoNotDisableAddinList --> RalneLia.Manager=1
        /// We found that the Resiliency/AddinList update   HKEY_CURRENT_USER\Software\Policies\Microsoft\Office\16.0\Outlook\Resiliency\AddinList is not enough.
        /// We found this other reference here: https://support.microsoft.com/en-us/office/change-the-resiliency-options-of-an-om-for-outlook-c2805b3e-484a-47bd-9326-409c92c001d9
        /// "If the add-in is blocked by policy in the Group Policy key (HKEY_CURRENT_USER\Software\Policies\Microsoft\Office\Outlook\Resiliency\DoNotDisableAddinList)."
        /// In this key we have the addin with a value 0, which means that it is disabled. We need to set a value 1 to enable it.
        /// 
        /// 2) Policies\AddinList --> RalneLia.Manager=1
        /// HKEY_CURRENT_USER\Software\Policies\Microsoft\Office\16.0\Outlook\Resiliency\AddinList (on Windows); or HKEY_CURRENT_USER/Software/Policies/Microsoft/Office/Outlook/Resiliency/AddinList (on Mac)
        /// Additionally, the user can add the add-in or application to the list by creating or updating the DWORD value under the 
        /// following Group Policy key (HKEY_CURRENT_USER\Software\Policies\Microsoft\Office\Outlook\Resiliency\AddinList), and 
        /// specifying a value equal to 1 to enable a policy entry, or 0 to disable it. To define also the Value name, you can follow 
        /// the format Id = AddinClsidOrProgId,AddinExePath. For example:
        /// 
        /// Name: RalneLia.Manager
        /// Value: 1
        /// Type: DWORD
        /// Data: 1
        /// </summary>
        public static void AddPluginToTrustedAddinList(string sSubKeyName, bool fAddLogs = true)
        {
            // The Resiliency lists are only handled for Outlook major version 15 and later.
            if (Shared.InstallHelpers.OutlookInfo.MajorVersion < 15)
            {
                return;
            }

            RegistryKey k = null;
            string sFullPath = string.Empty;
            try
            {
                if (sSubKeyName.Equals("DoNotDisableAddinList"))
                {
                    sFullPath = $@"Software\Microsoft\Office\{Shared.InstallHelpers.OutlookInfo.MajorVersion}.0\Outlook\Resiliency\DoNotDisableAddinList";
                }
                else if (sSubKeyName.Equals(@"Policies\AddinList"))
                {
                    sFullPath = $@"Software\Policies\Microsoft\Office\{Shared.InstallHelpers.OutlookInfo.MajorVersion}.0\Outlook\Resiliency\AddinList";
                }
                else
                {
                    return; // nothing to do 
                }

                k = Registry.CurrentUser.CreateSubKey(sFullPath, RegistryKeyPermissionCheck.ReadWriteSubTree);//CreateSubKey opens a key, or creates it if it doesn't exist
                if (k != null)
                {
                    //adding RalneLia if it doesn't exist with a value of 1
                    if (!string.Join("; ", k.GetValueNames()).ToLower().Contains("ralnelia"))
                    {
                        k.SetValue("RalneLia.Manager", 1, RegistryValueKind.DWord);
                        k.SetValue("RalneLia.Connect.IDTExt", 1, RegistryValueKind.DWord);
                        k.SetValue("RalneLia.Connect.VSTO", 1, RegistryValueKind.DWord);
                        if (fAddLogs)
                        {
                            InstallLogger.Log($"Resiliency Trusted List: Add RalneLia to {sFullPath}");
                        }
                    }
                    else
                    {
                        //adding any missing RalneLia entry with a value of 1
                        foreach (string s in new[] { "RalneLia.Manager", "RalneLia.Connect.IDTExt", "RalneLia.Connect.VSTO" })
                        {
                            if (k.GetValue(s) == null)
                            {
                                k.SetValue(s, 1, RegistryValueKind.DWord);
                            }
                        }
                        //updating RalneLia.Manager and any other possible RalneLia.* regardless of its value
                        foreach (string n in k.GetValueNames())
                        {
                            // The cast assumes every matching value is a DWORD; another type
                            // throws and is caught and logged below.
                            int val = n.ToLower().Contains("ralnelia") ? (int)k.GetValue(n) : -1;
                            if (n.ToLower().Contains("ralnelia") && val != 1)
                            {
                                k.SetValue(n, 1, RegistryValueKind.DWord);
                                if (fAddLogs)
                                {
                                    InstallLogger.Log($"Resiliency Trusted List: Enable {n} in {sFullPath}");
                                }
                            }
                            else if (n.ToLower().Contains("ralnelia") & fAddLogs)
                            {
                                InstallLogger.Log($"Resiliency Trusted List: value {n} is {val}");
                            }
                        }
                    }
                }
                else if (fAddLogs)
                {
                    InstallLogger.Log($"Resiliency Trusted List: {sSubKeyName} Key is null");
                }
            }
            catch (Exception ex)
            {
                InstallLogger.Log($"Resiliency Trusted List: Failed to add Base Add-in to trusted list: {ex.Message}, {sFullPath}");
            }
            finally
            {
                if (k != null)
                {
                    k.Close();
                }
            }
        }

        /// <summary>
        /// DisabledItems key --> NoLog
        /// Remove RalneLia addin from disabled items list
        /// </summary>
        public static void RemovePluginFromDisabledItems(string sSubKeyName, bool fAddLogs = true)
        {
            bool found = false;
            RegistryKey k = null;
            RegistryKey rootKey = null;
            try
            {
                string sFullPath = $@"Software\Microsoft\Office\{Shared.InstallHelpers.OutlookInfo.MajorVersion}.0\Outlook\Resiliency\{sSubKeyName}";

                // A 32-bit Outlook on a 64-bit OS keeps these keys in the 32-bit registry view.
                if (Environment.Is64BitOperatingSystem && !Shared.InstallHelpers.OutlookInfo.Outlook64)
                {
                    rootKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry32);
                    if (rootKey != null)
                    {
                        k = rootKey.OpenSubKey(sFullPath, true);
                        // Closing rootKey here leaves k open, and the finally block closes rootKey
                        // again.
                        rootKey.Close();
                    }
                }
                else
                {
                    k = Registry.CurrentUser.OpenSubKey(sFullPath, true);
                }


                if (k != null)
                {
                    foreach (string n in k.GetValueNames())
                    {
                        // DisabledItems values are binary; a non-binary value throws and ends the
                        // whole scan through the empty catch.
                        byte[] v = (byte[])k.GetValue(n);
                        string sVal = string.Empty;
                        foreach (byte b in v)
                        {
                            // Zero bytes are skipped so UTF-16 text reads as plain ASCII
                            // characters.
                            if (b != 0)
                            {
                                sVal += ((char)b).ToString();
                            }
                        }
                        if (sVal.ToLower().Contains("ralnelia"))
                        {
                            // Deleting values while enumerating is allowed because GetValueNames
                            // returned a copy of the names.
                            k.DeleteValue(n);
                            found = true;
                            InstallLogger.Log($"Found Resiliency {sSubKeyName} - {sVal}");
                        }
                    }
                    if (!found & fAddLogs)
                    {
                        InstallLogger.Log($"Resiliency {sSubKeyName} not Found");
                    }
                }
                else if (fAddLogs)
                {
                    InstallLogger.Log($"Resiliency {sSubKeyName} Key is null");
                }
            }
            catch (Exception)
            {
                // It's okay to fail if key is not exist
            }
            finally
            {
                if (k != null)
                {
                    k.Close();
                }
                if (rootKey != null)
                {
                    rootKey.Close();
                }
            }
        }
    }
}
