/*
 * A BER element kept as raw bytes, built from a byte array or from hex text, compared and hashed
 * by those bytes, and shown as uppercase hex.
 */
using System;

namespace WELTERIX.Snmp.Definition;

/// <summary>
/// One whole BER element, tag, length and content, as bytes; equal when the bytes match.
/// </summary>
public sealed class OidValue : IEquatable<OidValue>
{
    /// <summary>
    /// Encoded NULL: tag 0x05 with length 0.
    /// </summary>
    public static OidValue Null = new OidValue(new byte[] { 0x05, 0x00 });

    private OidValue(byte[] value)
    {
        this.Value = value ?? throw new ArgumentNullException(nameof(value));
    }

    public static OidValue Create(byte[] value) => new OidValue(value);

    /// <summary>
    /// Spaces are stripped before parsing, so "05 00" and "0500" give equal values; any other
    /// separator or an odd digit count makes Convert.FromHexString throw FormatException.
    /// </summary>
    public static OidValue CreateFromHex(string hex) => new OidValue(Convert.FromHexString(hex.Replace(" ", string.Empty)));

    public byte[] Value
    {
        get;
    }

    public string ToHexString() => Convert.ToHexString(this.Value);

    public override string ToString() => ToHexString();

    public override bool Equals(object obj) => Equals(obj as OidValue);
    public bool Equals(OidValue other) => other is not null && this.Value.AsSpan().SequenceEqual(other.Value);

    public override int GetHashCode()
    {
        var hashCode = 1149476645;
        foreach (var b in this.Value)
            hashCode = hashCode * -1521134295 + b;
        return hashCode;
    }

    public static bool operator ==(OidValue left, OidValue right) => left is null ? right is null : left.Equals(right);
    public static bool operator !=(OidValue left, OidValue right) => !(left == right);
}
