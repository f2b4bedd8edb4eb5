using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using CALBETOR.Simulators.Shared;

namespace CALBETOR.Simulators.Server.Model
{
    /// <summary>
    /// The pool of this machine's IPv4 addresses that a simulated unit can bind to. Each unit
    /// binds its own address, since the XPort UDP port is fixed.
    /// </summary>
    public class IPModel
    {
        #region Data

        private static readonly IPModel s_Instance = new IPModel();

        private readonly List<IPInfo> m_IPs;

        #endregion

        #region Constructors
        /// <summary>
        /// Reads the IPv4 addresses of every network interface, the loopback one included, once.
        /// </summary>
        private IPModel()
        {
            this.m_IPs = new List<IPInfo>();
            foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                foreach (UnicastIPAddressInformation ip in nic.GetIPProperties().UnicastAddresses)
                {
                    if (ip.Address.AddressFamily == AddressFamily.InterNetwork)
                    {
                        this.m_IPs.Add(new IPInfo() { Id = this.m_IPs.Count, Address = ip.Address.ToString(), Used = false });
                    }
                }
            }
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets the one model the controllers share.
        /// </summary>
        public static IPModel Instance
        {
            get { return s_Instance; }
        }

        /// <summary>
        /// Gets the addresses; Used marks one that a simulator holds.
        /// </summary>
        public List<IPInfo> IPs
        {
            get { return m_IPs; }
        }
        #endregion
    }
}
