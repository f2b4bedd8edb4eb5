namespace CALBETOR.DeviceSDK.MOXA
{
    /// <summary>
    /// MOXA ioLogik E1000 series module.
    /// </summary>
    public interface IMoxaIOE1KDevice : IGeneralDevice
    {
    }
}
