namespace CALBETOR.DeviceSDK.Config
{
    /// <summary>
    /// Configuration for serial devices, addressed by port number instead of an IP address.
    /// </summary>
    interface IComConfigDevice : IConfigDevice
    {
        /// <summary>
        /// Port value used by a serial device
        /// </summary>
        int ComPort { get; }
    }
}
