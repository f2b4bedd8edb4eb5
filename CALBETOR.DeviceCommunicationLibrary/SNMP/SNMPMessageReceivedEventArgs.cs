using System;
using System.Net;
using CALBETOR.UtilitiesLibrary.Net;

namespace CALBETOR.DeviceCommunicationLibrary.SNMP
{
    /// <summary>
    /// EventArgs object for OnMessageReceievedEvent
    /// </summary>
    public class SNMPMessageReceivedEventArgs : NetworkEventArgs
    {
        /// <summary>
        /// Gets the message.
        /// </summary>
        /// <value>The message.</value>
        public Message Message
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets a value indicating whether the message arrived on the SNMP trap UDP port.
        /// </summary>
        /// <value><c>true</c> if arrived on trap port; otherwise, <c>false</c>.</value>
        public bool ArrivedOnTrapPort
        {
            get;
            private set;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SNMPMessageReceivedEventArgs"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="senderIP">The sender IP.</param>
        /// <param name="remotePort">The remote port.</param>
        /// <param name="localPort">The local port.</param>
        /// <param name="timeReceived">The time received.</param>
        /// <param name="bArrivedOnTrapPort">if set to <c>true</c> [b arrived on trap port].</param>
        public SNMPMessageReceivedEventArgs(Message message, IPAddress senderIP, int remotePort, int localPort, DateTime timeReceived, bool bArrivedOnTrapPort) 
            : base(senderIP, remotePort, localPort, timeReceived)
        {
            // Sender, ports and time are held by the base class. Only the message and the
            // trap-port flag are added here.
            Message = message;
            // This is true only when the trap receiver was running and the packet came in on its
            // port.
            ArrivedOnTrapPort = bArrivedOnTrapPort;
        }
    }
}
