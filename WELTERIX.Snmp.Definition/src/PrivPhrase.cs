/*
 * Wraps a privacy phrase string in an immutable value object; Equals, == and the hash all depend
 * only on Value.
 */
using System;
using System.Collections.Generic;

namespace WELTERIX.Snmp.Definition;

public sealed class PrivPhrase : IEquatable<PrivPhrase>
{
    public static PrivPhrase EMPTY = new PrivPhrase(string.Empty);

    public PrivPhrase(string value)
    {
        // A null value is stored as it is; string equality and EqualityComparer hashing both
        // accept null, so such instances still compare and hash.
        this.Value = value;
    }

    public string Value
    {
        get;
    }

    public override bool Equals(object obj) => Equals(obj as PrivPhrase);
    public bool Equals(PrivPhrase other) => other != null && this.Value == other.Value;
    public override int GetHashCode() => -1937169414 + EqualityComparer<string>.Default.GetHashCode(this.Value);
    public static bool operator ==(PrivPhrase left, PrivPhrase right) => EqualityComparer<PrivPhrase>.Default.Equals(left, right);
    public static bool operator !=(PrivPhrase left, PrivPhrase right) => !(left == right);
}
