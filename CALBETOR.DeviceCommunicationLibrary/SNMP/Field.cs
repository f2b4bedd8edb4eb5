using System;
using System.Collections.Generic;

namespace CALBETOR.DeviceCommunicationLibrary.SNMP
{
    /// <summary>
    /// Base of a type-length-value packet field: one type byte, encoded length bytes, then the
    /// content.
    /// </summary>
    public abstract class Field
    {
        public FieldDataTypes FieldType { get; protected set; }

        public abstract byte[]  GetBytes();
        public abstract int     BuildFromBytes(byte[] data, int iOffset);

        public override string ToString()
        {
            return FieldType.ToString();
        }
        
        protected void CheckForSufficientDataLength(byte[] data, int iOffset, int iMinDataSize = 1)
        {
            if (data == null)
            {
                throw new ArgumentNullException("Field.CheckForSufficientDataLength: data is null");
            }

            // The length is checked before the sign check, so a negative offset may pass this test
            // and still fail below.
            if (data.Length < (iOffset + iMinDataSize))
            {
                throw new SNMPException("Field.CheckForSufficientDataLength: Insufficient Data Length");
            }

            if (iOffset < 0 || iMinDataSize < 0)
            {
                throw new ArgumentOutOfRangeException("Field.CheckForSufficientDataLength: iOffset and iMinDataSize must be greater than zero.");
            }
        }

        // This method could be simplified to take in a byte, but 
        // it currently takes in the whole array because there is
        // a possibility where a buildfrombytes method can determine
        // its type given multiple bytes of the data.
        protected virtual void CheckFieldType(byte[] data, int iOffset)
        {
            // The byte at the offset must equal this field's type code, otherwise an SNMPException
            // is thrown.
            FieldDataTypes dataType = (FieldDataTypes)data[iOffset];

            if (dataType != FieldType)
            {
                throw new SNMPException("Expected Field Type: " + FieldType.ToString() + " Actual Field Type: " + dataType.ToString());
            }
        }

        //Previously: CheckTypeFieldAndPrependLengthBytes
        // Previously, also assumed you knew the length and only wanted to use this
        // to add the beginning marker. This new implementation should allow
        // proper data length compilation given the assumption that we're adding an
        // unknown field (or at the very least we're still generalizing the method but
        // protecting against the old call procedure so as to not break old methods.)
        protected byte[] PrependTypeAndLengthBytes(byte[] data)
        {
            // Check to see if the field data is null/empty, hasn't been set, etc.
            // Unfortunately, this doesn't allow us to place null variables that may (or may not) be legit
            // in some situations, but it does allow us to fail gracefully and flood tons
            // of possible checks of Data != null that exist in pre-existing code.
            if (data == null) { data = new byte[0]; }

            byte[] fieldBytes;

            byte[] length = SNMP_ASN_Coder.LengthToBytes(data.Length);
            // For example 3 content bytes with a one-byte length give 1 + 1 + 3 = 5 bytes.
            fieldBytes    = new byte[1 + length.Length + (data).Length];
            fieldBytes[0] = (byte)FieldType;
            Buffer.BlockCopy(length, 0, fieldBytes, 1, (length.Length));
            Buffer.BlockCopy((data), 0, fieldBytes, 1 + (length.Length), (data).Length);

            return fieldBytes;
        }

        /// <summary>
        /// Joins the parts in order into one content block and wraps it once in the type and
        /// length, so the length covers all the parts together.
        /// </summary>
        protected byte[] PrependTypeAndLengthBytesToAssembleBytesList(List<byte[]> dataList)
        {
            byte[] fieldBytes;

            int totalSize = 0;
            int cursor = 0;

            foreach (byte[] data in dataList)
            {
                totalSize += data.Length;
            }

            fieldBytes = new byte[totalSize];

            foreach (byte[] data in dataList)
            {
                Buffer.BlockCopy(data, 0, fieldBytes, cursor, data.Length);
                cursor += data.Length;
            }

            return PrependTypeAndLengthBytes(fieldBytes);
        }
    }
}
