namespace CALBETOR.DeviceCommunicationLibrary.SNMP
{
    /// <summary>
    /// Specifies the known versions of SNMP
    /// </summary>
    public enum SNMPVersions
    {
        /// <summary>
        /// SNMPv2p and SNMPv2u share the value 2, so converting 2 back to a name cannot tell the
        /// two apart.
        /// </summary>
        SNMPv1 = 0,
        SNMPv2c = 1,
        SNMPv2p = 2,
        SNMPv2u = 2,
        SNMPv3 = 3,
    }
}
