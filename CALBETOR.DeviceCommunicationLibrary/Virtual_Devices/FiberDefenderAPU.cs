using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Timers;
using System.Xml.Linq;
using CALBETOR.DeviceCommunicationLibrary.Devices;
using CALBETOR.DeviceCommunicationLibrary.IDC100;
using CALBETOR.DeviceCommunicationLibrary.XPort;
using CALBETOR.UtilitiesLibrary;
using CALBETOR.UtilitiesLibrary.Net;
using Timer = System.Timers.Timer;
using CALBETOR.UtilitiesLibrary.Extensions;

namespace CALBETOR.DeviceCommunicationLibrary.Virtual_Devices
{
    /// <summary>
    /// Device that talks to one alarm unit over a TCP link, splitting the received byte stream into
    /// XML messages and routing each by its root element name to the matching channel or event.
    /// </summary>
    public class FiberDefenderAPU : Device
    {
        private const string xmlstart = "\r\n<?xml version=\"1.0\" encoding=\"UTF-8\"?>";

        private XPortDevice m_XPort;
        private TCPLink m_TCPLink;
        /// <summary>
        /// Holds received text that has not yet formed a complete XML message; it is locked while
        /// appended to and trimmed, since receive events may arrive on other threads.
        /// </summary>
        private readonly StringBuilder m_MessageBuffer;

        /// <summary>
        /// Keyed by the first-level channel name produced by GetFirstLevelChannel, so status,
        /// configuration and detection lookups must use that same form.
        /// </summary>
        private Dictionary<string, IAPUChannel> m_Channels;
        /// <summary>
        /// Set by the first platform status report; the first Connect waits on it to learn that the
        /// unit is answering.
        /// </summary>
        private ManualResetEventSlim m_ConnectionCheck;
        /// <summary>
        /// Set only when a ping response comes back with Status "Failed", which is how
        /// CheckIfValidAPU recognises the responding device.
        /// </summary>
        private ManualResetEventSlim m_ValidAPUCheck;
        private readonly Timer m_PingKeepup;
        private int m_pingInterval_ms;
        private bool m_IsFirstConnection;

        private bool m_ShouldKeepAttemptingToReconnect;
        private readonly object m_ShouldKeepAttemptingToReconnectLockObject = new object();

        private int m_MaximumNumberOfFailedPingsBeforeConnectionDropped;
        private int m_CurrentNumberOfFailedPings;
        private readonly object m_CurrentNumberOfFailedPingsLockObject = new object();
        /// <summary>
        /// Auto-reset, so each successful ping response releases exactly one waiter, either
        /// WaitForResponse or AttemptReconnection.
        /// </summary>
        private readonly AutoResetEvent m_PingResponseWait;
        /// <summary>
        /// When false, Ping() sends nothing and WaitForResponse counts no failures; only Ping(true)
        /// still sends.
        /// </summary>
        private bool m_PerformPings;

        public IPAddress IPAddress                                        { get { return m_XPort.IPAddress; } }
        public int APUPort                                              { get { return m_XPort.LocalPort; } }
        public Dictionary<string, IAPUChannel> Channels                   { get { return m_Channels; } }
        
        public int PingInterval
        {
            get { return m_pingInterval_ms; }
            set
            {
                m_pingInterval_ms = value;
                // Also updates the running timer, so a new interval takes effect without a
                // restart.
                m_PingKeepup.Interval = value;
            }
        }

        public int MaximumNumberOfFailedPings
        {
            get { return m_MaximumNumberOfFailedPingsBeforeConnectionDropped; }
            set
            {
                if (value != m_MaximumNumberOfFailedPingsBeforeConnectionDropped)
                {
                    if (value < 1)
                        throw new ArgumentOutOfRangeException("Value must be greater than or equal to 1");
                    m_MaximumNumberOfFailedPingsBeforeConnectionDropped = value;
                }
            }
        }

        private event EventHandler<XMLRecievedEventArgs> ReceivedXmlDataEvent;
        public event EventHandler<TCPLinkEventArgs>   ConnectingEvent;
        public event EventHandler<TCPLinkEventArgs>   DisconnectingEvent;
        public event EventHandler<TCPLinkEventArgs>   ConnectionDroppedEvent;
        public event EventHandler<EventArgs>          UpdatedStatusEvent;
        public event EventHandler<EventArgs>          PingResponseEvent;
        public event EventHandler<NetworkDataReceivedEventArgs>  ValidAPUEvent;
        public event EventHandler<DetectionEventArgs> DetectionEvent;
        
        public FiberDefenderAPU(DeviceUID uid, XPortDevice dev) : base(uid)
        {
            // The number passed here is a TCPLink setting whose meaning is not shown in this file.
            m_TCPLink       = new TCPLink(1536);
            m_TCPLink.DisconnectingEvent += OnTCPLinkDisconnectingEvent;
            m_TCPLink.ReceivedDataEvent  += OnReceivedDataEvent;

            // The XML event is raised on the receive thread after the buffer lock is released, so
            // handlers do not run while the message buffer is held.
            ReceivedXmlDataEvent         += OnReceivedXMLDataEvent;
            m_MessageBuffer               = new StringBuilder();            
            m_XPort                       = dev;
            m_ConnectionCheck             = new ManualResetEventSlim();
            m_ValidAPUCheck               = new ManualResetEventSlim();
            m_Channels                    = new Dictionary<string, IAPUChannel>(2);
            m_pingInterval_ms             = 10000;
            m_PingKeepup                  = new Timer(m_pingInterval_ms);
            // The timer raises Elapsed on a thread-pool thread, so MaintainAPUConnection can run
            // at the same time as receive handlers.
            m_PingKeepup.Elapsed         += (o, e) => { MaintainAPUConnection(); };
            m_IsFirstConnection           = true;
            m_ShouldKeepAttemptingToReconnect = false;
            m_PerformPings = false;

            // With the 10000 ms default interval and a 1 second wait per ping, three missed pings
            // drop the link after roughly 30 seconds.
            m_MaximumNumberOfFailedPingsBeforeConnectionDropped = 3;
            m_CurrentNumberOfFailedPings = 0;
            m_PingResponseWait = new AutoResetEvent(false);
        }

        /// <summary>
        /// Stands on an XPort at the given address whose TCP port is the unit's.
        /// </summary>
        public FiberDefenderAPU(DeviceUID uid, IPAddress ipAddress, int port)
            : this(uid, new XPortDevice(uid, new StandardConfigurationResponse() { XPortIP = ipAddress, LocalTCPPort_CH1 = port }))
        {
        }

        public override void Connect()
        {
            base.Connect();

            if (IPAddress == null)
            {
                throw new InvalidOperationException("APUDevice must have an IP address before attempting a connection");
            }

            // A device that has already failed reconnects through the ping-based path rather than
            // through a full connect.
            if (DeviceStatus == DeviceStatuses.CommunicationFailure)
            {
                AttemptReconnection();
                if (DeviceStatus == DeviceStatuses.Connected)
                {
                    ConnectingEvent.SafeInvoke(this, new TCPLinkEventArgs(m_TCPLink));
                }
            }
            else
            {
                try
                {
                    // Pings are enabled before connecting so that the ping sent after the
                    // handshake is not suppressed.
                    EnablePings();
                    m_TCPLink.Connect(IPAddress, APUPort);

                    // Only the first connection waits for a platform status report; later connects
                    // rely on the ping alone.
                    if (m_IsFirstConnection)
                    {
                        // Will throw exception if APU is not found.
                        if (!m_ConnectionCheck.Wait(CALBETORConstants.APUXMLConnectionTimeout_ms))
                        {
                            // If device doesn't respond, blow exception.
                            throw new InvalidOperationException("APU not responding to messages.");
                        }
                        m_IsFirstConnection = false;
                    }
                        
                    // The reply is not awaited here; the keep-alive timer counts any missed
                    // responses.
                    Ping();

                    DeviceStatus = DeviceStatuses.Connected;
                    m_PingKeepup.Interval = PingInterval;
                    m_PingKeepup.Start();

                    ConnectingEvent.SafeInvoke(this, new TCPLinkEventArgs(m_TCPLink));
                }
                catch (Exception)
                {
                    // Subscribers receive a null link to tell them the attempt failed.
                    ConnectingEvent.SafeInvoke(this, new TCPLinkEventArgs(null));

                    // Force a disconnect of all our child channels,
                    // after all - if we're not connected they're definitely
                    // not connected!
                    Disconnect();

                    // OK, push up the fact that I can't connect.
                    throw;
                }
            }
        }

        public override void Disconnect()
        {
            // Status is set before the link is closed so that OnTCPLinkDisconnectingEvent sees
            // Disconnected and reports a requested disconnect instead of a dropped connection.
            DeviceStatus = DeviceStatuses.Disconnected;

            // While this event is tied to TCPLink, TCPLink is not necessarily fully connected.
            // The Connecting event fires as soon as e.g. Connect(Address, port) on the TCPLink
            // gets called, which may not have actually connected (it's an asynchronous connection)
            // Therefore, check both for a null TCPLink and that it is connected.
            if (m_TCPLink != null && m_TCPLink.Connected)
            {
                m_TCPLink.Disconnect();
            }

            m_PingKeepup.Stop();
            DisconnectingEvent.SafeInvoke(this, new TCPLinkEventArgs(null));
        }

        public override void Ping()
        {
            Ping(false);
        }

        private void Ping(bool connectionPing)
        {
            // Reconnection passes true so that it can probe the unit while regular pings are
            // disabled.
            if (connectionPing || m_PerformPings)
            {
                m_TCPLink.Send(Encoding.ASCII.GetBytes(XMLHelper.PingMessage(Name)));
            }
        }

        public override void RetrieveStandardProperties()
        {
        }
        
        /// <summary>
        /// Returns true straight away once a "Failed" ping response has been seen; otherwise it
        /// opens a temporary connection, pings with an empty name and always disconnects, returning
        /// false on timeout or on any error.
        /// </summary>
        public bool CheckIfValidAPU(int timeout = 5000)
        {
            if (!m_ValidAPUCheck.IsSet)
            {
                try
                {
                    m_TCPLink.Connect(IPAddress, APUPort);
                    m_TCPLink.Send(Encoding.ASCII.GetBytes(XMLHelper.PingMessage("")));

                    return m_ValidAPUCheck.Wait(timeout) ? true : false;
                }
                catch (Exception)
                {
                    return false;
                }
                finally
                {
                    m_TCPLink.Disconnect();
                }
            }
            return true;
        }
        
        /// <summary>
        /// Reassembles messages from TCP chunks: the buffer must begin with the XML declaration,
        /// and a later "&lt;?" marks where the next message starts.
        /// </summary>
        private void OnReceivedDataEvent(object sender, NetworkDataReceivedEventArgs args)
        {
            XElement xElement = null;

            string strData = Encoding.ASCII.GetString(args.Data);

            if (strData == null)
            {
                return;
            }

            // Leading line breaks are dropped because each message starts with "\r\n" before its
            // declaration.
            strData = strData.TrimStart('\r', '\n');

            // With nothing new, a message still buffered from an earlier chunk is taken.
            if (strData == String.Empty && m_MessageBuffer.Length == 0)
            {
                return;
            }

            lock (m_MessageBuffer)
            {
                m_MessageBuffer.Append(strData);
                strData = m_MessageBuffer.ToString();

                // Too short to compare against the declaration yet, so it stays buffered.
                if (strData.Length < XMLHelper.XML_Declaration.Length)
                {
                    // This is not an XML message. Wait for more data.
                    return;
                }
                else if (strData.Substring(0, XMLHelper.XML_Declaration.Length) != XMLHelper.XML_Declaration)
                {
                    // This is a bad message. Throw it out.
                    m_MessageBuffer.Clear();
                    return;
                }

                // Are there two start sequences?
                int index = strData.IndexOf("<?", XMLHelper.XML_Declaration.Length);
                if (index != -1)
                {
                    // There are two start sequences.
                    // Get the first message and attempt to process it.
                    strData = strData.Substring(0, index);
                    // Only the first message is removed; the rest stays buffered and is taken
                    // once this one is handled.
                    m_MessageBuffer.Remove(0, strData.Length);

                    try
                    {
                        xElement = XElement.Parse(strData);
                    }
                    catch (Exception)
                    {
                        // A message that fails to parse is still removed, because the remove
                        // already ran.
                        return;
                    }

                }
                else
                {
                    // There are not two start sequences.
                    try
                    {
                        xElement = XElement.Parse(strData);
                    }
                    catch (Exception)
                    {
                        // A single message that fails to parse stays buffered on the assumption
                        // that it is incomplete, and later chunks are appended to it.
                        return;
                    }

                    m_MessageBuffer.Remove(0, strData.Length);
                }
            }

            if (xElement == null)
            {
                return;
            }

            ReceivedXmlDataEvent.SafeInvoke(this, new XMLRecievedEventArgs(xElement));

            // One chunk can hold more than one message: the next one in the buffer is taken now,
            // not when more data arrives.
            OnReceivedDataEvent(sender, new NetworkDataReceivedEventArgs(new byte[0], args.SenderIP, args.RemotePort, args.LocalPort, args.TimeReceived));
        }

        // This is only in place to circumvent the weirdness that occurs when an event from
        // the TCPLink is blocking its thread from releasing. We need to release the event as soon as
        // it happens, put its data into a usable structure, and parse that structure at a later time/thread.
        private void OnReceivedXMLDataEvent(object sender, XMLRecievedEventArgs e)
        {
            // Root element names not listed here are ignored without notice.
            switch (e.XmlElement.Name.ToString())
            {
                case "PlatformStatusReport":
                    UpdatePlatformStatus(e.XmlElement);
                    break;
                case "DeviceStatusReport":
                    UpdateDeviceStatus(e.XmlElement);
                    break;
                case "DeviceConfiguration":
                    UpdateConfiguration(e.XmlElement);
                    break;
                case "DeviceDetectionReport":
                    UpdateDeviceDetection(e.XmlElement);
                    break;
                case "CommandMessage":
                    CheckCommand(e.XmlElement);
                    break;
                default:
                    break;
            }
        }
        
        private void OnChannelRequestSettingsEvent(object sender, EventArgs e)
        {
            var channelName = Name;
            if (sender is IAPUChannel)
                channelName = (sender as IAPUChannel).Name;
            m_TCPLink.Send(Encoding.ASCII.GetBytes(XMLHelper.ConfigRequest(channelName)));
        }

        private void OnChannelChangeSettingsEvent(object sender, ChangeSettingsEventArgs e)
        {
            var channelName = Name;
            if (sender is IAPUChannel)
                channelName = (sender as IAPUChannel).Name;
            // The change request is sent exactly as built by the channel; the channel name is not
            // used in the message.
            m_TCPLink.Send(Encoding.ASCII.GetBytes(e.SettingsXML));
        }

        private void OnTCPLinkDisconnectingEvent(object sender, TCPLinkEventArgs e)
        {
            // Disconnected means the disconnect was requested, so only DisconnectingEvent is
            // raised; any other status except CommunicationFailure is treated as a drop, and the
            // CommunicationFailure check keeps the drop from being reported twice.
            if (DeviceStatus == DeviceStatuses.Disconnected)
            {
                DisconnectingEvent.SafeInvoke(this, e);
            }
            else if (DeviceStatus != DeviceStatuses.CommunicationFailure)
            {
                DeviceStatus = DeviceStatuses.CommunicationFailure;
                m_PingKeepup.Stop();
                ConnectionDroppedEvent.SafeInvoke(this, new TCPLinkEventArgs(null));
            }
        }

        /// <summary>
        /// Known channels update themselves; for unknown ones a DetectionEvent is raised with a
        /// null channel.
        /// </summary>
        private void UpdateDeviceStatus(XElement xElement)
        {
            var fullChannelName = GetFirstLevelChannel(xElement.Element("DeviceIdentification")
                                                               .Element("DeviceName").Value);

            if (!m_Channels.ContainsKey(fullChannelName))
            {
                if (xElement.Element("Status") == null)
                {
                    // It's OK, sometimes we're sent a status report with no status in it.
                    // We get the device identification that we need to correctly identify
                    // the sub-channel and keep us from thinking we're an unknown channel.
                    // But, we're not an unknown channel, we're just unneccessary.
                    return;
                }
                
                // This is allowed to be null.
                string detectionEvent = null;

                // A single part means the name has no dotted sub-channel, so the report is handled
                // as the unit's own state.
                string[] nameParts = fullChannelName.Split('.');

                var status = xElement.Element("Status");
                var update_time = status.Element("UpdateTime").Value;

                // Tight-couple to a second level structure as to not lose tiered Device Status.
                // Tight coupling in v.1.0.2+ of the current protocol (which currently is issued)
                // means that we're dropping any usable information about how the upper level
                // channel is switched (if it even has a switch at all!). In short, this is
                // a hack to make it so that I don't *always* get called on an unknown channel
                // event.
                string detection = null;
                if (nameParts.Length == 1)
                {
                    detectionEvent = status.Element("DeviceState").Value;

                    var detectionState = status.Element("DeviceSubState");
                    // Only whether DeviceSubState is present matters here, not its value.
                    detection = detectionState != null ? "On" : null;
                }
                else if (status.Element("DeviceState").Value == "Secure" &&
                           status.Element("CommunicationState").Value == "OK")
                {
                    // This should look like "-UNKNOWNCHANNEL:APU1.2.4-FAULTOFF:"
                    detection = "-UNKNOWNCHANNEL:" + fullChannelName + "-FAULTOFF:";
                    detectionEvent = "Fault";
                }

                DetectionEvent.SafeInvoke(this, new DetectionEventArgs(null, detectionEvent, update_time, detection));
            }
            else
            {
                m_Channels[fullChannelName].UpdateStatus(xElement);
            }
        }

        private void UpdateConfiguration(XElement xElement)
        {
            var fullChannelName = GetFirstLevelChannel(xElement.Element("DeviceIdentification")
                                               .Element("DeviceName").Value);
            if (!m_Channels.ContainsKey(fullChannelName))
            {
                return;
            }
            m_Channels[fullChannelName].UpdateConfig(xElement);
        }

        /// <summary>
        /// Updates the device given a device detection.
        /// </summary>
        /// <param name="xElement"></param>
        private void UpdateDeviceDetection(XElement xElement)
        {
            var e = xElement.Element("DeviceDetectionRecord");

            var fullChannelName = GetFirstLevelChannel(e.Element("DeviceIdentification")
                                               .Element("DeviceName").Value);

            // If our channel doesn't exist yet but the APU has an "Unknown Channel" Event
            // We'll just create an unknown channel and dispatch an event.
            if (!m_Channels.ContainsKey(fullChannelName))
            {
                var detectionDetailsElement = e.Element("Detection");
                if (detectionDetailsElement == null)
                {
                    // Invalidate the message
                    return;
                }

                // Both child elements are optional, and a missing one is passed on as null.
                string detectionState = detectionDetailsElement.Element("DetectionEvent") == null
                    ? null
                    : detectionDetailsElement.Element("DetectionEvent").Value;

                string updateTime = detectionDetailsElement.Element("UpdateTime") == null
                    ? null
                    : detectionDetailsElement.Element("UpdateTime").Value;

                DetectionEvent.SafeInvoke(this, new DetectionEventArgs(null, detectionState, updateTime, "-UNKNOWNCHANNEL:" + fullChannelName));
            }
            else
            {
                var channel = m_Channels[fullChannelName];

                // Ugh, special-cases. This is usually OK because multiple APU channels aren't going to 
                // go differently when attempting to raise a detection.
                // Do other APU channels deserve special treatment due to this limitation? Probably.
                // However, the below code is good for handling APU Dual Hypers (because they give the detection results
                // in a special way.)
                if (channel is APUHyperZone)
                {
                    (channel as APUHyperZone).UpdateDetection(xElement);
                }
                else
                {
                    var detection = e.Element("Detection");
                    channel.RaiseDetection(detection);
                }
            }
        }

        /// <summary>
        /// Handles two report layouts: nested PlatformStatusReport elements create APUHyperZone
        /// channels, and otherwise every DeviceStatusReport descendant creates an APUChannel;
        /// unknown names are added and known ones are updated.
        /// </summary>
        private void UpdatePlatformStatus(XElement xElement)
        {
            // Handle platform status;
            var platformId = xElement.Element("PlatformIdentification");

            // The unit's own name is set here first, because GetFirstLevelChannel relies on Name
            // being the prefix of the channel names.
            NameProperty.Value = platformId.Element("DeviceName").Value;
            DescriptionProperty.Value = platformId.Element("DeviceCategory").Value + ":" +
                platformId.Element("DeviceType").Value;

            // Handle channel statuses
            if (xElement.Element("PlatformStatusReport") != null)
            {
                // Only hit by APU. Begins with Platform.
                foreach (var element in xElement.Elements("PlatformStatusReport"))
                {
                    var newName = element.Element("PlatformIdentification").Element("DeviceName").Value;

                    var type = element.Element("PlatformIdentification").Element("DeviceType").Value;
                    if (m_Channels.ContainsKey(newName))
                    {
                        m_Channels[newName].UpdateStatus(element);
                    }
                    else
                    {
                        var channel = new APUHyperZone(this, element);
                        channel.RequestSettingsEvent += OnChannelRequestSettingsEvent;
                        channel.RequestChangeSettingsEvent += OnChannelChangeSettingsEvent;
                        m_Channels.Add(newName, channel);
                    }
                }
            }
            else
            {
                // Other version of the protocol. Have to pick out all DeviceStatusReport elements.
                System.Collections.Generic.IEnumerable<XElement> statusReports =
                    from el in xElement.Descendants() where el.Name == "DeviceStatusReport" select el;
                foreach (var element in statusReports)
                {
                    string newName = element.Element("DeviceIdentification").Element("DeviceName").Value;
                    string type = element.Element("DeviceIdentification").Element("DeviceType").Value;
                    string state = element.Element("Status").Element("DeviceState").Value;
                    string com = element.Element("Status").Element("CommunicationState").Value;
                    string time = element.Element("Status").Element("UpdateTime").Value;
                    if (m_Channels.ContainsKey(newName))
                    {
                        UpdateDeviceStatus(element);
                    }
                    else
                    {
                        // Only the exact text "OK" counts as communicating; DateTime.Parse throws
                        // on a malformed UpdateTime, and the exception propagates to the event
                        // raiser.
                        var channel = new APUChannel(this, newName, type, state, com == "OK" ? true : false, DateTime.Parse(time));
                        channel.RequestSettingsEvent += OnChannelRequestSettingsEvent;
                        channel.RequestChangeSettingsEvent += OnChannelChangeSettingsEvent;
                        m_Channels.Add(newName, channel);
                    }
                }
            }
            // This runs on every platform report, so "Show advanced parameters" is enabled again
            // each time.
            SendShowSettings();

            // Releases the first-connection wait in Connect.
            m_ConnectionCheck.Set();
            UpdatedStatusEvent.SafeInvoke(this, EventArgs.Empty);
        }

        private void CheckCommand(XElement xElement)
        {
            if (xElement != null && xElement.Name == "CommandMessage" &&
                xElement.Attribute("MessageType").Value == "Response")
            {
                // Check to see if this is Ping response 
                var cmd = xElement.Descendants().FirstOrDefault(x => x.Name == "SimpleCommand");

                if (cmd != null && cmd.Value == "Ping")
                {
                    // A "Failed" ping response marks the device as valid, and its reported name
                    // replaces Name.
                    if (xElement.Attribute("Status").Value == "Failed")
                    {
                        m_ValidAPUCheck.Set();
                        // Device is not an APU.  Update Name property to device response.
                        NameProperty.Value = xElement.Element("DeviceIdentification").Element("DeviceName").Value;
                        // Use e to pass IP_Address of device.  (Violation of ValidAPUEvent spec)  :)
                        ValidAPUEvent.SafeInvoke(this, new NetworkDataReceivedEventArgs(null, IPAddress, m_XPort.LocalPort, m_XPort.RemotePort, DateTime.Now));
                        // NameProperty.Value is a DeviceName like "Platform.zone1.line1.chan1.box3"
                    }
                    else
                    {
                        // Any other status counts as a live ping response.
                        m_PingResponseWait.Set();
                        PingResponseEvent.SafeInvoke(this, EventArgs.Empty);
                    }
                }
            }
        }

        private void SendShowSettings()
        {
            var properties = new Dictionary<string, Dictionary<string, string>>(1);
            properties.Add("Show advanced parameters", new Dictionary<string, string>(1));
            properties["Show advanced parameters"]["Enabled"] = "true";
            // Dictionary ordering is not guaranteed, so "first" means whichever entry enumerates
            // first; with no channels the unit's own name is used.
            var firstLevelChannelName = m_Channels.FirstOrDefault().Key ?? Name;
            var msg = XMLHelper.ChangeConfigRequest(firstLevelChannelName, null, properties);
            m_TCPLink.Send(Encoding.ASCII.GetBytes(msg));
        }

        /// <summary>
        /// Cuts a dotted name down to the unit name plus one level, for example with Name "APU1",
        /// "APU1.2.4" becomes "APU1.2"; a name with no dot after that point is returned unchanged.
        /// </summary>
        private string GetFirstLevelChannel(string channelName)
        {
            if (channelName == Name)
            {
                return channelName;
            }

            // The search starts just past Name and its separator; if channelName is shorter than
            // Name+1 this throws.
            var index = channelName.IndexOf('.', Name.Length + 1);

            if (index != -1)
            {
                channelName = channelName.Substring(0, index);
            }
            return channelName;
        }
        
        ///<summary>
        /// Keep connection option started with connect and called every ping interval for the duration of the APU connection.
        ///</summary>
        private void MaintainAPUConnection()
        {
            // This method is what will attempt to maintain the device's connection while 
            // it's still thought of as being connected. All other cases of connection maintenance
            // are excluded from this method (and our data flow.)
            if (DeviceStatus == DeviceStatuses.Connected)
            {
                try
                {
                    if (m_TCPLink.Connected)
                    {
                        Ping();
                        WaitForResponse();
                    }
                    else
                    {
                        DropConnection();
                    }
                }
                catch (InvalidOperationException)
                {
                    DropConnection();
                }
            }
        }

        private void WaitForResponse()
        {
            if (m_PerformPings)
            {
                int numberOfPings;
                // Waits only one second per ping, regardless of PingInterval.
                if (!m_PingResponseWait.WaitOne(1000))
                {
                    lock (m_CurrentNumberOfFailedPingsLockObject)
                    {
                        numberOfPings = ++m_CurrentNumberOfFailedPings;
                    }

                    // DropConnection resets the counter, so a restored connection starts afresh.
                    if (numberOfPings >= m_MaximumNumberOfFailedPingsBeforeConnectionDropped)
                    {
                        DropConnection();
                    }
                }
                else
                {
                    lock (m_CurrentNumberOfFailedPingsLockObject)
                    {
                        m_CurrentNumberOfFailedPings = 0;
                    }
                }
            }
        }

        private void DropConnection()
        {
            try
            {
                // The status is changed first so that the link's disconnect callback sees
                // CommunicationFailure and does not raise a second drop event.
                DeviceStatus = DeviceStatuses.CommunicationFailure;
                m_PingKeepup.Stop();
                lock (m_CurrentNumberOfFailedPingsLockObject)
                {
                    m_CurrentNumberOfFailedPings = 0;
                }
                if (m_TCPLink != null)
                {
                    m_TCPLink.Disconnect();
                }
            }
            catch (Exception)
            {

                //Do nothing.  
            }

            ConnectionDroppedEvent.SafeInvoke(this, new TCPLinkEventArgs(null));
        }

        public void AttemptReconnection()
        {
            // Pings are disabled so that keep-alive timer ticks do not consume the ping response
            // this method waits for.
            DisablePings();
            try
            {
                if (!m_TCPLink.Connected)
                {
                    m_TCPLink.Connect(IPAddress, APUPort);
                }
                Ping(true);

                // Waits up to 10 seconds for a reply; on timeout the status stays
                // CommunicationFailure.
                if (m_PingResponseWait.WaitOne(10000))
                {
                    if (m_TCPLink.Connected == true)
                    {
                        DeviceStatus = DeviceStatuses.Connected;
                        m_PingKeepup.Start();
                    }
                }
            }
            catch (InvalidOperationException)
            {
                Ping(true);

                if (m_PingResponseWait.WaitOne(10000))
                {
                    if (m_TCPLink.Connected)
                    {
                        DeviceStatus = DeviceStatuses.Connected;
                        m_PingKeepup.Start();
                    }
                }
                else
                {
                    // After a failed retry it pauses for one ping interval, which holds the
                    // calling thread.
                    Thread.Sleep(m_pingInterval_ms);
                }
            }

            // Pings are turned back on in every case, even if the reconnection failed.
            EnablePings();
        }

        private void DisablePings()
        {
            m_PerformPings = false;
        }

        private void EnablePings()
        {
            m_PerformPings = true;
        }

        internal bool SupportsSetting(string settingName)
        {
            // Should ultimately check versions here.
            return false;
        }
    }
}
