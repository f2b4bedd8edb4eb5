namespace CALBETOR.DeviceCommunicationLibrary.Devices {
    /// <summary>
    /// This class defines a wrapper for information about a property of type Integer
    /// </summary>
    public class IntegerPropertyInfo : PropertyInfo {

        /// <summary>
        /// Constructs a default integer property info.
        /// </summary>
        public IntegerPropertyInfo() {
            Value = 0;
            DefaultValue = 0;
            // The limits are informational; the Value setter does not enforce them.
            MaxValue = int.MaxValue;
            MinValue = int.MinValue;
        }


        /// <summary>
        /// Constructs a integer property info as a copy of the passed in prop info.
        /// </summary>
        /// <param name="propInfo">The property information to copy.</param>
        public IntegerPropertyInfo(IntegerPropertyInfo propInfo) : base(propInfo) {
            // A null argument is rejected by the base copy constructor before this runs.
            Value = propInfo.Value;
            DefaultValue = propInfo.DefaultValue;
            MaxValue = propInfo.MaxValue;
            MinValue = propInfo.MinValue;
        }


        /// <summary>
        /// Gets/Sets this standard integer properties value.
        /// </summary>
        public int Value { get; set; }


        /// <summary>
        /// Gets/Sets this default value of this property.
        /// </summary>
        public int DefaultValue { get; set; }


        /// <summary>
        /// Gets/Sets the maximum value of this property.
        /// </summary>
        public int MaxValue { get; set; }


        /// <summary>
        /// Gets/Sets the minumum value of this property.
        /// </summary>
        public int MinValue { get; set; }


        /// <summary>
        /// Returns the value of the integer as a string.
        /// </summary>
        /// <returns></returns>
        public override string ValueToString() {
            return Value.ToString();
        }
    }
}
