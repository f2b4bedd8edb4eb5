using System;

namespace CALBETOR.DeviceCommunicationLibrary.Devices {
    /// <summary>
    /// This class provides arguments for a DeviceFound event for a DeviceSupervisor.
    /// </summary>
    public class DeviceFoundEventArgs : EventArgs {

        /// <summary>
        /// Constructs a new DeviceFoundEventArgs.
        /// </summary>
        /// <param name="device">The corresponding device for the event.</param>
        /// <param name="isNewDevcie">True if this is a new device, or false if the device already existed in the database.</param>
        public DeviceFoundEventArgs(IDevice device, bool isNewDevcie) {
            // The device is stored as given; a null device is not rejected.
            Device = device;
            IsNewDevice = isNewDevcie;
        }


        /// <summary>
        /// Gets the device corresponding to this event.
        /// </summary>
        public IDevice Device { get; private set; }


        /// <summary>
        /// Gets if this is a new device or a device that has already been found.
        /// </summary>
        public bool IsNewDevice { get; private set; }
    }
}
