using System;

namespace CALBETOR.DeviceCommunicationLibrary.SNMP
{
    /// <summary>
    /// Provides an abstract base class for SNMP Processors (SNMP Managers and SNMP Agents)
    /// </summary>
    public abstract class SNMPMessageProcessor
    {
        /// <summary>
        /// Occurs when [message processed event].
        /// </summary>
        public event EventHandler<SNMPMessageReceivedEventArgs> MessageProcessedEvent;

        private SNMPServer m_SNMPServer;

        /// <summary>
        /// Gets or sets the SNMP server.
        /// </summary>
        /// <value>The SNMP server.</value>
        public SNMPServer SNMPServer
        {
            get
            {
                return m_SNMPServer;
            }
            set
            {
                // The handler is detached from the old server before the new one is attached, so
                // replacing the server does not leave a handler that fires twice.
                if (m_SNMPServer != null)
                {
                    //Unregister the event
                    m_SNMPServer.MessageReceivedEvent -= OnMessageReceivedEvent;
                }
                m_SNMPServer = value;
                if (m_SNMPServer != null)
                {
                    m_SNMPServer.MessageReceivedEvent += OnMessageReceivedEvent;
                }
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SNMPMessageProcessor"/> class.
        /// </summary>
        public SNMPMessageProcessor()
        {
        }

        /// <summary>
        /// Called when [message received event].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="CALBETOR.DeviceCommunicationLibrary.SNMP.SNMPMessageReceivedEventArgs"/> instance containing the event data.</param>
        protected abstract void OnMessageReceivedEvent(object sender, SNMPMessageReceivedEventArgs e);
        /// <summary>
        /// Raises the message processed event.)
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="CALBETOR.DeviceCommunicationLibrary.SNMP.SNMPMessageReceivedEventArgs"/> instance containing the event data.</param>
        protected void RaiseMessageProcessedEvent(object sender, SNMPMessageReceivedEventArgs e)
        {
            // The delegate is copied to a local first, so a subscriber removed on another thread
            // cannot make the call use null.
            EventHandler<SNMPMessageReceivedEventArgs> handler = MessageProcessedEvent;
            if (handler != null)
            {
                handler(sender, e);
            }
        }
    }
}
