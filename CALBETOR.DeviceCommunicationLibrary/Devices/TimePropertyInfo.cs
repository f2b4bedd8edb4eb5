using System;

namespace CALBETOR.DeviceCommunicationLibrary.Devices {
    /// <summary>
    /// This class defines a wrapper for information about a property of type TimeSpan
    /// </summary>
	public class TimePropertyInfo : PropertyInfo {

        /// <summary>
        /// Constructs a default TimeSpan property info.
        /// </summary>
		public TimePropertyInfo() {
			// Defaults to zero duration; MinValue and MaxValue cover the full TimeSpan range and
			// are not enforced.
			Value = TimeSpan.FromTicks(0);
			DefaultValue = TimeSpan.FromTicks(0);
			MaxValue = TimeSpan.MaxValue;
			MinValue = TimeSpan.MinValue;
		}


        /// <summary>
        /// Constructs a TimeSpan property info as a copy of the passed in prop info.
        /// </summary>
        /// <param name="propInfo">The property information to copy.</param>
		public TimePropertyInfo(TimePropertyInfo propInfo) : base(propInfo) {
            Value = propInfo.Value;
            DefaultValue = propInfo.DefaultValue;
			MaxValue = propInfo.MaxValue;
			MinValue = propInfo.MinValue;
		}


        /// <summary>
        /// Gets/Sets this standard TimeSpan properties value.
        /// </summary>
		public TimeSpan Value { get; set; }


        /// <summary>
        /// Gets/Sets this default value of this property.
        /// </summary>
		public TimeSpan DefaultValue { get; set; }


        /// <summary>
        /// Gets/Sets the maximum value of this property.
        /// </summary>
		public TimeSpan MaxValue { get; set; }


        /// <summary>
        /// Gets/Sets the minumum value of this property.
        /// </summary>
		public TimeSpan MinValue { get; set; }


        /// <summary>
        /// Returns the value of the TimeSpan as a string.
        /// </summary>
        /// <returns></returns>
        public override string ValueToString() {
            return Value.ToString();
        }
	}
}
