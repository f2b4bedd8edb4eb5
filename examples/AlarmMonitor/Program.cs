using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using CALBETOR.DeviceSDK;
using CALBETOR.DeviceSDK.FiberDefenderDevice;
using CALBETOR.DeviceSDK.Input;

namespace AlarmMonitor
{
    /// <summary>
    /// Finds the fiber defender unit at the address and port given on the command line, connects,
    /// prints its channels and then every alarm event until Enter is pressed.
    /// </summary>
    class Program
    {
        /// <summary>
        /// Last status printed per device and alarm type: a unit repeats its status with every
        /// report, so a Fault AlarmOff is printed only when it follows another status.
        /// </summary>
        private static readonly Dictionary<string, AlarmStatus> s_LastStatus = new Dictionary<string, AlarmStatus>();

        static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.WriteLine("Usage: AlarmMonitor.exe <address> <port>");
                return 1;
            }

            var unit = new FiberDefenderAPUDeviceFactory().DeviceWithPortAt(IPAddress.Parse(args[0]), int.Parse(args[1])) as IFiberDefenderAPUDevice;
            if (unit == null)
            {
                Console.WriteLine("No unit answers at {0}:{1}", args[0], args[1]);
                return 1;
            }

            // The unit takes one link at a time; it may need a moment to accept again after the
            // link DeviceWithPortAt used to check it.
            for (int attempt = 1; ; attempt++)
            {
                try { unit.NetConnect(); break; }
                catch (SocketException) when (attempt < 10) { Thread.Sleep(200); }
            }

            Console.WriteLine("Connected to {0} ({1})", unit.Name, unit.Description);
            unit.AlarmEvent += OnAlarmEvent;
            Watch(unit.ChildDevices, "  ");

            Console.WriteLine("Watching for alarms; press Enter to quit.");
            Console.ReadLine();
            unit.NetDisconnect();
            return 0;
        }

        /// <summary>
        /// Prints each channel (a hyperzone with its zones) and subscribes to its alarms.
        /// </summary>
        private static void Watch(IList<IGeneralDevice> devices, string indent)
        {
            foreach (IGeneralDevice device in devices)
            {
                Console.WriteLine("{0}{1} ({2})", indent, device.Name, device.Description);
                ((IAlarmInputDevice)device).AlarmEvent += OnAlarmEvent;
                var composite = device as ICompositeDevice;
                if (composite != null && composite.ChildDevices != null)
                    Watch(composite.ChildDevices, indent + "  ");
            }
        }

        private static void OnAlarmEvent(object sender, AlarmEventArgs e)
        {
            string source = e.Device.Name + (e.ChildDeviceName == null ? "" : " " + e.ChildDeviceName);
            lock (s_LastStatus)
            {
                AlarmStatus last;
                string key = source + ":" + e.Type;
                if (e.Status == AlarmStatus.AlarmOff && (!s_LastStatus.TryGetValue(key, out last) || last == AlarmStatus.AlarmOff))
                    return;
                s_LastStatus[key] = e.Status;
            }
            Console.WriteLine("{0:HH:mm:ss.fff} {1}: {2} {3}", e.Time, source, e.Type, e.Status);
        }
    }
}
