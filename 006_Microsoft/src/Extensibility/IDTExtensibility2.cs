using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Extensibility
{
    #region ALL DEPENDENCIES ON THIS FILE ARE CONTAINED WITHIN THIS FILE

    #region Enums

    #region ext_ConnectMode
    /// <summary>
    /// IDTExtensibility2.OnConnection - application-defined enumeration describing various ways an add-in can be connected
    /// </summary>
    /// <remarks>
    /// With every instance of an add-in, one of these connect modes will be sent to that add-in in the OnConnection
    /// method.
    /// </remarks>
    [Guid("289E9AF1-4973-11D1-AE81-00A0C90F26F4")]
    public enum ext_ConnectMode
    {
        /// <summary>
        /// Numeric values must match the host's type library because they are passed across COM.
        /// </summary>
        ext_cm_AfterStartup = 0,
        ext_cm_Startup = 1,
        ext_cm_External = 2,
        ext_cm_CommandLine = 3,
        ext_cm_Solution = 4,
        ext_cm_UISetup = 5
    }
    #endregion
    #region ext_DisconnectMode

    /// <summary>
    /// IDTExtensibility.ext_DisconnectMode - application-defined enumeration describing various ways an add-in can be
    /// disconnected
    /// </summary>
    /// <remarks>
    /// This enum describes the various scenarios in which an add-in instance will be disconnected.  The disconnect mode
    /// ("removeMode") is provided by the host application to the add-in whenever OnDisconnection while disconnecting.
    /// Depending upon the "mode," the add-in is expected to behave differently.
    /// </remarks>
    [Guid("289E9AF2-4973-11D1-AE81-00A0C90F26F4")]
    public enum ext_DisconnectMode
    {
        /// <summary>
        /// Values are fixed by the host; HostShutdown is 0.
        /// </summary>
        ext_dm_HostShutdown = 0,
        ext_dm_UserClosed = 1,
        ext_dm_UISetupComplete = 2,
        ext_dm_SolutionClosed = 3
    }
    #endregion

    #endregion

    #region IDTExtensibility2
    /// <summary>
    /// IDTExtensibility2 - Extensibility Object Model interface for 2nd version of extensibility support.
    /// </summary>
    /// <remarks>
    /// This is the primary interface for all Extensibility Add-Ins.  It provides the means for a host to
    /// communicate with an add-in and vice versa.  From OnConnection, the add-in may communicate back to the host
    /// using the Application object.
    /// </remarks>
    [ComImport]
    [Guid("B65AD801-ABAF-11D0-BB8B-00A0C90F2744")]
    public interface IDTExtensibility2
    {
        /// <summary>
        /// Dispatch IDs 1 to 5 and the GUID must match the host's definition of this interface, or
        /// the host cannot call these methods.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1)]
        void OnConnection([In, MarshalAs(UnmanagedType.IDispatch)] object Application, [In] Extensibility.ext_ConnectMode ConnectMode, [In, MarshalAs(UnmanagedType.IDispatch)] object AddInInst, [In] ref Array custom);
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(2)]
        void OnDisconnection([In] Extensibility.ext_DisconnectMode RemoveMode, [In] ref Array custom);
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(3)]
        void OnAddInsUpdate([In] ref Array custom);
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(4)]
        void OnStartupComplete([In] ref Array custom);
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(5)]
        void OnBeginShutdown([In] ref Array custom);
    };
    #endregion

    #endregion
}
