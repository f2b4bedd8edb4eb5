namespace CALBETOR.DeviceCommunicationLibrary.Devices {
    /// <summary>
    /// This class defines the property information containing only a string value.
    /// </summary>
    public class StringPropertyInfo : PropertyInfo {

        /// <summary>
        /// Constructs a default string property info.
        /// </summary>
        public StringPropertyInfo() {
            Value = string.Empty;
            DefaultValue = string.Empty;
            // MaxLength is not enforced by the Value setter.
            MaxLength = int.MaxValue;
        }


        /// <summary>
        /// Constructs a string property info as a copy of the passed in prop info.
        /// </summary>
        /// <param name="propInfo">The property information to copy.</param>
        public StringPropertyInfo(StringPropertyInfo propInfo) : base(propInfo) {
            Value = propInfo.Value;
            DefaultValue = propInfo.DefaultValue;
            MaxLength = propInfo.MaxLength;
        }


        /// <summary>
        /// Gets/Sets this standard string properties value.
        /// </summary>
        public string Value { get; set; }


        /// <summary>
        /// Gets/Sets this default value of this property.
        /// </summary>
        public string DefaultValue { get; set; }


        /// <summary>
        /// Gets/Sets the maximum length of this string.
        /// </summary>
        public int MaxLength { get; set; }

        
        /// <summary>
        /// Returns the value of the string as a string.
        /// </summary>
        /// <returns></returns>
        public override string ValueToString() {
            // Returns Value itself, which can be null if it was set to null.
            return Value;
        }
    }
}
