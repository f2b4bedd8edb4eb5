using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;


namespace CALBETOR.DeviceCommunicationLibrary.SNMP
{
	#region SNMP_ASN_Coder
	/// <summary>
	/// ASN is Abstract Syntax Notation.  ASN is mainly used for encoding SNMP messages.  This class will create 
	/// the encoded bytes of SNMP fields.  Additionally, it will decode bytes, converting them to C# types.
	/// </summary>
	public static class SNMP_ASN_Coder
	{
        #region Length
		/// <summary>
		/// Converts a length integer to an array of bytes.  If the length is &lt;= 127, then a 
		/// single byte is returned.  Otherwise, multiple bytes are returned. [see:ASN Length Encoding and Decoding]
		/// </summary>
        /// <param name="length">The length value to convert</param>
		/// <returns>Encoded bytes of the length value.</returns>
        public static byte[] LengthToBytes(int length)
        {
            // Holds the encoded length; every non-throwing path assigns it before return.
            byte[] data = null;
            if (length < 0)
            {
                throw new SNMPException("SNMP_ASN_Coder: Length cannot be negative");
            }
            else if (length < 128)
            {
                data = new byte[1];
                data[0] = (byte)length;
            }
            else // length >= 128
            {
                // Long form: the first byte is 0x80 plus the count of length bytes, followed by
                // the big-endian length bytes.
                byte[] lenAry = Int32ToBytes(length);

                int offset = 0;
                // Int32ToBytes may add a leading zero byte to keep the value positive as a signed
                // integer, for example 255 encodes as 00 FF. A length is never signed, so that
                // byte is dropped.
                if (lenAry[0] == 0) { offset = 1; }
                data = new byte[lenAry.Length + 1 - offset];
                Buffer.BlockCopy(lenAry, offset, data, 1, lenAry.Length - offset);
                // Worked example: length 300 gives lenAry {0x01, 0x2C}, so the result is {0x82,
                // 0x01, 0x2C}.
                data[0] = (byte)(128 + lenAry.Length - offset);
            }
            return data;
        }
        #endregion

        #region Int32
		/// <summary>
		/// Encodes an Int32 into ASN format bytes.
		/// </summary>
		/// <param name="integer">The Int32 to encode.</param>
		/// <returns>Encoded bytes of the Int32 input param.</returns>
        public static byte[] Int32ToBytes(int integer)
        {
            return Int64ToBytes(integer);
        }

        #endregion

        #region Int64
		/// <summary>
		/// Encodes an Int64 into ASN format bytes.
		/// </summary>
		/// <param name="integer">The Int64 to encode.</param>
		/// <returns>Encoded bytes of the Int64 input param.</returns>
        public static byte[] Int64ToBytes(long integer)
        {
            byte[] data = null;
            // GetBytes always returns 8 bytes in machine order. The result is the low-order
            // 'octets' bytes taken after the array is put into big-endian order.
            byte[] intBytes = BitConverter.GetBytes(integer);

            //1. Determine how many bytes this value will consume
            int octets = 1;
            // A negative value is measured by its complement (-1 - value), which has the same
            // octet needs as that positive value, and long.MinValue is measured too.
            long longval = (integer < 0) ? ~integer : integer;
            // Each extra octet covers 8 more bits of magnitude. The loop stops at 128 so the
            // sign-bit case can be handled next.
            while (longval > 128)
            {
                octets++;
                longval >>= 8;
            }
            // A value whose top byte would be 0x80 needs a leading sign byte, or it would decode
            // with the other sign. For example 128 becomes {0x00, 0x80} and -129 {0xFF, 0x7F},
            // while -128 (complement 127) stays {0x80}.
            if (longval == 128)
            {
                octets++;
            }

            //2. Copy Bytes
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(intBytes);
            }
            data = new byte[octets];
            // Takes the least significant 'octets' bytes from the big-endian copy. For negative
            // values the dropped bytes are 0xFF sign extension.
            Buffer.BlockCopy(intBytes, intBytes.Length - octets, data, 0, octets);

            return data;
        }
        #endregion

        #region OID (Object Identifier)
		/// <summary>
		/// Converts an OID of uints into an array of encoded bytes.
		/// </summary>
		/// <param name="oid">The OID to encode.</param>
		/// <returns>Encoded bytes of the OID</returns>
        public static byte[] OIDToBytes(uint[] oid)
        {
            List<byte> aryOIDData = new List<byte>();
            if (oid == null)
            {
                throw new ArgumentNullException("SNMP_ASN_Coder.OIDToBytes(): oid is null.");
            }
            if (oid.Length < 2)
            {
                throw new SNMPException("SNMP_ASN_Coder.OIDToBytes(): Invalid Object Identifier.  Object Identifiers must have a minimum of two terms.");
            }
            //Sanity check, make sure the two initial bytes are ok per spec.
            if (oid[0] > 2 || oid[1] > 39)
            {
                throw new SNMPException("SNMP_ASN_Coder.OIDToBytes(): Invalid Object Identifier.  The first OID octet must be <= 2 and the second octet must be <= 39");
            }
            // The first two arcs share one byte as 40*X+Y. For example 1.3 encodes as 43 (0x2B).
            // The range check above keeps this from exceeding one byte.
            aryOIDData.Add((byte)((40 * oid[0]) + oid[1]));
            for (int i=2; i<oid.Length; i++)
            {
                EncodeSingleOIDValue(oid[i], aryOIDData);
            }
            return aryOIDData.ToArray();
        }

		/// <summary>
		/// Encodes a particular uint into the OID byte array.
		/// </summary>
		/// <param name="iOIDValue">The OID value to encode</param>
		/// <param name="oidBytes">The OID bytes that have been encoded to this point.</param>
        private static void EncodeSingleOIDValue(uint iOIDValue, List<byte> oidBytes)
        {
            List<byte> data = new List<byte>();
            uint val = iOIDValue;
            do
            {
                // Base-128 digits are collected least significant first. The do-while makes a
                // value of 0 still emit one byte.
                data.Add((byte)(val & 0x7F));
                val >>= 7;
            }
            while (val > 0);
            // Every byte except the last carries the 0x80 continuation bit, most significant digit
            // first. For example 300 encodes as {0x82, 0x2C}.
            for (int i = data.Count - 1; i >= 1; i--)
            {
                oidBytes.Add((byte)(0x80 | data[i]));
            }
            oidBytes.Add(data[0]);
        }
        #endregion

        #region String
		/// <summary>
		/// Converts a string into its encoded bytes.
		/// </summary>
		/// <param name="s">The string to encode.</param>
		/// <returns>Encoded bytes of the string.</returns>
        public static byte[] StringToBytes(string s)
        {
            // Non-ASCII characters do not round-trip; ASCII encoding replaces them with '?'.
            return Encoding.ASCII.GetBytes(s);
        }
        #endregion

        #region BytesToLength
		/// <summary>
		/// Converts bytes to an integer length and the amount of bytes used to represent the length.  
		/// Can handle a length that is up to 4 bytes long.
		/// </summary>
		/// <param name="data">Input bytes</param>
		/// <param name="iOffset">Input offset</param>
		/// <param name="iLength">Output length</param>
		/// <param name="iBytesUsed">Output amount of bytes used to decode length.</param>
        public static void BytesToLength(byte[] data, int iOffset, out int iLength, out int iBytesUsed)
        {
            CheckDataArguments(data, iOffset, 1);
            
            iLength = 0;
            iBytesUsed = 0;


            if (data[iOffset] < 128)
            {
                iLength = data[iOffset];
                iBytesUsed = 1;
            }
            else
            {
                int iBytesOfLength = 0x7F & data[iOffset];
                // This check runs before the size check, so a truncated buffer throws before an
                // oversized length count is reported.
                if (data.Length < iOffset + iBytesOfLength + 1)
                {
                    throw new ArgumentOutOfRangeException("SNMP_ASN_Coder.BytesToLength(): Insufficent data length.");
                } 
                
                if(iBytesOfLength > 4)
                {
                    throw new ArgumentOutOfRangeException("SNMP_ASN_Coder.BytesToLength(): Max supported int size is: " + 4.ToString());
                }

                byte[] intBytes = new byte[4];
                // The length bytes are right-aligned into a zeroed 4-byte big-endian buffer. A
                // 4-byte length with the top bit set decodes as a negative int.
                Buffer.BlockCopy(data,iOffset+1, intBytes,4 - iBytesOfLength,iBytesOfLength);

                if (BitConverter.IsLittleEndian)
                {
                    Array.Reverse(intBytes);
                }
                iLength = BitConverter.ToInt32(intBytes, 0);
                iBytesUsed = iBytesOfLength + 1;
            }
        }
        #endregion
        #region BytesToInt32
		/// <summary>
		/// Converts ASN encoded bytes into a Int32.
		/// </summary>
        /// <param name="data">Encoded ASN data</param>
		/// <param name="iOffset">Offset in data where the int is located</param>
		/// <param name="iLength">Length of the int bytes</param>
        /// <returns>Int32</returns>
        public static Int32 BytesToInt32(byte[] data, int iOffset, int iLength)
        {
            if (iLength > 4)
            {
                throw new SNMPException("SNMP_ASN_Coder.BytesToInt32(): Max supported int size is: " + 4.ToString());
            }
            return (Int32)BytesToInt64(data, iOffset, iLength);
        }
        #endregion
        #region BytesToInt64
		/// <summary>
		/// Converts ASN encoded bytes into a Int64.
		/// </summary>
		/// <param name="data">Encoded ASN data</param>
		/// <param name="iOffset">Offset in data where the int is located</param>
		/// <param name="iLength">Length of the int bytes</param>
		/// <returns></returns>
		public static Int64 BytesToInt64(byte[] data, int iOffset, int iLength)
		{
                    CheckDataArguments(data, iOffset, iLength);

                    // Because CheckDataArguments runs first, an iLength of 0 passes it and reaches
                    // data[iOffset] below, which throws if iOffset is at the end of data.
                    if (iLength > 8)
                    {
                        throw new SNMPException("SNMP_ASN_Coder.BytesToInt64(): Max supported int size is: " + 8.ToString());
                    }

                    byte[] iAryByt = new byte[8];
                    byte bToFill = 0;
                    // If the first byte has its top bit set, the value is negative and the padding
                    // is filled with 0xFF for sign extension. For example {0xFF, 0x38} decodes as
                    // -200.
                    if (data[iOffset] >= 128)
                    {
                        bToFill = 0xFF;
                    }
                    for (int i = 0; i < (8 - iLength); i++)
                    {
                        iAryByt[i] = bToFill;
                    }
                    int iValIdx = 8 - iLength;
                    for (int i = iOffset; iValIdx < 8; iValIdx++, i++)
                    {
                        iAryByt[iValIdx] = data[i];
                    }
                    if (BitConverter.IsLittleEndian)
                    {
                        Array.Reverse(iAryByt);
                    }
                    return BitConverter.ToInt64(iAryByt, 0);
		}
        #endregion

        #region BytesToOID
		/// <summary>
		/// Converts ASN encoded data to an OID
		/// </summary>
		/// <param name="data">Encoded ASN data</param>
		/// <param name="iOffset">Offset in data where the OID is located</param>
		/// <param name="iLength">Length of the OID in bytes</param>
		/// <returns></returns>
        public static UInt32[] BytesToOID(byte[] data, int iOffset, int iLength)
        {
            UInt32 iVal = 0;
            
            CheckDataArguments(data, iOffset, iLength);
            if (iLength == 0)
            {
                throw new SNMPException("SNMP_ASN_Coder: OID not formed correctly.");
            }

            List<UInt32> aryRetVal = new List<UInt32>(iLength);
            
            if (data[iOffset] >= 128)
            {
                throw new SNMPException("SNMP_ASN_Coder: OID not formed correctly.");
            }
       
            //OID's decoding is special and doesn't match up with how everything else is decoded.
            aryRetVal.Add((UInt32)(data[iOffset] / 40));
            aryRetVal.Add((UInt32)(data[iOffset] % 40));

            for (int i = iOffset + 1; i < iOffset + iLength; i++)
            {
                // Bytes with the continuation bit set accumulate 7 bits each. A byte below 128
                // ends the current arc.
                iVal |= (0x7Fu & data[i]);
                if (data[i] < 128)
                {
                    aryRetVal.Add(iVal);
                    iVal = 0;
                }
                else
                {
                    iVal <<= 7;
                }
            }
            // A leftover value means the last arc ended on a continuation byte, so the OID is
            // truncated.
            if (iVal != 0)
            {
                    throw new SNMPException("SNMP_ASN_Coder: OID not formed correctly.");
            }
            return aryRetVal.ToArray();
        }
        #endregion

        #region BytesToString
		/// <summary>
		/// Converts ASN encoded data to a string.
		/// </summary>
		/// <param name="data">Encoded ASN data</param>
		/// <param name="iOffset">Offset in data where the string begins</param>
		/// <param name="iLength">Length of the string in data (in bytes)</param>
		/// <returns>String in data.</returns>
        public static string BytesToString(byte[] data, int iOffset, int iLength)
        {
            return Encoding.ASCII.GetString(data, iOffset, iLength);
        }
        #endregion

        #region CheckDataArguments
		/// <summary>
		/// Ensures the arguments such as the data, offset in data, and length from offset are valid.  
		/// If not valid throws the appropriate exceptions.
		/// </summary>
		/// <param name="data">The data to verify.</param>
		/// <param name="iOffset">The offset to verify.</param>
		/// <param name="iLength">The length to verify.</param>
        private static void CheckDataArguments(byte[] data, int iOffset, int iLength)
        {
            if (data == null)
            {
                throw new ArgumentNullException("SNMP_ASN_Coder: data cannot be null.");
            }
            else if (iLength < 0 || iOffset < 0)
            {
                // Zero is accepted here even though the message says "greater than zero".
                throw new ArgumentOutOfRangeException("SNMP_ASN_Coder: iLength and iOffset must be greater than zero.");
            }
            else if (data.Length < iLength + iOffset)
            {
                throw new ArgumentOutOfRangeException("SNMP_ASN_Coder: Insufficent data length.");
            }
        }
        #endregion
	}
	#endregion
}
