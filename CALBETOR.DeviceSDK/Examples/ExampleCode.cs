using System;
using System.Collections.Generic;
using System.Linq;
using CALBETOR.DeviceSDK.Config;
using CALBETOR.DeviceSDK.Connect;
using CALBETOR.DeviceSDK.Input;
using CALBETOR.DeviceSDK.Output;
using CALBETOR.DeviceSDK.Services;
using CALBETOR.DeviceSDK.FiberDefenderDevice;
using CALBETOR.UtilitiesLibrary.Extensions;
using System.Net;

namespace CALBETOR.DeviceSDK.Examples
{
    static class ExampleCode
    {
        /// <summary>
        /// Example for the ICompositeDevice.GetChild function.
        /// </summary>
        private static void ICompositeDeviceGetChildExample()
        {
            ICompositeDevice device = new ExampleDeviceClass();
            
            try
            {
                // GetChild uses First, so a failed match shows up as InvalidOperationException,
                // not null.
                IGeneralDevice foundDevice = device.GetChild(x => x.Name == "ChildDevice1");

                Console.WriteLine("Device Name: " + foundDevice.Name);
            }
            catch (InvalidOperationException ex)
            {
                Console.WriteLine("No device was found matching the specified predicate: " + ex.Message);
            }
        }

        /// <summary>
        /// Example for the DeviceFinder class
        /// </summary>
        private static void DeviceFinderExample()
        {
            DeviceFinder finder = new DeviceFinder();
            
            // We must register the factories we want to use with the DeviceFinder object. We can pass an instance of the factory
            // class to the RegisterFactory method.
            finder.RegisterFactory(new FiberDefenderAPUDeviceFactory());

            // We can now call the ScanForDevices method of the finder.
            foreach (IGeneralDevice device in finder.ScanForDevices("all", 5000))
            {
                Console.WriteLine("Device: " + device.Name);
            }

        }
        
        /// <summary>
        /// Example for the IDeviceFactory.ScanForDevices interface function
        /// </summary>
        private static void IDeviceFactoryScanForDevicesExample()
        {
            IDeviceFactory factory = new FiberDefenderAPUDeviceFactory();
            
            // We can now call the ScanForDevices method to list the discovered devices.
            foreach (IGeneralDevice device in factory.ScanForDevices(5000))
            {
                Console.WriteLine("Device: " + device.Name);
            }
        }

        /// <summary>
        /// Example for the IDeviceFactory.DeviceAt interface function
        /// </summary>
        private static void IDeviceFactoryDeviceAtExample()
        {
            IDeviceFactory factory = new FiberDefenderAPUDeviceFactory();

            // DeviceAt returns null when no device answers, so the result is checked before use.
            IGeneralDevice device = factory.DeviceAt(IPAddress.Parse("192.168.1.100"), 5000);

            if (device != null)
            {
                Console.WriteLine("Device: " + device.Name);
            }
            else
            {
                Console.WriteLine("No device found at 192.168.1.100");
            }
        }

        /// <summary>
        /// Example for the IAPUConfigDevice
        /// </summary>
        private static void IAPUConfigDeviceExample()
        {
            IAPUConfigDevice device = new ExampleDeviceClass();

            // This will yield a list of setting names
            foreach (KeyValuePair<string, Dictionary<string, string>> settingEntry in device.GetAllSettings())
            {
                Console.WriteLine(settingEntry.Key);

                foreach (KeyValuePair<string, string> propertyEntry in settingEntry.Value)
                {
                    Console.WriteLine("  Property: " + propertyEntry.Key + " - Value: " + propertyEntry.Value);
                }
            }

            // This will get specific setting. This method would be faster if we know the settings name ahead of time.
            string setting = device.GetSetting("Setting1");
            Console.WriteLine("Setting1: " + setting);
            Console.WriteLine("Setting1: " + device.GetSetting("Setting1"));
            
            // This will change a setting
            device.SetSetting("Setting1", "FooBar");
            Console.WriteLine("Setting1: " + device.GetSetting("Setting1"));
        }

        /// <summary>
        /// Example for the IConfigDevice
        /// </summary>
        private static void IConfigDeviceExample()
        {
            IAPUConfigDevice device = new ExampleDeviceClass();

            Console.WriteLine("Setting1: " + device.GetSetting("Setting1"));
            Console.WriteLine("Setting2: " + device.GetSetting("Setting2"));

            // This example demonstrates a Start and Cancel
            device.StartChangeConfig();
            device.SetSetting("Setting1", "Bar");
            device.CancelChangeConfig();

            Console.WriteLine("Setting1: " + device.GetSetting("Setting1"));

            // This example demonstrates a Start and End
            // These operations are done internally with the IAPUConfigDevice class, so you won't need to do this to set a setting unless you need to change multiple settings at a time.
            device.StartChangeConfig();
            device.SetSetting("Setting1", "FooBar");
            device.SetSetting("Setting2", "Foo");
            device.EndChangeConfig();

            // Show settings
            // This will yield a list of setting names
            foreach (KeyValuePair<string, Dictionary<string, string>> settingEntry in device.GetAllSettings())
            {
                Console.WriteLine(settingEntry.Key);

                foreach (KeyValuePair<string, string> propertyEntry in settingEntry.Value)
                {
                    Console.WriteLine("  Property: " + propertyEntry.Key + " - Value: " + propertyEntry.Value);
                }
            }
        }

        /// <summary>
        /// Example for the IDigitalInputDevice
        /// </summary>
        private static void IDigitalInputDeviceExample()
        {
            IDigitalInputDevice device = new ExampleDeviceClass();

            // The loop runs over indexes 0 to 4, because the example device has five inputs.
            for (int i = 0; i < device.NumberOfDigitalInputs; ++i)
            {
                Console.WriteLine("device.ReadDigitalInput(" + i + "): " + device.ReadDigitalInput(i));
            }
        }

        /// <summary>
        /// Example for the IRelayOutputDevice
        /// </summary>
        private static void IRelayOutputDeviceExample()
        {
            ExampleDeviceClass device = new ExampleDeviceClass();

            // This will print the current status of the relays
            PrintRelayToConsole(device);

            // These operation work to control the status of the relay. 0, 2 and 4 are the indexes of the relays. Index starts at 0.
            device.CloseRelay(0);
            device.CloseRelay(2);
            device.CloseRelay(4);

            // This will print the current status of the relays
            PrintRelayToConsole(device);
        }

        /// <summary>
        /// Prints to console.
        /// </summary>
        /// <param name="device">The device.</param>
        private static void PrintRelayToConsole(IRelayOutputDevice device)
        {
            // CheckRelay indexes the array directly, so the loop must stay below NumberOfRelays.
            for (int i = 0; i < device.NumberOfRelays; ++i)
            {
                Console.Write("Relay " + i + ": " + device.CheckRelay(i) + ", ");
            }
            Console.WriteLine();
        }

        /// <summary>
        /// Runs the examples.
        /// </summary>
        public static void RunExamples()
        {
            // One catch covers every example, so the first exception stops all the examples after
            // it.
            try
            {
                ICompositeDeviceGetChildExample();
                DeviceFinderExample();
                IDeviceFactoryScanForDevicesExample();
                IDeviceFactoryDeviceAtExample();
                IAPUConfigDeviceExample();
                IConfigDeviceExample();
                IDigitalInputDeviceExample();
                IRelayOutputDeviceExample();
                // This example scans the real network and can return without connecting when it
                // finds nothing.
                FiberDefenderDeviceExample device = new FiberDefenderDeviceExample();
                device.RunExample();
            
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }

        /// <summary>
        /// Example class that is used by the examples above for demonstration purposes.
        /// </summary>
        private class ExampleDeviceClass : IAlarmInputDevice, IAPUConfigDevice, ICompositeDevice, IGeneralDevice, IDigitalInputDevice, INetConnectDevice, IRelayOutputDevice
        {
            /// <summary>
            /// Raised when the object's alarm state has changed.
            /// </summary>
            public event EventHandler<AlarmEventArgs> AlarmEvent;

            /// <summary>
            /// Raised when one or more settings on the device have changed
            /// </summary>
            public event EventHandler<APUSettingChangedEventArgs> APUSettingChangedEvent;

            /// <summary>
            /// Raised when a digital input changes
            /// </summary>
            public event EventHandler<DigitalChangedEventArgs> DigitalInputChangedEvent;

            /// <summary>
            /// Raised when the collection of child devices changes.
            /// </summary>
            /// <remarks>
            /// This event should only be raised by IGeneralDevice classes that implement ICompositeDevice, but it should be declared here due to C#
            /// not supporting reimplementation of interface events and we need it to instantiate the ChildDevices collection in the constructor.
            /// </remarks>
            public event EventHandler<DeviceCollectionChangedEventArgs> SubDevicesCollectionChangedEvent;

            /// <summary>
            /// Raised when the object is connected.
            /// </summary>
            public event EventHandler<EventArgs> NetConnectedEvent;

            /// <summary>
            /// Raised when the object is disconnected.
            /// </summary>
            public event EventHandler<EventArgs> NetDisconnectedEvent;

            /// <summary>
            /// Raised when the connection is dropped.
            /// </summary>
            public event EventHandler<EventArgs> NetConnectionDroppedEvent;

            /// <summary>
            /// Raised when the object receives the requested data.
            /// </summary>
            public event EventHandler<EventArgs> NetPingResponseEvent;

            /// <summary>
            /// Raised when the data download is finished.
            /// </summary>
            public event EventHandler<System.Net.DownloadDataCompletedEventArgs> NetRecievedDataEvent;

            /// <summary>
            /// Raised when the status of the relay has changed.
            /// </summary>
            public event EventHandler<RelayStatusChangedEventArgs> RelayStatusChanged;

            /// <summary>
            /// A readonly collection of any child device which are available for addressing. May return null is no children are present.
            /// </summary>
            public IList<IGeneralDevice> ChildDevices { get; private set; }

            /// <summary>
            /// The number of child devices this device has.
            /// </summary>
            public int NumberOfChildren { get { return this.ChildDevices.Count; } }

            /// <summary>
            /// A flag that indicates that a configuration change session is active.
            /// </summary>
            public bool IsConfigChangeInProcess { get { return this.inBatchJob; } }

            /// <summary>
            /// The number of digital inputs this device has.
            /// </summary>
            public int NumberOfDigitalInputs { get; private set; }
			
            /// <summary>
            /// Flag that indicates that digital inputs can be read.
            /// </summary>
            public bool CanReadDigitalInputs { get; private set;}
        
            /// <summary>
            /// Name of the device. This is generally distinguished set by the manufacturer.
            /// </summary>
            public string Name { get; private set; }

            /// <summary>
            /// Brief, human-readable description of the device.
            /// </summary>
            public string Description { get; private set; }

            /// <summary>
            /// Number of milliseconds devices should wait for a reply before throwing an exception (or returning null)
            /// </summary>
            public int OperationTimeout_ms { get; set; }

            /// <summary>
            /// Indicates what we are capable of doing. This should be set by the constructor and not changed.
            /// </summary>
            public bool CanConnect { get; set; }

            /// <summary>
            /// Indicates what we are capable of doing. This should be set by the constructor and not changed.
            /// </summary>
            public bool CanPing { get; set; }

            /// <summary>
            /// Determines if we're connected or not.
            /// </summary>
            public bool IsConnected { get; private set; }

            /// <summary>
            /// Gets the IP address.
            /// </summary>
            public System.Net.IPAddress IPAddress { get; private set; }
            /// <summary>
            /// The explicit interface member forwards to the public property, so both routes give
            /// the same address.
            /// </summary>
            System.Net.IPAddress INetConnectDevice.IPAddress { get { return this.IPAddress; } }

            /// <summary>
            /// Gets the listening port.
            /// </summary>
            public int ListeningPort { get; private set; }

            /// <summary>
            /// Gets the communicating port.
            /// </summary>
            public int CommunicatingPort { get; private set; }

            /// <summary>
            /// Ping should return true until this interval has elapsed between ping operations. Generally recommended for up to ~90 seconds.
            /// </summary>
            public System.TimeSpan MinimumPingUpkeepInterval { get { return new TimeSpan(0, 0, 0, 0, 0); } }

            /// <summary>
            /// Ping must be called by the user before this interval since the last ping event. Otherwise, Ping will return false.
            /// </summary>
            public System.TimeSpan MaximumPingUpkeepInterval { get { return TimeSpan.MaxValue; } }

            /// <summary>
            /// Indicates if this device supports a semi-auto ping function where the ping occurs before
            /// or after events.
            /// </summary>
            public bool UsesPingUpkeep { get { return false; } }

            /// <summary>
            /// Ping Upkeep Interval
            /// This is the interval between Ping checks to make sure the Hardware Device is still connected.
            /// </summary>
            public System.TimeSpan PingUpkeepInterval { get; set; }

            /// <summary>
            /// Maximum Failed Upkeep Pings.
            /// This is the maximum tries we will attempt at a connection before we disconnect from the Hardware Device.
            /// </summary>
            public int MaximumFailedUpkeepPings { get; set; }

            /// <summary>
            /// Returns the count of relays that this device possesses.
            /// </summary>
            public int NumberOfRelays { get; private set; }

            /// <summary>
            /// Returns if this device is allowed to check any of its relays for status or not.
            /// </summary>
            public bool CanCheckRelay { get; private set; }

            /// <summary>
            /// Indicates if the caller could open a device's relay or not.
            /// </summary>
            public bool CanOpenRelay { get; private set; }

            /// <summary>
            /// Indicates if the caller could close a device's relay or not.
            /// </summary>
            public bool CanCloseRelay { get; private set; }

            /// <summary>
            /// Indicates if the caller could toggle a device's relay or not.
            /// </summary>
            public bool CanToggleRelay { get; private set; }

            /// <summary>
            /// The current settings of the device.
            /// </summary>
            private Dictionary<string, Dictionary<string, string>> settings;

            /// <summary>
            /// The settings that are applied when the change config session ends.
            /// </summary>
            private Dictionary<string, Dictionary<string, string>> settingsToBeChanged;

            /// <summary>
            /// Flag that indicates if we're in the start-change/end-change pair.
            /// </summary>
            private bool inBatchJob;

            /// <summary>
            /// The status of the relays.
            /// </summary>
            private RelayStatus[] relays;

            /// <summary>
            /// Class constructor
            /// </summary>
            public ExampleDeviceClass()
            {
                this.CanCheckRelay = true;
                this.CanCloseRelay = true;
                this.CanConnect = true;
                this.CanOpenRelay = true;
                this.CanPing = true;
                this.CanReadDigitalInputs = true;
                this.CanToggleRelay = true;

                // The child names "ChildDevice0" and "ChildDevice1" come from ExampleChildClass.
                // The GetChild example searches for "ChildDevice1", so it finds the second child.
                this.ChildDevices = new List<IGeneralDevice>();
                this.ChildDevices.Add(new ExampleChildClass(0));
                this.ChildDevices.Add(new ExampleChildClass(1));

                this.CommunicatingPort = 0;
                this.Description = "An Example Device";

                this.IPAddress = System.Net.IPAddress.Loopback;

                this.IsConnected = false;

                this.ListeningPort = 0;
                this.Name = "ExampleDevice";
                this.NumberOfDigitalInputs = 5;
                this.NumberOfRelays = 5;
                this.OperationTimeout_ms = 0;

                this.settings = new Dictionary<string, Dictionary<string, string>>(2);
                this.settings.Add("Setting1", new Dictionary<string, string>(1));
                this.settings["Setting1"].Add("CurrentValue", "Foo");
                
                this.settings.Add("Setting2", new Dictionary<string, string>(1));
                this.settings["Setting2"].Add("CurrentValue", "Bar");

                this.settingsToBeChanged = new Dictionary<string, Dictionary<string, string>>(2);

                // Relay status is held only in memory, and its length matches NumberOfRelays.
                this.relays = new RelayStatus[this.NumberOfRelays];
            }

            /// <summary>
            /// Gets all settings.
            /// </summary>
            public Dictionary<string, Dictionary<string, string>> GetAllSettings()
            {
                return this.settings;
            }

            /// <summary>
            /// Gets the setting with the given name.
            /// </summary>
            public string GetSetting(string settingName)
            {
                string setting = null;

                // An unknown setting name throws KeyNotFoundException from the indexer.
                if (this.settings[settingName].ContainsKey("CurrentValue"))
                {
                    setting = this.settings[settingName]["CurrentValue"];
                }
                else
                {
                    foreach (KeyValuePair<string, string> setProp in this.settings[settingName])
                        if (setProp.Value == "True")
                        {
                            setting = setProp.Key;
                            break;
                        }
                }

                return setting;
            }

            /// <summary>
            /// Sets the setting.
            /// </summary>
            public void SetSetting(string settingName, string value)
            {
                if (this.inBatchJob)
                {
                    // During a session, only settings that already exist and already have a
                    // CurrentValue are queued. Anything else is dropped silently.
                    if (this.settings.ContainsKey(settingName) && this.settings[settingName].ContainsKey("CurrentValue"))
                    {
                        if (this.settingsToBeChanged.ContainsKey(settingName))
                        {
                            if (this.settingsToBeChanged[settingName].ContainsKey("CurrentValue"))
                                this.settingsToBeChanged[settingName]["CurrentValue"] = value;
                            else
                                this.settingsToBeChanged[settingName].Add("CurrentValue", value);
                        }
                        else
                        {
                            // This dictionary is new and empty, so the Add branch below is the one
                            // that runs.
                            this.settingsToBeChanged.Add(settingName, new Dictionary<string, string>(1));

                            if (this.settingsToBeChanged[settingName].ContainsKey("CurrentValue"))
                                this.settingsToBeChanged[settingName]["CurrentValue"] = value;
                            else
                                this.settingsToBeChanged[settingName].Add("CurrentValue", value);
                        }
                    }
                }
                else
                {
                    // Outside a session, an unknown name does nothing instead of throwing.
                    if (this.settings.ContainsKey(settingName))
                    {
                        if (this.settings[settingName].ContainsKey("CurrentValue"))
                            this.settings[settingName]["CurrentValue"] = value;
                        else
                            this.settings[settingName].Add("CurrentValue", value);
                    }
                }
            }

            /// <summary>
            /// Returns device based on the condition provided
            /// </summary>
            public IGeneralDevice GetChild(System.Func<IGeneralDevice, bool> predicate)
            {
                return this.ChildDevices.First(predicate);
            }

            /// <summary>
            /// Starts the change config session.
            /// </summary>
            public void StartChangeConfig()
            {
                this.inBatchJob = true;
            }

            /// <summary>
            /// Ends the change config session.
            /// </summary>
            public void EndChangeConfig()
            {
                // Ending with no session open does nothing.
                if (this.inBatchJob)
                {
                    this.inBatchJob = false;

                    // The queued changes are cleared once applied, so a later session does not
                    // apply them again.
                    foreach (KeyValuePair<string, Dictionary<string, string>> setting in this.settingsToBeChanged)
                    {
                        foreach (KeyValuePair<string, string> prop in setting.Value)
                        {
                            this.settings[setting.Key][prop.Key] = prop.Value;
                        }
                    }
                    this.settingsToBeChanged.Clear();
                }
            }

            /// <summary>
            /// Cancels the change config session.
            /// </summary>
            public void CancelChangeConfig()
            {
                // Cancel clears the session flag and the queued changes whether or not a session
                // is open.
                this.inBatchJob = false;
                this.settingsToBeChanged.Clear();
            }

            /// <summary>
            /// Reads the specific digital input state.
            /// </summary>
            /// <param name="inputIndex">Index of the input.</param>
            public bool ReadDigitalInput(int inputIndex)
            {
                // Every input reads as true, whatever index is passed.
                return true;
            }

            /// <summary>
            /// Connects to the Device (remote or local)
            /// </summary>
            public void NetConnect()
            {
                this.IsConnected = true;
            }

            /// <summary>
            /// Closes our connection to the device (can be remote or local)
            /// </summary>
            public void NetDisconnect()
            {
                this.IsConnected = false;
            }

            /// <summary>
            /// Pings the device and returns true if it responds to the ping.
            /// </summary>
            public bool NetPing()
            {
                NetPingResponseEvent.SafeInvoke(this, EventArgs.Empty);
                return true;
            }

            /// <summary>
            /// Checks the status of the relay.
            /// </summary>
            /// <param name="relayIndex"></param>
            ///<returns>The status of the relay</returns>
            public RelayStatus CheckRelay(int relayIndex)
            {
                return this.relays[relayIndex];
            }

            /// <summary>
            /// Closes the relay.
            /// </summary>
            /// <param name="relayIndex"></param>
            public void CloseRelay(int relayIndex)
            {
                // An index outside 0 to NumberOfRelays-1 throws IndexOutOfRangeException from the
                // array.
                this.relays[relayIndex] = RelayStatus.Close;
            }

            /// <summary>
            /// Opens the relay.
            /// </summary>
            /// <param name="relayIndex"></param>
            public void OpenRelay(int relayIndex)
            {
                this.relays[relayIndex] = RelayStatus.Open;
            }

            /// <summary>
            /// Toggles the relay.
            /// </summary>
            /// <param name="relayIndex"></param>
            public void ToggleRelay(int relayIndex)
            {
                // Toggling treats any status other than Open as closed and sets it to Open.
                this.relays[relayIndex] = this.relays[relayIndex] == RelayStatus.Open ? RelayStatus.Close : RelayStatus.Open;
            }

            /// <summary>
            /// Returns the information about Example Device class in string format.
            /// </summary>
            public override string ToString()
            {
                return this.Name + " - " + this.Description;
            }

            /// <summary>
            /// Example Child class.
            /// </summary>
            private class ExampleChildClass : IGeneralDevice
            {
                /// <summary>
                /// The name of the child class.
                /// </summary>
                public string Name { get; private set; }

                /// <summary>
                /// Description of the child class.
                /// </summary>
                public string Description { get; private set; }

                /// <summary>
                /// Number of milliseconds devices should wait for a reply before throwing an exception (or returning null)
                /// </summary>
                public int OperationTimeout_ms { get; set; }

                /// <summary>
                /// Child class constructor.
                /// </summary>
                public ExampleChildClass(int number)
                {
                    // The names follow the pattern ChildDevice plus a number. For example, number
                    // 1 gives "ChildDevice1".
                    this.Name = "ChildDevice" + number;
                    this.Description = "The child device at index " + number;
                    this.OperationTimeout_ms = 0;
                }
            }
        }
    }
}
