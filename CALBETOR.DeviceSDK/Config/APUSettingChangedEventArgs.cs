/*
 * Carries a setting change to event handlers as a setting name, a property name and a new value,
 * each set once in the constructor because the setters are private.
 */
using System;
using CALBETOR.DeviceSDK.Input;
using CALBETOR.DeviceSDK.Output;
    
namespace CALBETOR.DeviceSDK.Config
{
    public class APUSettingChangedEventArgs : EventArgs
    {
        public string SettingName { get; private set; }
        public string PropertyName { get; private set; }
        public object NewValue { get; private set; }

        /// <summary>
        /// With no arguments, both names are empty strings and NewValue is null.
        /// </summary>
        public APUSettingChangedEventArgs(string settingName = "", string propertyName = "", Object newValue = null )
        {
            this.SettingName = settingName;
            this.PropertyName = propertyName;
            this.NewValue = newValue;
        }
    }
}
