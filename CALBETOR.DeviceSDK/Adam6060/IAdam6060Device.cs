using CALBETOR.DeviceSDK.Connect;
using CALBETOR.DeviceSDK.Config;
using CALBETOR.DeviceSDK.Input;
using CALBETOR.DeviceSDK.Output;

namespace CALBETOR.DeviceSDK.Adam6060
{
    /// <summary>
    /// ADAM-6060 module: a networked relay device with digital inputs.
    /// </summary>
    internal interface IAdam6060Device : IGeneralDevice,
                                         INetConnectDevice,
                                         INetConfigDevice,
                                         IDigitalInputDevice,
                                         IRelayOutputDevice
    {
    }
}
