/*
 * Checks the add-in installer helpers against the registry of the user running the tests. The
 * first test installs the add-in, reads back its load behavior and manifest value, then uninstalls
 * and checks that the registration is gone. The second test seeds two binary values under
 * Outlook's resiliency DisabledItems key and checks that only the one naming the add-in's DLL is
 * removed.
 */
using System.Text;
using InstallHelpers;
using Microsoft.Win32;
using Xunit;

namespace Tests
{
    public class InstallTests
    {
        private const string AddinKey = @"Software\Microsoft\Office\Outlook\Addins\RalneLia.Connect.IDTExt";

        [Fact]
        public void PluginActionsWriteAndRemoveTheAddinKeys()
        {
            PluginActions.Install();

            Assert.True(PluginActions.IsInstalled());
            // The test expects 3 after install and -1 once uninstalled, so -1 is GetLoadBehavior's
            // result when the add-in key is absent.
            Assert.Equal(3, PluginActions.GetLoadBehavior());
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(AddinKey))
            {
                Assert.EndsWith("RalneLia.Connect.VSTO.vsto|vstolocal", (string)key.GetValue("Manifest"));
            }

            PluginActions.Uninstall();

            Assert.False(PluginActions.IsInstalled());
            Assert.Equal(-1, PluginActions.GetLoadBehavior());
        }

        [Fact]
        public void OnlyTheAddinsDisabledItemsAreRemoved()
        {
            // The path carries Outlook's major version, so version 16 gives
            // Office\16.0\Outlook\... Both the seeding and the check open it in the 32-bit
            // registry view, so they reach the same key.
            string path = string.Format(@"Software\Microsoft\Office\{0}.0\Outlook\Resiliency\DisabledItems", Shared.InstallHelpers.OutlookInfo.MajorVersion);
            using (RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry32).CreateSubKey(path))
            {
                // Each value is a UTF-16 path stored as raw bytes, and the helper is expected to
                // match entries by the path they contain.
                key.SetValue("ours", Encoding.Unicode.GetBytes(@"C:\Program Files\RalneLia\RalneLia.Connect.IDTExt.dll"), RegistryValueKind.Binary);
                key.SetValue("other", Encoding.Unicode.GetBytes(@"C:\Other\Other.dll"), RegistryValueKind.Binary);
            }

            PluginActions.RemovePluginFromDisabledItems("DisabledItems");

            using (RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry32).OpenSubKey(path))
            {
                Assert.Null(key.GetValue("ours"));
                Assert.NotNull(key.GetValue("other"));
            }
        }
    }
}
