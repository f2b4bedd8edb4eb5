using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using CALBETOR.DeviceCommunicationLibrary.MOXA;
using CALBETOR.DeviceSDK.Input;
using CALBETOR.DeviceSDK.Output;
using CALBETOR.DeviceSDK.Connect;
using CALBETOR.UtilitiesLibrary.Extensions;

namespace CALBETOR.DeviceSDK.MOXA
{
    #region Device Interfaces Implementing Class

    /// <summary>
    /// Adapter that exposes a MoxaIoLogic unit through the SDK device interfaces, forwarding I/O
    /// calls to it.
    /// </summary>
    internal class MoxaIOE1KDevice : IMoxaIOE1KDevice, IDigitalInputDevice, IDigitalOutputDevice, INetConnectDevice
    {
        private MoxaIoLogic m_IoLogic;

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
        public event EventHandler<System.Net.DownloadDataCompletedEventArgs> NetRecievedDataEvent;

        #endregion
        #region IDigitalInputDevice
        /// <summary>
        /// Occurs when a digital input has changed.
        /// </summary>
        public event EventHandler<DigitalChangedEventArgs> DigitalInputChangedEvent;
        #endregion
        #region IDigitalOutputDevice
        /// <summary>
        /// Occurs when a digital output has changed.
        /// </summary>
        public event EventHandler<DigitalChangedEventArgs> DigitalOutputChangedEvent;
        #endregion

        /// <summary>
        /// Gets the name of the device
        /// </summary>
        /// <value>Device's name.</value>
        /// <remarks> Name is always equal to the serial number.</remarks>
        public string Name
        {
            get
            {
                return this.m_IoLogic.Name;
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
                return this.m_IoLogic.Description;
            }
        }

        /// <summary>
        /// The time limit (in milliseconds) for operations involving the device
        /// </summary>
        public int OperationTimeout_ms { get; set; }

        /// <summary>
        /// Gets a value indicating whether this instance can connect.
        /// </summary>
        /// <value><c>true</c> if this instance can connect; otherwise, <c>false</c>.</value>
        public bool CanConnect { get; set; }

        /// <summary>
        /// Gets a value indicating whether this instance can ping.
        /// </summary>
        /// <value><c>true</c> if this instance can ping; otherwise, <c>false</c>.</value>
        public bool CanPing { get; set; }

        /// <summary>
        /// Gets a value indicating whether this device is connected.
        /// </summary>
        /// <value><c>true</c> if this instance is connected; otherwise, <c>false</c>.</value>
        public bool IsConnected
        {
            get
            {
                return this.m_IoLogic.IsConnected;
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
                // 500 milliseconds.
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
                // 14 minutes 30 seconds, that is 870000 milliseconds.
                return new TimeSpan(0, 0, 14, 30, 0);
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
                // Always false, so the ping upkeep interval and failure count stored here never
                // reach the unit.
                return false;
            }
        }

        /// <summary>
        /// Gets or sets the ping upkeep interval.  
        /// </summary>
        /// <value>The maximum number of failed pings.</value>
        public TimeSpan PingUpkeepInterval { get; set; }

        /// <summary>
        /// Gets or sets the maximum number of failed pings to get before the device terminates the connection.
        /// </summary>
        /// <value>The maximum number of failed pings.</value>
        public int MaximumFailedUpkeepPings { get; set; }

        /// <summary>
        /// Gets the device communication IP address.
        /// </summary>
        /// <value>The IP address the device can communicate through.</value>
        public IPAddress IPAddress
        {
            get
            {
                return m_IoLogic.IPAddr;
            }
        }

        /// <summary>
        /// Gets the device listening port.
        /// </summary>
        /// <value>The listening port the device can be reached on.</value>
        public int ListeningPort
        {
            get
            {
                // Always 0; no port is read from the unit.
                return 0;
            }
        }

        /// <summary>
        /// Gets the communicating port.
        /// </summary>
        /// <value>The communicating port.</value>
        public int CommunicatingPort
        {
            get
            {
                return 0;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance supports TCP.
        /// </summary>
        /// <value><c>true</c> if supports TCP; otherwise, <c>false</c>.</value>
        public bool SupportsTCP { get; set; }

        /// <summary>
        /// Gets a value indicating whether this instance supports UDP.
        /// </summary>
        /// <value><c>true</c> if supports UDP; otherwise, <c>false</c>.</value>
        public bool SupportsUDP { get; set; }

        /// <summary>
        /// Gets the number of digital inputs on the device.
        /// </summary>
        /// <value>The number of inputs.</value>
        public int NumberOfDigitalInputs
        {
            get
            {
                return m_IoLogic.NumberOfDigitalInputs;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance can read digital inputs.
        /// </summary>
        /// <value>
        /// <c>true</c> if it can read inputs; otherwise, <c>false</c>.
        /// </value>
        public bool CanReadDigitalInputs { get; private set; }

        /// <summary>
        /// Gets the number of digital outputs on the device.
        /// </summary>
        /// <value>The number of outputs.</value>
        public int NumberOfDigitalOutputs
        {
            get
            {
                return m_IoLogic.NumberOfDigitalOutputs;
            }
        }

        #region IDigitalOutputDevice
        /// <summary>
        /// Gets a value indicating whether this instance can set digital outputs.
        /// </summary>
        /// <value>
        /// <c>true</c> if it can set outputs; otherwise, <c>false</c>.
        /// </value>
        public bool CanSetDigitalOutput { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this instance can check digital outputs.
        /// </summary>
        /// <value>
        /// <c>true</c> if it can check outputs; otherwise, <c>false</c>.
        /// </value>
        public bool CanCheckDigitalOutput { get; private set; }
        #endregion

        public MoxaIOE1KDevice(MoxaIoLogic moxa)
        {
            m_IoLogic = moxa;
            // All capability flags are set true unconditionally, without asking the unit what it
            // supports.
            CanCheckDigitalOutput = true;
            CanConnect = true;
            CanPing = true;
            CanReadDigitalInputs = true;
            CanSetDigitalOutput = true;
            SupportsTCP = true;
            SupportsUDP = true;
        }

        #region IGeneralDevice Overrides
        #region INetConnectDevice Method Overrides
        /// <summary>
        /// Connects the device.
        /// </summary>
        public void NetConnect()
        {
            m_IoLogic.Connect();
            // Raised after Connect returns; if Connect throws, no event is raised.
            NetConnectedEvent.SafeInvoke<EventArgs>(this, EventArgs.Empty);
        }

        /// <summary>
        /// Disconnects the device.
        /// </summary>
        public void NetDisconnect()
        {
            m_IoLogic.Disconnect();
            NetDisconnectedEvent.SafeInvoke<EventArgs>(this, EventArgs.Empty);
        }

        /// <summary>
        /// Pings the device.
        /// </summary>
        /// <returns></returns>
        public bool NetPing()
        {
            // The unit is never contacted; the response event is raised and true returned on every
            // call.
            NetPingResponseEvent.SafeInvoke<EventArgs>(this, EventArgs.Empty);
            return true; //fake
        }
        #endregion
        #region IDigitalInputDevice Method Overrides
        /// <summary>
        /// Reads the digital input.
        /// </summary>
        /// <param name="inputIndex">Index of the input.</param>
        /// <returns></returns>
        public bool ReadDigitalInput(int inputIndex)
        {
            // An out-of-range index or a lost connection throws, as CheckDigitalOutput does, so no
            // input is reported off that was not read.
            return m_IoLogic.ReadInput(inputIndex);
        }
        #endregion
        #region IDigitalOutputDevice Method Overrides
        /// <summary>
        /// Reads the status of a digital output
        /// </summary>
        /// <param name="outputIndex">Index of the output.</param>
        /// <returns></returns>
        public bool CheckDigitalOutput(int outputIndex)
        {
            // As in ReadDigitalInput, exceptions from the unit propagate to the caller here.
            return m_IoLogic.ReadOutput(outputIndex);
        }

        /// <summary>
        /// Sets the digital output to true.
        /// </summary>
        /// <param name="outputIndex">Index of the output.</param>
        /// <param name="newValue">The new value.</param>
        public void SetDigitalOutput(int outputIndex, bool newValue)
        {
            m_IoLogic.SetOutput(outputIndex, newValue);
        }
        #endregion
        #region Object Method Overrides
        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>A string that represents the current object.</returns>
        public override string ToString()
        {
            // Throws NullReferenceException if the unit has no IP address.
            return "moxa:" + this.IPAddress.ToString();
        }

        #endregion
        #endregion
    }

    #endregion

    /// <summary>
    /// MoxaIOE1KDeviceFactory
    /// </summary>
    public class MoxaIOE1kDeviceFactory : Services.IDeviceFactory
    {
        private MoxaSupervisor m_Supervisor;

        #region IDeviceFactory interface
        /// <summary>
        /// Gets the factory ID.
        /// </summary>
        /// <value>The factory ID.</value>
        public string FactoryID
        {
            get { return "moxaioe1kdevicefactory"; }
        }

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="MoxaIOE1kDeviceFactory"/> class.
        /// </summary>
        public MoxaIOE1kDeviceFactory()
        {
            // The supervisor is created and started in the constructor, so merely building the
            // factory begins background discovery.
            m_Supervisor = new MoxaSupervisor();
            m_Supervisor.DeviceDB = new DeviceCommunicationLibrary.Devices.DeviceDatabase();
            m_Supervisor.DeviceFoundEvent += OnDeviceFoundEvent;
            m_Supervisor.Start();
        }


        public IList<IGeneralDevice> ScanForDevices(int timeout_ms)
        {
            // timeout_ms is not passed on; the list returned is whatever the database holds when
            // this call returns.
            m_Supervisor.ScanForDevices();

            IList<IGeneralDevice> devices = new List<IGeneralDevice>();
            
            foreach (var item in m_Supervisor.DeviceDB.GetAll())
            {
                // An entry that is not a MoxaIoLogic becomes null here, and the wrapper then fails
                // on first use.
                devices.Add(new MoxaIOE1KDevice(item as MoxaIoLogic));
            }
            
            return devices;
        }

        public IGeneralDevice DeviceAt(IPAddress ipAddress, int timeout_ms)
        {
            throw new NotImplementedException();
        }

        private void OnDeviceFoundEvent(object sender, DeviceCommunicationLibrary.Devices.DeviceFoundEventArgs e)
        {
            
        }
    }
}
