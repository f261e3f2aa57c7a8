/*
 * Runs InstallFinalize.exe under Mono in a child process whose HOME and MONO_REGISTRY_PATH point
 * at a temporary folder of its own, so each test starts with an empty registry and log. Registry
 * values are seeded by writing Mono's values.xml files directly, and results are read back from
 * those files and from the install log. xUnit creates a new instance for each test, so each test
 * gets its own home, which Dispose deletes.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Runs InstallFinalize.exe as the installer does, with its own HOME and machine registry, so that
    /// its Mono registry and log are set up and read back from there.
    /// </summary>
    public class InstallFinalizeTests : IDisposable
    {
        /// <summary>
        /// The folder is not created here. SetValue creates the parts it needs, and the child
        /// process writes under it.
        /// </summary>
        private readonly string home = Path.Combine(Path.GetTempPath(), "installfinalize-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Ignoring IOException also covers a test that never created the folder, because
        /// DirectoryNotFoundException derives from IOException.
        /// </summary>
        public void Dispose() { try { Directory.Delete(home, true); } catch (IOException) { } }

        /// <summary>
        /// Values file of the add-in key in the current user's Mono registry. Whether it exists
        /// tells the tests whether the add-in is registered.
        /// </summary>
        private string AddinValues => Path.Combine(home, ".mono/registry/CurrentUser/software/microsoft/office/outlook/addins/ralnelia.connect.idtext/values.xml");

        private string Log => File.ReadAllText(Path.Combine(home, ".config/Microsoft/Outlook/RalneLia/ol4gm.install.log"));

        private string MonoRegistry => Path.Combine(home, ".mono/registry");

        /// <summary>Writes a string value the way Mono's registry stores it (key path lower case).</summary>
        private void SetValue(string key, string name, string value)
        {
            Directory.CreateDirectory(Path.Combine(MonoRegistry, key));
            // The file holds a single string value, so writing it replaces any value already
            // stored under that key.
            File.WriteAllText(Path.Combine(MonoRegistry, key, "values.xml"), string.Format("<values>\n<value name=\"{0}\"\ntype=\"string\">{1}</value>\n</values>", name, value));
        }

        private int Run(string arguments)
        {
            var start = new ProcessStartInfo("mono", "InstallFinalize.exe " + arguments)
            {
                WorkingDirectory = Path.GetDirectoryName(typeof(InstallFinalizeTests).Assembly.Location),
                UseShellExecute = false
            };
            // With both variables set, the child finds its registry and writes its log under the
            // test's folder rather than the real home.
            start.EnvironmentVariables["HOME"] = home;
            start.EnvironmentVariables["MONO_REGISTRY_PATH"] = MonoRegistry;
            using (var process = Process.Start(start))
            {
                process.WaitForExit(60000);
                return process.ExitCode;
            }
        }

        [Fact]
        public void AddPluginAndRemovePluginWriteAndRemoveTheAddinKey()
        {
            Assert.Equal(0, Run("/addplugin /noalerts"));
            // The add-in key gets LoadBehavior stored as an int value, in the same values.xml
            // format that SetValue writes.
            Assert.Contains("<value name=\"LoadBehavior\"\ntype=\"int\">3</value>", File.ReadAllText(AddinValues));

            Assert.Equal(0, Run("/removeplugin /noalerts"));
            // Removing the plugin deletes the values file altogether.
            Assert.False(File.Exists(AddinValues));
        }

        [Fact]
        public void CheckEnvForOffice2007ExitsWithMinusOneForOutlook12WithoutFramework20()
        {
            string folder = Directory.CreateDirectory(Path.Combine(home, "Office12")).FullName;
            // A dynamic assembly with version 12.0.4518.1014 is saved as outlook.exe, so the tool
            // finds a file whose version info reads as Outlook 12. The App Paths value then points
            // the tool at that folder.
            AssemblyBuilder outlook = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("outlook") { Version = new Version(12, 0, 4518, 1014) }, AssemblyBuilderAccess.Save, folder);
            outlook.DefineDynamicModule("outlook", "outlook.exe");
            outlook.DefineVersionInfoResource(null, "12.0.4518.1014", null, null, null);
            outlook.Save("outlook.exe");
            SetValue("CurrentUser/software/microsoft/windows/currentversion/app paths/outlook.exe", "Path", folder);

            // Unix reports the exit code -1 as 255.
            Assert.Equal(-1, (sbyte)Run("/checkenvforoffice2007"));
        }

        [Fact]
        public void InstallReadsItsParametersAndRunsEveryStep()
        {
            SetValue("LocalMachine/system/currentcontrolset/control/session manager/environment", "PATH", "/usr/bin");
            Assert.Equal(0, Run("/install /SetupFileName:C:/Setup.EXE /key:not-a-key /email:user@example.com"));

            // The log shows the setup file name in lower case, although the /SetupFileName value
            // was mixed case.
            Assert.Contains("Installer file name: \"c:/setup.exe\"", Log);
            Assert.True(File.Exists(AddinValues));
            // "not-a-key" is no valid license, so no success message is logged, yet the other
            // steps still run without an error line.
            Assert.DoesNotContain("License Information Successfully applied", Log);
            Assert.Contains("Configured logging options", Log);
            Assert.DoesNotContain("Error occurred", Log);
        }

        [Fact]
        public void FixCentennialInterfacesCopiesOnlyOutlooksInterfaces()
        {
            // Only the interface whose typelib value is seeded under the packaged COM index is
            // expected to be copied to the current user's classes. The other entry, which has only
            // a plain value, is left out.
            const string ours = "{00063001-0000-0000-c000-000000000046}", other = "{00000000-0000-0000-0000-0000000000aa}";
            SetValue("ClassesRoot/packagedcom/interfaceindex/" + ours + "/typelib", "", "{00062FFF-0000-0000-C000-000000000046}");
            SetValue("ClassesRoot/packagedcom/interfaceindex/" + other, "", "_Other");

            Assert.Equal(0, Run("/fixcentennialinterfaces"));

            Assert.True(Directory.Exists(Path.Combine(MonoRegistry, "CurrentUser/software/classes/interface", ours, "typelib")));
            Assert.False(Directory.Exists(Path.Combine(MonoRegistry, "CurrentUser/software/classes/interface", other)));
        }
    }
}
