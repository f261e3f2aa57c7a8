using System;
using System.Diagnostics;
using System.IO;
using System.Security.Principal;
using Microsoft.Win32;

namespace InstallHelpers
{
    /// <summary>
    /// Repairs of Office's registration that keep Outlook's object model reachable from the add-in
    /// and the sync agent.
    /// </summary>
    public static class MSOfficeFixes
    {
        /// <summary>
        /// COM errors the callers tell apart.
        /// </summary>
        public enum ErrorOutlook
        {
            /// <summary>Outlook is not in the running object table (not started, or another user's).</summary>
            MK_E_UNAVAILABLE = unchecked((int)0x800401E3)
        }

        /// <summary>Outlook's type library (MSOUTL.OLB).</summary>
        private const string OutlookTypeLibKey = @"TypeLib\{00062FFF-0000-0000-C000-000000000046}";
        private const string OutlookTypeLibFile = "MSOUTL.OLB";
        /// <summary>Where a Store (Centennial) install registers its interfaces instead of Interface.</summary>
        private const string PackagedInterfacesKey = @"PackagedCom\InterfaceIndex";

        /// <summary>
        /// Points each registration of Outlook's type library whose file is missing at the
        /// MSOUTL.OLB beside outlook.exe, when that file exists.
        /// </summary>
        public static void FixMsoutlLibraryPath()
        {
            string sOutlookLocation = Shared.InstallHelpers.OutlookInfo.OutlookAppDefaultLocation;
            if (string.IsNullOrEmpty(sOutlookLocation))
            {
                InstallLogger.Log("MSOUTL.OLB path: Outlook location not found");
                return;
            }
            string sLibraryPath = Path.Combine(Path.GetDirectoryName(sOutlookLocation), OutlookTypeLibFile);
            if (!File.Exists(sLibraryPath))
            {
                return;
            }

            using (RegistryKey typeLibKey = Registry.ClassesRoot.OpenSubKey(OutlookTypeLibKey))
            {
                if (typeLibKey == null)
                {
                    return;
                }
                foreach (string sVersion in typeLibKey.GetSubKeyNames())
                {
                    foreach (string sPlatform in new[] { "win32", "win64" })
                    {
                        using (RegistryKey pathKey = Registry.ClassesRoot.OpenSubKey(string.Format(@"{0}\{1}\0\{2}", OutlookTypeLibKey, sVersion, sPlatform), true))
                        {
                            string sRegistered = pathKey?.GetValue(string.Empty) as string;
                            if (pathKey != null && !File.Exists(sRegistered ?? string.Empty))
                            {
                                pathKey.SetValue(string.Empty, sLibraryPath);
                                InstallLogger.Log(string.Format("MSOUTL.OLB path fixed: {0} {1} -> {2}", sVersion, sPlatform, sLibraryPath));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A Store (Centennial) Outlook registers its interfaces only in the packaged COM index; those
        /// of Outlook's type library that the classes root lacks are copied into the user's classes,
        /// so other processes can marshal Outlook's objects.
        /// </summary>
        public static void FixCentennialInterfacesInClassesRoot()
        {
            using (RegistryKey sourceInterfaces = Registry.ClassesRoot.OpenSubKey(PackagedInterfacesKey))
            {
                if (sourceInterfaces == null)
                {
                    return;
                }
                foreach (string sInterface in sourceInterfaces.GetSubKeyNames())
                {
                    using (RegistryKey source = sourceInterfaces.OpenSubKey(sInterface))
                    using (RegistryKey typeLib = source?.OpenSubKey("TypeLib"))
                    using (RegistryKey existing = Registry.ClassesRoot.OpenSubKey(@"Interface\" + sInterface))
                    {
                        if (existing != null || !OutlookTypeLibKey.Equals(string.Format(@"TypeLib\{0}", typeLib?.GetValue(string.Empty)), StringComparison.OrdinalIgnoreCase))
                        {
                            continue;
                        }
                        using (RegistryKey target = Registry.CurrentUser.CreateSubKey(@"Software\Classes\Interface\" + sInterface))
                        {
                            CopyKey(source, target);
                        }
                        InstallLogger.Log(string.Format("Outlook interface registered: {0}", sInterface));
                    }
                }
            }
        }

        /// <summary>
        /// Whether the process runs with administrator rights. Only the current process's token can
        /// be read; any other process counts as not elevated.
        /// </summary>
        public static bool IsElevated(Process process)
        {
            if (process == null || process.Id != Process.GetCurrentProcess().Id)
            {
                return false;
            }
            using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
            {
                return new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);
            }
        }

        private static void CopyKey(RegistryKey source, RegistryKey target)
        {
            foreach (string sName in source.GetValueNames())
            {
                target.SetValue(sName, source.GetValue(sName), source.GetValueKind(sName));
            }
            foreach (string sSubKey in source.GetSubKeyNames())
            {
                using (RegistryKey sourceSub = source.OpenSubKey(sSubKey))
                using (RegistryKey targetSub = target.CreateSubKey(sSubKey))
                {
                    CopyKey(sourceSub, targetSub);
                }
            }
        }
    }
}
