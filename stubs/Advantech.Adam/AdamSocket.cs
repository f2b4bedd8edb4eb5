// Stand-in for Advantech's ADAM .NET library (Advantech.Adam): members that 006 calls only.
// The modules are simulated in memory (AdamModule): a module added for an IP address is listed by
// GetAdamDeviceList and answers Connect, configuration and Modbus calls made to that address.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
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

    /// <summary>
    /// A module simulated in memory in place of the hardware, found by the IP in its Information.
    /// </summary>
    public class AdamModule
    {
        #region Simulated State

        internal static readonly List<AdamModule> m_Modules = new List<AdamModule>();

        public AdamInformation Information;
        public AdamType SeriesType = AdamType.Adam6000;
        public string ModuleName = "6060";
        public string FirmwareVersion = "1.00";
        public int P2PPort = 1025;
        public bool P2PEnabled;
        public byte[] P2PAddresses = new byte[0];
        public int P2PTimeout;
        public byte P2PHotStandby;
        public bool[] P2PMask = new bool[6];

        /// <summary>
        /// Modbus discrete inputs and coils, indexed by their address from 1 (the ADAM-6060 has its
        /// inputs at 1 to 6 and its relay coils at 0x11 to 0x16).
        /// </summary>
        public bool[] Inputs = new bool[0x20];
        public bool[] Coils = new bool[0x20];

        #endregion

        /// <summary>
        /// Adds a module answering at the given IP address.
        /// </summary>
        public static AdamModule Add(string ip)
        {
            var module = new AdamModule();
            module.Information = new AdamInformation { IP = IPAddress.Parse(ip).GetAddressBytes(), Mac = new byte[6], Gateway = new byte[4], Subnet = new byte[4], DeviceName = "ADAM-6060", Description = "" };
            lock (m_Modules)
                m_Modules.Add(module);
            return module;
        }

        /// <summary>
        /// Takes the module off the network: it no longer answers.
        /// </summary>
        public void Remove()
        {
            lock (m_Modules)
                m_Modules.Remove(this);
        }
    }

    public class AdamSocket
    {
        private AdamModule m_Module;

        public AdamType AdamSeriesType { get; private set; }

        /// <summary>
        /// Simulated modules answer at once, so the timeouts have nothing to limit.
        /// </summary>
        public void SetTimeout(int connect, int send, int receive) { }

        /// <summary>
        /// False when no module answers at the address.
        /// </summary>
        public bool Connect(string ip, ProtocolType protocol, int port)
        {
            lock (AdamModule.m_Modules)
                m_Module = AdamModule.m_Modules.FirstOrDefault(m => new IPAddress(m.Information.IP).ToString() == ip);
            if (m_Module == null)
                return false;
            AdamSeriesType = m_Module.SeriesType;
            return true;
        }

        public void Disconnect() { m_Module = null; }

        public AdamConfiguration Configuration() { return new AdamConfiguration(m_Module); }

        public AdamModbus Modbus() { return new AdamModbus(m_Module); }

        /// <summary>
        /// Lists the AdamInformation of every module on the (simulated) network.
        /// </summary>
        public static bool GetAdamDeviceList(int timeout_ms, out ArrayList list)
        {
            lock (AdamModule.m_Modules)
                list = new ArrayList(AdamModule.m_Modules.Select(m => m.Information).ToList());
            return true;
        }
    }

    /// <summary>
    /// Configuration calls to the connected module; each returns false when not connected.
    /// </summary>
    public class AdamConfiguration
    {
        private AdamModule m_Module;

        internal AdamConfiguration(AdamModule module) { m_Module = module; }

        public bool GetModuleName(out string name)
        {
            name = m_Module?.ModuleName;
            return m_Module != null;
        }

        public bool GetFirmwareVer(out string version)
        {
            version = m_Module?.FirmwareVersion;
            return m_Module != null;
        }

        public bool GetP2pGclPort(out int port)
        {
            port = m_Module?.P2PPort ?? 0;
            return m_Module != null;
        }

        public bool GetP2P_Config(int channel, out bool enable, out int ipCount, out byte[] ipAddresses, out int timeout, out byte hotStandby, out bool[] mask)
        {
            enable = m_Module?.P2PEnabled ?? false;
            ipAddresses = m_Module?.P2PAddresses;
            ipCount = (ipAddresses?.Length ?? 0) / 4;
            timeout = m_Module?.P2PTimeout ?? 0;
            hotStandby = m_Module?.P2PHotStandby ?? 0;
            mask = m_Module?.P2PMask;
            return m_Module != null && channel >= 0 && channel < mask.Length;
        }
    }

    /// <summary>
    /// Modbus calls to the connected module, with addresses from 1; each returns false when not
    /// connected or when the addresses are outside the module's.
    /// </summary>
    public class AdamModbus
    {
        private AdamModule m_Module;

        internal AdamModbus(AdamModule module) { m_Module = module; }

        public bool ReadInputStatus(int start, int count, out bool[] values)
        {
            return Read(m_Module?.Inputs, start, count, out values);
        }

        public bool ReadCoilStatus(int start, int count, out bool[] values)
        {
            return Read(m_Module?.Coils, start, count, out values);
        }

        public bool ForceSingleCoil(int address, bool value)
        {
            if (m_Module == null || address < 1 || address >= m_Module.Coils.Length)
                return false;
            m_Module.Coils[address] = value;
            return true;
        }

        private static bool Read(bool[] bits, int start, int count, out bool[] values)
        {
            values = null;
            if (bits == null || start < 1 || count < 1 || start + count > bits.Length)
                return false;
            values = bits.Skip(start).Take(count).ToArray();
            return true;
        }
    }
}
