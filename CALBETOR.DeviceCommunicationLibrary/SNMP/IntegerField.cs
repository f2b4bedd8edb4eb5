using System;

namespace CALBETOR.DeviceCommunicationLibrary.SNMP
{
    /// <summary>
    /// SNMPIntegerFields represent signed integers.
    /// </summary>
    public class IntegerField : PrimitiveField
    {
        /// <summary>
        /// Gets or sets the Integer value.
        /// </summary>
        /// <value>The Integer value.</value>
        public long Value { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="IntegerField"/> class.
        /// </summary>
        public IntegerField() : base()
        {
            FieldType = FieldDataTypes.Integer;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IntegerField"/> class.
        /// </summary>
        /// <param name="value">The value.</param>
        public IntegerField(long value)
            : this()
        {
            Value = value;
        }

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents this instance.
        /// </summary>
        /// <returns>A <see cref="System.String"/> that represents this instance.</returns>
        public override string ToString()
        {
            return "integer: " + Value.ToString();
        }

        /// <summary>
        /// Gets the byte array that represents the field.  In ASN.1 encoded notation.
        /// </summary>
        /// <returns>A byte array containing the ASN.1 encoded field.</returns>
        public override byte[] GetBytes()
        {
            // Int64ToBytes produces the content bytes only. The type and length header is added
            // around them.
            byte[] bytValueBytes = SNMP_ASN_Coder.Int64ToBytes(Value);
            return PrependTypeAndLengthBytes(bytValueBytes);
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
            // Three bytes is the smallest possible encoded integer: one type byte, one length byte
            // and one value byte.
            CheckForSufficientDataLength(data, iOffset, 3);
            CheckFieldType(data, iOffset);
            int length;
            int lengthLength;
            // The length may use more than one byte, so lengthLength is read back rather than
            // assumed to be 1.
            SNMP_ASN_Coder.BytesToLength(data, iOffset + 1, out length, out lengthLength);
            // The value starts after the type byte and the length bytes. For example, a short
            // length at offset 10 gives lengthLength 1, so the value starts at 12.
            int valueStart = iOffset + lengthLength + 1;
            CheckForSufficientDataLength(data, valueStart, length);
            // The length field is checked against the buffer first, so the read cannot run past
            // the end of the data.
            Value = SNMP_ASN_Coder.BytesToInt64(data, valueStart, length);
            // Returns the offset just after this field, so the caller can parse the next sibling
            // from there.
            return valueStart + length;
        }
    }
}
