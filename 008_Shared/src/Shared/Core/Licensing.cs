using System;
using System.IO;
using System.Text.RegularExpressions;

using Shared.Constants;

namespace Shared.Core
{
    /// <summary>
    /// The licence check. It makes no key and accepts none, so the program always runs as the free edition.
    /// </summary>
    public static class Licensing
    {
        /// <summary>
        /// Licence kinds. The spellings used by different callers are aliases of one value.
        /// </summary>
        public enum eType
        {
            /// <summary>No licence: the free edition.</summary>
            None = 0,
            Trial = 1,
            TRIAL = Trial,
            etTRIAL = Trial,
            Full = 2,
            FULL = Full,
            Paid = Full,
            ELITE = Full,
        }

        /// <summary>
        /// Licence check results. The spellings used by different callers are aliases of one value.
        /// </summary>
        public enum LicenseError
        {
            /// <summary>No licence is held, and no check has failed.</summary>
            NONE = 0,
            /// <summary>A key was accepted. Never returned here.</summary>
            NoError = 1,
            Success = NoError,
            /// <summary>The evaluation period is over; every caller shows the same message for these.</summary>
            TrialExpired = 2,
            TRIALEXPIRED = TrialExpired,
            TRIAL_EXPIRED = TrialExpired,
            License_Expired = TrialExpired,
            ValidLicenseTrialExpired = TrialExpired,
            lerAfterBuyDate = TrialExpired,
        }

        /// <summary>
        /// The folder where licence data would live: %APPDATA%\Microsoft\Outlook\RalneLia.
        /// </summary>
        private static readonly string LicenseFolder = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Microsoft", "Outlook", "RalneLia");

        private static readonly Regex MailPattern = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");

        private static string logsFolderPath = string.Empty;
        private static string keyStatus = string.Empty;

        public static eType LicenseType => eType.None;

        public static LicenseError LastError => LicenseError.NONE;

        /// <summary>
        /// Status of the key as last reported. Callers may set it (for example "UNAUTHORIZED"); it is never null.
        /// </summary>
        public static string KeyStatus
        {
            get { return keyStatus; }
            set { keyStatus = value ?? string.Empty; }
        }

        public static string LicensedMail => string.Empty;

        public static string TrialStartDate => string.Empty;

        public static string ValidTill => string.Empty;

        public static string AppliedDate => string.Empty;

        public static uint LicenseValidForVersion => 0;

        public static string uriPurchase => ProductInfo.uriPurchase;

        public static string uriRenew => ProductInfo.uriRenewLicense;

        /// <summary>
        /// Returns false: no licence is held.
        /// </summary>
        public static bool Verify()
        {
            return false;
        }

        /// <summary>
        /// Returns false and empties the four details, as no licence is stored.
        /// </summary>
        public static bool Verify(ref string sMail, ref string sIssuedTo, ref string sCompany, ref string sKey)
        {
            sMail = string.Empty;
            sIssuedTo = string.Empty;
            sCompany = string.Empty;
            sKey = string.Empty;
            return false;
        }

        /// <summary>
        /// Returns false: the given key does not verify. The details are left as given.
        /// </summary>
        public static bool Verify(string sKey, ref string sMail, ref string sIssuedTo, ref string sCompany)
        {
            return false;
        }

        /// <summary>
        /// Rejects the key (the result is never NoError) and stores nothing.
        /// </summary>
        public static LicenseError VerifyAndAccept(string sKey, string sMail, string sIssuedTo, string sCompany)
        {
            return LicenseError.NONE;
        }

        /// <summary>
        /// Returns false: no key is valid.
        /// </summary>
        public static bool IsKeyValid(string sKey)
        {
            return false;
        }

        /// <summary>
        /// Plain format check of an e-mail address (name@domain.tld).
        /// </summary>
        public static bool IsMailValid(string sMail)
        {
            return !string.IsNullOrEmpty(sMail) && MailPattern.IsMatch(sMail);
        }

        /// <summary>
        /// Does nothing: there is no key whose status could change.
        /// </summary>
        public static void UpdateStatus(string sStatus, string sActivationDate, string sMail)
        {
        }

        /// <summary>
        /// Sets the folder that WriteExceptionLogFile writes into.
        /// </summary>
        public static void SetLogsFilePath(string sFolderPath)
        {
            logsFolderPath = sFolderPath ?? string.Empty;
        }

        /// <summary>
        /// Creates the licence folder. No key or trial file is made.
        /// </summary>
        public static void CreateLicenseFolders()
        {
            Directory.CreateDirectory(LicenseFolder);
        }

        /// <summary>
        /// Writes the exception to ErrorLogs under the folder set by SetLogsFilePath (the licence
        /// folder if none was set). The two flags are not used.
        /// </summary>
        public static void WriteExceptionLogFile(Exception ex, bool fFlag1, bool fFlag2, string sTag)
        {
            if (ex == null)
            {
                return;
            }

            try
            {
                string sFolder = string.IsNullOrEmpty(logsFolderPath) ? LicenseFolder : logsFolderPath;
                SharedUtility.WriteExceptionLogFile(sFolder, ex, sTag);
            }
            catch (Exception)
            {
                // Callers log from their own error handling; a failed write must not throw there.
            }
        }

        /// <summary>
        /// Decodes nothing: returns an empty string.
        /// </summary>
        public static string DecrypAESFIPSCompliant(string sCipherText, string sKey)
        {
            return string.Empty;
        }

        /// <summary>
        /// Returns an empty string: the hidden value stays hidden.
        /// </summary>
        public static string GglClientID()
        {
            return string.Empty;
        }

        /// <summary>
        /// Returns an empty string: the hidden value stays hidden.
        /// </summary>
        public static string GglGroundString()
        {
            return string.Empty;
        }
    }
}
