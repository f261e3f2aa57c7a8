/*
 * On Windows XP, checks whether the local-machine cryptographic provider list holds only the
 * prototype entry of the enhanced RSA and AES provider. If it does, it copies that key under the
 * provider's plain name with RegistryTools.CopyRegistryKey. Progress and errors go to an optional
 * logging callback. The boolean result tells the caller whether the prototype-only case was found.
 * Registry handles still open at the end are closed in a finally block.
 */
using System;

namespace InstallFinalize
{
    public static class CryptographicProviderFixes
    {
        /// <summary>
        /// LogEvent may be null, in which case nothing is logged; on any system other than version
        /// 5.1 the method does nothing and returns false.
        /// </summary>
        public static bool FixRSAandAESCryptographicProviderForWinXP(Action<string> LogEvent = null)
        {
            var hasBeenFixed = false;

            // Only Windows XP

            if ((Environment.OSVersion.Version.Major == 5) && (Environment.OSVersion.Version.Minor == 1))
            {                
                var regPath = @"SOFTWARE\Microsoft\Cryptography\Defaults\Provider";
                var providerName = "Microsoft Enhanced RSA and AES Cryptographic Provider";
                // Builds the provider name followed by " (Prototype)", which is the sibling key
                // name the check below looks for.
                var prototypeProviderName = string.Format(@"{0} (Prototype)", providerName);

                Microsoft.Win32.RegistryKey regKeyProvider = null;
                Microsoft.Win32.RegistryKey regKeyPrototypeProvider = null;
                Microsoft.Win32.RegistryKey regKeyCorrectProvider = null;
                try
                {
                    // All three keys are first opened read-only, only to learn which entries
                    // exist; OpenSubKey returns null for a missing subkey instead of throwing.
                    regKeyProvider = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(regPath, false);
                    regKeyPrototypeProvider = regKeyProvider.OpenSubKey(prototypeProviderName, false);
                    regKeyCorrectProvider = regKeyProvider.OpenSubKey(providerName, false);

                    // Check if exists the prototype entry in registry
                    
                    if ((regKeyProvider != null) && (regKeyPrototypeProvider != null) && (regKeyCorrectProvider == null))                    
                    {
                        // This is set before the copy, so the method returns true once the case is
                        // detected, even if the copy below throws and ends in the catch block.
                        hasBeenFixed = true;

                        if (LogEvent != null)
                        {
                            LogEvent("!Prototype Cryptographic Provider is in Registry only, fix is required!");
                        }

                        // Close registry location                        

                        if (regKeyProvider != null)
                        {
                            regKeyProvider.Close();
                        }
                        // Nulling after Close keeps the finally block from closing the same handle
                        // twice, because regKeyProvider is reused for the writable handle opened
                        // next.
                        regKeyProvider = null;
              
                        if (regKeyPrototypeProvider != null)
                        {
                            regKeyPrototypeProvider.Close();
                        }
                        regKeyPrototypeProvider = null;

                        // Copy Provider from Prototype to Correct name 

                        regKeyProvider = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(regPath, true);
                        // The copy writes under regKeyProvider, so it depends on the writable
                        // handle opened just above; the read-only handle could not create the new
                        // subkey.
                        RegistryTools.CopyRegistryKey(regKeyProvider, prototypeProviderName, providerName);

                        if (LogEvent != null)
                        {
                            LogEvent("Prototype Cryptographic Provider copied.");
                        }
                    }
                    else
                    {
                        // This branch is reached when the prototype key is absent or the correctly
                        // named key already exists; nothing is written and false is returned.
                        if (LogEvent != null)
                        {
                            LogEvent("RSA and AES Cryptographic Provider is Correct and Valid in Registry, fix do not required.");
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (LogEvent != null)
                    {
                        // Any exception, such as from opening the key writable without enough
                        // rights, is only logged and never rethrown, so installation continues.
                        LogEvent(string.Format("!Warning - Could not check and fix Prototype Cryptographic Provider, error: \"{0}\"", ex.Message));
                    }
                }
                finally
                {
                    // Closes whichever handles are still open on every path; after a successful
                    // copy that is the writable provider key.
                    if (regKeyProvider != null)
                    {
                        regKeyProvider.Close();
                    }                    
                    if (regKeyPrototypeProvider != null)
                    {
                        regKeyPrototypeProvider.Close();
                    }
                    if (regKeyCorrectProvider != null)
                    {
                        regKeyCorrectProvider.Close();
                    }
                }
            }

            return hasBeenFixed;
        }

    }
}
