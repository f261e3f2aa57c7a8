/*
 * Declares a GroupDepot factory signature whose id and title both default to null.
 */
namespace OutlookGmailSync.Core
{
    public delegate GroupDepot GroupDepotDelegate(string id = null, string title = null);
}
