/*
 * Three xUnit tests check three things: an unrecognised command byte makes CommandProcessor throw
 * XPortException; a loopback UDP server survives a double Start, a throwing handler and a double
 * Stop, and still delivers later datagrams; and an XPort built only from its firmware reply
 * reports its remote address as empty text.
 */
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using CALBETOR.DeviceCommunicationLibrary.Devices;
using CALBETOR.DeviceCommunicationLibrary.XPort;
using CALBETOR.UtilitiesLibrary.Net;
using Xunit;

namespace CALBETOR.Tests
{
    /// <summary>
    /// XPort command bytes parsed as the simulated unit and XPortServer parse them, the UDP server
    /// they arrive through, and the XPort's property values.
    /// </summary>
    public class XPortCommandTests
    {
        [Fact]
        public void UnknownCommandByteIsRejected()
        {
            Assert.Throws<XPortException>(() => CommandProcessor.BuildCommandFromBytes(new byte[] { 0, 0, 0, 0x42 }, 0));
        }

        [Fact]
        public void UdpServerStartedTwiceGoesOnReceivingAfterAHandlerFails()
        {
            // The clients send to server.Port, so the test works with whatever port the server
            // ends up on.
            var server = new UDPServerForSpecificIP(UDPServerForSpecificIP.AnyPort, IPAddress.Loopback);
            var received = new BlockingCollection<byte>();
            // Datagram 1 makes the handler throw, so only datagram 2 can reach the collection.
            server.ReceivedDataEvent += (s, e) => { if (e.Data[0] == 1) throw new InvalidOperationException(); received.Add(e.Data[0]); };
            server.Start();
            // A second Start is expected not to throw.
            server.Start();
            try
            {
                using (var client = new UdpClient())
                {
                    client.Send(new byte[] { 1 }, 1, new IPEndPoint(IPAddress.Loopback, server.Port));
                    client.Send(new byte[] { 2 }, 1, new IPEndPoint(IPAddress.Loopback, server.Port));
                }
                byte data;
                // TryTake waits up to 20000 ms and returns false if datagram 2 never arrives.
                Assert.True(received.TryTake(out data, 20000));
                Assert.Equal(2, data);
                Assert.True(server.IsRunning);
            }
            finally
            {
                server.Stop();
                // Both Stop calls sit in finally, so the server stops even when an assertion
                // fails.
                server.Stop();
            }
        }

        [Fact]
        public void RemoteAddressNotYetReportedGivesEmptyText()
        {
            // An XPort known from its firmware reply only, before its configuration reply.
            var xport = new XPortDevice(new DeviceUID("xport", "127.0.0.1"), IPAddress.Loopback, new FirmwareVersionResponse());
            Assert.Equal("", xport.RemoteIPAddressInfo().ValueToString());
        }
    }
}
