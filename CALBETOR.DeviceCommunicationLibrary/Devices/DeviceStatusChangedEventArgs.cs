using System;
using System.Linq;

namespace CALBETOR.DeviceCommunicationLibrary.Devices {
    /// <summary>
    /// This class defines arguments passed into the DeviceStatusChanged event.
    /// </summary>
    public class DeviceStatusChangedEventArgs : EventArgs {

        /// <summary>
        /// This method creates a new DeviceStatusChangedEventArgs to wrap status changes within applications.
        /// A newly created device must always generate a DeviceStatusChanged event from disconnected to
        /// connected
        /// </summary>
        /// <param name="device">The device corresponding to the status changed.</param>
        /// <param name="oldStatus">The old status of the device.</param>
        /// <param name="newStatus">The new status of the device.</param>
        public DeviceStatusChangedEventArgs(IDevice device, DeviceStatuses oldStatus, DeviceStatuses newStatus) {
            // Values are stored as given; equal old and new statuses are not rejected here, though
            // Device only raises with differing ones.
            Device = device;
            OldStatus = oldStatus;
            NewStatus = newStatus; 
        }


        /// <summary>
        /// Gets the device corresponding to the status changed event.
        /// </summary>
        public IDevice Device { get; private set; }


        /// <summary>
        /// Gets the status before the change.
        /// </summary>
        public DeviceStatuses OldStatus { get; private set; }


        /// <summary>
        /// Gets the status after the change.
        /// </summary>
        public DeviceStatuses NewStatus { get; private set; }
    }
}
