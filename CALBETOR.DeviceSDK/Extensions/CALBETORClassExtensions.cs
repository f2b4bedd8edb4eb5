using System;
using CALBETOR.DeviceSDK.Connect;
using System.Threading.Tasks;
using CALBETOR.DeviceSDK.Config;
using CALBETOR.DeviceCommunicationLibrary.Devices;

namespace CALBETOR.DeviceSDK.Extensions
{
    internal static class CALBETORClassExtensions
    {
        /// <summary>
        /// Calls NetConnect asynchronously.
        /// </summary>
        /// <param name="inet">The INetConnectDevice whose asynchronous NetConnect method will be called.</param>
        /// <returns>The connect task; a failed connect faults it with the device's exception.</returns>
        internal static Task NetBeginConnect(this INetConnectDevice inet)
        {
            // The task is returned, so callers learn of a failed connect from it, and of a
            // successful one through the device's events as well.
            return Task.Factory.StartNew(
            () =>
            {
                inet.NetConnect();
            }
            );
        }

        /// <summary>
        /// Calls NetDisconnect asynchronously.
        /// </summary>
        /// <param name="inet">The INetConnectDevice whose asynchronous NetDisconnect method will be called.</param>
        internal static void NetBeginDisconnect(this INetConnectDevice inet)
        {
            Task.Factory.StartNew(
            () =>
            {
                try
                {
                    inet.NetDisconnect();
                }
                catch (Exception)
                {    
                }
            }
            );
        }

        /// <summary>
        /// Calls NetPing asynchronously.
        /// </summary>
        /// <param name="inet">The INetConnectDevice whose asynchronous NetPing method will be called.</param>
        internal static void NetBeginPing(this INetConnectDevice inet)
        {
            Task.Factory.StartNew(
            () =>
            {
                try
                {
                    // The boolean result of the ping is discarded; only NetPingResponseEvent tells
                    // the caller it succeeded.
                    inet.NetPing();
                }
                catch (Exception)
                {
                }
            }
            );
        }

        internal static void AsyncEndChangeConfig(this IConfigDevice idev)
        {
            Task.Factory.StartNew(
            () =>
            {
                try
                {
                    //invoke subscribers in separate task
                    idev.EndChangeConfig();
                }
                catch (Exception)
                {
                }
            }
            );
        }
    }
}
