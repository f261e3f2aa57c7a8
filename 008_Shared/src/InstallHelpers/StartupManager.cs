/*
 * Registers and unregisters the Outlook add-in's COM components. Install runs regsvr32 on the
 * connect shim and on either the 32-bit or the x64 startup DLL, chosen by OutlookInfo.Outlook64.
 * Remove undoes this, and also unregisters the managed add-in assembly and deletes its key under
 * the Outlook Addins path. All DLLs are resolved in the folder of the executing assembly.
 * RemovePluginFromDisabledItems clears matching entries from Outlook's resiliency disabled list.
 */
namespace InstallHelpers
{
    using Microsoft.Win32;
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Security;
    using System.Security.Principal;

    public static class StartupManager
    {
        /// <summary>
        /// Relative path opened under both HKCU and HKLM; Remove deletes the add-in key below it.
        /// </summary>
        public static String RegistryAddinsPath = @"Software\Microsoft\Office\Outlook\Addins";
        private static String PluginRegistryKeyName = "RalneLia.Manager";

        /// <summary>
        /// Managed unregistration needs admin rights and is skipped without them. Any error there
        /// is swallowed so the registry and regsvr32 steps still run.
        /// </summary>
        public static void Remove()
        {
            string currentDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            try
            {
                WindowsPrincipal pricipal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
                bool hasAdministrativeRight = pricipal.IsInRole(WindowsBuiltInRole.Administrator);
                if (hasAdministrativeRight)
                {
                    RegistrationServices regAsm = new RegistrationServices();
                    Assembly assembly = Assembly.LoadFrom(Path.Combine(currentDirectory, "RalneLia.Connect.IDTExt.dll"));
                    // Unregisters the COM-visible types of the loaded assembly, as regasm /u does.
                    regAsm.UnregisterAssembly(assembly);
                    InstallLogger.Log(string.Format("Assembly {0} Unregisterd", Path.GetFileName(assembly.CodeBase)));
                }
            }
            catch (Exception) { }

            // Applied to HKCU and then HKLM. Passing false to DeleteSubKeyTree makes a missing
            // add-in key a no-op. Access errors are only logged; any other exception propagates
            // out of Remove.
            Action<Microsoft.Win32.RegistryKey> unregisterIDExt = (rootKey) =>
            {
                try
                {
                    using (var subKey = rootKey.OpenSubKey(RegistryAddinsPath, true))
                    {
                        if (subKey != null)
                        {
                            subKey.DeleteSubKeyTree(PluginRegistryKeyName, false);
                            InstallLogger.Log(string.Format("Startup Manager removed from {0}", rootKey.Name));
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (ex is SecurityException || ex is System.UnauthorizedAccessException)
                    {
                        InstallLogger.Log(string.Format("Can't remove Startup Manager from {0}", rootKey.Name));
                    }
                    else
                    {
                        throw ex;
                    }
                }
            };
            unregisterIDExt(Microsoft.Win32.Registry.CurrentUser);
            unregisterIDExt(Microsoft.Win32.Registry.LocalMachine);

            // All three shims are unregistered, whichever one Install chose.
            RegisterShim(Path.Combine(currentDirectory, "RalneLia.Connect.11.dll"), true);
            RegisterShim(Path.Combine(currentDirectory, "RalneLia.Startup.dll"), true);
            RegisterShim(Path.Combine(currentDirectory, "RalneLia.Startup.x64.dll"), true);

            InstallLogger.Log("StartupManager removed succesfully");
        }

        /// <summary>
        /// Needs an OutlookInfo that is already constructed; besides the connect shim, exactly one
        /// of the two startup DLLs is registered.
        /// </summary>
        public static void Install(OutlookInfo outlookInfo)
        {
            string currentDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            RegisterShim(Path.Combine(currentDirectory, "RalneLia.Connect.11.dll"));
            if (!outlookInfo.Outlook64)
            {
                RegisterShim(Path.Combine(currentDirectory, "RalneLia.Startup.dll"));
            }
            else
            {
                RegisterShim(Path.Combine(currentDirectory, "RalneLia.Startup.x64.dll"));
            }

            InstallLogger.Log("StartupManager installed succesfully");
        }

        /// <summary>
        /// Deletes Outlook's disabled-item entries whose value bytes, with zero bytes dropped,
        /// contain "ralnelia" ignoring case. Every error, including a missing key, is
        /// swallowed.
        /// </summary>
        public static void RemovePluginFromDisabledItems(OutlookInfo outlookInfo, bool fAddLogs = true)
        {
            bool isRemoved = false;
            try
            {
                string regKeyPath = String.Format(@"Software\Microsoft\Office\{0}.0\Outlook\Resiliency\DisabledItems", outlookInfo.MajorVersion);
                RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(regKeyPath, true);
                // For 32-bit Outlook on a 64-bit OS, the entries live in the 32-bit registry view,
                // so the key opened above is replaced. If the key is missing it stays null, and
                // the resulting exception ends the method silently.
                if (System.Environment.Is64BitOperatingSystem && !outlookInfo.Outlook64)
                {
                    RegistryKey key32Base = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry32);
                    key = key32Base.OpenSubKey(regKeyPath, true);
                }
                // GetValueNames returns an array, so deleting values inside the loop doesn't
                // disturb the iteration.
                foreach (string valueName in key.GetValueNames())
                {
                    // A non-binary value makes this cast throw, which ends the whole scan.
                    byte[] bBuffer = (byte[])key.GetValue(valueName);
                    string strAddonName = string.Empty;
                    // Each nonzero byte becomes one character. For ASCII text stored as UTF-16
                    // this strips the zero high bytes, so the bytes 'A',0,'b',0 give "Ab".
                    foreach (byte b in bBuffer)
                    {
                        if (b != 0)
                        {
                            strAddonName += (char)b;
                        }
                    }
                    if (strAddonName.ToLower().Contains("ralnelia"))
                    {
                        key.DeleteValue(valueName);
                        isRemoved = true;
                        InstallLogger.Log(string.Format("Found Resiliency Disabled Item - {0}", strAddonName));
                    }
                }
                // fAddLogs silences only this not-found line; removals are always logged.
                if (!isRemoved && fAddLogs)
                {
                    InstallLogger.Log(string.Format("Resiliency Disabled Item not Found"));
                }
            }
            catch (Exception) { }

        }

        /// <summary>
        /// Runs regsvr32 silently and waits for it to finish; for example, unregistering a.dll
        /// builds the arguments /u /s "a.dll". The exit code isn't read, so the log line is written
        /// whatever regsvr32 returned, and a failure to start the process is swallowed.
        /// </summary>
        private static void RegisterShim(string filePath, bool unregister = false)
        {
            try
            {
                string strCmdParams = unregister ? "/u " : string.Empty;
                strCmdParams += "/s \"";
                strCmdParams += filePath;
                strCmdParams += "\"";

                Process process = new Process();

                process.StartInfo.FileName = "regsvr32.exe";
                process.StartInfo.Arguments = strCmdParams;
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.CreateNoWindow = true;
                process.StartInfo.RedirectStandardOutput = true;
                process.Start();

                process.WaitForExit();
                process.Close();
                InstallLogger.Log(string.Format("{1} {0} COM component", Path.GetFileName(filePath), unregister ? "Unregister" : "Register"));
            }
            catch (Exception) { }
        }
    }
}
