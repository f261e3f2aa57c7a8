using Microsoft.Win32;

namespace InstallHelpers
{
    /// <summary>
    /// Which .NET Framework versions the machine has, as the framework's setup records them.
    /// </summary>
    public class DotNetInfo
    {
        private const string SetupKey = @"SOFTWARE\Microsoft\NET Framework Setup\NDP";

        /// <summary>
        /// True when a setup key for the version ("v2.0" matches "v2.0.50727") says Install = 1.
        /// </summary>
        public bool IsFrameworkInstalled(string sVersion)
        {
            using (RegistryKey ndpKey = Registry.LocalMachine.OpenSubKey(SetupKey))
            {
                if (ndpKey == null)
                {
                    return false;
                }
                foreach (string sName in ndpKey.GetSubKeyNames())
                {
                    if (!sName.StartsWith(sVersion))
                    {
                        continue;
                    }
                    using (RegistryKey versionKey = ndpKey.OpenSubKey(sName))
                    {
                        if (versionKey != null && "1".Equals(string.Format("{0}", versionKey.GetValue("Install"))))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }
    }
}
