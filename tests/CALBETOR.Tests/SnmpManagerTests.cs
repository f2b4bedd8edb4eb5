/*
 * Runs net-snmp's snmpd on a free loopback UDP port with a generated configuration, then tests
 * GenericSNMPManager's requests, sets and trap handling against it. Requests go out through the
 * manager's SNMPServer and their answers arrive as events. Each test therefore subscribes and uses
 * Reply to resend until an event with a matching request id arrives. The agent is shared by all
 * tests in the class, while each test instance starts a fresh SNMPServer in its constructor and
 * stops it in Dispose. Traps come from the snmptrap tool, sent to the manager's default trap port.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using CALBETOR.DeviceCommunicationLibrary.SNMP;
using Xunit;

namespace CALBETOR.Tests
{
    /// <summary>
    /// Debian's snmpd on 127.0.0.1 at a free port, with its own configuration and persistent folder in a
    /// temp dir. sysContact, sysName and sysLocation are left out of the file, so they can be set.
    /// </summary>
    public class SnmpAgentFixture : IDisposable
    {
        public readonly int Port;
        public readonly Stopwatch Started = Stopwatch.StartNew();
        private readonly string m_Dir = Path.Combine(Path.GetTempPath(), "snmpd-" + Guid.NewGuid().ToString("N"));
        private readonly Process m_Agent;

        public SnmpAgentFixture()
        {
            using (var probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
                Port = ((IPEndPoint)probe.Client.LocalEndPoint).Port;
            Directory.CreateDirectory(m_Dir);
            string conf = Path.Combine(m_Dir, "snmpd.conf"), log = Path.Combine(m_Dir, "snmpd.log");
            File.WriteAllText(conf, "agentAddress udp:127.0.0.1:" + Port + "\nrocommunity pubtest 127.0.0.1\nrwcommunity privtest 127.0.0.1\nsysDescr CALBETOR test agent\n");
            // -f keeps snmpd in the foreground so Kill reaches it, -C skips the default
            // configuration files in favour of -c, and -Lf logs to the file polled below.
            m_Agent = Run("/usr/sbin/snmpd", "-f -C -c " + conf + " -Lf " + log);
            // snmpd logs its version once it serves its port.
            while (!(File.Exists(log) && File.ReadAllText(log).Contains("NET-SNMP version")))
            {
                // Gives up, including the log content in the message, if snmpd exits or 60 s pass
                // on the Started stopwatch.
                if (m_Agent.HasExited || Started.Elapsed > TimeSpan.FromSeconds(60))
                    throw new InvalidOperationException("snmpd did not start: " + (File.Exists(log) ? File.ReadAllText(log) : ""));
                Thread.Sleep(100);
            }
        }

        /// <summary>Starts a net-snmp tool that keeps its persistent files in the temp dir.</summary>
        public Process Run(string file, string args)
        {
            var info = new ProcessStartInfo(file, args) { UseShellExecute = false };
            // Each net-snmp process uses the temp folder as its persistent directory, so nothing
            // is written to the system's.
            info.EnvironmentVariables["SNMP_PERSISTENT_DIR"] = m_Dir;
            return Process.Start(info);
        }

        public void Dispose()
        {
            // Kills the agent, waits for it to exit, then deletes the temp folder along with its
            // configuration, log and persistent files.
            if (!m_Agent.HasExited) m_Agent.Kill();
            m_Agent.WaitForExit();
            Directory.Delete(m_Dir, true);
        }
    }

    /// <summary>
    /// GenericSNMPManager over SNMPServer as a caller uses it, against a real agent and real traps.
    /// </summary>
    public class SnmpManagerTests : IClassFixture<SnmpAgentFixture>, IDisposable
    {
        private const string Agent = "127.0.0.1";
        private readonly SnmpAgentFixture m_Agent;
        /// <summary>
        /// The three community names match the agent's read-only and read-write communities and the
        /// community used by the trap test.
        /// </summary>
        private readonly SNMPSecurityToken m_Token = new SNMPSecurityToken("pubtest", "privtest", "traptest");
        private readonly GenericSNMPManager m_Manager = new GenericSNMPManager();
        /// <summary>
        /// The loopback interface's ifindex from sysfs, used as the interface index in the status
        /// and trap tests.
        /// </summary>
        private readonly int m_Loopback = int.Parse(File.ReadAllText("/sys/class/net/lo/ifindex").Trim());

        public SnmpManagerTests(SnmpAgentFixture agent)
        {
            m_Agent = agent;
            // A new SNMPServer for each test instance, stopped again in Dispose so the next test
            // can start its own.
            m_Manager.SNMPServer = new SNMPServer();
            m_Manager.SNMPServer.StartDefaultManagerServer();
            // Only traps whose community is in TrapSecurityTokens are expected to raise events.
            m_Manager.TrapSecurityTokens.Add(m_Token);
        }

        public void Dispose()
        {
            m_Manager.SNMPServer.Stop();
        }

        /// <summary>
        /// Sends every 5 s (a datagram may be lost on a loaded machine) until an event answers one of the
        /// requests sent, and gives that event.
        /// </summary>
        private static T Reply<T>(Action<EventHandler<T>> subscribe, Func<int> send, Func<T, int> idOf) where T : class
        {
            // sent holds the request id of every send. A reply counts when its id matches any of
            // them, since an earlier send may be the one that gets answered. A send happens
            // whenever elapsed ms reach sent.Count * 5000, so at 0, 5000, 10000 ms and so on, up
            // to 60 s.
            var got = new ConcurrentQueue<T>();
            var sent = new List<int>();
            subscribe((s, e) => got.Enqueue(e));
            for (var clock = Stopwatch.StartNew(); clock.Elapsed < TimeSpan.FromSeconds(60); Thread.Sleep(50))
            {
                if (clock.ElapsedMilliseconds >= sent.Count * 5000) sent.Add(send());
                // Events whose id matches no send are ignored.
                T reply = got.FirstOrDefault(e => sent.Contains(idOf(e)));
                if (reply != null) return reply;
            }
            throw new TimeoutException("No " + typeof(T).Name);
        }

        [Fact]
        public void SystemRequestsRaiseTheAgentsValues()
        {
            int port = m_Agent.Port;
            Assert.Equal("CALBETOR test agent", Reply<GenericSNMPDataReceivedEventArgs<string>>(h => m_Manager.SysDescrReceivedEvent += h,
                () => m_Manager.RequestSysDescr(Agent, port, m_Token), e => e.RequestID).Data);
            // The uptime must lie between zero and the time since the fixture's stopwatch started,
            // which began before snmpd did.
            Assert.InRange(Reply<GenericSNMPDataReceivedEventArgs<TimeSpan>>(h => m_Manager.SysUpTimeReceivedEvent += h,
                () => m_Manager.RequestSysUpTime(Agent, port, m_Token), e => e.RequestID).Data, TimeSpan.Zero, m_Agent.Started.Elapsed);
            // net-snmp's own identifier for a Linux agent.
            Assert.Equal("1.3.6.1.4.1.8072.3.2.10", Reply<GenericSNMPDataReceivedEventArgs<ObjectIdentifier>>(h => m_Manager.SysObjectIDReceivedEvent += h,
                () => m_Manager.RequestSysObjectID(Agent, port, m_Token), e => e.RequestID).Data.ToString());
            // /proc/net/dev lists every interface after two header lines.
            Assert.Equal(File.ReadAllLines("/proc/net/dev").Length - 2, Reply<GenericSNMPDataReceivedEventArgs<int>>(h => m_Manager.IfNumberReceivedEvent += h,
                () => m_Manager.RequestIfNumber(Agent, port, m_Token), e => e.RequestID).Data);
        }

        [Fact]
        public void SetSysContactIsReadBack()
        {
            // A unique value, so the read-back cannot match an earlier contact.
            string contact = "ops " + Guid.NewGuid().ToString("N");
            Action<EventHandler<GenericSNMPDataReceivedEventArgs<string>>> subscribe = h => m_Manager.SysContactReceivedEvent += h;

            // A set's answer also raises SysContactReceivedEvent, so Reply waits for it before the
            // value is read back.
            Reply(subscribe, () => m_Manager.SetSysContact(contact, Agent, m_Agent.Port, m_Token), e => e.RequestID);

            Assert.Equal(contact, Reply(subscribe, () => m_Manager.RequestSysContact(Agent, m_Agent.Port, m_Token), e => e.RequestID).Data);
        }

        [Fact]
        public void CustomMessagePortStoppedAndStartedAgainRaisesAReplyOnce()
        {
            int port;
            // A free port found the same way the fixture finds one.
            using (var probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
                port = ((IPEndPoint)probe.Client.LocalEndPoint).Port;
            // Stops and restarts on the same custom port. A restart must neither fail on the port
            // nor leave a second listener that would raise each reply twice.
            m_Manager.SNMPServer.Stop();
            m_Manager.SNMPServer.StartCustomServer(port, SNMPServer.DefaultManagerTrapPort);
            m_Manager.SNMPServer.Stop();
            m_Manager.SNMPServer.StartCustomServer(port, SNMPServer.DefaultManagerTrapPort);
            var replies = new ConcurrentQueue<int>();
            m_Manager.SysDescrReceivedEvent += (s, e) => replies.Enqueue(e.RequestID);

            int id = Reply<GenericSNMPDataReceivedEventArgs<string>>(h => m_Manager.SysDescrReceivedEvent += h,
                () => m_Manager.RequestSysDescr(Agent, m_Agent.Port, m_Token), e => e.RequestID).RequestID;

            // Gives a duplicate reply time to arrive before checking that the id was queued
            // exactly once.
            Thread.Sleep(500);
            Assert.Single(replies, id);
        }

        [Fact]
        public void IntegersJustPastAnOctetBoundaryDecodeAsEncoded()
        {
            // Each value sits next to a point where SNMP's BER two's-complement integer needs one
            // more octet. For example, 128 needs 0x00 0x80 because 0x80 alone reads as -128, while
            // -128 fits in 0x80.
            foreach (long value in new long[] { -32769, -32768, -129, -128, 128, 32768 })
            {
                var decoded = new IntegerField();
                decoded.BuildFromBytes(new IntegerField(value).GetBytes(), 0);
                Assert.Equal(value, decoded.Value);
            }
        }

        [Fact]
        public void RequestIdsTakenAtOnceAreUnique()
        {
            var ids = new ConcurrentBag<int>();
            // 200000 ids are taken from many threads at once; the distinct count equals the total
            // only if no id repeats.
            System.Threading.Tasks.Parallel.For(0, 200000, i => ids.Add(SNMPServer.GetUniqueRequestID()));
            Assert.Equal(ids.Count, ids.Distinct().Count());
        }

        [Fact]
        public void LoopbackIfOperStatusIsUp()
        {
            var status = Reply<InterfaceStatusEventArgs>(h => m_Manager.IfOperStatusReceivedEvent += h,
                () => m_Manager.RequestIfOperStatus(m_Loopback, Agent, m_Agent.Port, m_Token), e => e.RequestID);

            Assert.Equal(m_Loopback, status.InterfaceIndex);
            // Checks the agent reports the loopback interface Up, for the index taken from sysfs.
            Assert.Equal(InterfaceStatuses.Up, status.Status);
        }

        [Fact]
        public void LinkTrapsRaiseTheirEventsOnlyForAKnownCommunity()
        {
            var downs = new ConcurrentQueue<int>();
            var ups = new ConcurrentQueue<int>();
            m_Manager.LinkDownEvent += (s, e) => downs.Enqueue(e.InterfaceIndex);
            m_Manager.LinkUpEvent += (s, e) => ups.Enqueue(e.InterfaceIndex);

            // The foreign trap goes first; the trap port takes datagrams in order, so once linkUp is seen
            // the foreign trap has been handled. Sent again every 5 s in case a datagram is lost.
            for (var clock = Stopwatch.StartNew(); ups.IsEmpty && clock.Elapsed < TimeSpan.FromSeconds(60); )
            {
                // The foreign trap names a different index, so any event it raised would show up
                // as a second distinct index.
                Trap("othertrap", 3, m_Loopback + 100);
                Trap("traptest", 3, m_Loopback);
                Trap("traptest", 4, m_Loopback);
                // Waits up to 5 s for a linkUp event before sending all three traps again.
                for (var wait = Stopwatch.StartNew(); ups.IsEmpty && wait.Elapsed < TimeSpan.FromSeconds(5); ) Thread.Sleep(50);
            }

            // Resent rounds can raise repeated events, hence Distinct; a single distinct index
            // shows the othertrap community raised nothing.
            Assert.Equal(m_Loopback, Assert.Single(ups.Distinct()));
            Assert.Equal(m_Loopback, Assert.Single(downs.Distinct()));
        }

        /// <summary>Sends linkDown (3) or linkUp (4) for an interface to the manager's trap port with snmptrap.</summary>
        private void Trap(string community, int trap, int ifIndex)
        {
            // A v2c trap with an empty uptime argument, a trap OID ending in 3 or 4, and one
            // integer varbind whose OID ends in the interface index, with that index as its value.
            var snmptrap = m_Agent.Run("/usr/bin/snmptrap", "-v 2c -c " + community + " 127.0.0.1:" + SNMPServer.DefaultManagerTrapPort +
                " \"\" 1.3.6.1.6.3.1.1.5." + trap + " 1.3.6.1.2.1.2.2.1.1." + ifIndex + " i " + ifIndex);
            // Each send must finish within 60 s with exit code 0.
            Assert.True(snmptrap.WaitForExit(60000));
            Assert.Equal(0, snmptrap.ExitCode);
        }
    }
}
