using System;

namespace CALBETOR.DeviceSDK.Output
{
    #region Relay Enum

    /// <summary>
    /// The two states a relay can be in.
    /// </summary>
    public enum RelayStatus
    {
        /// <summary>
        /// The relay is open.
        /// </summary>
        Open,

        /// <summary>
        /// The relay is closed.
        /// </summary>
        Close
    }

    #endregion
    
    #region Relay Interface

    
    /// <summary>
    /// An interface to the relays of a specifed device
    /// </summary>
    public interface IRelayOutputDevice
    {
        /// <summary>
        /// Is fired when the internal status of one of the device's relays has changed.
        /// </summary>
        event System.EventHandler<RelayStatusChangedEventArgs> RelayStatusChanged;
        
        /// <summary>
        /// The number of relays this device supports
        /// </summary>
        int NumberOfRelays { get; }

        /// <summary>
        /// Console output events to the APU through 3rd party equipment, are asynchronous and no longer supported.
        /// 
        /// True, CheckRelay(int relayIndex) is supported by this device
        /// </summary>
        bool CanCheckRelay { get; }

        /// <summary>
        /// True, OpenRelay(int relayIndex) is supported by this device
        /// </summary>
        bool CanOpenRelay { get; }

        /// <summary>
        /// True, CloseRelay(int relayIndex) is supported by this device
        /// </summary>
        bool CanCloseRelay { get; }

        /// <summary>
        /// True, ToggleRelay(int relayIndex) is supported by this device
        /// </summary>
        bool CanToggleRelay { get; }

        /// <summary>
        /// Console output events to the APU through 3rd party equipment, are asynchronous and no longer supported.
        /// 
        /// This method will check the condition of a specified relay index.  
        /// The RelayStatusChanged call will be triggered if the change in states 
        /// is detected in the device.
        /// </summary>
        /// <param name="relayIndex"></param>
        /// <returns></returns>
        RelayStatus CheckRelay(int relayIndex);

        /// <summary>
        /// This will close the given relay
        /// </summary>
        /// <param name="relayIndex"></param>
        void CloseRelay(int relayIndex);

        /// <summary>
        /// This will open the given relay
        /// </summary>
        /// <param name="relayIndex"></param>
        void OpenRelay(int relayIndex);

        /// <summary>
        /// Console output events to the APU through 3rd party equipment, are asynchronous and no longer supported.
        /// 
        /// This will switch the relay position to the opposite of the 
        /// current state of the specificed device's relay.
        /// </summary>
        /// <param name="relayIndex"></param>
        void ToggleRelay(int relayIndex);
    }

    #endregion

}
