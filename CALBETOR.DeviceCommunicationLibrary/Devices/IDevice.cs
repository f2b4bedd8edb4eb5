using System;
using System.Collections.Generic;

namespace CALBETOR.DeviceCommunicationLibrary.Devices
{
    /// <summary>
    /// This is the interface for all devices managed by the DeviceSupervisor
    /// </summary>
    public interface IDevice
    {
        /// <summary>
        /// Base contract for every device that a DeviceSupervisor manages.
        /// </summary>
        event EventHandler<DeviceStatusChangedEventArgs> StatusChangedEvent;

        DeviceStatuses Status { get; }
        string Name { get; }
        string Description { get; }
        bool IsConnected { get; }
        /// <summary>
        /// Setting this on an ADAM device also updates its open socket timeouts.
        /// </summary>
        int OperationTimeout_ms { get; set; }

        //device methods
        void Connect();
        void Disconnect();
        void Delete();
        void Ping();
        void RetrieveStandardProperties();
        /// <summary>
        /// Text form of the device address. For ADAM devices this is the IP, which also forms part
        /// of its DeviceUID.
        /// </summary>
        string GetAddressString();

        //Only Standard Properties should be in this API down here...
        List<PropertyInfo> StandardProperties();
        StringPropertyInfo NameInfo();
        StringPropertyInfo DescriptionInfo();
    }
}
