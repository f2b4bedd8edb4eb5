/*
 * Exercises the FiberDefender SDK against simulated APU units on 127.0.0.1. UnitFixture starts an
 * APUSimulator from a Simulator description, then gets an SDK device for its port from the factory
 * and connects it. xUnit shares that fixture across each test class. Tests drive the unit by
 * passing a whole new Simulator state to Unit.Update, then poll with WaitFor until the device's
 * events or settings show the change, because those arrive on other threads. All three test
 * classes join one collection, so they never run in parallel and never compete for the loopback
 * XPort port. The connection tests build their own units or bare TcpListener peers to check
 * discovery, message splitting, active connect and drop detection.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using CALBETOR.DeviceCommunicationLibrary.IDC100;
using CALBETOR.DeviceCommunicationLibrary.Virtual_Devices;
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
                // DeviceWithPortAt gives null when nothing answers at the port (see
                // NothingListeningAtThePortGivesNoDevice). NetConnect then throws, and the catch
                // below runs Dispose with Device still null.
                Device = (IFiberDefenderAPUDevice)new FiberDefenderAPUDeviceFactory().DeviceWithPortAt(Loopback, simulator.Port);
                Device.NetConnect();
            }
            catch (Exception)
            {
                Dispose();
                throw;
            }
        }

        /// <summary>
        /// Looks up a direct child by its full dotted name, the unit name followed by the channel
        /// name, as in "APU3.CH1". First throws InvalidOperationException when no child has that
        /// name.
        /// </summary>
        public IChannelDevice Child(string name) { return (IChannelDevice)Device.ChildDevices.First(c => c.Name == name); }

        /// <summary>
        /// Disconnects the device before stopping the unit. Device is null when construction failed
        /// before the factory call returned.
        /// </summary>
        public void Dispose()
        {
            if (Device != null)
                Device.NetDisconnect();
            Unit.Stop();
        }

        /// <summary>
        /// Checks the condition, then sleeps 50 ms and checks again, returning true as soon as it
        /// holds. It returns false once the summed sleeps reach timeout_ms. With the default 20000
        /// the final check comes after 400 sleeps; time spent inside condition is not counted.
        /// </summary>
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

    /// <summary>
    /// A 3xx unit named APU3 on port 20301 with two channels, which the device lists as APU3.CH1
    /// and APU3.CH2.
    /// </summary>
    public class Unit3xx : UnitFixture
    {
        public Unit3xx() : base(new Simulator() { Name = "APU3", Port = 20301, Series = APUSeries.Apu3xxSeries,
            Channels = new[] { new Channel() { Id = 0, Name = "CH1" }, new Channel() { Id = 1, Name = "CH2" } } }) { }
    }

    /// <summary>
    /// A 5xx unit on port 20501 with one hyperzone of two zones, listed as APU5.HZ1 with children
    /// APU5.HZ1.Z1 and APU5.HZ1.Z2.
    /// </summary>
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
            // Ordering the names makes the comparison independent of the order in which the device
            // lists its children.
            Assert.Equal(new[] { "APU3.CH1", "APU3.CH2" }, m_Fixture.Device.ChildDevices.Select(c => c.Name).OrderBy(n => n));
        }

        [Fact]
        public void AlarmFaultAndTamperInTheUnitRaiseAlarmEvents()
        {
            var channelEvents = new ConcurrentQueue<AlarmEventArgs>();
            var unitEvents = new ConcurrentQueue<AlarmEventArgs>();
            m_Fixture.Child("APU3.CH2").AlarmEvent += (o, e) => channelEvents.Enqueue(e);
            m_Fixture.Device.AlarmEvent += (o, e) => unitEvents.Enqueue(e);
            // Update takes a complete state. Only the second channel (CH2) and the unit-level
            // Tamper flag vary between steps; the first channel stays idle.
            Func<bool, bool, bool, Simulator> state = (alarm, fault, tamper) => new Simulator() { Tamper = tamper,
                Channels = new[] { new Channel(), new Channel() { Alarm = alarm, Fault = fault } } };

            m_Fixture.Unit.Update(state(true, false, false));
            // An alarm is expected as AlarmInstant, a fault and a tamper as AlarmOn, and a cleared
            // tamper as AlarmOff. Each wait scans every event queued so far, not only the newest.
            Assert.True(UnitFixture.WaitFor(() => channelEvents.Any(e => e.Type == AlarmType.Alarm && e.Status == AlarmStatus.AlarmInstant)));
            m_Fixture.Unit.Update(state(false, true, false));
            Assert.True(UnitFixture.WaitFor(() => channelEvents.Any(e => e.Type == AlarmType.Fault && e.Status == AlarmStatus.AlarmOn)));
            m_Fixture.Unit.Update(state(false, false, true));
            Assert.True(UnitFixture.WaitFor(() => unitEvents.Any(e => e.Type == AlarmType.Tamper && e.Status == AlarmStatus.AlarmOn)));
            m_Fixture.Unit.Update(state(false, false, false));
            Assert.True(UnitFixture.WaitFor(() => unitEvents.Any(e => e.Type == AlarmType.Tamper && e.Status == AlarmStatus.AlarmOff)));
            // The last state cleared the fault, so the unit's own copy of CH2 must no longer show
            // it.
            Assert.False(m_Fixture.Unit.Simulator.Channels[1].Fault);
        }

        [Fact]
        public void ChannelSettingsAreReadChangedAndCancelled()
        {
            IChannelDevice channel = m_Fixture.Child("APU3.CH1");
            Assert.Contains("Sensitivity", channel.GetAllSettings().Keys);
            // The simulated channel starts with Sensitivity 20.
            Assert.Equal("20", channel.GetSetting("Sensitivity"));

            int changed = 0;
            // Counted with Interlocked because the handler may run on another thread.
            channel.APUSettingChangedEvent += (o, e) => Interlocked.Increment(ref changed);
            // Changes are made inside a StartChangeConfig/EndChangeConfig pair. The count is
            // checked right after EndChangeConfig without waiting, so the event must already have
            // fired exactly once when it returns.
            channel.StartChangeConfig();
            channel.SetSetting("Sensitivity", "35");
            channel.EndChangeConfig();
            Assert.Equal(1, changed);
            // The value read back reaches 35 only after the unit applies it, so it is polled.
            Assert.True(UnitFixture.WaitFor(() => channel.GetSetting("Sensitivity") == "35"));

            channel.StartChangeConfig();
            channel.SetSetting("Sensitivity", "50");
            // Cancelling drops the pending 50, and the last committed value 35 must read back at
            // once.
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
            // Zone names add a third level under the hyperzone name.
            Assert.Equal(new[] { "APU5.HZ1.Z1", "APU5.HZ1.Z2" }, hyperzone.ChildDevices.Select(c => c.Name).OrderBy(n => n));

            var zoneEvents = new ConcurrentQueue<AlarmEventArgs>();
            ((IChannelDevice)hyperzone.GetChild(c => c.Name == "APU5.HZ1.Z2")).AlarmEvent += (o, e) => zoneEvents.Enqueue(e);
            // The new state sets Alarm on the second zone of the first hyperzone, which is the Z2
            // subscribed above. The state carries no names.
            m_Fixture.Unit.Update(new Simulator() { Hyperzones = new[] { new Hyperzone() { Zones = new[] { new Channel(), new Channel() { Alarm = true } } } } });
            Assert.True(UnitFixture.WaitFor(() => zoneEvents.Any(e => e.Type == AlarmType.Alarm)));
        }

        [Fact]
        public void HyperzoneReportsNamingItselfChangeItsStateWithAnEvent()
        {
            // Builds a status report for a hyperzone named HZ. A DeviceStatusReport root gets a
            // DeviceIdentification element and any other root gets PlatformIdentification. For
            // example, report("DeviceStatusReport", "Fault", "Fail", t) yields DeviceState Fault,
            // CommunicationState Fail and UpdateTime t inside Status.
            Func<string, string, string, string, string> report = (root, state, communication, time) => "<" + root + "><" +
                (root == "DeviceStatusReport" ? "Device" : "Platform") + "Identification><DeviceName>HZ</DeviceName><DeviceType>Hyperzone</DeviceType></" +
                (root == "DeviceStatusReport" ? "Device" : "Platform") + "Identification><Status><DeviceState>" + state + "</DeviceState><CommunicationState>" +
                communication + "</CommunicationState><UpdateTime>" + time + "</UpdateTime></Status></" + root + ">";
            // Built with a null parent from a platform report whose state is Secure, so both
            // updates below change the state.
            var hyperzone = new APUHyperZone(null, XElement.Parse(report("PlatformStatusReport", "Secure", "OK", "2012-01-01T00:00:00")));
            int events = 0;
            hyperzone.ChannelStateChangedEvent += (o, e) => Interlocked.Increment(ref events);

            // A device report is accepted as well. CommunicationState Fail makes IsCommunicating
            // false, and UpdateTime becomes LastUpdate.
            hyperzone.UpdateStatus(XElement.Parse(report("DeviceStatusReport", "Fault", "Fail", "2012-01-02T00:00:00")));
            Assert.Equal("Fault", hyperzone.State);
            Assert.False(hyperzone.IsCommunicating);
            Assert.Equal(new DateTime(2012, 1, 2), hyperzone.LastUpdate);

            hyperzone.UpdateStatus(XElement.Parse(report("PlatformStatusReport", "Secure", "OK", "2012-01-03T00:00:00")));
            Assert.Equal("Secure", hyperzone.State);
            Assert.True(hyperzone.IsCommunicating);
            Assert.Equal(new DateTime(2012, 1, 3), hyperzone.LastUpdate);
            // One event for each state change: Secure to Fault, then Fault back to Secure.
            Assert.Equal(2, events);
        }
    }

    [Collection(LoopbackUnitCollection.Name)]
    public class FiberDefenderConnectionTests
    {
        [Fact]
        public void NothingListeningAtThePortGivesNoDevice()
        {
            // Nothing listens on port 20999, so the factory returns null rather than throwing.
            Assert.Null(new FiberDefenderAPUDeviceFactory().DeviceWithPortAt(UnitFixture.Loopback, 20999));
        }

        [Fact]
        public void UnitAnswersEveryMessageOfOneReadAndPassesOverThoseWithoutMessageType()
        {
            var unit = new APUSimulator(new Simulator() { Name = "APU6", IPAddress = "127.0.0.1", Port = 20601, Channels = new[] { new Channel() { Name = "CH1" } } });
            unit.Start();
            try
            {
                using (var client = new TcpClient("127.0.0.1", 20601))
                {
                    // A template with {0} as the root element and {1} as the addressed name. It
                    // carries no MessageType attribute, so the unit is expected to pass over these
                    // messages.
                    string noType = XMLHelper.XML_Declaration + "<{0}><DeviceIdentification><DeviceName>{1}</DeviceName></DeviceIdentification>" +
                        "<Command><SimpleCommand>Ping</SimpleCommand></Command></{0}>\r\n";
                    // All four messages go out in one write, so the unit must split a single read
                    // into several messages. The two pings at the end get answers only if the
                    // first two don't hold up parsing.
                    byte[] messages = Encoding.ASCII.GetBytes(string.Format(noType, "CommandMessage", "APU6") + string.Format(noType, "DeviceConfiguration", "APU6.CH1") +
                        XMLHelper.PingMessage("other") + XMLHelper.PingMessage("APU6"));
                    NetworkStream stream = client.GetStream();
                    stream.Write(messages, 0, messages.Length);

                    // The unit answers a ping of another name Failed and one of its own OK.
                    stream.ReadTimeout = 20000;
                    var replies = new StringBuilder();
                    var buffer = new byte[4096];
                    int read;
                    // Keeps reading until both a Failed and an OK status have arrived, because
                    // replies may be split across reads. A closed stream (a read of 0) ends the
                    // loop and the asserts then fail; a stalled read throws after the 20 s
                    // ReadTimeout.
                    while (!(replies.ToString().Contains("Status=\"Failed\"") && replies.ToString().Contains("Status=\"OK\"")) && (read = stream.Read(buffer, 0, buffer.Length)) > 0)
                        replies.Append(Encoding.ASCII.GetString(buffer, 0, read));
                    Assert.Contains("Status=\"Failed\"", replies.ToString());
                    Assert.Contains("Status=\"OK\"", replies.ToString());
                }
            }
            finally
            {
                unit.Stop();
            }
        }

        [Fact]
        public void ActiveUnitStoppedDuringItsWaitNeverConnects()
        {
            // Port 0 lets the OS choose a free port. The listener plays the remote side that the
            // active unit would connect to.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                var unit = new APUSimulator(new Simulator() { Name = "APU7", IPAddress = "127.0.0.1", Port = 20701, ActiveConnect = true,
                    RemoteIP = "127.0.0.1", RemotePort = ((IPEndPoint)listener.LocalEndpoint).Port });
                unit.Start();
                // Stopped right after starting, inside the wait that comes before the first
                // outgoing connect.
                unit.Stop();

                // The unit's first connect would come after its five second wait.
                Thread.Sleep(6500);
                // Pending is false when no connection attempt has reached the listener.
                Assert.False(listener.Pending());
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public void PingAnswerBehindAnotherMessageInOneChunkFindsTheUnit()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                // A unit that answers the check's ping with an OK and a Failed ping response in one write.
                Func<string, string> response = status =>
                {
                    // Makes a ping response for APU8 and overwrites its Status attribute with the
                    // given value.
                    XElement ping = ICDMessages.GetPingResponse("APU8");
                    ping.Attribute(ICDMessages.ATTRIBUTE_STATUS).Value = status;
                    return ICDMessages.GetXElementStringWithDeclaration(ping);
                };
                Task unit = Task.Run(() =>
                {
                    using (TcpClient client = listener.AcceptTcpClient())
                    {
                        NetworkStream stream = client.GetStream();
                        var buffer = new byte[4096];
                        // Reads the check's ping once; its content is not examined.
                        stream.Read(buffer, 0, buffer.Length);
                        // The OK response comes first and a Failed one follows in the same write.
                        // The factory must therefore take the first complete message from a chunk
                        // that holds two.
                        byte[] replies = Encoding.ASCII.GetBytes(response(ICDMessages.STATUS_OK) + response(ICDMessages.STATUS_FAILED));
                        stream.Write(replies, 0, replies.Length);
                        // Drains the stream until the factory side closes the connection, which
                        // lets the task finish.
                        while (stream.Read(buffer, 0, buffer.Length) > 0) { }
                    }
                });

                Assert.NotNull(new FiberDefenderAPUDeviceFactory().DeviceWithPortAt(IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port, 10000));
                // The task ends only after the client side closed, so this also shows that the
                // factory released its connection.
                Assert.True(unit.Wait(10000));
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public void StoppingTheUnitDropsTheConnection()
        {
            // Built inside the test rather than shared, because the test stops the unit.
            var fixture = new UnitFixture(new Simulator() { Name = "APU4", Port = 20401, Channels = new[] { new Channel() { Name = "CH1" } } });
            try
            {
                var dropped = new ManualResetEventSlim();
                fixture.Device.NetConnectionDroppedEvent += (o, e) => dropped.Set();
                fixture.Unit.Stop();
                // The drop must be noticed within one upkeep interval per allowed failed ping,
                // plus one more interval. For example, a 5 s interval with 3 allowed failures
                // gives 20000 ms.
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
