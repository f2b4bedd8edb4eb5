using System;
using System.Net;

using CALBETOR.UtilitiesLibrary.Net;

namespace CALBETOR.DeviceCommunicationLibrary.SNMP
{
    /// <summary>
    /// Represents an SNMP server object, can be used to access both SNMP Managers and Agents
    /// </summary>
    /// <remarks>
    /// SNMP Managers will typically want to use both the message and trap server and the DefaultMessagePort (0) for sending and receiving messages
    /// SNMP Agents will typically want to use only the message server, with the DefaultMessagePort (161) with StartDefaultAgentServer().
    /// 
    /// The infrastructure is designed to allow an application to start multiple SNMP servers on either the set of default ports, or custom ports using
    /// the StartCustomServer() method.
    /// </remarks>
    /// <example>
    /// To configure an Agent:
    /// <para>
    /// SNMPServer server = new SNMPServer(); <br/>
    /// server.StartDefaultAgentServer(); <br/>
    /// </para>
    /// To configure a Manager<br/> 
    /// <para>
    /// SNMPServer server = new SNMPServer(); <br/>
    /// server.StartDefaultManagerServer(); <br/>
    /// </para>
    /// </example>
    public class SNMPServer 
	{
        /// <summary>
        /// Gets the default port for SNMP agents to receive messages on.  UDP port 161.
        /// </summary>
        /// <value>The default agent message port.</value>
        public const int DefaultAgentMessagePort = 161;
        /// <summary>
        /// Gets the default SNMP manager message port.  UDP port 0.
        /// </summary>
        /// <value>The default manager message port.</value>
        public const int DefaultManagerMessagePort = 0;
        /// <summary>
        /// Gets the default SNMP manager trap port.  UDP port 162.
        /// </summary>
        /// <value>The default manager trap port.</value> 
        public const int DefaultManagerTrapPort = 162;


        UDPServer m_UDPMessageServer;
        UDPServer m_UDPTrapReceiver;

        /// <summary>
        /// Event fired when the SNMP server receives valid SNMP data.
        /// </summary>
        public event EventHandler<SNMPMessageReceivedEventArgs> MessageReceivedEvent;

        /// <summary>
        /// Event raised when non-SNMP data is received on the SNMP UDP port
        /// </summary>
        public event EventHandler<NetworkDataReceivedEventArgs> NonSNMPDataReceivedEvent;

        /// <summary>
        /// Gets a value indicating whether this instance is running.
        /// </summary>
        /// <value><c>true</c> if running; otherwise, <c>false</c>.</value>
        /// <remarks>Returns true if either the message or trap SNMP server is running.</remarks>
        public bool IsRunning
        {
            get
            {
                return m_UDPMessageServer.IsRunning || m_UDPTrapReceiver.IsRunning;
            }
        }
        /// <summary>
        /// Gets or sets a value indicating whether data is received on an aysnchrous thread (independent of the program itself)
        /// </summary>
        /// <value><c>true</c> if received data on asynchronous threads; otherwise, <c>false</c> if data is to be received on the main program thread.</value>
        /// <remarks>Use asynchronous mode (true) if you want to host some long-running process in your application so that it doesn't block the 
        /// thread on which internet messages are received.  Set this to false if you are developing an application, like with ASP.NET, that doesn't
        /// perform any long running work and you don't want the added complexity if multi-threaded operations</remarks>
        public bool ASyncReceivedMessageThread
        {
            get
            {
                return m_UDPMessageServer.ASyncReceivedDataThread && m_UDPTrapReceiver.ASyncReceivedDataThread;
            }
            set
            {
                m_UDPMessageServer.ASyncReceivedDataThread = value;
                m_UDPTrapReceiver.ASyncReceivedDataThread = value;
            }
        }

        /// <summary>
        /// Gets the port that the SNMP message server receives messages on.
        /// </summary>
        /// <value>The port number.</value>
        public int MessagePort
        {
            get { return m_UDPMessageServer.Port; }
        }

        /// <summary>
        /// Gets the port that the SNMP trap server receives messages on.
        /// </summary>
        /// <value>The port.</value>
        public int TrapPort
        {
            get { return m_UDPTrapReceiver.Port; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SNMPServer"/> class.
        /// </summary>
        /// <remarks>
        /// This is the most common construtor that sets up an SNMP message server on port 0 and an SNMP receive/trap server on port 161
        /// </remarks>
        public SNMPServer() 
        {
            // Both servers are created at construction, so IsRunning and the other members never
            // meet a null server.
            m_UDPMessageServer = UDPManager.GetServer(DefaultManagerMessagePort);
            m_UDPMessageServer.ReceivedDataEvent += OnUDPServerReceivedDataEvent;

            m_UDPTrapReceiver = UDPManager.GetServer(DefaultAgentMessagePort);
            m_UDPTrapReceiver.ReceivedDataEvent += OnUDPServerReceivedDataEvent;
        }

        /// <summary>
        /// Sends the specified message.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="address">The address.</param>
        /// <param name="port">The port.</param>
        /// <exception cref="InvalidOperationException">SNMPServer - The message server must be started before sending a message.</exception>
        public void Send(Message message, string address, int port)
        {
            // Only the first address that DNS returns is used. A name that resolves to nothing
            // throws from the indexer.
            Send(message, Dns.GetHostAddresses(address)[0], port);
        }

        /// <summary>
        /// Sends the specified message.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="ip">The ip.</param>
        /// <param name="port">The port.</param>
        public void Send(Message message, IPAddress ip, int port)
        {
            if (!m_UDPMessageServer.IsRunning)
            {
                throw new InvalidOperationException("SNMPServer - The message server must be started before sending a message.");
            }
            // A message that cannot be encoded throws here before anything is sent.
            m_UDPMessageServer.Send(message.GetBytes(), ip, port);
        }

        /// <summary>
        /// Broadcasts the specified message on a given port.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="port">The port.</param>
        public void Broadcast(Message message, int port)
        {
            if (!m_UDPMessageServer.IsRunning)
            {
                throw new InvalidOperationException("SNMPServer - The message server must be started before sending a message.");
            }
            m_UDPMessageServer.BroadcastIPv4(message.GetBytes(), port);
        }
        /// <summary>
        /// Starts the default manager server.
        /// </summary>
        public void StartDefaultManagerServer()
        {
            StartCustomServer(DefaultManagerMessagePort, DefaultManagerTrapPort);
        }
        /// <summary>
        /// Starts the default agent server.
        /// </summary>
        public void StartDefaultAgentServer()
        {
            StartCustomServer(DefaultAgentMessagePort, -1);
        }

        /// <summary>
        /// Starts a custom SNMP Agent and/or Manager Server
        /// </summary>
        /// <param name="messagePort">The message port. Use -1 to indicate not to open a messaging/agent server.</param>
        /// <param name="trapPort">The trap port.  Use -1 to indicate not to open a trap receiving/manager server.</param>
        /// <remarks>Use -1 on either the messagePort or the trapPort to indicate that only one type of server will be created.  However 
        /// the messagePort and trapPort can't have the same value.  If they do only the messageServer will be created.</remarks>
        public void StartCustomServer(int messagePort, int trapPort)
        {
            bool bOpenMessageServer = true;
            bool bOpenTrapServer = true;

            // When the ports are equal, only the message server is opened, so one port is never
            // bound twice.
            if (messagePort == trapPort)
            {
                //They can't be the same port, so must indicate one or the other
                bOpenTrapServer = false;
            }

            if (messagePort < 0)
            {
                bOpenMessageServer = false;
            }
            if (trapPort < 0)
            {
                bOpenTrapServer = false;
            }
            // At least one server must be requested. For example, (-1, -1) throws, while (161, -1)
            // opens only the message server.
            if (!(bOpenMessageServer || bOpenTrapServer))
            {
                throw new ArgumentException("Either messagePort or trapPort must be a valid port number.");
            }
            if (bOpenMessageServer)
            {
                //If this is a new port then create a new server
                if (m_UDPMessageServer.Port != messagePort)
                {
                    m_UDPMessageServer.ReceivedDataEvent -= OnUDPServerReceivedDataEvent;
                    m_UDPMessageServer = UDPManager.GetServer(messagePort);
                    m_UDPMessageServer.ReceivedDataEvent += OnUDPServerReceivedDataEvent;
                }
            }
            if (bOpenTrapServer)
            {
                //If this is a new port then create a new server
                if (m_UDPTrapReceiver.Port != trapPort)
                {
                    m_UDPTrapReceiver.ReceivedDataEvent -= OnUDPServerReceivedDataEvent;
                    m_UDPTrapReceiver = UDPManager.GetServer(trapPort);
                    m_UDPTrapReceiver.ReceivedDataEvent += OnUDPServerReceivedDataEvent;
                }
            }
            // Servers are started only after both have been chosen, so an invalid argument throws
            // before anything starts.
            if (bOpenMessageServer)
            {
                m_UDPMessageServer.Start();
            }
            if (bOpenTrapServer)
            {
                m_UDPTrapReceiver.Start();
            }          
        }

        /// <summary>
        /// Stops running the SNMP UDP servers.
        /// </summary>
        public void Stop()
        {
            m_UDPMessageServer.Stop();
            m_UDPTrapReceiver.Stop();
        }

        private void OnUDPServerReceivedDataEvent(object sender, NetworkDataReceivedEventArgs e)
        {
            SNMPMessageReceivedEventArgs snmpArgs;
            bool arrivedOnTrapPort = false;
            try
            {
                // Parsing failures that raise SNMPException send the raw data to
                // NonSNMPDataReceivedEvent. Other exceptions are not caught here.
                Message data = new Message(e.Data);

                //Determine whether the message was was received on the trap port
                arrivedOnTrapPort = m_UDPTrapReceiver.IsRunning && e.LocalPort == m_UDPTrapReceiver.Port;
                snmpArgs = new SNMPMessageReceivedEventArgs(data, e.SenderIP, e.RemotePort, e.LocalPort, e.TimeReceived, arrivedOnTrapPort);
                EventHandler<SNMPMessageReceivedEventArgs> handler = MessageReceivedEvent;
                if (handler != null)
                {
                    handler(this, snmpArgs);
                }
            }
            catch (SNMPException)
            {
                //This isn't an SNMP Message
                EventHandler<NetworkDataReceivedEventArgs> handler = NonSNMPDataReceivedEvent;
                if (handler != null)
                {
                    handler(this, e);
                }
            }
        }

        static object s_GetUniqueRequestIDLock = new object();
        static int s_NextRequestID = 0;
        /// <summary>
        /// Gets a thread-safe RequestID that can be used to create a new message.
        /// </summary>
        /// <returns>A unique ID for the message.</returns>
        /// <remarks>
        /// Different SNMP managers send different ranges of request IDs.  So long as this SNMP Server is the only machine
        /// sending SNMP requests out to a remote agent/manager then this method will create a thread-safe use SNMP ID
        /// that can be used to uniquely identify a request/response pair.
        /// </remarks>
        public static int GetUniqueRequestID()
        {
            // The increment and the read are one step under the lock, so no two callers get the same ID.
            lock (s_GetUniqueRequestIDLock)
            {
                System.Threading.Interlocked.Increment(ref s_NextRequestID);
                // After the increment, a counter at int.MaxValue is reset to 0. The value returned is
                // the counter as read before that reset, so int.MaxValue can still be handed out once.
                return System.Threading.Interlocked.CompareExchange(ref s_NextRequestID, 0, int.MaxValue);
            }
        }
	}
}
