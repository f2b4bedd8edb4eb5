namespace CALBETOR.DeviceCommunicationLibrary.SNMP
{
    /// <summary>
    /// Defines the statuses that an interface can have.
    /// These statuses are taken from the standard MIB database
    /// </summary>
    public enum InterfaceStatuses
    {
        /// <summary>
        /// ifOperStatus values from the standard interfaces MIB.
        /// </summary>
        Up = 1,
        Down = 2,
        Testing = 3,
        Unknown = 4,
        Dormant = 5,
        NotPresent = 6,
        LowerLayerDown = 7,
    }
}
