/*
 * Builds, at construction, a name-keyed table of MIB entries covering the system group, the
 * interface group and trap notification identifiers. Each private Add method pairs a name, a
 * description, a dotted OID and a field data type into one MIBEntry and registers it. The SNMP
 * manager later looks these entries up by name: the message builder uses them to form request
 * OIDs, and incoming varbinds are matched against them by OID prefix. Every call happens inside
 * the constructor, so the table is complete before any caller can use the MIB.
 */
using System;
using System.Linq;

namespace CALBETOR.DeviceCommunicationLibrary.SNMP
{
    /// <summary>
    /// A set of MIBEntry objects that are generic, such as those defined in System and Interface groups
    /// </summary>
    public class GenericMIB : MIB
    {
        /// <summary>
        /// Builds the whole table before the instance is returned, so lookups such as
        /// GetOID("sysUpTime") or GetOID("linkDown") made by the manager and message builder find
        /// their entries.
        /// </summary>
        public GenericMIB()
        {
            AddSysDescr();
            AddSysObjectID();
            AddSysUpTime();
            AddSysContact();
            AddSysName();
            AddSysLocation();
            AddIfNumber();
            AddIfIndex();
            AddIfOperStatus();
            AddSnmpTrapOID();
            AddColdStart();
            AddWarmStart();
            AddLinkDown();
            AddLinkUp();
        }

        /// <summary>
        /// Adds the sys descr.
        /// </summary>
        private void AddSysDescr()
        {
            String name = "sysDescr";
            // Stores the object OID without an instance suffix: requests ask for "sysDescr.0",
            // while responses are recognised when their varbind OID begins with this base OID.
            ObjectIdentifier oid = new ObjectIdentifier("1.3.6.1.2.1.1.1");
            FieldDataTypes fieldType = FieldDataTypes.OctetString;
            MIBEntry m = new MIBEntry(name, "A textual description of the entity.", oid, fieldType);
            AddEntry(m);
        }

        /// <summary>
        /// Adds the sys object ID.
        /// </summary>
        private void AddSysObjectID()
        {
            String name = "sysObjectID";
            ObjectIdentifier oid = new ObjectIdentifier("1.3.6.1.2.1.1.2");
            // The value of sysObjectID is itself an OID, so responses for it are expected as an
            // OID field rather than text.
            FieldDataTypes fieldType = FieldDataTypes.ObjectIdentifier;
            MIBEntry m = new MIBEntry(name, "The vendor's authoritative identification of the network management subsystem contained in the entity. This value is allocated ithin the SMI enterprises subtree (1.3.6.1.4.1) and provides an easy and unambiguous means for determining 'what kind of box' is being managed.  For example, if vendor 'Flintstones, Inc.' was assigned the subtree 1.3.6.1.4.1.424242, it could assign the identifier 1.3.6.1.4.1.424242.1.1 to its 'Fred Router'.", oid, fieldType);
            AddEntry(m);
        }

        /// <summary>
        /// Adds the sys up time.
        /// </summary>
        private void AddSysUpTime()
        {
            String name = "sysUpTime";
            ObjectIdentifier oid = new ObjectIdentifier("1.3.6.1.2.1.1.3");
            // TimeTicks values reach the manager as a TimeField and are surfaced as a TimeSpan,
            // both in sysUpTime responses and as the device up time carried with link traps.
            FieldDataTypes fieldType = FieldDataTypes.TimeTicks;
            MIBEntry m = new MIBEntry(name, "The time since the network management portion of the system was last re-initialized.", oid, fieldType);
            // Writes into MibTable under m.Name directly instead of calling AddEntry; the manager
            // still finds this entry by the key "sysUpTime".
            this.MibTable.Add(m.Name, m);
        }

        /// <summary>
        /// Adds the sys contact.
        /// </summary>
        private void AddSysContact()
        {
            String name = "sysContact";
            ObjectIdentifier oid = new ObjectIdentifier("1.3.6.1.2.1.1.4");
            FieldDataTypes fieldType = FieldDataTypes.OctetString;
            MIBEntry m = new MIBEntry(name, "The textual identification of the contact person for this managed node, together with information on how to contact this person.", oid, fieldType);
            AddEntry(m);
        }

        /// <summary>
        /// Adds the sys name.
        /// </summary>
        private void AddSysName()
        {
            String name = "sysName";
            ObjectIdentifier oid = new ObjectIdentifier("1.3.6.1.2.1.1.5");
            FieldDataTypes fieldType = FieldDataTypes.OctetString;
            MIBEntry m = new MIBEntry(name, "An administratively-assigned name for this managed node.", oid, fieldType);
            AddEntry(m);
        }

        /// <summary>
        /// Adds the sys location.
        /// </summary>
        private void AddSysLocation()
        {
            String name = "sysLocation";
            ObjectIdentifier oid = new ObjectIdentifier("1.3.6.1.2.1.1.6");
            FieldDataTypes fieldType = FieldDataTypes.OctetString;
            MIBEntry m = new MIBEntry(name, "The physical location of this node (e.g., 'telephone closet, 3rd floor').", oid, fieldType);
            AddEntry(m);
        }

        /// <summary>
        /// Adds the IF number.
        /// </summary>
        private void AddIfNumber()
        {
            String name = "ifNumber";
            ObjectIdentifier oid = new ObjectIdentifier("1.3.6.1.2.1.2.1");
            // Integer type matches how the manager reads the reply: an IntegerField cast to int
            // and raised through the ifNumber event.
            FieldDataTypes fieldType = FieldDataTypes.Integer;
            MIBEntry m = new MIBEntry(name, "The number of network interfaces (regardless of their current state) present on this system.", oid, fieldType);
            AddEntry(m);
        }

        /// <summary>
        /// Adds the IF index.
        /// </summary>
        private void AddIfIndex()
        {
            String name = "ifIndex";
            // Column OID of the interface table; in a trap, a varbind starting with this prefix
            // supplies the interface index reported with link up or down.
            ObjectIdentifier oid = new ObjectIdentifier("1.3.6.1.2.1.2.2.1.1");
            FieldDataTypes fieldType = FieldDataTypes.Integer;
            MIBEntry m = new MIBEntry(name, "A unique value, greater than zero, for each interface.", oid, fieldType);
            AddEntry(m);
        }

        /// <summary>
        /// Adds the IF oper status.
        /// </summary>
        private void AddIfOperStatus()
        {
            String name = "ifOperStatus";
            // Also a table column: requests append the interface index, so index 3 becomes
            // 1.3.6.1.2.1.2.2.1.8.3, and the response handler reads the last subidentifier, 3,
            // back as the interface index.
            ObjectIdentifier oid = new ObjectIdentifier("1.3.6.1.2.1.2.2.1.8");
            FieldDataTypes fieldType = FieldDataTypes.Integer;
            MIBEntry m = new MIBEntry(name, "The current operational state of the interface. ", oid, fieldType);
            AddEntry(m);
        }

        /// <summary>
        /// Add snmpTrapOID entry to MIB
        /// </summary>
        private void AddSnmpTrapOID()
        {
            String name = "snmpTrapOID";
            // In a received trap, this varbind's value is the notification OID, which is then
            // compared against the linkDown and linkUp entries below.
            ObjectIdentifier oid = new ObjectIdentifier("1.3.6.1.6.3.1.1.4.1");
            FieldDataTypes fieldType = FieldDataTypes.ObjectIdentifier;
            MIBEntry m = new MIBEntry(name, "The authoritative identification of the notification currently being sent.", oid, fieldType);
            AddEntry(m);
        }

        /// <summary>
        /// Add coldStart entry to MIB
        /// </summary>
        private void AddColdStart()
        {
            String name = "coldStart";
            ObjectIdentifier oid = new ObjectIdentifier("1.3.6.1.6.3.1.1.5.1");
            // Notification entries hold OIDs that appear as values of the snmpTrapOID varbind, not
            // as variables to read, hence the ObjectIdentifier type.
            FieldDataTypes fieldType = FieldDataTypes.ObjectIdentifier;
            MIBEntry m = new MIBEntry(name, "A coldStart trap signifies that the SNMP entity is reinitializing itself and that its configuration may have been altered.", oid, fieldType);
            AddEntry(m);
        }

        /// <summary>
        /// Add warmStart entry to MIB
        /// </summary>
        private void AddWarmStart()
        {
            String name = "warmStart";
            ObjectIdentifier oid = new ObjectIdentifier("1.3.6.1.6.3.1.1.5.2");
            FieldDataTypes fieldType = FieldDataTypes.ObjectIdentifier;
            MIBEntry m = new MIBEntry(name, "A warmStart trap signifies that the SNMP entity is reinitializing itself such that its configuration is unaltered.", oid, fieldType);
            AddEntry(m);
        }

        /// <summary>
        /// Add linkDown entry to MIB
        /// </summary>
        private void AddLinkDown()
        {
            String name = "linkDown";
            // A trap whose snmpTrapOID value begins with this OID is treated as a link going down
            // and raises the link-down event.
            ObjectIdentifier oid = new ObjectIdentifier("1.3.6.1.6.3.1.1.5.3");
            FieldDataTypes fieldType = FieldDataTypes.ObjectIdentifier;
            MIBEntry m = new MIBEntry(name, "A linkDown trap signifies that the SNMP entity has detected that one of its communication links is about to enter the down state from some other state.", oid, fieldType);
            AddEntry(m);
        }

        /// <summary>
        /// Add linkUp entry to MIB
        /// </summary>
        private void AddLinkUp()
        {
            String name = "linkUp";
            // A trap whose snmpTrapOID value begins with this OID sets the link state to up and
            // raises the link-up event.
            ObjectIdentifier oid = new ObjectIdentifier("1.3.6.1.6.3.1.1.5.4");
            FieldDataTypes fieldType = FieldDataTypes.ObjectIdentifier;
            MIBEntry m = new MIBEntry(name, "A linkUp trap signifies that the SNMP entity has detected that one of its communication links left the down state and transitioned into some other state.", oid, fieldType);
            AddEntry(m);
        }

        /// <summary>
        /// Add authenticationFailure entry to MIB
        /// </summary>
        private void AddAuthenticationFailure()
        {
            String name = "authenticationFailure";
            // Fifth identifier in the same notification subtree as coldStart, warmStart, linkDown
            // and linkUp, following their pattern of one step per trap.
            ObjectIdentifier oid = new ObjectIdentifier("1.3.6.1.6.3.1.1.5.5");
            FieldDataTypes fieldType = FieldDataTypes.ObjectIdentifier;
            MIBEntry m = new MIBEntry(name, "An authenticationFailure trap signifies that the SNMP entity has received a protocol message that is not properly authenticated.", oid, fieldType);
            AddEntry(m);
        }
    }
}
