using System.Net;

namespace CALBETOR.DeviceSDK.Config
{
    /// <summary>
    /// Network configuration for a device; port getters and setters sit here alongside IPAddress.
    /// </summary>
    internal interface INetConfigDevice : IConfigDevice
    {
        /// <summary>
        /// The ip address this device is configured to
        /// </summary>
        IPAddress IPAddress { get; }

        /// <summary>
        /// The Listening/Receiving port set for this device.
        /// </summary>
        int ListeningPort { get; }

        /// <summary>
        /// The Communicating/Sending port set for this device.
        /// </summary>
        int CommunicatingPort { get; }

        /// <summary>
        /// Changes the IPAddress set for this device
        /// </summary>
        /// <param name="ipAddress"></param>
        void ChangeIPAddress(IPAddress ipAddress);

        /// <summary>
        /// Changes the listening/receiving port set for this device
        /// </summary>
        /// <param name="port"></param>
        void ChangeListeningPort(int port);

        /// <summary>
        /// Changes the communication/sending port set for this device
        /// </summary>
        /// <param name="port"></param>
        void ChangeRecievingPort(int port);
    }
}
