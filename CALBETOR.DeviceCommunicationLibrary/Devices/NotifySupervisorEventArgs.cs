using System;
using System.Linq;

namespace CALBETOR.DeviceCommunicationLibrary.Devices {
    /// <summary>
    /// This class provides arguments for the NotifySupervisor event that can be
    /// thrown from a Device object back to the owning supervisor of the device.
    /// </summary>
    /// <typeparam name="T">The type of data contained within the event.</typeparam>
    public class NotifySupervisorEventArgs<T> : EventArgs {


        /// <summary>
        /// Device is stored as given; the supervisor's delete handler dereferences it, so it should
        /// not be null.
        /// </summary>
        public NotifySupervisorEventArgs(Device device, T data) {
            Device = device;
            Data = data;
        }

        public Device Device { get; private set; }
        public T Data { get; private set; }
    }
}
