using System;
using System.Collections.Generic;

using CALBETOR.DeviceCommunicationLibrary.Devices;

using CALBETOR.UtilitiesLibrary.IO.Logging;
using System.Threading;
using CALBETOR.UtilitiesLibrary.Net;

namespace CALBETOR.DeviceCommunicationLibrary.MOXA
{
    /// <summary>
    /// Event handler for Devices
    /// </summary>
    public class MoxaSupervisor : DeviceSupervisor
    {
        /// <summary>
        /// An event raised by the Moxa Supervisor when it has finished finding all
        /// of the devices on the network.
        /// </summary>
        public event EventHandler FinishedFindingDevicesEvent;
        
        #region members

        //Addressing info
        byte[] m_udpSearchData = new byte[] { 0x01, 0x00, 0x00, 0x08, 0x00, 0x00, 0x00, 0x00 };
        
        /// <summary>
        /// This is written by the scanning thread and read by the UDP receive handler without a
        /// lock.
        /// </summary>
        bool m_isScanning;
        UDPServer m_Server;

        AutoResetEvent m_ScanHasFinished;
        IList<System.Net.IPAddress> m_FoundIPAddresses;

        #endregion

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="MoxaSupervisor"/> class.
        /// </summary>
        public MoxaSupervisor()
        {
            SupervisorID = "moxa";
            
            m_ScanHasFinished = new AutoResetEvent(false);

            // Both the replies and the broadcast use port 13000 on the server; the broadcast is
            // sent to port 4800.
            m_Server = UDPManager.GetServer(13000);
            m_Server.ReceivedDataEvent += new EventHandler<NetworkDataReceivedEventArgs>(OnServerReceivedDataEvent);
            
            //Moxa DLL requires this call to initialize.
            MXIO_CS.MXEIO_Init();
            
        }

        #endregion

        #region Start/Stop

        /// <summary>
        /// Starts this Moxa supervisor.
        /// </summary>
        /// <exception cref="System.InvalidOperationException">Thrown if the supervisor is already running.</exception>
        public override void Start()
        {
            if (IsRunning)
                throw new System.InvalidOperationException("MoxaSupervisor - The supervisor is already running.");

            m_Server.Start();
            IsRunning = true;
        }

        /// <summary>
        /// Stops this Moxa supervisor.
        /// </summary>
        public override void Stop()
        {
            m_Server.Stop();
            IsRunning = false;
        }
        #endregion

        #region ScanForDevices/Found/Ready
        /// <summary>
        /// Scans for devices.
        /// </summary>
        /// <exception cref="System.InvalidOperationException">Thrown if the supervisor isn't running.</exception>
        public override void ScanForDevices()
        {   
            if (!this.IsRunning)
                throw new InvalidOperationException("AdamSupervisor - The supervisor must be running to scan for devices.");

            //Reset
            m_isScanning = true;
            // A new list is made for each scan, so only replies to this broadcast are processed.
            m_FoundIPAddresses = new List<System.Net.IPAddress>();
            
            //Announce who we are to all devices on the network. 
            m_Server.BroadcastIPv4(m_udpSearchData, 4800);
            // Nothing here sets m_ScanHasFinished, so this always waits the full 5 seconds.
            m_ScanHasFinished.WaitOne(5000);
            
            //Replies received after the 5 second wait are no longer recorded (see OnServerReceivedDataEvent).
            m_isScanning = false;

            // The lock is taken on the list itself, which the receive handler also locks, so late
            // adds are serialized with this loop.
            lock (m_FoundIPAddresses)
            {
                foreach (System.Net.IPAddress moxaIP in m_FoundIPAddresses)
                {
                    ProcessFoundDevice(moxaIP);
                }
            }
        }

        private void ProcessFoundDevice(System.Net.IPAddress moxaIP)
        {
            if(moxaIP == null)
            {
                return;
            }
            
            DeviceUID deviceUID = new DeviceUID(this.SupervisorID, moxaIP.ToString());
            Device device = this.DeviceDB.Get(deviceUID);
            
            bool foundNewDevice = false;

            if (device == null)
            {
                MoxaIoLogic moxaDevice = new MoxaIoLogic(deviceUID, moxaIP);
                moxaDevice.OperationTimeout_ms = this.DefaultOperationTimeout_ms;
                moxaDevice.DeviceStatus = DeviceStatuses.Disconnected;

                foundNewDevice = true;

                SuperviseDevice(moxaDevice);

                device = moxaDevice;
            }
            else
            {
                // An existing device that is not connected is reset to Disconnected before the
                // found event is raised.
                if (device is MoxaIoLogic && !device.IsConnected)
                {
                    MoxaIoLogic moxaDevice = device as MoxaIoLogic;
                    moxaDevice.DeviceStatus = DeviceStatuses.Disconnected;
                }
            }

            RaiseDeviceFoundEvent(device, foundNewDevice);
        }

        /// <summary>
        /// Called when the server receives data for different Moxa devices, the communication expectation is
        /// that each device would reply if it has information available.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="e">The NetworkDataReceivedEventArgs which includes information.</param>
        private void OnServerReceivedDataEvent(object sender, NetworkDataReceivedEventArgs e)
        {
            // This check runs twice, before and inside the lock, so replies arriving outside a
            // scan are dropped without taking the lock.
            if (m_FoundIPAddresses != null 
                && m_isScanning)
            {
                lock (m_FoundIPAddresses)
                {
                    if (m_FoundIPAddresses != null
                        && m_isScanning)
                    {
                        m_FoundIPAddresses.Add(e.SenderIP);
                    }
                }
            }

        }
        #endregion
    }
}
