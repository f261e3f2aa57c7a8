using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Runs InstallFinalize.exe as the installer does, with its own HOME, so that its Mono registry
    /// and log are read back from there.
    /// </summary>
    public class InstallFinalizeTests : IDisposable
    {
        private readonly string home = Path.Combine(Path.GetTempPath(), "installfinalize-" + Guid.NewGuid().ToString("N"));

        public void Dispose() { try { Directory.Delete(home, true); } catch (IOException) { } }

        private string AddinValues => Path.Combine(home, ".mono/registry/CurrentUser/software/microsoft/office/outlook/addins/ralnelia.connect.idtext/values.xml");

        private string Log => File.ReadAllText(Path.Combine(home, ".config/Microsoft/Outlook/RalneLia/ol4gm.install.log"));

        private int Run(string arguments)
        {
            var start = new ProcessStartInfo("mono", "InstallFinalize.exe " + arguments)
            {
                WorkingDirectory = Path.GetDirectoryName(typeof(InstallFinalizeTests).Assembly.Location),
                UseShellExecute = false
            };
            start.EnvironmentVariables["HOME"] = home;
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
            Assert.Contains("<value name=\"LoadBehavior\"\ntype=\"int\">3</value>", File.ReadAllText(AddinValues));

            Assert.Equal(0, Run("/removeplugin /noalerts"));
            Assert.False(File.Exists(AddinValues));
        }

        [Fact]
        public void InstallReadsItsParametersAndRunsEveryStep()
        {
            Assert.Equal(0, Run("/install /SetupFileName:C:/Setup.EXE /key:not-a-key /email:user@example.com"));

            Assert.Contains("Installer file name: \"c:/setup.exe\"", Log);
            Assert.True(File.Exists(AddinValues));
            Assert.DoesNotContain("License Information Successfully applied", Log);
            Assert.Contains("Configured logging options", Log);
            Assert.DoesNotContain("Error occurred", Log);
        }
    }
}
