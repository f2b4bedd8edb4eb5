using System.Xml.Serialization;
using System.Net;
using CALBETOR.DeviceSDK.Connect;
using CALBETOR.DeviceSDK.Input;
using CALBETOR.DeviceSDK.Output;
using CALBETOR.DeviceSDK.Config;

namespace CALBETOR.DeviceSDK.FiberDefenderDevice
{
    /// <summary>
    /// Fiber defender processing unit: a networked alarm source that can hold child devices.
    /// </summary>
    public interface IFiberDefenderAPUDevice : IGeneralDevice,
                                               INetConnectDevice,
                                               IAlarmInputDevice,
                                               ICompositeDevice
    {
        /// <summary>
        /// This method will return the IP address of the device.
        /// </summary>
        IPAddress IPAddress { get; }  
    }
}
