/*
 * SNMP variable binding: an Oid with its OidValue, stored in an immutable struct. Equality
 * compares both parts through EqualityComparer.Default, and the hash code combines the same two
 * parts, so equal bindings hash alike. EMPTY and the one-argument constructor use OidValue.Null
 * for the value.
 */
using WELTERIX.Snmp.Definition;
using System;
using System.Collections.Generic;

namespace WELTERIX.Snmp.Definition
{
    public struct VarBind : IEquatable<VarBind>, IVarBind
    {
        public static VarBind EMPTY = new VarBind(Oid.EMPTY, OidValue.Null);

        public VarBind(Oid oid, OidValue value)
        {
            Oid = oid;
            Value = value;
        }

        public VarBind(Oid oid) : this(oid, OidValue.Null)
        {

        }

        public static VarBind CreateWithHexValue(string oid, string hexValue)
        {
            return new VarBind(Oid.Create(oid), OidValue.CreateFromHex(hexValue));
        }

        public Oid Oid { get; }

        public OidValue Value { get; }

        /// <summary>
        /// Only a boxed VarBind can be equal here; another IVarBind implementation with the same
        /// OID and value gives false.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is VarBind other)
            {
                return this.Equals(other);
            }
            return false;
        }

        public bool Equals(VarBind other)
        {return
                EqualityComparer<Oid>.Default.Equals(Oid, other.Oid) &&
                EqualityComparer<OidValue>.Default.Equals(Value, other.Value);
        }

        public override string ToString()
        {
            return $"{Oid}:{Value}";
        }

        /// <summary>
        /// Compares any IVarBind implementation by OID and value; a null argument gives false.
        /// </summary>
        public bool Equals(IVarBind other)
        {
            return other == null ? false :
                EqualityComparer<Oid>.Default.Equals(Oid, other.Oid) &&
                EqualityComparer<OidValue>.Default.Equals(Value, other.Value);
        }


        /// <summary>
        /// Starts from a fixed seed and, for each part, multiplies and adds its hash in unchecked
        /// int arithmetic, so overflow wraps around.
        /// </summary>
        public override int GetHashCode()
        {
            var hashCode = 1149476645;
            hashCode = hashCode * -1521134295 + EqualityComparer<Oid>.Default.GetHashCode(Oid);
            hashCode = hashCode * -1521134295 + EqualityComparer<OidValue>.Default.GetHashCode(Value);
            return hashCode;
        }

        public static bool operator ==(VarBind left, VarBind right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(VarBind left, VarBind right)
        {
            return !(left == right);
        }

    }

}
