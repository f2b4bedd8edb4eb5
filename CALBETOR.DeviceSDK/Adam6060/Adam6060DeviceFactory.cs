using System;
using System.Collections.Generic;
using System.Threading;
using System.Net;
using CALBETOR.DeviceSDK.Services;
using CALBETOR.DeviceCommunicationLibrary.Devices;
using CALBETOR.DeviceCommunicationLibrary.Adam;

namespace CALBETOR.DeviceSDK.Adam6060
{
    #region Adam6060 Device Factory class

    /// <summary>
    /// This class provides a unified interface for utilizing many of
    /// the internal device comms library classes.
    /// 
    /// This specific class is for interfacing the Adam6060
    /// Network Device.
    /// </summary>
    public class Adam6060DeviceFactory : IDeviceFactory
    {

        #region Private Members

        /// <summary>
        /// This is the search engine for the network to search for the
        /// Adam 6060 device.
        /// </summary>
        private AdamSupervisor m_Supervisor;

        /// <summary>
        /// This is signaled when a search of the network for
        /// Adam 6060 devices has finished.
        /// </summary>
        private AutoResetEvent m_SynchronousScanFinished;

        #endregion

        #region Public Methods

        /// <summary>
        /// This will provide a unique name so that when multiple
        /// device factories are created I know it's me.
        /// </summary>
        public string FactoryID
        {
            // Fixed lowercase identifier that distinguishes this factory when several factories
            // are in use.
            get { return "adam6060devicefactory"; }
        }

        /// <summary>
        /// Constructor for the factory class
        /// </summary>
        public Adam6060DeviceFactory()
        {
            // Create stuff needed to synchronize the search event
            this.m_SynchronousScanFinished = new AutoResetEvent(false);

            // Create the supervisor class that searchs the network
            this.m_Supervisor = new AdamSupervisor();
            // The supervisor stores found devices in this database, and ScanForDevices reads its
            // results from it.
            this.m_Supervisor.DeviceDB = new DeviceDatabase();
            this.m_Supervisor.DeviceFoundEvent += new EventHandler<DeviceFoundEventArgs>(OnDeviceFoundEvent);
            // Signals the wait handle so a blocked ScanForDevices can return before its timeout.
            this.m_Supervisor.FinishedFindingDevicesEvent += new EventHandler(OnFinishedFindingDevicesEvent);
            // The supervisor is started once here and stays running for the life of the factory.
            this.m_Supervisor.Start();
        }

        /// <summary>
        /// This will search the network for Adam 6060 devices.
        /// All findings are stored in the DevicesDatabase class.
        /// 
        /// This is a Blocking call for the timeout time given.
        /// </summary>
        /// <param name="timeout_ms">Time to wait to search for Adam6060 devices.</param>
        /// <returns>List of IGeneralDevices</returns>
        public IList<IGeneralDevice> ScanForDevices(int timeout_ms)
        {
            // start a device search
            this.m_Supervisor.ScanForDevices();

            // wait until either the search is finished or a timeout has occured
            this.m_SynchronousScanFinished.WaitOne(timeout_ms);

            // Convert the individual Adam6060 Device Objects
            // to a Device Wrapper for the downstream layers.
            IList<IGeneralDevice> returnValues = new List<IGeneralDevice>();
            // Every device in the database is returned, including any found by earlier scans, even
            // when the wait timed out.
            foreach (Device d in this.m_Supervisor.DeviceDB.GetAll())
            {
                // The as cast gives null for a device that is not an Adam6000, and the resulting
                // wrapper then fails in its constructor.
                returnValues.Add(new Adam6060Device(d as Adam6000));
            }

            // Each call builds new wrappers, so the same device is a different object on every
            // scan.
            return returnValues;

        }

        public IGeneralDevice DeviceAt(IPAddress ipAddress, int timeout_ms)
        {
            throw new NotImplementedException();
        }

        #endregion

        #region Private Events

        /// <summary>
        /// This event is raised as devices are found on the network.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnDeviceFoundEvent(object sender, DeviceFoundEventArgs e)
        {
            // Do nothing.  The Adam supervisor automatically adds this
            // to the Database.
        }

        private void OnFinishedFindingDevicesEvent(object sender, EventArgs e)
        {
            // An auto reset event, so a finish signalled while no scan is waiting stays set and
            // lets the next scan return at once.
            this.m_SynchronousScanFinished.Set();
        }


        #endregion
    }
    #endregion
}
