using System;
namespace CALBETOR.DeviceCommunicationLibrary.SNMP
{
    /// <summary>
    /// Represents an SNMP OID (Object Identifier)
    /// </summary>
    public class OIDField : PrimitiveField
    {
        /// <summary>
        /// The setter rejects null, so this is never null after construction.
        /// </summary>
        private ObjectIdentifier m_OID;

        /// <summary>
        /// Gets or sets the field's OID value.
        /// </summary>
        /// <value>The OID value.</value>
        /// <remarks>A field's value may be specified as either an array of integers, a dotted string or by using the OIDFieldValue class</remarks>
        public ObjectIdentifier OID
        {
            get { return m_OID; }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("OID");
                }
                m_OID = value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="OIDField"/> class.
        /// </summary>
        public OIDField()
            : this(new ObjectIdentifier())
        {
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="OIDField"/> class.
        /// </summary>
        /// <param name="oid">The oid.</param>
        public OIDField(ObjectIdentifier oid)
        {
            FieldType = FieldDataTypes.ObjectIdentifier;
            OID = oid;
        }
        /// <summary>
        /// Returns a <see cref="System.String"/> that represents this instance.
        /// </summary>
        /// <returns>A <see cref="System.String"/> that represents this instance.</returns>
        public override string ToString()
        {
            return "OID: " + OID.ToString();
        }
        /// <summary>
        /// Gets the byte array that represents the field.  In ASN.1 encoded notation.
        /// </summary>
        /// <returns>A byte array containing the ASN.1 encoded field.</returns>
        public override byte[] GetBytes()
        {
            // OIDToBytes receives all components, including the first two. Their valid range was
            // enforced when the ObjectIdentifier was built.
            byte[] value = SNMP_ASN_Coder.OIDToBytes(OID.ToArray());
            return PrependTypeAndLengthBytes(value);
        }
        /// <summary>
        /// Builds from bytes.
        /// </summary>
        /// <remarks>Data byte array must in ASN.1 format.  Throws an exception if the buffer is too small or otherwise not formatted correctly.</remarks>
        /// <param name="data">The data buffer.</param>
        /// <param name="iOffset">The start index of the field in the buffer.</param>
        /// <returns>The start address (offset into the data buffer of the start of the next field)</returns>
        /// <exception cref="SNMPException">Throws an exceptions if the buffer is too small or if the data is otherwise not formatted correctly.</exception>
        public override int BuildFromBytes(byte[] data, int iOffset)
        {
            // Three bytes is the minimum: type, length and at least one content byte.
            CheckForSufficientDataLength(data, iOffset, 3);
            CheckFieldType(data, iOffset);

            int length;
            int lengthLength;
            SNMP_ASN_Coder.BytesToLength(data, iOffset + 1, out length, out lengthLength);
            int valueStart = iOffset + lengthLength + 1;
            CheckForSufficientDataLength(data, valueStart, length);
            // The decoded component count depends on the encoding, not on the byte length, because
            // one component can span several bytes.
            UInt32[] arrOID = SNMP_ASN_Coder.BytesToOID(data, valueStart, length);

            // This is checked before building the ObjectIdentifier, so short data gives this
            // message rather than the one from the constructor.
            if (arrOID.Length < 2)
            {
                throw new SNMPException("OID's must have at least 2 terms");
            }
            OID = new ObjectIdentifier(arrOID);

            // Returns the offset just after this field.
            return valueStart + length;
        }
    }
}
