using System.Linq;

namespace CALBETOR.DeviceCommunicationLibrary.Devices {
    /// <summary>
    /// This class defines a property info class for a generic type.
    /// 
    /// IMPORTANT - Generic classes do not work with XAML DataTemplating properly, because
    /// the type for the generic class is not known at run time by XAML, and there is no easy
    /// way to pass an actual type into a XAML style....consequently templating will fail
    /// to recognize the GenericPropertyInfo.
    /// </summary>
    /// <typeparam name="T">The type of the underlying value from the property.</typeparam>
    public class GenericPropertyInfo<T> : PropertyInfo {

        /// <summary>
        /// Constructs a default GenericPropertyInfo.
        /// </summary>
        public GenericPropertyInfo() {
            // For reference types T this leaves Value null.
            Value = default(T);
            DefaultValue = default(T);
        }


        /// <summary>
        /// Copy constructor for a Generic property.
        /// </summary>
        /// <param name="propInfo">The generic property to copy.</param>
        public GenericPropertyInfo(GenericPropertyInfo<T> propInfo)
            : base(propInfo) {
            Value = propInfo.Value;
            DefaultValue = propInfo.DefaultValue;
        }


        /// <summary>
        /// Gets/Sets the value associated with this property.
        /// </summary>
        public T Value { get; set; }


        /// <summary>
        /// Gets/Sets the default value associated with this property.
        /// </summary>
        public T DefaultValue { get; set; }


        /// <summary>
        /// Returns the value of the underlying type as a string.
        /// </summary>
        /// <returns></returns>
        public override string ValueToString() {
            // A reference type Value that is still null gives the empty text of PropertyInfo.
            return Value == null ? base.ValueToString() : Value.ToString();
        }
    }
}
