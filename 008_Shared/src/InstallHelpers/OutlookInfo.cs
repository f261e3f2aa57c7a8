/*
 * Finds the installed Outlook executable and works out its version and whether it runs as 64-bit,
 * all inside the constructor. The path comes from the App Paths registry entry, the version from
 * the file's version resource, and the machine type from the PE header. CheckBitness then combines
 * these with the OS bitness and Office's registry Bitness value to settle Outlook64. Failures in
 * any step are swallowed and leave defaults, so without Outlook MajorVersion stays 0 and
 * FrendlyVersion is empty. GetSystemDetails formats these results together with OS details into a
 * text block.
 */
namespace InstallHelpers
{
    using Shared.Constants;
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Management;

    public class OutlookInfo
    {
        #region Constants

        /// <summary>
        /// Relative key opened under HKCU and then HKLM; its Path value names the folder that holds
        /// outlook.exe.
        /// </summary>
        private const string OutlookRegKey = @"Software\Microsoft\Windows\CurrentVersion\App Paths\Outlook.exe";

        #endregion

        #region Properties

        /// <summary>
        /// File major version of outlook.exe, or 0 when the file wasn't found or its version
        /// couldn't be read. CheckBitness also uses it to build the Office registry key name.
        /// </summary>
        public int MajorVersion { get; private set; }

        /// <summary>
        /// Stays null when the executable isn't found or its version info can't be read.
        /// </summary>
        public string ProductVersion { get; private set; }

        public string OutlookLocation { get; private set; }

        public bool Outlook64 { get; private set; }

        /// <summary>
        /// Set to true only when the PE header reads AMD64.
        /// </summary>
        public bool OutlookProcessModule64 { get; private set; }

        public MachineType OutlookMachineType { get; private set; }

        /// <summary>
        /// Maps MajorVersion to a release name; any number not listed, including 0 and 13, gives an
        /// empty string.
        /// </summary>
        public string FrendlyVersion
        {
            get
            {
                String outlookInfo = String.Empty;
                switch (MajorVersion)
                {
                    case 9:
                        outlookInfo = "2000";
                        break;

                    case 10:
                        outlookInfo = "2002 XP";
                        break;

                    case 11:
                        outlookInfo = "2003";
                        break;

                    case 12:
                        outlookInfo = "2007";
                        break;

                    case 14:
                        outlookInfo = "2010";
                        break;

                    case 15:
                        outlookInfo = "2013";
                        break;
                }
                return outlookInfo;
            }
        }

        #endregion

        #region Constructor
        public OutlookInfo()
        {
            MajorVersion = 0;
            OutlookLocation = string.Empty;
            // Outlook64 starts true, and CheckBitness can only keep it or clear it, so each of its
            // checks is a reason to fall back to 32-bit.
            Outlook64 = true;
            OutlookProcessModule64 = false;
            OutlookMachineType = MachineType.IMAGE_FILE_MACHINE_UNKNOWN;

            // The per-user entry wins; the machine-wide entry is read only when the user entry
            // yields a blank or null path.
            OutlookLocation = GetOutlookLocation(Microsoft.Win32.Registry.CurrentUser);
            if (String.IsNullOrWhiteSpace(OutlookLocation))
            {
                OutlookLocation = GetOutlookLocation(Microsoft.Win32.Registry.LocalMachine);
            }

            // The version is read only for an existing file; an exception leaves MajorVersion 0
            // and ProductVersion null.
            if (File.Exists(OutlookLocation))
                try
                {
                    var outlookFileVersion = FileVersionInfo.GetVersionInfo(OutlookLocation);
                    MajorVersion = outlookFileVersion.FileMajorPart;
                    ProductVersion = outlookFileVersion.ProductVersion;
                }
                catch { }
            // GetDllMachineType catches its own errors, so an unreadable or missing file yields
            // UNKNOWN instead of throwing.
            if (!String.IsNullOrEmpty(OutlookLocation))
            {
                OutlookMachineType = GetDllMachineType(OutlookLocation);
            }
            if (OutlookMachineType == MachineType.IMAGE_FILE_MACHINE_AMD64)
            {
                OutlookProcessModule64 = true;
            }
            // Must run last, because it reads MajorVersion, OutlookMachineType and
            // OutlookProcessModule64 as set above.
            CheckBitness();
        }
        #endregion


        #region Public methods

        /// <summary>
        /// Builds a multi-line report. The OS line prefers the WMI Caption with the version
        /// appended, and falls back to Environment.OSVersion alone if WMI throws or returns no
        /// caption.
        /// </summary>
        public string GetSystemDetails()
        {
            String systemInfo = String.Empty;
            String osVersion = System.Environment.OSVersion.ToString();
            try
            {
                object obj = new ManagementObjectSearcher("SELECT * FROM Win32_OperatingSystem")
                                    .Get()
                                    .OfType<ManagementObject>()
                                    .Select(x => x.GetPropertyValue("Caption"))
                                    .FirstOrDefault();
                if (obj != null)
                {
                    // The "Microsoft Windows NT " prefix is removed, so only the version number
                    // follows the caption in parentheses.
                    osVersion = String.Format("{0} ({1})", obj.ToString(), System.Environment.OSVersion.ToString().Replace("Microsoft Windows NT ", ""));
                }
            }
            catch { }
            systemInfo += "System details:" + System.Environment.NewLine;
            systemInfo += "   RalneLia version: " + ProductInfo.AppVer + System.Environment.NewLine;
            // The bitness label follows Outlook64, not the PE machine type. If Outlook wasn't
            // found, this line shows an empty name, x86 (version 0 is below 14) and an empty
            // version.
            systemInfo += "   Outlook version: " + string.Format("{0} {1} ({2})", FrendlyVersion,
                                                        Outlook64 ? "x64" : "x86", ProductVersion) + System.Environment.NewLine;
            systemInfo += "   System version: " + osVersion +
                                                 (System.Environment.Is64BitOperatingSystem ? " x64" : " x86") + System.Environment.NewLine;
            return systemInfo;
        }

        #endregion

        /// <summary>
        /// Returns the Path value joined with outlook.exe. It returns an empty string when the key
        /// or value is missing or blank, and null when the value isn't a string, because of the as
        /// cast.
        /// </summary>
        private string GetOutlookLocation(Microsoft.Win32.RegistryKey rootKey)
        {
            var outlookLocation = String.Empty;
            using (var key = rootKey.OpenSubKey(OutlookRegKey))
            {
                if (key != null)
                {
                    outlookLocation = key.GetValue("Path", outlookLocation) as string;
                }
            }
            return !String.IsNullOrWhiteSpace(outlookLocation) ?
                            Path.Combine(outlookLocation, "outlook.exe") : outlookLocation;
        }

        /// <summary>
        /// Each of the first three tests only turns Outlook64 off: a 32-bit OS, a major version
        /// below 14, or an I386 header.
        /// </summary>
        private void CheckBitness()
        {
            if (Outlook64 && !System.Environment.Is64BitOperatingSystem)
            {
                Outlook64 = false;
            }
            if (Outlook64 && (MajorVersion < 14))
            {
                Outlook64 = false;
            }
            if (Outlook64 && OutlookMachineType == MachineType.IMAGE_FILE_MACHINE_I386)
            {
                Outlook64 = false;
            }

            // Reached only when the header was neither AMD64 nor I386, typically UNKNOWN after a
            // failed read. The Office Outlook key is tried in the default view, then in the 32-bit
            // view, and its Bitness value must contain x64.
            if (Outlook64 && (OutlookMachineType != MachineType.IMAGE_FILE_MACHINE_AMD64))
            {
                var outlookSettingsPath = string.Format("Software\\Microsoft\\Office\\{0}.0\\Outlook", MajorVersion);
                Microsoft.Win32.RegistryKey oKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(outlookSettingsPath);
                if (oKey == null) 
                {
                    Microsoft.Win32.RegistryKey oBase = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry32);
                    oKey = oBase.OpenSubKey(outlookSettingsPath, false);
                }                   
                if (oKey != null)
                {
                    try
                    {
                        // A missing Bitness value makes ToString throw; the exception is caught
                        // and Outlook64 is left unchanged.
                        if (!oKey.GetValue("Bitness").ToString().Contains("x64"))
                        {
                            Outlook64 = false;
                        }
                    }
                    catch (Exception) { }
                }

                // The registry decides when the executable's machine type could not be read.
                if (Outlook64 && (OutlookProcessModule64 || OutlookMachineType == MachineType.IMAGE_FILE_MACHINE_UNKNOWN))
                {
                    // This block excludes AMD64, so OutlookProcessModule64 is false here and only
                    // UNKNOWN keeps the flag true. For example, version 15 with an unreadable
                    // header and Bitness x64 gives true, while an ARM header gives false.
                    Outlook64 = true;
                }
                else
                {
                    Outlook64 = false;
                }
            }
        }

        /// <summary>
        /// Reads the 32-bit offset stored at 0x3c to find the PE signature; the 16-bit field right
        /// after the signature is the machine type. Any failure, including a missing file or a
        /// wrong signature, returns UNKNOWN.
        /// </summary>
        private MachineType GetDllMachineType(string dllPath)
        {
            var mechineType = MachineType.IMAGE_FILE_MACHINE_UNKNOWN;
            FileStream fs = null;
            BinaryReader br = null;
            try
            {
                // FileShare.ReadWrite lets the read succeed while another process has the file
                // open for writing.
                fs = new FileStream(dllPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                br = new BinaryReader(fs);
                fs.Seek(0x3c, SeekOrigin.Begin);

                Int32 peOffset = br.ReadInt32();

                fs.Seek(peOffset, SeekOrigin.Begin);

                UInt32 peHead = br.ReadUInt32();

                if (peHead != 0x00004550)
                    throw new Exception("Can't find PE header");

                // A value outside the enum is still cast and kept, so it compares unequal to every
                // named member.
                mechineType = (MachineType)br.ReadUInt16();
            }
            catch (Exception) { }
            finally
            {
                if (br != null)
                    br.Close();
                if (fs != null)
                    fs.Close();
            }

            return mechineType;
        }
    }
}
