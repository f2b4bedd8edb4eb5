using System;

namespace CALBETOR.DeviceSDK
{
    /// <summary>
    /// Event arguments passed when a device that contains a list of IGeneralDevice subdevices changes.
    /// </summary>
    public class DeviceCollectionChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Enumeration representing the three types of changes that could have ocurred in the collection
        /// </summary>
        public enum ChangeType { Added, Removed, Modified };

        /// <summary>
        /// The device whose sub device list has changed
        /// </summary>
        public IGeneralDevice CollectionDevice { get; private set; }

        /// <summary>
        /// The device that has changed in the collection
        /// </summary>
        public IGeneralDevice Device { get; private set; }

        /// <summary>
        /// The kind of change that occured in the device collection
        /// </summary>
        public ChangeType Change { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceCollectionChangedEventArgs"/> class.
        /// </summary>
        /// <param name="collectionDevice">The device whose sub device list has changed.</param>
        /// <param name="device">The device that has changed in the collection.</param>
        /// <param name="type">The kind of change that occured in the device collection.</param>
        public DeviceCollectionChangedEventArgs(IGeneralDevice collectionDevice, IGeneralDevice device, ChangeType type)
        {
            // The collection device is the parent whose list changed, while device may be null
            // when the change concerns the whole list rather than one child.
            this.Device = device;
            // Change is stored as given with no check against the device arguments.
            this.Change = type;
            this.CollectionDevice = collectionDevice;
        }
    }
}
