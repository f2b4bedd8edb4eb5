using System.Collections.Generic;
namespace CALBETOR.DeviceCommunicationLibrary.SNMP
{
    /// <summary>
    /// Represents an SNMP Manager
    /// </summary>
    public abstract class SNMPManager : SNMPMessageProcessor
    {
        /// <summary>
        /// Gets the security tokens.
        /// </summary>
        /// <value>The security tokens.</value>
        public List<SNMPSecurityToken> TrapSecurityTokens { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="SNMPManager"/> class.
        /// </summary>
        public SNMPManager()
            : base()
        {
            // The list starts empty. Callers add the tokens they accept for traps.
            TrapSecurityTokens = new List<SNMPSecurityToken>();
        }
    }
}
