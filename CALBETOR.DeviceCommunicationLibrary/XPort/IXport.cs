/*
 * Contract for an XPort device: each network setting is exposed as a plain value and through a
 * matching Info method returning its property-info object. An event reports configuration changes.
 */
using System;
using System.Net;
using System.Net.NetworkInformation;
using CALBETOR.DeviceCommunicationLibrary.Devices;

namespace CALBETOR.DeviceCommunicationLibrary.XPort
{
    public interface IXPort : IDevice
    {
        event EventHandler<XPortConfigurationChangedEventArgs> ConfigurationChangedEvent;

        IPAddress IPAddress { get; }
        GenericPropertyInfo<IPAddress> IPAddressInfo();

        PhysicalAddress MacAddress { get; }
        GenericPropertyInfo<PhysicalAddress> MacAddressInfo();

        int LocalPort { get; }
        IntegerPropertyInfo LocalPortInfo();

        IPAddress RemoteIPAddress { get; }
        GenericPropertyInfo<IPAddress> RemoteIPAddressInfo();

        int RemotePort { get; }
        IntegerPropertyInfo RemotePortInfo();

        int ConnectionConfiguration { get; }
        IntegerPropertyInfo ConnectionConfigurationInfo();

        ActiveConnect ActiveConnect { get; }
        /// <summary>
        /// ActiveConnect has its own property-info type rather than the generic one.
        /// </summary>
        ActiveConnectPropertyInfo ActiveConnectInfo();

    }
}
