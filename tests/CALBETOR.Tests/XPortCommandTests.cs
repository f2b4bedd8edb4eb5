using System.Net;
using System.Net.NetworkInformation;
using CALBETOR.DeviceCommunicationLibrary.XPort;
using Xunit;

namespace CALBETOR.Tests
{
    /// <summary>
    /// XPort replies turned into bytes and parsed back, as the simulated unit and XPortServer do.
    /// </summary>
    public class XPortCommandTests
    {
        [Fact]
        public void FirmwareVersionResponseRoundTripsItsMac()
        {
            var response = new FirmwareVersionResponse();
            typeof(FirmwareVersionResponse).GetProperty("MacAddress").SetValue(response, PhysicalAddress.Parse("00-20-4A-01-02-03"));

            var parsed = (FirmwareVersionResponse)CommandProcessor.BuildCommandFromBytes(response.GetBytes(), 0);

            Assert.Equal(PhysicalAddress.Parse("00-20-4A-01-02-03"), parsed.MacAddress);
        }

        [Fact]
        public void StandardConfigurationResponseRoundTripsAddressesAndPorts()
        {
            var response = new StandardConfigurationResponse()
            {
                XPortIP = IPAddress.Parse("127.0.0.1"),
                LocalTCPPort_CH1 = 10001,
                RemoteHostIP_CH1 = IPAddress.Parse("127.0.0.2"),
                RemoteTCPPort_CH1 = 20002,
                ConnectConfiguration_CH1 = 0xC0
            };

            var parsed = (StandardConfigurationResponse)CommandProcessor.BuildCommandFromBytes(response.GetBytes(), 0);

            Assert.Equal(IPAddress.Parse("127.0.0.1"), parsed.XPortIP);
            Assert.Equal(10001, parsed.LocalTCPPort_CH1);
            Assert.Equal(IPAddress.Parse("127.0.0.2"), parsed.RemoteHostIP_CH1);
            Assert.Equal(20002, parsed.RemoteTCPPort_CH1);
            Assert.Equal(0xC0, parsed.ConnectConfiguration_CH1);
        }

        [Fact]
        public void UnknownCommandByteIsRejected()
        {
            Assert.Throws<XPortException>(() => CommandProcessor.BuildCommandFromBytes(new byte[] { 0, 0, 0, 0x42 }, 0));
        }
    }
}
