/*
 * Shared code for the configuration reply and the configuration write, which carry the same
 * 120-byte block after the 4-byte header. BuildFromBytes unpacks the block into a packed struct
 * and lifts five channel 1 values into properties. GetBytesList writes those five values back into
 * the same struct and packs it, so every field the properties don't cover is sent again exactly as
 * last read. The ActiveConnect name lookup used by the device layer also lives here.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Runtime.InteropServices;

using CALBETOR.UtilitiesLibrary.Extensions;
using CALBETOR.UtilitiesLibrary.IO;

namespace CALBETOR.DeviceCommunicationLibrary.XPort {
    public static class XPortConfigurationExtensions {
        private static readonly string[] possibleActiveConnectStrings =
            new string[] { "None", "With Any Character", "With Active Mdm Ctrl In",
                           "With Start Character", "Manual Connection", "Auto Connect"};

        /// <summary>
        /// The enum value indexes the six names directly, so it must convert to 0 through 5; for
        /// example, 5 yields "Auto Connect".
        /// </summary>
        public static string StringValue(this ActiveConnect ac) {
            return possibleActiveConnectStrings[(Int32)ac];
        }
    }

    public abstract class StandardConfigurationCommand : Command {

        /// <summary>
        /// Pack = 1 and the fixed array sizes make the struct match the block with no padding:
        /// general settings at bytes 0–15, a 48-byte channel 1 block at 16–63, the same layout for
        /// channel 2 at 64–111, and 8 name bytes at 112–119, for 120 in total.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, Size=StandardConfigurationStructSize)]
        protected struct StandardConfigurationStruct {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst=4)]
            public readonly byte[] XPortIP;
            public byte Reserved;
            public byte FlagByte;
            public byte NumberOfSubnetHostBits;
            public byte TCPKeepalive;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public readonly byte[] TelnetConfigPassword;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst=4)]
            public readonly byte[] GatewayIP;

            public byte LineInterfaceMode_CH1;
            public byte LineSpeed_CH1;
            public byte FlowControl_CH1;
            public byte ReservedA_CH1;
            public ushort OwnTCPPort_CH1;
            public ushort RemoteTCPPort_CH1;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst=4)]
            public readonly byte[] RemoteIPAddress_CH1;
            public byte ConnectConfiguration_CH1;
            public byte DisconnectConfiguration_CH1;
            public byte InactivityTimeoutMinutes_CH1;
            public byte InactivityTimeoutSeconds_CH1;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst=2)]
            public readonly byte[] Sendchar_CH1;
            public byte FlushMode_CH1;
            public byte PackCtrlByte_CH1;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst=12)]
            public readonly byte[] ReservedB_CH1;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst=16)]
            public readonly byte[] TerminalName_CH1;

            public byte LineInterfaceMode_CH2;
            public byte LineSpeed_CH2;
            public byte FlowControl_CH2;
            public byte ReservedA_CH2;
            public ushort OwnTCPPort_CH2;
            public ushort RemoteTCPPort_CH2;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst=4)]
            public readonly byte[] RemoteIPAddress_CH2;
            public byte ConnectConfiguration_CH2;
            public byte DisconnectConfiguration_CH2;
            public byte InactivityTimeoutMinutes_CH2;
            public byte InactivityTimeoutSeconds_CH2;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst=2)]
            public readonly byte[] Sendchar_CH2;
            public byte FlushMode_CH2;
            public byte PackCtrlByte_CH2;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst=12)]
            public readonly byte[] ReservedB_CH2;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst=16)]
            public readonly byte[] TerminalName_CH2;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst=8)]
            public readonly byte[] DHCPDeviceName_Part1;
        }

        protected const int StandardConfigurationStructSize = 120; //Enough room read/write up to the DHCPDeviceName_Part1
        private StandardConfigurationStruct m_CmdBackingData;

        private IPAddress m_XPortIP = null;
        private IPAddress m_RemoteHostIP_CH1 = null;

        public IPAddress XPortIP {
            get { return m_XPortIP; }
            set { 
                if(value == null) {
                    throw new ArgumentNullException("XPortIP");
                }
                m_XPortIP = value; 
            }
        }
        /// <summary>
        /// Kept as int but cast to ushort when serialized, which keeps only the low 16 bits, e.g.
        /// 70000 is sent as 4464.
        /// </summary>
        public int LocalTCPPort_CH1 { get; set; }
        public int RemoteTCPPort_CH1 { get; set; }
        public byte ConnectConfiguration_CH1 { get; set; }

        public IPAddress RemoteHostIP_CH1 {
            get { return m_RemoteHostIP_CH1; }
            set {
                if(value == null) {
                    throw new ArgumentNullException("RemoteHostIP_CH1");
                }
                m_RemoteHostIP_CH1 = value; 
            }
        }

        public StandardConfigurationCommand()
            : base() {
            XPortIP = IPAddress.None;
            RemoteHostIP_CH1 = IPAddress.None;
        }

        /// <summary>
        /// Copies every setting and assigns the packed struct by value, but the struct's array
        /// fields still refer to the source's arrays, so the copy and the source share those bytes.
        /// Assigning the backing fields skips the setters' null checks.
        /// </summary>
        public StandardConfigurationCommand(StandardConfigurationCommand scc) {
            m_CmdBackingData = scc.m_CmdBackingData;
            CommandCode = scc.CommandCode;
            ConnectConfiguration_CH1 = scc.ConnectConfiguration_CH1;
            Length = scc.Length;
            LocalTCPPort_CH1 = scc.LocalTCPPort_CH1;
            RebootDevice = scc.RebootDevice;
            m_RemoteHostIP_CH1 = scc.m_RemoteHostIP_CH1;
            RemoteTCPPort_CH1 = scc.RemoteTCPPort_CH1;
            m_XPortIP = scc.m_XPortIP;
        }

        /// <summary>
        /// Produces the header followed by all 120 block bytes. Only the XPort IP, the channel 1
        /// ports, the channel 1 remote IP and the connect byte come from properties; the rest comes
        /// from the last parsed block, or from a new struct if none was parsed.
        /// </summary>
        public override List<byte> GetBytesList() {
            List<byte> retVal = base.GetBytesList();

            if(m_CmdBackingData.XPortIP == null) {
                m_CmdBackingData = IOUtilities.GetNewPackedStruct<StandardConfigurationStruct>();
            }

            // The IP fields are four bytes wide, so only IPv4 addresses fit; GetAddressBytes
            // returns four bytes for those.
            byte[] ipByteArray = XPortIP.GetAddressBytes();
            Buffer.BlockCopy(ipByteArray, 0, m_CmdBackingData.XPortIP, 0, ipByteArray.Length);

            m_CmdBackingData.OwnTCPPort_CH1 = (ushort)LocalTCPPort_CH1;
            m_CmdBackingData.RemoteTCPPort_CH1 = (ushort)RemoteTCPPort_CH1;

            byte[] remoteHostIPArray = RemoteHostIP_CH1.GetAddressBytes();
            Buffer.BlockCopy(remoteHostIPArray, 0, m_CmdBackingData.RemoteIPAddress_CH1, 0, remoteHostIPArray.Length);

            m_CmdBackingData.ConnectConfiguration_CH1 = ConnectConfiguration_CH1;

            retVal.AddRange(m_CmdBackingData.PackedStructToBytes());

            return retVal;
        }

        /// <summary>
        /// Reads the block at the header end, then sets the five properties from it. It returns
        /// iOffset + 124 for both subclasses, e.g. offset 0 gives 124.
        /// </summary>
        public override int BuildFromBytes(byte[] data, int iOffset = 0) {
            var i = base.BuildFromBytes(data, iOffset);

            byte[] commandBytes = new byte[StandardConfigurationStructSize];
            Buffer.BlockCopy(data, i, commandBytes, 0, commandBytes.Length);
            m_CmdBackingData = commandBytes.BytesToPackedStruct<StandardConfigurationStruct>();

            XPortIP = new IPAddress(m_CmdBackingData.XPortIP);
            LocalTCPPort_CH1 = m_CmdBackingData.OwnTCPPort_CH1;
            RemoteTCPPort_CH1 = m_CmdBackingData.RemoteTCPPort_CH1;
            RemoteHostIP_CH1 = new IPAddress(m_CmdBackingData.RemoteIPAddress_CH1);
            ConnectConfiguration_CH1 = m_CmdBackingData.ConnectConfiguration_CH1;

            return iOffset + Length;
        }
    }
}
