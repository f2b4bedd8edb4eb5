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
        internal static void NetBeginConnect(this INetConnectDevice inet)
        {
            // Fire-and-forget: the task is not returned, so callers learn the outcome only through
            // the device's events.
            Task.Factory.StartNew(
            () =>
            {
                try
                {
                    // Exceptions are swallowed, so a failed connect raises no event and leaves no
                    // trace.
                    inet.NetConnect();
                }
                catch (Exception)
                {
                }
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
