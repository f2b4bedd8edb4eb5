using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace CALBETOR.DeviceCommunicationLibrary.SNMP
{
    /// <summary>
    /// A varbind is a 'variable binding'.  It is a container element in SNMP that holds the OID and
    /// and the value associated with that OID.
    /// </summary>
    public class Varbind : Field
    {
        #region Members
        /// <summary>
        /// OID property
        /// </summary>
        private OIDField m_oid;

        #region Value Property
        /// <summary>
        /// Value property
        /// </summary>
        private PrimitiveField m_value;
        #endregion

        #endregion

        #region OIDField
        /// <summary>
        /// OID Property
        /// </summary>
        public OIDField OIDField
        {
            get
            {
                return m_oid;
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("OID cannot be null");
                }
                m_oid = value;
            }
        }
        #endregion

        #region Value
        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        public PrimitiveField Value
        {
            get
            {
                return m_value;
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("Value cannot be null");
                }
                m_value = value;
            }
        }
        #endregion

        #region constructors
        /// <summary>
        /// Initializes a new default instance of the <see cref="Varbind"/> class.
        /// </summary>
        public Varbind()
        {
            FieldType = FieldDataTypes.Sequence;
            // Defaults are set through the properties so that OIDField and Value are never null.
            this.OIDField = new OIDField();
            Value = new UnsupportedField();
        }
        #endregion
        
        #region constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="Varbind"/> class.
        /// </summary>
        /// <param name="oid">The OID which corresponds to the field being bound.</param>
        /// <param name="value">The value of the OID which is 'bound'.</param>
        public Varbind(OIDField oid, PrimitiveField value)
        {
            FieldType = FieldDataTypes.Sequence;
            this.OIDField = oid;
            Value = value;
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
            return this.OIDField.ToString() + " -> " + Value.ToString();
        }
        #endregion

        #region GetBytes
        /// <summary>
        /// Gets a byte array that represents this Varbind.
        /// </summary>
        /// <returns>A byte array that represents this Varbind.</returns>
        public override byte[] GetBytes()
        {
            List<byte[]> aryBuildingList = new List<byte[]>();

            //1. Encode the OID
            aryBuildingList.Add(this.OIDField.GetBytes());

            //2. Encode the value
            aryBuildingList.Add(Value.GetBytes());
            
            // The encoded OID and value are wrapped in a Sequence tag with their combined length.
            return PrependTypeAndLengthBytesToAssembleBytesList(aryBuildingList);
        }
        #endregion

        #region BuildFromBytes
        /// <summary>
        /// Builds a Varbind from an array of bytes.
        /// </summary>
        /// <param name="data">The array of bytes to build from.</param>
        /// <param name="iOffset">The offset in the array to start building the Varbind from.</param>
        /// <returns>Returns the nextIndexInBufferToBuild.</returns>
        public override int BuildFromBytes(byte[] data, int iOffset)
        {
            int iRetVal = iOffset;
            // Six bytes is the smallest complete varbind: a sequence header plus an OID header and
            // a value header.
            CheckForSufficientDataLength(data, iRetVal, 6);
            CheckFieldType(data, iRetVal);
            int iLenOfVarbind;
            int iLenBytes;
            // The sequence length is read only to skip its bytes. Parsing then follows the inner
            // fields, and iLenOfVarbind is not checked against them.
            SNMP_ASN_Coder.BytesToLength(data, iRetVal + 1, out iLenOfVarbind, out iLenBytes);
            iRetVal = iRetVal + iLenBytes + 1;
            

            iRetVal = this.OIDField.BuildFromBytes(data, iRetVal);
            // The value tag picks the concrete field type. Unknown tags are left to
            // MakeNewPrimitiveField.
            FieldDataTypes fieldType = (FieldDataTypes)data[iRetVal];
            Value = PrimitiveField.MakeNewPrimitiveField(fieldType);
            iRetVal = Value.BuildFromBytes(data, iRetVal);           
            
            return iRetVal;
        }
        #endregion
    }
}
