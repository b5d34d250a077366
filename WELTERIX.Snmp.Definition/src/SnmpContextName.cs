/*
 * Wraps a context name string as a value object compared and hashed by its text; ToString returns
 * the text unchanged, and SnmpContextV3 includes it in its own ToString.
 */
using System;
using System.Collections.Generic;

namespace WELTERIX.Snmp.Definition;

public sealed class SnmpContextName : IEquatable<SnmpContextName>
{
    public static SnmpContextName EMPTY = new SnmpContextName(string.Empty);

    public SnmpContextName(string name)
    {
        // The name is stored as it is, so Value and ToString can be null; equality and hashing
        // still accept a null name.
        this.Value = name;
    }

    public string Value
    {
        get;
    }

    public override bool Equals(object obj) => Equals(obj as SnmpContextName);
    public bool Equals(SnmpContextName other) => other != null && this.Value == other.Value;
    public override int GetHashCode() => -1937169414 + EqualityComparer<string>.Default.GetHashCode(this.Value);
    public static bool operator ==(SnmpContextName left, SnmpContextName right) => EqualityComparer<SnmpContextName>.Default.Equals(left, right);
    public static bool operator !=(SnmpContextName left, SnmpContextName right) => !(left == right);
    public override string ToString()
    {
        return this.Value;
    }

}
