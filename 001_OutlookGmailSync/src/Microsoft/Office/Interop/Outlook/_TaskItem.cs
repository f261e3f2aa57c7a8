/*
 * Declares Outlook's COM task item as an embedded interop type matched by its GUID. It covers
 * subject and body text, entry ID, last modification time, start, due and completion dates, status
 * and recurrence, plus delete, save and save-as. Each member is dispatched by its DispId, and
 * string values are marshaled as BSTR.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    [TypeIdentifier, Guid("00063035-0000-0000-C000-000000000046"), ComImport]
    public interface _TaskItem
    {
        [DispId(37120)]
        string Body { [MethodImpl(MethodImplOptions.InternalCall), DispId(37120)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(37120)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }
        /// <summary>
        /// EntryID has only a getter, so the identifier can be read but not assigned through this
        /// interface.
        /// </summary>
        [DispId(61470)]
        string EntryID { [MethodImpl(MethodImplOptions.InternalCall), DispId(61470)] [return: MarshalAs(UnmanagedType.BStr)] get; }

        /// <summary>
        /// LastModificationTime is read-only here.
        /// </summary>
        [DispId(12296)]
        DateTime LastModificationTime { [MethodImpl(MethodImplOptions.InternalCall), DispId(12296)] get; }
        [DispId(55)]
        string Subject { [MethodImpl(MethodImplOptions.InternalCall), DispId(55)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(55)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(61514)]
        void Delete();
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(61512)]
        void Save();
        /// <summary>
        /// SaveAs's Type argument is optional; when it is omitted, the interop layer passes a
        /// missing value to COM.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(61521)]
        void SaveAs([In, MarshalAs(UnmanagedType.BStr)] string Path, [In, MarshalAs(UnmanagedType.Struct), Optional] object Type);

        [DispId(33039)]
        DateTime DateCompleted { [MethodImpl(MethodImplOptions.InternalCall), DispId(33039)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(33039)] [param: In] set; }
        [DispId(33029)]
        DateTime DueDate { [MethodImpl(MethodImplOptions.InternalCall), DispId(33029)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(33029)] [param: In] set; }
        /// <summary>
        /// IsRecurring has only a getter, so recurrence can be read but not set through this
        /// interface.
        /// </summary>
        [DispId(62999)]
        bool IsRecurring { [MethodImpl(MethodImplOptions.InternalCall), DispId(62999)] get; }
        [DispId(33028)]
        DateTime StartDate { [MethodImpl(MethodImplOptions.InternalCall), DispId(33028)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(33028)] [param: In] set; }
        /// <summary>
        /// Status is typed as OlTaskStatus, so reads and writes go through that enum rather than a
        /// raw integer.
        /// </summary>
        [DispId(33025)]
        OlTaskStatus Status { [MethodImpl(MethodImplOptions.InternalCall), DispId(33025)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(33025)] [param: In] set; }
    }
}
