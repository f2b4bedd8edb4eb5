using CALBETOR.DeviceSDK.Input;
using CALBETOR.DeviceSDK.Config;

namespace CALBETOR.DeviceSDK.FiberDefenderDevice
{
    /// <summary>
    /// A channel (zone) of a fiber defender processing unit: an alarm source with its own
    /// settings, which can hold child devices.
    /// </summary>
    public interface IChannelDevice : IGeneralDevice,
                                      IAlarmInputDevice,
                                      IAPUConfigDevice,
                                      ICompositeDevice
    {
    }
}
