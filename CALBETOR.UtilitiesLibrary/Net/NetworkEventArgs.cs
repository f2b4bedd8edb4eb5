using System;
using System.Net;

namespace CALBETOR.UtilitiesLibrary.Net
{
    /// <summary>
    /// Where a network message came from, the local port it arrived on and when.
    /// </summary>
    public class NetworkEventArgs : EventArgs
    {
        #region properties

        public IPAddress SenderIP { get; private set; }
        public int RemotePort { get; private set; }
        public int LocalPort { get; private set; }
        public DateTime TimeReceived { get; private set; }

        #endregion

        #region construction

        public NetworkEventArgs(IPAddress senderIP, int remotePort, int localPort, DateTime timeReceived)
        {
            SenderIP = senderIP;
            RemotePort = remotePort;
            LocalPort = localPort;
            TimeReceived = timeReceived;
        }

        #endregion
    }

    /// <summary>
    /// A network message together with the bytes that were received.
    /// </summary>
    public class NetworkDataReceivedEventArgs : NetworkEventArgs
    {
        public byte[] Data { get; private set; }

        public NetworkDataReceivedEventArgs(byte[] data, IPAddress senderIP, int remotePort, int localPort, DateTime time)
            : base(senderIP, remotePort, localPort, time)
        {
            Data = data;
        }
    }
}
