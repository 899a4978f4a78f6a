/*
 * Declares the COM interfaces of the Windows Network List Manager, along with its enums.
 * Win32.IsConnectedToInternet creates the manager from its class id, casts it to
 * INetworkListManager and reads IsConnectedToInternet; the other declarations only describe types
 * that these members return.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace MideRia.Tools
{
    [ComImport]
    [Guid("DCB00005-570F-4A9B-8D69-199FDBA5723B")]
    [TypeLibType((short)0x1040)]
    public interface INetworkConnection
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        INetwork GetNetwork();

        /// <summary>
        /// A ComImport interface is called by slot position, so these members must stay in this
        /// order.
        /// </summary>
        bool IsConnectedToInternet
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }

        bool IsConnected
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }

        [MethodImpl(MethodImplOptions.InternalCall)]
        ConnectivityStates GetConnectivity();

        [MethodImpl(MethodImplOptions.InternalCall)]
        System.Guid GetConnectionId();

        [MethodImpl(MethodImplOptions.InternalCall)]
        System.Guid GetAdapterId();

        [MethodImpl(MethodImplOptions.InternalCall)]
        DomainType GetDomainType();
    }

    /// <summary>
    /// INetworkListManager from netlistmgr.h, created through NetworkListManagerClsid; only the
    /// slots up to IsConnectedToInternet are declared.
    /// </summary>
    [ComImport]
    [Guid("DCB00000-570F-4A9B-8D69-199FDBA5723B")]
    [TypeLibType((short)0x1040)]
    public interface INetworkListManager
    {
        /// <summary>
        /// The members before IsConnectedToInternet are declared only to hold its slot. Removing or
        /// reordering them would make the property call a different method.
        /// </summary>
        [return: MarshalAs(UnmanagedType.Interface)]
        object GetNetworks(NetworkConnectivityLevels flags);

        [return: MarshalAs(UnmanagedType.Interface)]
        INetwork GetNetwork(Guid networkId);

        [return: MarshalAs(UnmanagedType.Interface)]
        object GetNetworkConnections();

        [return: MarshalAs(UnmanagedType.Interface)]
        INetworkConnection GetNetworkConnection(Guid networkConnectionId);

        /// <summary>
        /// This is the only member called on the manager.
        /// </summary>
        bool IsConnectedToInternet { get; }
    }

    /// <summary>
    /// INetwork from netlistmgr.h: only named as a return type; none of its members is called.
    /// </summary>
    [ComImport]
    [Guid("DCB00002-570F-4A9B-8D69-199FDBA5723B")]
    [TypeLibType((short)0x1040)]
    public interface INetwork
    {
    }

    /// <summary>
    /// The values are bit flags and combine. For example, IPv4Internet together with
    /// IPv6LocalNetwork is 64 + 512 = 576.
    /// </summary>
    [Flags]
    public enum ConnectivityStates
    {
        None = 0,
        IPv4NoTraffic = 1,
        IPv4Subnet = 16,
        IPv4LocalNetwork = 32,
        IPv4Internet = 64,
        IPv6NoTraffic = 2,
        IPv6Subnet = 256,
        IPv6LocalNetwork = 512,
        IPv6Internet = 1024,
    }

    public enum DomainType //From: netlistmgr.h
    {
        NonDomainNetwork = 0,
        DomainNetwork = 1,
        DomainAuthenticated = 2,
    }

    [Flags]
    public enum NetworkConnectivityLevels //From: netlistmgr.h
    {
        Connected = 1,
        Disconnected = 2,
        /// <summary>
        /// All is 3, both bits set.
        /// </summary>
        All = Disconnected | Connected,
    }

    public enum NetworkCategory // From:  netlistmgr.h
    {
        Public = 0,
        Private = 1,
        Authenticated = 2
    }
}
