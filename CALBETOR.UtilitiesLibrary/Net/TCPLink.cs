using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using CALBETOR.UtilitiesLibrary.Extensions;

namespace CALBETOR.UtilitiesLibrary.Net
{
    /// <summary>
    /// Names the link that an event is about; the link may be null.
    /// </summary>
    public class TCPLinkEventArgs : EventArgs
    {
        public TCPLink Link { get; private set; }

        public TCPLinkEventArgs(TCPLink link)
        {
            Link = link;
        }
    }

    /// <summary>
    /// One TCP connection, made by Connect or handed on by a TCPServerForSpecificIP. A receive
    /// thread raises ReceivedDataEvent for each chunk read; DisconnectingEvent is raised once each
    /// time the connection closes, whether by Disconnect, by the peer or by an error. The link can
    /// be connected again afterwards. Disconnect tells the peer and waits for it to close its end;
    /// a link closed by its peer raises DisconnectingEvent before closing its own end, so that the
    /// peer, once disconnected, finds whatever the event started (a server listening again).
    /// </summary>
    public class TCPLink
    {
        #region events

        public event EventHandler<NetworkDataReceivedEventArgs> ReceivedDataEvent;
        public event EventHandler<TCPLinkEventArgs> DisconnectingEvent;

        #endregion

        #region Private Members

        /// <summary>
        /// How long Disconnect waits for the peer to close its end.
        /// </summary>
        private const int DisconnectWait_ms = 1000;

        private readonly object m_SocketLock = new object();
        private readonly int m_iMaxDataSize;
        private Socket m_Socket;
        private Thread m_ReceiveThread;

        #endregion

        #region properties

        public bool Connected
        {
            get
            {
                Socket socket = m_Socket;
                return socket != null && socket.Connected;
            }
        }

        #endregion

        #region construction

        /// <param name="maxDataSize">The largest chunk handed on by one ReceivedDataEvent.</param>
        public TCPLink(int maxDataSize)
        {
            m_iMaxDataSize = maxDataSize;
        }

        #endregion

        #region public methods

        /// <summary>
        /// Connects to the remote end point and waits until connected; throws on failure.
        /// </summary>
        public void Connect(IPAddress remoteIP, int remotePort)
        {
            Connect(null, 0, remoteIP, remotePort);
        }

        /// <summary>
        /// Connects from the given local end point to the remote one and waits until connected;
        /// throws on failure.
        /// </summary>
        public void Connect(IPAddress localIP, int localPort, IPAddress remoteIP, int remotePort)
        {
            Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            try
            {
                if (localIP != null)
                {
                    socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                    socket.Bind(new IPEndPoint(localIP, localPort));
                }
                socket.Connect(new IPEndPoint(remoteIP, remotePort));
            }
            catch (Exception)
            {
                socket.Close();
                throw;
            }
            Attach(socket);
        }

        /// <summary>
        /// Sends all the bytes; throws InvalidOperationException when not connected.
        /// </summary>
        public void Send(byte[] data)
        {
            Socket socket = m_Socket;
            if (socket == null)
                throw new InvalidOperationException("Error -  TCPLink.Send() : The link is not connected.");

            lock (socket)
                socket.Send(data);
        }

        /// <summary>
        /// Closes the connection once the peer has closed its end, or after DisconnectWait_ms; does
        /// nothing when there is none.
        /// </summary>
        public void Disconnect()
        {
            Socket socket = m_Socket;
            if (socket == null)
                return;

            Thread receiveThread = m_ReceiveThread;
            if (receiveThread != Thread.CurrentThread)
            {
                try
                {
                    socket.Shutdown(SocketShutdown.Send);
                }
                catch (Exception)
                {
                }
                // The receive loop ends when the peer closes its end.
                receiveThread.Join(DisconnectWait_ms);
            }
            Close(socket);
        }

        #endregion

        #region private methods

        /// <summary>
        /// Takes over a connected socket, closing any earlier one, and starts reading from it.
        /// </summary>
        internal void Attach(Socket socket)
        {
            Disconnect();
            lock (m_SocketLock)
                m_Socket = socket;

            m_ReceiveThread = new Thread(ReceiveLoop);
            m_ReceiveThread.IsBackground = true;
            m_ReceiveThread.Start(socket);
        }

        private void ReceiveLoop(object state)
        {
            Socket socket = (Socket)state;
            byte[] buffer = new byte[m_iMaxDataSize];
            try
            {
                IPEndPoint remoteEP = (IPEndPoint)socket.RemoteEndPoint;
                int localPort = ((IPEndPoint)socket.LocalEndPoint).Port;
                int bytesRead;
                while ((bytesRead = socket.Receive(buffer)) > 0)
                {
                    byte[] receivedData = new byte[bytesRead];
                    Buffer.BlockCopy(buffer, 0, receivedData, 0, bytesRead);
                    ReceivedDataEvent.SafeInvoke(this, new NetworkDataReceivedEventArgs(receivedData, remoteEP.Address, remoteEP.Port, localPort, DateTime.Now));
                }
            }
            catch (Exception)
            {
                // a closed socket or a failed handler ends the link
            }
            Close(socket);
        }

        /// <summary>
        /// Raises DisconnectingEvent and closes the socket, once, unless it is no longer this link's.
        /// </summary>
        private void Close(Socket socket)
        {
            lock (m_SocketLock)
            {
                if (m_Socket != socket)
                    return;
                m_Socket = null;
            }

            DisconnectingEvent.SafeInvoke(this, new TCPLinkEventArgs(this));

            try
            {
                socket.Shutdown(SocketShutdown.Both);
            }
            catch (Exception)
            {
            }
            socket.Close();
        }

        #endregion
    }
}
