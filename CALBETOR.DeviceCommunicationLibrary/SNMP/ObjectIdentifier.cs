using System;
using System.Collections.Generic;
using System.Text;
namespace CALBETOR.DeviceCommunicationLibrary.SNMP
{
    /// <summary>
    /// Represents an SNMP Object Identifier.
    /// </summary>
    /// <remarks>
    /// An OID is a series of integers used to identify a specific value in a hierarchial tree of values, such as 0.0.
    /// </remarks>
    public class ObjectIdentifier : IComparable<ObjectIdentifier>
    {
        /// <summary>
        /// By the checks in the constructors, the list always has at least two components. Add only
        /// appends and never shrinks it.
        /// </summary>
        private List<UInt32> m_arrOID;

        private List<UInt32> InternalOIDArray
        {
            get { return m_arrOID; }
            set { m_arrOID = value; }
        }
        /// <summary>
        /// Gets the number of octets in the OID.
        /// </summary>
        /// <value>The count of the ids.</value>
        public int Count
        {
            get { return InternalOIDArray.Count; }
        }
        /// <summary>
        /// Gets the <see cref="System.UInt32"/> at the specified I.
        /// </summary>
        /// <value></value>
        public UInt32 this[int i]
        {
            get { return InternalOIDArray[i]; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ObjectIdentifier"/> class.
        /// </summary>
        public ObjectIdentifier()
        {
            InternalOIDArray = new List<uint>();

            //Set the mandatory initial values in the array
            InternalOIDArray.Add(0x00);
            InternalOIDArray.Add(0x00);
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="ObjectIdentifier"/> class using an array of integers.
        /// </summary>
        /// <param name="arrOID">The arr of OID octets.</param>
        public ObjectIdentifier(UInt32[] arrOID)
        {
            InternalOIDArray = new List<uint>();

            FromArray(arrOID);
        }
        private void FromArray(UInt32[] arrOID)
        {
            if (arrOID == null)
            {
                throw new ArgumentNullException("arrOID");
            }
            if (arrOID.Length < 2)
            {
                throw new SNMPException("OIDs Must have at least 2 components");
            }
            // The first two components are range-checked because the encoding packs them together
            // into a single value.
            if (arrOID[0] > 2 || arrOID[1] > 39)
            {
                throw new SNMPException("Invalid Object Identifier.  The first OID octet must be <= 2 and the second octet must be <= 39");
            }

            InternalOIDArray.Clear();
            for (int i = 0; i < arrOID.Length; i++)
            {
                InternalOIDArray.Add(arrOID[i]);
            }
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="ObjectIdentifier"/> class using a string
        /// </summary>
        /// <param name="strOid">The string.</param>
        public ObjectIdentifier(string strOid)
        {
            InternalOIDArray = new List<uint>();

            FromString(strOid);
        }
        private void FromString(string strOID)
        {
            // UInt32.Parse throws on empty or non-numeric parts, so "1..3" or a trailing dot fails
            // before FromArray runs.
            string[] strValues = strOID.Split(new char[] { '.' });
            UInt32[] arrOID = new UInt32[strValues.Length];//according to RFC1157, there is no restriction on the number of octets

            for(int i =0; i < arrOID.Length; i++)
            {
                arrOID[i] = UInt32.Parse(strValues[i]);
            }

            FromArray(arrOID);
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="ObjectIdentifier"/> class.
        /// </summary>
        /// <param name="oid">The oid.</param>
        public ObjectIdentifier(ObjectIdentifier oid)
        {
            // The list is copied, so changing the new instance never changes the source. Add and
            // RemoveLast depend on this.
            InternalOIDArray = new List<uint>(oid.InternalOIDArray);
        }
        /// <summary>
        /// Adds the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>A new ObjectIdentifier object with the value added.s</returns>
        public ObjectIdentifier Add(UInt32 value)
        {
            // Add returns a new identifier and leaves this one unchanged.
            ObjectIdentifier oid = new ObjectIdentifier(this);
            oid.InternalOIDArray.Add(value);
            return oid;
        }
        /// <summary>
        /// Adds the specified string value.
        /// </summary>
        /// <param name="strOID">The string value.</param>
        /// <returns>A new ObjectIdentifier obejct with the value added.</returns>
        public ObjectIdentifier Add(string strOID)
        {
            ObjectIdentifier id = new ObjectIdentifier(this);
            string[] strValues = strOID.Split(new char[] { '.' });

            for (int i = 0; i < strValues.Length; i++)
            {
                // The appended parts are not checked against the first-two-component rule. They
                // only extend the identifier.
                id.InternalOIDArray.Add(UInt32.Parse(strValues[i]));
            }
            return id;
        }
        /// <summary>
        /// Adds the specified array of values.
        /// </summary>
        /// <param name="arrOID">The arr of OID values.</param>
        /// <returns>A new ObjectIdentifier object with the values added.</returns>
        public ObjectIdentifier Add(UInt32[] arrOID)
        {
            ObjectIdentifier id = new ObjectIdentifier(this);
            for (int i = 0; i < arrOID.Length; i++)
            {
                id.InternalOIDArray.Add(arrOID[i]);
            }
            return id;
        }
        /// <summary>
        /// Removes 'n' integers from the identifier.
        /// </summary>
        /// <remarks>
        /// This is used during message processing to determine the root of an OID and the remainder.
        /// </remarks>
        /// <param name="number">The number of values to remove from the identifier.</param>
        /// <returns>A new ObjectIdentifier with the specified number of values removed from the end.</returns>
        public ObjectIdentifier RemoveLast(int number)
        {
            if (number < 0)
            {
                throw new ArgumentOutOfRangeException("number");
            }
            // For example, with 5 components, RemoveLast(3) leaves 2 and succeeds, while
            // RemoveLast(4) would leave 1 and throws.
            if (InternalOIDArray.Count - number < 2)
            {
                throw new SNMPException("OIDs Must have at least 2 components");
            }
            ObjectIdentifier oid = new ObjectIdentifier(this);
            oid.InternalOIDArray.RemoveRange(InternalOIDArray.Count - number, number);
            return oid;
        }
        /// <summary>
        /// Determines whether the object identifier begins with the specified Object Identifier.
        /// </summary>
        /// <remarks>
        /// This is used during message processing to find a specified OID (or OID root).
        /// </remarks>
        /// <param name="oid">The OID.</param>
        /// <returns>
        /// 	<c>true</c> if the object identifier begins with the specified OID.; otherwise, <c>false</c>.
        /// </returns>
        public bool BeginsWith(ObjectIdentifier oid)
        {
            bool IDMatchesSoFar;

            // A prefix longer than this identifier can never match, so the answer is false without
            // comparing anything.
            if (oid.Count <= Count)
            {
                IDMatchesSoFar = true;
                for (int i = 0; i < oid.Count; i++)
                {
                    if (oid[i] != this[i])
                    {
                        IDMatchesSoFar = false;
                        break;
                    }
                }
            }
            else
            {
                IDMatchesSoFar = false;
            }
            return IDMatchesSoFar;
        }
        /// <summary>
        /// Returns an array version of the OID.
        /// </summary>
        /// <returns>An array of UInt32 values (actually OID octets).</returns>
        public UInt32[] ToArray()
        {
            return InternalOIDArray.ToArray();
        }
        /// <summary>
        /// Returns this instance as a string.
        /// </summary>
        /// <returns>An human readable string version of the object identifier.</returns>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder(32);

            for (int i = 0; i < InternalOIDArray.Count; i++)
            {
                sb.Append(m_arrOID[i]);
                sb.Append('.');
            }
            // This removes the trailing dot. It is safe because there are always at least two
            // components.
            sb.Remove(sb.Length - 1, 1);

            return sb.ToString();
        }
        /// <summary>
        /// Compares to.
        /// </summary>
        /// <param name="other">The other.</param>
        /// <returns></returns>
        public int CompareTo(ObjectIdentifier other)
        {
            return Comparison(this, other);
        }
        /// <summary>
        /// Determines whether the specified <see cref="System.Object"/> is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="System.Object"/> to compare with this instance.</param>
        /// <returns>
        /// <c>true</c> if the specified <see cref="System.Object"/> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            return ((obj is ObjectIdentifier) && Comparison(this, (ObjectIdentifier)obj) == 0);
        }
        /// <summary>
        /// Equalses the specified OID.
        /// </summary>
        /// <param name="oid">The OID.</param>
        /// <returns></returns>
        public bool Equals(ObjectIdentifier oid)
        {
            return Comparison(this, oid) == 0;
        }
        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.
        /// </returns>
        public override int GetHashCode()
        {
            int hashValue = 0;
            for (int i = 0; i < Count; i++)
            {
                // The hash weights each component by its position, so "1.2" and "2.1" hash
                // differently. Equal identifiers always give equal hashes.
                hashValue += ((int)this[i]) * (i + 1);
            }

            return hashValue;
        }
        /// <summary>
        /// Comparisons the specified LHS.
        /// </summary>
        /// <param name="lhs">The LHS.</param>
        /// <param name="rhs">The rhs.</param>
        /// <returns></returns>
        public static int Comparison(ObjectIdentifier lhs, ObjectIdentifier rhs)
        {
            // Null sorts before any identifier, and two nulls are equal, so the operators can take
            // null on either side.
            if (object.ReferenceEquals(lhs, null))
            {
                if (object.ReferenceEquals(rhs, null))
                {
                    return 0;
                }
                else
                {
                    return -1;
                }
            }
            else if (object.ReferenceEquals(rhs, null))
            {
                return 1;
            }
            for (int i = 0; i < lhs.Count && i < rhs.Count; i++)
            {
                if (lhs[i] != rhs[i])
                {
                    return lhs[i].CompareTo(rhs[i]);
                }
            }
            // When all shared components match, the shorter identifier sorts first. For example,
            // 1.3.6 is less than 1.3.6.1.
            return lhs.Count.CompareTo(rhs.Count);
        }
        /// <summary>
        /// Implements the operator &lt;.
        /// </summary>
        /// <param name="lhs">The LHS.</param>
        /// <param name="rhs">The rhs.</param>
        /// <returns>The result of the operator.</returns>
        public static bool operator <(ObjectIdentifier lhs, ObjectIdentifier rhs)
        {
            return Comparison(lhs, rhs) < 0;
        }

        /// <summary>
        /// Implements the operator &gt;.
        /// </summary>
        /// <param name="lhs">The LHS.</param>
        /// <param name="rhs">The rhs.</param>
        /// <returns>The result of the operator.</returns>
        public static bool operator >(ObjectIdentifier lhs, ObjectIdentifier rhs)
        {
            return Comparison(lhs, rhs) > 0;
        }
        /// <summary>
        /// Implements the operator ==.
        /// </summary>
        /// <param name="lhs">The LHS.</param>
        /// <param name="rhs">The rhs.</param>
        /// <returns>The result of the operator.</returns>
        public static bool operator ==(ObjectIdentifier lhs, ObjectIdentifier rhs)
        {
            return Comparison(lhs, rhs) == 0;
        }
        /// <summary>
        /// Implements the operator !=.
        /// </summary>
        /// <param name="lhs">The LHS.</param>
        /// <param name="rhs">The rhs.</param>
        /// <returns>The result of the oeprator.</returns>
        public static bool operator !=(ObjectIdentifier lhs, ObjectIdentifier rhs)
        {
            return Comparison(lhs, rhs) != 0;
        }
        /// <summary>
        /// Implements the operator &lt;=.
        /// </summary>
        /// <param name="lhs">The LHS.</param>
        /// <param name="rhs">The rhs.</param>
        /// <returns>The result of the operator.</returns>
        public static bool operator <=(ObjectIdentifier lhs, ObjectIdentifier rhs)
        {
            return Comparison(lhs, rhs) <= 0;
        }
        /// <summary>
        /// Implements the operator &gt;=.
        /// </summary>
        /// <param name="lhs">The LHS.</param>
        /// <param name="rhs">The rhs.</param>
        /// <returns>The result of the operator.</returns>
        public static bool operator >=(ObjectIdentifier lhs, ObjectIdentifier rhs)
        {
            return Comparison(lhs, rhs) >= 0;
        }
    }
}
