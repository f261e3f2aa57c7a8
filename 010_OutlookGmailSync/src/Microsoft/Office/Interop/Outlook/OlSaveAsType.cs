using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>
    /// Specifies the format in which an Outlook item is to be saved.
    /// </summary>
    [TypeIdentifier("00062fff-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Outlook.OlSaveAsType")]
    public enum OlSaveAsType
    {
        /// <summary>
        /// Text (.txt) format.
        /// </summary>
        olTXT,
        /// <summary>
        /// Rich text (.rtf) format.
        /// </summary>
        olRTF,
        /// <summary>
        /// Template (.oft) format.
        /// </summary>
        olTemplate,
        /// <summary>
        /// MSG format.
        /// </summary>
        olMSG,
        /// <summary>
        /// Document (.doc) format.
        /// </summary>
        olDoc,
        /// <summary>
        /// HTML (.htm) format.
        /// </summary>
        olHTML,
        /// <summary>
        /// VCard format.
        /// </summary>
        olVCard,
        /// <summary>
        /// VCalendar format.
        /// </summary>
        olVCal,
        /// <summary>
        /// iCalendar format.
        /// </summary>
        olICal,
        /// <summary>
        /// Unicode MSG format.
        /// </summary>
        olMSGUnicode,
        /// <summary>
        /// MHTML (.mht) format.
        /// </summary>
        olMHTML
    }
}
