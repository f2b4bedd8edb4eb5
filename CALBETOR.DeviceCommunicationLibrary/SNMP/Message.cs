using System;
using System.Collections.Generic;
using System.Text;
namespace CALBETOR.DeviceCommunicationLibrary.SNMP
{
    /// <summary>
    /// Represents an SNMP message.
    /// </summary>
    public class Message : Field
    {
        /// <summary>
        /// This field is written only through the Version setter, so it only ever holds a supported
        /// version.
        /// </summary>
        private SNMPVersions m_version;
        private PDU m_PDU;

        /// <summary>
        /// Gets or sets the version.
        /// </summary>
        /// <value>The version.</value>
        /// <exception cref="SNMPException">Throws if version not supported.</exception>
        public SNMPVersions Version
        {
            get { return m_version; }
            set
            {
                if (!IsSNMPVersionSupported(value))
                {
                    throw new SNMPException("SNMP Message Version not supported");
                }
                m_version = value;
            }
        }
        /// <summary>
        /// Gets or sets the community string.
        /// </summary>
        /// <value>The community string.</value>
        public string CommunityString { get; set; }
        /// <summary>
        /// Gets or sets the PDU.
        /// </summary>
        /// <value>The PDU.</value>
        /// <exception cref="ArgumentNullException">PDU cannot be set to NULL, throws if attempted.</exception>
        public PDU PDU
        {
            get { return m_PDU; }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("PDU cannot be NULL");
                }
                m_PDU = value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Message"/> class.
        /// </summary>
        public Message()
            : base()
        {
            FieldType = FieldDataTypes.Sequence;

            // The setters are used here rather than the fields, so defaults go through the same
            // checks. The PDU is never null after construction.
            Version = SNMPVersions.SNMPv2c;
            CommunityString = string.Empty;
            PDU = new PDU(PDUTypes.GetRequestPDU);
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="Message"/> class.
        /// </summary>
        /// <param name="data">The data buffer, containing an ASN.1 formatted encoding of the message.</param>
        public Message(byte[] data)
            : this()
        {
            BuildFromBytes(data, 0);
        }
        /// <summary>
        /// Determines whether the SNMP message version is supported.
        /// </summary>
        /// <param name="version">The version.</param>
        /// <returns>
        /// 	<c>true</c> if the specified version is supported; otherwise, <c>false</c>.
        /// </returns>
        public virtual bool IsSNMPVersionSupported(SNMPVersions version)
        {
            return version == SNMPVersions.SNMPv1 || version == SNMPVersions.SNMPv2c;
        }
        /// <summary>
        /// Returns a <see cref="System.String"/> that represents this instance.
        /// </summary>
        /// <returns>A <see cref="System.String"/> that represents this instance.</returns>
        public override string ToString()
        {
            return "SNMP Message : Version = " + Version.ToString() + " Community String = \"" +
                CommunityString + "\" " + PDU.ToString();
        }
        /// <summary>
        /// Gets the byte array that represents the field.  In ASN.1 encoded notation.
        /// </summary>
        /// <returns>A byte array containing the ASN.1 encoded field.</returns>
        public override byte[] GetBytes()
        {
            //Create a field for the version and one for the community string
            List<byte[]> fieldList = new List<byte[]>();

            // The version goes on the wire as the numeric value of the enum, so the enum values
            // must match the protocol's version numbers.
            IntegerField verionField = new IntegerField((int)Version);
            StringField communityStringField = new StringField(CommunityString);

            //Build up the list of fields.
            fieldList.Add(verionField.GetBytes());
            fieldList.Add(communityStringField.GetBytes());
            fieldList.Add(m_PDU.GetBytes());

            // The field order of version, community string and then PDU is the wire order that
            // BuildFromBytes reads back.
            return PrependTypeAndLengthBytesToAssembleBytesList(fieldList);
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
            int length;
            int lengthLength;
            IntegerField versionField = new IntegerField();
            StringField tempStringField = new StringField();

            //Make sure we have the minimum data necessary for a message
            CheckForSufficientDataLength(data, iOffset, 6);

            CheckFieldType(data, iOffset);

            // The outer sequence length is read only to skip its header. The inner fields then
            // check their own bounds.
            SNMP_ASN_Coder.BytesToLength(data, iOffset + 1, out length, out lengthLength);

            int iPos = iOffset + lengthLength + 1;

            iPos = versionField.BuildFromBytes(data, iPos);

            // This goes through the Version setter, so an unsupported version number in the data
            // throws an SNMPException.
            Version = (SNMPVersions)versionField.Value;

            iPos = tempStringField.BuildFromBytes(data, iPos);

            CommunityString = tempStringField.Text;

            // The PDU from the constructor is reused. Its BuildFromBytes adds to the existing
            // Items list.
            return PDU.BuildFromBytes(data, iPos);
        }
    }
}
