using System;
namespace CALBETOR.DeviceCommunicationLibrary.SNMP
{
    /// <summary>
    /// Represents an SNMP related exception
    /// </summary>
    [Serializable]
    public class SNMPException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SNMPException"/> class.
        /// </summary>
        public SNMPException()
            : base("SNMP Exception")
        {
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="SNMPException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        public SNMPException(string message)
            : base(message)
        {
        }
    }
}
