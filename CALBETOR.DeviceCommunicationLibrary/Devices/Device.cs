using System;
using System.Collections.Generic;
using System.Linq;

namespace CALBETOR.DeviceCommunicationLibrary.Devices {
    /// <summary>
    /// This class provides a representation of an arbitrary device and defines some commonly used
    /// operations that must be implemented.  A "device" is any concrete instantiation of a physical
    /// device that exists and can be communicated with. Examples include USB devices, IDC100 boards,
    /// XPort devices, cameras, motors, and other computers running custom software.
    /// </summary>
    public abstract class Device : IDevice {

        /// <summary>
        /// Builds a new device abstraction...this class is meant to be abstract.
        /// </summary>
        /// <param name="uid">The unqiue ID of the device.</param>
        public Device(DeviceUID uid) {
            // Set through the UID setter so a null uid throws ArgumentNullException here.
            UID = uid;
            OperationTimeout_ms = 1000;
            // Assigned through the property; the event has no subscribers yet during construction,
            // so nothing is raised.
            DeviceStatus = DeviceStatuses.Disconnected;
            NameProperty = new StringPropertyInfo();
            DescriptionProperty = new StringPropertyInfo();
        }


        #region IDevice Members

        /// <summary>
        /// An event that is called when the StatusChanged.
        /// </summary>
        public event EventHandler<DeviceStatusChangedEventArgs> StatusChangedEvent;


        /// <summary>
        /// This event is invoked by the device to notify the responsible supervisor of the device.
        /// </summary>
        public event EventHandler<NotifySupervisorEventArgs<object>> NotifyDeleteEvent;


        /// <summary>
        /// Indicates the current name of the device.
        /// </summary>
        public string Name {
            get {
                return NameProperty.Value;
            }
        }


        /// <summary>
        /// Provides a duplicate structure containing information about the name as it presently exists.
        /// </summary>
        /// <returns></returns>
        public StringPropertyInfo NameInfo() {
            // Returns a copy, so callers editing the result do not change the device's stored name
            // information.
            return new StringPropertyInfo(NameProperty);
        }


        /// <summary>
        /// Indicates the current description of the device.
        /// </summary>
        public string Description {
            get {
                return DescriptionProperty.Value;
            }
        }


        /// <summary>
        /// Provides a duplicate structure containing information about the device description
        /// as it presentl exists.
        /// </summary>
        /// <returns></returns>
        public StringPropertyInfo DescriptionInfo() {
            return new StringPropertyInfo(DescriptionProperty);
        }


        /// <summary>
        /// Returns the status of the device.
        /// </summary>
        public DeviceStatuses Status {
            get {
                return DeviceStatus;
            }
        }


        /// <summary>
        /// Returns true if the device is currently connected.
        /// </summary>
        public bool IsConnected {
            get {
                return (Status == DeviceStatuses.Connected);
            }
        }


        /// <summary>
        /// Connects to the device.  This method should fail if the device is already connected.
        /// </summary>
        public virtual void Connect() {
            // The base only rejects deleted devices; derived classes add the actual connection
            // work after calling this.
            if (DeviceStatus == DeviceStatuses.Deleted) {
                throw new DeviceException("Cannot connect to a deleted device.");
            }
        }

        #endregion





        #region IDevice Methods To Be Overridden In Derived Classes

        /// <summary>
        /// Determines if the device is responding to communications.
        /// </summary>
        public abstract void Ping();


        /// <summary>
        /// Gets all of the standard properties associated with the device and
        /// updates the data structures for them.
        /// </summary>
        public abstract void RetrieveStandardProperties();


        /// <summary>
        /// Disconnects from the device.  This method should fail if there is no open connection,
        /// or if the device is not connected.
        /// </summary>
        public abstract void Disconnect();


        #endregion





        #region Public Methods

        /// <summary>
        /// Signals the supervisor of the device to remove this device.
        /// </summary>
        public virtual void Delete() {
            // Raised through RaiseNotifySupervisorEvent, which swallows any exception, so Delete
            // never throws even with no supervisor attached.
            RaiseNotifySupervisorEvent<object>(NotifyDeleteEvent, null);
        }


        /// <summary>
        /// Provides a string specifying how to get to the device. (i.e. MAC address, IP address)
        /// </summary>
        /// <returns></returns>
        public virtual string GetAddressString() {
            return string.Empty;
        }


        /// <summary>
        /// This method provides a description of the standard properties that can be expected from the device.
        /// This is a generic list, and, except for Name and Description, does not signal an absolute guarantee
        /// that these properties exist on the device.  Use try/catch blocks to access these properties.
        /// Name and Description are the only properties that can be used with the standard methods prior
        /// to calling connect because those are the only properties that can be known prior to connecting,
        /// as the names and descriptions are generally stored in memory external to the device.
        /// </summary>
        /// <returns></returns>
        public virtual List<PropertyInfo> StandardProperties() {
            return new List<PropertyInfo>() {
                NameInfo(),
                DescriptionInfo()
            };
        }

        #endregion





        #region Public Properties
        /// <summary>
        /// This is the structure storing the name information.
        /// </summary>
        public StringPropertyInfo NameProperty { get; set; }

        /// <summary>
        /// This is the structure containing the description information.
        /// </summary>
        public StringPropertyInfo DescriptionProperty { get; set; }

        /// <summary>
        /// The device status of the device.
        /// </summary>
        public DeviceStatuses DeviceStatus {
            get {
                return m_DeviceStatus;
            }
            set {
                // The event fires only on a real change; assigning the current status is silent.
                if (m_DeviceStatus != value) {
                    // The handler is copied first so an unsubscribe on another thread between the
                    // null check and the call cannot cause a NullReferenceException.
                    var handler = StatusChangedEvent;
                    DeviceStatuses oldStatus = m_DeviceStatus;
                    // The field is updated before handlers run, so a handler reading DeviceStatus
                    // sees the new value.
                    m_DeviceStatus = value;
                    if (handler != null) {
                        handler(this, new DeviceStatusChangedEventArgs(this, oldStatus, m_DeviceStatus));
                    }
                }
            }
        }
        #endregion


        #region Protected Methods

        /// <summary>
        /// This function assists with exceptions thrown within the NotifySupervisor event.
        /// This method can be overridden if there are reentrancy or threading concerns with
        /// this method.
        /// </summary>
        /// <typeparam name="T">The type of NotifySupervisor event in use.</typeparam>
        /// <param name="handler">The event handler for the NotifySupervisor event</param>
        /// <param name="data">The data to include in the event.</param>
        protected void RaiseNotifySupervisorEvent<T>(EventHandler<NotifySupervisorEventArgs<T>> handler, T data) {
            var localHandler = handler;
            // Every exception, from a missing handler or from the handler itself, is caught and
            // discarded; callers get no sign of failure.
            try {
                if (localHandler != null) {
                    localHandler(this, new NotifySupervisorEventArgs<T>(this, data));
                } else {
                    throw new Exception("Something has gone horrible wrong");
                }
            } catch {
            }
        }


        protected void EnsureDeviceIsConnected() {
            if (!IsConnected) {
                throw new DeviceNotConnectedException("The device must be connected before preforming operations on the device.");
            }
        }


        /// <summary>
        /// A false result marks the device CommunicationFailure, raising StatusChangedEvent, before
        /// the exception is thrown.
        /// </summary>
        protected void CheckResultForCommunicationFailure(bool result) {
            if (!result) {
                DeviceStatus = DeviceStatuses.CommunicationFailure;
                throw new DeviceCommunicationFailureException();
            }
        }

        #endregion





        #region Public Properties
        /// <summary>
        /// Gets the unique ID for the device.
        /// </summary>
        public DeviceUID UID {
            get {
                return m_uid;
            }
            protected set {
                if (value == null) {
                    throw new ArgumentNullException("UID", "The UID cannot be set to null");
                }
                m_uid = value;
            }
        }


        /// <summary>
        /// Specifies the time in milliseconds after which communications with the device should be deemed to have failed.
        /// </summary>
        public virtual int OperationTimeout_ms {
            get {
                return m_operationTimeout_ms;
            }
            set {
                // Zero is accepted; only negative values are rejected.
                if (value < 0) {
                    throw new ArgumentOutOfRangeException("OperationTimeout_ms", "OperationTimeout_ms Cannot be negative");
                }
                m_operationTimeout_ms = value;
            }
        }
        #endregion


        #region Private Fields
        private DeviceUID m_uid;

        /// <summary>
        /// Specifies the total range of time the supervisor has to communicate with the device.
        /// </summary>
        private int m_operationTimeout_ms;

        /// <summary>
        /// The last recorded value for the device status.
        /// </summary>
        private DeviceStatuses m_DeviceStatus; 
        #endregion

    }
}
