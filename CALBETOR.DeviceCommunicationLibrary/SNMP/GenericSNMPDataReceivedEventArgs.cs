using System;
using System.Net;

namespace CALBETOR.DeviceCommunicationLibrary.SNMP
{
    /// <summary>
    /// This class describes generic SNMP data received event.  Many of the SNMP get (requests) that a user might implement 
    /// will return a value
    /// with a specific type and can be handled quite generically (such a request for System Descr or System Name).
    /// Appropriate handlers can specify the handler using the EventHandler&lt;GenericSNMPDataReceivedEventArgs&lt;type&gt;&gt; delegate
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class GenericSNMPDataReceivedEventArgs<T> : CALBETOR.UtilitiesLibrary.Net.NetworkEventArgs
    {
        /// <summary>
        /// Gets the data.
        /// </summary>
        /// <value>The data.</value>
        public T Data { get; private set; }
        /// <summary>
        /// Lets a handler pair this value with the request ID returned by the Request method, since
        /// one event serves replies from every device.
        /// </summary>
        public int RequestID { get; private set; }
        /// <summary>Initializes a new instance of the <see cref="GenericSNMPDataReceivedEventArgs{T}" /> class.</summary>
        /// <param name="data">The data.</param>
        public GenericSNMPDataReceivedEventArgs(T data, int iMessageID, IPAddress senderIP, int remotePort, int localPort, DateTime timeReceived)
            : base(senderIP, remotePort, localPort, timeReceived)
        {
            this.Data = data;
            RequestID = iMessageID;
        }
    }
}
