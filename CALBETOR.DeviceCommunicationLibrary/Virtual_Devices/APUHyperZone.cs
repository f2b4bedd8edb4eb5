/*
 * Represents a platform that has its own status and configuration plus a set of zone channels,
 * built from the DeviceStatusReport children it is constructed from. Incoming status, detection
 * and configuration XML is routed by DeviceName. Reports for the platform update it directly and
 * others go to the matching zone. An unknown name throws KeyNotFoundException, except in
 * UpdateDetection, which skips it. Zone events are subscribed at construction and re-raised by the
 * platform: state and detection events carry the platform as sender, while settings requests keep
 * the zone as sender. Configuration merged at platform level is also pushed into every zone, and
 * SetSetting rebuilds each zone's table from the new values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using CALBETOR.UtilitiesLibrary;
using CALBETOR.UtilitiesLibrary.Extensions;

using CALBETOR.DeviceCommunicationLibrary.IDC100;

namespace CALBETOR.DeviceCommunicationLibrary.Virtual_Devices
{
    public class APUHyperZone : IAPUChannel
    {
        /// <summary>
        /// Block names from the platform's own configuration, which SplitConfigurationDictionary
        /// uses to sort SetSetting input.
        /// </summary>
        HashSet<String> ConfigurationOptionBlocks;

        //Public Properties
        public String Name { get; private set; }
        public String Type { get; private set; }
        public String State { get { return m_State; } private set { m_State = value; } }
        public Boolean IsCommunicating { get { return m_Communicating; } private set { m_Communicating = value; } }
        public DateTime LastUpdate { get { return m_Time; } private set { m_Time = value; } }
        public Dictionary<String, String> this[String settingName] { get { lock (m_Configuration) { return m_Configuration[settingName]; } } }
        public Dictionary<String, Dictionary<String, String>> Configuration { get { lock (m_Configuration) { return m_Configuration; } } }
        /// <summary>
        /// Keyed by zone DeviceName and filled once, in the constructor.
        /// </summary>
        public Dictionary<String, IAPUChannel> Zones { get { return m_Zones; } }

        //Events
        public event EventHandler<StateChangedEventArgs> ChannelStateChangedEvent;
        public event EventHandler<DetectionEventArgs> DetectionEvent;
        public event EventHandler<EventArgs> ConfigurationChangedEvent;
        internal event EventHandler<EventArgs> RequestSettingsEvent;
        internal event EventHandler<ChangeSettingsEventArgs> RequestChangeSettingsEvent;

        //Private Properties
        private String m_Name, m_Type, m_State;
        private Boolean m_Communicating;
        private DateTime m_Time;
        private Dictionary<String, IAPUChannel> m_Zones;
        private Dictionary<String, Dictionary<String, String>> m_Configuration;
        private Object m_Parent;

        //Constructors
        public APUHyperZone(Object parent, XElement hzone)
        {
            m_Parent = parent;

            // Missing PlatformIdentification or Status elements throw NullReferenceException, and
            // an unparseable UpdateTime throws FormatException.
            Name = hzone.Element("PlatformIdentification").Element("DeviceName").Value;
            Type = hzone.Element("PlatformIdentification").Element("DeviceType").Value;
            State = hzone.Element("Status").Element("DeviceState").Value;
            // Here any value other than OK counts as not communicating. Later updates change the
            // flag only on OK or Fail.
            IsCommunicating = hzone.Element("Status").Element("CommunicationState").Value == "OK" ? true : false;
            LastUpdate = DateTime.Parse(hzone.Element("Status").Element("UpdateTime").Value);

            m_Configuration = new Dictionary<string, Dictionary<string, string>>(2);

            ConfigurationOptionBlocks = new HashSet<String>();

            m_Zones = new Dictionary<string, IAPUChannel>();
            // Only direct DeviceStatusReport children become zones, each an APUChannel with this
            // platform as parent. A repeated DeviceName throws ArgumentException from Add.
            foreach (XElement zoneRecord in hzone.Elements("DeviceStatusReport"))
            {
                var deviceRecordIdent   = zoneRecord.Element("DeviceIdentification");
                var deviceRecordStatus  = zoneRecord.Element("Status");
                var zone = new APUChannel(this, deviceRecordIdent.Element("DeviceName").Value, deviceRecordIdent.Element("DeviceType").Value, 
                    deviceRecordStatus.Element("DeviceState").Value, deviceRecordStatus.Element("CommunicationState").Value == "OK", 
                    DateTime.Parse(deviceRecordStatus.Element("UpdateTime").Value));

                m_Zones.Add(zone.Name, zone);
                // These subscriptions let zone events bubble up through the handlers at the end of
                // the class. ConfigurationChangedEvent from zones is not subscribed.
                zone.ChannelStateChangedEvent += new EventHandler<StateChangedEventArgs>(OnZoneChannelStateChangedEvent);
                zone.DetectionEvent += new EventHandler<DetectionEventArgs>(OnZoneDetectionEvent);
                zone.RequestChangeSettingsEvent += new EventHandler<ChangeSettingsEventArgs>(OnZoneRequestChangeSettingsEvent);
                zone.RequestSettingsEvent += new EventHandler<EventArgs>(OnZoneRequestSettingsEvent);
            }
        }

        //Public Methods
        public void UpdateSettings() { RequestSettingsEvent.SafeInvoke(this, EventArgs.Empty); }

        /// <summary>
        /// Dispatches on the root element name and ignores any other name.
        /// </summary>
        public void UpdateStatus(XElement xElement)
        {
            if (xElement.Name.LocalName == "PlatformStatusReport") { UpdatePSR(xElement); return; }
            if (xElement.Name.LocalName == "DeviceStatusReport") { UpdateDSR(xElement); return; }
        }

        private void UpdatePSR(XElement xElement)
        {
            var devId = xElement.Element("PlatformIdentification").Element("DeviceName").Value;
            // A report naming a zone is forwarded whole. A name matching neither the platform nor
            // a zone throws KeyNotFoundException.
            if (devId != Name) { m_Zones[devId].UpdateStatus(xElement); return; }

            var statusReport = xElement.Element("Status");

            // These set the backing fields of State, IsCommunicating and LastUpdate, and the state
            // event is raised for the platform before its zones report.
            m_State = statusReport.Element("DeviceState").Value;
            m_Time = DateTime.Parse(statusReport.Element("UpdateTime").Value);

            if (statusReport.Element("CommunicationState").Value == "Fail") { m_Communicating = false; } 
            else if (statusReport.Element("CommunicationState").Value == "OK") { m_Communicating = true; }

            ChannelStateChangedEvent.SafeInvoke(this, new StateChangedEventArgs(m_State, m_Communicating, m_Time));

            // Each zone's state event lands in OnZoneChannelStateChangedEvent, which overwrites
            // the platform's State, IsCommunicating and LastUpdate. For example, a platform at
            // Ready whose zones report Alarm then Idle fires three state events and ends with
            // State Idle.
            foreach (var device in xElement.Elements("DeviceStatusReport"))
            {
                devId = device.Element("DeviceIdentification").Element("DeviceName").Value;
                m_Zones[devId].UpdateStatus(device);
            }
        }

        /// <summary>
        /// Same flow as APUChannel.UpdateStatus, applied only when the report names the platform
        /// itself.
        /// </summary>
        private void UpdateDSR(XElement xElement)
        {
            var devId = xElement.Element("DeviceIdentification").Element("DeviceName").Value;
            if (devId != Name) { m_Zones[devId].UpdateStatus(xElement); return; }

            var statusReport = xElement.Element("Status");
            var detection = xElement.Element("Detection");

            var newState = statusReport.Element("DeviceState").Value;
            // As in UpdatePSR, the backing fields of the properties are written before the event.
            m_Time = DateTime.Parse(statusReport.Element("UpdateTime").Value);
            m_State = newState;

            if (statusReport.Element("CommunicationState").Value == "Fail") { m_Communicating = false; }
            else if (statusReport.Element("CommunicationState").Value == "OK") { m_Communicating = true; }

            ChannelStateChangedEvent.SafeInvoke(this, new StateChangedEventArgs(newState, m_Communicating, m_Time));

            if (detection != null) { RaiseDetection(detection); }
        }

        public void RaiseDetection(XElement detection)
        {
            if (detection == null) { return; }
            var id = detection.Element("ID") == null ? null : detection.Element("ID").Value;
            var detectionEvent = detection.Element("DetectionEvent") == null ? null : detection.Element("DetectionEvent").Value;
            var time = detection.Element("UpdateTime") == null ? null : detection.Element("UpdateTime").Value;
            var details = detection.Element("Details") == null ? null : detection.Element("Details").Value;
            DetectionEvent.SafeInvoke(this, new DetectionEventArgs(id, detectionEvent, time, details));
        }

        /// <summary>
        /// Reads DeviceDetectionRecord children in document order. A record for the platform fires
        /// its own event. A record for a zone fires through the zone and comes back via
        /// OnZoneDetectionEvent. Records with unknown names are dropped.
        /// </summary>
        internal void UpdateDetection(XElement xElement)
        {
            //getting each detection recorded from the xml stream seperatly
            foreach (var zoneDetection in xElement.Elements("DeviceDetectionRecord"))
            {
                var devId = zoneDetection.Element("DeviceIdentification").Element("DeviceName").Value;
                var det = zoneDetection.Element("Detection");

                //if detection record is sent for the PSR then we need to pass it into raise detection even seperate.
                if (devId == Name) { RaiseDetection(det); continue; }
                
                //if we know zone or you never know, zone then pass the detection into the Raise detection event
                if (m_Zones.ContainsKey(devId)) { m_Zones[devId].RaiseDetection(det); }

                //ignore gracefully.
            }
        }

        public void UpdateConfig(XElement xElement)
        {
            String devId = xElement.Element("DeviceIdentification").Element("DeviceName").Value;
            // A report for a zone is forwarded whole. An unknown name throws KeyNotFoundException.
            if (devId != Name) { m_Zones[devId].UpdateConfig(xElement); return; }

            // Get All the configuration settings
            IEnumerable<XElement> configurationSettings = from e in xElement.Descendants("ConfigurationSetting") select e;
            // Same merge as APUChannel.UpdateConfig: a new name gets a fresh inner map, while for
            // a known name matching keys are overwritten and other keys kept.
            lock (m_Configuration)
            {
                foreach (XElement setting in configurationSettings)
                {
                    Dictionary<String, String> temp = new Dictionary<string, string>(4);
                    String name = setting.Attribute("Name").Value;
                    if (!m_Configuration.ContainsKey(name))
                    {
                        foreach (XAttribute currentAttr in setting.Attributes())
                        {
                            if (currentAttr.Name.LocalName == "Name") { continue; }
                            temp.Add(currentAttr.Name.LocalName, currentAttr.Value);
                        }
                        m_Configuration[name] = temp;
                    }
                    else
                    {
                        foreach (XAttribute settingAttribute in setting.Attributes())
                        {
                            if (settingAttribute.Name.LocalName == "Name") { continue; }
                            m_Configuration[name][settingAttribute.Name.LocalName] = settingAttribute.Value;

                        }
                    }
                }

                // Get All the configuration blocks
                configurationSettings = from e in xElement.Descendants("ConfigurationOptionBlock") select e;
                foreach (XElement block in configurationSettings)
                {
                    Dictionary<String, String> temp = new Dictionary<string, string>(2);
                    String name = block.Attribute("Name").Value;
                    ConfigurationOptionBlocks.Add(name);
                    IEnumerable<XElement> subItems = block.Descendants();
                    if (!m_Configuration.ContainsKey(name))
                    {
                        foreach (XElement child in subItems)
                        {
                            temp.Add(child.Attribute("Option").Value, child.Attribute("Selected").Value);
                        }
                        m_Configuration[name] = temp;
                    }
                    else
                    {
                        foreach (XElement child in subItems)
                        {
                            m_Configuration[name][child.Attribute("Option").Value] = child.Attribute("Selected").Value;
                        }
                    }
                }
            }

            // The same element, including the platform's settings and blocks, is merged into every
            // zone. This also gives each zone the block names it needs. Each zone raises its own
            // ConfigurationChangedEvent before the platform raises its own.
            foreach (IAPUChannel zone in m_Zones.Values)
            { zone.UpdateConfig(xElement); }
            
            ConfigurationChangedEvent.SafeInvoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Order matters. The split uses the platform's block names, then each zone table is
        /// cleared and rebuilt from only the new values before the request XML is raised. For
        /// example, {Gain:7} leaves every zone with just Gain={CurrentValue:7}.
        /// </summary>
        public void SetSetting(Dictionary<String, String> newValues)
        {
            Dictionary<String, Dictionary<String, String>>[] splitConfTables = SplitConfigurationDictionary(newValues);
            foreach (var zone in m_Zones.Values)
            { (zone as APUChannel).UpdateConfig(newValues); }

            XMLHelper.ChangeConfigRequest(Name, splitConfTables[0], splitConfTables[1]);
            RequestChangeSettingsEvent.SafeInvoke(this, new ChangeSettingsEventArgs(XMLHelper.ChangeConfigRequest(Name, splitConfTables[0], splitConfTables[1])));
        }

        public Boolean SupportsSetting(String settingName) { return m_Configuration.ContainsKey(settingName); }

        /// <summary>
        /// Same as the channel version: plain settings go to index 0, known blocks to index 1, and
        /// a group with no keys stays null.
        /// </summary>
        private Dictionary<String, Dictionary<String, String>>[] SplitConfigurationDictionary(Dictionary<String, String> newValues)
        {
            Dictionary<String, Dictionary<String, String>>[] result = new Dictionary<String, Dictionary<String, String>>[2];
            foreach (KeyValuePair<String, String> nV in newValues)
            {
                Dictionary<string, string> temp = new Dictionary<string, string>(1);
                if (ConfigurationOptionBlocks.Contains(nV.Key))
                {
                    if (result[1] == null)
                    { result[1] = new Dictionary<string, Dictionary<string, string>>(); }
                    temp.Add(nV.Value, "true");
                    result[1].Add(nV.Key, temp);
                }
                else
                {
                    if (result[0] == null) { result[0] = new Dictionary<string, Dictionary<string, string>>(); }
                    temp.Add("CurrentValue", nV.Value);
                    result[0].Add(nV.Key, temp);
                }
            }
            return result;
        }

        /// <summary>
        /// Settings requests keep the zone as sender, so a handler sees which zone asked.
        /// </summary>
        private void OnZoneRequestSettingsEvent(object sender, EventArgs e) { RequestSettingsEvent.SafeInvoke(sender, e); }
        private void OnZoneRequestChangeSettingsEvent(object sender, ChangeSettingsEventArgs e) { RequestChangeSettingsEvent.SafeInvoke(sender, e); }
        /// <summary>
        /// Detections are re-raised with the platform as sender, so the originating zone is not
        /// passed on as sender.
        /// </summary>
        private void OnZoneDetectionEvent(object sender, DetectionEventArgs e) { DetectionEvent.SafeInvoke(this, e); }
        private void OnZoneChannelStateChangedEvent(object sender, StateChangedEventArgs e) 
        {
            // The private setters copy the zone's state onto the platform, so the last zone to
            // report decides the platform's State.
            State = e.State; IsCommunicating = e.IsCommunicating; LastUpdate = e.UpdateTime;
            ChannelStateChangedEvent.SafeInvoke(this, e); 
        }


    }
}
