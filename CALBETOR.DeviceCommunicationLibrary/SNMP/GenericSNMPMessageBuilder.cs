using System;

namespace CALBETOR.DeviceCommunicationLibrary.SNMP
{
    /// <summary>
    /// Builds generic SNMP requests based on the GenericMIB
    /// </summary>
    public class GenericSNMPMessageBuilder
    {
        /// <summary>
        /// MIB that will be used to create subsequent messages (system and interface groups).
        /// </summary>
        private GenericMIB m_mib;

        /// <summary>
        /// Gets or sets the default security token that will be attached to all messages sent out.  
        ///  Note that the security token may be overridden on a per-message basis (and
        /// newly created via subsequent request messages)
        /// </summary>
        /// <value>
        /// Security token that will be attached to all messages sent out
        /// </value>
        public SNMPSecurityToken DefaultSecurityToken { get; set; }

        /// <summary>
        /// Gets/Sets the SNMP version we will use to formulate the messages.
        /// </summary>
        /// <value>The SNMP version.</value>
        /// <exception cref="SNMPException">SNMP Message Version not supported</exception>
        public SNMPVersions SNMPVersion
        {
            get { return m_SNMPVersion; } 
            set 
            {
                // The setter validates its value, so a subclass that overrides
                // IsSNMPVersionSupported can widen the versions this builder accepts.
                if (!IsSNMPVersionSupported(value))
                {
                    throw new SNMPException("SNMP Message Version not supported");
                }
                m_SNMPVersion = value;
            }
        }

        /// <summary>
        /// SNMP Version we will use as part of our message header
        /// </summary>
        private SNMPVersions m_SNMPVersion;

        /// <summary>
        /// Determines whether the SNMP version is supported by our builder
        /// </summary>
        /// <param name="version">The version to check</param>
        /// <returns>True if we can use this SNMP version with this builder, false otherwise</returns>
        public virtual bool IsSNMPVersionSupported(SNMPVersions version)
        {
            return (version == SNMPVersions.SNMPv2c);   
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GenericSNMPMessageBuilder" /> class.
        /// </summary>
        /// <param name="mib">The mib.</param>
        /// <exception cref="System.ArgumentNullException">mib</exception>
        public GenericSNMPMessageBuilder(GenericMIB mib)
        {
            if (mib == null)
            {
                throw new ArgumentNullException("mib");
            }

            m_mib = mib;
            // This is assigned through the property, so the version check runs here too, and a
            // subclass override is used during construction.
            this.SNMPVersion = SNMPVersions.SNMPv2c;
            // This default token is used by every build method that receives a null securityToken.
            this.DefaultSecurityToken = new SNMPSecurityToken(); // initialize with defaults
        }

        /// <summary>
        /// Creates a get request for the system description (sysDescription)
        /// </summary>
        /// <param name="securityToken">The security token.</param>
        /// <returns></returns>
        public Message GetSysDescrMessage(SNMPSecurityToken securityToken = null)
        {
            Message message = new Message();
            // A token passed in replaces the whole default token for this message; its fields are
            // not merged with the default's.
            SNMPSecurityToken activeSecurityToken = securityToken != null ? securityToken : this.DefaultSecurityToken;

            message.CommunityString = activeSecurityToken.ReadCommunityString;
            message.PDU.PDUType = PDUTypes.GetRequestPDU;
            // The ID comes from a static generator on SNMPServer so it is unique across all
            // builders, which lets replies be routed back to the caller.
            message.PDU.RequestID = CALBETOR.DeviceCommunicationLibrary.SNMP.SNMPServer.GetUniqueRequestID();            
            // ".0" addresses the scalar instance, and the value is a NULL placeholder, since a get
            // request sends no value of its own.
            message.PDU.Items.Add(new Varbind(new OIDField(m_mib.GetOID("sysDescr.0")), new NullField()));
            return message;
        }

        /// <summary>
        /// Creates a get request for the system object ID (sysObjectID)
        /// </summary>
        /// <param name="securityToken">The security token.</param>
        /// <returns></returns>
        public Message GetSysObjectIDMessage(SNMPSecurityToken securityToken = null)
        {
            Message message = new Message();
            SNMPSecurityToken activeSecurityToken = securityToken != null ? securityToken : this.DefaultSecurityToken;
            
            message.CommunityString = activeSecurityToken.ReadCommunityString;
            message.PDU.PDUType = PDUTypes.GetRequestPDU;
            message.PDU.RequestID = CALBETOR.DeviceCommunicationLibrary.SNMP.SNMPServer.GetUniqueRequestID();         
            message.PDU.Items.Add(new Varbind(new OIDField(m_mib.GetOID("sysObjectID.0")), new NullField()));
            return message;
        }

        /// <summary>
        /// Creates a get request for the system up time (sysUpTime)
        /// </summary>
        /// <param name="securityToken">The security token.</param>
        /// <returns></returns>
        public Message GetSysUpTimeMessage(SNMPSecurityToken securityToken = null)
        {
            Message message = new Message();
            SNMPSecurityToken activeSecurityToken = securityToken != null ? securityToken : this.DefaultSecurityToken;

            message.CommunityString = activeSecurityToken.ReadCommunityString;
            message.PDU.PDUType = PDUTypes.GetRequestPDU;
            message.PDU.RequestID = CALBETOR.DeviceCommunicationLibrary.SNMP.SNMPServer.GetUniqueRequestID();            
            message.PDU.Items.Add(new Varbind(new OIDField(m_mib.GetOID("sysUpTime.0")), new NullField()));
            return message;
        }

        /// <summary>
        /// Creates a get request for the system contact (sysContact)
        /// </summary>
        /// <param name="securityToken">The security token.</param>
        /// <returns></returns>
        public Message GetSysContactMessage(SNMPSecurityToken securityToken = null)
        {
            Message message = new Message();
            SNMPSecurityToken activeSecurityToken = securityToken != null ? securityToken : this.DefaultSecurityToken;

            message.CommunityString = activeSecurityToken.ReadCommunityString;
            message.PDU.PDUType = PDUTypes.GetRequestPDU;
            message.PDU.RequestID = CALBETOR.DeviceCommunicationLibrary.SNMP.SNMPServer.GetUniqueRequestID();            
            message.PDU.Items.Add(new Varbind(new OIDField(m_mib.GetOID("sysContact.0")), new NullField()));
            return message;
        }

        /// <summary>
        /// Creates a set request for the system contact (sysContact)
        /// </summary>
        /// <param name="contactInfo">The contact information.</param>
        /// <param name="securityToken">The security token.</param>
        /// <returns></returns>
        public Message SetSysContactMessage(String contactInfo, SNMPSecurityToken securityToken = null)
        {
            Message message = new Message();
            SNMPSecurityToken activeSecurityToken = securityToken != null ? securityToken : this.DefaultSecurityToken;

            message.CommunityString = activeSecurityToken.WriteCommunityString;
            message.PDU.PDUType = PDUTypes.SetRequestPDU;
            message.PDU.RequestID = CALBETOR.DeviceCommunicationLibrary.SNMP.SNMPServer.GetUniqueRequestID();                     
            // The new text travels as the varbind value in a set request, and the reply echoes it,
            // so SysContactReceivedEvent also fires for a successful set.
            message.PDU.Items.Add(new Varbind(new OIDField(m_mib.GetOID("sysContact.0")), new StringField(contactInfo)));
            return message;
        }

        /// <summary>
        /// Creates a get request for the system name (sysName)
        /// </summary>
        /// <param name="securityToken">The security token.</param>
        /// <returns></returns>
        public Message GetSysNameMessage(SNMPSecurityToken securityToken = null)
        {
            Message message = new Message();
            SNMPSecurityToken activeSecurityToken = securityToken != null ? securityToken : this.DefaultSecurityToken;

            message.CommunityString = activeSecurityToken.ReadCommunityString;
            message.PDU.PDUType = PDUTypes.GetRequestPDU;
            message.PDU.RequestID = CALBETOR.DeviceCommunicationLibrary.SNMP.SNMPServer.GetUniqueRequestID();           
            message.PDU.Items.Add(new Varbind(new OIDField(m_mib.GetOID("sysName.0")), new NullField()));
            return message;
        }

        /// <summary>
        /// Creates a set request for the system name (sysName)
        /// </summary>
        /// <param name="systemName">Name of the system.</param>
        /// <param name="securityToken">The security token.</param>
        /// <returns></returns>
        public Message SetSysNameMessage(String systemName, SNMPSecurityToken securityToken = null)
        {
            Message message = new Message();
            SNMPSecurityToken activeSecurityToken = securityToken != null ? securityToken : this.DefaultSecurityToken;

            message.CommunityString = activeSecurityToken.WriteCommunityString;
            message.PDU.PDUType = PDUTypes.SetRequestPDU;
            message.PDU.RequestID = CALBETOR.DeviceCommunicationLibrary.SNMP.SNMPServer.GetUniqueRequestID();                      
            message.PDU.Items.Add(new Varbind(new OIDField(m_mib.GetOID("sysName.0")), new StringField(systemName)));

            return message;
        }

        /// <summary>
        /// Creates a get request for the system location (sysLocation)
        /// </summary>
        /// <param name="securityToken">The security token.</param>
        /// <returns></returns>
        public Message GetSysLocationMessage(SNMPSecurityToken securityToken = null)
        {
            Message message = new Message();
            SNMPSecurityToken activeSecurityToken = securityToken != null ? securityToken : this.DefaultSecurityToken;

            message.CommunityString = activeSecurityToken.ReadCommunityString;
            message.PDU.PDUType = PDUTypes.GetRequestPDU;
            message.PDU.RequestID = CALBETOR.DeviceCommunicationLibrary.SNMP.SNMPServer.GetUniqueRequestID();            
            message.PDU.Items.Add(new Varbind(new OIDField(m_mib.GetOID("sysLocation.0")), new NullField()));

            return message;
        }

        /// <summary>
        /// Creates a set request for the system location (sysLocation)
        /// </summary>
        /// <param name="location">The system location (textual representation).</param>
        /// <param name="securityToken">The security token.</param>
        /// <returns></returns>
        public Message SetSysLocationMessage(String location, SNMPSecurityToken securityToken = null)
        {
            Message message = new Message();
            SNMPSecurityToken activeSecurityToken = securityToken != null ? securityToken : this.DefaultSecurityToken;

            message.CommunityString = activeSecurityToken.WriteCommunityString;
            message.PDU.PDUType = PDUTypes.SetRequestPDU;
            message.PDU.RequestID = CALBETOR.DeviceCommunicationLibrary.SNMP.SNMPServer.GetUniqueRequestID();            
            message.PDU.Items.Add(new Varbind(new OIDField(m_mib.GetOID("sysLocation.0")), new StringField(location)));

            return message;
        }

        /// <summary>
        /// Create a get request for the number of ports supported by SNMP server
        /// </summary>
        /// <param name="securityToken">The security token.</param>
        /// <returns></returns>
        public Message GetIfNumberMessage(SNMPSecurityToken securityToken = null)
        {
            Message message = new Message();
            SNMPSecurityToken activeSecurityToken = securityToken != null ? securityToken : this.DefaultSecurityToken;

            message.CommunityString = activeSecurityToken.ReadCommunityString;
            message.PDU.PDUType = PDUTypes.GetRequestPDU;
            message.PDU.RequestID = CALBETOR.DeviceCommunicationLibrary.SNMP.SNMPServer.GetUniqueRequestID();         
            message.PDU.Items.Add(new Varbind(new OIDField(m_mib.GetOID("ifNumber.0")), new NullField()));

            return message;
        }

        /// <summary>
        /// Create a get response for the interface operational status (ifOperStatus)
        /// </summary>
        /// <param name="ifIndex">The index of the interface whose statis we want.</param>
        /// <param name="securityToken">The security token.</param>
        /// <returns></returns>
        public Message GetIfOperStatus(int ifIndex, SNMPSecurityToken securityToken = null)
        {
            Message message = new Message();
            // A sub-identifier of the interface index is added to the column OID, so an index of 2
            // gives 1.3.6.1.2.1.2.2.1.8.2. A negative index wraps when cast to uint.
            ObjectIdentifier operStatusOID = m_mib.GetOID("ifOperStatus").Add((uint)ifIndex);
            SNMPSecurityToken activeSecurityToken = securityToken != null ? securityToken : this.DefaultSecurityToken;
            
            message.CommunityString = activeSecurityToken.ReadCommunityString;
            message.PDU.PDUType = PDUTypes.GetRequestPDU;
            message.PDU.RequestID = CALBETOR.DeviceCommunicationLibrary.SNMP.SNMPServer.GetUniqueRequestID();
            message.PDU.Items.Add(new Varbind(new OIDField(operStatusOID), new NullField()));            
            
            return message;
        }
    }
}
