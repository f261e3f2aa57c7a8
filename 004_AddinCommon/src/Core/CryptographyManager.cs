using System;
using System.Security.Cryptography;
using System.Text;

namespace Addin.Common.Core
{
    /// <summary>
    /// Protects secrets that the settings keep, such as the proxy password
    /// (SyncSettingsFormViewModel.PasswordChanged). Written from its caller: the text is protected with
    /// the Windows data protection API for the current user and stored as base64, so only the same user
    /// on the same machine can read it back.
    /// </summary>
    public static class CryptographyManager
    {
        /// <summary>Entropy mixed into the protection, so that other programs' blobs do not decrypt here.</summary>
        private static readonly byte[] Entropy = Encoding.UTF8.GetBytes("Addin.Common.CryptographyManager");

        /// <summary>
        /// Returns the protected form of sPlainText as base64. An empty or null text gives an empty
        /// string, so a cleared password is stored as empty.
        /// </summary>
        public static string Encrypt(string sPlainText)
        {
            if (string.IsNullOrEmpty(sPlainText))
                return string.Empty;

            byte[] protectedBytes = ProtectedData.Protect(Encoding.UTF8.GetBytes(sPlainText), Entropy, DataProtectionScope.CurrentUser);
            return Convert.ToBase64String(protectedBytes);
        }
    }
}
