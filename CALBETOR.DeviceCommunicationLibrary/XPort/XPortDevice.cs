/*
 * Represents one discovered XPort as a Device whose settings are exposed as named property
 * objects. A device is created from whichever reply arrives first, a configuration response or a
 * firmware-version response. The matching FinishDeviceSetup overload later fills in what that
 * reply lacked: the MAC, or the ports, remote address and connect byte. XPortBuilder then gives
 * each property its display name. The read-only properties read through to the property objects,
 * and the Info methods hand out new property objects built from them.
 */
using System;
using System.Net;
using System.Net.NetworkInformation;

using CALBETOR.DeviceCommunicationLibrary.Devices;
using CALBETOR.UtilitiesLibrary.Extensions;

namespace CALBETOR.DeviceCommunicationLibrary.XPort {
    public class XPortDevice : Device, IXPort {
        /// <summary>
        /// Binary 1111 (0x0F): the low four bits of the connect configuration byte select the
        /// ActiveConnect mode, and the upper bits are ignored for that value, e.g. 0xC5 &amp; 0x0F
        /// = 5.
        /// </summary>
        private const byte activeConnectMask = (byte)((1 << 0 | 1 << 1 | 1 << 2 | 1 << 3));

        public event EventHandler<XPortConfigurationChangedEventArgs> ConfigurationChangedEvent;

        public GenericPropertyInfo<IPAddress> IPAddressProperty { get; set; }
        public GenericPropertyInfo<PhysicalAddress> MacAddressProperty { get; set; }
        public IntegerPropertyInfo LocalPortProperty { get; set; }
        public GenericPropertyInfo<IPAddress> RemoteIPAddressProperty { get; set; }
        public IntegerPropertyInfo RemotePortProperty { get; set; }
        public IntegerPropertyInfo ConnectionConfigurationProperty { get; set; }
        public ActiveConnectPropertyInfo ActiveConnectProperty { get; set; }

        public IPAddress IPAddress { get { return IPAddressProperty.Value; } }
        public PhysicalAddress MacAddress {get { return MacAddressProperty.Value;}}
        public Int32 LocalPort { get { return LocalPortProperty.Value; } }
        public IPAddress RemoteIPAddress { get { return RemoteIPAddressProperty.Value; } }
        public Int32 RemotePort { get { return RemotePortProperty.Value; } }
        public Int32 ConnectionConfiguration { get { return ConnectionConfigurationProperty.Value; } }
        public ActiveConnect ActiveConnect { get { return ActiveConnectProperty.Value; } }

        /// <summary>
        /// Built from a configuration reply, where the MAC is still unknown; it stays null until
        /// the firmware-version overload of FinishDeviceSetup runs.
        /// </summary>
        public XPortDevice(DeviceUID uid, StandardConfigurationCommand xPortInfo)
            : base(uid) {
            IPAddressProperty = new GenericPropertyInfo<IPAddress>();
            IPAddressProperty.Value = xPortInfo.XPortIP;
            MacAddressProperty = new GenericPropertyInfo<PhysicalAddress>();
            MacAddressProperty.Value = null;
            LocalPortProperty = new IntegerPropertyInfo();
            LocalPortProperty.Value = xPortInfo.LocalTCPPort_CH1;
            RemoteIPAddressProperty = new GenericPropertyInfo<IPAddress>();
            RemoteIPAddressProperty.Value = xPortInfo.RemoteHostIP_CH1;
            RemotePortProperty = new IntegerPropertyInfo();
            RemotePortProperty.Value = xPortInfo.RemoteTCPPort_CH1;
            ConnectionConfigurationProperty = new IntegerPropertyInfo();
            ConnectionConfigurationProperty.Value = xPortInfo.ConnectConfiguration_CH1;
            ActiveConnectProperty = new ActiveConnectPropertyInfo();
            ActiveConnectProperty.Value = (ActiveConnect)(ConnectionConfigurationProperty.Value & activeConnectMask);
            // Both constructors start the device as Disconnected.
            DeviceStatus = DeviceStatuses.Disconnected;
        }

        /// <summary>
        /// Built from a firmware-version reply, whose payload carries no IP, so the sender's
        /// address is passed in. Ports and the connect byte start at 0, and the remote address is
        /// null, until the configuration overload of FinishDeviceSetup runs.
        /// </summary>
        public XPortDevice(DeviceUID uid, IPAddress xPortIP, FirmwareVersionResponse xPortInfo)
            : base(uid) {
            IPAddressProperty = new GenericPropertyInfo<IPAddress>();
            IPAddressProperty.Value = xPortIP;
            MacAddressProperty = new GenericPropertyInfo<PhysicalAddress>();
            MacAddressProperty.Value = xPortInfo.MacAddress;
            LocalPortProperty = new IntegerPropertyInfo();
            LocalPortProperty.Value = 0;
            RemoteIPAddressProperty = new GenericPropertyInfo<IPAddress>();
            RemoteIPAddressProperty.Value = null;
            RemotePortProperty = new IntegerPropertyInfo();
            RemotePortProperty.Value = 0;
            ConnectionConfigurationProperty = new IntegerPropertyInfo();
            ConnectionConfigurationProperty.Value = 0;
            ActiveConnectProperty = new ActiveConnectPropertyInfo();
            ActiveConnectProperty.Value = (ActiveConnect)(ConnectionConfigurationProperty.Value & activeConnectMask);
            DeviceStatus = DeviceStatuses.Disconnected;
        }

        public override void RetrieveStandardProperties() { }
        public override void Ping() { }
        public override void Disconnect() { }

        /// <summary>
        /// Each Info method returns a new property object constructed from the current one, not the
        /// stored object itself.
        /// </summary>
        public GenericPropertyInfo<IPAddress> IPAddressInfo() {
            return new GenericPropertyInfo<IPAddress>(IPAddressProperty);
        }

        public GenericPropertyInfo<PhysicalAddress> MacAddressInfo() {
            return new GenericPropertyInfo<PhysicalAddress>(MacAddressProperty);
        }

        public IntegerPropertyInfo LocalPortInfo() {
            return new IntegerPropertyInfo(LocalPortProperty);
        }

        public GenericPropertyInfo<IPAddress> RemoteIPAddressInfo() {
            return new GenericPropertyInfo<IPAddress>(RemoteIPAddressProperty);
        }

        public IntegerPropertyInfo RemotePortInfo() {
            return new IntegerPropertyInfo(RemotePortProperty);
        }

        public IntegerPropertyInfo ConnectionConfigurationInfo() {
            return new IntegerPropertyInfo(ConnectionConfigurationProperty);
        }

        public ActiveConnectPropertyInfo ActiveConnectInfo() {
            return new ActiveConnectPropertyInfo(ActiveConnectProperty);
        }

        public override string GetAddressString() {
            return this.IPAddress.ToString();
        }

        /// <summary>
        /// Takes the channel 1 settings from a configuration reply and recomputes ActiveConnect
        /// from the new connect byte, because that mode is derived from the byte and would
        /// otherwise keep its old value; the IP and MAC stay as they are.
        /// </summary>
        public void FinishDeviceSetup(StandardConfigurationResponse xPortInfo) {
            LocalPortProperty.Value = xPortInfo.LocalTCPPort_CH1;
            RemoteIPAddressProperty.Value = xPortInfo.RemoteHostIP_CH1;
            RemotePortProperty.Value = xPortInfo.RemoteTCPPort_CH1;
            ConnectionConfigurationProperty.Value = xPortInfo.ConnectConfiguration_CH1;
            ActiveConnectProperty.Value = (ActiveConnect)(ConnectionConfigurationProperty.Value & activeConnectMask);
        }

        /// <summary>
        /// Only the MAC is taken; the IP and channel settings stay unchanged.
        /// </summary>
        public void FinishDeviceSetup(FirmwareVersionResponse xPortInfo) {
            MacAddressProperty.Value = xPortInfo.MacAddress;
        }
    }

    /// <summary>
    /// Gives each property of an existing device its display name and limits the connection
    /// configuration to 0–255, the range of the byte it comes from. It returns the same device it
    /// was given.
    /// </summary>
    public class XPortBuilder {
        public XPortDevice IntializeXPortDevice(XPortDevice device) {
            device.ActiveConnectProperty.Name = "Active Connect";
            device.ConnectionConfigurationProperty.Name = "Connection Configuration";
            device.ConnectionConfigurationProperty.MinValue = 0;
            device.ConnectionConfigurationProperty.MaxValue = 0xFF;
            device.DescriptionProperty.Name = "Description";
            device.IPAddressProperty.Name = "IP Address";
            device.LocalPortProperty.Name = "Local Port";
            device.MacAddressProperty.Name = "MAC Address";
            device.NameProperty.Name = "Name";
            device.RemoteIPAddressProperty.Name = "Remote IP Address";
            device.RemotePortProperty.Name = "Remote Port";
            return device;
        }
    }
}
