// Stand-in for the licence server that hands out trial keys (see README). It is not the server: it
// makes no key and refuses every request, so the program stays the free edition.
namespace LicenseServer
{
    public static class TrialKeyService
    {
        /// <summary>
        /// Asks for a trial key for the person and company; the answer is always a refusal, with
        /// its reason.
        /// </summary>
        public static bool RequestTrialKey(string sMail, string sIssuedTo, string sCompany, out string sKey, out string sReason)
        {
            sKey = null;
            sReason = string.Format("The licence server refused a trial key for \"{0}\".", sMail);
            return false;
        }
    }
}
