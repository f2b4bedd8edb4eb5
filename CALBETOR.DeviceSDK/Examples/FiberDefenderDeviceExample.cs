using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CALBETOR.DeviceSDK.Services;
using CALBETOR.DeviceCommunicationLibrary.Virtual_Devices;
using System.Net;
using CALBETOR.DeviceSDK.Input;
using CALBETOR.DeviceSDK.FiberDefenderDevice;
using System.Net.Sockets;
using CALBETOR.DeviceSDK.Connect;
using AlarmEventArgs = CALBETOR.DeviceSDK.Input.AlarmEventArgs;

namespace CALBETOR.DeviceSDK.Examples
{
    class FiberDefenderDeviceExample
    {
        private const int TWO_SECONDS = 2000;

        /// <summary>
        /// Console entry point for stand-alone test application.
        /// </summary>
        public static void Main()
        {
            // First we create an instance of the example class. In a class library, we would want to utilize the namespace keyword or fully reference the namespace.
            CALBETOR.DeviceSDK.Examples.FiberDefenderDeviceExample example = new FiberDefenderDeviceExample();
            example.RunExample();

            Console.WriteLine("Press ENTER to continue");
            Console.ReadLine();
        }

        /// <summary>
        /// Functions as main().
        /// </summary>
        public void RunExample()
        {
            FiberDefenderAPUDeviceFactory factory = new FiberDefenderAPUDeviceFactory();

            // Scans for devices and comes back with a list of these devices.
            IList<IGeneralDevice> foundDevices = factory.ScanForDevices(5000);

            IFiberDefenderAPUDevice myAPU = null;

            // We check if we found any devices
            if (foundDevices.Count > 0)
            {
                Console.WriteLine("Found " + foundDevices.Count + "devices.");

                // In a more complex app, here is where we should add a routine that will query the user to find out which device(s) they want to connect to
                // Use the first device on the list
                myAPU = foundDevices[0] as FiberDefenderAPUDevice;
            }
            else
            {
                Console.WriteLine("Didn't find any Devices!");
                return;
            }

            // Let's subscribe to events
            myAPU.NetConnectedEvent += this.OnApuNetConnectedEvent;
            myAPU.NetConnectionDroppedEvent += this.OnApuNetConnectionDroppedEvent;

            // We can connect to the APU
            myAPU.NetConnect();

            Console.WriteLine("Connected to device: " + myAPU.Name + " - " + myAPU.IPAddress);

            // Now that we've connected, we can check what zones we have available.
            foreach (IGeneralDevice channel in myAPU.ChildDevices)
            {
                Console.WriteLine("   " + channel.Name);
            }
        }

        /// <summary>
        /// Called when the APU is connected successfully.
        /// </summary>
        private void OnApuNetConnectedEvent(object sender, EventArgs e)
        {
            Console.WriteLine("Connected to an APU");
        }

        /// <summary>
        /// Called when the Connection is dropped.
        /// </summary>
        private void OnApuNetConnectionDroppedEvent(object sender, EventArgs e)
        {
            Console.WriteLine("Connection dropped from APU");

            IFiberDefenderAPUDevice iAPU = sender as IFiberDefenderAPUDevice;

            if (iAPU != null)
            {
                // The loop retries until connected. Only a refused connection waits two seconds
                // first; other socket errors retry at once. The loop runs on the thread that
                // raised the drop event.
                while (!iAPU.IsConnected)
                {
                    Console.WriteLine("Attempting reconnection to APU");
                    try
                    {
                        iAPU.NetConnect();
                        Console.WriteLine("Reconnection Succeeded to APU");
                        break;
                    }
                    catch (System.Net.Sockets.SocketException sockEx)
                    {
                        Console.WriteLine(sockEx);
                        if (sockEx.SocketErrorCode == SocketError.ConnectionRefused)
                        {
                            Console.WriteLine("Connection Refused from APU");
                            System.Threading.Thread.Sleep(TWO_SECONDS);
                        }
                        Console.WriteLine("Failed To Reconnect to APU");
                        continue;
                    }
                }
            }
        }
    }
}
