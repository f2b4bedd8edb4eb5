using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace CALBETOR.UtilitiesLibrary.Net
{
    /// <summary>
    /// A simple UDP socket server that can only receive data through an ip address.  Use when you 
    /// need to listen to a specific network interface.
    /// </summary>
    public class UDPServerForSpecificIP
    {
        /// <summary>
        /// Raised once per received datagram. Handlers run on the socket callback thread unless
        /// ASyncReceivedDataThread is set, in which case they run through BeginInvoke and their
        /// exceptions never reach this class.
        /// </summary>
        public event EventHandler<NetworkDataReceivedEventArgs> ReceivedDataEvent;

        /// <summary>
        /// Event handler delegate for data received for Receiving Data.  The main 
        /// application will subscribe to this event and this delegate will be called for the event when 
        /// data is received on the UDP network.
        /// </summary>
        /// <param name="eventArgs">NetworkDataReceivedEventArgs</param>
        /// The NetworkDataReceivedEventArgs class extends the EventArg class to enable the handler to provide all necessary 
        /// information about the data that was received.  It contains the byte array of data, the remote host ip address, 
        /// the remote port, the port the data was sent to and the time.



        #region  Private Members

        /// <summary>
        /// Use this object for all ReaderWriterLockSlim operations related to the server.
        /// </summary>
        private ReaderWriterLockSlim m_RWRunningLock = new ReaderWriterLockSlim();

        /// <summary>
        /// Use this object with a lock statement to syncronize the use of m_iRunCount.
        /// </summary>
        private object m_RunCountLock = new object();

        /// <summary>
        /// Created once in the constructor so every BeginReceiveFrom reuses the same delegate.
        /// </summary>
        private readonly AsyncCallback m_ReceiveCallback;
        private Socket m_UDPSocket = null;
        private int m_iMaxDataSize;
        private int m_iUDPPort;
        private volatile bool m_bRunning;
        /// <summary>
        /// Counts Start calls not yet matched by Stop. The socket closes only when this drops to
        /// zero, so every Start needs exactly one Stop.
        /// </summary>
        private volatile int m_iRunCount;

        #endregion

        #region constants

        /// <summary>
        /// Port 0 lets the OS pick a free port on Bind; Port then reports the actual one.
        /// </summary>
        public const int AnyPort = 0;

        #endregion

        #region properties
        /// <summary>
        /// The port assigned to the underlying socket.  This is not the logical port used for communication.
        /// Used to distinguish between different ports when using the AnyPort constant.
        /// </summary>
        public int Port
        {
            get
            {
                // Before Start or after the last Stop there is no socket, so AnyPort is returned
                // instead of a bound port.
                if (m_UDPSocket == null) return AnyPort;

                return ((IPEndPoint)m_UDPSocket.LocalEndPoint).Port;
            }
        }

        /// <summary>
        /// The ip address associated with the UDP server.
        /// </summary>
        public IPAddress IP { get; private set; }

        /// <summary>
        /// Running state of the server.
        /// </summary>
        public bool IsRunning
        {
            get
            {
                m_RWRunningLock.EnterReadLock();
                bool returnVal = m_bRunning;
                m_RWRunningLock.ExitReadLock();

                return returnVal;
            }
        }

        /// <summary>
        /// Gets the maximum amount of data to be received and sent at one time.
        /// </summary>
        public int MaxDataSize
        {
            get { return m_iMaxDataSize; }
        }


        /// <summary>
        /// Gets a value indicating if data will be received via asychronouse socket method.
        /// </summary>
        public bool ASyncReceivedDataThread { get; set; }

        #endregion
        /// <summary>
        /// state information to communicate with receiver callback method
        /// </summary>
        private class SocketStateObject
        {
            /// <summary>
            /// 1472 is the UDP payload that fits a standard 1500-byte Ethernet frame (1500 - 20 IP
            /// header - 8 UDP header). Larger datagrams are cut to this buffer size.
            /// </summary>
            public const int DEFAULT_BUFFER_SIZE = 1472;

            /// <summary>
            /// Set to 0 by both constructors and not changed anywhere in this class.
            /// </summary>
            public int RunCount { get; set; }

            private Socket m_udpSocket;
            /// <summary>
            /// Gets the socket object associated with the server.
            /// </summary>
            public Socket UDPSocket { get { return m_udpSocket; } set { m_udpSocket = value; } }

            private byte[] m_buffer;
            public byte[] Buffer { get { return m_buffer; } }



            #region constructors

            public SocketStateObject()
            {
                RunCount = 0;
                m_udpSocket = null;
                m_buffer = new byte[DEFAULT_BUFFER_SIZE];
            }

            public SocketStateObject(int iMaxBufferSize)
            {
                RunCount = 0;
                m_udpSocket = null;
                m_buffer = new byte[iMaxBufferSize];
            }

            #endregion
        }

        #region construction / initialization / finalization

        /// <summary>
        /// Initializes the UDP Server state.
        /// </summary>
        /// <param name="port">UDP Port to listen to.</param>
        public UDPServerForSpecificIP(int port, IPAddress ip = null)
        {
            m_ReceiveCallback = new AsyncCallback(ReceiveCallback);
            m_iUDPPort = port;
            // Stop resets this to the same default, so it always equals the buffer size.
            m_iMaxDataSize = SocketStateObject.DEFAULT_BUFFER_SIZE;
            m_bRunning = false;
            m_iRunCount = 0;
            // use any ip address if left null
            IP = ip ?? IPAddress.Any;
            ASyncReceivedDataThread = false;
        }
        #endregion
        #region public methods
        /// <summary>
        /// Initialize the receive mechanism from the UDP network.
        /// </summary>
        public void Start()
        {
            // A read lock is held to test the flag, then released before the upgradeable lock is
            // taken. A read lock cannot be upgraded in place.
            m_RWRunningLock.EnterReadLock();
            //Start Socket Listener if not running currently and create a new UDP socket object
            if (!m_bRunning)
            {
                m_RWRunningLock.ExitReadLock();
                m_RWRunningLock.EnterUpgradeableReadLock();

                // Tested again because another thread may have started the server between the read
                // and upgradeable locks.
                if (!m_bRunning)
                {
                    m_RWRunningLock.EnterWriteLock();

                    try
                    {
                        // Counted before the socket exists, so if startup fails, the Stop in the
                        // catch brings the count back to zero and closes the socket.
                        lock (m_RunCountLock)
                            m_iRunCount++;

                        m_bRunning = true;

                        SocketStateObject sockObject = new SocketStateObject(m_iMaxDataSize);

                        m_UDPSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                        //store the UDP socket in the buffer object to communicate with the thread
                        sockObject.UDPSocket = m_UDPSocket;
                        //local host for recieving (note: a second application use  a different port number here)
                        IPEndPoint localEndPoint = new IPEndPoint(this.IP, m_iUDPPort);
                        //bind the endpoint to the host so it can recieve communication.
                        // Mono turns address reuse on for every new socket; turned off, a second
                        // server cannot bind the same address and port, as under .NET.
                        m_UDPSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, false);
                        m_UDPSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, true);
                        sockObject.UDPSocket.Bind(localEndPoint);

                        
                        // not quite clear why this endpoint needs to be set, it seems to be necessary 
                        // though to capture the source IP and port when receiving UDP packets
                        EndPoint remoteEP = new IPEndPoint(IPAddress.Any, AnyPort);

                        //receive from any remote host on the UDP port specified.  Call the ReceiveCallback method when data is recieved.
                        sockObject.UDPSocket.BeginReceiveFrom(sockObject.Buffer, 0, sockObject.Buffer.Length,
                                                                            SocketFlags.None, ref remoteEP,
                                                                            m_ReceiveCallback, sockObject);
                    }
                    catch (Exception)
                    {
                        // if error starting, then shut down everything
                        try
                        {
                            // Stop takes no locks of its own, so it can run here while the write
                            // lock is held.
                            Stop();
                        }
                        catch (Exception)
                        {
                        }

                        // The original startup exception reaches the caller; any exception from
                        // Stop is discarded.
                        throw;
                    }
                    finally
                    {
                        m_RWRunningLock.ExitWriteLock();
                        m_RWRunningLock.ExitUpgradeableReadLock();
                    }

                    // Returns here so the first Start is not counted twice by the increment at the
                    // end.
                    return;
                }
                else
                    m_RWRunningLock.ExitUpgradeableReadLock();
            }
            else
                m_RWRunningLock.ExitReadLock();

            // Server already running: only the user count grows, and the existing socket is
            // shared.
            lock (m_RunCountLock)
                m_iRunCount++;
        }

        /// <summary>
        /// Stops network receiving.
        /// </summary>
        public void Stop()
        {
            // Decrement the run counter first; only shut down when no users remain
            lock (m_RunCountLock)
            {
                m_iRunCount--;
                // Other Start callers remain, so the socket stays open. An unmatched Stop drives
                // the count negative and falls through to shut down.
                if (m_iRunCount > 0) return;
            }

            // Cleared before the socket is closed, so a pending ReceiveCallback sees the flag and
            // returns without using the closed socket.
            m_bRunning = false;

            if (m_UDPSocket != null)
            {
                m_UDPSocket.Close();
                m_UDPSocket = null;
            }

            m_iMaxDataSize = SocketStateObject.DEFAULT_BUFFER_SIZE;
        }

        /// <summary>
        /// Sends data to a src over UDP.
        /// </summary>
        /// <param name="data">Bytes to send to a src over UDP.</param>
        /// <param name="remoteHost">Server to send the data to.</param>
        /// <param name="port">Port to send the data to.</param>
        /// <returns>Number of bytes sent.</returns>
        public int Send(byte[] data, string remoteHost, int port)
        {
            // The first IPv4 address is used, as the socket is IPv4; an unresolvable host throws
            // from Dns.
            return Send(data, Dns.GetHostAddresses(remoteHost).First(a => a.AddressFamily == AddressFamily.InterNetwork), port);
        }

        public int Send(byte[] data, IPAddress remoteIP, int port)
        {
            int bytesSent = 0;

            // must be running, otherwise no socket to send on
            m_RWRunningLock.EnterReadLock();
            if (!m_bRunning)
            {
                m_RWRunningLock.ExitReadLock();
                throw new InvalidOperationException("Error -  UDPServerForSpecificIP.Send() : The UDP Server must first be started.");
            }
            m_RWRunningLock.ExitReadLock();

            IPEndPoint endPoint = new IPEndPoint(remoteIP, port);

            // Locking the socket keeps sends from overlapping with EndReceiveFrom and
            // BeginReceiveFrom. A concurrent Stop can null the field after the running check, so
            // this line would then throw.
            lock (m_UDPSocket)
                bytesSent = m_UDPSocket.SendTo(data, endPoint);

            return bytesSent;
        }

        /// <summary>
        /// Send an IPv4 broacast datagram to all subnets on all network interfactes.
        /// </summary>
        /// <param name="data">Datagram to send.</param>
        /// <param name="port">Destination port.</param>
        /// <returns>True if datagram was sent out a least one network interface, otherwise false.</returns>
        public bool BroadcastIPv4(byte[] data, int port)
        {
            bool bSent = false;

            // send from all network interfaces
            foreach (System.Net.NetworkInformation.NetworkInterface nic in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces())
            {
                // skip any non-operational or Loop-back (localhost) adapters
                if (nic.OperationalStatus != System.Net.NetworkInformation.OperationalStatus.Up ||
                    nic.NetworkInterfaceType == System.Net.NetworkInformation.NetworkInterfaceType.Loopback)
                    continue;
                // Every qualifying adapter is tried even after one succeeds; the OR only records
                // whether any adapter sent.
                bSent = (BroadcastIPv4(data, port, nic)) | bSent;
            }

            return bSent;
        }

        /// <summary>
        /// Send an IPv4 broacast datagram to all subnets on the specified network interfaces.
        /// </summary>
        /// <param name="data">Datagram to send.</param>
        /// <param name="port">Destination port.</param>
        /// <param name="nic"></param>
        /// <returns>True if datagram was sent out a least one network interface, otherwise false.</returns>
        public bool BroadcastIPv4(byte[] data, int port,
            System.Net.NetworkInformation.NetworkInterface nic)
        {
            bool bSent = false;

            if (nic == null)
                throw new ArgumentNullException("nic");
            if (nic.OperationalStatus != System.Net.NetworkInformation.OperationalStatus.Up ||
                nic.NetworkInterfaceType == System.Net.NetworkInformation.NetworkInterfaceType.Loopback)
                throw new ArgumentException("The provided network interface must be up and it cannot be the Loopback adapter.", "nic");

                //store the broadcast addresses
            System.Collections.Generic.List<IPAddress> broadcastAddrs = new List<IPAddress>();

            //loop each ip address on this adapter
            foreach (System.Net.NetworkInformation.UnicastIPAddressInformation ip in nic.GetIPProperties().UnicastAddresses)
            {
                // skip IPv6 addresses
                if (ip.Address.AddressFamily != System.Net.Sockets.AddressFamily.InterNetwork || ip.IPv4Mask == null)
                    continue;

                //to be compatible with Windows XP sp 2 we must calculate the broadcast addresses manually
                //get the byte arrays of the subnet address of each IP address
                byte[] broadcast = new byte[4];
                byte[] subnet = new byte[4];
                byte[] address = ip.Address.GetAddressBytes();
                byte[] mask = ip.IPv4Mask.GetAddressBytes();

                for (int i = 0; i < broadcast.Length; i++)
                {
                    subnet[i] = (byte)(address[i] & mask[i]);
                }
                for (int i = 0; i < broadcast.Length; i++)
                {
                    broadcast[i] = (byte)(subnet[i] ^ (~mask[i]));
                }

                // Sends through the bound server socket, so Start must already have been called or
                // this throws InvalidOperationException.
                Send(data, new IPAddress(broadcast), port);
                // Marked as sent once for each IPv4 address with a mask, even when one adapter
                // holds several.
                bSent = true;
            }

            return bSent;
        }

        /// <summary>
        /// Callback method to receive data.  Calls the user data event received handler to send data to the user UI.
        /// </summary>
        /// <param name="ar"></param>
        private void ReceiveCallback(IAsyncResult ar)
        {
            int bytesRead;
            SocketStateObject so = (SocketStateObject)ar.AsyncState;
            IPEndPoint endPoint = new IPEndPoint(IPAddress.Any, AnyPort);
            EndPoint remoteEP = endPoint;

            m_RWRunningLock.EnterReadLock();
            // The read lock and the count lock are held together so the running flag and the count
            // are checked as one consistent state.
            lock (m_RunCountLock)
            {
                if (!m_bRunning || m_iRunCount == 0 || so.UDPSocket != m_UDPSocket)
                {
                    m_RWRunningLock.ExitReadLock();
                    // The server was stopped, or restarted on a new socket: the pending receive is left
                    // unfinished and no new receive is posted, which ends the loop.
                    return;
                }
            }
            m_RWRunningLock.ExitReadLock();

            try
            {
                lock (so.UDPSocket)
                {
                    try
                    {
                        bytesRead = so.UDPSocket.EndReceiveFrom(ar, ref remoteEP);
                    }
                    catch (SocketException ex) when (ex.SocketErrorCode == SocketError.MessageSize)
                    {
                        // A datagram larger than the buffer is cut to the buffer size.
                        bytesRead = so.Buffer.Length;
                    }
                }

                endPoint = (IPEndPoint)remoteEP;

                // Copied because so.Buffer is reused by the next receive, which would overwrite
                // data still held by handlers.
                byte[] receivedData = new byte[bytesRead];
                Buffer.BlockCopy(so.Buffer, 0, receivedData, 0, bytesRead);

                // Reports the configured port, which is 0 when AnyPort was used. The Port property
                // gives the bound port.
                NetworkDataReceivedEventArgs eventArgs = new NetworkDataReceivedEventArgs(receivedData, endPoint.Address, endPoint.Port, m_iUDPPort, DateTime.Now);

                EventHandler<NetworkDataReceivedEventArgs> handler = ReceivedDataEvent;
                if (handler != null)
                {
                    // When this is off, a slow handler delays the next BeginReceiveFrom, and
                    // datagrams wait in the socket buffer.
                    if (ASyncReceivedDataThread)
                        handler.BeginInvoke(this, eventArgs, null, null);
                    else
                        handler(this, eventArgs);
                }

                // Re-armed only after the handlers return, so one buffer serves one receive at a
                // time.
                lock (so.UDPSocket)
                    so.UDPSocket.BeginReceiveFrom(so.Buffer, 0, so.Buffer.Length, SocketFlags.None,
                                        ref remoteEP, m_ReceiveCallback, so);
            }
            catch (Exception)
            {
                // A failed receive or handler ends only this datagram: while the server still runs
                // on this socket the next receive is posted, so every user that started it keeps
                // receiving. Nothing is rethrown on this thread-pool callback thread, where no
                // caller could catch it.
                try
                {
                    lock (so.UDPSocket)
                        if (m_bRunning && so.UDPSocket == m_UDPSocket)
                            so.UDPSocket.BeginReceiveFrom(so.Buffer, 0, so.Buffer.Length, SocketFlags.None,
                                                ref remoteEP, m_ReceiveCallback, so);
                }
                catch (Exception)
                {
                }
            }
        }

        #endregion public methods

        #region public static methods

        /// <summary>
        /// Sends data to a src over UDP.
        /// </summary>
        /// <param name="data">Bytes to send to a src over UDP.</param>
        /// <param name="remoteHost">Server to send the data to.</param>
        /// <param name="port">Port to send the data to.</param>
        /// <returns>Number of bytes sent.</returns>
        /// <remarks>This is a static method and does not share the same UDP socket as the ReceiveData method.</remarks>
        public static int SendData(byte[] data, string remoteHost, int port)
        {
            int bytesSent = 0;

            if (data == null) throw new ArgumentNullException("data");

            // A fresh, unbound socket is used for each call, so replies to the ephemeral source
            // port never reach this server.
            UdpClient client = new UdpClient();

            try
            {
                bytesSent = client.Send(data, data.Length, remoteHost, port);
            }
            finally
            {
                client.Close();
            }

            return bytesSent;
        }

        /// <summary>
        /// Sends data to a src over UDP.
        /// </summary>
        /// <param name="data">Bytes to send to a src over UDP.</param>
        /// <param name="remoteIP">IP Address to send the data to.</param>
        /// <param name="port">Port to send the data to.</param>
        /// <returns>Number of bytes sent.</returns>
        /// <remarks>This is a static method and does not share the same UDP socket as the ReceiveData method.</remarks>
        public static int SendData(byte[] data, IPAddress remoteIP, int port)
        {
            int bytesSent = 0;

            if (data == null || remoteIP == null) throw new ArgumentNullException();

            UdpClient client = new UdpClient();

            try
            {
                IPEndPoint remoteEP = new IPEndPoint(remoteIP, port);

                bytesSent = client.Send(data, data.Length, remoteEP);
            }
            finally
            {
                client.Close();
            }

            return bytesSent;
        }


        /// <summary>
        /// Sends data and then waits for a response.
        /// </summary>
        /// <param name="dataToSend">array of bytes to send over udp</param>
        /// <param name="remoteHost">destination host name</param>
        /// <param name="port">IP port number needed to send</param>
        /// <param name="timeout_ms">
        ///     Set the amout of time to wait for the response in milliseconds.  Default is 1 second = 1000 ms
        /// </param>
        /// <returns>NetworkDataReceivedEventArgs containing the data received.</returns>
        /// <remarks>
        /// The data received may or may not be from the device sent to and the 
        /// return event args only contains the IP address and not the original host name string the user used.
        /// </remarks>
        [Obsolete("Do not use this method in production code.")]
        public static NetworkDataReceivedEventArgs SendReceiveData(byte[] dataToSend, string remoteHost, int port, int timeout_ms = 1000)
        {
            return SendReceiveData(dataToSend, Dns.GetHostAddresses(remoteHost).First(a => a.AddressFamily == AddressFamily.InterNetwork), port, timeout_ms);
        }


        /// <summary>
        /// sends data and then waits for a response
        /// </summary>
        /// <param name="dataToSend">array of bytes to send over udp</param>
        /// <param name="remoteIP">destination IP address</param>
        /// <param name="port">destination IP port number</param>
        /// <param name="timeout_ms">
        ///     Set the amout of time to wait for the response in milliseconds.  Default is 1 second = 1000 ms
        /// </param>
        /// <returns>NetworkDataReceivedEventArgs containing the data received.</returns>
        [Obsolete("Do not use this method in production code.")]
        public static NetworkDataReceivedEventArgs SendReceiveData(byte[] dataToSend, IPAddress remoteIP, int port,
            int timeout_ms = 1000)
        {
            byte[] returnData = null;


            if (dataToSend == null || remoteIP == null) throw new ArgumentNullException();

            UdpClient client = new UdpClient();
            IPEndPoint testEP = new IPEndPoint(IPAddress.Any, AnyPort);
            int localPort;

            try
            {
                // Receive throws SocketException when no datagram arrives within timeout_ms. Zero
                // or -1 waits forever.
                client.Client.ReceiveTimeout = timeout_ms;
                //attempt to connect
                client.Connect(remoteIP, port);
                //Sends a datagram to a remote device.
                client.Send(dataToSend, dataToSend.Length);
                localPort = ((IPEndPoint)client.Client.LocalEndPoint).Port;
                //receive data from any host
                returnData = client.Receive(ref testEP);

            }
            finally
            {
                client.Close();
            }

            // testEP is the replying sender; the local port is the one the datagram was sent from.
            return new NetworkDataReceivedEventArgs(returnData, remoteIP, testEP.Port, localPort, DateTime.Now);
        }


        #endregion
    }
}
