/*
 * Wraps a non-null community string as a value object with equality by its text; ToString returns
 * the raw string, and SnmpContextV1 prints that string.
 */
using System;
using System.Collections.Generic;

namespace WELTERIX.Snmp.Definition;

public sealed class SnmpCommunity : IEquatable<SnmpCommunity>
{
    public static SnmpCommunity EMPTY = new SnmpCommunity(string.Empty);
    public static SnmpCommunity PUBLIC = new SnmpCommunity("public");

    /// <summary>
    /// Create SnmpCommunity from string value
    /// </summary>
    public static SnmpCommunity Create(string name)
    {
        // String == is ordinal and case-sensitive, so "public" returns the shared PUBLIC instance,
        // while "Public" or any other text builds a new one. Null falls through to the constructor
        // and throws there.
        if (name == PUBLIC.Value)
            return PUBLIC;
        return new SnmpCommunity(name);
    }

    public SnmpCommunity(string name)
    {
        // Because null is rejected here, ToString and Create's comparison never see a null Value.
        this.Value = name ?? throw new ArgumentNullException(nameof(name));
    }

    public string Value
    {
        get;
    }

    public override bool Equals(object obj) => Equals(obj as SnmpCommunity);

    public bool Equals(SnmpCommunity other) => other != null && this.Value == other.Value;

    public override int GetHashCode() => -1937169414 + EqualityComparer<string>.Default.GetHashCode(this.Value);

    public static bool operator ==(SnmpCommunity left, SnmpCommunity right) => EqualityComparer<SnmpCommunity>.Default.Equals(left, right);

    public static bool operator !=(SnmpCommunity left, SnmpCommunity right) => !(left == right);


    public override string ToString()
    {
        return this.Value;
    }
}
