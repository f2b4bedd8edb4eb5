namespace CALBETOR.DeviceCommunicationLibrary.SNMP
{
    /// <summary>
    /// Provides a base class for primitive SNMP fields.
    /// </summary>
    public abstract class PrimitiveField : Field
    {
        /// <summary>
        /// Makes a new primitive field object.
        /// </summary>
        /// <remarks>This is a factory method to create a new primitive field object.  Only primitive fields are supported</remarks>
        /// <param name="type">The field type.</param>
        /// <returns>A new PrimitiveField object as specified by type.</returns>
        public static PrimitiveField MakeNewPrimitiveField(FieldDataTypes type)
        {
            PrimitiveField field = null;
            switch (type)
            {
                case FieldDataTypes.Integer:
                    field = new IntegerField();
                    break;
                case FieldDataTypes.OctetString:
                    field = new StringField();
                    break;
                case FieldDataTypes.Null:
                    field = new NullField();
                    break;
                case FieldDataTypes.ObjectIdentifier:
                    field = new OIDField();
                    break;
                case FieldDataTypes.TimeTicks:
                    field = new TimeField();
                    break;
                default:
                    // Types not handled here become an UnsupportedField with empty content instead
                    // of throwing, so decoding can carry on past unknown value types.
                    field = new UnsupportedField(new byte[0], type);
                    break;
            }
            return field;
        }

        /// <summary>
        /// Prevents a default instance of the <see cref="PrimitiveField"/> class from being created.
        /// </summary>
        protected PrimitiveField() : base()
        {
        }
    }
}
