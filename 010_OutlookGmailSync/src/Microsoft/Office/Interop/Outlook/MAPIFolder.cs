/*
 * Declares the COM view of Outlook's MAPIFolder with two members, both reached by dispatch ID: the
 * folder's Items collection and its store ID as a BSTR.
 */
using System;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{

    [ComImport]
    [TypeIdentifier]
    [Guid("00063006-0000-0000-C000-000000000046")]
    public interface MAPIFolder
    {
        Items Items
        {
            [DispId(12544)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        string StoreID
        {
            [DispId(12552)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
    }
}
