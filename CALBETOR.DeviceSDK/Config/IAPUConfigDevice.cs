using System;
using System.Collections.Generic;

namespace CALBETOR.DeviceSDK.Config
{
    /// <summary>
    /// Provides an interface to an APU device specific configuration object
    /// </summary>
    public interface IAPUConfigDevice : IConfigDevice
    {
        event EventHandler<APUSettingChangedEventArgs> APUSettingChangedEvent;
        /// <summary>
        /// Outer key is the category, inner key the setting name, and the inner value the setting
        /// value.
        /// </summary>
        Dictionary<string, Dictionary<string, string>> GetAllSettings(); // categori, name, value
        string GetSetting(string settingName);
        /// <summary>
        /// Settings are addressed by name and passed as strings whatever their type.
        /// </summary>
        void SetSetting(string settingName, string value);
    }
}
