/*
 * Holds an ActiveConnect mode and its default, both starting at ActiveConnect.None. ValueToString
 * shows the mode's name through the StringValue lookup, and the copy constructor builds a second
 * holder with the same value and default.
 */
using CALBETOR.DeviceCommunicationLibrary.Devices;

namespace CALBETOR.DeviceCommunicationLibrary.XPort {
    public class ActiveConnectPropertyInfo : PropertyInfo {
        public ActiveConnect Value { get; set; }
        public ActiveConnect DefaultValue { get; set; }

        public ActiveConnectPropertyInfo() {
            Value = ActiveConnect.None;
            DefaultValue = ActiveConnect.None;
        }

        public ActiveConnectPropertyInfo(ActiveConnectPropertyInfo propInfo)
            : base(propInfo) {
            Value = propInfo.Value;
            DefaultValue = propInfo.DefaultValue;
        }

        public override string ValueToString() {
            return Value.StringValue();
        }
    }
}
