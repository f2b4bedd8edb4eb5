/*
 * Description:     One simulated Alarm Processing Unit.  The simulator creates an APU Message Dispatcher for the unit's address and port,
 *                  answers the XPort queries, pings and configuration requests the dispatcher raises, and sends the ICD-100 reports
 *                  of the unit: a platform status report at every XML report interval (the dispatcher tells no one when a link comes up,
 *                  and a client waits for this report), and detection, status and tamper reports when the unit's state is changed.
 */

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;
using CALBETOR.DeviceCommunicationLibrary.Virtual_Devices;
using CALBETOR.DeviceCommunicationLibrary.XPort;
using CALBETOR.Simulators.Shared;
using Timer = System.Timers.Timer;

namespace CALBETOR.Simulators
{
    /// <summary>
    /// Runs one simulated unit described by a Simulator: 3xx units report their Channels, 5xx units
    /// report their Hyperzones with their Zones. Device names are "unit.channel" and
    /// "unit.hyperzone.zone", so a client can cut them back to the first level below the unit.
    /// </summary>
    public class APUSimulator
    {
        #region Private Members

        private readonly Simulator m_Simulator;
        private APUMessageDispatcher m_Dispatcher;
        private readonly Timer m_ReportTimer;
        /// <summary>
        /// One configuration report per channel, hyperzone and zone, keyed by its device name.
        /// Locked while a request changes it.
        /// </summary>
        private readonly Dictionary<string, XElement> m_Configurations;
        private int m_AlarmNumber;

        #endregion

        #region Properties

        /// <summary>
        /// The unit's current state; IsRunning, Alarm, Fault and Tamper follow the unit.
        /// </summary>
        public Simulator Simulator { get { return m_Simulator; } }
        public bool IsRunning { get { return m_Simulator.IsRunning; } }

        private bool Is300Series { get { return m_Simulator.Series == APUSeries.Apu3xxSeries; } }
        private Channel[] Channels { get { return m_Simulator.Channels ?? new Channel[0]; } }
        private Hyperzone[] Hyperzones { get { return m_Simulator.Hyperzones ?? new Hyperzone[0]; } }

        #endregion

        #region Constructor

        public APUSimulator(Simulator simulator)
        {
            m_Simulator = simulator;
            m_Simulator.IsRunning = false;
            m_AlarmNumber = 0;

            m_Configurations = new Dictionary<string, XElement>();
            foreach (Channel channel in Channels)
                AddConfiguration(ChannelName(channel), APUConstants.FD3XX_CHANNEL);
            foreach (Hyperzone hyperzone in Hyperzones)
            {
                AddConfiguration(HyperzoneName(hyperzone), APUConstants.FD5XX_HYPERZONE);
                foreach (Channel zone in hyperzone.Zones ?? new Channel[0])
                    AddConfiguration(ZoneName(hyperzone, zone), APUConstants.FD5XX_ZONE);
            }

            // The XML report interval is given in deciseconds.
            m_ReportTimer = new Timer(100 * (int)ICDMessages.CONFIG_XML_REPORT_INTERVAL.Attribute(ICDMessages.ATTRIBUTE_CURRENT_VALUE));
            m_ReportTimer.Elapsed += (o, e) => { SendPlatformStatusReport(); };
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Starts a new dispatcher for the unit unless it runs; throws when its address or ports
        /// cannot be bound, for example by a second unit on the same address (the XPort UDP port is
        /// fixed).
        /// </summary>
        public void Start()
        {
            if (IsRunning)
                return;

            IPAddress remoteIP = String.IsNullOrEmpty(m_Simulator.RemoteIP) ? null : IPAddress.Parse(m_Simulator.RemoteIP);
            m_Dispatcher = new APUMessageDispatcher(IPAddress.Parse(m_Simulator.IPAddress), m_Simulator.Port, remoteIP, m_Simulator.RemotePort, m_Simulator.ActiveConnect);
            m_Dispatcher.QueryFirmwareMessageReceivedEvent += OnQueryFirmwareMessageReceivedEvent;
            m_Dispatcher.QueryStandardConfigurationMessageReceivedEvent += OnQueryStandardConfigurationMessageReceivedEvent;
            m_Dispatcher.PingRequestMessageReceivedEvent += OnPingRequestMessageReceivedEvent;
            m_Dispatcher.ConfigurationReqestRecievedEvent += OnConfigurationRequestReceivedEvent;

            try
            {
                m_Dispatcher.Start();
            }
            catch (Exception)
            {
                // Releases whatever was bound before the failure.
                m_Dispatcher.Stop();
                throw;
            }

            m_Simulator.IsRunning = true;
            m_ReportTimer.Start();
        }

        public void Stop()
        {
            // The dispatcher's UDP server counts its starts, so it is stopped only after a start.
            if (!IsRunning)
                return;

            m_ReportTimer.Stop();
            m_Simulator.IsRunning = false;
            m_Dispatcher.Stop();
        }

        /// <summary>
        /// Takes the Alarm and Fault of each channel and zone (matched by position) and the Tamper of
        /// a changed Simulator, sending a detection report for each alarm turned on, a status report
        /// for each fault turned on or off, and a tamper report when tamper changes.
        /// </summary>
        public void Update(Simulator changed)
        {
            Channel[] changedChannels = changed.Channels ?? new Channel[0];
            for (int i = 0; i < Math.Min(Channels.Length, changedChannels.Length); i++)
                UpdateChannel(Channels[i], changedChannels[i], ChannelName(Channels[i]), APUConstants.FD3XX_CHANNEL);

            Hyperzone[] changedHyperzones = changed.Hyperzones ?? new Hyperzone[0];
            for (int i = 0; i < Math.Min(Hyperzones.Length, changedHyperzones.Length); i++)
            {
                Channel[] zones = Hyperzones[i].Zones ?? new Channel[0];
                Channel[] changedZones = changedHyperzones[i].Zones ?? new Channel[0];
                for (int j = 0; j < Math.Min(zones.Length, changedZones.Length); j++)
                    UpdateChannel(zones[j], changedZones[j], ZoneName(Hyperzones[i], zones[j]), APUConstants.FD5XX_ZONE);
            }

            if (changed.Tamper != m_Simulator.Tamper)
            {
                m_Simulator.Tamper = changed.Tamper;
                m_Simulator.UseInstantaneousTamper = changed.UseInstantaneousTamper;
                SendTamperReport();
            }
        }

        #endregion

        #region Private Methods

        private string ChannelName(Channel channel) { return m_Simulator.Name + "." + channel.Name; }
        private string HyperzoneName(Hyperzone hyperzone) { return m_Simulator.Name + "." + hyperzone.Name; }
        private string ZoneName(Hyperzone hyperzone, Channel zone) { return HyperzoneName(hyperzone) + "." + zone.Name; }

        private static string Now()
        {
            return DateTime.UtcNow.ToString(APUConstants.APU_TIME_FORMAT, CultureInfo.InvariantCulture);
        }

        private void AddConfiguration(string name, string type)
        {
            m_Configurations[name] = ICDMessages.GetFullConfigurationReport(name, type, ICDMessages.GetGlobalConfigurationSettings(Is300Series), Is300Series);
        }

        private void UpdateChannel(Channel channel, Channel changed, string name, string type)
        {
            // Only an alarm turned on is reported; an intrusion is an instant event.
            if (changed.Alarm && !channel.Alarm)
                SendDetectionReport(name, type);
            channel.Alarm = changed.Alarm;

            if (changed.Fault != channel.Fault)
            {
                channel.Fault = changed.Fault;
                XElement report = GetStatusReport(name, type, channel);
                // A fault turned on carries its detection, as the tamper reports do.
                if (channel.Fault)
                    report.Add(new XElement(ICDMessages.NODE_DETECTION, new XElement(ICDMessages.NODE_DETECTION_EVENT, APUConstants.DETECTION_FAULT),
                        new XElement(ICDMessages.NODE_UPDATE_TIME, new XAttribute(ICDMessages.ATTRIBUTE_ZONE, APUConstants.APU_TIME_ZONE), Now())));
                Send(report);
            }
        }

        /// <summary>
        /// A faulted channel reports state Fault and communication Fail; any other is Secure and OK.
        /// </summary>
        private XElement GetStatusReport(string name, string type, Channel channel)
        {
            XElement report = ICDMessages.GetDeviceStatusReport(name, type);
            XElement status = report.Element(ICDMessages.NODE_STATUS);
            status.Element(ICDMessages.NODE_DEVICE_STATE).Value = channel.Fault ? APUConstants.DETECTION_FAULT : APUConstants.DETECTION_SECURE;
            status.Element(ICDMessages.NODE_COMMUNICATION_STATE).Value = channel.Fault ? APUConstants.STATE_FAIL : APUConstants.STATE_OK;
            status.Element(ICDMessages.NODE_UPDATE_TIME).Value = Now();
            return report;
        }

        private void SendDetectionReport(string name, string type)
        {
            XElement report = ICDMessages.GetDetectionReport(name, type);
            XElement detection = report.Element(ICDMessages.NODE_DETECTION_RECORD).Element(ICDMessages.NODE_DETECTION);
            detection.Element(ICDMessages.NODE_ID).Value = APUConstants.APU_ALARM_ID_PREFIX + (++m_AlarmNumber).ToString(APUConstants.APU_ALARM_ID_NUMBER_FORMAT);
            detection.Element(ICDMessages.NODE_DETECTION_EVENT).Value = APUConstants.DETECTION_INTRUSION;
            detection.Element(ICDMessages.NODE_UPDATE_TIME).Value = Now();
            Send(report);
        }

        /// <summary>
        /// The unit itself reports tamper: the instantaneous form has no sub-state, the other one is
        /// Open until the end report.
        /// </summary>
        private void SendTamperReport()
        {
            string type = Is300Series ? APUConstants.FD3XX_APU : APUConstants.FD5XX_APU;
            XElement report = !m_Simulator.Tamper ? ICDMessages.GetDeviceTamperEndReport(m_Simulator.Name, type)
                : m_Simulator.UseInstantaneousTamper ? ICDMessages.GetDeviceTamperOldStartReport(m_Simulator.Name, type)
                : ICDMessages.GetDeviceTamperStartReport(m_Simulator.Name, type);
            foreach (XElement updateTime in report.Descendants(ICDMessages.NODE_UPDATE_TIME))
                updateTime.Value = Now();
            Send(report);
        }

        /// <summary>
        /// 3xx: a status report per channel. 5xx: a platform report per hyperzone, with its status
        /// and a status report per zone.
        /// </summary>
        private void SendPlatformStatusReport()
        {
            List<XElement> reports = new List<XElement>();
            if (Is300Series)
            {
                foreach (Channel channel in Channels)
                    reports.Add(GetStatusReport(ChannelName(channel), APUConstants.FD3XX_CHANNEL, channel));
            }
            else
            {
                foreach (Hyperzone hyperzone in Hyperzones)
                {
                    XElement status = new XElement(ICDMessages.STATUS_BLOCK);
                    status.Element(ICDMessages.NODE_UPDATE_TIME).Value = Now();
                    List<XElement> zoneReports = new List<XElement>() { status };
                    foreach (Channel zone in hyperzone.Zones ?? new Channel[0])
                        zoneReports.Add(GetStatusReport(ZoneName(hyperzone, zone), APUConstants.FD5XX_ZONE, zone));
                    reports.Add(ICDMessages.GetPlatformStatusReport(HyperzoneName(hyperzone), APUConstants.FD5XX_HYPERZONE, zoneReports.ToArray()));
                }
            }
            Send(ICDMessages.GetPlatformStatusReport(m_Simulator.Name, Is300Series ? APUConstants.FD3XX_APU : APUConstants.FD5XX_APU, reports.ToArray()));
        }

        private void Send(XElement report)
        {
            if (IsRunning)
                m_Dispatcher.SendViaTCP(Encoding.ASCII.GetBytes(ICDMessages.GetXElementStringWithDeclaration(report)));
        }

        /// <summary>
        /// Applies the CurrentValue of each ConfigurationSetting and the Selected of each
        /// ConfigurationOption named in the request; an option selected deselects the others of its
        /// block.
        /// </summary>
        private void ApplyConfiguration(XElement configuration, XElement request)
        {
            foreach (XElement setting in request.Descendants(ICDMessages.NODE_CONFIGURATION_SETTING).Where(s => s.Attribute(ICDMessages.ATTRIBUTE_CURRENT_VALUE) != null))
                foreach (XElement current in configuration.Elements(ICDMessages.NODE_CONFIGURATION_SETTING).Where(s => s.Attribute(ICDMessages.ATTRIBUTE_NAME).Value == setting.Attribute(ICDMessages.ATTRIBUTE_NAME).Value))
                    current.Attribute(ICDMessages.ATTRIBUTE_CURRENT_VALUE).Value = setting.Attribute(ICDMessages.ATTRIBUTE_CURRENT_VALUE).Value;

            foreach (XElement block in request.Descendants(ICDMessages.NODE_CONFIGURATION_OPTION_BLOCK))
                foreach (XElement currentBlock in configuration.Elements(ICDMessages.NODE_CONFIGURATION_OPTION_BLOCK).Where(b => b.Attribute(ICDMessages.ATTRIBUTE_NAME).Value == block.Attribute(ICDMessages.ATTRIBUTE_NAME).Value))
                    foreach (XElement option in block.Elements(ICDMessages.NODE_CONFIGURATION_OPTION).Where(o => o.Attribute(ICDMessages.ATTRIBUTE_SELECTED) != null))
                        foreach (XElement currentOption in currentBlock.Elements(ICDMessages.NODE_CONFIGURATION_OPTION))
                        {
                            bool selected = (bool)option.Attribute(ICDMessages.ATTRIBUTE_SELECTED);
                            if (currentOption.Attribute(ICDMessages.ATTRIBUTE_OPTION).Value == option.Attribute(ICDMessages.ATTRIBUTE_OPTION).Value)
                                currentOption.SetAttributeValue(ICDMessages.ATTRIBUTE_SELECTED, selected);
                            else if (selected)
                                currentOption.SetAttributeValue(ICDMessages.ATTRIBUTE_SELECTED, false);
                        }
        }

        #endregion

        #region Callbacks

        /// <summary>
        /// F6 is answered with F7 carrying a MAC made from the unit's address.
        /// </summary>
        void OnQueryFirmwareMessageReceivedEvent(object sender, XPortCommandReceivedEventArgs e)
        {
            FirmwareVersionResponse response = new FirmwareVersionResponse();
            byte[] data = response.GetBytes();
            byte[] address = m_Dispatcher.IPAddress.GetAddressBytes();
            data[data.Length - 6] = 0x02;
            Buffer.BlockCopy(address, 0, data, data.Length - address.Length, address.Length);
            response.BuildFromBytes(data);
            m_Dispatcher.SendViaUDP(response.GetBytes(), e.SenderIP, e.RemotePort);
        }

        /// <summary>
        /// F8 is answered with F9 carrying the unit's address, TCP port, remote address and port and
        /// its connect mode.
        /// </summary>
        void OnQueryStandardConfigurationMessageReceivedEvent(object sender, XPortCommandReceivedEventArgs e)
        {
            StandardConfigurationResponse response = new StandardConfigurationResponse()
            {
                XPortIP = m_Dispatcher.IPAddress,
                LocalTCPPort_CH1 = m_Dispatcher.Port,
                RemoteTCPPort_CH1 = m_Dispatcher.RemotePort,
                ConnectConfiguration_CH1 = (byte)(m_Dispatcher.ActiveConnect ? ActiveConnect.AutoConnect : ActiveConnect.None)
            };
            if (m_Dispatcher.RemoteIPAddress != null)
                response.RemoteHostIP_CH1 = m_Dispatcher.RemoteIPAddress;
            m_Dispatcher.SendViaUDP(response.GetBytes(), e.SenderIP, e.RemotePort);
        }

        /// <summary>
        /// A ping naming this unit is answered OK; a ping naming another device is answered Failed
        /// with this unit's name, which is how a client finds out what the unit is called.
        /// </summary>
        void OnPingRequestMessageReceivedEvent(object sender, XMLRecievedEventArgs e)
        {
            string name = e.XmlElement.Element(ICDMessages.NODE_DEVICE_IDENTIFICATION).Element(ICDMessages.NODE_DEVICE_NAME).Value;
            XElement response = ICDMessages.GetPingResponse(m_Simulator.Name);
            response.Attribute(ICDMessages.ATTRIBUTE_STATUS).Value = (name == m_Simulator.Name) ? ICDMessages.STATUS_OK : ICDMessages.STATUS_FAILED;
            Send(response);
        }

        /// <summary>
        /// A request for a known channel, hyperzone or zone applies its values and is answered with
        /// that device's configuration report; other names are ignored.
        /// </summary>
        void OnConfigurationRequestReceivedEvent(object sender, XMLRecievedEventArgs e)
        {
            string name = e.XmlElement.Element(ICDMessages.NODE_DEVICE_IDENTIFICATION).Element(ICDMessages.NODE_DEVICE_NAME).Value;
            XElement configuration;
            if (!m_Configurations.TryGetValue(name, out configuration))
                return;

            XElement report;
            lock (configuration)
            {
                ApplyConfiguration(configuration, e.XmlElement);
                report = new XElement(configuration);
            }
            Send(report);
        }

        #endregion
    }
}
