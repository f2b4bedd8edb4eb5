/*
 * Sends XPort commands over UDP to XPortDataPort, either by IPv4 broadcast or to one address.
 * Incoming datagrams are turned into Command objects and raised through CommandReceivedEvent,
 * together with the sender's address, both ports and the receive time, which
 * XPortCommandReceivedEventArgs carries to handlers. IsRunning, Start and Stop pass straight
 * through to the underlying UDP server.
 */
using System;
using System.Text;
using System.Net;
using System.Net.Sockets;

using CALBETOR.UtilitiesLibrary.Net;
using CALBETOR.UtilitiesLibrary.Extensions;

namespace CALBETOR.DeviceCommunicationLibrary.XPort {
    public class XPortCommandReceivedEventArgs : NetworkEventArgs {
        public Command Command { get; private set; }
        public XPortCommandReceivedEventArgs(Command command, IPAddress senderIP, Int32 remotePort, Int32 localPort, DateTime time)
            : base(senderIP, remotePort, localPort, time) {
            this.Command = command;
        }
    }

    public class XPortServer {
        public event EventHandler<XPortCommandReceivedEventArgs> CommandReceivedEvent;

        private UDPServer m_UDPXPortServer;

        public bool IsRunning { get { return m_UDPXPortServer.IsRunning; } }

        public const int XPortDataPort = 30718;
        public XPortServer() {
            m_UDPXPortServer = UDPManager.GetServer(0);
            m_UDPXPortServer.ASyncReceivedDataThread = false;
            m_UDPXPortServer.ReceivedDataEvent += OnXPortUDPServerReceivedDataEvent;
        }

        public void Start() {
            m_UDPXPortServer.Start();
        }

        public void Stop() {
            m_UDPXPortServer.Stop();
        }

        public void Broadcast(Command cmd) {
            m_UDPXPortServer.BroadcastIPv4(cmd.GetBytes(), XPortDataPort);
        }

        /// <summary>
        /// A host name or address string is resolved through DNS, and only the first returned
        /// address is used.
        /// </summary>
        public void Send(Command cmd, String address) {
            Send(cmd, Dns.GetHostAddresses(address)[0]);
        }

        public void Send(Command cmd, IPAddress ip) {
            m_UDPXPortServer.Send(cmd.GetBytes(), ip, XPortDataPort);
        }

        /// <summary>
        /// Each datagram is parsed from its first byte. Only XPortException is caught, so packets
        /// too short for a header or carrying an unknown code are dropped without raising the
        /// event.
        /// </summary>
        private void OnXPortUDPServerReceivedDataEvent(object sender, NetworkDataReceivedEventArgs e) {
            try {
                Command cmd = CommandProcessor.BuildCommandFromBytes(e.Data, 0);
                CommandReceivedEvent.SafeInvoke(this, new XPortCommandReceivedEventArgs(cmd, e.SenderIP, e.RemotePort, e.LocalPort, e.TimeReceived));
            } catch (XPortException) { /* Ignore invalid packets */ }
        }
    }
}
