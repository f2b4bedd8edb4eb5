namespace CALBETOR.DeviceCommunicationLibrary.SNMP
{
    /// <summary>
    /// Represents SNMP security contraints
    /// </summary>
    public class SNMPSecurityToken
    {
        private string m_ReadCommunityString;
        private string m_WriteCommunityString;
        private string m_TrapString;
        private SNMPVersions m_SNMPVersion;

        /// <summary>
        /// Gets or sets the read community string.
        /// </summary>
        /// <value>The read community string.</value>
        public string ReadCommunityString
        {
            get { return m_ReadCommunityString; }
            // These setters are private, so the values can only be set through the constructors.
            private set { m_ReadCommunityString = value; }
        }

        /// <summary>
        /// Gets the write community string.
        /// </summary>
        /// <value>The write community string.</value>
        public string WriteCommunityString
        {
            get { return m_WriteCommunityString; }
            private set { m_WriteCommunityString = value; }
        }

        /// <summary>
        /// Gets the trap string.
        /// </summary>
        /// <value>The trap string.</value>
        public string TrapString
        {
            get { return m_TrapString; }
            private set { m_TrapString = value; }
        }
        /// <summary>
        /// Gets the SNMP version.
        /// </summary>
        /// <value>The SNMP version.</value>
        public SNMPVersions SNMPVersion
        {
            get { return m_SNMPVersion; }
            private set { m_SNMPVersion = value; }
        }
        /// <summary>
        /// Default Constructor for the SNMPSecurityToken, fill it with the default "public"/"private" community strings and with version 2c
        /// </summary>
        public SNMPSecurityToken()
        {
            // These are the usual default community strings for reading, writing and traps.
            ReadCommunityString = "public";
            WriteCommunityString = "private";
            TrapString = "public";

            // Both constructors leave the version at 2c, and the setter is private, so it cannot
            // be changed afterwards.
            m_SNMPVersion = SNMPVersions.SNMPv2c;
        }

        /// <summary>
        /// Constructor for the SNMPSecurityToken
        /// </summary>
        /// <param name="readCommunity">The read community.</param>
        /// <param name="writeCommunity">The write community.</param>
        /// <param name="trapString">The trap string.</param>
        public SNMPSecurityToken(string readCommunity, string writeCommunity, string trapString)
        {
            ReadCommunityString = readCommunity;
            WriteCommunityString = writeCommunity;
            TrapString = trapString;

            m_SNMPVersion = SNMPVersions.SNMPv2c;
        }
    }
}
