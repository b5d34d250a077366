/*
 * An object identifier kept as an array of unsigned sub-identifiers, built from that array or from
 * dotted text, with value equality so it can serve as a dictionary or set key; equality, the hash
 * and the dotted text all come from the same array.
 */
using System;
using System.Linq;

namespace WELTERIX.Snmp.Definition;

/// <summary>
/// Object identifier held as its sub-identifiers; equal when every sub-identifier matches.
/// </summary>
public sealed class Oid : IEquatable<Oid>
{
    public static Oid EMPTY = new Oid(Array.Empty<uint>());

    private Oid(uint[] value)
    {
        this.Value = value ?? throw new ArgumentNullException(nameof(value));
    }

    public static Oid Create(uint[] value) => new Oid(value);

    /// <summary>
    /// Takes dotted text such as "1.3.6.1.2.1.1.1.0"; a leading dot is allowed.
    /// </summary>
    public static Oid Create(string dotted) => new Oid(dotted.Split('.', StringSplitOptions.RemoveEmptyEntries).Select(uint.Parse).ToArray());

    public uint[] Value
    {
        get;
    }

    public string ToDottedString() => string.Join(".", this.Value);

    public override string ToString() => ToDottedString();

    public override bool Equals(object obj) => Equals(obj as Oid);
    /// <summary>
    /// Compares the arrays element by element, so identifiers of different lengths are unequal even
    /// when one is a prefix of the other, as with 1.3.6 and 1.3.6.1.
    /// </summary>
    public bool Equals(Oid other) => other is not null && this.Value.AsSpan().SequenceEqual(other.Value);

    public override int GetHashCode()
    {
        var hashCode = -1937169414;
        foreach (var n in this.Value)
            hashCode = hashCode * -1521134295 + (int)n;
        return hashCode;
    }

    public static bool operator ==(Oid left, Oid right) => left is null ? right is null : left.Equals(right);
    public static bool operator !=(Oid left, Oid right) => !(left == right);
}
