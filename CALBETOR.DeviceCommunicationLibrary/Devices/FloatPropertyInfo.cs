namespace CALBETOR.DeviceCommunicationLibrary.Devices {
    /// <summary>
    /// This class defines a wrapper for information about a property of type float
    /// </summary>
    public class FloatPropertyInfo : PropertyInfo {

        /// <summary>
        /// Constructs a default float property info.
        /// </summary>
        public FloatPropertyInfo() {
            Value = 0.0f;
            DefaultValue = 0.0f;
            // MinValue and MaxValue are only stored; Value is never checked against them.
            MaxValue = float.MaxValue;
            MinValue = float.MinValue;
        }


        /// <summary>
        /// Constructs a float property info as a copy of the passed in prop info.
        /// </summary>
        /// <param name="propInfo">The property information to copy.</param>
        public FloatPropertyInfo(FloatPropertyInfo propInfo) : base(propInfo) {
            // base(propInfo) runs first and throws ArgumentNullException on null before these
            // dereferences.
            Value = propInfo.Value;
            DefaultValue = propInfo.DefaultValue;
            MaxValue = propInfo.MaxValue;
            MinValue = propInfo.MinValue;
        }


        /// <summary>
        /// Gets/Sets this standard float properties value.
        /// </summary>
        public float Value { get; set; }


        /// <summary>
        /// Gets/Sets this default value of this property.
        /// </summary>
        public float DefaultValue { get; set; }


        /// <summary>
        /// Gets/Sets the maximum value of this property.
        /// </summary>
        public float MaxValue { get; set; }


        /// <summary>
        /// Gets/Sets the minumum value of this property.
        /// </summary>
        public float MinValue { get; set; }


        /// <summary>
        /// Returns the value of the float as a string.
        /// </summary>
        /// <returns></returns>
        public override string ValueToString() {
            return Value.ToString();
        }
    }
}
