/*
 * Tag bytes for SNMP fields: universal types run 0x02 to 0x30 and application types 0x40 to 0x47.
 */
namespace CALBETOR.DeviceCommunicationLibrary.SNMP
{
    /// <summary>
    /// Defines the encoding of each field
    /// </summary>
    public enum FieldDataTypes : byte
    {
        Integer = 0x02,
        OctetString = 0x04,
        Null = 0x05,
        ObjectIdentifier = 0x06,
        Sequence = 0x30,
        IpAddress = 0x40,
        Counter = 0x41,
        Gauge = 0x42,
        TimeTicks = 0x43,
        Opaque = 0x44,
        NsapAddress = 0x45,
        Counter64 = 0x46,
        Uinteger32 = 0x47,
        /// <summary>
        /// 160 to 167 are 0xA0 to 0xA7, the same values PDUTypes uses. Unknown, 255, lies outside
        /// both ranges.
        /// </summary>
        GetRequestPDU = 160,
        GetNextRequestPDU = 161,
        ResponsePDU = 162,
        SetRequestPDU = 163,
        TrapV1PDU = 164,
        GetBulkRequestPDU = 165,
        InformRequestPDU = 166,
        TrapV2PDU = 167,
        Unknown = 255
    }
}
