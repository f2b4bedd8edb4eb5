/*
 * Contract for an identified factory that returns devices either from a timed network scan or from
 * a given address, with both defaulting to a 5000 ms timeout.
 */
using System.Collections.Generic;
using System.Net;
using System;

namespace CALBETOR.DeviceSDK.Services
{
    public interface IDeviceFactory
    {
        string FactoryID { get; }

        [Obsolete("ScanForDevices() may not find every device on the network.  Use DeviceAt() to connect to specific devices.")]
        IList<IGeneralDevice> ScanForDevices(int timeout_ms = 5000);
        IGeneralDevice DeviceAt(IPAddress ipAddress, int timeout_ms = 5000);
    }
}
