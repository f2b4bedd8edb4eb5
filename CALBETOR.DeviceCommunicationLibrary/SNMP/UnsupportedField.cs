using System;
using System.Linq;

namespace CALBETOR.DeviceCommunicationLibrary.SNMP
{
    /// <summary>
    /// An SNMP Unsupported Field.
    /// </summary>
    public class UnsupportedField : PrimitiveField
    {
        #region members
        /// <summary>
        /// Byte array of the encoded field.
        /// </summary>
        private byte[] m_bData;
        #endregion

        #region Data Property
        /// <summary>
        /// Gets or sets the data.
        /// </summary>
        public byte[] Data
        {
            get
            {
                return m_bData;
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException();
                }
                m_bData = value;
            }
        }
        #endregion

        #region constructors
        /// <summary>
        /// Initializes a new default instance of the <see cref="UnsupportedField"/> class.
        /// </summary>
        public UnsupportedField()
        {
            //By default, we don't know what the field type is.
            FieldType = FieldDataTypes.Unknown;
            // Starts with an empty array so that ToString and GetBytes work before any data has
            // been set.
            m_bData = new byte[0];
        }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="UnsupportedField"/> class.
        /// </summary>
        /// <param name="data">The data represented by this field.</param>
        /// <param name="type">The type of data that will be stored in this UnknownField.</param>
        public UnsupportedField(byte[] data, FieldDataTypes type = FieldDataTypes.Unknown)
        {
            FieldType = type;
            if (data == null)
            {
                throw new ArgumentNullException();
            }
            m_bData = data;
            
        }
        #endregion

        #region SetUnknownFieldType
        /// <summary>
        /// Sets the type of the unknown field.
        /// </summary>
        /// <param name="type">The type.</param>
        public void SetUnknownFieldType(FieldDataTypes type)
        {
            FieldType = type;
        }
        #endregion

        #region ToString
        /// <summary>
        /// Returns a <see cref="T:System.String"/> that represents the current <see cref="T:System.Object"/>.
        /// </summary>
        /// <returns>
        /// A <see cref="T:System.String"/> that represents the current <see cref="T:System.Object"/>.
        /// </returns>
        public override string ToString()
        {
            string iRetStr = "Unknown Type ( " + FieldType.ToString() + " ) : 0x";
            for (int i = 0; i < Data.Length; i++)
            {
                iRetStr += Data[i].ToString("X2");
            }
            return iRetStr;
        }
        #endregion

        #region GetBytes
        /// <summary>
        /// Gets a byte array that represents this UnsupportedField.
        /// </summary>
        /// <returns>A byte array that represents this UnsupportedField.</returns>
        public override byte[] GetBytes()
        {
            return PrependTypeAndLengthBytes(Data);
        }
        #endregion

        #region BuildFromBytes
        /// <summary>
        /// Builds an UnknownField from an array of bytes.
        /// </summary>
        /// <param name="data">The array of bytes to build from.</param>
        /// <param name="iOffset">The offset in the array to start building the UnknownField from.</param>
        /// <returns>Returns the nextIndexInBufferToBuild.</returns>
        public override int BuildFromBytes(byte[] data, int iOffset)
        {
            int iRetVal = iOffset;
            CheckForSufficientDataLength(data, iRetVal, 2);

            // The tag is taken as-is, with no CheckFieldType, so any type can be held and
            // re-encoded unchanged.
            FieldType = (FieldDataTypes)data[iRetVal];

            int iLengthOfField;
            int iBytesUsedForLength;
            SNMP_ASN_Coder.BytesToLength(data, iRetVal + 1, out iLengthOfField, out iBytesUsedForLength);
            iRetVal = iRetVal + iBytesUsedForLength + 1;
    
            CheckForSufficientDataLength(data, iRetVal, iLengthOfField);
            //Make a copy of the byte[].  
            byte[] bAryTemp = new byte[iLengthOfField];
            Buffer.BlockCopy(data, iRetVal, bAryTemp, 0, bAryTemp.Length);
            Data = bAryTemp;
            // Returns the index just past the value bytes.
            return iRetVal + bAryTemp.Length;
        }
        #endregion

    }
}
