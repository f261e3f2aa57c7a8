using Microsoft.Win32;

namespace InstallFinalize
{
    /// <summary>
    /// The keys passed in must be opened writable where values are written; the caller owns the
    /// parent key and has to close it.
    /// </summary>
    public static class RegistryTools
    {
        ///<summary>
        /// Copies a RegistryKey.
        ///</summary> 
        ///<param name="parentKey">Parent.</param>    
        ///<param name="keyNameToCopy">Key to copy.</param>
        ///<param name="newKeyName">Name of the new Key.</param>
        /// <returns>Returns true.</returns>

        public static bool CopyRegistryKey(RegistryKey parentKey, string keyNameToCopy, string newKeyName)
        {
            // CreateSubKey reuses an existing destination, so a copy merges into it and overwrites
            // values with the same names.
            var destinationKey = parentKey.CreateSubKey(newKeyName);
            // If the source is missing this is null, and the recursive copy then throws on its
            // first GetValueNames call.
            var sourceKey = parentKey.OpenSubKey(keyNameToCopy);

            RecurseCopyRegistryKey(sourceKey, destinationKey);

            if (sourceKey != null)
            {
                sourceKey.Close();
            }
            sourceKey = null;
            if (destinationKey != null)
            {
                destinationKey.Close();
            }            
            destinationKey = null;

            return true;

        }

        ///<summary>
        /// Copies the Values and SubKeys from one Key to another.
        ///</summary> 
        ///<param name="sourceKey">Key to copy.</param>
        ///<param name="destinationKey">Key to receive the copy.</param>

        public static void RecurseCopyRegistryKey(RegistryKey sourceKey, RegistryKey destinationKey)
        {
            /* Copy Values of Key */
            foreach (var valueName in sourceKey.GetValueNames())
            {
                var objValue = sourceKey.GetValue(valueName);
                // Passing the value kind keeps types such as REG_EXPAND_SZ or REG_BINARY from
                // being changed into the default kind that SetValue would infer.
                var valKind = sourceKey.GetValueKind(valueName);
                destinationKey.SetValue(valueName, objValue, valKind);
            }
            /* Recursion - Work with Sub Keys */
            foreach (var skey in sourceKey.GetSubKeyNames())
            {
                // Each child handle is closed right after its subtree is copied, so a deep tree
                // holds only one open pair per level.
                var oldkey = sourceKey.OpenSubKey(skey);
                var newkey = destinationKey.CreateSubKey(skey);

                /* Call Self */
                RecurseCopyRegistryKey(oldkey, newkey);

                if (oldkey != null)
                {
                    oldkey.Close();
                }
                oldkey = null;
                if (newkey != null)
                {
                    newkey.Close();
                }                                    
                newkey = null;
            }

        }
    }
}
