/*
 * Declares Outlook's COM Items collection as an embedded interop type matched by its GUID, with
 * each member dispatched by its DispId. Items can be walked with GetFirst and GetNext, searched
 * with Find and FindNext, or filtered with Restrict. The single-item methods return plain
 * IDispatch objects that callers must cast to a concrete item interface.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    [Guid("00063041-0000-0000-C000-000000000046")]
    [TypeIdentifier, DefaultMember("Item"), ComImport]
    public interface _Items : IEnumerable
    {
        [DispId(80)]
        int Count { [MethodImpl(MethodImplOptions.InternalCall), DispId(80)] get; }
        [DispId(206)]
        bool IncludeRecurrences { [MethodImpl(MethodImplOptions.InternalCall), DispId(206)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(206)] [param: In] set; }
        [DispId(95)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        object Add([In, MarshalAs(UnmanagedType.Struct), Optional] object Type);
        [DispId(98)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        object Find([In, MarshalAs(UnmanagedType.BStr)] string Filter);
        [DispId(99)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        object FindNext();
        [DispId(86)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        object GetFirst();
        /// <summary>
        /// GetNext advances the position that GetFirst set, so both rely on state kept inside this
        /// collection object.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(87)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        object GetNext();
        /// <summary>
        /// Restrict returns a new Items collection marshaled as an interface, rather than an
        /// IDispatch object like the single-item methods, so it can be enumerated or filtered
        /// again.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(100)]
        [return: MarshalAs(UnmanagedType.Interface)]
        Items Restrict([In, MarshalAs(UnmanagedType.BStr)] string Filter);
    }
}
