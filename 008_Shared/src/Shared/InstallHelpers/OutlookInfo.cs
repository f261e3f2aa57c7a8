/*
 * Works out which Outlook build is installed and how it runs, then manages the add-in's files for
 * the Microsoft Store packaged build. UpdateOutlookInfoFromSystem is the central step. It reads
 * the executable path from the App Paths registry key and takes the version and PE machine type
 * from that file. It then narrows the bitness in CheckBitness, asks ExtMAPIWrapper for a store
 * version, and finally runs the IsInLocalCache probe, which writes a temporary file to see whether
 * the Roaming add-in folder is redirected into the package's LocalCache. All results live in
 * static properties shared by every caller, and the version text properties call
 * UpdateOutlookInfoFromSystem themselves. The copy, delete and path helpers act only once
 * OutlookStoreVersion is true, so that update must run first.
 */
using System;
using System.IO;
using System.Management;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Linq;

using Microsoft.Win32;

using Shared.ExtMAPI;
using Shared.Managers;
using InstallHelpers;

namespace Shared.InstallHelpers
{
    public class OutlookInfo
    {
        private const string OutlookRegKey = @"Software\Microsoft\Windows\CurrentVersion\App Paths\Outlook.exe";
        private const string CentennialProfilesRegKey = @"Software\Microsoft\Office\16.0\Outlook\Profiles_AppX";

        /// <summary>
        /// Marks ProductVersion as not yet known; SetOutlookInfo and UpdateOutlookInfoFromSystem
        /// compare against it to decide whether a version still has to be filled in.
        /// </summary>
        public const string DefaultProductVersion = "0.0.0.0";

        public static string CentennialOutlookWorkingFolder { get; private set; }

        public static string CentennialAddinWorkingFolder { get; private set; }

        public static string AddinWorkingFolder { get; private set; }

        public static string CentennialOutlookPackageFolder { get; private set; }

        public static int MajorVersion { get; private set; }

        public static string ProductVersion { get; private set; }

        public static string CentennialVersion { get; private set; }

        public static string CentennialVersionDesc { get; private set; }

        public static bool OutlookStoreVersion { get; private set; }

        public static bool CentennialLocalCache { get; private set; }

        /// <summary>
        /// Cached path to outlook.exe, where the per-user App Paths entry wins over the
        /// machine-wide one; an empty result is not cached, so the registry is read again on the
        /// next get.
        /// </summary>
        public static string OutlookAppDefaultLocation
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(locationOutlookAppDefault))
                {
                    return locationOutlookAppDefault;
                }

                locationOutlookAppDefault = GetOutlookLocation(Registry.CurrentUser); // HKCU setting
                if (string.IsNullOrWhiteSpace(locationOutlookAppDefault))
                {
                    locationOutlookAppDefault = GetOutlookLocation(Registry.LocalMachine); // HKLM setting
                }

                return locationOutlookAppDefault;
            }
        }

        /// <summary>
        /// Last result of the IsInLocalCache probe; values above 1 are reused as they are, while 0
        /// makes the next read run the probe again. UpdateOutlookInfoFromSystem resets it to force
        /// a fresh probe.
        /// </summary>
        private static int checkCentennialLocalCacheFile = 0;

        private static string locationOutlookAppDefault = string.Empty;

        public static string OutlookProcessFileName
        {
            get
            {
                if (!string.IsNullOrEmpty(filenameOutlookProcess))
                {
                    return filenameOutlookProcess;
                }

                // Path of the current process's main executable file, cached after the first
                // successful read.
                filenameOutlookProcess = Process.GetCurrentProcess().MainModule.FileName;
                return filenameOutlookProcess;
            }
        }

        public static string CentennialLocation { get; private set; }

        public static bool Outlook64 { get; private set; }

        public static bool OutlookProcessModule64 { get; private set; }

        public static MachineType OutlookMachineType { get; private set; }

        private static string filenameOutlookProcess = string.Empty;

        public static bool Running
        {
            get
            {
                return SynchronizationProcessesManager.IsOutlookRunning();
            }
        }

        public static string DetailedVersion
        {
            get
            {
                // Refreshes the shared state first; the text can read like "2016 x64 16.0.x.y, Is
                // in Centennial: 3", where the last part is the IsInLocalCache number rather than
                // a flag, and reading it may run the file probe.
                UpdateOutlookInfoFromSystem();

                return string.Format("{0} {1} {2}, Is in Centennial: {3}", FrendlyVersion, Outlook64 ? "x64" : "x86", ProductVersion, IsInLocalCache);
            }
        }

        public static string FrendlyVersion
        {
            get
            {
                UpdateOutlookInfoFromSystem();

                var frendlyVersion = String.Empty;
                // Maps the major file version to a release name; any other number, such as 13 or 0
                // before detection, leaves the name empty.
                switch (MajorVersion)
                {
                    case 9:
                        frendlyVersion = "2000";
                        break;
                    case 10:
                        frendlyVersion = "2002 XP";
                        break;
                    case 11:
                        frendlyVersion = "2003";
                        break;
                    case 12:
                        frendlyVersion = "2007";
                        break;
                    case 14:
                        frendlyVersion = "2010";
                        break;
                    case 15:
                        frendlyVersion = "2013";
                        break;
                    case 16:
                        frendlyVersion = "2016";
                        // Within major 16 the name turns to 2019 when build or revision reaches
                        // 10827; for example "16.0.10827.20138" has build 10827 and yields "2019",
                        // while "16.0.4266.1001" stays "2016".
                        Version v = new Version(ProductVersion);
                        if (v.Build >= 10827 || v.Revision >= 10827)
                            frendlyVersion = "2019";
                        break;
                    case 17:
                    case 18:
                        frendlyVersion = "2019+";
                        break;
                }
                // The store label gets a separating space only when a release name was found, so
                // an unknown major gives the label alone.
                if (OutlookStoreVersion) {
                    frendlyVersion = string.Format("{0}{1}Microsoft Store version (aka Centennial)", frendlyVersion,
                        !String.IsNullOrEmpty(frendlyVersion) ? " " : String.Empty);
                }

                return frendlyVersion;
            }
        }

        /// <summary>
        /// Takes the caller's version only while ProductVersion is still the default; once a
        /// version is known this returns it unchanged and ignores the argument.
        /// </summary>
        public static Version SetOutlookInfo(string version)
        {
            if (!ProductVersion.Equals(DefaultProductVersion))
            {
                return new Version(ProductVersion);
            }

            ProductVersion = version;

            var productVersionNew = new Version(version);

            // Reduces an oversized major part by its size: 16000 becomes 16, 1600 becomes 16, 160
            // becomes 16, and 16 is kept. The same scaling appears in the store branch of
            // UpdateOutlookInfoFromSystem.
            if (productVersionNew.Major > 10000)
            {
                MajorVersion = productVersionNew.Major/1000;
            }
            else if (productVersionNew.Major > 1000)
            {
                MajorVersion = productVersionNew.Major/100;
            }
            else if (productVersionNew.Major > 100)
            {
                MajorVersion = productVersionNew.Major/10;
            }
            else
            {
                MajorVersion = productVersionNew.Major;
            }

            return productVersionNew;
        }

        /// <summary>
        /// Sets start values before any member is used; Outlook64 begins as the OS bitness and is
        /// afterwards only lowered by CheckBitness, and the folder paths are built from the current
        /// user's local and roaming application data folders.
        /// </summary>
        static OutlookInfo()
        {
            checkCentennialLocalCacheFile = 0;
            locationOutlookAppDefault = string.Empty;
            filenameOutlookProcess = string.Empty;

            MajorVersion = 0;
            Outlook64 = Environment.Is64BitOperatingSystem;
            OutlookProcessModule64 = false;
            OutlookMachineType = MachineType.IMAGE_FILE_MACHINE_UNKNOWN;
            ProductVersion = DefaultProductVersion;
            OutlookStoreVersion = false;
            CentennialLocalCache = false;
            checkCentennialLocalCacheFile = 0;

            CentennialVersionDesc = string.Empty;
            CentennialVersion = string.Empty;
            CentennialLocation = string.Empty;

            CentennialOutlookPackageFolder =
                   Path.Combine(
                       Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                       "Packages",
                       "Microsoft.Office.Desktop.Outlook_8wekyb3d8bbwe");

            CentennialOutlookWorkingFolder =
                Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "Packages",
                    "Microsoft.Office.Desktop_8wekyb3d8bbwe", "LocalCache", "Roaming", "Microsoft", "Outlook");

            // Store-package counterpart of AddinWorkingFolder, inside the package's LocalCache
            // copy of the Roaming Outlook folder.
            CentennialAddinWorkingFolder = Path.Combine(CentennialOutlookWorkingFolder, "RalneLia");

            AddinWorkingFolder =
                Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                    "Microsoft",
                    "Outlook",
                    "RalneLia");
        }

        /// <summary>
        /// Fills the shared state and returns the product version; callers may call it repeatedly,
        /// since it returns early once the version, the executable path and the process file name
        /// are all known.
        /// </summary>
        public static Version UpdateOutlookInfoFromSystem()
        {
            // The two location fields are filled only by their property getters, so this early
            // exit needs those getters to have been read before.
            if (!ProductVersion.Equals(DefaultProductVersion) &&
                !string.IsNullOrEmpty(locationOutlookAppDefault) &&
                !string.IsNullOrEmpty(filenameOutlookProcess))
            {
                return new Version(ProductVersion);
            }

            // The executable is inspected only while the machine type is still unknown (zero), so
            // file version and machine type are read once; an exception keeps whatever was
            // assigned before it.
            if (File.Exists(OutlookAppDefaultLocation) &&
                (UInt32)OutlookMachineType == 0)
            {
                try
                {
                    var versionInfo = FileVersionInfo.GetVersionInfo(OutlookAppDefaultLocation);
                    MajorVersion = versionInfo.FileMajorPart;
                    ProductVersion = versionInfo.ProductVersion;
                    OutlookMachineType = GetDllMachineType(OutlookAppDefaultLocation);
                }
                catch (Exception)
                {
                    // ignored
                }

                // An AMD64 PE header records that the installed executable is 64-bit; CheckBitness
                // relies on this flag to keep Outlook64.
                if (OutlookMachineType == MachineType.IMAGE_FILE_MACHINE_AMD64)
                {
                    OutlookProcessModule64 = true;
                }
            }

            CheckBitness();
            // Clearing the probe result forces IsInLocalCache, read in the finally block, to write
            // its test file again instead of reusing an old answer.
            checkCentennialLocalCacheFile = 0;
            OutlookStoreVersion = false;

            CentennialVersionDesc = string.Empty;
            try
            {
                var centennialVersionDescription = ExtMAPIWrapper.CentennialVersion();
                CentennialVersionDesc =
                    centennialVersionDescription;
                var centennialVersionDescriptionInLower = centennialVersionDescription;

                if (!centennialVersionDescriptionInLower.Contains("ExtMAPI failed to GetCentennialVersion") &&
                    Regex.Matches(centennialVersionDescriptionInLower, @"\.").Count > 2)
                {
                    OutlookStoreVersion = true;
                    if (ProductVersion.Equals(DefaultProductVersion))
                    {
                        // The store version fills ProductVersion only when the executable's file
                        // version was not found.
                        ProductVersion = centennialVersionDescriptionInLower;
                    }

                    centennialVersionDescriptionInLower = "Microsoft Store version (aka Centennial) " +
                                                          centennialVersionDescriptionInLower;

                    // Version parsing throws FormatException for text that is not a version; the
                    // empty catch then leaves OutlookStoreVersion true and CentennialVersionDesc
                    // holding the raw text assigned above.
                    var productVersionNew = new Version(ProductVersion);

                    if (productVersionNew.Major > 10000)
                    {
                        MajorVersion = productVersionNew.Major/1000;
                    }
                    else if (productVersionNew.Major > 1000)
                    {
                        MajorVersion = productVersionNew.Major/100;
                    }
                    else if (productVersionNew.Major > 100)
                    {
                        MajorVersion = productVersionNew.Major/10;
                    }
                    else
                    {
                        MajorVersion = productVersionNew.Major;
                    }
                }

                CentennialVersionDesc = centennialVersionDescriptionInLower;
            }
            catch (Exception)
            {
            }
            finally
            {
                // Runs whatever the store query did; reading IsInLocalCache performs the file
                // probe and sets CentennialLocalCache.
                var check = IsInLocalCache;
                // When the store query found no store build but the probe saw redirection, the
                // build is treated as the store version anyway.
                if (!OutlookStoreVersion && CentennialLocalCache)
                {
                    OutlookStoreVersion = true;

                    var sStoreVersion = string.Empty;
                    // Builds a marker from the evidence: F when the test file showed in both
                    // folders, P when the process path lies inside the store package; with both,
                    // the text reads "Microsoft Store version (aka Centennial FP) 16.0.x.y".
                    var bCachFile = (check == 2);
                    var bPathStore = IsPathFromCentennialStore(OutlookProcessFileName);

                    if (bCachFile || bPathStore)
                        sStoreVersion += " ";
                    if (bCachFile)
                        sStoreVersion += "F";
                    if (bPathStore)
                        sStoreVersion += "P";

                    CentennialVersionDesc = string.Format("Microsoft Store version (aka Centennial{1}) {0}",
                        ProductVersion, sStoreVersion);
                }
            }

            return new Version(ProductVersion);
        }

        /// <summary>
        /// The values of IsInLocalCache by name (the add-in's SyncAgentLauncher logs them): 0 the probe
        /// failed, 2 redirected (the Roaming and LocalCache folders both show the file), 3 not redirected
        /// (only the Roaming folder), 4 the file could not be seen.
        /// </summary>
        public enum AddinLocalCacheStates
        {
            NoWorkingFolderFound = 0,
            BothWorkingFoldersFound = 2,
            DefaultWorkingFolderFound = 3,
            CentennialWorkingFolderFound = 4
        }

        /// <summary>
        /// Detects redirection by creating a uniquely named temp file in the Roaming add-in folder
        /// and checking whether the same name is visible under the LocalCache add-in folder.
        /// </summary>
        public static int IsInLocalCache
        {
            get
            {
                if (checkCentennialLocalCacheFile > 1)
                {
                    return checkCentennialLocalCacheFile;
                }

                var iRes = 0;
                CentennialLocalCache = false;
                checkCentennialLocalCacheFile = 0;

                // The test file goes into a cptmp subfolder; if that subfolder cannot be made, the
                // finally block falls back to the add-in folder itself.
                var sStrTempFolder = @"cptmp";
                var sFileNameTemp = string.Format("{0}.TXT", Path.GetRandomFileName());

                var pathTarget = Path.Combine(AddinWorkingFolder, sStrTempFolder, sFileNameTemp);
                var pathTargetC = Path.Combine(CentennialAddinWorkingFolder, sStrTempFolder, sFileNameTemp);

                try
                {
                    var bExist = Directory.Exists(Path.GetDirectoryName(pathTarget));
                    try
                    {
                        if (!bExist)
                        {
                            // A newly made subfolder gets an allow rule for the Everyone group
                            // with full control inherited by its files and subfolders; the
                            // existence check is repeated so the fallback sees whether creation
                            // worked.
                            var nSubDir = Directory.CreateDirectory(Path.GetDirectoryName(pathTarget));
                            var securitySettings = nSubDir.GetAccessControl();
                            securitySettings.AddAccessRule(
                                new FileSystemAccessRule(
                                    new SecurityIdentifier(WellKnownSidType.WorldSid, null), // everyone 
                                    FileSystemRights.FullControl,
                                    InheritanceFlags.ObjectInherit | InheritanceFlags.ContainerInherit,
                                    PropagationFlags.NoPropagateInherit,
                                    AccessControlType.Allow));
                            nSubDir.SetAccessControl(securitySettings);

                            bExist = Directory.Exists(Path.GetDirectoryName(pathTarget));
                        }
                    }
                    catch (Exception)
                    {
                    }
                    finally
                    {
                        if (!bExist)
                        {
                            pathTarget = Path.Combine(AddinWorkingFolder, sFileNameTemp);
                            pathTargetC = Path.Combine(CentennialAddinWorkingFolder, sFileNameTemp);
                        }
                    }

                    // DeleteOnClose removes the test file when the using block ends, so the checks
                    // must run while it is still open.
                    using (File.Create(pathTarget, 8, FileOptions.DeleteOnClose))
                    {
                        // A file absent from both paths gives 4; failures such as a missing add-in
                        // folder skip these checks and leave 0.
                        if (File.Exists(pathTarget) && File.Exists(pathTargetC))
                            iRes = 2;
                        if (File.Exists(pathTarget) && !File.Exists(pathTargetC))
                            iRes = 3;
                        if (!File.Exists(pathTarget) && !File.Exists(pathTargetC))
                            iRes = 4;
                    }
                    // A PackagesTMP folder under the add-in folder is removed with all its
                    // contents whenever the probe gets this far.
                    if (Directory.Exists(Path.Combine(AddinWorkingFolder, "PackagesTMP")))
                        Directory.Delete(Path.Combine(AddinWorkingFolder, "PackagesTMP"), true);

                }
                catch (Exception)
                {
                }
                checkCentennialLocalCacheFile = iRes;
                // Only state 2 sets CentennialLocalCache directly.
                CentennialLocalCache = (iRes == 2);

                // For a store build, or an executable path inside the store package, a process
                // running from that package also counts as local cache even when the probe gave 3
                // or 4; later reads return the cached number and keep the flag set here.
                if (OutlookStoreVersion || IsPathFromCentennialStore(OutlookAppDefaultLocation))
                {
                    if (!CentennialLocalCache && IsPathFromCentennialStore(OutlookProcessFileName))
                    {
                        CentennialLocalCache = true;
                    }
                }

                return iRes;
            }
        }

        /// <summary>
        /// Plain substring checks, case-sensitive, so a path that holds the markers in other letter
        /// case does not match.
        /// </summary>
        public static bool IsPathFromCentennialStore(string sFilePath)
        {
            return sFilePath.Contains(@"\WindowsApps\")
                   && sFilePath.Contains("Microsoft.Office.Desktop.Outlook")
                   && sFilePath.Contains("8wekyb3d8bbwe");
        }

        /// <summary>
        /// Maps a file to the same name under the LocalCache add-in folder, keeping only its
        /// immediate parent folder name; for example "...\Profile1\data.db" maps to
        /// CentennialAddinWorkingFolder\Profile1\data.db. A non-store build gets an empty string.
        /// </summary>
        public static string GetCentennialLocalCacheDatabase(string sFilePath)
        {
            var pathTargetC = string.Empty;

            if (!OutlookStoreVersion)
            {
                return pathTargetC;
            }

            var sFilePathParent = Path.GetFileName(Path.GetDirectoryName(sFilePath));
            pathTargetC = Path.Combine(CentennialAddinWorkingFolder, sFilePathParent, Path.GetFileName(sFilePath));

            return pathTargetC;
        }

        /// <summary>
        /// True when the LocalCache add-in folder exists, or after creating it when both the
        /// package folder and its LocalCache Outlook folder exist; a non-store build always gets
        /// false, and creation errors are not caught.
        /// </summary>
        public static bool CentennialLocalCacheDirectoryExists()
        {
            if (!OutlookStoreVersion)
            {
                return false;
            }

            if (Directory.Exists(CentennialAddinWorkingFolder))
            {
                return true;
            }

            var bResult = false;
            if (Directory.Exists(CentennialOutlookPackageFolder) &&
                Directory.Exists(CentennialOutlookWorkingFolder))
            {
                bResult = true;
            }
            else
            {
                return false;
            }

            if (!Directory.Exists(CentennialAddinWorkingFolder))
            {
                Directory.CreateDirectory(CentennialAddinWorkingFolder);
            }

            return bResult;
        }

        /// <summary>
        /// Copies into the LocalCache add-in folder, or into a profile-named subfolder, overwriting
        /// an earlier copy; the target folder must already exist, a file is never copied onto
        /// itself, and every error is swallowed.
        /// </summary>
        public static void CopyFilesToCentennialLocalCache(string sFilePath, string sProfileName = null)
        {
            if (!OutlookStoreVersion)
            {
                return;
            }

            try
            {
                var sFolderCentennial = CentennialAddinWorkingFolder;
                if (!string.IsNullOrEmpty(sProfileName))
                {
                    sFolderCentennial = Path.Combine(sFolderCentennial, sProfileName);
                }

                var pathTargetC = Path.Combine(sFolderCentennial, Path.GetFileName(sFilePath));

                if (File.Exists(sFilePath) && Directory.Exists(sFolderCentennial) && !sFilePath.Equals(pathTargetC))
                    File.Copy(sFilePath, pathTargetC, true);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Deletes only from the LocalCache add-in folder itself, not from profile subfolders, and
        /// unlike the copy lets file system errors reach the caller.
        /// </summary>
        public static void DeleteFilesFromCentennialLocalCache(string sFilePath)
        {
            if (!OutlookStoreVersion)
            {
                return;
            }

            var sFolderCentennial = CentennialAddinWorkingFolder;

            if (File.Exists(Path.Combine(sFolderCentennial, Path.GetFileName(sFilePath))))
                File.Delete(Path.Combine(sFolderCentennial, Path.GetFileName(sFilePath)));
        }

        /// <summary>
        /// Builds a multi-line text block; the OS caption from the WMI Win32_OperatingSystem class
        /// replaces the plain Environment version string when present, and any failure there or in
        /// the Outlook update keeps the plain string.
        /// </summary>
        public static string GetSystemDetails()
        {
            string str = string.Empty;
            string sOSName = Environment.OSVersion.VersionString;
            try
            {
                UpdateOutlookInfoFromSystem();

                var mos = new ManagementObjectSearcher(@"SELECT * FROM Win32_OperatingSystem");
                var moscItems = mos.Get().OfType<ManagementObject>();

                var Caption = moscItems.Select(x=> x.GetPropertyValue("Caption")).FirstOrDefault();

                if (Caption != null) {
                    sOSName = String.Format("{0} ({1})", Caption.ToString(), Environment.OSVersion.Version.ToString());
                }

            } catch { }

            str = str + "System details:" + Environment.NewLine;
            str = str + "   RalneLia version: " + Constants.ProductInfo.AppVer + Environment.NewLine;
            // CentennialVersion is appended after a dash only when it is not empty.
            str = str + "   Outlook version: " + String.Format("{0} {1} ({2}{3})", FrendlyVersion, Outlook64 ? "x64" : "x86", ProductVersion, (!String.IsNullOrEmpty(CentennialVersion) ? "-" + CentennialVersion : String.Empty)) + Environment.NewLine;
            str = str + "   System version: " + sOSName + (Environment.Is64BitOperatingSystem ? " x64" : " x86") + Environment.NewLine;

            return str;
        }

        /// <summary>
        /// Reads the Path value of the App Paths key and appends outlook.exe; a missing key or
        /// value gives an empty string.
        /// </summary>
        private static string GetOutlookLocation(RegistryKey rootKey)
        {
            string strOutlookLocation = string.Empty;
            using (var subKey = rootKey.OpenSubKey(OutlookRegKey))
            {
                if (subKey != null)
                {
                    strOutlookLocation = subKey.GetValue("Path", strOutlookLocation) as string;
                }
            }

            if (!string.IsNullOrWhiteSpace(strOutlookLocation))
            {
                return Path.Combine(strOutlookLocation, "outlook.exe");
            }

            return strOutlookLocation;
        }

        /// <summary>
        /// Counts the profile subkeys under the store build's profiles key, or returns -1 when the
        /// key does not exist.
        /// </summary>
        private static int GetCentennialProfilesLocation(RegistryKey rootKey)
        {
            int numberProfiles = -1;
            using (var subKey = rootKey.OpenSubKey(CentennialProfilesRegKey))
            {
                if (subKey != null)
                {
                    numberProfiles = subKey.SubKeyCount;
                }
            }

            return numberProfiles;
        }

        private static void CheckBitness()
        {
            // Outlook64 starts as the OS bitness and is only ever lowered here: a 32-bit OS, a
            // major version below 14, or an I386 PE header each rule out 64-bit.
            if (Outlook64 && !Environment.Is64BitOperatingSystem)
            {
                Outlook64 = false;
            }
            if (Outlook64 && MajorVersion < 14) // Until 2010 Outlook x64 was not available
            {
                Outlook64 = false;
            }
            if (Outlook64 && OutlookMachineType == MachineType.IMAGE_FILE_MACHINE_I386)
            {
                Outlook64 = false;
            }
            // 64-bit is kept only when the registry Bitness value does not rule it out and the PE
            // header said AMD64 or could not be read.
            if (Outlook64 && OutlookMachineType != MachineType.IMAGE_FILE_MACHINE_AMD64)
            {
                // Disagreement between registry and module machine type: take the bitness as in the registry
                var excelSubkey = @"Software\Microsoft\Office\" + MajorVersion + @".0\Outlook";
                // The default registry view is tried first, then the 32-bit view; the subkey uses
                // the detected major version, so major 16 reads Office\16.0\Outlook.
                var k = Registry.LocalMachine.OpenSubKey(excelSubkey);
                if (k == null)
                {
                    k = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32)
                        .OpenSubKey(excelSubkey);
                }

                if (k != null)
                {
                    try
                    {
                        // A missing Bitness value makes ToString throw, which the catch absorbs,
                        // leaving Outlook64 unchanged; a value without x64 clears it.
                        if (!k.GetValue("Bitness").ToString().Contains("x64"))
                        {
                            Outlook64 = false;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }

                // Inside this block the header is not AMD64, and OutlookProcessModule64 is set
                // only for AMD64, so in practice 64-bit survives only when the machine type is
                // still unknown.
                if (Outlook64 && (OutlookProcessModule64 || OutlookMachineType == MachineType.IMAGE_FILE_MACHINE_UNKNOWN))
                {
                    Outlook64 = true;
                }
                else
                {
                    Outlook64 = false;
                }
            }
        }

        /// <summary>
        /// Offset 0x3c of the DOS header holds the PE header offset; the four-byte signature there
        /// must match, and the next 16-bit value is the machine type. Any read error or wrong
        /// signature returns unknown, and the file is opened with read/write sharing so a running
        /// executable can still be read.
        /// </summary>
        private static MachineType GetDllMachineType(string dllPath)
        {
            var res = MachineType.IMAGE_FILE_MACHINE_UNKNOWN;

            FileStream fs = null;
            BinaryReader reader = null;

            try
            {
                fs = new FileStream(dllPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);

                reader = new BinaryReader(fs);
                fs.Seek(0x3c, SeekOrigin.Begin);
                var peOffset = reader.ReadInt32();
                fs.Seek(peOffset, SeekOrigin.Begin);

                var peHead = reader.ReadUInt32();
                if (peHead != 0x00004550) // "PE\0\0", little-endian
                    throw (new Exception("Can't find PE header"));

                res = (MachineType)reader.ReadUInt16();
            }
            catch (Exception)
            {
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
                if (fs != null)
                {
                    fs.Close();
                }
            }

            return res;
        }
    }
}
