/*
 * Wraps a non-null user name as a value object compared and hashed by its text; ToString returns
 * the name, which SnmpContextV3 prints after "V3".
 */
using System;
using System.Collections.Generic;

namespace WELTERIX.Snmp.Definition;

public sealed class SnmpUser : IEquatable<SnmpUser>
{
    public static SnmpUser EMPTY = new SnmpUser(string.Empty);

    public SnmpUser(string name)
    {
        // Null throws ArgumentNullException here, so Value, equality and ToString never see a null
        // name.
        this.Value = name ?? throw new ArgumentNullException(nameof(name));
    }

    public string Value
    {
        get;
    }

    public override bool Equals(object obj) => Equals(obj as SnmpUser);
    public bool Equals(SnmpUser other) => other != null && this.Value == other.Value;
    public override int GetHashCode() => -1937169414 + EqualityComparer<string>.Default.GetHashCode(this.Value);
    public static bool operator ==(SnmpUser left, SnmpUser right) => EqualityComparer<SnmpUser>.Default.Equals(left, right);
    public static bool operator !=(SnmpUser left, SnmpUser right) => !(left == right);
    public override string ToString()
    {
        return this.Value;
    }
}
