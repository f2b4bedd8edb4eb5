using System;
using CALBETOR.UtilitiesLibrary;

namespace CALBETOR.DeviceCommunicationLibrary.Devices
{
    /// <summary>
    /// This class is responisble for the scanning of the network for devices and will add those
    /// devices to the DeviceDB.
    /// </summary>
    /// <remarks>This class maintains no cache and does not retain any devices unless the calling code
    /// also has references to the devices it requests</remarks>
    /// <remarks>For Models Only</remarks>
    public abstract class DeviceSupervisor
    {
        /// <summary>
        /// DevicesFoundEvent is never raised in this class. Per-device notification goes through
        /// DeviceFoundEvent.
        /// </summary>
        public event EventHandler<DeviceEventArgs> DevicesFoundEvent;
        public event EventHandler<DeviceEventArgs> DeviceFoundEvent;

        public DeviceDB DeviceDB { get; set; }

        public bool IsRunning { get; protected set; }

        public int DeviceScanTimeout_ms { get; set; }
        public int DefaultOperationTimeout_ms { get; set; }

        public string SupervisorID { get; set; }

        protected DeviceSupervisor()
        {
            // Every supervisor shares the process-wide DeviceDB unless one is assigned later.
            this.DeviceDB = DeviceDB.Current;

            this.DeviceScanTimeout_ms = 5000;
            // The scan timeout and the operation timeout are both in milliseconds. The 500 ms
            // default is much shorter than the 5000 ms constant in CALBETORConstants.
            this.DefaultOperationTimeout_ms = 500;
        }

        public abstract void Start();
        public abstract void Stop();
        public abstract void ScanForDevices();

        /// <summary>
        /// Tells the supervisor to start managing the device it comes from
        /// </summary>
        /// <param name="device">The device to be managed (must have come from this supervisor)</param>
        public void SuperviseDevice(IDevice device)
        {
            device.OperationTimeout_ms = this.DefaultOperationTimeout_ms;
        }

        protected void OnDeviceStatusChangedEvent(object sender, DeviceStatusChangedEventArgs args)
        {
        }

        /// <summary>
        /// Only newly created devices raise DeviceFoundEvent, so rediscovering a device already in
        /// DeviceDB stays silent.
        /// </summary>
        protected void RaiseDeviceFoundEvent(Device device, bool newDeviceFound)
        {
            if (newDeviceFound)
            {
                this.RaiseDeviceFoundEvent(device);
            }
        }

        protected void RaiseDeviceFoundEvent(Device device)
        {
            System.EventHandler<DeviceEventArgs> handler = DeviceFoundEvent;

            if (handler != null)
            {
                handler(this, new DeviceEventArgs(device));
            }
        }
    }
}
