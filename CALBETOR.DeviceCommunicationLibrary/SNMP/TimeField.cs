using System;
using System.Linq;

namespace CALBETOR.DeviceCommunicationLibrary.SNMP
{
    /// <summary>
    /// An SNMP Time Field.
    /// </summary>
    public class TimeField : PrimitiveField
    {
        #region Time property
        /// <summary>
        /// Gets or sets the time of the TimeField.  Resolution is in 10ms.
        /// </summary>
        public TimeSpan Time { get; set; }
        #endregion

        #region constructors
        /// <summary>
        /// Initializes a new default instance of the <see cref="TimeField"/> class.
        /// </summary>
        public TimeField()
        {
            FieldType = FieldDataTypes.TimeTicks;
        }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="TimeField"/> class.
        /// </summary>
        /// <param name="time">The time.</param>
        public TimeField(TimeSpan time): this(){
            Time = time;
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
            return "Time: " + Time.ToString();
        }
        #endregion

        #region GetBytes
        /// <summary>
        /// Gets a byte array that represents this TimeField.
        /// </summary>
        /// <returns>A byte array that represents this TimeField.</returns>
        public override byte[] GetBytes()
        {
            byte[]  valueBytes;
            long lTimeInCenti = 0;
            long lTimeInTicks = 0;
            if (Time != null)
            {
                lTimeInTicks = Time.Ticks;
                //first go from 100-nanosec to ms
                //then go from ms to centisec
                lTimeInCenti = (lTimeInTicks / 10000) / 10;
            }

            valueBytes = SNMP_ASN_Coder.Int64ToBytes(lTimeInCenti);
            
            return PrependTypeAndLengthBytes(valueBytes);
        }
        #endregion

        #region BuildFromBytes
        /// <summary>
        /// Builds a TimeField from an array of bytes.
        /// </summary>
        /// <param name="data">The array of bytes to build from.</param>
        /// <param name="iOffset">The offset in the array to start building the time from.</param>
        /// <returns>Returns the nextIndexInBufferToBuild.</returns>
        public override int BuildFromBytes(byte[] data, int iOffset)
        {
            int iRetVal = iOffset;
            // Requires a type byte, a length byte and at least one value byte.
            CheckForSufficientDataLength(data, iRetVal, 3);
            CheckFieldType(data, iRetVal);

            //The second field is length.  It tells us how many bytes the value has.
            int iBytesInValue;
            int iBytesUsedForLength;
            SNMP_ASN_Coder.BytesToLength(data, iRetVal + 1, out iBytesInValue, out iBytesUsedForLength);
            iRetVal = iRetVal + iBytesUsedForLength + 1;

            CheckForSufficientDataLength(data, iRetVal, iBytesInValue);
            //Read the integer
            Int64 time64Value = SNMP_ASN_Coder.BytesToInt64(data, iRetVal, iBytesInValue);

            // This is the inverse of GetBytes: centiseconds times 100,000 gives ticks. For example
            // 150 becomes 1.5 s.
            Time = TimeSpan.FromTicks(time64Value * 10 * 10000);

            return iRetVal + iBytesInValue;
        }
        #endregion
    }
}
