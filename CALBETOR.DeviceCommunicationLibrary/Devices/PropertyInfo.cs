using System;
using System.Linq;

namespace CALBETOR.DeviceCommunicationLibrary.Devices {
    /// <summary>
    /// This class defines common information found in all properties.  
    /// </summary>
    public class PropertyInfo {

        /// <summary>
        /// Builds a new property info with basic visibility and read only access.
        /// </summary>
        public PropertyInfo() {
            Name = string.Empty;
            Description = string.Empty;
            // Defaults are read-only access, basic visibility and no units.
            Access = PropertyAccess.ReadOnly;
            Visibility = PropertyVisibility.Basic;
            Units = PropertyUnits.None;
        }


        /// <summary>
        /// Builds a new property information from an existing propery info.
        /// </summary>
        /// <param name="propInfo">The propery information to duplicate.</param>
        public PropertyInfo(PropertyInfo propInfo) {
            if (propInfo == null) {
                throw new ArgumentNullException("propInfo");
            }
            // A shallow copy; the strings and enum values are shared or copied by value.
            Name = propInfo.Name;
            Description = propInfo.Description;
            Access = propInfo.Access;
            Visibility = propInfo.Visibility;
            Units = propInfo.Units;
        }


        /// <summary>
        /// Gets/Sets the name of this property.
        /// </summary>
        public string Name { get; set; }


        /// <summary>
        /// Gets/Sets the description of this property.  
        /// </summary>
        public string Description { get; set; }


        /// <summary>
        /// Gets/Sets the accessibility of this property.
        /// </summary>
        public PropertyAccess Access { get; set; }


        /// <summary>
        /// Gets/Sets the visibility of this property.
        /// </summary>
        public PropertyVisibility Visibility { get; set; }


        /// <summary>
        /// Gets/Sets the units for the property.
        /// </summary>
        public PropertyUnits Units { get; set; }


        /// <summary>
        /// Represents the value as a string for the property.
        /// </summary>
        /// <returns></returns>
        public virtual string ValueToString() {
            return String.Empty;
        }
    }
}
