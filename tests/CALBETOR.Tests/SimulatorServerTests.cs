/*
 * Runs the built simulator server as a child process under mono and drives it over HTTP through
 * SimulatorProxy. The tests post, read, update and delete simulators, and check the IP pool and
 * the unit each simulator starts on 127.0.0.1. Every test starts its own ServerProcess and
 * disposes it, so no simulator outlives its test. XPortAtLoopback checks from the XPort side
 * whether a unit answers on loopback. The class joins the loopback collection because a posted
 * unit uses the same XPort port as the fixture units.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using CALBETOR.DeviceCommunicationLibrary.Devices;
using CALBETOR.DeviceCommunicationLibrary.XPort;
using CALBETOR.DeviceSDK.FiberDefenderDevice;
using CALBETOR.DeviceSDK.Input;
using CALBETOR.Simulators.Server;
using CALBETOR.Simulators.Shared;
using Xunit;

namespace CALBETOR.Tests
{
    /// <summary>
    /// The built server run as its users run it: mono, "Server Started.", Enter quits.
    /// </summary>
    internal sealed class ServerProcess : IDisposable
    {
        public const string Url = "http://localhost:8180/";
        public readonly SimulatorProxy Proxy = new SimulatorProxy(new Uri(Url));
        private readonly Process m_Process;

        /// <summary>
        /// Walks up from the test binary's folder to the one holding CALBETOR.sln, then starts the
        /// server's Debug net48 build found under it.
        /// </summary>
        public ServerProcess()
        {
            var root = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(root.FullName, "CALBETOR.sln")))
                root = root.Parent;
            m_Process = Process.Start(new ProcessStartInfo("mono", Path.Combine(root.FullName, "CALBETOR.Simulators.Server/bin/Debug/net48/CALBETOR.Simulators.Server.exe"))
            { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true });
            // Reads standard output line by line until the ready line or the end of the stream.
            // The result is false if the stream ended first.
            var started = Task.Run(() =>
            {
                string line;
                while ((line = m_Process.StandardOutput.ReadLine()) != null && line != "Server Started.") { }
                return line != null;
            });
            // Waits up to 60 s for the ready line. On failure, Dispose ends the process before the
            // exception is thrown.
            if (!started.Wait(60000) || !started.Result)
            {
                Dispose();
                throw new InvalidOperationException("The server did not start.");
            }
            // Keeps reading the server's output, so its debug traces never fill the pipe.
            m_Process.StandardOutput.BaseStream.CopyToAsync(Stream.Null);
        }

        public void Dispose()
        {
            // An empty line makes the server quit. The write can throw IOException when the
            // process has already exited.
            try { m_Process.StandardInput.WriteLine(); } catch (IOException) { }
            // The process is killed if it hasn't quit within 10 s. The final wait makes sure it is
            // gone before the next test starts a server on port 8180.
            if (!m_Process.WaitForExit(10000))
                m_Process.Kill();
            m_Process.WaitForExit();
        }
    }

    [Collection(LoopbackUnitCollection.Name)]
    public class SimulatorServerTests
    {
        internal static Simulator Apu3xx(string name)
        {
            return new Simulator()
            {
                Name = name, IPAddress = "127.0.0.1", Port = 10001, Series = APUSeries.Apu3xxSeries, NumberOfChannels = 1,
                Channels = new[] { new Channel() { Id = 0, Name = "CH0" } }
            };
        }

        /// <summary>
        /// Asks 127.0.0.1's XPort port, as a client finds a unit, through a supervisor of its own.
        /// </summary>
        internal static XPortDevice XPortAtLoopback(int timeout_ms)
        {
            // The supervisor gets its own empty DeviceDatabase and is stopped in finally even if
            // DeviceAt throws. The result is null when nothing answers in time, as
            // DeleteStopsUnitAndFreesAddressOnce expects.
            var supervisor = new XPortSupervisor() { DeviceDB = new DeviceDatabase() };
            supervisor.Start();
            try { return supervisor.DeviceAt(IPAddress.Loopback, timeout_ms); }
            finally { supervisor.Stop(); }
        }

        [Fact]
        public void IpPoolHoldsLoopbackFoundByIdAndAddress()
        {
            using (var server = new ServerProcess())
            {
                var ip = server.Proxy.GetAllIps().Single(x => x.Address == "127.0.0.1");
                Assert.False(ip.Used);
                Assert.Equal("127.0.0.1", server.Proxy.GetIpById(ip.Id).Address);
                Assert.Equal(ip.Id, server.Proxy.GetIpByAddress("127.0.0.1").Id);
            }
        }

        [Fact]
        public void LookupsFindPostedSimulatorAndUnknownIdThrows()
        {
            using (var server = new ServerProcess())
            {
                Assert.True(server.Proxy.PostNewSimulator(Apu3xx("lookup")));
                // Single holds because a fresh server has only this simulator.
                var id = server.Proxy.GetAllSimulators().Single().Id;
                Assert.Equal("lookup", server.Proxy.GetSimulatorById(id).Name);
                Assert.Equal(id, server.Proxy.GetSimulatorByName("lookup").Id);
                Assert.Equal(id, server.Proxy.GetSimulatorByAddress("127.0.0.1").Id);
                // id + 1 names no simulator, and the proxy surfaces the error response as
                // HttpRequestException.
                Assert.Throws<HttpRequestException>(() => server.Proxy.GetSimulatorById(id + 1));
            }
        }

        [Fact]
        public void PostStartsUnitOnItsAddressAndSecondOnSameAddressFails()
        {
            using (var server = new ServerProcess())
            {
                Assert.True(server.Proxy.PostNewSimulator(Apu3xx("first")));
                // Posting marks the address as used and starts the unit, which the XPort query
                // then finds.
                Assert.True(server.Proxy.GetIpByAddress("127.0.0.1").Used);
                Assert.True(server.Proxy.GetSimulatorByName("first").IsRunning);
                Assert.NotNull(XPortAtLoopback(10000));
                // The second simulator asks for the same address, so its post is refused.
                Assert.False(server.Proxy.PostNewSimulator(Apu3xx("second")));
            }
        }

        [Fact]
        public void PutChannelAlarmReachesConnectedDevice()
        {
            using (var server = new ServerProcess())
            {
                Assert.True(server.Proxy.PostNewSimulator(Apu3xx("alarm")));
                var sim = server.Proxy.GetSimulatorByName("alarm");
                // Connects as a user does, using the port the server reports for the simulator.
                var device = (IFiberDefenderAPUDevice)new FiberDefenderAPUDeviceFactory().DeviceWithPortAt(IPAddress.Loopback, sim.Port, 10000);
                device.NetConnect();
                try
                {
                    // The first status report also clears the channel's fault; only the alarm is waited for.
                    var alarm = new ManualResetEventSlim();
                    ((IChannelDevice)device.ChildDevices.Single()).AlarmEvent += (s, e) => { if (e.Type == AlarmType.Alarm) alarm.Set(); };
                    sim.Channels[0].Alarm = true;
                    // The change reaches the server as a whole simulator sent with PUT.
                    Assert.True(server.Proxy.PutSimulator(sim));
                    Assert.True(alarm.Wait(30000));
                }
                finally { device.NetDisconnect(); }
            }
        }

        [Fact]
        public void DeleteStopsUnitAndFreesAddressOnce()
        {
            using (var server = new ServerProcess())
            {
                Assert.True(server.Proxy.PostNewSimulator(Apu3xx("gone")));
                var sim = server.Proxy.GetSimulatorByName("gone");
                // Deleting frees the address and stops the unit, so the short 2 s XPort query gets
                // no answer. A second delete of the same simulator returns false.
                Assert.True(server.Proxy.DeleteSimulator(sim));
                Assert.False(server.Proxy.GetIpByAddress("127.0.0.1").Used);
                Assert.Null(XPortAtLoopback(2000));
                Assert.False(server.Proxy.DeleteSimulator(sim));
            }
        }

        [Fact]
        public void HyperzonesAndZonesOf5xxSimulatorNoneOf3xxAndUnknownIdIsNotFound()
        {
            using (var server = new ServerProcess())
            {
                var zone = new Func<int, Channel>(i => new Channel() { Id = i, Name = "ZONE-" + i });
                Assert.True(server.Proxy.PostNewSimulator(new Simulator()
                {
                    Name = "zonar", IPAddress = "127.0.0.1", Port = 10001, Series = APUSeries.Apu5xxSeries, NumberOfChannels = 3,
                    Hyperzones = new[]
                    {
                        new Hyperzone() { Id = 0, Name = "HZONE-0", Zones = new[] { zone(0), zone(1) } },
                        new Hyperzone() { Id = 1, Name = "HZONE-1", Zones = new[] { zone(2) } }
                    }
                }));
                var id = server.Proxy.GetSimulatorByName("zonar").Id;
                // A plain HttpClient rooted at the server base path, used to read the hyperzone
                // and channel routes directly.
                var client = new HttpClient() { BaseAddress = new Uri(ServerProcess.Url + SimulatorConstants.SimulatorServerBase + "/") };
                var hyperzones = client.GetAsync("hyperzone/" + id).Result.Content.ReadAsAsync<List<Hyperzone>>().Result;
                // Hyperzones come back in posted order, with 2 zones and then 1.
                Assert.Equal(new[] { 2, 1 }, hyperzones.Select(x => x.Zones.Length));
                var zones = client.GetAsync("channel/" + id).Result.Content.ReadAsAsync<List<Channel>>().Result;
                // For a 5xx simulator, channel/{id} lists the zones of every hyperzone in order as
                // one flat list.
                Assert.Equal(new[] { "ZONE-0", "ZONE-1", "ZONE-2" }, zones.Select(x => x.Name));
                // An id past the only simulator gives 404 on both routes.
                Assert.Equal(HttpStatusCode.NotFound, client.GetAsync("hyperzone/" + (id + 1)).Result.StatusCode);
                Assert.Equal(HttpStatusCode.NotFound, client.GetAsync("channel/" + (id + 1)).Result.StatusCode);

                // A 3xx simulator, as the editor sends it, has channels and no hyperzones.
                Assert.True(server.Proxy.DeleteSimulator(server.Proxy.GetSimulatorById(id)));
                Assert.True(server.Proxy.PostNewSimulator(Apu3xx("individual")));
                var response = client.GetAsync("channel/" + server.Proxy.GetSimulatorByName("individual").Id).Result;
                // The channel route lists hyperzone zones, so a 3xx simulator's own CH0 is not in
                // it: the answer is 200 with an empty list.
                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                Assert.Empty(response.Content.ReadAsAsync<List<Channel>>().Result);
            }
        }
    }
}
