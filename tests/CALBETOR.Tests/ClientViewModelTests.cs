/*
 * Drives the simulator client's list and editor view models against a separately started server
 * process, without WPF. Connect, the channel and hyperzone editor, hyperzone updates, and the
 * update and remove commands are each checked against what the server's proxy then returns.
 * Connect runs on the calling thread and can be asserted on at once; update and remove do not, so
 * WaitFor polls the server until it reflects them. The tests share a collection, so xUnit runs
 * them one at a time rather than in parallel with each other or with other tests in that
 * collection.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using CALBETOR.Simulators.Client.ViewModel;
using CALBETOR.Simulators.Shared;
using Xunit;

namespace CALBETOR.Tests
{
    /// <summary>
    /// The client's view models against the server process. WPF is not run, so the list a refresh
    /// fills is not read, and commands that run on a worker task are awaited by polling the server.
    /// </summary>
    [Collection(LoopbackUnitCollection.Name)]
    public class ClientViewModelTests
    {
        /// <summary>
        /// ConnectCommand completes before Execute returns, so the list is connected once this
        /// returns.
        /// </summary>
        private static SimulatorListViewModel Connected()
        {
            var list = new SimulatorListViewModel();
            list.ConnectCommand.Execute(null);
            return list;
        }

        private static void WaitFor(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                // Polls every 100 ms and fails after 60 seconds.
                Assert.True(watch.ElapsedMilliseconds < 60000, "timed out");
                Thread.Sleep(100);
            }
        }

        [Fact]
        public void ConnectSucceedsWithUnusedIpsOrFailsWithNothingListening()
        {
            var list = new SimulatorListViewModel();
            bool failed = false, succeeded = false;
            list.ConnectionToServerFailedEvent += (s, e) => failed = true;
            // No ServerProcess is running yet, so the connection fails at once.
            list.ConnectCommand.Execute(null);
            Assert.True(failed);

            using (new ServerProcess())
            {
                // A wrong port and a malformed address fail; the corrected port then connects.
                list = new SimulatorListViewModel() { ServerPort = 8181 };
                list.ConnectionToServerFailedEvent += (s, e) => failed = true;
                list.ConnectionToServerSucceededEvent += (s, e) => succeeded = true;
                failed = false;
                list.ConnectCommand.Execute(null);
                Assert.True(failed);
                // A space makes the address unparseable, so this fails without reaching the
                // server.
                list.ServerAddress = "local host";
                failed = false;
                list.ConnectCommand.Execute(null);
                Assert.True(failed);
                list.ServerAddress = "localhost";
                list.ServerPort = 8180;
                list.ConnectCommand.Execute(null);
                Assert.True(succeeded);
                // No simulator is posted yet, so the loopback address is still offered.
                Assert.Contains("127.0.0.1", new SimulatorViewModel(list, new Simulator()).IPAddressValues);
            }
        }

        [Fact]
        public void EditorBuildsChannelsOrHyperzonesAndSubmitPostsIt()
        {
            using (var server = new ServerProcess())
            {
                var list = Connected();
                var editor = new SimulatorViewModel(list, new Simulator() { Name = "3xx", IPAddress = "127.0.0.1", Port = 10001, Series = APUSeries.Apu3xxSeries }, true);
                bool closed = false;
                editor.RequestCloseEvent += (s, e) => closed = true;
                editor.AddChannelCommand.Execute(null);
                editor.AddChannelCommand.Execute(null);
                // Once channels exist, the series can no longer change, because 3xx channels and
                // 5xx hyperzones are built differently.
                Assert.Throws<InvalidOperationException>(() => editor.Series = APUSeries.Apu5xxSeries);
                editor.SubmitCommand.Execute(null);
                Assert.True(closed);
                var posted = server.Proxy.GetSimulatorByName("3xx");
                Assert.Equal(2, posted.Channels.Length);
                Assert.DoesNotContain("127.0.0.1", editor.IPAddressValues);
                Assert.True(server.Proxy.DeleteSimulator(posted));

                var zonar = new SimulatorViewModel(list, new Simulator() { Name = "5xx", IPAddress = "127.0.0.1", Port = 10001, Series = APUSeries.Apu5xxSeries }, true);
                zonar.AddHyperzoneCommand.Execute(null);
                zonar.AddChannelCommand.Execute(null);
                // With a hyperzone as parameter the channel becomes its zone; the test expects two
                // channels in all, both zones of the one hyperzone.
                zonar.AddChannelCommand.Execute(zonar.Children[0]);
                zonar.AddChannelCommand.Execute(zonar.Children[0]);
                zonar.SubmitCommand.Execute(null);
                posted = server.Proxy.GetSimulatorByName("5xx");
                Assert.Equal(2, posted.NumberOfChannels);
                Assert.Equal(2, posted.Hyperzones.Single().Zones.Length);
                Assert.True(server.Proxy.DeleteSimulator(posted));

                // A 3xx simulator loaded with channels and hyperzones submits its channels only.
                var mixed = new SimulatorViewModel(list, new Simulator() { Name = "mixed", IPAddress = "127.0.0.1", Port = 10001, Series = APUSeries.Apu3xxSeries,
                    Channels = new[] { new Channel() { Id = 0, Name = "CH0" } }, Hyperzones = new[] { new Hyperzone() { Id = 0, Name = "HZ0" } } }, true);
                mixed.SubmitCommand.Execute(null);
                // The hyperzone loaded into the 3xx editor is dropped on submit; only CH0 is
                // posted.
                Assert.Equal("CH0", server.Proxy.GetSimulatorByName("mixed").Channels.Single().Name);
            }
        }

        [Fact]
        public void HyperzoneUpdateTakesTheZonesItShows()
        {
            // Builds a 5xx simulator whose single hyperzone holds the given zones, which may be
            // null.
            Func<Channel[], Simulator> zonar = zones => new Simulator() { Series = APUSeries.Apu5xxSeries, Hyperzones = new[] { new Hyperzone() { Id = 0, Zones = zones } } };
            var editor = new SimulatorViewModel(new SimulatorListViewModel(), zonar(new[] { new Channel() { Id = 0 } }));

            // The editor shows one zone, so only zone 0's alarm is taken from this two-zone
            // update.
            editor.Update(zonar(new[] { new Channel() { Id = 0, Alarm = true }, new Channel() { Id = 1, Alarm = true } }));
            // An update without zones leaves the shown zone as it was, so the alarm set above must
            // survive it.
            editor.Update(zonar(null));

            Assert.True(editor.Simulator.Hyperzones[0].Zones[0].Alarm);
        }

        [Fact]
        public void UpdateSendsSelectedAlarmAndRemoveDeletesIt()
        {
            using (var server = new ServerProcess())
            {
                Assert.True(server.Proxy.PostNewSimulator(SimulatorServerTests.Apu3xx("selected")));
                var list = Connected();
                // The selected item is what UpdateCommand and RemoveCommand act on.
                list.SimulatorsSelectedItem = new SimulatorViewModel(list, server.Proxy.GetSimulatorByName("selected"));
                list.SimulatorsSelectedItem.Simulator.Channels[0].Alarm = true;
                list.UpdateCommand.Execute(null);
                WaitFor(() => server.Proxy.GetSimulatorByName("selected").Channels[0].Alarm);
                list.RemoveCommand.Execute(null);
                // Relies on the server holding no simulator but this one, so a count of zero means
                // it was deleted.
                WaitFor(() => server.Proxy.GetAllSimulators().Count == 0);
            }
        }
    }
}
