/*
 * Mirrors one device channel's status, detections and configuration from XML reports, and turns
 * setting changes from callers into change requests. UpdateStatus writes the state, time and link
 * flag from a Status element, raises ChannelStateChangedEvent, and hands any Detection child to
 * RaiseDetection. UpdateConfig merges ConfigurationSetting attributes and ConfigurationOptionBlock
 * options into a two-level table keyed by setting name. It also records the block names, so
 * SetSetting and the dictionary overload of UpdateConfig can tell blocks from plain settings.
 * UpdateConfig must therefore run before those two for blocks to be recognised. The indexer and
 * both UpdateConfig overloads lock the table itself.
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
    public class APUChannel : IAPUChannel
    {
        /// <summary>
        /// Names of settings seen as ConfigurationOptionBlock elements. Nothing here removes a
        /// name. Membership decides whether a value is stored as {value: "true"} or as
        /// {CurrentValue: value}.
        /// </summary>
        HashSet<String> ConfigurationOptionBlocks;

        //Public Properties
        public String Name { get { return m_Name; } }
        public String Type { get { return m_Type; } }
        public String State { get { return m_State; } }
        public Boolean IsCommunicating { get { return m_Communicating; } }
        public DateTime LastUpdate { get { return m_Time; } }
        /// <summary>
        /// An unknown name throws KeyNotFoundException, so check SupportsSetting first.
        /// </summary>
        public Dictionary<String, String> this[String settingName] { get { lock (m_Configuration) { return m_Configuration[settingName]; } } }
        public Dictionary<String, Dictionary<String, String>> Configuration { get { lock (m_Configuration) { return m_Configuration; } } }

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
        /// <summary>
        /// The outer key is the setting or block name. The inner map holds attribute name to value
        /// for settings, or option to selected flag for blocks.
        /// </summary>
        private Dictionary<String, Dictionary<String, String>> m_Configuration;
        private Object m_Parent;

        //Constructors
        public APUChannel(Object parent, String name, String type, String state, Boolean communicating, DateTime update)
        {
            m_Parent = parent;
            m_Name = name;
            m_Type = type;
            m_State = state;
            m_Communicating = communicating;
            m_Time = update;
            m_Configuration = new Dictionary<string, Dictionary<string, string>>(2);

            ConfigurationOptionBlocks = new HashSet<String>();
        }

        //Public Methods
        public void UpdateSettings() { RequestSettingsEvent.SafeInvoke(this, EventArgs.Empty); }

        /// <summary>
        /// Expects a Status child with DeviceState, UpdateTime and CommunicationState. A missing
        /// DeviceState or an unparseable UpdateTime throws before any field changes.
        /// </summary>
        public void UpdateStatus(XElement xElement)
        {
            var statusReport = xElement.Element("Status");
            var detection = xElement.Element("Detection");

            var newState = statusReport.Element("DeviceState").Value;
            m_Time = DateTime.Parse(statusReport.Element("UpdateTime").Value);
            m_State = newState;

            // Any value other than Fail or OK leaves the previous link flag in place.
            if (statusReport.Element("CommunicationState").Value == "Fail") { m_Communicating = false; }
            else if (statusReport.Element("CommunicationState").Value == "OK") { m_Communicating = true; }

            ChannelStateChangedEvent.SafeInvoke(this, new StateChangedEventArgs(newState, m_Communicating, m_Time));

            // The state event fires first, so handlers see the new state before a detection from
            // the same report.
            if (detection != null) { RaiseDetection(detection); }
        }

        /// <summary>
        /// Missing child elements become null arguments. DetectionEventArgs still parses the time,
        /// so UpdateTime must be present.
        /// </summary>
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
        /// Merges rather than replaces. &lt;ConfigurationSetting Name="Gain" CurrentValue="5"
        /// Min="0"/&gt; gives Gain = {CurrentValue:5, Min:0}. A later &lt;ConfigurationSetting
        /// Name="Gain" CurrentValue="7"/&gt; changes only CurrentValue and keeps Min. Every
        /// matching element needs a Name attribute.
        /// </summary>
        public void UpdateConfig(XElement xElement)
        {
            // Get All the configuration settings
            IEnumerable<XElement> configurationSettings = from e in xElement.Descendants("ConfigurationSetting") select e;
            // Both element kinds are merged under one lock, and ConfigurationChangedEvent is
            // raised only after the lock is released.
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
                    // Descendants covers every nested element, and each one must carry Option and
                    // Selected attributes.
                    IEnumerable<XElement> subItems = block.Descendants();
                    if (!m_Configuration.ContainsKey(name))
                    {
                        foreach (XElement child in subItems)
                        {
                            // On a new block, two children with the same Option throw
                            // ArgumentException. On an existing block, the later child overwrites
                            // the earlier one.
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
            ConfigurationChangedEvent.SafeInvoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Discards the table and rebuilds it from flat name/value pairs. With Mode a known block,
        /// {Mode:Fast, Gain:7} gives Mode={Fast:true} and Gain={CurrentValue:7}. Unlike the XML
        /// overload, this raises no ConfigurationChangedEvent.
        /// </summary>
        internal void UpdateConfig(Dictionary<String, String> config)
        {
            lock (m_Configuration)
            {
                m_Configuration.Clear();
                foreach (KeyValuePair<String, String> setting in config)
                {
                    Dictionary<String, String> temp = new Dictionary<string, string>(1);
                    if (ConfigurationOptionBlocks.Contains(setting.Key)) { temp.Add(setting.Value, "true"); }
                    else { temp.Add("CurrentValue", setting.Value); }
                    m_Configuration.Add(setting.Key, temp);
                }
            }
        }

        /// <summary>
        /// Builds the change request from the two split tables and passes it as XML text through
        /// RequestChangeSettingsEvent. The local table is left untouched here.
        /// </summary>
        public void SetSetting(Dictionary<String, String> newValues)
        {
            Dictionary<String, Dictionary<String, String>>[] splitConfTables = SplitConfigurationDictionary(newValues);
            XMLHelper.ChangeConfigRequest(Name, splitConfTables[0], splitConfTables[1]);
            RequestChangeSettingsEvent.SafeInvoke(this, new ChangeSettingsEventArgs(XMLHelper.ChangeConfigRequest(Name, splitConfTables[0], splitConfTables[1])));
        }

        /// <summary>
        /// True once UpdateConfig has stored the name, whether as a plain setting or as a block.
        /// </summary>
        public Boolean SupportsSetting(String settingName) { return m_Configuration.ContainsKey(settingName); }

        /// <summary>
        /// Index 0 holds plain settings as {CurrentValue: value} and index 1 holds known blocks as
        /// {value: "true"}. A group with no keys stays null, so empty input yields two nulls. With
        /// blocks {Mode}, the input {Gain:5, Mode:Fast} gives [{Gain:{CurrentValue:5}},
        /// {Mode:{Fast:true}}].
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
    }
}
