using System;
using System.Collections.Generic;
using CALBETOR.DeviceCommunicationLibrary.Devices;
using CALBETOR.UtilitiesLibrary.Extensions;

namespace CALBETOR.DeviceCommunicationLibrary.Devices {
    /// <summary>
    /// This class defines a DeviceSupervisor, which searches out devices of a particular type.
    /// </summary>
    public abstract class DeviceSupervisor {

        /// <summary>
        /// This method serves as the default constructor to build a new DeviceSupervisor.  Child
        /// classes are responsible for providing the Supervisor ID into this constructor for
        /// proper functioning.
        /// </summary>
        public DeviceSupervisor() {
            IsRunning = false;
            DefaultOperationTimeout_ms = 1000;
            DeviceScanTimeout_ms = 500;
        }


        /// <summary>
        /// The finalizer calls the abstract Stop, so derived Stop methods run on the finalizer
        /// thread and must tolerate partly built or already stopped state.
        /// </summary>
        ~DeviceSupervisor() {
            this.Stop();
        }


        #region Protected Methods

        /// <summary>
        /// Can be called to raise the DeviceFoundEvent within child classes.
        /// </summary>
        /// <param name="device">The device corresponding to the event.</param>
        /// <param name="isNewDevice">True if this is a new device or false if this device already exists within the database.</param>
        protected void RaiseDeviceFoundEvent(IDevice device, bool isNewDevice) {
            // The event field is passed directly; its subscribers are invoked through
            // AsyncSafeInvoke.
            DeviceFoundEvent.AsyncSafeInvoke(this, new DeviceFoundEventArgs(device, isNewDevice));
        }


        /// <summary>
        /// This method is called within a DeviceFoundEvent to supervise a device.  This method
        /// registers a device as being supervised and raises the device found event.
        /// </summary>
        /// <param name="device">The new device to be supervised.</param>
        protected virtual void SuperviseDevice(Device device) {
            // The Add result is ignored, so a duplicate UID still gets the delete handler attached
            // to this instance.
            DeviceDB.Add(device);
            device.NotifyDeleteEvent += OnDeviceNotifyDeleteEvent;
        }


        /// <summary>
        /// This method causes the supervisor to forget about the device.
        /// </summary>
        /// <param name="device">The device to delete.</param>
        protected virtual void DeleteDevice(Device device) {
            // Disconnect first, while the status still reads Connected, since Disconnect may rely
            // on that state.
            if (device.IsConnected) {
                device.Disconnect();
            }
            // The status is set to Deleted before removal so threads still holding the device see
            // it is gone and Connect refuses it.
            device.DeviceStatus = DeviceStatuses.Deleted;
            DeviceDB.Remove(device.UID);
        }
        #endregion


        #region Private Methods

        void OnDeviceNotifyDeleteEvent(object sender, NotifySupervisorEventArgs<object> e) {
            // Uses the device carried in the event arguments, not the sender.
            DeleteDevice(e.Device);
        }
        #endregion


        #region Public Methods

        /// <summary>
        /// This method causes the supervisor to start searching for and supervising devices.
        /// </summary>
        public abstract void Start();


        /// <summary>
        /// This method causes the supervisor to stop seaerching for and supervising devices.
        /// </summary>
        public abstract void Stop();


        /// <summary>
        /// This method causes the supervisor to search for devices.  Repeated calls or calling
        /// this method while device queries is in progress should not cause an error to be reported.
        /// </summary>
        public abstract void ScanForDevices();
        #endregion


        #region Public Properties
        /// <summary>
        /// This event is raised when a device is found.
        /// </summary>
        public event EventHandler<DeviceFoundEventArgs> DeviceFoundEvent;


        /// <summary>
        /// Indicates if the device supervisor is running and supervising devices.
        /// </summary>
        public bool IsRunning { get; protected set; }


        /// <summary>
        /// Specifies the default time in milliseconds after which communications with a device should
        /// be deemed to have failed.  The default value is 1000.
        /// </summary>
        public int DefaultOperationTimeout_ms {
            get {
                return m_DefaultOperationTimeout_ms;
            }
            set {
                if (value < 0) {
                    throw new ArgumentOutOfRangeException("DefaultOperationTimeout_ms", "Operation timeout cannot be negative");
                }
                m_DefaultOperationTimeout_ms = value;
            }
        }


        /// <summary>
        /// Gets or sets the default time in milliseconds which the supervisor will wait following
        /// a request to query the network for devices before returning a result saying that no
        /// devices were found.
        /// </summary>
        public int DeviceScanTimeout_ms {
            get {
                return m_DeviceScanTimeout_ms;
            }
            set {
                if (value < 0) {
                    throw new ArgumentOutOfRangeException("DeviceScanTimeout_ms", "DeviceScanTimeout_ms cannot be negative");
                }
                m_DeviceScanTimeout_ms = value;
            }
        }


        /// <summary>
        /// Indicates if the device supervisor is scanning for devices.
        /// </summary>
        public bool IsScanningForDevices { get; protected set; }


        /// <summary>
        /// The unique identifier for this supervisor.  When Supervising multiple networks, this maybe be the
        /// interface or network adapter name.  This value must be set in the constructor of child classes.
        /// </summary>
        protected string SupervisorID { 
            get { 
                return m_SupervisorID; 
            } 
            set { 
                m_SupervisorID = value; 
            } 
        }


        /// <summary>
        /// Gets or sets the device database.  Supervisors must have their own device databases, but multiple
        /// supervisors can use the same device database.  That is, device databases can be shared across
        /// Supervisors if they belong in the same devices databases.  When supervisors update their own databases
        /// they must either exclusively lock the database to prevent collisions, or simply never remove
        /// devices.  In either case, never remove a device that is connected unless the device status
        /// depicts a different status, else threads that interact with the device that depend on this state
        /// will fail consistantly thereafter.
        /// </summary>
        public DeviceDatabase DeviceDB {
            // Nothing in this class assigns DeviceDB, so derived classes must set it before any
            // device is supervised, or DeviceDB calls throw NullReferenceException.
            get {
                return m_DeviceDB;
            }
            set {
                if (value == null) {
                    throw new ArgumentNullException("DeviceDB");
                }
                m_DeviceDB = value;
            }
        }
        #endregion

        

        #region Private Fields

        /// <summary>
        /// The unique identifier of the supervisor.
        /// </summary>
        private string m_SupervisorID;

        /// <summary>
        /// Contains the device database in use in this Supervisor.
        /// </summary>
        private DeviceDatabase m_DeviceDB;

        /// <summary>
        /// The default operation timeout for the supervisor
        /// </summary>
        private int m_DefaultOperationTimeout_ms;

        /// <summary>
        /// The default device scan timeout.
        /// </summary>
        private int m_DeviceScanTimeout_ms; 

        #endregion


    }
}
