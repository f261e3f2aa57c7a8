/*
 * Installs and removes the add-in's startup registration for Outlook. Install registers the
 * Connect.11 shim through regsvr32, plus one startup shim chosen by OutlookInfo.Outlook64. Remove
 * unregisters the managed COM assembly when running as administrator, deletes the add-in key under
 * the per-user and machine Addins paths, and unregisters all three shims. Each step writes a line
 * to the install log.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime;
using System.Resources;
using System.Security;
using System.Diagnostics;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Windows.Forms;
using Shared.ExtMAPI;
using Microsoft.Win32;

namespace Shared.InstallHelpers
{
    public static class StartupManager
    {
        public static string RegistryAddinsPath = @"Software\Microsoft\Office\Outlook\Addins";
        private static string PluginRegistryKeyName = "RalneLia.Manager";

        public static void Remove()
        {
            var dirName = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            try {
                // Only an administrator unregisters the managed assembly through
                // RegistrationServices; any error here, such as a missing DLL, is ignored so the
                // registry cleanup still runs.
                if(new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator)) {
                    RegistrationServices regAsm = new RegistrationServices();
                    var asem = System.Reflection.Assembly.LoadFrom(Path.Combine(dirName, "RalneLia.Connect.IDTExt.dll"));
                    regAsm.UnregisterAssembly(asem);
                    global::InstallHelpers.InstallLogger.Log(string.Format("Assembly {0} Unregisterd", Path.GetFileName(asem.CodeBase)), true);
                }
            } catch (Exception) { }

            // Access errors are logged and skipped so a per-user removal still completes without
            // admin rights; any other exception is rethrown out of Remove.
            Action<RegistryKey> removeKey = (RegistryKey rootKey) =>
            {
                try
                {
                    using (var securityKey = rootKey.OpenSubKey(RegistryAddinsPath, true))
                    {
                        if (securityKey != null)
                        {
                            // With false as the second argument, a missing subkey is not an error.
                            securityKey.DeleteSubKeyTree(PluginRegistryKeyName, false);
                            global::InstallHelpers.InstallLogger.Log(string.Format("Startup Manager removed from {0}", rootKey.Name), true);
                        }
                    }
                }
                catch (Exception exp)
                {
                    if (exp is SecurityException || exp is UnauthorizedAccessException)
                    {
                        global::InstallHelpers.InstallLogger.Log(string.Format("Can't remove Startup Manager from {0}", rootKey.Name), true);
                    }
                    else
                    {
                        throw exp;
                    }
                }
            };

            removeKey(Registry.CurrentUser);
            removeKey(Registry.LocalMachine);

            //Unregister shim
            RegisterShim(Path.Combine(dirName, "RalneLia.Connect.11.dll"), true);
            // Both startup shims are unregistered whatever the bitness, since Install may have
            // registered either one.
            RegisterShim(Path.Combine(dirName, "RalneLia.Startup.dll"), true);
            RegisterShim(Path.Combine(dirName, "RalneLia.Startup.x64.dll"), true);

            global::InstallHelpers.InstallLogger.Log("StartupManager removed successfully", true);
        }

        public static void Install()
        {
            var dirName = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            RegisterShim(Path.Combine(dirName, "RalneLia.Connect.11.dll"));

            // Outlook64 equals the OS bitness until UpdateOutlookInfoFromSystem has run
            // CheckBitness, so which shim is chosen depends on whether that update happened first.
            if (!OutlookInfo.Outlook64)
            {
                //Register 32bit shim
                RegisterShim(Path.Combine(dirName, "RalneLia.Startup.dll"));
            }
            else
            {
                RegisterShim(Path.Combine(dirName, "RalneLia.Startup.x64.dll"));
            }

            global::InstallHelpers.InstallLogger.Log("StartupManager installed successfully", true);
        }

        private static void RegisterShim(string filePath, bool unregister = false)
        {
            try
            {
                // For example, unregistering C:\App\a.dll gives the arguments /u /s
                // "C:\App\a.dll"; /s keeps regsvr32 from showing message boxes.
                string switchArg = unregister ? "/u " : string.Empty;
                switchArg += "/s \"";
                switchArg += filePath;
                switchArg += "\"";

                Process proc = new Process
                {
                    StartInfo = { FileName = "regsvr32.exe",
                        Arguments = switchArg,
                        UseShellExecute = false,
                        CreateNoWindow = true,
                        RedirectStandardOutput = true }
                };

                proc.Start();
                // Waits for regsvr32 so registrations run one after another; if starting it fails,
                // the error is swallowed and no log line is written.
                proc.WaitForExit();
                proc.Close();

                global::InstallHelpers.InstallLogger.Log(string.Format("{1} {0} COM component", Path.GetFileName(filePath), unregister ? "Unregister" : "Register"), true);
            }
            catch (Exception)
            { }
        }
    }
}
