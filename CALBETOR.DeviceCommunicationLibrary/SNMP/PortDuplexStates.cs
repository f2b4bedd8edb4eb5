namespace CALBETOR.DeviceCommunicationLibrary.SNMP
{
    /// <summary>
    /// Defines the port duplex status based on the standard MIB database
    /// </summary>
    public enum PortDuplexStates
    {
        /// <summary>
        /// Duplex values from the standard MIB. 1 is Other, so the enum has no zero value.
        /// </summary>
        Other = 1,
        Unknown = 2,
        Half = 3,
        Full = 4,
        Disabled = 5,
        Auto = 6,
    }
}
