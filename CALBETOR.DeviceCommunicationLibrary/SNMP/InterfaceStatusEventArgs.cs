using System;
using System.Net;

namespace CALBETOR.DeviceCommunicationLibrary.SNMP
{
    /// <summary>
    /// Extends NetworkEventArgs adding ifIndex information for the returned value
    /// </summary>
    public class InterfaceStatusEventArgs : CALBETOR.UtilitiesLibrary.Net.NetworkEventArgs
    {
        /// <summary>
        /// Gets the index of the interface.
        /// </summary>
        /// <value>The index of the interface.</value>
        public int InterfaceIndex { get; private set; }

        /// <summary>
        /// Gets the interface status.
        /// </summary>
        /// <value>If the interface is up, down, or in an unknown state</value>
        public InterfaceStatuses Status { get; private set; }
        /// <summary>
        /// Holds the PDU request ID of the response, so a caller can match this reply to the ID
        /// that the matching Request method returned.
        /// </summary>
        public int RequestID { get; private set; }
        /// <summary>Initializes a new instance of the <see cref="InterfaceStatusEventArgs" /> class.</summary>
        /// <param name="interfaceIndex">Index of the interface.</param>
        /// <param name="status">The status.</param>
        /// <param name="senderIP">Sender IP address, may be null if unknown</param>
        /// <param name="timeReceived">The time received.</param>
        public InterfaceStatusEventArgs(int interfaceIndex, InterfaceStatuses status, int iMessageID, IPAddress senderIP, int remotePort, int localPort, DateTime timeReceived)
            : base(senderIP, remotePort, localPort, timeReceived)
        {
            this.InterfaceIndex = interfaceIndex;
            this.Status = status;
            RequestID = iMessageID;
        }
    }
}
