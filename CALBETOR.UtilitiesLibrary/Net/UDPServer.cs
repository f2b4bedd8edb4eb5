using System.Collections.Generic;

namespace CALBETOR.UtilitiesLibrary.Net
{
    /// <summary>
    /// The UDP server bound to any local address.
    /// </summary>
    public class UDPServer : UDPServerForSpecificIP
    {
        /// <summary>
        /// Initializes the UDP Server state.
        /// </summary>
        /// <param name="port">UDP Port to listen to, or AnyPort.</param>
        public UDPServer(int port)
            : base(port)
        {
        }
    }

    /// <summary>
    /// Hands out one shared UDPServer per port, so that every user of a port shares its socket.
    /// Each user calls Start and Stop once; the server counts them.
    /// </summary>
    public static class UDPManager
    {
        private static readonly Dictionary<int, UDPServer> m_Servers = new Dictionary<int, UDPServer>();

        /// <summary>
        /// Gets the server for a port; AnyPort gives a new server on a free port each call.
        /// </summary>
        public static UDPServer GetServer(int port)
        {
            if (port == UDPServer.AnyPort)
                return new UDPServer(port);

            lock (m_Servers)
            {
                UDPServer server;
                if (!m_Servers.TryGetValue(port, out server))
                    m_Servers[port] = server = new UDPServer(port);
                return server;
            }
        }
    }
}
