/*
 * Pairs a privacy phrase with a privacy type id; equality needs the same phrase text and the same
 * id, and the hash combines the same two parts.
 */
using WELTERIX.Snmp.Enums;
using System;
using System.Collections.Generic;

namespace WELTERIX.Snmp.Definition;

public sealed class SnmpPriv : IEquatable<SnmpPriv>
{
    /// <summary>
    /// EMPTY uses an empty phrase with privacy type None.
    /// </summary>
    public static SnmpPriv EMPTY = new SnmpPriv(PrivPhrase.EMPTY, Enums.PrivacyType_Values.None);

    public SnmpPriv(PrivPhrase phrase, Enums.PrivacyType_Values id)
    {
        this.Phrase = phrase;
        this.Id = id;
    }

    /// <summary>
    /// Wraps the text in a PrivPhrase, which stores null as given, so null text is kept rather than
    /// rejected.
    /// </summary>
    public SnmpPriv(string phrase, Enums.PrivacyType_Values id) : this(new PrivPhrase(phrase), id)
    {
    }

    public PrivPhrase Phrase
    {
        get;
    }

    public Enums.PrivacyType_Values Id
    {
        get;
    }

    public override bool Equals(object obj) => Equals(obj as SnmpPriv);

    /// <summary>
    /// PrivPhrase's == compares by text and treats two null phrases as equal.
    /// </summary>
    public bool Equals(SnmpPriv other) => other != null &&
               this.Phrase == other.Phrase &&
               this.Id == other.Id;

    public override int GetHashCode()
    {
        var hashCode = 1125959592;
        hashCode = hashCode * -1521134295 + EqualityComparer<PrivPhrase>.Default.GetHashCode(this.Phrase);
        hashCode = hashCode * -1521134295 + this.Id.GetHashCode();
        return hashCode;
    }

    public static bool operator ==(SnmpPriv left, SnmpPriv right) => EqualityComparer<SnmpPriv>.Default.Equals(left, right);
    public static bool operator !=(SnmpPriv left, SnmpPriv right) => !(left == right);
}
