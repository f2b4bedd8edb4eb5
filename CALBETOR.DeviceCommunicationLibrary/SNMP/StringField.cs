using System;
using System.Linq;

namespace CALBETOR.DeviceCommunicationLibrary.SNMP
{
    /// <summary>
    /// An SNMP String Field
    /// </summary>
    public class StringField : PrimitiveField
    {
        #region Text property
        /// <summary>
        /// Gets or sets the text represented in this string field.
        /// </summary>
        public string Text { get; set; }
        #endregion

        #region constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="StringField"/> class.
        /// </summary>
        public StringField()
            : this(string.Empty)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="StringField"/> class.
        /// </summary>
        /// <param name="text">The text of the string field.</param>
        public StringField(string text)
        {
            // The field type is set before any encoding, so PrependTypeAndLengthBytes writes the
            // OctetString tag.
            FieldType = FieldDataTypes.OctetString;
            Text = text;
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
            return "string: \"" + Text + "\"";
        }
        #endregion

        #region GetBytes
        /// <summary>
        /// Gets a byte array that represents this StringField.
        /// </summary>
        /// <returns>A byte array that represents this StringField.</returns>
        public override byte[] GetBytes()
        {
            byte[] valueBytes = SNMP_ASN_Coder.StringToBytes(Text);
            return PrependTypeAndLengthBytes(valueBytes);
        }
        #endregion

        #region BuildFromBytes
        /// <summary>
        /// Builds a StringField from an array of bytes.
        /// </summary>
        /// <param name="data">The array of bytes to build from.</param>
        /// <param name="iOffset">The offset in the array to start building the string from.</param>
        /// <returns>Returns the nextIndexInBufferToBuild.</returns>
        public override int BuildFromBytes(byte[] data, int iOffset)
        {
            int iRetVal = iOffset;
            // At least a type byte and one length byte must be present before the tag and length
            // are read.
            CheckForSufficientDataLength(data, iRetVal, 2);
            CheckFieldType(data, iRetVal);

            int iLengthOfString;
            int iBytesUsedForLength;
            SNMP_ASN_Coder.BytesToLength(data, iRetVal+ 1, out iLengthOfString, out iBytesUsedForLength);
            // Skips the tag byte and the length bytes so that iRetVal points at the first
            // character.
            iRetVal = iRetVal + iBytesUsedForLength + 1;

            CheckForSufficientDataLength(data, iRetVal, iLengthOfString);
            
            Text = SNMP_ASN_Coder.BytesToString(data, iRetVal, iLengthOfString);
            // Returns the index just past this field, so the caller can continue parsing from
            // there.
            return iRetVal + iLengthOfString;
        }
        #endregion
    }
}
