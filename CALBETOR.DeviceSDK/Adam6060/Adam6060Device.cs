/*
 * Wraps an Adam6000 communication object so it can be used through the SDK's connect, config,
 * digital-input and relay interfaces, and most members simply forward to that object. Connect and
 * disconnect forward first and then raise the matching event. Ping turns any exception into a
 * false result. Relay reads map the wrapped object's boolean onto RelayStatus, and toggle is built
 * from one read followed by one write. Digital input change notifications from the wrapped object
 * are raised again with this wrapper as the sender.
 */
using System;
using System.Net;
using CALBETOR.DeviceSDK.Connect;
using CALBETOR.DeviceSDK.Config;
using CALBETOR.DeviceSDK.Input;
using CALBETOR.DeviceSDK.Output;
using CALBETOR.DeviceCommunicationLibrary.Devices;
using CALBETOR.DeviceCommunicationLibrary.Adam;
using CALBETOR.UtilitiesLibrary.Extensions;


namespace CALBETOR.DeviceSDK.Adam6060
{
    #region Adam6060 Device Class

    /// <summary>
    /// This class provides a specified interface to the
    /// Adam6060 device. This is a relay device.
    /// </summary>
    class Adam6060Device : IAdam6060Device
    {
        /// <summary>
        /// Set once by the constructor and read by nearly every member, so all of them depend on it
        /// being non-null.
        /// </summary>
        private CALBETOR.DeviceCommunicationLibrary.Adam.Adam6000 m_Adam6000;

        public event System.EventHandler<System.EventArgs> NetConnectedEvent;
        public event System.EventHandler<System.EventArgs> NetDisconnectedEvent;
        public event System.EventHandler<System.EventArgs> NetConnectionDroppedEvent;
        public event System.EventHandler<System.EventArgs> NetPingResponseEvent;
        public event System.EventHandler<System.Net.DownloadDataCompletedEventArgs> NetRecievedDataEvent;
        public event System.EventHandler<DigitalChangedEventArgs> DigitalInputChangedEvent;
        public event System.EventHandler<RelayStatusChangedEventArgs> RelayStatusChanged;

        public string Name
        {
            get { return m_Adam6000.Name; }
        }

        public string Description
        {
            get { return m_Adam6000.Description; }
        }

        public int OperationTimeout_ms { get; set; }

        /// <summary>
        /// Reports no change in progress regardless of any other calls made on this object.
        /// </summary>
        public bool IsConfigChangeInProcess
        {
            get { return false; }
        }

        public bool CanConnect { get; set; }

        public bool CanPing { get; set; }

        public bool IsConnected
        {
            get { return m_Adam6000.IsConnected; }
        }

        public System.TimeSpan MinimumPingUpkeepInterval
        {
            // TimeSpan(days, hours, minutes, seconds, milliseconds), so this is 500 ms.
            get { return new TimeSpan(0, 0, 0, 0, 500); }
        }

        public System.TimeSpan MaximumPingUpkeepInterval
        {
            // Same argument order: 0 days, 0 hours, 14 minutes, 30 seconds, which is 870 seconds
            // in all.
            get { return new TimeSpan(0, 0, 14, 30, 0); }
        }
        
        /// <summary>
        /// Reported as false, so within this class PingUpkeepInterval and MaximumFailedUpkeepPings
        /// are only stored and never read.
        /// </summary>
        public bool UsesPingUpkeep
        {
            get { return false; }
        }

        public System.TimeSpan PingUpkeepInterval
        {
            get;
            set;
        }

        public int MaximumFailedUpkeepPings { get; set; }

        public System.Net.IPAddress IPAddress
        {
            get { return this.m_Adam6000.IPAddress; }
        }

        public int ListeningPort
        {
            // Returns 0, and the matching change and read methods for this port throw
            // InvalidOperationException.
            get { return 0; }
        }

        public int CommunicatingPort
        {
            get { return 0; }
        }
        public bool SupportsTCP
        {
            get;
            set;
        }

        public bool SupportsUDP
        {
            get;
            set;
        }

        public int NumberOfDigitalInputs
        {
            get { return m_Adam6000.NumberOfDigitalInputs; }
        }

        /// <summary>
        /// True - ReadDigitalInput(int inputIndex) is supported
        /// </summary>
        public bool CanReadDigitalInputs { get; set; }

        public int NumberOfRelays
        {
            get { return m_Adam6000.NumberOfRelays; }
        }

        /// <summary>
        /// True - CheckRelay(int relayIndex) is supported
        /// </summary>
        public bool CanCheckRelay { get; set; }

        /// <summary>
        /// True - OpenRelay(int relayIndex) is supported
        /// </summary>
        public bool CanOpenRelay { get; set; }

        /// <summary>
        /// True - CloseRelay(int relayIndex) is supported
        /// </summary>
        public bool CanCloseRelay { get; set; }

        /// <summary>
        /// True - ToggleRelay(int relayIndex) is supported
        /// </summary>
        public bool CanToggleRelay
        {
            // Derived from the two flags rather than stored, because toggle calls both OpenRelay
            // and CloseRelay. For example, if CanOpenRelay is false, this is false even when
            // CanCloseRelay is true.
            get { return CanOpenRelay && CanCloseRelay; }
        }

        /// <summary>
        /// Enables every capability flag and both transports, then subscribes to the wrapped
        /// object's input event. A null adam therefore fails with NullReferenceException at the
        /// subscription.
        /// </summary>
        public Adam6060Device(CALBETOR.DeviceCommunicationLibrary.Adam.Adam6000 adam)
        {
            this.m_Adam6000 = adam;

            CanCheckRelay = true;
            CanCloseRelay = true;
            CanConnect = true;
            CanOpenRelay = true;
            CanPing = true;
            CanReadDigitalInputs = true;

            SupportsTCP = true;
            SupportsUDP = true;

            // Without this subscription, DigitalInputChangedEvent on the wrapper would never carry
            // input changes from the device.
            this.m_Adam6000.DigitalInputChangedEvent += new EventHandler<AdamDigitalIOChangedEventArgs>(OnAdam6000DigitalInputChangedEvent);
        }

        public void NetConnect()
        {
            // The event below is raised only after Connect returns; if Connect throws, no event is
            // raised.
            this.m_Adam6000.Connect();
            if (this.NetConnectedEvent != null)
            {
                this.NetConnectedEvent(this, System.EventArgs.Empty);
            }
        }

        public void NetDisconnect()
        {
            // Disconnect runs before the event, so handlers see the state after the disconnect.
            this.m_Adam6000.Disconnect();
            if (this.NetDisconnectedEvent != null)
            {
                this.NetDisconnectedEvent(this, System.EventArgs.Empty);
            }
        }

        public bool NetPing()
        {
            // The event call is inside the try block, so an exception thrown by a handler also
            // makes this return false.
            try
            {
                this.m_Adam6000.Ping();
                // Reached only when Ping returned without throwing.
                this.NetPingResponseEvent.SafeInvoke(this, System.EventArgs.Empty);
                return true;
            }
            catch
            {
                // Every failure collapses to false, and the exception is discarded.
                return false;
            }
        }

        /// <summary>
        /// StartChangeConfig() This method will start a configuration change.
        /// All get and set calls attempted after this operation should be considered temporary.
        /// Values will not be applied to the device and will not persist on the device.
        /// Subsequent get calls will return temporary values.
        /// This operation must be completed by calling EndChangeConfig().
        /// Only after EndChangeConfig() returns are configuration changes
        /// committed to the device permanently.
        /// </summary>
        public void StartChangeConfig()
        {
            throw new System.NotImplementedException("BeginChangeConfig() not implemented yet");
        }

        public void EndChangeConfig()
        {
            throw new System.NotImplementedException("EndChangeConfig() not implemented yet");
        }

        public void CancelChangeConfig()
        {
        }

        public void ChangeIPAddress(System.Net.IPAddress ipAddress)
        {
            throw new System.NotImplementedException("ChangeIPAddress() not implemented yet");
        }

        public void ChangeListeningPort(int port)
        {
            throw new System.InvalidOperationException("ERROR - This device doesn't support a ListeningPort");
        }

        public void ChangeRecievingPort(int port)
        {
            throw new System.InvalidOperationException("ERROR - This device doesn't support a CommunicatingPort");
        }

        public void ReadIPAddress()
        {
        }

        public void ReadListeningPort()
        {
            throw new System.InvalidOperationException("ERROR - This device doesn't support a ListeningPort");
        }

        public void ReadCommunicationPort()
        {
            throw new System.InvalidOperationException("ERROR - This device doesn't support a CommunicatingPort");
        }

        public bool ReadDigitalInput(int inputIndex)
        {
            // Fetches input status from the device on every call before the single indexed input
            // is read, so each read costs a device round trip.
            m_Adam6000.RetrieveDigitalInputStatus();
            return m_Adam6000.DigitalInputStatus(inputIndex);
        }

        public RelayStatus CheckRelay(int relayIndex)
        {
            // The wrapped result false maps to Open and true maps to Close.
            if (m_Adam6000.CheckRelay(relayIndex) == false)
                return RelayStatus.Open;
            else
                return RelayStatus.Close;
        }

        public void CloseRelay(int relayIndex)
        {
            m_Adam6000.CloseRelay(relayIndex);
        }

        public void OpenRelay(int relayIndex)
        {
            m_Adam6000.OpenRelay(relayIndex);
        }

        public void ToggleRelay(int relayIndex)
        {
            // The read and the write are two separate device calls, so a change between them is
            // not seen. For example, if the relay reads Close, OpenRelay is sent even if it opened
            // in the meantime.
            if (this.CheckRelay(relayIndex) == RelayStatus.Close)
            {
                this.OpenRelay(relayIndex);
            }
            else
            {
                this.CloseRelay(relayIndex);
            }
        }

        public override string ToString()
        {
            // The result is "adam:" followed by the address text, and it depends on IPAddress
            // being non-null.
            return ("adam:" + this.IPAddress.ToString());
        }

        /// <summary>
        /// Converts the library's event arguments into the SDK's DigitalChangedEventArgs, copying
        /// the channel and value, and sends it with this wrapper as the sender.
        /// </summary>
        private void OnAdam6000DigitalInputChangedEvent(object sender, AdamDigitalIOChangedEventArgs e)
        {
            if (DigitalInputChangedEvent != null)
            {
                DigitalInputChangedEvent(this, new DigitalChangedEventArgs(e.Channel, e.Value));
            }
        }
    }
    #endregion
}
