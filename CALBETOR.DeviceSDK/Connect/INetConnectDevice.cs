using System;
using System.Net;

namespace CALBETOR.DeviceSDK.Connect
{
    /// <summary>
    /// Common connection contract for networked devices, whether connection based or packet based.
    /// </summary>
    public interface INetConnectDevice
    {
        event System.EventHandler<EventArgs> NetConnectedEvent;
        event System.EventHandler<EventArgs> NetDisconnectedEvent;
        event System.EventHandler<EventArgs> NetConnectionDroppedEvent;
        event System.EventHandler<EventArgs> NetPingResponseEvent;
        event System.EventHandler<System.Net.DownloadDataCompletedEventArgs> NetRecievedDataEvent;

        /// <summary>
        /// The ip address for this device
        /// </summary>
        IPAddress IPAddress { get; }

        /// <summary>
        /// The configured Listening/Recieving port of this device
        /// </summary>
        int ListeningPort { get; }

        /// <summary>
        /// The configured Communicating/Sending port of this device
        /// </summary>
        int CommunicatingPort { get; }
        
        /// <summary>
        /// If this is a connection based device true, otherwise it is packet base, false
        /// </summary>
        bool CanConnect { get; }
        
        /// <summary>
        /// If true the device supports ping
        /// </summary>
        bool CanPing { get; }
        
        /// <summary>
        /// true - connected, false - disconnected
        /// </summary>
        bool IsConnected { get; }
        /// <summary>
        /// When false the upkeep interval and failure limit may be ignored by the implementation.
        /// </summary>
        bool UsesPingUpkeep {  get; }
        System.TimeSpan MinimumPingUpkeepInterval { get; }
        System.TimeSpan MaximumPingUpkeepInterval { get; }
        /// <summary>
        /// Expected to lie between MinimumPingUpkeepInterval and MaximumPingUpkeepInterval.
        /// </summary>
        System.TimeSpan PingUpkeepInterval { get; set; }
        int MaximumFailedUpkeepPings { get; set; }

        void NetConnect();
        void NetDisconnect();
        /// <summary>
        /// True when the device answered the ping.
        /// </summary>
        bool NetPing();
    }
}
