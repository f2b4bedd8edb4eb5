using System;
using System.Collections.Generic;
using System.Text;
namespace CALBETOR.DeviceCommunicationLibrary.SNMP
{
    /// <summary>
    /// Represents an SNMP Protocol Data Unit (PDU).
    /// </summary>
    public class PDU : Field 
	{
        /// <summary>
        /// Gets or sets the request ID.
        /// </summary>
        /// <value>The request ID.</value>
        public int RequestID { get; set; }
        /// <summary>
        /// Gets or sets the error code.
        /// </summary>
        /// <value>The error code.</value>
        public PDUErrorCodes ErrorCode { get; set; }
        /// <summary>
        /// Gets or sets the index of the error.
        /// </summary>
        /// <value>The index of the error.</value>
        public int ErrorIndex { get; set; }
        /// <summary>
        /// Gets the items.
        /// </summary>
        /// <value>The items.</value>
        public List<Varbind> Items { get; protected set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="PDU"/> class.
        /// </summary>
        public PDU() : this(PDUTypes.GetRequestPDU)
        {
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="PDU"/> class.
        /// </summary>
        /// <param name="type">The type.</param>
        public PDU(PDUTypes type)
        {
            PDUType = type;

            RequestID = 0;
            ErrorCode = PDUErrorCodes.NoError;
            ErrorIndex = 0;
            Items = new List<Varbind>();
        }
        /// <summary>
        /// Gets or sets the type of the PDU.
        /// </summary>
        /// <value>The type of the PDU.</value>
        /// <exception cref="SNMPException">Throws if the type is unsupported.</exception>
        public PDUTypes PDUType
        {
            // The PDU type is stored as the field type, so the tag byte that is written is the PDU
            // type value itself.
            get { return (PDUTypes)FieldType; }
            set
            {
                if (! IsPDUTypeSupported(value))
                {
                    throw new SNMPException("Unsupported PDU Type");
                }
                FieldType = (FieldDataTypes)value;
            }
        }

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents this instance.
        /// </summary>
        /// <returns>A <see cref="System.String"/> that represents this instance.</returns>
        public override string ToString()
        {
            string strOutput = FieldType.ToString() + " : Request ID = " + RequestID.ToString() + "  Error Code = " + ErrorCode.ToString() + "  Error Index = " + ErrorIndex.ToString() + " Varbinds(" + Items.Count.ToString() + ") = ";
            foreach (Varbind varbind in Items)
            {
                strOutput += varbind.ToString() + ", ";
            }
            return strOutput;
        }
        /// <summary>
        /// Gets the byte array that represents the field.  In ASN.1 encoded notation.
        /// </summary>
        /// <returns>A byte array containing the ASN.1 encoded field.</returns>
        public override byte[] GetBytes()
        {
            //Create fields for the request ID, the error code and the error index
            List<byte[]> fieldList = new List<byte[]>();

            IntegerField requestIDField = new IntegerField(RequestID);
            IntegerField errorCodeField = new IntegerField((int)ErrorCode);
            IntegerField errorIndexField = new IntegerField(ErrorIndex);

            //Build up the list of fields.
            fieldList.Add(requestIDField.GetBytes());
            fieldList.Add(errorCodeField.GetBytes());
            fieldList.Add(errorIndexField.GetBytes());
            fieldList.Add(GetVarbindBytes());

            return PrependTypeAndLengthBytesToAssembleBytesList(fieldList);
        }
        /// <summary>
        /// Gets the varbind bytes.
        /// </summary>
        /// <returns>A byte array containing the ASN.1 encoded list of varbinds.</returns>
        protected byte[] GetVarbindBytes()
        {
            // Every item encodes as its own sequence, and this list is then wrapped again.
            List<byte[]> fieldList = new List<byte[]>(Items.Count);

            foreach (Varbind varbind in Items)
            {
                fieldList.Add(varbind.GetBytes());
            }

            byte[] vblist = PrependTypeAndLengthBytesToAssembleBytesList(fieldList);

            //Manually set the varbind header to 0x30, not 0xa4, the varbind headeris always 0x30
            vblist[0] = (byte)FieldDataTypes.Sequence;

            return vblist;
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
            //Make sure we have the minimum data necessary for a message
            CheckForSufficientDataLength(data,iOffset,6);

            // This goes through the PDUType setter, so an unsupported tag throws an SNMPException.
            // The server uses that to tell non-SNMP data apart.
            PDUType = (PDUTypes)data[iOffset];

            int length;
            int lengthLength;
            IntegerField tempIntField = new IntegerField();

            SNMP_ASN_Coder.BytesToLength(data, iOffset + 1, out length, out lengthLength);

            int iPos = iOffset + lengthLength + 1;

            // One IntegerField is reused three times. Each call overwrites Value and returns where
            // the next integer starts.
            iPos = tempIntField.BuildFromBytes(data, iPos);
            RequestID = (int)tempIntField.Value;

            iPos = tempIntField.BuildFromBytes(data, iPos);
            ErrorCode = (PDUErrorCodes)tempIntField.Value;

            iPos = tempIntField.BuildFromBytes(data, iPos);
            ErrorIndex = (int)tempIntField.Value;

            // The varbind list must come directly after the error index.
            return BuildVarbindList(data, iPos);
        }
        /// <summary>
        /// Builds the varbind list.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="iVarbindStart">The i varbind start.</param>
        /// <returns>The start address (offset into the data buffer of the start of the next field)</returns>
        protected int BuildVarbindList(byte[] data, int iVarbindStart)
        {
            int iPos = iVarbindStart;

            //The varbindlist header must be 0x30
            if (data[iVarbindStart] != (byte)FieldDataTypes.Sequence)
            {
                // The catch in SNMPServer relies on this throwing an SNMPException, so that a bad
                // list is reported as non-SNMP data.
                throw new SNMPException();
            }
            int length;
            int lengthLength;
            SNMP_ASN_Coder.BytesToLength(data, iVarbindStart + 1, out length, out lengthLength);
            iPos = iVarbindStart + lengthLength + 1;

            // The loop bound below counts from the list's type byte, so the header bytes are
            // included in the span it walks.
            CheckForSufficientDataLength(data, iVarbindStart, length);
			
            while (iPos < iVarbindStart + length)
            {
                Varbind varbind = new Varbind();
                // Each varbind returns the offset of the next one, so the loop moves forward for
                // as long as each parse consumes bytes.
                iPos = varbind.BuildFromBytes(data, iPos);
                Items.Add(varbind);
            }
            return iPos;
        }
        /// <summary>
        /// Determines whether the specified PDU type is supported.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns>
        /// 	<c>true</c> if the PDU type is supported; otherwise, <c>false</c>.
        /// </returns>
        public virtual bool IsPDUTypeSupported(PDUTypes type)
        {
            // Only these types are accepted. Any other tag, including the SNMPv1 trap, throws
            // through the PDUType setter.
            switch (type)
            {
                case PDUTypes.GetRequestPDU:
                case PDUTypes.ResponsePDU:
                case PDUTypes.GetNextRequestPDU:
                case PDUTypes.SetRequestPDU:
                case PDUTypes.TrapV2PDU:
                    return true;
                default:
                    return false;
            }
        }
    }
}
