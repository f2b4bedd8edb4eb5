using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Threading;
using CALBETOR.DeviceSDK;
using CALBETOR.DeviceSDK.FiberDefenderDevice;
using CALBETOR.DeviceSDK.Input;
using CALBETOR.Simulators;
using CALBETOR.Simulators.Shared;
using Xunit;

namespace CALBETOR.Tests
{
    /// <summary>
    /// Every test that runs a simulated unit or the simulator server on 127.0.0.1 belongs here: one
    /// address holds the fixed XPort UDP port for one unit at a time, and one server holds its port.
    /// </summary>
    [CollectionDefinition(Name)]
    public class LoopbackUnitCollection { public const string Name = "Simulated unit on 127.0.0.1"; }

    /// <summary>
    /// A started simulated unit and the SDK device connected to it as a user connects.
    /// </summary>
    public class UnitFixture : IDisposable
    {
        public static readonly IPAddress Loopback = IPAddress.Parse("127.0.0.1");
        public APUSimulator Unit { get; private set; }
        public IFiberDefenderAPUDevice Device { get; private set; }

        public UnitFixture(Simulator simulator)
        {
            simulator.IPAddress = "127.0.0.1";
            Unit = new APUSimulator(simulator);
            Unit.Start();
            try
            {
                Device = (IFiberDefenderAPUDevice)new FiberDefenderAPUDeviceFactory().DeviceWithPortAt(Loopback, simulator.Port);
                Device.NetConnect();
            }
            catch (Exception)
            {
                Dispose();
                throw;
            }
        }

        public IChannelDevice Child(string name) { return (IChannelDevice)Device.ChildDevices.First(c => c.Name == name); }

        public void Dispose()
        {
            if (Device != null)
                Device.NetDisconnect();
            Unit.Stop();
        }

        public static bool WaitFor(Func<bool> condition, int timeout_ms = 20000)
        {
            for (int waited = 0; !condition(); waited += 50)
            {
                if (waited >= timeout_ms)
                    return false;
                Thread.Sleep(50);
            }
            return true;
        }
    }

    public class Unit3xx : UnitFixture
    {
        public Unit3xx() : base(new Simulator() { Name = "APU3", Port = 20301, Series = APUSeries.Apu3xxSeries,
            Channels = new[] { new Channel() { Id = 0, Name = "CH1" }, new Channel() { Id = 1, Name = "CH2" } } }) { }
    }

    public class Unit5xx : UnitFixture
    {
        public Unit5xx() : base(new Simulator() { Name = "APU5", Port = 20501, Series = APUSeries.Apu5xxSeries,
            Hyperzones = new[] { new Hyperzone() { Name = "HZ1", Zones = new[] { new Channel() { Name = "Z1" }, new Channel() { Name = "Z2" } } } } }) { }
    }

    [Collection(LoopbackUnitCollection.Name)]
    public class FiberDefender3xxTests : IClassFixture<Unit3xx>
    {
        private readonly Unit3xx m_Fixture;

        public FiberDefender3xxTests(Unit3xx fixture) { m_Fixture = fixture; }

        [Fact]
        public void XPortSupervisorFindsTheUnitWithItsTcpPort()
        {
            Assert.Equal(20301, SimulatorServerTests.XPortAtLoopback(10000).LocalPort);
        }

        [Fact]
        public void ConnectedDeviceListsTheChannels()
        {
            Assert.True(m_Fixture.Device.IsConnected);
            Assert.Equal(new[] { "APU3.CH1", "APU3.CH2" }, m_Fixture.Device.ChildDevices.Select(c => c.Name).OrderBy(n => n));
        }

        [Fact]
        public void AlarmFaultAndTamperInTheUnitRaiseAlarmEvents()
        {
            var channelEvents = new ConcurrentQueue<AlarmEventArgs>();
            var unitEvents = new ConcurrentQueue<AlarmEventArgs>();
            m_Fixture.Child("APU3.CH2").AlarmEvent += (o, e) => channelEvents.Enqueue(e);
            m_Fixture.Device.AlarmEvent += (o, e) => unitEvents.Enqueue(e);
            Func<bool, bool, bool, Simulator> state = (alarm, fault, tamper) => new Simulator() { Tamper = tamper,
                Channels = new[] { new Channel(), new Channel() { Alarm = alarm, Fault = fault } } };

            m_Fixture.Unit.Update(state(true, false, false));
            Assert.True(UnitFixture.WaitFor(() => channelEvents.Any(e => e.Type == AlarmType.Alarm && e.Status == AlarmStatus.AlarmInstant)));
            m_Fixture.Unit.Update(state(false, true, false));
            Assert.True(UnitFixture.WaitFor(() => channelEvents.Any(e => e.Type == AlarmType.Fault && e.Status == AlarmStatus.AlarmOn)));
            m_Fixture.Unit.Update(state(false, false, true));
            Assert.True(UnitFixture.WaitFor(() => unitEvents.Any(e => e.Type == AlarmType.Tamper && e.Status == AlarmStatus.AlarmOn)));
            m_Fixture.Unit.Update(state(false, false, false));
            Assert.True(UnitFixture.WaitFor(() => unitEvents.Any(e => e.Type == AlarmType.Tamper && e.Status == AlarmStatus.AlarmOff)));
            Assert.False(m_Fixture.Unit.Simulator.Channels[1].Fault);
        }

        [Fact]
        public void ChannelSettingsAreReadChangedAndCancelled()
        {
            IChannelDevice channel = m_Fixture.Child("APU3.CH1");
            Assert.Contains("Sensitivity", channel.GetAllSettings().Keys);
            Assert.Equal("20", channel.GetSetting("Sensitivity"));

            int changed = 0;
            channel.APUSettingChangedEvent += (o, e) => Interlocked.Increment(ref changed);
            channel.StartChangeConfig();
            channel.SetSetting("Sensitivity", "35");
            channel.EndChangeConfig();
            Assert.Equal(1, changed);
            Assert.True(UnitFixture.WaitFor(() => channel.GetSetting("Sensitivity") == "35"));

            channel.StartChangeConfig();
            channel.SetSetting("Sensitivity", "50");
            channel.CancelChangeConfig();
            Assert.Equal("35", channel.GetSetting("Sensitivity"));
        }
    }

    [Collection(LoopbackUnitCollection.Name)]
    public class FiberDefender5xxTests : IClassFixture<Unit5xx>
    {
        private readonly Unit5xx m_Fixture;

        public FiberDefender5xxTests(Unit5xx fixture) { m_Fixture = fixture; }

        [Fact]
        public void HyperzoneListsItsZonesAndAZoneAlarmReachesTheZone()
        {
            IChannelDevice hyperzone = m_Fixture.Child("APU5.HZ1");
            Assert.Equal(new[] { "APU5.HZ1.Z1", "APU5.HZ1.Z2" }, hyperzone.ChildDevices.Select(c => c.Name).OrderBy(n => n));

            var zoneEvents = new ConcurrentQueue<AlarmEventArgs>();
            ((IChannelDevice)hyperzone.GetChild(c => c.Name == "APU5.HZ1.Z2")).AlarmEvent += (o, e) => zoneEvents.Enqueue(e);
            m_Fixture.Unit.Update(new Simulator() { Hyperzones = new[] { new Hyperzone() { Zones = new[] { new Channel(), new Channel() { Alarm = true } } } } });
            Assert.True(UnitFixture.WaitFor(() => zoneEvents.Any(e => e.Type == AlarmType.Alarm)));
        }
    }

    [Collection(LoopbackUnitCollection.Name)]
    public class FiberDefenderConnectionTests
    {
        [Fact]
        public void NothingListeningAtThePortGivesNoDevice()
        {
            Assert.Null(new FiberDefenderAPUDeviceFactory().DeviceWithPortAt(UnitFixture.Loopback, 20999));
        }

        [Fact]
        public void StoppingTheUnitDropsTheConnection()
        {
            var fixture = new UnitFixture(new Simulator() { Name = "APU4", Port = 20401, Channels = new[] { new Channel() { Name = "CH1" } } });
            try
            {
                var dropped = new ManualResetEventSlim();
                fixture.Device.NetConnectionDroppedEvent += (o, e) => dropped.Set();
                fixture.Unit.Stop();
                Assert.True(dropped.Wait((int)(fixture.Device.PingUpkeepInterval.TotalMilliseconds * (fixture.Device.MaximumFailedUpkeepPings + 1))));
                Assert.False(fixture.Device.IsConnected);
            }
            finally
            {
                fixture.Dispose();
            }
        }
    }
}
