using System;
using System.Net;

namespace CALBETOR.DeviceCommunicationLibrary.SNMP
{
    /// <summary>
    /// Extends NetworkEventArgs adding ifIndex information that represents the net link that 
    /// has entered the up/down state
    /// </summary>
    public class LinkStateChangedEventArgs : CALBETOR.UtilitiesLibrary.Net.NetworkEventArgs
    {
        /// <summary>
        /// Comes from the sysUpTime varbind of the trap; when the trap has none, this stays a zero
        /// TimeSpan.
        /// </summary>
        public TimeSpan DeviceUpTime { get; private set; }

        /// <summary>
        /// Gets the link index (what IP interface physically changed state)
        /// </summary>
        /// <value>The index of the <c>Interface</c>.</value>
        public int InterfaceIndex { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this instance is link up.  If true, the link (interface) is up.  If false, the link (interface) is down
        /// </summary>
        /// <value><c>true</c> if this instance is link up; otherwise, <c>false</c>.</value>
        public bool IsLinkUp { get; private set; }
        /// <summary>
        /// For a trap this is the trap PDU's own request ID, which was not issued by this manager
        /// and so matches none of its requests.
        /// </summary>
        public int RequestID { get; private set; }
        /// <summary>Initializes a new instance of the <see cref="LinkStateChangedEventArgs" /> class.</summary>
        /// <param name="deviceUpTime">The up time.</param>
        /// <param name="iInterfaceIndex">Index of the interface.</param>
        /// <param name="bIsLinkUp">if set to <c>true</c> [is link up].</param>
        /// <param name="senderIP">Sender IP address, may be null if unknown</param>
        /// <param name="timeReceived">The time received.</param>
        public LinkStateChangedEventArgs(TimeSpan deviceUpTime, int iInterfaceIndex, bool bIsLinkUp, int iMessageID,IPAddress senderIP, int remotePort, int localPort, DateTime timeReceived)
            : base(senderIP, remotePort, localPort, timeReceived)
        {
            this.DeviceUpTime = deviceUpTime;
            this.InterfaceIndex = iInterfaceIndex;
            this.IsLinkUp = bIsLinkUp;
            RequestID = iMessageID;
        }
    }
}
