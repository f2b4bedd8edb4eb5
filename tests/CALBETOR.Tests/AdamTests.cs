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
        /// <summary>
        /// Added before the factory exists, so the scan of every test finds it; Dispose removes it
        /// again so the next test's scan still finds exactly one.
        /// </summary>
        private readonly AdamModule m_Module = AdamModule.Add("127.0.0.1");
        private readonly Adam6060DeviceFactory m_Factory = new Adam6060DeviceFactory();
        private readonly DeviceFinder m_Finder = new DeviceFinder();

        public AdamTests() { m_Finder.RegisterFactory(m_Factory); }

        /// <summary>The factory's supervisor, which it starts (UDP 1025) and has no Stop for.</summary>
        private AdamSupervisor Supervisor
        {
            get { return (AdamSupervisor)typeof(Adam6060DeviceFactory).GetField("m_Supervisor", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(m_Factory); }
        }

        public void Dispose()
        {
            m_Module.Remove();
            // Releases UDP 1025, which the next test's new factory must bind again.
            Supervisor.Stop();
        }

        private INetConnectDevice ScanAndConnect()
        {
            // The factory is named in lower case; Single fails the test unless exactly one module
            // answers.
            var device = (INetConnectDevice)m_Finder.ScanForDevices("adam6060devicefactory").Single();
            device.NetConnect();
            return device;
        }

        [Fact]
        public void DeviceFinderScansRegisteredFactoryOnly()
        {
            Assert.Equal(IPAddress.Loopback, ((INetConnectDevice)m_Finder.ScanForDevices("adam6060devicefactory").Single()).IPAddress);
            // A name that was never registered is not looked up elsewhere; the finder throws.
            Assert.Throws<KeyNotFoundException>(() => m_Finder.GetFactory("moxa"));
        }

        [Fact]
        public void ReadsInputsAndDrivesRelays()
        {
            // Inputs is indexed by Modbus address, so address 3 is input channel 2, which the next
            // assertions read.
            m_Module.Inputs[3] = true;
            var device = ScanAndConnect();
            var inputs = (IDigitalInputDevice)device;
            var relays = (IRelayOutputDevice)device;

            Assert.True(inputs.ReadDigitalInput(2));
            Assert.False(inputs.ReadDigitalInput(1));
            relays.CloseRelay(4);
            // Relay channel i is coil 0x11 + i, so relay 4 is coil 0x15.
            Assert.True(m_Module.Coils[0x15]);
            Assert.Equal(RelayStatus.Close, relays.CheckRelay(4));
            relays.OpenRelay(4);
            Assert.Equal(RelayStatus.Open, relays.CheckRelay(4));
            relays.ToggleRelay(4);
            Assert.Equal(RelayStatus.Close, relays.CheckRelay(4));
            relays.ToggleRelay(4);
            Assert.Equal(RelayStatus.Open, relays.CheckRelay(4));
        }

        /// <summary>
        /// Sends a P2P datagram with channels 0-5 valid and the given ones on, and gives the change
        /// it raises.
        /// </summary>
        private static DigitalChangedEventArgs P2PChange(IDigitalInputDevice device, int port, byte on)
        {
            DigitalChangedEventArgs change = null;
            var changed = new ManualResetEventSlim();
            EventHandler<DigitalChangedEventArgs> handler = (s, e) => { change = e; changed.Set(); };
            device.DigitalInputChangedEvent += handler;
            var data = new byte[29];
            Encoding.ASCII.GetBytes("#01RdFFFF").CopyTo(data, 0);
            // Each mask is four bytes, channel 0 in the lowest bit of the last one.
            data[12] = 0x3F; // channels 0-5 valid
            // Bit n of on is channel n: 0x04 is channel 2, 0x02 channel 1.
            data[24] = on;

            using (var client = new UdpClient())
                client.Send(data, data.Length, "127.0.0.1", port);

            // The datagram goes to the supervisor's UDP listener, so the change arrives on another
            // thread.
            Assert.True(changed.Wait(20000));
            device.DigitalInputChangedEvent -= handler;
            return change;
        }

        [Fact]
        public void P2PDatagramRaisesInputChange()
        {
            var change = P2PChange((IDigitalInputDevice)ScanAndConnect(), 1025, 0x04);

            Assert.Equal(2, change.InputIndex);
            Assert.True(change.NewValue);
        }

        [Fact]
        public void P2PPortInUseKeepsTheCurrentOneAndAStoppedSupervisorTakesTheNewOneAtStart()
        {
            var device = (IDigitalInputDevice)ScanAndConnect();
            using (var holder = new UdpClient(new IPEndPoint(IPAddress.Any, 0)))
            {
                // The held port cannot be bound, so the change is refused and P2P datagrams still
                // arrive on 1025.
                Assert.False(Supervisor.SetP2PPort(((IPEndPoint)holder.Client.LocalEndPoint).Port));
                Assert.Equal(1, P2PChange(device, 1025, 0x02).InputIndex);
            }

            int port;
            using (var probe = new UdpClient(new IPEndPoint(IPAddress.Any, 0)))
                port = ((IPEndPoint)probe.Client.LocalEndPoint).Port;
            // Stopped first, so SetP2PPort only records the port and Start binds it.
            Supervisor.Stop();
            Assert.True(Supervisor.SetP2PPort(port));
            Supervisor.Start();
            Assert.Equal(port, Supervisor.P2PPort);
            // 0x0A keeps channel 1 on from the earlier 0x02 and adds channel 3, so the change
            // reported is channel 3.
            Assert.Equal(3, P2PChange(device, port, 0x0A).InputIndex);
        }

        [Fact]
        public void OtherModelIsRefused()
        {
            // The factory reads the module name on connect and refuses any model but 6060.
            m_Module.ModuleName = "6066";
            Assert.Throws<DeviceNotSupportedException>(() => ScanAndConnect());
        }
    }
}
