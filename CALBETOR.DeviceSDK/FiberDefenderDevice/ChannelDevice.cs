using System;
using System.Collections.Generic;
using System.Linq;
using CALBETOR.DeviceSDK.Config;
using IAPUChannelType = CALBETOR.DeviceCommunicationLibrary.Virtual_Devices.IAPUChannel;
using AlarmEventArgs = CALBETOR.DeviceSDK.Input.AlarmEventArgs;
using AlarmStatus = CALBETOR.DeviceSDK.Input.AlarmStatus;
using EventType = CALBETOR.DeviceSDK.Input.AlarmType;
using CALBETOR.UtilitiesLibrary.Extensions;
using System.Threading;


namespace CALBETOR.DeviceSDK.FiberDefenderDevice
{
	/// <summary>
	/// A channel (zone) of an CALBETOR Fiber Defender APU
	/// </summary>
	internal class ChannelDevice : IChannelDevice
	{
        #region Events

        /// <summary>
        /// Raised when the Channel alarm / fault / tamper state changes
        /// </summary>
        public event EventHandler<AlarmEventArgs> AlarmEvent;

        /// <summary>
        /// Raised when one or more settings on the device have changed
        /// </summary>
        public event EventHandler<APUSettingChangedEventArgs> APUSettingChangedEvent;

        /// <summary>
        /// Raised when the collection of child devices changes.
        /// </summary>
        /// <remarks>
        /// This event should only be raised by IGeneralDevice classes that implement ICompositeDevice, but it should be declared here due to C#
        /// not supporting reimplementation of interface events and we need it to instantiate the ChildDevices collection in the constructor.
        /// </remarks>
        public event EventHandler<DeviceCollectionChangedEventArgs> SubDevicesCollectionChangedEvent;

        #endregion

        #region Properties

        /// <summary>
        /// The ChannelDevice instances this object contains
        /// </summary>
        /// <remarks>
        /// Will remain null if this isn't a Hyper Zone device. If it is then it will populated.
        /// </remarks>
        public IList<IGeneralDevice> ChildDevices { get; private set; }

        /// <summary>
        /// Number of child devices available
        /// </summary>
        public int NumberOfChildren
        {
            // Child devices exist only for a hyper zone, so a plain channel has a null list and
            // reports zero children instead of throwing.
            get
            {
                if (this.ChildDevices == null)
                    return 0;

                return this.ChildDevices.Count;
            }
        }

        /// <summary>
        /// The object which contains this object as its child device
        /// </summary>
        private IGeneralDevice m_Parent = null;

        /// <summary>
        /// Indicates if we're currently changing configuration
        /// </summary>
        public bool IsConfigChangeInProcess
        {
            get { return m_IsConfigurationChangeStarted; }
        }
        
        /// <summary>
        /// Name of the Channel
        /// </summary>
        public string Name
        {
            get { return m_Channel.Name; }
        }

        /// <summary>
        /// Brief, human-readable description of the Channel
        /// </summary>
        public string Description
        {
            get { return m_Channel.Type; }
        }

        /// <summary>
        /// Number of milliseconds devices should wait for a reply before throwing an exception (or returning null)
        /// </summary>
        public int OperationTimeout_ms { get; set; }

        #endregion

        #region Variables

        /// <summary>
        /// The actual channel we're holding data and passing calls to
        /// </summary>
        private IAPUChannelType m_Channel;

        /// <summary>
        /// Wait() blocks the calling thread until Set() is called, which signals that we have recieved a response from the APU
        /// </summary>
        private AutoResetEvent m_ConfigUpdateWait;

        /// <summary>
        /// Flag that keeps track of whether we're in startchang/endchange pair.
        /// </summary>
        private bool m_IsConfigurationChangeStarted;

        /// <summary>
        /// Cache for all of the configuration changes that need to be sent up to the APU when we perform an Endchange
        /// </summary>
        private Dictionary<string, string> m_ConfigurationChanges;

        #endregion

        #region C-tors

        /// <summary>
        /// Creates a ChannelDevice object for addressing via the given parent
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="channel"></param>
        internal ChannelDevice(IGeneralDevice parent, IAPUChannelType channel)
        {
            // Handlers are attached before the wait handle and the change cache are built, so an
            // event raised at once by the channel could reach a handler whose fields are still
            // null.
            this.m_Parent = parent;
            this.m_Channel = channel;
            this.m_Channel.ChannelStateChangedEvent += this.OnChannelStateChangedEvent;
            this.m_Channel.ConfigurationChangedEvent += this.OnConfigurationChangedEvent;
            this.m_Channel.DetectionEvent += this.OnDetectionEvent;


            // This starts unsignalled, so the first wait blocks until a configuration-changed
            // event arrives. Because it is an AutoResetEvent, each Set releases exactly one wait.
            this.m_ConfigUpdateWait = new AutoResetEvent(false);
            this.m_IsConfigurationChangeStarted = false;
            this.m_ConfigurationChanges = new Dictionary<string, string>();

            // This is the default time, in milliseconds, that EndChangeConfig, GetAllSettings and
            // GetSetting wait for the APU to answer. A caller can change it through the property.
            this.OperationTimeout_ms = DeviceCommunicationLibrary.CALBETORConstants.DefaultOperationTimeout_ms;

            // Initializes child devices if this is a hyper zone channel
            if (this.m_Channel is DeviceCommunicationLibrary.Virtual_Devices.APUHyperZone)
            {
                // Each zone of a hyper zone gets its own ChannelDevice with this object as its
                // parent. Those children subscribe to the zone's events themselves, so nested
                // hyper zones build a tree.
                Dictionary<String, IAPUChannelType>.ValueCollection zones = (this.m_Channel as DeviceCommunicationLibrary.Virtual_Devices.APUHyperZone).Zones.Values;
                this.ChildDevices = new List<IGeneralDevice>(zones.Count);
                foreach (IAPUChannelType zone in zones)
                {
                    this.ChildDevices.Add(new ChannelDevice(this, zone));
                }
                // The handler can only have been attached from inside this constructor, so when it
                // runs from here there are no subscribers.
                this.SubDevicesCollectionChangedEvent.SafeInvoke(this, new DeviceCollectionChangedEventArgs(this, null, DeviceCollectionChangedEventArgs.ChangeType.Added));
            }

            return;
        }
        #endregion

        #region Configuration Methods

        /// <summary>
        /// Starts change config.
        /// </summary>
        public void StartChangeConfig()
        {
            // Nested sessions are refused. A second start would merge its changes into the first
            // session's cache and send them all in one batch.
            if (this.m_IsConfigurationChangeStarted)
                throw new InvalidOperationException("ERROR: StartChangeConfig already called. It can only be called once per start-end pair.");

            this.m_IsConfigurationChangeStarted = true;
        }

        /// <summary>
        /// Ends change config.
        /// </summary>
        public void EndChangeConfig()
        {
            // The flag is cleared before sending, so a SetSetting call made during the wait starts
            // its own session and does not add to a batch already sent.
            this.m_IsConfigurationChangeStarted = false;

            // Send the changes
            this.m_Channel.SetSetting(this.m_ConfigurationChanges);
            // The batch is cleared as soon as it has been handed over, so a timeout below never
            // resends it.
            this.m_ConfigurationChanges.Clear();

            // waitOne will return true if we receive a response message with the updated settings values. If it returns false then we didn't receive a response within the OperationTimeout_ms time.
            if (this.m_ConfigUpdateWait.WaitOne(this.OperationTimeout_ms))
            { this.APUSettingChangedEvent.SafeInvoke(this, new APUSettingChangedEventArgs()); }
        }

        /// <summary>
        /// Cancels change config.
        /// </summary>
        public void CancelChangeConfig()
        {
            // Calling cancel outside a session does nothing.
            if (this.m_IsConfigurationChangeStarted)
            {
                this.m_IsConfigurationChangeStarted = false;
                this.m_ConfigurationChanges.Clear();
            }
        }

        /// <summary>
        /// Gets all settings.
        /// </summary>
        /// <returns></returns>
        public Dictionary<String, Dictionary<String, String>> GetAllSettings()
        {
            // The settings are fetched fresh each time. The method returns null on timeout rather
            // than throwing, so callers must check for null.
            this.m_Channel.UpdateSettings();

            // Any configuration-changed event releases this wait. That includes one left over from
            // an earlier timed-out request, so the data returned may predate this request.
            if (this.m_ConfigUpdateWait.WaitOne(this.OperationTimeout_ms))
                return this.m_Channel.Configuration;

            return null;
        }

        /// <summary>
        /// Gets the setting.
        /// </summary>
        /// <param name="settingName">Name of the setting.</param>
        /// <returns></returns>
        public string GetSetting(string settingName)
        {
            string setting = null;

            this.m_Channel.UpdateSettings();
            // The method returns null when the APU does not answer in time or the setting is
            // unknown.
            if (this.m_ConfigUpdateWait.WaitOne(this.OperationTimeout_ms))
            {
                if (this.m_Channel.SupportsSetting(settingName))
                {
                    // A setting without a CurrentValue entry is treated as a list of choices. The
                    // selected choice is the first key whose value is the exact lowercase string
                    // "true".
                    if (this.m_Channel[settingName].ContainsKey("CurrentValue"))
                        setting = this.m_Channel[settingName]["CurrentValue"];
                    else
                    {
                        foreach (KeyValuePair<string, string> e in this.m_Channel[settingName])
                            if (e.Value == "true")
                            {
                                setting = e.Key;
                                break;
                            }
                    }
                }
            }

            return setting;
        }

        /// <summary>
        /// Sets the setting.
        /// </summary>
        /// <param name="settingName">Name of the setting.</param>
        /// <param name="value">The value.</param>
        public void SetSetting(string settingName, string value)
        {
            // An unsupported setting is rejected right away, even inside a session, so a bad name
            // never reaches a batch.
            if (!this.m_Channel.SupportsSetting(settingName))
                throw new InvalidOperationException(this.Name + " doesn't support changing a setting called " + settingName);

            // Inside a session the latest value for a name wins. For example, setting "A" to 1 and
            // then to 2 sends only A=2.
            if (this.m_IsConfigurationChangeStarted)
            {
                //Add to changes (or update the change if it's there)
                if (this.m_ConfigurationChanges.ContainsKey(settingName))
                    this.m_ConfigurationChanges[settingName] = value;
                else
                    this.m_ConfigurationChanges.Add(settingName, value);
            }
            else
            {
                // Outside a session, a single setting is wrapped in its own session. That means
                // this call blocks for up to OperationTimeout_ms.
                this.StartChangeConfig();
                this.m_ConfigurationChanges.Add(settingName, value);
                this.EndChangeConfig();
            }
        }

        #endregion

        #region ICompositeDevice Implementation

        /// <summary>
        /// Gets the child icompositedevice which meets the given predicate
        /// </summary>
        /// <param name="predicate"></param>
        /// <returns></returns>
        /// <remarks>This method will throw an InvalidOperation exception if no child device is found when calling LINQ First without default</remarks>
        public IGeneralDevice GetChild(System.Func<IGeneralDevice, bool> predicate)
        {
            // First throws InvalidOperationException when no child matches. For a non-hyper-zone
            // channel, ChildDevices is null and this throws instead.
            return this.ChildDevices.First(predicate);
        }
        #endregion

        /// <summary>
        /// To the string.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return this.Name;
        }


        #region Private (local) Methods

        /// <summary>
        /// Called when the channel reports a fault, tamper or intrusion detection.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="CALBETOR.DeviceCommunicationLibrary.Virtual_Devices.DetectionEventArgs"/> instance containing the event data.</param>
        private void OnDetectionEvent(object sender, DeviceCommunicationLibrary.Virtual_Devices.DetectionEventArgs e)
        {
            switch (e.Event)
            {
                // A fault is reported as an ongoing AlarmOn. It is cleared only by the
                // state-change handler when the channel communicates again.
                case "Fault":
                    this.AlarmEvent.SafeInvoke(this, new AlarmEventArgs(this, EventType.Fault, AlarmStatus.AlarmOn, e.UpdateTime));
                    break;
                // Tamper and intrusion are one-shot events, so no matching "off" event ever
                // follows them.
                case "Tamper":
                    this.AlarmEvent.SafeInvoke(this, new AlarmEventArgs(this, EventType.Tamper, AlarmStatus.AlarmInstant, e.UpdateTime));

                    break;

                case "Intrusion":
                    this.AlarmEvent.SafeInvoke(this, new AlarmEventArgs(this, EventType.Alarm, AlarmStatus.AlarmInstant, e.UpdateTime));
                    break;
                // Any other event string is ignored.
                default:
                    break;
            }
            return;
        }

        /// <summary>
        /// Called when a configuration change-based/type event is raised from the APU that concerns any channel on the unit
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void OnConfigurationChangedEvent(object sender, EventArgs e)
        {
            // This releases the one pending wait in EndChangeConfig, GetAllSettings or GetSetting.
            // If nothing is waiting, the signal stays set and releases the next wait straight
            // away.
            this.m_ConfigUpdateWait.Set();
            return;
        }

        /// <summary>
        /// Called when the channel/zone state changes.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="DeviceCommunicationLibrary.Virtual_Devices.StateChangedEventArgs"/> instance containing the event data.</param>
        private void OnChannelStateChangedEvent(object sender, DeviceCommunicationLibrary.Virtual_Devices.StateChangedEventArgs e)
        {
            // Only a return to communicating clears the fault alarm. Losing communication raises
            // nothing here.
            if (e.IsCommunicating == true)
            {
                this.AlarmEvent.SafeInvoke(this, new AlarmEventArgs(this, EventType.Fault, AlarmStatus.AlarmOff, e.UpdateTime));
            }
        }

        #endregion
    }
}
