/*
 * Pairs an authentication phrase with an authentication type id; equality needs both to match, and
 * phrases are compared by their text through AuthPhrase's == operator.
 */
using WELTERIX.Snmp.Enums;
using System;
using System.Collections.Generic;

namespace WELTERIX.Snmp.Definition;

public sealed class SnmpAuth : IEquatable<SnmpAuth>
{
    /// <summary>
    /// This shared instance uses the empty phrase with type Any.
    /// </summary>
    public static SnmpAuth EMPTY = new SnmpAuth(AuthPhrase.EMPTY, Enums.AuthType_Values.Any);

    public SnmpAuth(AuthPhrase phrase, Enums.AuthType_Values id)
    {
        this.Phrase = phrase;
        this.Id = id;
    }

    /// <summary>
    /// Ease of API
    /// </summary>
    public SnmpAuth(string phrase, Enums.AuthType_Values id) : this(new AuthPhrase(phrase), id)
    {
    }

    public AuthPhrase Phrase
    {
        get;
    }

    public Enums.AuthType_Values Id
    {
        get;
    }

    public override bool Equals(object obj) => Equals(obj as SnmpAuth);

    /// <summary>
    /// Because the phrases are compared with AuthPhrase's ==, two null phrases count as equal,
    /// while one null phrase makes the whole comparison false.
    /// </summary>
    public bool Equals(SnmpAuth other) => other != null &&
               this.Phrase == other.Phrase &&
               this.Id == other.Id;

    public override int GetHashCode()
    {
        var hashCode = 1125959592;
        // The default comparer hashes a null phrase as 0, so GetHashCode stays consistent with
        // Equals when Phrase is null.
        hashCode = hashCode * -1521134295 + EqualityComparer<AuthPhrase>.Default.GetHashCode(this.Phrase);
        hashCode = hashCode * -1521134295 + this.Id.GetHashCode();
        return hashCode;
    }

    public static bool operator ==(SnmpAuth left, SnmpAuth right) => EqualityComparer<SnmpAuth>.Default.Equals(left, right);
    public static bool operator !=(SnmpAuth left, SnmpAuth right) => !(left == right);
}
