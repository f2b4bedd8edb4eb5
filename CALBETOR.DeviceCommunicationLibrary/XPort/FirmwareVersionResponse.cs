/*
 * Models the firmware-version reply: a 4-byte header plus a 26-byte payload. Parsing fills a
 * packed struct from the payload and exposes only the MAC address; serializing reuses the last
 * parsed struct and overwrites only its MAC bytes with MacAddress, so the other payload bytes go
 * out as they were read.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using System.Net.NetworkInformation;

using CALBETOR.UtilitiesLibrary.Extensions;
using CALBETOR.UtilitiesLibrary.IO;

namespace CALBETOR.DeviceCommunicationLibrary.XPort {
    public class FirmwareVersionResponse : Command {
        /// <summary>
        /// Packed with no padding so it maps byte for byte onto the payload: version at bytes 0–15,
        /// serial info at 16–19, MAC at 20–25.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack=1, Size=FirmwareVersionResponseDataSize)]
        protected struct FirmwareVersionResponseStruct {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst=16)]
            public readonly byte[] FirmwareVersion;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst=4)]
            public readonly byte[] SerialInfo;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst=6)]
            public readonly byte[] MACAddress;
        }
        
        private const int FirmwareVersionResponseDataSize = 26;
        public const byte CommandByte = 247;

        public PhysicalAddress MacAddress { get; private set; }

        private FirmwareVersionResponseStruct m_CmdBackingData;

        public FirmwareVersionResponse()
            : base() {
            RebootDevice = false;
            CommandCode = CommandByte;
            Length = CommandLength + FirmwareVersionResponseDataSize;

            MacAddress = PhysicalAddress.Parse("00-00-00-00-00-00");
        }

        public override List<byte> GetBytesList() {
            List<byte> retVal = base.GetBytesList();

            // A struct that was never parsed has null arrays, so a new one is fetched before the
            // BlockCopy below needs a destination.
            if(m_CmdBackingData.MACAddress == null) {
                m_CmdBackingData = IOUtilities.GetNewPackedStruct<FirmwareVersionResponseStruct>();
            }

            byte[] macBytes = MacAddress.GetAddressBytes();
            Buffer.BlockCopy(macBytes, 0, m_CmdBackingData.MACAddress, 0, macBytes.Length);

            retVal.AddRange(m_CmdBackingData.PackedStructToBytes<FirmwareVersionResponseStruct>());

            return retVal;
        }

        /// <summary>
        /// Reads the 26 payload bytes at the header end and returns the position just past the
        /// whole response, e.g. offset 0 returns 30.
        /// </summary>
        public override int BuildFromBytes(byte[] data, int iOffset = 0) {
            int i = base.BuildFromBytes(data, iOffset);

            byte[] commandBytes = new byte[FirmwareVersionResponseDataSize];
            Buffer.BlockCopy(data, i, commandBytes, 0, commandBytes.Length);
            m_CmdBackingData = commandBytes.BytesToPackedStruct<FirmwareVersionResponseStruct>();

            MacAddress = new PhysicalAddress(m_CmdBackingData.MACAddress);

            return iOffset + Length;
        }
    }
}
