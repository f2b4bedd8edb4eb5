using System;

namespace CALBETOR.DeviceSDK.Output
{
    /// <summary>
    /// Event arguments passed when a relay status changes
    /// </summary>
    public class RelayStatusChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the device that has changed.
        /// </summary>
        /// <value>The device.</value>
        public IRelayOutputDevice Device { get; private set; }

        /// <summary>
        /// Gets the index of the relay that has changed
        /// </summary>
        public int RelayIndex { get; private set; }

        /// <summary>
        /// Gets the relay status.
        /// </summary>
        /// <value>The relay status.</value>
        public RelayStatus Status { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="RelayStatusChangedEventArgs"/> class.
        /// </summary>
        /// <param name="device">The device that has changed.</param>
        /// <param name="status">The new status of the relay</param>
        /// <param name="relayIndex">Index of the relay.</param>
        public RelayStatusChangedEventArgs(IRelayOutputDevice device, RelayStatus status, int relayIndex = 0)
        {
            // Relay index defaults to 0, the first relay, when the caller omits it.
            this.Device = device;
            this.Status = status;
            // No range check is made against the device's relay count.
            this.RelayIndex = relayIndex;
        }
    }
}
