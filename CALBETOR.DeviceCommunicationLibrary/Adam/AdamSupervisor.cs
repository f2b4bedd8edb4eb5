using System;
using System.Collections;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Advantech.Adam;
using CALBETOR.DeviceCommunicationLibrary.Devices;
using CALBETOR.UtilitiesLibrary.Net;

namespace CALBETOR.DeviceCommunicationLibrary.Adam
{
    /// <summary>
    /// Discovers ADAM modules, registers them in DeviceDB keyed by IP, and listens on one UDP port
    /// for peer-to-peer input messages from every module.
    /// </summary>
    public class AdamSupervisor : DeviceSupervisor
    {
        private int m_PreferredP2PPort;
        private Adam6000Builder m_AdamDeviceBuilder;

        private UDPServer m_AdamP2PServer;

        public event EventHandler FinishedFindingDevicesEvent;

        /// <summary>
        /// Reports the port actually bound while the server runs, otherwise the port that will be
        /// used on the next restart.
        /// </summary>
        public int P2PPort
        {
            get 
            {
                if (m_AdamP2PServer.IsRunning)
                {
                    return this.m_AdamP2PServer.Port;
                }

                return m_PreferredP2PPort;
            }
        }


        /// <summary>
        /// Default Constructor
        /// </summary>
        public AdamSupervisor()
        {
            //Supervisor ID
            SupervisorID = "adam";

            m_AdamDeviceBuilder = new Adam6000Builder();

            m_PreferredP2PPort = 1025;
            m_AdamP2PServer = UDPManager.GetServer(m_PreferredP2PPort);
            m_AdamP2PServer.ReceivedDataEvent += OnAdamP2PServerReceivedDataEvent;
        }

        /// <summary>
        /// Datagrams are matched to devices by the sender IP. Messages from unknown senders, from
        /// devices that are not connected, or that fail verification are dropped. Only channels
        /// that both the message and the device cover are applied.
        /// </summary>
        private void OnAdamP2PServerReceivedDataEvent(object sender, NetworkDataReceivedEventArgs e)
        {
            Adam6000 device = this.FindAdamDevice(e.SenderIP);

            if (device != null && device.IsConnected && Adam6000P2PData.VerifyP2PBytes(e.Data))
            {
                Adam6000P2PData p2pData = new Adam6000P2PData(e.Data);

                for (int i = 0; i < device.NumberOfDigitalInputs; i++)
                {
                    if (p2pData.ChannelValid(i))
                    {
                        device.UpdateDigitalInputValue(i, p2pData.DigitalInput(i));
                    }
                }
            }
        }

        private Adam6000 FindAdamDevice(IPAddress deviceIP)
        {
            Device device;
            Adam6000 foundDevice = null;

            // The lookup key must be built exactly as in ProcessFoundDevice (supervisor ID plus
            // the IP text), or P2P messages will never find their device.
            DeviceUID deviceID = new DeviceUID(this.SupervisorID, deviceIP.ToString());            
            device = this.DeviceDB.Get(deviceID);

            if (device != null && device is Adam6000)
                foundDevice = device as Adam6000;

            return foundDevice;
        }

        /// <summary>
        /// Sets the peer to peer port and restarts the p2p server if it is running.
        /// Note: If the given port fails, the server will stay on the current port.
        /// </summary>
        /// <param name="p2pPort">1 to 65535 if valid</param>
        /// <returns>True if the port was successfully set, false otherwise</returns>
        public bool SetP2PPort(int p2pPort)
        {
            bool result = true;
            UDPServer oldServer = m_AdamP2PServer;
            bool running = oldServer.IsRunning;
            try
            {
                // The preferred port is stored even if binding fails, so the P2PPort getter
                // reports it once the server is no longer running.
                m_PreferredP2PPort = p2pPort;

                // A stopped supervisor takes the new port too, so its next Start listens on it.
                if (running)
                    m_AdamP2PServer.Stop();
                // The handler is moved off the old server before the new one is fetched, so a
                // server that UDPManager shares does not get a second subscription.
                m_AdamP2PServer.ReceivedDataEvent -= OnAdamP2PServerReceivedDataEvent;
                m_AdamP2PServer = UDPManager.GetServer(p2pPort);
                m_AdamP2PServer.ReceivedDataEvent += OnAdamP2PServerReceivedDataEvent;
                if (running)
                    m_AdamP2PServer.Start();
            }
            catch (SocketException)
            {
                // The server stays on the current port.
                m_AdamP2PServer.ReceivedDataEvent -= OnAdamP2PServerReceivedDataEvent;
                m_AdamP2PServer = oldServer;
                m_AdamP2PServer.ReceivedDataEvent += OnAdamP2PServerReceivedDataEvent;
                m_AdamP2PServer.Start();
                result = false;
            }

            return result;
        }

        #region Supervisor API Implementation
    
        public override void Start()
        {
            if (this.IsRunning)
            {
                throw new InvalidOperationException("AdamSupervisor - The supervisor is allready runing.");
            }            

            //Start our p2p server so we can listen for status updates from ADAMS
            m_AdamP2PServer.Start();

            this.IsRunning = true;
        }

        public override void Stop()
        {
            m_AdamP2PServer.Stop();

            this.IsRunning = false;
        }

        /// <summary>
        /// Call to scan the network for Adam Supervisors.
        /// </summary>
        public override void ScanForDevices()
        {
            if (!this.IsRunning)
            {
                throw new InvalidOperationException("AdamSupervisor - The supervisor must be running to scan for devices.");
            }

            //Run advantech scan
            ArrayList adamDeviceList;
            // A blocking broadcast scan that lasts up to DeviceScanTimeout_ms. Entries that are
            // not AdamInformation arrive here as null and are skipped.
            AdamSocket.GetAdamDeviceList(this.DeviceScanTimeout_ms, out adamDeviceList);

            //Add these devices to the db...
            foreach (Object adam in adamDeviceList)
            {
                this.ProcessFoundDevice(adam as AdamInformation);
            }

            // Raised after every scan, even one that found nothing.
            EventHandler handler = this.FinishedFindingDevicesEvent;
            if (handler != null)
            {
                handler(this, new EventArgs());
            }
        }

        #endregion

        /// <summary>
        /// A new IP creates and registers a device and raises DeviceFoundEvent. A known but
        /// unconnected ADAM is only reset to Disconnected so it can be tried again, and no event is
        /// raised for known devices.
        /// </summary>
        private void ProcessFoundDevice(AdamInformation adamInfo)
        {
            Device device;
            Adam6000 adamDevice;
            IPAddress ipAddress;
            DeviceUID deviceUID;
            bool deviceFound = false;
            
            if (adamInfo == null)
            {
                return;
            }

            ipAddress = new IPAddress(adamInfo.IP);

            deviceUID = new DeviceUID(this.SupervisorID, ipAddress.ToString());
            device = this.DeviceDB.Get(deviceUID);

            if (device == null)
            {
                adamDevice = new Adam6000(deviceUID, adamInfo);
                // SuperviseDevice below sets this same timeout again.
                adamDevice.OperationTimeout_ms = this.DefaultOperationTimeout_ms;

                //Prepare for easier management
                this.m_AdamDeviceBuilder.InitializeAdamDevice(adamDevice);
                
                adamDevice.DeviceStatus = DeviceStatuses.Disconnected;
                deviceFound = true;
                this.SuperviseDevice(adamDevice);

                device = adamDevice;
            }
            //If the device was already found, and isn't connected, assume that it wasn't supported at
            //device creation (the IP), but has changed.  Change its status to Disconnected and try again.
            else if(device is Adam6000 && !device.IsConnected)
            {
                adamDevice = device as Adam6000;
                adamDevice.DeviceStatus = DeviceStatuses.Disconnected;
            }

            this.RaiseDeviceFoundEvent(device, deviceFound);
        }    

    }
}
