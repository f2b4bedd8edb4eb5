using System;
using System.Linq;
using System.Net;

namespace CALBETOR.DeviceCommunicationLibrary.SNMP
{
    /// <summary>
    /// A <c>GenericSNMPManager</c> mplements SNMP v2 functionality based on a generic MIB (which defines many generic
    /// SNMP device features)
    /// 
    /// Each request to an SNMP device (SNMP Get/Set) will generate a specific request that is passed to a device and 
    /// a specific EventArg that is returned when asynchronous replies occur (asynchorous because the actual SNMP host
    /// will run as a separate processor)
    /// </summary>
    public class GenericSNMPManager : SNMPManager
    {
        /// <summary>
        /// One MIB is shared with the message builder, so request OIDs and the OIDs matched on
        /// reply always come from the same table.
        /// </summary>
        private GenericMIB m_genericMIB = null;
        private GenericSNMPMessageBuilder m_messageBuilder = null;

        public event EventHandler<GenericSNMPDataReceivedEventArgs<String>> SysDescrReceivedEvent;
        public event EventHandler<GenericSNMPDataReceivedEventArgs<ObjectIdentifier>> SysObjectIDReceivedEvent;
        public event EventHandler<GenericSNMPDataReceivedEventArgs<TimeSpan>> SysUpTimeReceivedEvent;
        public event EventHandler<GenericSNMPDataReceivedEventArgs<String>> SysContactReceivedEvent;
        public event EventHandler<GenericSNMPDataReceivedEventArgs<String>> SysNameReceivedEvent;
        public event EventHandler<GenericSNMPDataReceivedEventArgs<String>> SysLocationReceivedEvent;
        public event EventHandler<GenericSNMPDataReceivedEventArgs<int>> IfNumberReceivedEvent;
        public event EventHandler<InterfaceStatusEventArgs> IfOperStatusReceivedEvent;
        /// <summary>
        /// Nothing shown here raises ColdStartEvent, WarmStartEvent or AuthenticationFailureEvent,
        /// because ProcessTrap reacts only to linkUp and linkDown.
        /// </summary>
        public event EventHandler<System.EventArgs> ColdStartEvent;
        public event EventHandler<System.EventArgs> WarmStartEvent;
        public event EventHandler<LinkStateChangedEventArgs> LinkDownEvent;
        public event EventHandler<LinkStateChangedEventArgs> LinkUpEvent;
        public event EventHandler<System.EventArgs> AuthenticationFailureEvent;

        public MIB GenericMIB
        {
            get { return m_genericMIB; }
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="GenericSNMPManager" /> class.
        /// </summary>
        public GenericSNMPManager()
            : base()
        {
            m_genericMIB = new GenericMIB();
            m_messageBuilder = new GenericSNMPMessageBuilder(m_genericMIB);
        }

        /// <summary>
        /// Broadcasts the request sys object ID.
        /// </summary>
        /// <param name="port">The port.</param>
        /// <param name="securityToken">The security token.</param>
        /// <returns>User request ID</returns>
        /// <exception cref="System.InvalidOperationException">SNMPServer must be set before calling BroadcastRequestSysObjectID()</exception>
        public int BroadcastRequestSysObjectID(int port = SNMPServer.DefaultAgentMessagePort, SNMPSecurityToken securityToken = null)
        {
            if (this.SNMPServer == null)
            {
                throw new InvalidOperationException("SNMPServer must be set before calling BroadcastRequestSysObjectID()");
            }
            else
            {
                Message m = m_messageBuilder.GetSysObjectIDMessage(securityToken);
                SNMPServer.Broadcast(m, port);
                // The returned ID is the one carried in every reply; a broadcast can draw replies
                // from many agents that all carry this same ID.
                return m.PDU.RequestID;
            }
        }
        /// <summary>
        /// Requests the sys descr using IP address as a string
        /// </summary>
        /// <param name="agentIP">The agent IP address (as a string)</param>
        /// <param name="port">The port.</param>
        /// <param name="securityToken">The security token.</param>
        /// <returns>User request ID</returns>
        public int RequestSysDescr(String agentIP, int port = SNMPServer.DefaultAgentMessagePort, SNMPSecurityToken securityToken = null)
        {
            // Only the first address that DNS returns is used, and if the name resolves to no
            // addresses the [0] index throws IndexOutOfRangeException.
            return RequestSysDescr(System.Net.Dns.GetHostAddresses(agentIP)[0], port, securityToken);
        }
        /// <summary>
        /// Requests the sys descr using IPAddress as target for messages
        /// </summary>
        /// <param name="agentIP">The agent IP address</param>
        /// <param name="port">The port.</param>
        /// <param name="securityToken">The security token.</param>
        /// <returns>User request ID</returns>
        public int RequestSysDescr(IPAddress agentIP, int port = SNMPServer.DefaultAgentMessagePort, SNMPSecurityToken securityToken = null)
        {
            Message m = m_messageBuilder.GetSysDescrMessage(securityToken);
            // If SNMPServer is unset, SendMessage throws only after the message has been built, so
            // a request ID has already been drawn.
            SendMessage(m, agentIP, port);
            return m.PDU.RequestID;
        }

        /// <summary>
        /// Requests the system object ID whose values is returned in the <see cref="GenericSNMPManager.SysObjectIDReceivedEvent"/> event
        /// </summary>
        /// <param name="agentIP">The agent IP address.</param>
        /// <param name="port">The port.</param>
        /// <param name="securityToken">The security token.</param>
        /// <returns>User request ID</returns>
        public int RequestSysObjectID(String agentIP, int port = SNMPServer.DefaultAgentMessagePort, SNMPSecurityToken securityToken = null)
        {
            return RequestSysObjectID(System.Net.Dns.GetHostAddresses(agentIP)[0], port, securityToken);
        }

        /// <summary>
        /// Requests the system object ID whose values is returned in the <see cref="GenericSNMPManager.SysObjectIDReceivedEvent"/> event
        /// </summary>
        /// <param name="agentIP">The agent IP address.</param>
        /// <param name="port">The port.</param>
        /// <param name="securityToken">The security token.</param>
        /// <returns>User request ID</returns>
        public int RequestSysObjectID(IPAddress agentIP, int port = SNMPServer.DefaultAgentMessagePort, SNMPSecurityToken securityToken = null)
        {
            Message m = m_messageBuilder.GetSysObjectIDMessage(securityToken);
            SendMessage(m, agentIP, port);
            return m.PDU.RequestID;
        }

        /// <summary>
        /// Requests the system up time whose values is returned in the <see cref="GenericSNMPManager.SysUpTimeReceivedEvent"/> event
        /// </summary>
        /// <param name="agentIP">The agent IP address.</param>
        /// <param name="port">The port.</param>
        /// <param name="securityToken">The security token.</param>
        /// <returns>User request ID</returns>
        public int RequestSysUpTime(String agentIP, int port = SNMPServer.DefaultAgentMessagePort, SNMPSecurityToken securityToken = null)
        {
            return RequestSysUpTime(System.Net.Dns.GetHostAddresses(agentIP)[0], port, securityToken);
        }

        /// <summary>
        /// Requests the system up time whose values is returned in the <see cref="GenericSNMPManager.SysUpTimeReceivedEvent"/> event
        /// </summary>
        /// <param name="agentIP">The agent IP address.</param>
        /// <param name="port">The port.</param>
        /// <param name="securityToken">The security token.</param>
        /// <returns>User request ID</returns>
        public int RequestSysUpTime(IPAddress agentIP, int port = SNMPServer.DefaultAgentMessagePort, SNMPSecurityToken securityToken = null)
        {
            Message m = m_messageBuilder.GetSysUpTimeMessage(securityToken);
            SendMessage(m, agentIP, port);
            return m.PDU.RequestID;
        }

        /// <summary>
        /// Requests the system contact whose values are returned in the <see cref="GenericSNMPManager.SysContactReceivedEvent"/> event
        /// </summary>
        /// <param name="agentIP">The agent IP address.</param>
        /// <param name="port">The port.</param>
        /// <param name="securityToken">The security token.</param>
        /// <returns>User request ID</returns>
        public int RequestSysContact(String agentIP, int port = SNMPServer.DefaultAgentMessagePort, SNMPSecurityToken securityToken = null)
        {
            return RequestSysContact(System.Net.Dns.GetHostAddresses(agentIP)[0], port, securityToken);
        }

        /// <summary>
        /// Requests the system contact whose values are returned in the <see cref="GenericSNMPManager.SysContactReceivedEvent"/> event
        /// </summary>
        /// <param name="agentIP">The agent IP address.</param>
        /// <param name="port">The port.</param>
        /// <param name="securityToken">The security token.</param>
        /// <returns>User request ID</returns>
        public int RequestSysContact(IPAddress agentIP, int port = SNMPServer.DefaultAgentMessagePort, SNMPSecurityToken securityToken = null)
        {
            Message m = m_messageBuilder.GetSysContactMessage(securityToken);
            SendMessage(m, agentIP, port);
            return m.PDU.RequestID;
        }

        /// <summary>
        /// Sets the system contact information to the textual information contained in the SystemContact string
        /// Typically limited to 128 chars - not enforced here.
        /// </summary>
        /// <param name="contactInfo">The contact information.</param>
        /// <param name="agentIP">The agent IP address.</param>
        /// <param name="port">The port.</param>
        /// <param name="securityToken">The security token.</param>
        /// <returns>User request ID</returns>
        public int SetSysContact(String contactInfo, String agentIP, int port = SNMPServer.DefaultAgentMessagePort, SNMPSecurityToken securityToken = null)
        {
            // There is no length check on contactInfo here, so the device decides whether to
            // accept an over-long value.
            return SetSysContact(contactInfo, System.Net.Dns.GetHostAddresses(agentIP)[0], port, securityToken);
        }

        /// <summary>
        /// Sets the system contact information to the textual information contained in the SystemContact string
        /// Typically limited to 128 chars - not enforced here.
        /// </summary>
        /// <param name="contactInfo">The contact information.</param>
        /// <param name="agentIP">The agent IP address.</param>
        /// <param name="port">The port.</param>
        /// <param name="securityToken">The security token.</param>
        /// <returns>User request ID</returns>
        public int SetSysContact(String contactInfo, IPAddress agentIP, int port = SNMPServer.DefaultAgentMessagePort, SNMPSecurityToken securityToken = null)
        {
            // Set messages carry the write community string, while get messages carry the read
            // one.
            Message m = m_messageBuilder.SetSysContactMessage(contactInfo, securityToken);
            SendMessage(m, agentIP, port);
            return m.PDU.RequestID;
        }

        /// <summary>
        /// Requests the system name whose values is returned in the <see cref="GenericSNMPManager.SysNameReceivedEvent"/> event
        /// </summary>
        /// <param name="agentIP">The agent IP address.</param>
        /// <param name="port">The port.</param>
        /// <param name="securityToken">The security token.</param>
        /// <returns>User request ID</returns>
        public int RequestSysName(String agentIP, int port = SNMPServer.DefaultAgentMessagePort, SNMPSecurityToken securityToken = null)
        {
            return RequestSysName(System.Net.Dns.GetHostAddresses(agentIP)[0], port, securityToken);
        }

        /// <summary>
        /// Requests the system name whose values is returned in the <see cref="GenericSNMPManager.SysNameReceivedEvent"/> event
        /// </summary>
        /// <param name="agentIP">The agent IP address.</param>
        /// <param name="port">The port.</param>
        /// <param name="securityToken">The security token.</param>
        /// <returns>User request ID</returns>
        public int RequestSysName(IPAddress agentIP, int port = SNMPServer.DefaultAgentMessagePort, SNMPSecurityToken securityToken = null)
        {
            Message m = m_messageBuilder.GetSysNameMessage(securityToken);
            SendMessage(m, agentIP, port);
            return m.PDU.RequestID;
        }

        /// <summary>
        /// Sets the system name.
        /// </summary>
        /// <param name="systemName">Name of the system.</param>
        /// <param name="agentIP">The agent IP address (as a string).</param>
        /// <param name="port">The port.</param>
        /// <param name="securityToken">The security token.</param>
        /// <returns>User request ID</returns>
        public int SetSysName(String systemName, String agentIP, int port = SNMPServer.DefaultAgentMessagePort, SNMPSecurityToken securityToken = null)
        {
            return SetSysName(systemName, System.Net.Dns.GetHostAddresses(agentIP)[0], port, securityToken);
        }

        /// <summary>
        /// Sets the system name.
        /// </summary>
        /// <param name="systemName">Name of the system.</param>
        /// <param name="agentIP">The agent IP address.</param>
        /// <param name="port">The port.</param>
        /// <param name="securityToken">The security token.</param>
        /// <returns>User request ID</returns>
        public int SetSysName(String systemName, IPAddress agentIP, int port = SNMPServer.DefaultAgentMessagePort, SNMPSecurityToken securityToken = null)
        {
            Message m = m_messageBuilder.SetSysNameMessage(systemName, securityToken);
            SendMessage(m, agentIP, port);
            return m.PDU.RequestID;
        }

        /// <summary>
        /// Requests the system location whose values is returned in the <see cref="GenericSNMPManager.SysLocationReceivedEvent"/> event
        /// </summary>
        /// <param name="agentIP">The agent IP address.</param>
        /// <param name="port">The port.</param>
        /// <param name="securityToken">The security token.</param>
        /// <returns>User request ID</returns>
        public int RequestSysLocation(String agentIP, int port = SNMPServer.DefaultAgentMessagePort, SNMPSecurityToken securityToken = null)
        {
            return RequestSysLocation(System.Net.Dns.GetHostAddresses(agentIP)[0], port, securityToken);
        }
        /// <summary>
        /// Requests the system location whose values is returned in the <see cref="GenericSNMPManager.SysLocationReceivedEvent"/> event
        /// </summary>
        /// <param name="agentIP">The agent IP address.</param>
        /// <param name="port">The port.</param>
        /// <param name="securityToken">The security token.</param>
        /// <returns>User request ID</returns>
        public int RequestSysLocation(IPAddress agentIP, int port = SNMPServer.DefaultAgentMessagePort, SNMPSecurityToken securityToken = null)
        {
            Message m = m_messageBuilder.GetSysLocationMessage(securityToken);
            SendMessage(m, agentIP, port);
            return m.PDU.RequestID;
        }

        /// <summary>
        /// Sets the system location.
        /// </summary>
        /// <param name="location">The location.</param>
        /// <param name="agentIP">The agent IP address.</param>
        /// <param name="port">The port.</param>
        /// <param name="securityToken">The security token.</param>
        /// <returns>User request ID</returns>
        public int SetSysLocation(String location, String agentIP, int port = SNMPServer.DefaultAgentMessagePort, SNMPSecurityToken securityToken = null)
        {
            return SetSysLocation(location, System.Net.Dns.GetHostAddresses(agentIP)[0], port, securityToken);
        }

        /// <summary>
        /// Sets the system location.
        /// </summary>
        /// <param name="location">The location.</param>
        /// <param name="agentIP">The agent IP address (as an IPAddress).</param>
        /// <param name="port">The port.</param>
        /// <param name="securityToken">The security token.</param>
        /// <returns>User request ID</returns>
        public int SetSysLocation(String location, IPAddress agentIP, int port = SNMPServer.DefaultAgentMessagePort, SNMPSecurityToken securityToken = null)
        {
            Message m = m_messageBuilder.SetSysLocationMessage(location, securityToken);
            SendMessage(m, agentIP, port);
            return m.PDU.RequestID;
        }

        /// <summary>
        /// Requests the interface number whose values are returned in the <see cref="GenericSNMPManager.IfNumberReceivedEvent"/> event
        /// </summary>
        /// <param name="agentIP">The agent IP address.</param>
        /// <param name="port">The port.</param>
        /// <param name="securityToken">The security token.</param>
        /// <returns>User request ID</returns>
        public int RequestIfNumber(String agentIP, int port = SNMPServer.DefaultAgentMessagePort, SNMPSecurityToken securityToken = null)
        {
            return RequestIfNumber(System.Net.Dns.GetHostAddresses(agentIP)[0], port, securityToken);
        }

        /// <summary>
        /// Requests the interface number whose values are returned in the <see cref="GenericSNMPManager.IfNumberReceivedEvent"/> event
        /// </summary>
        /// <param name="agentIP">The agent IP address (as an IPAddress).</param>
        /// <param name="port">The port.</param>
        /// <param name="securityToken">The security token.</param>
        /// <returns>User request ID</returns>
        public int RequestIfNumber(IPAddress agentIP, int port = SNMPServer.DefaultAgentMessagePort, SNMPSecurityToken securityToken = null)
        {
            Message m = m_messageBuilder.GetIfNumberMessage(securityToken);
            SendMessage(m, agentIP, port);
            return m.PDU.RequestID;
        }

        /// <summary>
        /// Requests the interface oper status whose value for particular if index is returned in the  <see cref="GenericSNMPManager.IfOperStatusReceivedEvent"/>
        /// </summary>
        /// <param name="index">The OID index value that the user is seeking from the device as an InterfaceStatus</param>
        /// <param name="agentIP">The agent IP address.</param>
        /// <param name="port">The port.</param>
        /// <param name="securityToken">The security token.</param>
        /// <returns>User request ID</returns>
        public int RequestIfOperStatus(int index, String agentIP, int port = SNMPServer.DefaultAgentMessagePort, SNMPSecurityToken securityToken = null)
        {
            return RequestIfOperStatus(index, System.Net.Dns.GetHostAddresses(agentIP)[0], port, securityToken);
        }

        /// <summary>
        /// Requests the interface oper status whose value for particular if index is returned in the  <see cref="GenericSNMPManager.IfOperStatusReceivedEvent"/>
        /// </summary>
        /// <param name="index">The OID index value that the user is seeking from the device as an InterfaceStatus</param>
        /// <param name="agentIP">The agent IP address.</param>
        /// <param name="port">The port.</param>
        /// <param name="securityToken">The security token.</param>
        /// <returns>User request ID</returns>
        public int RequestIfOperStatus(int index, IPAddress agentIP, int port = SNMPServer.DefaultAgentMessagePort, SNMPSecurityToken securityToken = null)
        {
            Message m = m_messageBuilder.GetIfOperStatus(index, securityToken);
            SendMessage(m, agentIP, port);
            return m.PDU.RequestID;
        }

        /// <summary>
        /// Sends the message to the client
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="agentIP">The agent IP.</param>
        /// <param name="port">The port.</param>
        protected void SendMessage(Message message, IPAddress agentIP, int port)
        {
            // Every per-device Request and Set method passes through this check, so none of them
            // sends anything before SNMPServer is assigned.
            if (this.SNMPServer == null)
            {
                throw new InvalidOperationException("SNMPServer must be set before requesting data");
            }
            else
            {
                SNMPServer.Send(message, agentIP, port);
            }
        }


        /// <summary>
        /// Invokes when a valid message is received from the SNMP Server.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="SNMPMessageReceivedEventArgs" /> instance containing the event data.</param>
        protected override void OnMessageReceivedEvent(object sender, SNMPMessageReceivedEventArgs e)
        {
            // Only TrapV2 and Response PDUs are examined; any other PDU type falls through
            // unprocessed and no MessageProcessed event is raised for it.
            bool bIsProcessed = false;
            if (e.Message.PDU.PDUType == PDUTypes.TrapV2PDU)
            {
                bIsProcessed = ProcessTrap(e);
            }
            else if (e.Message.PDU.PDUType == PDUTypes.ResponsePDU)
            {
                bIsProcessed = ProcessGetResponse(e);
            }

            // MessageProcessed is raised only when at least one varbind was recognised, even if no
            // handler was subscribed to the specific event.
            if (bIsProcessed)
            {
                RaiseMessageProcessedEvent(this, e);
            }
        }

        /// <summary>
        /// Processes a trap.  Receives traps looking for linkUp and linkDown status updates
        /// </summary>
        /// <param name="e">The <see cref="SNMPMessageReceivedEventArgs"/> instance containing the event data.</param>
        /// <returns>True if message is processed, false otherwise</returns>
        protected bool ProcessTrap(SNMPMessageReceivedEventArgs e)
        {
            bool bIsProcessed = false;

            TimeSpan sysUpTime = new TimeSpan(0); ;
            ObjectIdentifier snmpTrapOID;
            int ifIndex = 0;
            bool bLinkState = false;
            bool bLinkStateProcessed = false;


            // Determine if specific trap should be processed... 
            // Compare incoming trap string against list of registered trap strings
            // if list is empty, accept all traps
            bool bProcessTrap = false;
            // An empty TrapSecurityTokens list accepts every trap; once any token is added, a trap
            // must carry a matching community string in TrapString.
            if (TrapSecurityTokens.Count == 0)
            {
                bProcessTrap = true;
            }
            foreach (SNMPSecurityToken securityToken in this.TrapSecurityTokens)
            {
                if (e.Message.CommunityString == securityToken.TrapString)
                {
                    bProcessTrap = true;
                    break;
                }
            }

            if (bProcessTrap)
            {
                // Varbinds can come in any order, so values are collected in one pass and the
                // event is raised only after the whole list has been read.
                foreach (Varbind varbind in e.Message.PDU.Items)
                {
                    // Prefix matching is used because trap varbinds carry instance suffixes, such
                    // as sysUpTime.0 or ifIndex.N.
                    if (varbind.OIDField.OID.BeginsWith(m_genericMIB.GetOID("sysUpTime")))
                    {
                        if (varbind.Value is TimeField)
                        {
                            sysUpTime = ((TimeField)varbind.Value).Time;
                        }
                    }
                    else if (varbind.OIDField.OID.BeginsWith(m_genericMIB.GetOID("ifIndex")))
                    {
                        // The long value is cast to int unchecked, so a value beyond the int range
                        // would wrap instead of throwing.
                        if (varbind.Value is IntegerField)
                        {
                            ifIndex = (int)((IntegerField)varbind.Value).Value;
                        }
                    }
                    else if (varbind.OIDField.OID.BeginsWith(m_genericMIB.GetOID("snmpTrapOID")))
                    {
                        if (varbind.Value is OIDField)
                        {
                            snmpTrapOID = ((OIDField)varbind.Value).OID;
                            // The linkDown test comes before linkUp and the OIDs differ only in
                            // the last sub-identifier, so the BeginsWith prefix match keeps the
                            // two apart.
                            if (snmpTrapOID.BeginsWith(m_genericMIB.GetOID("linkDown")))
                            {
                                bLinkStateProcessed = true;
                                bLinkState = false;
                            }
                            else if (snmpTrapOID.BeginsWith(m_genericMIB.GetOID("linkUp")))
                            {
                                bLinkStateProcessed = true;
                                bLinkState = true;
                            }
                        }
                    }
                }

                // Traps other than linkUp or linkDown, including coldStart and warmStart, are
                // dropped here and report as not processed.
                if (bLinkStateProcessed)
                {
                    bIsProcessed = ProcessLinkUpDownTrap(e, sysUpTime, ifIndex, bLinkState);
                }
            }

            return bIsProcessed;
        }

        /// <summary>
        /// Processes a link up or link down trap received from the client
        /// </summary>
        /// <param name="e">The <see cref="SNMPMessageReceivedEventArgs" /> instance containing the event data.</param>
        /// <param name="sysUpTime">The sys up time.</param>
        /// <param name="iIfIndex">Index of the i f.</param>
        /// <param name="bLinkUp">if set to <c>true</c> [b link up].</param>
        /// <returns>True if message is processed, false otherwise</returns>
        protected bool ProcessLinkUpDownTrap(SNMPMessageReceivedEventArgs e, TimeSpan sysUpTime, int iIfIndex, bool bLinkUp)
        {
            // Returns true even when nobody has subscribed to the matching event, so the trap
            // still counts as processed.
            if (bLinkUp && LinkUpEvent != null)
            {
                this.LinkUpEvent(this, new LinkStateChangedEventArgs(sysUpTime, iIfIndex, bLinkUp, e.Message.PDU.RequestID, e.SenderIP, e.RemotePort, e.LocalPort, e.TimeReceived));
            }
            else if (!bLinkUp && LinkDownEvent != null)
            {
                this.LinkDownEvent(this, new LinkStateChangedEventArgs(sysUpTime, iIfIndex, bLinkUp, e.Message.PDU.RequestID, e.SenderIP, e.RemotePort, e.LocalPort, e.TimeReceived));
            }

            return true;
        }

        /// <summary>
        /// Processes a get response from the client.
        /// </summary>
        /// <param name="e">The <see cref="SNMPMessageReceivedEventArgs"/> instance containing the event data.</param>
        /// <returns>True if message is processed, false otherwise</returns>
        protected bool ProcessGetResponse(SNMPMessageReceivedEventArgs e)
        {
            bool bIsProcessed = false;
            // Each varbind in a reply is dispatched on its own, so a reply holding several objects
            // raises several events.
            foreach (Varbind varbind in e.Message.PDU.Items)
            {
                if (varbind.OIDField.OID.BeginsWith(m_genericMIB.GetOID("sysDescr")))
                {
                    // |= keeps the result true once any varbind is handled, so one unexpected
                    // value type does not mark the whole reply as unprocessed.
                    bIsProcessed |= ProcessStringResponse(varbind, SysDescrReceivedEvent, e);
                }
                else if (varbind.OIDField.OID.BeginsWith(m_genericMIB.GetOID("sysObjectID")))
                {
                    bIsProcessed |= ProcessObjectIdentifierResponse(varbind, SysObjectIDReceivedEvent, e);
                }
                else if (varbind.OIDField.OID.BeginsWith(m_genericMIB.GetOID("sysUpTime")))
                {
                    bIsProcessed |= ProcessTimeResponse(varbind, SysUpTimeReceivedEvent, e);
                }
                else if (varbind.OIDField.OID.BeginsWith(m_genericMIB.GetOID("sysContact")))
                {
                    bIsProcessed |= ProcessStringResponse(varbind, SysContactReceivedEvent, e);
                }
                else if (varbind.OIDField.OID.BeginsWith(m_genericMIB.GetOID("sysName")))
                {
                    bIsProcessed |= ProcessStringResponse(varbind, SysNameReceivedEvent, e);
                }
                else if (varbind.OIDField.OID.BeginsWith(m_genericMIB.GetOID("sysLocation")))
                {
                    bIsProcessed |= ProcessStringResponse(varbind, SysLocationReceivedEvent, e);
                }
                else if (varbind.OIDField.OID.BeginsWith(m_genericMIB.GetOID("ifNumber")))
                {
                    bIsProcessed |= ProcessIntResponse(varbind, IfNumberReceivedEvent, e);
                }
                else if (varbind.OIDField.OID.BeginsWith(m_genericMIB.GetOID("ifOperStatus")))
                {
                    bIsProcessed |= ProcessIfStatus(varbind, IfOperStatusReceivedEvent, e);
                }
            }

            return bIsProcessed;
        }

        /// <summary>
        /// Processes the string response.
        /// </summary>
        /// <param name="varbind">The varbind.</param>
        /// <param name="handler">The handler.</param>
        /// <param name="e">The <see cref="SNMPMessageReceivedEventArgs" /> instance containing the event data.</param>
        /// <returns>True if message is processed, false otherwise</returns>
        protected bool ProcessStringResponse(Varbind varbind, EventHandler<GenericSNMPDataReceivedEventArgs<String>> handler, SNMPMessageReceivedEventArgs e)
        {
            String strValue;
            bool bIsProcessed = false;
            // When the value is not a StringField, for example an SNMPv2 noSuchObject exception,
            // no event is raised and false is returned.
            if (varbind.Value is StringField)
            {
                strValue = ((StringField)varbind.Value).Text;
                this.RaiseGenericSNMPDataReceivedEvent<String>(handler, strValue, e);
                bIsProcessed = true;
            }

            return bIsProcessed;
        }

        /// <summary>
        /// Processes the object identifier response.
        /// </summary>
        /// <param name="varbind">The varbind.</param>
        /// <param name="handler">The handler.</param>
        /// <param name="e">The <see cref="SNMPMessageReceivedEventArgs" /> instance containing the event data.</param>
        /// <returns>True if message is processed, false otherwise</returns>
        protected bool ProcessObjectIdentifierResponse(Varbind varbind, EventHandler<GenericSNMPDataReceivedEventArgs<ObjectIdentifier>> handler, SNMPMessageReceivedEventArgs e)
        {
            ObjectIdentifier oidValue;
            bool bIsProcessed = false;
            if (varbind.Value is OIDField)
            {
                oidValue = ((OIDField)varbind.Value).OID;
                this.RaiseGenericSNMPDataReceivedEvent<ObjectIdentifier>(handler, oidValue, e);
                bIsProcessed = true;
            }

            return bIsProcessed;
        }

        /// <summary>
        /// Processes the time response.
        /// </summary>
        /// <param name="varbind">The varbind.</param>
        /// <param name="handler">The handler.</param>
        /// <param name="e">The <see cref="SNMPMessageReceivedEventArgs" /> instance containing the event data.</param>
        /// <returns>True if message is processed, false otherwise</returns>
        protected bool ProcessTimeResponse(Varbind varbind, EventHandler<GenericSNMPDataReceivedEventArgs<TimeSpan>> handler, SNMPMessageReceivedEventArgs e)
        {
            TimeSpan timeValue;
            bool bIsProcessed = false;
            if (varbind.Value is TimeField)
            {
                timeValue = ((TimeField)varbind.Value).Time;
                this.RaiseGenericSNMPDataReceivedEvent<TimeSpan>(handler, timeValue, e);
                bIsProcessed = true;
            }

            return bIsProcessed;
        }

        /// <summary>
        /// Processes the int response.
        /// </summary>
        /// <param name="varbind">The varbind.</param>
        /// <param name="handler">The handler.</param>
        /// <param name="e">The <see cref="SNMPMessageReceivedEventArgs" /> instance containing the event data.</param>
        /// <returns>True if message is processed, false otherwise</returns>
        protected bool ProcessIntResponse(Varbind varbind, EventHandler<GenericSNMPDataReceivedEventArgs<int>> handler, SNMPMessageReceivedEventArgs e)
        {
            int intValue;
            bool bIsProcessed = false;
            if (varbind.Value is IntegerField)
            {
                // The long value is cast to int unchecked, which matches the 32-bit range of the
                // SNMP Integer type.
                intValue = (int)((IntegerField)varbind.Value).Value;
                this.RaiseGenericSNMPDataReceivedEvent<int>(handler, intValue, e);
                bIsProcessed = true;
            }

            return bIsProcessed;
        }

        /// <summary>
        /// Processes the interface status response.
        /// </summary>
        /// <param name="varbind">The varbind.</param>
        /// <param name="handler">The handler.</param>
        /// <param name="e">The <see cref="SNMPMessageReceivedEventArgs" /> instance containing the event data.</param>
        /// <returns>True if message is processed, false otherwise</returns>
        protected bool ProcessIfStatus(Varbind varbind, EventHandler<InterfaceStatusEventArgs> handler, SNMPMessageReceivedEventArgs e)
        {
            InterfaceStatuses statusValue;
            int ifIndex;
            bool bIsProcessed = false;
            if (varbind.Value is IntegerField)
            {
                // The raw integer goes straight into the enum with no range check, so unknown
                // status codes pass through as numbers with no name.
                statusValue = (InterfaceStatuses)(int)((IntegerField)varbind.Value).Value;
                // Takes the interface index from the last sub-identifier of the reply OID; for
                // example 1.3.6.1.2.1.2.2.1.8.5 gives interface 5.
                ifIndex = (int)varbind.OIDField.OID[varbind.OIDField.OID.Count - 1];

                if (handler != null)
                {
                    handler(this, new InterfaceStatusEventArgs(ifIndex, statusValue, e.Message.PDU.RequestID, e.SenderIP, e.RemotePort, e.LocalPort, e.TimeReceived));
                }
                bIsProcessed = true;
            }

            return bIsProcessed;
        }


        /// <summary>
        /// Raises the generic SNMP data received event.
        /// </summary>
        /// <typeparam name="T">Data type of message</typeparam>
        /// <param name="handler">The handler.</param>
        /// <param name="Data">The data.</param>
        /// <param name="e">The <see cref="SNMPMessageReceivedEventArgs" /> instance containing the event data.</param>
        protected void RaiseGenericSNMPDataReceivedEvent<T>(EventHandler<GenericSNMPDataReceivedEventArgs<T>> handler, T Data, SNMPMessageReceivedEventArgs e)
        {
            // A null handler means nobody has subscribed; the caller still counts the varbind as
            // processed.
            if (handler != null)
            {
                handler(this, new GenericSNMPDataReceivedEventArgs<T>(Data, e.Message.PDU.RequestID, e.SenderIP, e.RemotePort, e.LocalPort, e.TimeReceived));
            }
        }
    }
}
