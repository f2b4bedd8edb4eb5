using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using Advantech.Adam;
using CALBETOR.DeviceCommunicationLibrary.Devices;

namespace CALBETOR.DeviceCommunicationLibrary.Adam
{
    /// <summary>
    /// Device that talks to one ADAM-6000 series module over Modbus TCP. Only the six-channel
    /// ADAM-6060 gets past RetrieveStandardProperties; any other model is marked NotSupported and
    /// throws.
    /// </summary>
    public class Adam6000 : Device, IAdam6000
    {
        const int DefaultAdamModbusPort = 502;

        private AdamInformation m_AdamInformation;
        private int m_ModbusTCPPort;
        private AdamSocket m_AdamSocket;

        //Digital Inputs
        private int m_NumberOfDigitalInputs = 0;
        private int m_DigitalInputStartAddress;

        //Digital Outputs
        private int m_NumberOfDigitalOutputs = 0;
        private int m_DigitalOutputStartAddress;

        //Relays
        private int m_NumberOfRelays = 0;
        private int m_RelayStartAddress;

        /// <summary>
        /// Empty arrays until RetrieveStandardProperties runs, so P2PMask and DigitalInputStatus
        /// throw IndexOutOfRangeException before a successful connect.
        /// </summary>
        private bool[] m_P2PMask = new bool[0];
        private bool[] m_DigitalInputStatus = new bool[0];
        private bool[] m_RelayStatus = new bool[0];

        private AdamType m_AdamType;
        private Adam6000Type m_Adam6000Type;



    #region Public Properties

        public GenericPropertyInfo<IPAddress> IPAddressProperty { get; set; }
        public IPAddress IPAddress { get { return this.IPAddressProperty.Value; } }

        public GenericPropertyInfo<IPAddress> DefaultGatewayProperty { get; set; }
        public IPAddress DefaultGateway { get { return this.DefaultGatewayProperty.Value; } }

        public GenericPropertyInfo<IPAddress> SubnetAddressProperty { get; set; }
        public IPAddress SubnetAddress { get { return this.SubnetAddressProperty.Value; } }

        public GenericPropertyInfo<PhysicalAddress> MacAddressProperty { get; set; }
        public PhysicalAddress MacAddress { get { return this.MacAddressProperty.Value; } }

        public StringPropertyInfo FirmwareVersionProperty { get; set; }
        public string FirmwareVersion { get { return this.FirmwareVersionProperty.Value; } }

        public StringPropertyInfo ModelNameProperty { get; set; }
        public string ModelName { get { return this.ModelNameProperty.Value; } }

        public IntegerPropertyInfo P2PPortProperty { get; set; }
        public int P2PPort { get { return this.P2PPortProperty.Value; } }

        public int NumberOfDigitalInputs { get { return m_NumberOfDigitalInputs; } }
        public int NumberOfDigitalOutputs { get { return m_NumberOfDigitalOutputs; } }
        public int NumberOfRelays { get { return m_NumberOfRelays; } }

    #endregion

        public event System.EventHandler<AdamDigitalIOChangedEventArgs> DigitalInputChangedEvent;

        public AdamInformation AdamInformation
        {
            get { return m_AdamInformation; }
            set { m_AdamInformation = value; }
        }

        public override int OperationTimeout_ms
        {
            get { return base.OperationTimeout_ms; }
            set 
            { 
                // The socket is read before the base setter runs. During base construction
                // m_AdamSocket is still null, and the constructor applies the timeout to the
                // socket itself after creating it.
                AdamSocket socket = m_AdamSocket;
                base.OperationTimeout_ms = value;
                
                // Advantech API does not seem to have a timeout for talking with a device.
                // Change the timeout only if the socket has been created.
                if(socket != null)
                {
                    socket.SetTimeout(value, value, value);
                }
            }
        }

        public Adam6000(DeviceUID uid, AdamInformation adamInfo ) 
            : base(uid)
        {
            this.AdamInformation = adamInfo;
            m_ModbusTCPPort = Adam6000.DefaultAdamModbusPort;

            //Create a socket the the ADAM device.
            m_AdamSocket = new AdamSocket();
            //Set the connection timeout value.  Advantech does not have a connection timeout.
            m_AdamSocket.SetTimeout(OperationTimeout_ms, OperationTimeout_ms, OperationTimeout_ms);

            //
            //Properties
            //
            IPAddressProperty = new GenericPropertyInfo<IPAddress>();
            // The IP, MAC, gateway and subnet come from the scan result given here, not from the
            // device. Connect uses this IP, so a module that changes address needs a fresh scan.
            IPAddressProperty.Value = new IPAddress(adamInfo.IP);

            MacAddressProperty = new GenericPropertyInfo<PhysicalAddress>();
            MacAddressProperty.Value = new PhysicalAddress(adamInfo.Mac);

            DefaultGatewayProperty = new GenericPropertyInfo<IPAddress>();
            DefaultGatewayProperty.Value = new IPAddress(adamInfo.Gateway);

            SubnetAddressProperty = new GenericPropertyInfo<IPAddress>();
            SubnetAddressProperty.Value = new IPAddress(adamInfo.Subnet);

            FirmwareVersionProperty = new StringPropertyInfo();
            ModelNameProperty = new StringPropertyInfo();
            P2PPortProperty = new IntegerPropertyInfo();
        }

        #region Device API Implementation


        public GenericPropertyInfo<IPAddress> IPAddressInfo() { return new GenericPropertyInfo<IPAddress>(this.IPAddressProperty); }
        public GenericPropertyInfo<IPAddress> DefaultGatewayInfo() { return new GenericPropertyInfo<IPAddress>(this.DefaultGatewayProperty); }
        public GenericPropertyInfo<IPAddress> SubnetAddressInfo() { return new GenericPropertyInfo<IPAddress>(this.SubnetAddressProperty); }
        public GenericPropertyInfo<PhysicalAddress> MacAddressInfo() { return new GenericPropertyInfo<PhysicalAddress>(this.MacAddressProperty); }
        public StringPropertyInfo FirmwareVersionInfo() { return new StringPropertyInfo(this.FirmwareVersionProperty); }
        public StringPropertyInfo ModelNameInfo() { return new StringPropertyInfo(this.ModelNameProperty); }
        public IntegerPropertyInfo P2PPortInfo() { return new IntegerPropertyInfo(this.P2PPortProperty); }


        /// <summary>
        /// Order matters here: open the socket first, then read the model and channel layout. A
        /// failed socket leaves the status at CommunicationFailure and throws before any property
        /// is read.
        /// </summary>
        public override void Connect()
        {
            base.Connect();

            if (this.m_AdamSocket.Connect(this.IPAddress.ToString(), System.Net.Sockets.ProtocolType.Tcp, m_ModbusTCPPort))
            {
                this.DeviceStatus = DeviceStatuses.Connected;
            }
            else
            {
                this.DeviceStatus = DeviceStatuses.CommunicationFailure;
                throw new DeviceCommunicationFailureException();
            }

            //Setup the device up
            this.RetrieveStandardProperties();
        }

        /// <summary>
        /// Marks the device as disconnected and closes the socket to the ADAM device.
        /// </summary>
        public override void Disconnect()
        {
            this.DeviceStatus = DeviceStatuses.Disconnected;

            //Disconnect Advantech ADAM device
            this.m_AdamSocket.Disconnect();
        }
        
        /// <summary>
        /// A round trip that reads the module name. Success leaves the status unchanged, so a
        /// device that failed earlier is not set back to Connected here.
        /// </summary>
        public override void Ping()
        {
            string moduleName;

            if (!this.m_AdamSocket.Configuration().GetModuleName(out moduleName))
            {
                this.DeviceStatus = DeviceStatuses.CommunicationFailure;
                throw new DeviceCommunicationFailureException();
            }
        }
        
        /// <summary>
        /// Fills in the model, the channel counts and addresses, the firmware, the P2P port and the
        /// P2P mask. It also sizes m_DigitalInputStatus, so input status and events can only be
        /// used after this has run.
        /// </summary>
        public override void RetrieveStandardProperties()
        {
            this.EnsureDeviceIsConnected();

            //Get remaining properties

            this.NameProperty.Value = this.m_AdamInformation.DeviceName;
            this.DescriptionProperty.Value = this.m_AdamInformation.Description;

            //get the ADAM module type
            m_AdamType = this.m_AdamSocket.AdamSeriesType;

            string modelName;

            //From this point down, we instruct the device. At each instruction we need to check error code
            //See commands document from Advantech for details.
            var cfg = m_AdamSocket.Configuration();

            //get the module name(ex: 6051/6052/6060/6066)
            bool res = cfg.GetModuleName(out modelName);
            // Each later call to the device result is checked the same way, so one failed step
            // stops the whole retrieval part way through.
            CheckResultForCommunicationFailure(res);

            //We support 6 channel ADAMs now.
            if ((m_AdamType == AdamType.Adam6000))
            {
                // The model is matched exactly against the string the device returns, with no
                // "ADAM-" prefix, so "6060" matches and "ADAM-6060" would not.
                if (modelName == "6060")
                {
                    m_Adam6000Type = Adam6000Type.Adam6060;
                    this.ModelNameProperty.Value = "ADAM-" + modelName;
                    m_NumberOfDigitalInputs = 6;
                    // The Modbus start addresses are 1-based. Inputs begin at 0x0001 and relay
                    // coils at 0x0011, so relay channel 2 is coil 0x0013.
                    m_DigitalInputStartAddress = 0x0001;

                    m_NumberOfRelays = 6;
                    m_RelayStartAddress = 0x0011;

                    m_NumberOfDigitalOutputs = 0;
                    m_DigitalOutputStartAddress = 0x0;

                }
                else
                {
                    this.DeviceStatus = DeviceStatuses.NotSupported;
                    throw new DeviceNotSupportedException("ADAM-" + modelName + " Not supported");
                }
            }
            else
            {
                this.DeviceStatus = DeviceStatuses.NotSupported;
                throw new DeviceNotSupportedException("ADAM-" + modelName + " Not supported");
            }
                        
            // A new all-false array. The first read or P2P message after connecting raises a
            // change event only for inputs that are true.
            m_DigitalInputStatus = new bool[m_NumberOfDigitalInputs];


            //get the firmware version(ex: 1.06)
            string firmWareVersion;
            res = cfg.GetFirmwareVer(out firmWareVersion);
            CheckResultForCommunicationFailure(res);

            this.FirmwareVersionProperty.Value = firmWareVersion;



            //Set the peer-to-peer port
            int p2pPort;
            res = cfg.GetP2pGclPort(out p2pPort);
            CheckResultForCommunicationFailure(res);
            this.P2PPortProperty.Value = p2pPort;


            bool enableP2P;
            int ipCount;
            byte[] ipAddresses;
            int timeOutValue;
            byte hotStandby;
            bool[] maskList;

            //Get information about which channels are Local
            res = cfg.GetP2P_Config((m_DigitalInputStartAddress - 1),
                                    out enableP2P,
                                    out ipCount,
                                    out ipAddresses,
                                    out timeOutValue,
                                    out hotStandby,
                                    out maskList);
            CheckResultForCommunicationFailure(res);

            // The array is stored as the device returned it. Its length is not checked against the
            // input count.
            m_P2PMask = maskList; 

            //m_P2PMask saves your mask setting.
            //When false, it means that communication is done via the  Peer to Peer method.
            //When true, communication is done via the modbus TCP method.
        }

        /// <summary>
        /// Returns the IP address as a string
        /// </summary>
        /// <returns></returns>
        public override string GetAddressString()
        {
            return this.IPAddress.ToString();
        }

        public override List<PropertyInfo> StandardProperties()
        {
            List<PropertyInfo> props = base.StandardProperties();

            props.Add(IPAddressInfo());
            props.Add(DefaultGatewayInfo());
            props.Add(SubnetAddressInfo());
            props.Add(MacAddressInfo());
            props.Add(FirmwareVersionInfo());
            props.Add(ModelNameInfo());
            props.Add(P2PPortInfo());

            return props;
        }

        #endregion

        /// <summary>
        /// Raises DigitalInputChangedEvent only when the stored value actually changes, so repeated
        /// identical readings are silent. The channel must be below NumberOfDigitalInputs, or the
        /// array access throws. The handler is copied before the null check so an unsubscribe in
        /// between cannot cause a null call.
        /// </summary>
        public void UpdateDigitalInputValue(int channel, bool value)
        {
            System.EventHandler<AdamDigitalIOChangedEventArgs> handler = null;

            if (m_DigitalInputStatus[channel] != value)
            {
                m_DigitalInputStatus[channel] = value;
                handler = this.DigitalInputChangedEvent;
            }
            
            if (handler != null)
            {
                handler(this, new AdamDigitalIOChangedEventArgs(this, channel, value));
            }
        }

        /// <summary>
        /// Return for a single channel
        /// </summary>
        /// <param name="channel">0-based index of the channel</param>
        /// <returns>See P2PMask for return values</returns>
        public bool P2PMask(int channel)
        {
            return m_P2PMask[channel];
        }

        /// <summary>
        /// Return for a single channel
        /// </summary>
        /// <param name="channel">0-based index of the channel</param>
        /// <returns></returns>
        public bool DigitalInputStatus(int channel)
        {
            return m_DigitalInputStatus[channel];
        }

        public void RetrieveDigitalInputStatus()
        {
            this.EnsureDeviceIsConnected();

            bool[] statuses;
            //Do some manual calls to the Modbus interface.
            var res = m_AdamSocket.Modbus().ReadInputStatus(m_DigitalInputStartAddress, m_NumberOfDigitalInputs, out statuses);
            this.CheckResultForCommunicationFailure(res);

            // Every channel goes through UpdateDigitalInputValue, so a poll raises change events
            // in the same way P2P messages do.
            for (int i = 0; i < this.NumberOfDigitalInputs; i++)
            {
                this.UpdateDigitalInputValue(i, statuses[i]);
            }            
        }

        public void OpenRelay(int channel)
        {
            this.ActivateCoil(channel, false);
        }

        public void CloseRelay(int channel)
        {
            this.ActivateCoil(channel, true);
        }

        /// <summary>
        /// true drives the coil on (relay closed) and false drives it off (relay open). The channel
        /// is checked against NumberOfRelays before any traffic is sent.
        /// </summary>
        public void ActivateCoil(int channel, bool closeRelay)
        {
            this.EnsureDeviceIsConnected();

            this.CheckChannelForValidRelay(channel);

            bool result;            
            result = m_AdamSocket.Modbus().ForceSingleCoil(m_RelayStartAddress + channel, closeRelay); 
            this.CheckResultForCommunicationFailure(result);            
        }

        /// <summary>
        /// This requests a the relay status to check that the relay is in the state expected.
        /// </summary>
        /// <param name="channel">the channel of the relay to check</param>
        /// <returns>the state of the relay, true=closed; false=open</returns>
        public bool CheckRelay(int channel)
        {
            //check only one 'coil'
            return this.ReadCoils(channel, 1)[0];
        }

        /// <summary>
        /// Allows for the checking of the state of one or more relays.
        /// </summary>
        /// <param name="channel">the first channel to check;  zero based</param>
        /// <param name="numberOfCoils">the number of relays to check; checks in consecutive order from the first channel</param>
        /// <returns>status of the relays checked</returns>
        public bool[] ReadCoils(int channel, int numberOfCoils)
        {
            this.EnsureDeviceIsConnected();

            // Only the first channel is range-checked. numberOfCoils is passed to the device
            // unchecked, so channel + numberOfCoils can run past the last relay.
            this.CheckChannelForValidRelay(channel);

            bool result;
            Boolean[] relayStatus;

            //read status of 'coils' from card starting at "channel", which translates into  an absolute address
            //'numberOfCoils' are checked.
            result = m_AdamSocket.Modbus().ReadCoilStatus(m_RelayStartAddress + channel, numberOfCoils, out relayStatus);
            this.CheckResultForCommunicationFailure(result);

            return relayStatus;
        }

        /// <summary>
        /// Valid relay channels are 0 to NumberOfRelays - 1. Before properties are retrieved
        /// NumberOfRelays is 0, so every channel is rejected.
        /// </summary>
        private void CheckChannelForValidRelay(int channel)
        {
            //check for valid relay channel number ranges from 0 to NumberOfRelays - 1
            if (channel < 0 || channel >= this.NumberOfRelays)
            {
                throw new ArgumentOutOfRangeException("channel");
            }
        }        

    }

}
