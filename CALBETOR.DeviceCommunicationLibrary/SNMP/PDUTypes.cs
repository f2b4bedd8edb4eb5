namespace CALBETOR.DeviceCommunicationLibrary.SNMP
{
    /// <summary>
    /// Defines the types of PDU
    /// </summary>
    public enum PDUTypes : byte
    {
        /// <summary>
        /// These values must stay equal to the matching PDU tags in FieldDataTypes.
        /// </summary>
        GetRequestPDU = 160, // 0xA0
        GetNextRequestPDU = 161, // 0xA1
        ResponsePDU = 162, // 0xA2
        SetRequestPDU = 163, // 0xA3
        /// <summary>
        /// This PDU is obsolete and is no longer supported
        /// </summary>
        /// <seealso cref="TrapV2PDU"/>
        TrapV1PDU = 164, // 0xA4
        GetBulkRequestPDU = 165, // 0xA5
        InformRequestPDU = 166, // 0xA6
        TrapV2PDU = 167 // 0xA7
    }
}
