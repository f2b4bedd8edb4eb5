using System;
using System.Net;
using System.Threading;
using CALBETOR.DeviceCommunicationLibrary.XPort;

namespace CALBETOR.DeviceCommunicationLibrary.Devices {
    /// <summary>
    /// This class defines a device supervisor for XPort devices.  It uses the XPortServer to
    /// manage XPort servers.
    /// </summary>
    public class XPortSupervisor : DeviceSupervisor {
        
        /// <summary>
        /// Constructs a default XPort supervisor that is not yet running.
        /// </summary>
        public XPortSupervisor() {
            SupervisorID = "xport";
            m_XPortDeviceBuilder = new XPortBuilder();
            m_XPortServer = new XPortServer();
            m_FoundDeviceResetEvent = new AutoResetEvent(false);

            // Replies from XPort devices arrive through this handler, which creates and completes
            // devices.
            m_XPortServer.CommandReceivedEvent += OnXPortServerCommandReceivedEvent;
        }


        /// <summary>
        /// This method starts the XPort supervisor to automatically detect and supervise
        /// XPort devices.
        /// </summary>
        /// <exception cref="InvalidOperationException"></exception>
        public override void Start() {
            if (IsRunning) {
                throw new InvalidOperationException("XPortSupervisor - The supervisor is already running.");
            }
            m_XPortServer.Start();
            IsRunning = true;
        }


        /// <summary>
        /// This method halts the XPort supervisor.
        /// </summary>
        public override void Stop() {
            // Stop does not check IsRunning, so calling it twice or from the finalizer reaches the
            // server again.
            m_XPortServer.Stop();
            IsRunning = false;
        }


        /// <summary>
        /// This method starts a scan of the network for XPort devices.
        /// </summary>
        /// <exception cref="InvalidOperationException"></exception>
        public override void ScanForDevices() {
            if (!IsRunning) {
                throw new InvalidOperationException("XPortSupervisor - The supervisor must be running to scan for devices.");
            }
            Command command = new QueryFirmwareVersionCommand();
            // Sent to all devices; replies come back through OnXPortServerCommandReceivedEvent,
            // not a return value.
            m_XPortServer.Broadcast(command);
        }


        /// <summary>
        /// This method returns an XPort device at the specified IP address if such
        /// a device is available, or will submit a query to find such a device and
        /// return it after a timeout.
        /// </summary>
        /// <param name="ipAddress">The IP address to communicate with.</param>
        /// <param name="timeout_ms">The time in milliseconds to wait for a response to the query.</param>
        /// <returns></returns>
        public XPortDevice DeviceAt(IPAddress ipAddress, int timeout_ms) {
            if (!IsRunning) {
                throw new InvalidOperationException("XPortSupervisor - The supervisor must be running to scan for devices.");
            }
            DeviceUID uid = new DeviceUID(SupervisorID, ipAddress.ToString());
            // A known device is returned immediately, even if its setup is not yet finished.
            Device device = DeviceDB.Get(uid);
            if (device == null) {
                //we don't already know about this device...
                DeviceFoundEvent += OnDeviceFoundEvent;
                Command query = new QueryFirmwareVersionCommand();
                // A signal left from an earlier call is cleared before the query goes out.
                m_FoundDeviceResetEvent.Reset();
                int deadline = Environment.TickCount + timeout_ms;
                m_XPortServer.Send(query, ipAddress);
                // The AutoResetEvent is shared and signalled by any device found, so the wait can
                // end for a different device; the Get that follows confirms the one asked for, or
                // the wait goes on for the rest of the timeout.
                while (m_FoundDeviceResetEvent.WaitOne(Math.Max(0, deadline - Environment.TickCount))) {
                    device = DeviceDB.Get(uid);
                    if (device != null && device is XPortDevice) {
                        // we successfully created the device!
                        DeviceFoundEvent -= OnDeviceFoundEvent;
                        return (device as XPortDevice);
                    }
                }
                //we timed out waiting for a response...consider the device
                //as non-existant right now, and try again later.
                DeviceFoundEvent -= OnDeviceFoundEvent;
                return null;
            } else {
                return (device as XPortDevice);
            }
        }


        void OnDeviceFoundEvent(object sender, DeviceFoundEventArgs e) {
            m_FoundDeviceResetEvent.Set();
        }




        #region Event Handlers

        void OnXPortServerCommandReceivedEvent(object sender, XPortCommandReceivedEventArgs e) {
            Command cmd = e.Command;
            Device device;
            XPortDevice xpDevice;
            IPAddress ipAddress;
            DeviceUID deviceUID;
            bool isNewDevice = false;

            // query firmware version response
            if (cmd is FirmwareVersionResponse) {
                var fvResponse = cmd as FirmwareVersionResponse;
                ipAddress = e.SenderIP;
                deviceUID = new DeviceUID(SupervisorID, ipAddress.ToString());

                device = DeviceDB.Get(deviceUID);
                // A known address gets no new device or configuration query, so a repeated
                // firmware reply is ignored.
                if (device == null) {
                    xpDevice = new XPortDevice(deviceUID, e.SenderIP, fvResponse);
                    m_XPortDeviceBuilder.IntializeXPortDevice(xpDevice);
                    // The device is registered before its configuration arrives, so DeviceDB
                    // lookups can return it half built.
                    SuperviseDevice(xpDevice);

                    // ask for the standard configuration
                    cmd = new QueryStandardConfigurationCommand();
                    // The StandardConfigurationResponse branch below completes this device and
                    // raises DeviceFoundEvent.
                    m_XPortServer.Send(cmd, e.SenderIP);
                }

                // standard configuration response
            } else if (cmd is StandardConfigurationResponse) {
                StandardConfigurationResponse scResponse = cmd as StandardConfigurationResponse;
                ipAddress = e.SenderIP;
                deviceUID = new DeviceUID(SupervisorID, ipAddress.ToString());

                device = DeviceDB.Get(deviceUID);
                // A configuration reply from an unregistered address is dropped.
                if (device != null && device is XPortDevice) {
                    xpDevice = device as XPortDevice;
                    xpDevice.FinishDeviceSetup(scResponse);
                    // Marks setup as complete; until now the device keeps the status it was built
                    // with.
                    xpDevice.DeviceStatus = DeviceStatuses.Disconnected;
                    // Always true here, so a repeated configuration reply raises DeviceFoundEvent
                    // again as a new device.
                    isNewDevice = true;
                    device = xpDevice;
                    RaiseDeviceFoundEvent(xpDevice, isNewDevice);
                }

            }
        }


        #endregion



        
        #region Public Properties

        #endregion


        private XPortBuilder m_XPortDeviceBuilder;
        private XPortServer m_XPortServer;
        private AutoResetEvent m_FoundDeviceResetEvent;
    }
}
