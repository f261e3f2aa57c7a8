/*
 * Holds a time stamp and a description as two settable strings.
 */
namespace OutlookGmailSync.DialogsWpf
{
    public class ListViewItemDisplay
    {
        public string TimeStamp { get; set; }
        public string Desc { get; set; }
    }
}
