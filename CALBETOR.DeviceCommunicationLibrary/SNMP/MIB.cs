using System;
using System.Collections.Generic;
namespace CALBETOR.DeviceCommunicationLibrary.SNMP
{
    /// <summary>
    /// Represents a collection of MIB entries, such as "sysName" which means MIB.2.system.sysName  (OID = 1.3.6.1.2.1.1.5.0).
    /// </summary>
    /// <remarks>
    /// See <a href="http://www.ietf.org/rfc/rfc1213.txt">rfc1213</a> for a description of the MIB 2 tables.
    /// </remarks>
    public abstract class MIB
    {
        private Dictionary<string, MIBEntry> m_MibTable;

        /// <summary>
        /// Gets the mib table that maps an entry names to descptions and OIDs.
        /// </summary>
        /// <value>The mib table.</value>
        protected Dictionary<string, MIBEntry> MibTable
        {
            get
            {
                return m_MibTable;
            }
        }
        /// <summary>
        /// Adds the entry.
        /// </summary>
        /// <param name="entry">The entry.</param>
        protected void AddEntry(MIBEntry entry)
        {
            // Dictionary.Add throws ArgumentException when the name is already present, so each
            // name can be registered only once.
            MibTable.Add(entry.Name, entry);
        }
        /// <summary>
        /// Creates a new instance of the <see cref="MIB"/> class.
        /// </summary>
        public MIB()
        {
            m_MibTable = new Dictionary<string, MIBEntry>();
        }
        /// <summary>
        /// Gets the MIB entry with the specified name.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns>A MIBEntry object describing the specified MIB entry.</returns>
        /// <see cref="MIBEntry"/>
        public MIBEntry GetEntry(string name)
        {
            // The dictionary indexer throws KeyNotFoundException for an unknown name. Use
            // TryGetEntry to get null instead.
            return MibTable[name];
        }
        /// <summary>
        /// Tries to get the MIB entry with the specified name.  If it fails returns null.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns>
        /// A MIBEntry object describing the specified MIB entry.
        /// </returns>
        /// <see cref="MIBEntry"/>
        public MIBEntry TryGetEntry(string name)
        {
            MIBEntry entry;

            if (!MibTable.TryGetValue(name, out entry))
            {
                entry = null;
            }
            return entry;
        }
        /// <summary>
        /// Gets the OID for the specified MIB.  For example GetOID(sysName) would return an OID of 1.3.6.1.2.1.1.5.0.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns>An ObjectIdentifier object describing the OID for the MIB entry specified by name.</returns>
        /// <see cref="ObjectIdentifier"/>
        public ObjectIdentifier GetOID(string name)
        {
            ObjectIdentifier oid = null;
            // This splits only at the first dot. For example, "sysName.0" gives the entry
            // "sysName" and the suffix "0", which is then appended to the entry's OID.
            string[] names = name.Split(new char[] { '.' }, 2);

            if (names.Length >= 1)
            {
                // Split always returns at least one element, so this lookup always runs and throws
                // if the name is unknown.
                oid = GetEntry(names[0]).OID;
            }
            if (names.Length >= 2)
            {
                oid = oid.Add(names[1]);
            }
            return oid;
        }
    }
}
