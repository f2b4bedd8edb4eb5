using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace CALBETOR.DeviceSDK.Input
{
    #region Alarm Input Enums


    /// <summary>
    /// This identifies the different types of alarm inputs availible.
    /// </summary>
    [ComVisible(true), Serializable, Guid("83A13076-2033-4440-BC40-FC11E9EE724D")]
    public enum AlarmType
    {
        /// <summary>
        /// Perimiter Breach is direct alarm for breaching a perimiter
        /// </summary>
        Alarm,

        /// <summary>
        /// The Fault Alarm is signaling that a Fault has occured on
        /// a device.  This could signal a cut cable or breaking or removed
        /// sensor.
        /// </summary>
        Fault,

        /// <summary>
        /// This simulation indicates that the device has been tampered
        /// with and may or may not currently be tampered with.
        /// </summary>
        Tamper
    }

    /// <summary>
    /// Indicates whether the alarm has changed states or is just a status update
    /// </summary>
    [ComVisible(true), Serializable, Guid("EDFF5298-CF44-4D84-A037-9F9354624F63")]
    public enum AlarmStatus
    {
        /// <summary>
        /// AlarmInstant is an event based indication and is not necessarily
        /// a state change.  Essentially a side band alarm.
        /// 
        /// Think of this as crying caused by stubbing your toe.  The cry doesn't 
        /// necessarily mean that cry is stuck in a crying state.
        /// </summary>
        AlarmInstant,

        /// <summary>
        /// This indicates that an alarm has occured, but
        /// that no state transition has been found.
        /// 
        /// Going with the example from above, think of this as the device
        /// getting stuck in a crying state.  This is an indication that
        /// the cry is occuring, but the cry is not changing.
        /// </summary>
        AlarmOn,

        /// <summary>
        /// This indicates that an alarm is occuring, but no state
        /// transition has been found and is the default type.
        /// 
        /// Going with the example above, this indicates that the person is
        /// not crying.
        /// </summary>
        AlarmOff
    }

    #endregion

    #region Interface Defintions

    /// <summary>
    /// Devices that raise alarm events, each carrying one of the alarm types and statuses below.
    /// </summary>
    public interface IAlarmInputDevice
    {
        event System.EventHandler<AlarmEventArgs> AlarmEvent;
    }

    #endregion
}
