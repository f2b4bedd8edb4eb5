using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using Advantech.Adam;
using CALBETOR.DeviceCommunicationLibrary;
using CALBETOR.DeviceCommunicationLibrary.Adam;
using CALBETOR.DeviceSDK;
using CALBETOR.DeviceSDK.Adam6060;
using CALBETOR.DeviceSDK.Connect;
using CALBETOR.DeviceSDK.Input;
using CALBETOR.DeviceSDK.Output;
using CALBETOR.DeviceSDK.Services;
using Xunit;

namespace CALBETOR.Tests
{
    /// <summary>
    /// ADAM-6060 jobs through DeviceFinder and the SDK device, with a module simulated at 127.0.0.1.
    /// </summary>
    public class AdamTests : IDisposable
    {
        private readonly AdamModule m_Module = AdamModule.Add("127.0.0.1");
        private readonly Adam6060DeviceFactory m_Factory = new Adam6060DeviceFactory();
        private readonly DeviceFinder m_Finder = new DeviceFinder();

        public AdamTests() { m_Finder.RegisterFactory(m_Factory); }

        public void Dispose()
        {
            m_Module.Remove();
            // The factory starts its supervisor (UDP 1025) and has no Stop of its own.
            ((AdamSupervisor)typeof(Adam6060DeviceFactory).GetField("m_Supervisor", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(m_Factory)).Stop();
        }

        private INetConnectDevice ScanAndConnect()
        {
            var device = (INetConnectDevice)m_Finder.ScanForDevices("adam6060devicefactory").Single();
            device.NetConnect();
            return device;
        }

        [Fact]
        public void DeviceFinderScansRegisteredFactoryOnly()
        {
            Assert.Equal(IPAddress.Loopback, ((INetConnectDevice)m_Finder.ScanForDevices("adam6060devicefactory").Single()).IPAddress);
            Assert.Throws<KeyNotFoundException>(() => m_Finder.GetFactory("moxa"));
        }

        [Fact]
        public void ReadsInputsAndDrivesRelays()
        {
            m_Module.Inputs[3] = true;
            var device = ScanAndConnect();
            var inputs = (IDigitalInputDevice)device;
            var relays = (IRelayOutputDevice)device;

            Assert.True(inputs.ReadDigitalInput(2));
            Assert.False(inputs.ReadDigitalInput(1));
            relays.CloseRelay(4);
            Assert.True(m_Module.Coils[0x15]);
            Assert.Equal(RelayStatus.Close, relays.CheckRelay(4));
            relays.OpenRelay(4);
            Assert.Equal(RelayStatus.Open, relays.CheckRelay(4));
            relays.ToggleRelay(4);
            Assert.Equal(RelayStatus.Close, relays.CheckRelay(4));
            relays.ToggleRelay(4);
            Assert.Equal(RelayStatus.Open, relays.CheckRelay(4));
        }

        [Fact]
        public void P2PDatagramRaisesInputChange()
        {
            var device = (IDigitalInputDevice)ScanAndConnect();
            DigitalChangedEventArgs change = null;
            var changed = new ManualResetEventSlim();
            device.DigitalInputChangedEvent += (s, e) => { change = e; changed.Set(); };
            var data = new byte[29];
            Encoding.ASCII.GetBytes("#01RdFFFF").CopyTo(data, 0);
            data[12] = 0x3F; // channels 0-5 valid
            data[21] = 0x04; // channel 2 on

            using (var client = new UdpClient())
                client.Send(data, data.Length, "127.0.0.1", 1025);

            Assert.True(changed.Wait(20000));
            Assert.Equal(2, change.InputIndex);
            Assert.True(change.NewValue);
        }

        [Fact]
        public void OtherModelIsRefused()
        {
            m_Module.ModuleName = "6066";
            Assert.Throws<DeviceNotSupportedException>(() => ScanAndConnect());
        }
    }
}
