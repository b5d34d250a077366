using WELTERIX.Snmp.Definition;
using WELTERIX.Tools.Collections;
using System;
using System.Collections.Generic;

namespace WELTERIX.Snmp.Definition
{
    /// <summary>
    /// Bindings backed by HashSetCollection. Equality and hash come entirely from that collection,
    /// so two instances are equal exactly when their backing collections are.
    /// </summary>
    public sealed class VarBindCollection : IEquatable<VarBindCollection>, IEnumerable<IVarBind>
    {

        private readonly HashSetCollection<IVarBind> _Items;
        public VarBindCollection(IEnumerable<IVarBind> items)
        {
            _Items = new HashSetCollection<IVarBind>(items);
        }

        /// <summary>
        /// Lets callers write new VarBindCollection(a, b) without building an array first.
        /// </summary>
        public VarBindCollection(params IVarBind[] items)
        {
            _Items = new HashSetCollection<IVarBind>(items);
        }

        public IEnumerator<IVarBind> GetEnumerator()
        {
            return _Items.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return _Items.GetEnumerator();
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as VarBindCollection);
        }

        /// <summary>
        /// A null argument gives false. Otherwise comparison is delegated to the Equals of
        /// HashSetCollection.
        /// </summary>
        public bool Equals(VarBindCollection other)
        {
            return other != null && 
                EqualityComparer<HashSetCollection<IVarBind>>.Default.Equals(_Items, other._Items);
        }

        public override int GetHashCode()
        {
            return _Items.GetHashCode();
        }

        /// <summary>
        /// Goes through EqualityComparer, so two nulls compare equal and a single null compares
        /// unequal without throwing.
        /// </summary>
        public static bool operator ==(VarBindCollection left, VarBindCollection right)
        {
            return EqualityComparer<VarBindCollection>.Default.Equals(left, right);
        }

        public static bool operator !=(VarBindCollection left, VarBindCollection right)
        {
            return !(left == right);
        }

        /// <summary>
        /// Variables builder.
        /// </summary>
        public class Builder
        {
            /// <summary>
            /// The list keeps nulls and repeats exactly as added. What survives is decided when
            /// Build hands the list to HashSetCollection.
            /// </summary>
            private List<IVarBind> _VarBinds = new List<IVarBind>();

            /// <summary>
            /// Add new Variable to the list. If null is passed null variable is added.
            /// </summary>
            /// <param name="varBind">Variable to add</param>
            /// <returns>Itself</returns>
            public Builder Add(IVarBind varBind)
            {
                _VarBinds.Add(varBind);
                return this;
            }

            /// <summary>
            /// Add new range of variables to the list.
            /// </summary>
            /// <param name="varBinds">Variable to add</param>
            /// <returns>Itself</returns>
            public Builder AddRange(IEnumerable<IVarBind> varBinds)
            {
               // Throws if varBinds itself is null, but the elements may be null.
               _VarBinds.AddRange(varBinds);
                return this;
            }

            /// <summary>
            /// Clears the list.
            /// </summary>
            /// <returns>Itself</returns>
            public Builder Clear()
            {
                _VarBinds.Clear();
                return this;
            }

            /// <summary>
            /// Builds new <see cref="VarBindCollection"/> at the time.
            /// </summary>
            /// <returns>List of variables.</returns>
            public VarBindCollection Build()
            {
                // Can be called more than once. Each call wraps the current list in a new
                // collection, and the builder stays usable afterwards.
                return new VarBindCollection(_VarBinds);
            }
        }
    }

}
