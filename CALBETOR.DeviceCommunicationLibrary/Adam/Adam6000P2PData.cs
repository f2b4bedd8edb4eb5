using System;
using System.Collections;
using System.Linq;
using System.Text;

namespace CALBETOR.DeviceCommunicationLibrary.Adam {
    /// <summary>
    /// This class defines the expected Adam6000 Data communicated over UDP Packets for
    /// Point-To-Point Peer Comm.  Adding new capabilities to this class should be enclosed within
    /// appropriate properties.
    /// </summary>
    public class Adam6000P2PData {

        /// <summary>
        /// Defines the length of a UDP packet for an Adam P2P packet.
        /// </summary>
        private const int P2P_UDP_PACKET_SIZE = 29;

        /// <summary>
        /// The number of channels on the Adam 6051.  This could later be used to customize data
        /// structures to different Adam models.
        /// </summary>
        private const int NUMBER_DI_CHANNELS = 32;

        /// <summary>
        /// The expected header to stratify the packet against in P2P Communications
        /// </summary>
        private const String strHeader = "#01RdFFFF";


        /// <summary>
        /// An array of bools...each index into arrDIValid represents one channel, and indicates if A) the ADAM
        /// module is reporting that channel and B) that channel is valid.
        /// </summary>
        private BitArray arrDIValid;


        /// <summary>
        /// An array of bools...each index into the arrDIStatus represents one channel, and indicates if
        /// the particular channel is presently on or off.
        /// </summary>
        private BitArray arrDIStatus;

        /// <summary>
        /// An array of bools...each index into the arrCOS represents one channel...each
        /// index indicates if that channel has had a change of state.
        /// </summary>
        private BitArray arrCOS;


        /// <summary>
        /// Creates a new Adam P2P data with all channels invalid and non-reporting.
        /// </summary>
        public Adam6000P2PData() {
            arrDIValid = new BitArray(NUMBER_DI_CHANNELS);
            arrDIStatus = new BitArray(NUMBER_DI_CHANNELS);
            arrCOS = new BitArray(NUMBER_DI_CHANNELS);
        }


        /// <summary>
        /// Creates an Adam P2P data from the specified bytes array.  The internal
        /// method verifies the bytes is at least as long as necessary to contain an
        /// Adam UDP packet.  The method begins decoding after the 9th byte (the #01RdFFFF).
        /// </summary>
        /// <param name="data">The packet to decode into the Adam P2P data.</param>
        public Adam6000P2PData(byte[] data) {
            BuildFromP2PBytes(data);
        }


        /// <summary>
        /// Gets the expected header of the UDP packet.
        /// </summary>
        public string Header { get { return strHeader; } }


        /// <summary>
        /// Gets the size in bytes of a P2P data packet.
        /// </summary>
        public int P2PDataSize { get { return P2P_UDP_PACKET_SIZE; } }


        /// <summary>
        /// Returns the number of input channels available for this P2P packet.
        /// </summary>
        public int MaxInputChannels { get { return NUMBER_DI_CHANNELS; } }


        /// <summary>
        /// Determines if a channel is valid/reporting in this packet.
        /// </summary>
        /// <param name="channel">A valid channel number...0 to 31.</param>
        /// <returns>True if the channel is valid and reporting, false otherwise</returns>
        public bool ChannelValid(int channel) {
            // Channel must be 0 to 31; BitArray throws ArgumentOutOfRangeException otherwise.
            return arrDIValid[channel];
        }


        /// <summary>
        /// Sets if a channel is valid/reporting in this packet.
        /// </summary>
        /// <param name="channel">A valid channel number, 0 to 31.</param>
        /// <param name="isValid">True, if the channel is valid and reporting, false otherwise.</param>
        public void ChannelValid(int channel, bool isValid) {
            arrDIValid[channel] = isValid;
        }


        /// <summary>
        /// Gets the current status of a reporting channel on the device rack.
        /// </summary>
        /// <param name="channel">A valid channel number 0 to 31.</param>
        /// <returns></returns>
        public bool DigitalInput(int channel) {
            return arrDIStatus[channel];
        }


        /// <summary>
        /// Sets the current status (on/off) of a channel on the device rack.
        /// </summary>
        /// <param name="channel">A valid channel number 0 to 31.</param>
        /// <param name="value">True if the channel is on, false is the channel is off.</param>
        public void DigitalInput(int channel, bool value) {
            arrDIStatus[channel] = value;
        }


        /// <summary>
        /// Gets the change of state for a particular channel.
        /// </summary>
        /// <param name="channel">A valid channel number 0 to 31.</param>
        /// <returns></returns>
        public bool ChangeOfState(int channel) {
            return arrCOS[channel];
        }


        /// <summary>
        /// Sets the change of state for a particular channel.
        /// </summary>
        /// <param name="channel">A valid channel number 0 to 31.</param>
        /// <param name="value">True if the channel has changed state, false otherwise.</param>
        public void ChangeOfState(int channel, bool value) {
            arrCOS[channel] = value;
        }


        /// <summary>
        /// Builds a new Adam P2P Data from the specified bytes.
        /// </summary>
        /// <param name="data">The data to use to build an AdamP2PData.</param>
        /// <exception cref="ArgumentNullException">
        /// Thrown when data is null.
        /// </exception>
        /// <exception cref="FormatException">
        /// Thrown when data is does not start with the P2P_UDP_HEADER,
        /// or the length of data is insufficient to contain an Adam 6051 P2P Data packet.
        /// </exception>
        public void BuildFromP2PBytes(byte[] data) {
            byte[] bytesMask = new byte[4];
            // Throws on null, a buffer shorter than 29 bytes, or a wrong header, so the copies
            // below always stay in bounds.
            VerifyP2PBytesInternal(data, true);

            //parse/convert the data bytes into a channel validity bitset
            System.Buffer.BlockCopy(data, DATA_MASK_START_INDEX, bytesMask, 0, 4);
            // BitArray takes bit 0 from the lowest bit of the first byte, so reversing these four
            // bytes makes channel 0 the lowest bit of the last packet byte.
            System.Array.Reverse(bytesMask); //correct for little-endian system architectures
            this.arrDIValid = new BitArray(bytesMask);

            //parse/convert the data bytes into a digital input bitset
            System.Buffer.BlockCopy(data, DI_DATA_START_INDEX, bytesMask, 0, 4);
            // Ordered as the validity mask is, so channel 0 is the lowest bit of the last byte.
            System.Array.Reverse(bytesMask);
            this.arrDIStatus = new BitArray(bytesMask);

            //parse/convert the data bytes into a change-of-state input bitset
            System.Buffer.BlockCopy(data, COS_DATA_START_INDEX, bytesMask, 0, 4);
            System.Array.Reverse(bytesMask);
            this.arrCOS = new BitArray(bytesMask);
        }


        /// <summary>
        /// This method creates a copy of BitsetAdamP2PData that has been completely initialized.
        /// </summary>
        /// <param name="data">The data to use to build an AdamP2PData.</param>
        /// <returns>The fully initialized adam P2P data object.</returns>
        /// <exception cref="ArgumentNullException">
        /// Thrown when data is null.
        /// </exception>
        /// <exception cref="FormatException">
        /// Thrown when data is does not start with the P2P_UDP_HEADER,
        /// or the length of data is insufficient to contain an Adam 6051 P2P Data packet.
        /// </exception>
        public static Adam6000P2PData BytesToAdamP2PData(byte[] data) {
            return new Adam6000P2PData(data);
        }


        /// <summary>
        /// Indicates if the bytes in the array represent an Adam P2P data packet.
        /// </summary>
        /// <param name="data">The array of bytes to verify.</param>
        /// <returns>True when the array is a valid Adam P2P packet, False if
        /// data is null, the array is insufficiently large or data does not begin with the correct header.</returns>
        public static bool VerifyP2PBytes(byte[] data) {
            return VerifyP2PBytesInternal(data, false);
        }


        /// <summary>
        /// Displays the channels, reporting status as a string.
        /// </summary>
        /// <returns></returns>
        public override string ToString() {
            const string COS_ON = "+";
            const string COS_OFF = " ";
            string retVal = "";
            string cos = "";
            // Only valid channels are printed. Example: channel 3 valid, on and changed gives
            // "ch3=1+  ".
            for (int i = 0; i < this.arrDIValid.Count; i++) {
                if (arrDIValid[i] == true) {
                    int statusBit = arrDIStatus[i] ? 1 : 0;
                    cos = arrCOS[i] ? COS_ON : COS_OFF;
                    retVal += "ch" + i.ToString() + "=" + statusBit.ToString() + cos;
                    retVal += "  ";
                }
            }
            return retVal;
        }




        /// <summary>
        /// This method provides a means to determine if the specified block
        /// of bytes has a valid Adam 6051 header and has sufficient room to
        /// contain an Adam P2P data packet.  This internal method provides
        /// a means to either throw exceptions, or quietly return true or false
        /// from the verification.
        /// </summary>
        /// <param name="data">The data to verify</param>
        /// <param name="throwExceptions">True if exceptions should be thrown, false otherwise</param>
        /// <returns>True if there were no problems with the verification, false if there
        /// was some kind of problem.</returns>
        /// <exception cref="ArgumentNullException">
        /// Thrown when data is null.
        /// </exception>
        /// <exception cref="FormatException">
        /// Thrown when data is does not start with the P2P_UDP_HEADER,
        /// or the length of data is insufficient to contain an Adam 6051 P2P Data packet.
        /// </exception>
        private static bool VerifyP2PBytesInternal(byte[] data, bool throwExceptions) {
            if (data == null) {
                if (throwExceptions) {
                    // The argument is used as the parameter name, so the message is the default
                    // one.
                    throw new ArgumentNullException("data cannot be null");
                } else {
                    return false;
                }
            }
            // Longer buffers are accepted; bytes past index 28 are ignored.
            if (data.Length < P2P_UDP_PACKET_SIZE) {
                if (throwExceptions ) {
                    throw new FormatException("data.Length less than the Adam P2P UDP packet size");
                } else {
                    return false;
                }
            }
            // The header is read as the first 9 bytes in ASCII and must match exactly, including
            // case.
            String header = System.Text.Encoding.ASCII.GetString(data, 0, 9);
            if (header != Adam6000P2PData.strHeader) {
                if (throwExceptions) {
                    throw new FormatException("Invalid Adam P2P header");
                } else {
                    return false;
                }
            }
            return true;
        }


        #region Constants for Decoding the P2P Data Packets

        /// <summary>
        /// Provides the starting index into the data array where the digital inputs' bitmask begins.
        /// </summary>
        private const int DATA_MASK_START_INDEX = 9;

        /// <summary>
        /// This value tells where the DI startus data starts within the packet.
        /// </summary>
        private const int DI_DATA_START_INDEX = 21;


        /// <summary>
        /// This value tells where the COS data starts within the packet. 
        /// </summary>
        private const int COS_DATA_START_INDEX = 25;

        #endregion // Constants for Decoding the P2P Data Packets
    }
}
