using System;
using System.Net;
using System.Net.Sockets;
using CALBETOR.UtilitiesLibrary.Extensions;

namespace CALBETOR.UtilitiesLibrary.Net
{
    /// <summary>
    /// Listens on one local address and port and joins the first connection it accepts to a
    /// TCPLink.
    /// </summary>
    public class TCPServerForSpecificIP
    {
        /// <summary>
        /// Raised once the accepted connection is joined to the link.
        /// </summary>
        public event EventHandler<TCPLinkEventArgs> TCPLinkConnectedEvent;

        #region Private Members

        private readonly object m_ListenerLock = new object();
        private TcpListener m_Listener;

        #endregion

        #region public methods

        /// <summary>
        /// Listens on ip:port; the first accepted connection goes to link. Does nothing while it
        /// already listens.
        /// </summary>
        public void Start(int port, TCPLink link, IPAddress ip)
        {
            lock (m_ListenerLock)
            {
                if (m_Listener != null)
                    return;

                TcpListener listener = new TcpListener(ip, port);
                listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                listener.Start();
                m_Listener = listener;
                listener.BeginAcceptSocket(ar => OnAccept(ar, listener, link), null);
            }
        }

        /// <summary>
        /// Stops listening.
        /// </summary>
        public void Stop()
        {
            lock (m_ListenerLock)
            {
                if (m_Listener != null)
                {
                    m_Listener.Stop();
                    m_Listener = null;
                }
            }
        }

        #endregion

        #region private methods

        private void OnAccept(IAsyncResult ar, TcpListener listener, TCPLink link)
        {
            Socket socket;
            try
            {
                socket = listener.EndAcceptSocket(ar);
            }
            catch (Exception)
            {
                // the listener was stopped
                return;
            }

            // Only this first connection is joined, so the listener is released here: a link that
            // ends before TCPLinkConnectedEvent is handled can then be followed by a new Start.
            Stop();
            link.Attach(socket);
            TCPLinkConnectedEvent.SafeInvoke(this, new TCPLinkEventArgs(link));
        }

        #endregion
    }
}
