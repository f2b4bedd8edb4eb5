namespace CALBETOR.DeviceSDK.Config
{
    /// <summary>
    /// This base interface provides the functionality needed to alter configurations
    /// of a given device.
    /// </summary>
    public interface IConfigDevice
    {
        /// <summary>
        /// True - IsConfigChangeInProcess is able to be read
        /// </summary>
        bool IsConfigChangeInProcess { get; }

        /// <summary>
        /// StartChangeConfig() This method will start a configuration change.
        /// All get and set calls attempted after this operation should be considered temporary.
        /// Values will not be applied to the device and will not persist on the device.
        /// Subsequent get calls will return temporary values.
        /// This operation must be completed by calling EndChangeConfig().
        /// Only after EndChangeConfig() returns are configuration changes
        /// committed to the device permanently.
        /// </summary>
        void StartChangeConfig();

        /// <summary>
        /// EndChangeConfig() This method will end a configuration change.
        /// Calling this method will cause configuration settings to be written
        /// to the embedded device permanently if it is able.
        /// </summary>
        void EndChangeConfig();

        /// <summary>
        /// This method cancels the current configuration change with no changes to the device
        /// </summary>
        void CancelChangeConfig();
    }
}
