/*
 * Declares Outlook's COM NameSpace as an embedded interop type matched by its GUID, with calls
 * routed by DispId. It reaches a default folder by kind, a folder, item or recipient by entry ID,
 * the raw MAPI object, the current profile name, and a shared item opened from a path.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    [Guid("00063002-0000-0000-C000-000000000046")]
    [TypeIdentifier, ComImport]
    public interface _NameSpace
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(8459)]
        [return: MarshalAs(UnmanagedType.Interface)]
        MAPIFolder GetDefaultFolder([In] OlDefaultFolders FolderType);
        /// <summary>
        /// EntryIDStore is marked Optional, so C# callers may omit it and the interop layer then
        /// passes a missing value to COM.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [DispId(8456)]
        MAPIFolder GetFolderFromID([In, MarshalAs(UnmanagedType.BStr)] string EntryIDFolder, [In, MarshalAs(UnmanagedType.Struct), Optional] object EntryIDStore);
        /// <summary>
        /// The item comes back as an untyped IDispatch object, so the caller must cast it to the
        /// matching item interface.
        /// </summary>
        [DispId(8457)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        object GetItemFromID([In, MarshalAs(UnmanagedType.BStr)] string EntryIDItem, [In, MarshalAs(UnmanagedType.Struct), Optional] object EntryIDStore);
        [DispId(8455)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        Recipient GetRecipientFromID([In, MarshalAs(UnmanagedType.BStr)] string EntryID);
        /// <summary>
        /// MAPIOBJECT is marshaled as IUnknown rather than IDispatch, so it offers no late-bound
        /// members through this property.
        /// </summary>
        [DispId(61696)]
        object MAPIOBJECT { [MethodImpl(MethodImplOptions.InternalCall), DispId(61696)] [return: MarshalAs(UnmanagedType.IUnknown)] get; }
        [DispId(64213)]
        string CurrentProfileName { [MethodImpl(MethodImplOptions.InternalCall), DispId(64213)] [return: MarshalAs(UnmanagedType.BStr)] get; }
        [return: MarshalAs(UnmanagedType.IDispatch)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(64503)]
        object OpenSharedItem([In, MarshalAs(UnmanagedType.BStr)] string Path);
    }
}
