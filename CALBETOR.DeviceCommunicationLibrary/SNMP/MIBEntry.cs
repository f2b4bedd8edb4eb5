using System;
namespace CALBETOR.DeviceCommunicationLibrary.SNMP
{
    /// <summary>
    /// Represents a MIB entry (data field) such as sysName (OID of 1.3.6.1.2.1.1.5.0).
    /// </summary>
    public class MIBEntry
    {
        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name { get; private set; }
        /// <summary>
        /// Gets the description.
        /// </summary>
        /// <value>The description.</value>
        public string Description { get; private set; }
        /// <summary>
        /// Gets the object identifier.
        /// </summary>
        /// <value>The object identifier.</value>
        public ObjectIdentifier OID { get; private set; }
        /// <summary>
        /// Gets the type of the data.
        /// </summary>
        /// <value>The type of the data.</value>
        public FieldDataTypes Type { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="MIBEntry"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="description">The description.</param>
        /// <param name="oid">The oid.</param>
        /// <param name="type">The type.</param>
        public MIBEntry(string name, string description, ObjectIdentifier oid, FieldDataTypes type)
        {
            // The values are stored as given, with no null or format checks. Name becomes the
            // dictionary key in MIB.AddEntry.
            Name = name;
            Description = description;
            OID = oid;
            Type = type;
        }
    }
}
