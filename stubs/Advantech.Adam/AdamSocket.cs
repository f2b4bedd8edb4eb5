// Stand-in for Advantech's ADAM .NET library (Advantech.Adam): members that 006 calls only.
using System;
using System.Collections;
using System.Net.Sockets;

namespace Advantech.Adam
{
    public enum AdamType { Adam6000 }
    public enum Adam6000Type { Adam6060 }

    public class AdamInformation
    {
        public byte[] IP, Mac, Gateway, Subnet;
        public string DeviceName, Description;
    }

    public class AdamSocket
    {
        public AdamType AdamSeriesType { get { throw new NotImplementedException(); } }
        public void SetTimeout(int connect, int send, int receive) { throw new NotImplementedException(); }
        public bool Connect(string ip, ProtocolType protocol, int port) { throw new NotImplementedException(); }
        public void Disconnect() { throw new NotImplementedException(); }
        public AdamConfiguration Configuration() { throw new NotImplementedException(); }
        public AdamModbus Modbus() { throw new NotImplementedException(); }
        public static bool GetAdamDeviceList(int timeout_ms, out ArrayList list) { throw new NotImplementedException(); }
    }

    public class AdamConfiguration
    {
        public bool GetModuleName(out string name) { throw new NotImplementedException(); }
        public bool GetFirmwareVer(out string version) { throw new NotImplementedException(); }
        public bool GetP2pGclPort(out int port) { throw new NotImplementedException(); }
        public bool GetP2P_Config(int channel, out bool enable, out int ipCount, out byte[] ipAddresses, out int timeout, out byte hotStandby, out bool[] mask) { throw new NotImplementedException(); }
    }

    public class AdamModbus
    {
        public bool ReadInputStatus(int start, int count, out bool[] values) { throw new NotImplementedException(); }
        public bool ReadCoilStatus(int start, int count, out bool[] values) { throw new NotImplementedException(); }
        public bool ForceSingleCoil(int address, bool value) { throw new NotImplementedException(); }
    }
}
