using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Collections;

namespace Microsoft.Office.Interop.Outlook
{
    #region Declarations
    #region Interfaces
    /// <summary>
    /// This ensures that Outlook.PropertyPages methods map explicitly to Collection Methods
    /// </summary>
    /// <remarks>
    /// PropertyPages was missing interface members for Add and Remove (Because no VB support)
    /// </remarks>
    [ComImport, DefaultMember("Item"), Guid("00063080-0000-0000-C000-000000000046")]
    public interface PropertyPages : IEnumerable
    {
        /// <summary>
        /// DispIds 95 and 84 must match the host's PropertyPages dispatch interface.
        /// </summary>
        [DispId(95), MethodImpl(MethodImplOptions.InternalCall)]
        void Add([In, MarshalAs(UnmanagedType.Struct)] object Page, [In, Optional, MarshalAs(UnmanagedType.BStr)] string Title);
        /// <summary>
        /// The index is passed as a VARIANT, so any type the host accepts as a key can be given.
        /// </summary>
        [DispId(84), MethodImpl(MethodImplOptions.InternalCall)]
        void Remove([In, MarshalAs(UnmanagedType.Struct)] object Index);
    }
    #endregion

    #region Delegates
    #region ApplicationEvents_11:OptionsPagesAddEventHandler

    /// <summary>
    /// Outlook OptionsPagesAdd uses this delegate
    /// </summary>
    public delegate void ApplicationEvents_11_OptionsPagesAddEventHandler([In, MarshalAs(UnmanagedType.Interface)] PropertyPages Pages);
    #endregion
    #endregion
    #endregion
}
