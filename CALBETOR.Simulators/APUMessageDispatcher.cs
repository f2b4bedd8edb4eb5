/*
 * Description:     There are 2 games in town.  Sometimes the CALBETOR devices try to actively connect to us and sometimes we have to passively connect to the
 *                  CALBETOR device.  The APU Simulator has the capability of being chosen for either actively or passively connecting.
 * 
 *                  In the case of active connecting, the APU Message Dispatcher will try to connect to the IP Address and port the CALBETOR device is
 *                  listening on every five seconds until successfully connected.  When we are ready to dispose of our active connect task, a
 *                  cancellation token will be signaled to cancel the task.
 * 
 *                  In the case of passive connecting, the simulator will not actively connect to the CALBETOR device.  Rather, we setup a TCP server and
 *                  just wait to receive the connection request from the CALBETOR device.  Once we receive the connection request from the CALBETOR device, we then
 *                  shutdown the TCP server.
 */

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using CALBETOR.DeviceCommunicationLibrary.IDC100;
using CALBETOR.DeviceCommunicationLibrary.Virtual_Devices;
using CALBETOR.DeviceCommunicationLibrary.XPort;
using CALBETOR.UtilitiesLibrary.Extensions;
using CALBETOR.UtilitiesLibrary.IO.Logging;
using CALBETOR.UtilitiesLibrary.Net;

namespace CALBETOR.Simulators
{
    /// <summary>
    /// This class deals with receiving messages (UDP and TCP) and deciphering what kind of XPort Messages are being received
    /// Once known, it raises the appropriate events and the appropriate handlers must deal with the messages.
    /// 
    /// In addition, this class is capable of sending messages and will insure all the proper information (src and dest IP addresses and ports)
    /// are correctly injected into the messages.  IP addresses and TCP ports don't really exist in XPort messages, they are specified when setting
    /// up the network communication.
    /// </summary>
    public class APUMessageDispatcher
    {
        public const Int32 DEFUALT_APU_PORT = 10001;
        public const Int32 XPORT_DATA_PORT = 30718;
        public int Port { get; private set; }
        public IPAddress IPAddress { get; private set; }
        public bool ActiveConnect { get; set; }

        private UDPServerForSpecificIP m_UdpServer;
        private TCPServerForSpecificIP m_TcpServer;
        private TCPLink m_TcpLink;
        private StringBuilder m_ICD100MessageBuffer;
        private Task m_ActiveConnectTask = null; //Background task to create a connection with the CALBETOR device.

        CancellationTokenSource m_ActiveConnectTaskCancelation;
        Int32 m_remotePort;
        public int RemotePort
        {
            get { return m_remotePort; }
            private set { m_remotePort = value; }
        }

        IPAddress m_remoteaddress;
        public IPAddress RemoteIPAddress
        {
            get { return m_remoteaddress; }
            private set { m_remoteaddress = value; }
        }

        //Events
        public event EventHandler<XPortCommandReceivedEventArgs> QueryFirmwareMessageReceivedEvent;
        public event EventHandler<XPortCommandReceivedEventArgs> QueryStandardConfigurationMessageReceivedEvent;
        public event EventHandler<XMLRecievedEventArgs> ConfigurationReqestRecievedEvent;
        public event EventHandler<XMLRecievedEventArgs> PingRequestMessageReceivedEvent;

        //Constructor
        #region Constructor
        public APUMessageDispatcher(IPAddress localIPToBind, int localPort = DEFUALT_APU_PORT, IPAddress remoteIP = null, int remotePort = 0, bool activeConnect = false)
        {
            IPAddress = localIPToBind;
            Port = localPort;
            ActiveConnect = activeConnect;

            //If doing an active connect, we have to know the IP we're going to connect to
            RemotePort = remotePort;
            RemoteIPAddress = remoteIP; 

            m_ActiveConnectTask = null;
            // Starting an active connect creates a fresh source anyway, so this one only matters
            // for Stop before any connect.
            m_ActiveConnectTaskCancelation = (remoteIP == null ? null : new CancellationTokenSource());
            m_TcpLink = new TCPLink(1024);

            // UDP queries are always received on the XPort data port, independent of the TCP port
            // passed in.
            m_UdpServer = new UDPServerForSpecificIP(XPORT_DATA_PORT, localIPToBind);
            m_TcpServer = new TCPServerForSpecificIP();
            m_ICD100MessageBuffer = new StringBuilder(1024);

            m_UdpServer.ReceivedDataEvent += OnUdpServerReceivedDataEvent;
            m_TcpServer.TCPLinkConnectedEvent += OnTcpServerTCPLinkConnectedEvent;
            m_TcpLink.ReceivedDataEvent += OnTcpLinkReceivedDataEvent;
            m_TcpLink.DisconnectingEvent += OnTcpLinkDisconnectingEvent;
        }
        #endregion

        //Public Methods
        #region Public Methods

        public void Start()
        {
            m_UdpServer.Start();

            //See which way we're going to connect to the GT Interface
            if (ActiveConnect)
                StartActiveConnect();
            else //Passively connect
                StartTcpServer();
        }

        /// <summary>
        /// Order matters: cancel first, then UDP, because the disconnect handler restarts a
        /// connection only while the UDP server runs.
        /// </summary>
        public void Stop()
        {
            //Cancel the active connect task before closing the TCP Connection
            // as closing the TCP Connection will reinitiate another active connect task
            if ((m_ActiveConnectTask != null) && (!m_ActiveConnectTask.IsCompleted))
                m_ActiveConnectTaskCancelation.Cancel();

            //Stop all the services
            m_UdpServer.Stop();
            // Disconnecting raises the disconnecting event; with UDP already stopped the handler
            // does not restart the link.
            m_TcpLink.Disconnect();
            m_TcpServer.Stop();
        }

        #endregion

        #region Private Methods
        private void StartActiveConnect()
        {
            // A second task is not started while one is still running, and the running task keeps
            // its token source, so Stop cancels the task that runs.
            if ((m_ActiveConnectTask == null) || (m_ActiveConnectTask.Status != TaskStatus.Running))
            {
                //Create a cancellation task to allow for the task to be assassinated when we're done
                m_ActiveConnectTaskCancelation = new CancellationTokenSource();
                CancellationToken taskCancelToken = m_ActiveConnectTaskCancelation.Token;
                //Connect to the CALBETOR device
                m_ActiveConnectTask = Task.Factory.StartNew(() =>
                    {
                        // Checks the token before the first sleep so a cancellation issued before
                        // the task started ends it at once as cancelled.
                        if (taskCancelToken.IsCancellationRequested)
                            taskCancelToken.ThrowIfCancellationRequested();

                        do
                        {
                            try
                            {
                                // The five second wait comes before each attempt, so even the
                                // first connection try is delayed by five seconds. A Stop during
                                // the wait ends the task without connecting.
                                if (taskCancelToken.WaitHandle.WaitOne(5000) || !m_UdpServer.IsRunning)
                                    break;
                                // Connect failures are swallowed so the loop keeps retrying until
                                // connected, cancelled, or the UDP server stops.
                                m_TcpLink.Connect(IPAddress, Port, RemoteIPAddress, RemotePort);
                            }
                            catch (Exception)
                            { }

                        } while ((!taskCancelToken.IsCancellationRequested) && (!m_TcpLink.Connected) && (m_UdpServer.IsRunning));
                            
                        if (taskCancelToken.IsCancellationRequested)
                            taskCancelToken.ThrowIfCancellationRequested();

                    }, taskCancelToken);
            }
        }

        void StartTcpServer()
        {
            m_TcpServer.Start(Port, m_TcpLink, IPAddress);
        }

        bool CheckIfValidConfigurationRequest(XElement message)
        {
            bool result = false;

            // A message without MessageType is no request.
            if ((string)message.Attribute("MessageType") == "Request")
            {
                XElement deviceIdentification = message.Element("DeviceIdentification");
                if ((deviceIdentification != null) && (deviceIdentification.Element("DeviceName") != null))
                    result = true;
            }
            return result;
        }

        bool CheckIfValidPingRequest(XElement message)
        {
            bool result = false;

            if ((string)message.Attribute("MessageType") == "Request")
            {

                // The first SimpleCommand anywhere below the root is used, not only a direct
                // child.
                XElement pingCommand = (message.Descendants().FirstOrDefault(x => x.Name == "SimpleCommand"));
                if ((pingCommand != null) && (pingCommand.Value == "Ping"))
                    result = true;

            }
            return result;
        }

        /// <summary>
        /// Returns false only when the buffer was discarded; true with a null message means there
        /// is nothing parseable yet, for example when the data was only line breaks or shorter than
        /// the declaration.
        /// </summary>
        bool GetXMLMessage(byte[] rawData, out XElement message)
        {
            message = null;
            string rawStrData = Encoding.ASCII.GetString(rawData);
            if (rawStrData == null)
                return true;

            // Leading CR/LF bytes between messages are stripped so the declaration check can match
            // at position zero.
            rawStrData = rawStrData.TrimStart(new char[] { '\r', '\n' });
            // With nothing new, a message still buffered from an earlier read is taken.
            if (((rawStrData == null) || (rawStrData == String.Empty)) && (m_ICD100MessageBuffer.Length == 0))
                return true;

            // The buffer is shared by every TCP receive callback, so appending, slicing and
            // removing must happen under one lock or partial messages from different reads would
            // interleave.
            lock (m_ICD100MessageBuffer)
            {
                m_ICD100MessageBuffer.Append(rawStrData);
                rawStrData = m_ICD100MessageBuffer.ToString();

                //As we are using ICD-100 protocol, may be some left over bytes in the buffer from a previous TCP message.  If the buffer
                // doesn't start with the XML declaration, the buffer is discarded.
                if (rawStrData.Length >= XMLHelper.XML_Declaration.Length)
                {
                    // Data that does not begin with the XML declaration cannot be realigned, so
                    // the whole buffer is cleared and false tells the caller to ignore this read.
                    if (rawStrData.Substring(0, XMLHelper.XML_Declaration.Length) != XMLHelper.XML_Declaration)
                    {
                        m_ICD100MessageBuffer.Clear();
                        return false;
                    }
                    // A second "<?" marks where the next XML declaration begins, so everything
                    // before it is taken as one complete message and the rest stays buffered for
                    // the next call.
                    int endOfFirstMessageIndex = rawStrData.IndexOf("<?", startIndex: XMLHelper.XML_Declaration.Length);
                    if (endOfFirstMessageIndex != -1)
                    {
                        rawStrData = rawStrData.Substring(0, endOfFirstMessageIndex);
                        // Removing only the first message's length keeps the start of the
                        // following message in the buffer; it is removed before parsing, so a
                        // malformed message is dropped instead of blocking the buffer forever.
                        m_ICD100MessageBuffer.Remove(0, rawStrData.Length);
                        try
                        {
                            message = XElement.Parse(rawStrData);
                        }
                        catch (System.Xml.XmlException ex)
                        {
                            CALBETORLogger.WriteDebugLine(ex.Message);
                            message = null;
                        }
                    }
                    else
                    {
                        try
                        {
                            message = XElement.Parse(rawStrData);
                            // Removal happens only after a successful parse, so an incomplete
                            // message stays buffered and is retried once more bytes arrive.
                            m_ICD100MessageBuffer.Remove(0, rawStrData.Length); //Remove the message and all left over garbage bytes from the start of the buffer
                        }
                        catch (System.Xml.XmlException ex)
                        {
                            CALBETORLogger.WriteDebugLine(ex.Message);
                            message = null;
                        }

                    }
                }
            }

            return true;
        }
        #endregion
        #region SendData

        /// <summary>
        /// Wrapper to properly control the sending of data via UDP.  The method will trap exceptions and stop/start
        /// the server when needed
        /// </summary>
        /// <param name="data">Byte packet to send</param>
        public void SendViaUDP(byte[] data, IPAddress remoteIP, Int32 port)
        {
            //The server isn't actually created until the IP address can be established,
            //we have to try to send data to ensure the following conditions are meet:
            //1) IP address is established
            //2) The data will be sent to the proper remote IP address (receiver) from the various tasks/threads 
            //   that will be sending data to the simulator.  The AGIS PC (as an example) IP address will
            //   be different for each RF terminal 
            try
            {
                m_UdpServer.Send(data, remoteIP, port);
            }
            catch
            {
                //Not much we can do if it fails
            }
        }

        public void SendViaTCP(byte[] data)
        {
            try
            {
                m_TcpLink.Send(data);
            }
            catch
            {
                // A failed send drops the link, which triggers the disconnecting handler and so a
                // reconnect while running.
                m_TcpLink.Disconnect();
            }
        }
        #endregion

        #region Callbacks

        void OnTcpLinkReceivedDataEvent(object sender, NetworkDataReceivedEventArgs e)
        {
            XElement message = null;
            if (!GetXMLMessage(e.Data, out message))
                return;
            if (message == null)
                return;
            // Only CommandMessage and DeviceConfiguration roots are passed on; other message names
            // are ignored.
            switch(message.Name.ToString())
            {
                case "CommandMessage":
                    if (CheckIfValidPingRequest(message))
                        PingRequestMessageReceivedEvent.SafeInvoke(this, new XMLRecievedEventArgs(message, ""));

                    break;

                case "DeviceConfiguration":
                    if (CheckIfValidConfigurationRequest(message))
                        ConfigurationReqestRecievedEvent.SafeInvoke(this, new XMLRecievedEventArgs(message, ""));
                    break;
            }

            // One read can hold more than one message: the next one in the buffer is taken now, not
            // when more data arrives.
            OnTcpLinkReceivedDataEvent(sender, new NetworkDataReceivedEventArgs(new byte[0], e.SenderIP, e.RemotePort, e.LocalPort, e.TimeReceived));
        }

        /// <summary>
        /// Reconnects in the same mode used by Start, so the link is re-established after every
        /// drop until Stop is called.
        /// </summary>
        void OnTcpLinkDisconnectingEvent(object sender, TCPLinkEventArgs e)
        {
            //Only reinstantiate server if the UDP Server is still running
            if (m_UdpServer.IsRunning)
            {
                if (ActiveConnect)
                    StartActiveConnect();
                else
                    StartTcpServer();
            }
        }

        /// <summary>
        /// The server is needed only to accept the single link; once connected it is stopped so no
        /// further device can attach.
        /// </summary>
        void OnTcpServerTCPLinkConnectedEvent(object sender, TCPLinkEventArgs e)
        {
            //We connected to the CALBETOR Device.  Turn off the server
            if (m_TcpLink.Connected)
                m_TcpServer.Stop();
        }

        void OnUdpServerReceivedDataEvent(object sender, NetworkDataReceivedEventArgs e)
        {
            try
            {
                // Any UDP datagram that is not a valid XPort command throws XPortException and is
                // only logged.
                Command command = CommandProcessor.BuildCommandFromBytes(e.Data, offset: 0);
                if (command as QueryFirmwareVersionCommand != null)
                    QueryFirmwareMessageReceivedEvent.SafeInvoke(this, new XPortCommandReceivedEventArgs(command, e.SenderIP, e.RemotePort, e.LocalPort, e.TimeReceived));
                else if (command as QueryStandardConfigurationCommand != null)
                    QueryStandardConfigurationMessageReceivedEvent.SafeInvoke(this, new XPortCommandReceivedEventArgs(command, e.SenderIP, e.RemotePort, e.LocalPort, e.TimeReceived));
                    
            }
            catch (XPortException ex)
            {
                CALBETORLogger.WriteDebugLine("Not an XPort Command: " + ex.Message);
            }
        }

        #endregion
    }
}
