/*
 * Command-line entry point for install-time tasks. Arguments are lowercased, and the first
 * matching switch, tested in a fixed order, selects a single branch. The /install branch logs
 * system details, then registers startup and the plugin, adjusts Outlook add-in lists, creates
 * license folders and optionally activates a license from /name:value parameters read through
 * GetParamValue. It then applies Office and browser fixes and, last, the Windows XP provider fix.
 * Other switches uninstall, add or remove the plugin, check Office 2007 prerequisites or show the
 * license-expired window. Exceptions escaping a branch are logged, and the process ends with exit
 * code 0 unless a branch exits earlier with its own code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Shared.Constants;
using WPFControls.Templates.CustomizedWindow;
using System.Windows.Forms;
using System.Windows.Threading;
using Shared.InstallHelpers;
using Shared.Core;

namespace InstallFinalize
{
    internal class Program
    {
        [STAThread]
        private static void Main(string[] args)
        {
            try
            {
                // Lowercasing makes switch matching case-insensitive, but it also lowercases
                // parameter values such as the license key, which is uppercased again below. The
                // query is lazy and is re-evaluated by each Contains call.
                var processedArgs = args.Select(x => x.ToLower());

                // This adapter lets CryptographicProviderFixes write into the same install log.
                Action<string> logEvent = delegate(string sEvent)
                    {
                        InstallHelpers.InstallLogger.Log(sEvent);
                    };

                InstallHelpers.InstallLogger.Log(ProductInfo.FriendlyName);
                // Records the executable path and the raw, not lowercased, arguments.
                InstallHelpers.InstallLogger.Log(string.Format("{0} {1}", System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName, string.Join(" ", args)));

                // Only the first matching switch runs; for example, passing both /uninstall and
                // /install runs just the uninstall branch.
                if (processedArgs.Contains("/uninstall"))
                {
                    StartupManager.Remove();
                    InstallHelpers.PluginActions.Uninstall();
                    
                    InstallHelpers.PluginActions.RemoveVstoLogFile();
                    InstallHelpers.InstallLogger.Log("Removed VSTO logs");

                    // This is null when the parameter is absent, and the named file is started
                    // only if it exists on disk.
                    var uninstallFileName = GetParamValue(processedArgs, "uninstallfilename");

                    if (uninstallFileName != null && System.IO.File.Exists(uninstallFileName))
                    {
                        System.Diagnostics.Process.Start(uninstallFileName);
                    }                                        
                }
                else if (processedArgs.Contains("/checkenvforoffice2007"))
                {
                    OutlookInfo.UpdateOutlookInfoFromSystem();
                    // Exits with -1 only when Outlook major version 12 is detected and framework
                    // v2.0 is reported missing; otherwise execution falls through to exit code 0.
                    if (!(new InstallHelpers.DotNetInfo().IsFrameworkInstalled("v2.0")) && OutlookInfo.MajorVersion == 12)
                    {
                        Environment.Exit(-1);
                    }
                }
                else if (processedArgs.Contains("/install"))
                {
                    InstallHelpers.InstallLogger.Log(string.Format("Installer file name: \"{0}\"", GetParamValue(processedArgs, "setupfilename")));

                    // System details are logged in their own try, so a failure here does not stop
                    // the install steps that follow.
                    try
                    {
                        InstallHelpers.InstallLogger.Log(OutlookInfo.GetSystemDetails());
                    }
                    catch (Exception ex)
                    {
                        InstallHelpers.InstallLogger.Log(string.Format("Failed to check Office and System versions, error: \"{0}\"", ex.Message));
                    }

                    // The startup entry is removed and then installed again, using the same Remove
                    // call as the uninstall branch.
                    StartupManager.Remove();
                    StartupManager.Install();

                    InstallHelpers.PluginActions.Install();

                    // The same four list adjustments are repeated in the /addplugin branch; each
                    // string names the list the call works on.
                    InstallHelpers.PluginActions.RemovePluginFromDisabledItems("DisabledItems");
                    InstallHelpers.PluginActions.RemovePluginFromDisabledItems("CrashingAddinList");
                    InstallHelpers.PluginActions.AddPluginToTrustedAddinList("DoNotDisableAddinList");
                    InstallHelpers.PluginActions.AddPluginToTrustedAddinList("Policies\\AddinList");

                  
                    Licensing.CreateLicenseFolders();

                    InstallHelpers.InstallLogger.Log("License Folders and Trial Keys created Successfully");


                    // Missing parameters become empty strings so the license checks never receive
                    // null, and the key is uppercased to undo the earlier lowercasing.
                    var key = GetParamValue(processedArgs, "key") ?? String.Empty;
                    key = key.ToUpper();

                    var email = GetParamValue(processedArgs, "email") ?? String.Empty;
                    var issued = GetParamValue(processedArgs, "issued") ?? String.Empty;
                    var company = GetParamValue(processedArgs, "company") ?? String.Empty;

                    // The && chain short-circuits: VerifyAndAccept runs only when both key and
                    // email pass their checks. A failed activation writes no log line and does not
                    // stop installation.
                    if ((Licensing.IsKeyValid(key)) && (Licensing.IsMailValid(email)) &&
                        (Licensing.VerifyAndAccept(key, email, issued, company) == Licensing.LicenseError.NoError))
                    {
                        InstallHelpers.InstallLogger.Log("License Information Successfully applied with command line parameters");
                    }

                    InstallHelpers.MSOfficeFixes.FixMsoutlLibraryPath();
                    InstallHelpers.InstallLogger.Log("MS Office fixes were applied");

                    InstallHelpers.MSOfficeFixes.FixCentennialInterfacesInClassesRoot();

                    InternetExplorerHelper.SetupEmulationVersion();
                    InstallHelpers.InstallLogger.Log("IE browser emulation update to 8.0");

                    InstallHelpers.PluginActions.RemoveVstoLogFile();
                    InstallHelpers.InstallLogger.Log("Removed VSTO logs");

                    InstallHelpers.PluginActions.SetupLoggingOptions();
                    InstallHelpers.InstallLogger.Log("Configured logging options");

                  
                    // This step runs last, and a true result means the prototype-only provider
                    // case was found on Windows XP.
                    if (CryptographicProviderFixes.FixRSAandAESCryptographicProviderForWinXP(logEvent))
                    {                        
                        InstallHelpers.InstallLogger.Log("RSA and AES Cryptographic Provider fixes for Win XP fixes were applied");              
                    }                    
                }
                else if (processedArgs.Contains("/removeplugin"))
                {
                    InstallHelpers.PluginActions.Uninstall();

                    // /noalerts suppresses the message boxes; success is judged afterwards by
                    // IsInstalled, not by anything Uninstall returns.
                    if (!processedArgs.Contains("/noalerts"))
                    {
                        if (!InstallHelpers.PluginActions.IsInstalled())
                        {
                            MessageBox.Show("Plugin uninstalled successfully!");
                        }
                        else
                        {
                            MessageBox.Show("Plugin uninstall failed!");
                        }
                    }
                }
                else if (processedArgs.Contains("/addplugin"))
                {
                    try
                    {
                        // /registry32 becomes the flag passed to Install. A failure anywhere in
                        // this try is only logged, and the IsInstalled check below still reports
                        // the outcome.
                        InstallHelpers.PluginActions.Install(processedArgs.Contains("/registry32"));

                        OutlookInfo.UpdateOutlookInfoFromSystem();
                        InstallHelpers.PluginActions.RemovePluginFromDisabledItems("DisabledItems");
                        InstallHelpers.PluginActions.RemovePluginFromDisabledItems("CrashingAddinList");
                        InstallHelpers.PluginActions.AddPluginToTrustedAddinList("DoNotDisableAddinList");
                        InstallHelpers.PluginActions.AddPluginToTrustedAddinList("Policies\\AddinList");
                      
                    }
                    catch (Exception ex)
                    {
                        InstallHelpers.InstallLogger.Log(string.Format("Failed to add plugin, error: \"{0}\"", ex.Message));
                    }

                    if (!processedArgs.Contains("/noalerts"))
                    {
                        if (InstallHelpers.PluginActions.IsInstalled())
                        {
                            MessageBox.Show("Plugin installed successfully!");
                        }
                        else
                        {
                            MessageBox.Show("Plugin install failed!");
                        }
                    }
                }
                else if (processedArgs.Contains("/startmenu"))
                {
                    // Installs the plugin only when it is not already registered, with no alerts
                    // shown.
                    if (!InstallHelpers.PluginActions.IsInstalled())
                    {
                        InstallHelpers.PluginActions.Install();
                    }
                }
                else if (processedArgs.Contains("/fixcentennialinterfaces"))
                {
                    InstallHelpers.MSOfficeFixes.FixCentennialInterfacesInClassesRoot();
                }
                else if (processedArgs.Contains("/licenseexpired"))
                {
                    CheckLicenseExpired();
                }
            }
            catch (Exception ex)
            {
                // Catches anything the branches throw, so the process still writes the closing log
                // entry and exits with code 0.
                InstallHelpers.InstallLogger.Log("Error occurred");
                InstallHelpers.InstallLogger.Log(ex.Message);
                InstallHelpers.InstallLogger.Log(ex.StackTrace);
            }

            // An empty entry is written after every run, whether it succeeded or failed.
            InstallHelpers.InstallLogger.Log("");

            Environment.Exit(0);
        }

        /// <summary>
        /// Kept out of Main: the WPF types it names are loaded only when /licenseexpired runs, so the
        /// other switches also run where WPF is absent (Mono).
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void CheckLicenseExpired()
        {
            CustomizedWindow.SetToIgnorOutlook();
            var mustExit = WPFControls.LicenseExpired.CheckExpired(() => Dispatcher.CurrentDispatcher.BeginInvokeShutdown(DispatcherPriority.Normal), false);
            if (mustExit)
            {
                // When CheckExpired returns true, Dispatcher.Run pumps messages on this thread
                // until the shutdown queued by the callback executes; the process then exits with
                // -2 instead of 0.
                System.Windows.Threading.Dispatcher.Run();
                Environment.Exit(-2);
            }
        }

        /// <summary>
        /// Returns the text after the first argument that starts with "/name:". For example,
        /// paramName "key" and argument "/key:abc12" give "abc12". It returns null when no argument
        /// matches, and an empty string for a bare "/key:". StartsWith is case-sensitive here, so
        /// paramName must be lowercase to match the lowercased arguments.
        /// </summary>
        private static string GetParamValue(IEnumerable<string> processedArgs, string paramName)
        {
            string val = null;
            string paramString = string.Format("/{0}:", paramName);

            var item = processedArgs.FirstOrDefault(x => x.StartsWith(paramString));

            if (item != null)
            {
                val = item.Substring(paramString.Length);
            }

            return val;
        }
    }
}
