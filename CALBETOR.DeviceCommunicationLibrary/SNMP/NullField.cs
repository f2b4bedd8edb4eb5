using System;
namespace CALBETOR.DeviceCommunicationLibrary.SNMP
{
    /// <summary>
    /// SNMPNullFields represent null data.
    /// </summary>
    public class NullField : PrimitiveField
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NullField"/> class.
        /// </summary>
        public NullField()
            : base()
        {
            FieldType = FieldDataTypes.Null;
        }

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents this instance.
        /// </summary>
        /// <returns>A <see cref="System.String"/> that represents this instance.</returns>
        public override string ToString()
        {
            return "null";
        }
        /// <summary>
        /// Gets the byte array that represents the field.  In ASN.1 encoded notation.
        /// </summary>
        /// <returns>A byte array containing the ASN.1 encoded field.</returns>
        public override byte[] GetBytes()
        {
            // Passing null content gives a zero length field.
            return PrependTypeAndLengthBytes(null);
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
            // An encoded null is exactly two bytes: the type byte and a zero length byte.
            CheckForSufficientDataLength(data, iOffset, 2);

            CheckFieldType(data, iOffset);

            //Length of a null field is always zero (or no length at all)
            if (data[iOffset + 1] != 0x00)
            {
                throw new SNMPException("Null Field Length must be zero");
            }

            // This skips exactly the two header bytes, because a null field has no content.
            return iOffset + 2;
        }
    }
}
