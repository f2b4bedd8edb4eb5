using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Threading;
using System.Net;
using CALBETOR.UtilitiesLibrary.Extensions;
using CALBETOR.DeviceSDK.Connect;
using CALBETOR.DeviceSDK.Input;
using CALBETOR.DeviceCommunicationLibrary.Virtual_Devices;
using CALBETOR.DeviceCommunicationLibrary.Devices;
using CALBETOR.DeviceCommunicationLibrary.XPort;
using CALBETOR.UtilitiesLibrary.Net;
using System.ComponentModel;
using System.Net.Sockets;

namespace CALBETOR.DeviceSDK.FiberDefenderDevice
{
    #region Device Interface Implementations
    /// <summary>
    /// Wraps one FiberDefenderAPU processor; each sensor channel is exposed as a ChannelDevice
    /// child and detection reports become AlarmEvent.
    /// </summary>
    internal class FiberDefenderAPUDevice : IFiberDefenderAPUDevice,
        INetConnectDevice, ICompositeDevice, IAlarmInputDevice
    {
        private FiberDefenderAPU m_FD34x;
        private List<IGeneralDevice> m_channels;
        /// <summary>
        /// Stays unset until channels are known, so NetConnect can block until the child list is
        /// filled.
        /// </summary>
        private ManualResetEventSlim m_FirstStatusUpdateReceived;
        /// <summary>
        /// Auto-reset so each ping response releases exactly one waiting NetPing.
        /// </summary>
        private AutoResetEvent m_PingResponseWait;
        public event EventHandler<DeviceCollectionChangedEventArgs> SubDevicesCollectionChangedEvent;

        #region INetConnectDevice
        /// <summary>
        /// Occurs when the device achieves a connection.
        /// </summary>
        public event EventHandler<EventArgs> NetConnectedEvent;

        /// <summary>
        /// Occurs when the device achieves a disconnect.
        /// </summary>
        public event EventHandler<EventArgs> NetDisconnectedEvent;

        /// <summary>
        /// Occurs when the device detects the connection has been forcibly dropped.
        /// </summary>
        public event EventHandler<EventArgs> NetConnectionDroppedEvent;

        /// <summary>
        /// Occurs when the device receives a ping response.
        /// </summary>
        public event EventHandler<EventArgs> NetPingResponseEvent;

        /// <summary>
        /// Occurs when the device receives data from another device.
        /// </summary>
        public event EventHandler<DownloadDataCompletedEventArgs> NetRecievedDataEvent;
        #endregion
        #region IAlarmInputDevice
        /// <summary>
        /// Occurs when an alarm condition is detected.
        /// </summary>
        public event EventHandler<AlarmEventArgs> AlarmEvent;
        #endregion
   
        /// <summary>
        /// Gets the name of the device
        /// </summary>
        /// <value>Device's name.</value>
        /// <remarks> Device name is always equal to the device's serial number as read from the hardware.</remarks>
        public string Name
        {
            get
            {
                return m_FD34x.Name;
            }
        }

        /// <summary>
        /// Gets the description of the device.
        /// </summary>
        /// <value>Device's description.</value>
        public string Description
        {
            get
            {
                return m_FD34x.Description;
            }
        }

        /// <summary>
        /// The time limit (in milliseconds) for operations involving the device
        /// </summary>
        public int OperationTimeout_ms
        {
            get;
            set;
        }

        public IList<IGeneralDevice> ChildDevices
        {


            // Read-only view over the live list; it will reflect channels added later by the first
            // status update.
            get { return m_channels.AsReadOnly(); }
        }

        public int NumberOfChildren
        {
            get { return m_channels.Count; }
        }

        #region INetConnectDevice
        /// <summary>
        /// Gets a value indicating whether this instance can connect.
        /// </summary>
        /// <value><c>true</c> if this instance can connect; otherwise, <c>false</c>.</value>
        public bool CanConnect
        {
            get;
            set;
        }

        /// <summary>
        /// Gets a value indicating whether this instance can ping.
        /// </summary>
        /// <value><c>true</c> if this instance can ping; otherwise, <c>false</c>.</value>
        public bool CanPing
        {
            get;
            set;
        }

        /// <summary>
        /// Gets a value indicating whether this instance is connected.
        /// </summary>
        /// <value><c>true</c> if this instance is connected; otherwise, <c>false</c>.</value>
        public bool IsConnected
        {
            get
            {
                return m_FD34x.IsConnected;
            }
        }

        /// <summary>
        /// Gets the device communication IP address.
        /// </summary>
        /// <value>The IP address the device can communicate through.</value>
        public IPAddress IPAddress
        {
            get
            {
                return this.m_FD34x.IPAddress;
            }
        }

        /// <summary>
        /// Explicit implementation that forwards to the public property so both paths return the
        /// same address.
        /// </summary>
        IPAddress INetConnectDevice.IPAddress
        {
            get
            {
                return this.IPAddress;
            }
        }

        /// <summary>
        /// Gets the device listening port.
        /// </summary>
        /// <value>The listening port the device can be reached on.</value>
        /// <remarks>For connected devices, this value is undefined.</remarks>
        public int ListeningPort
        {
            get
            {
                return m_FD34x.APUPort;
            }
        }

        /// <summary>
        /// Gets the device communication port.
        /// </summary>
        /// <value>The communicating port the device.</value>
        /// <remarks>When connected, the communication port will match the listening port</remarks>
        public int CommunicatingPort
        {
            get
            {
                return 0;
            }
        }

        /// <summary>
        /// Gets a value indicating if this device instance uses PingUpkeep operations.
        /// </summary>
        /// <value><c>true</c> if uses ping upkeep which monitors connection integrity; otherwise, <c>false</c>.</value>
        public bool UsesPingUpkeep
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// The minimum <see cref="ISupportsPingUpkeep.PingUpkeepInterval"/> value supported by this device (in milliseconds)
        /// </summary>
        /// <seealso cref="ISupportsPingUpkeep.MinimumPingUpkeepInterval_ms"/>
        public TimeSpan MinimumPingUpkeepInterval
        {
            get
            {
                return new TimeSpan(0, 0, 0, 0, 500);
            }
        }

        /// <summary>
        /// The maximum <see cref="ISupportsPingUpkeep.PingUpkeepInterval"/> value supported by this device (in milliseconds)
        /// </summary>
        /// <seealso cref="ISupportsPingUpkeep.MaximumPingUpkeepInterval_ms"/>
        public TimeSpan MaximumPingUpkeepInterval
        {
            get
            {
                // 1 minute 50 seconds, that is 110000 milliseconds, the upper bound named in the
                // setter's message.
                return new TimeSpan(0, 0, 1, 50, 000);
            }
        }

        /// <summary>
        /// Gets the ping upkeep interval.  If the device doesn't support ping upkeep it should return -1.
        /// </summary>
        /// <value>The ping upkeep interval.</value>
        public TimeSpan PingUpkeepInterval
        {
            get
            {
                // The unit stores the interval as whole milliseconds.
                return new TimeSpan(0, 0, 0, 0, m_FD34x.PingInterval);
            }
            set
            {
                // Sub-millisecond parts are truncated before comparing, so 500.7 ms equals a
                // stored 500 and is a no-op.
                if ((int)value.TotalMilliseconds == m_FD34x.PingInterval)
                    return;
                else
                {
                    // Range check applies only when the value differs from the current one; bounds
                    // are inclusive, 500 to 110000 ms.
                    if (value < MinimumPingUpkeepInterval || value > MaximumPingUpkeepInterval)
                        throw new ArgumentOutOfRangeException("PingUpkeepInterval_ms", "PingUpkeepInterval_ms must be between 500 and 110000 milliseconds");
                    else
                    {
                        m_FD34x.PingInterval = (int)value.TotalMilliseconds;
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the maximum number of failed pings to get before the device terminates the connection.
        /// </summary>
        /// <value>The maximum number of failed pings.</value>
        public int MaximumFailedUpkeepPings
        {
            get
            {
                return m_FD34x.MaximumNumberOfFailedPings;
            }
            set
            {
                if (value == m_FD34x.MaximumNumberOfFailedPings)
                    return;
                else
                {
                    // Zero or negative counts are rejected; one failed ping is the smallest
                    // allowed limit.
                    if (value < 1)
                        throw new ArgumentOutOfRangeException("MaximumFailedUpkeepPings", "PingUpkeepInterval_ms must be greater than or equal to 1");
                    else
                    {
                        m_FD34x.MaximumNumberOfFailedPings = value;
                    }
                }
            }
        }
        #endregion

        #region Constructor
        public FiberDefenderAPUDevice(FiberDefenderAPU fd, int timeout_ms = DeviceCommunicationLibrary.CALBETORConstants.DefaultOperationTimeout_ms)
        {
            this.CanConnect = true;
            this.CanPing = true;
          this.OperationTimeout_ms = timeout_ms;

            this.m_FD34x = fd;

            // Created before the event subscriptions below, because a status update handler may
            // run as soon as it is attached.
            m_FirstStatusUpdateReceived = new ManualResetEventSlim(false);
            m_channels = new List<IGeneralDevice>();

            m_FD34x.UpdatedStatusEvent += OnFD34xStatusUpdatedEvent;
            m_FD34x.PingResponseEvent += OnFD34x_PingResponseEvent;
            m_FD34x.DetectionEvent += OnFD34xDetectionEvent;

            m_FD34x.ConnectionDroppedEvent += (sender, args) =>
            {
                // The lambda cannot be unsubscribed later, so the wrapper stays attached to the
                // unit for its lifetime.
                this.NetConnectionDroppedEvent.SafeInvoke(this, EventArgs.Empty);
            };

            m_PingResponseWait = new AutoResetEvent(false);
            
            // If the unit already knows its channels, children are built now and NetConnect will
            // not wait.
            if (m_FD34x.Channels.Count > 0)
            {
              m_FirstStatusUpdateReceived.Set();
              foreach (var item in m_FD34x.Channels.Values)
              {
                m_channels.Add(new DeviceSDK.FiberDefenderDevice.ChannelDevice(this, item));
              }
            }


        }
        #endregion

        public IGeneralDevice GetChild(Func<IGeneralDevice, bool> predicate)
        {
            // Throws InvalidOperationException when no channel matches, including before the first
            // status update.
            return m_channels.First(predicate);
        }


        #region IGeneralDevice overrides
        #region INetConnectDevice Overrides
        /// <summary>
        /// Connects the device.
        /// </summary>
        public void NetConnect()
        {
            // Waits up to 140000 ms, 2 minutes 20 seconds, for the first status update; on timeout
            // it disconnects and raises no connected event.
            m_FD34x.Connect();

            //Wait for the first status update from the unit before returning.
            if (m_FirstStatusUpdateReceived.Wait(DeviceCommunicationLibrary.CALBETORConstants.APUXMLConnectionTimeout_ms))
            {
                this.NetConnectedEvent.SafeInvoke<EventArgs>(this, EventArgs.Empty);

                // Device is null because the whole child list was populated at once rather than
                // one child changing.
                this.SubDevicesCollectionChangedEvent.SafeInvoke(this, new DeviceCollectionChangedEventArgs(this, null, DeviceCollectionChangedEventArgs.ChangeType.Added));
            }
            else
                m_FD34x.Disconnect();

        }

        /// <summary>
        /// Disconnects the device.
        /// </summary>
        public void NetDisconnect()
        {
            m_FD34x.Disconnect();

            this.NetDisconnectedEvent.SafeInvoke<EventArgs>(this, EventArgs.Empty);
        }

        /// <summary>
        /// Pings the device.
        /// </summary>
        /// <returns></returns>
        public bool NetPing()
        {
            // A response left from an earlier ping or the upkeep pings is cleared first, so only
            // an answer to this ping ends the wait of OperationTimeout_ms.
            m_PingResponseWait.Reset();
            m_FD34x.Ping();
            if (m_PingResponseWait.WaitOne(this.OperationTimeout_ms))
            {
                //device should host the ping response event
                this.NetPingResponseEvent.SafeInvoke<EventArgs>(this, EventArgs.Empty);
                return true;
            }
            else
                return false;
        }
        #endregion
        #region Object Overrides
        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            return this.Name + ":" + this.Description + ":" + IPAddress.ToString();
        }
        #endregion
        #endregion


        private void OnFD34xStatusUpdatedEvent(object sender, EventArgs e)
        {
            // Only the first update fills the channel list; later updates never add or remove
            // channels.
            if (!m_FirstStatusUpdateReceived.IsSet)
            {
                foreach (var item in m_FD34x.Channels.Values)
                {
                    this.m_channels.Add(new ChannelDevice(this, item));
                }

                m_FirstStatusUpdateReceived.Set();
            }
        }

        private void OnFD34x_PingResponseEvent(object sender, EventArgs e)
        {
            m_PingResponseWait.Set();
        }

        private void OnFD34xDetectionEvent(object sender, DetectionEventArgs e)
        {

            string channelName = null;
            bool isFaultOff = false;


            // Details of the form "-UNKNOWNCHANNEL:name" name the channel; an optional
            // "-FAULTOFF:" suffix is cut off and marks a fault as cleared.
            if (e.Details != null && e.Details.StartsWith("-UNKNOWNCHANNEL:"))
            {
                channelName = e.Details.Substring("-UNKNOWNCHANNEL:".Length);

                if (channelName.Contains("-FAULTOFF:"))
                {
                    isFaultOff = true;
                    // Everything from the first "-FAULTOFF:" onward is dropped, e.g.
                    // "A-FAULTOFF:x" gives channel "A".
                    channelName = channelName.Substring(0, channelName.IndexOf("-FAULTOFF:"));
                }
            }


            // Event names are matched case-sensitively; any other name is ignored.
            switch (e.Event)
            {
                case ("Fault"):
                    this.AlarmEvent.SafeInvoke(this, new AlarmEventArgs(this, CALBETOR.DeviceSDK.Input.AlarmType.Fault, isFaultOff ? AlarmStatus.AlarmOff : AlarmStatus.AlarmInstant, e.UpdateTime, channelName));
                    break;
                case ("Intrusion"):
                    this.AlarmEvent.SafeInvoke(this, new AlarmEventArgs(this, CALBETOR.DeviceSDK.Input.AlarmType.Alarm, AlarmStatus.AlarmInstant, e.UpdateTime, channelName));
                    break;
                case ("Secure"):
                    // "Secure" is reported as the end of a tamper condition.
                    this.AlarmEvent.SafeInvoke(this, new AlarmEventArgs(this, CALBETOR.DeviceSDK.Input.AlarmType.Tamper, AlarmStatus.AlarmOff, e.UpdateTime, channelName));
                    break;
                case ("Tamper"):
                    // With Details "On" two events fire, AlarmOn then AlarmInstant; otherwise only
                    // AlarmInstant.
                    if (e.Details == "On")
                        this.AlarmEvent.SafeInvoke(this, new AlarmEventArgs(this, CALBETOR.DeviceSDK.Input.AlarmType.Tamper, AlarmStatus.AlarmOn, e.UpdateTime, channelName));
                    this.AlarmEvent.SafeInvoke(this, new AlarmEventArgs(this, CALBETOR.DeviceSDK.Input.AlarmType.Tamper, AlarmStatus.AlarmInstant, e.UpdateTime, channelName));
                    break;
                default:
                    break;
            }
        }
    }
    #endregion


    public class FiberDefenderAPUDeviceFactory : Services.IDeviceFactory
    {
        /// <summary>
        /// One shared scanner for every instance, built by the static constructor on first use of
        /// this type.
        /// </summary>
        private static readonly __FiberDefenderAPUDeviceFactory s_ApuFactoryInstance;

        static FiberDefenderAPUDeviceFactory()
        {
            s_ApuFactoryInstance = new __FiberDefenderAPUDeviceFactory();
        }

        public string FactoryID { get { return s_ApuFactoryInstance.FactoryID; } }

        /// <summary>
        /// Scans for FiberDefenderAPUDevices.  ScanForDevices() will not find every APU on the network.  Use DeviceAt() to connect to specific APUs.
        /// </summary>
        /// <param name="timeout_ms"></param>      
        /// <returns></returns>
        [Obsolete("ScanForDevices() may not find every APU on the network.  Use DeviceAt() to connect to specific APUs.")]
        public System.Collections.Generic.IList<IGeneralDevice> ScanForDevices(int timeout_ms = 5000)
        {
            return s_ApuFactoryInstance.ScanForDevices(timeout_ms);
        }

        /// <summary>
        /// Scans for possible FIber Defender APUs.  Could return numerous false positives.
        /// </summary>
        /// <param name="timeout_ms"></param>
        /// <returns></returns>
        public List<IPAddress> ScanForPossibleAPUs(int timeout_ms = 5000)
        {
            return s_ApuFactoryInstance.ScanForPossibleAPUs(timeout_ms);
        }

        /// <summary>
        /// Connect to the APU device at the specified IP address on the default port.
        /// </summary>
        /// <returns>The device object if the device was found, or null if one could not be found.</returns>
        public IGeneralDevice DeviceAt(IPAddress ipAddress, int timeout_ms = 5000)
        {
            return s_ApuFactoryInstance.DeviceAt(ipAddress, timeout_ms);
        }

        /// <summary>
        /// Connect to the APU device at the IP address and specified port.
        /// </summary>
        /// <param name="ipAddress"></param>
        /// <param name="port"></param>
        /// <returns>The device object if the device was found, or null if one could not be found.</returns>
        public IGeneralDevice DeviceWithPortAt(IPAddress ipAddress, int port, int timeout_ms = 5000)
        {
            return s_ApuFactoryInstance.DeviceWithPortAt(ipAddress, port, timeout_ms);
        }
    }

    internal class __FiberDefenderAPUDeviceFactory : CALBETOR.DeviceSDK.Services.IDeviceFactory
    {
        XPortSupervisor m_Supervisor;
        AutoResetEvent m_SynchronousScanFinished;

        #region IDeviceFactory interface
        /// <summary>
        /// Gets the factory ID.
        /// </summary>
        /// <value>The factory ID.</value>
        public string FactoryID
        {
            get { return "fiberdefenderdevicefactory"; }
        }
        #endregion

        public __FiberDefenderAPUDeviceFactory()
        {
            this.m_SynchronousScanFinished = new AutoResetEvent(false);
            m_Supervisor = new XPortSupervisor();
            m_Supervisor.DeviceDB = new DeviceDatabase();
            m_Supervisor.DeviceFoundEvent += OnDeviceFoundEvent;

            m_Supervisor.Start();
        }

        /// <summary>
        /// Scans for FiberDefenderAPUDevices.  ScanForDevices() will not find every APU on the network.  Use DeviceAt() to connect to specific APUs.
        /// </summary>
        /// <param name="timeout_ms"></param>      
        /// <returns></returns>
        [Obsolete("ScanForDevices() may not find every APU on the network.  Use DeviceAt() to connect to specific APUs.")]
        public IList<IGeneralDevice> ScanForDevices(int timeout_ms = 5000)
        {
            m_Supervisor.ScanForDevices();

            try
            {
                // Half the budget is spent waiting for discovery, the other half on validating
                // each candidate below.
                this.m_SynchronousScanFinished.WaitOne(timeout_ms / 2);
            }
            catch (Exception)
            {

            }

            IList<IGeneralDevice> devices = new List<IGeneralDevice>();

            var xports = m_Supervisor.DeviceDB.GetAll();

            // Count is taken separately from the list, so entries found between the two calls may
            // be indexed past its end; such tasks fail silently.
            Task[] tasks = new Task[m_Supervisor.DeviceDB.Count()];

            for (int i = 0; i < tasks.Length; i++)
            {
                // The index is passed as state rather than captured, so each task sees its own
                // value of i.
                tasks[i] = Task.Factory.StartNew((idx) =>
                {
                    try
                    {
                        var currentxport = (XPortDevice)xports[(int)idx];
                        var apu = new FiberDefenderAPU(currentxport.UID, currentxport);
                        if (apu.CheckIfValidAPU(timeout_ms / 2) == true)
                        {
                            // Tasks add from the thread pool, so the shared list is locked.
                            lock (devices)
                                devices.Add(new FiberDefenderDevice.FiberDefenderAPUDevice(apu, DeviceCommunicationLibrary.CALBETORConstants.DefaultOperationTimeout_ms));
                        }
                    }
                    catch (Exception)
                    {
                        return;
                    }
                }, i);
            }

            try
            {
                Task.WaitAll(tasks);
            }
            catch (AggregateException)
            {

            }

            return devices;
        }

        /// <summary>
        /// Scans for possible FIber Defender APUs.  Could return numerous false positives.
        /// </summary>
        /// <param name="timeout_ms"></param>
        /// <returns></returns>
        public List<IPAddress> ScanForPossibleAPUs(int timeout_ms = 5000)
        {
            m_Supervisor.ScanForDevices();

            try
            {
                this.m_SynchronousScanFinished.WaitOne(timeout_ms);
                // Returns every discovered address with no APU check, hence the possible false
                // positives.
                return m_Supervisor.DeviceDB.GetAll().OfType<XPortDevice>().Select(x => x.IPAddress).ToList();
            }
            catch (Exception)
            {
                return new List<IPAddress>();
            }
        }

        /// <summary>
        /// Connect to the APU device at the specified IP address on the default port.
        /// </summary>
        /// <returns>The device object if the device was found, or null if one could not be found.</returns>
        public IGeneralDevice DeviceAt(IPAddress ipAddress, int timeout_ms = 5000)
        {
            // 10001 is used as the default APU port.
            return DeviceWithPortAt(ipAddress, 10001, timeout_ms);
        }

        /// <summary>
        /// Connect to the APU device at the IP address and specified port.
        /// </summary>
        /// <param name="ipAddress"></param>
        /// <param name="port"></param>
        /// <returns>The device object if the device was found, or null if one could not be found.</returns>
        public IGeneralDevice DeviceWithPortAt(IPAddress ipAddress, int port, int timeout_ms = 5000)
        {
            // Wildcard, broadcast and IPv6 addresses and non-positive ports return null without
            // any network traffic.
            if (ipAddress.Equals(IPAddress.Any)
                || ipAddress.Equals(IPAddress.Broadcast)
                || ipAddress.AddressFamily == AddressFamily.InterNetworkV6
                || port < 1)
            {
                return null;
            }

            string xportName = string.Format("{0}:{1}", ipAddress, port);

            var apu = new FiberDefenderAPU(new DeviceUID("ip", xportName), ipAddress, port);

            // Half of timeout_ms is given to the validity check.
            if (apu.CheckIfValidAPU(timeout_ms / 2) == false)
            {
                return null;
            }
            else
            {
                return new FiberDefenderDevice.FiberDefenderAPUDevice(apu, DeviceCommunicationLibrary.CALBETORConstants.DefaultOperationTimeout_ms);
            }
        }

        private void OnDeviceFoundEvent(object sender, DeviceFoundEventArgs e)
        {
            //do nothing, will check for APU in ScanForDevices
        }

        private void OnFinishedFindingDevicesEvent(object sender, EventArgs e)
        {

        }
    }
}
