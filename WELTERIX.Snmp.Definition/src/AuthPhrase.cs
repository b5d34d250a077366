/*
 * Wraps a non-null phrase string in an immutable value object whose equality and hash depend only
 * on that string, so two instances built from the same text compare equal under Equals and ==.
 */
using System;
using System.Collections.Generic;

namespace WELTERIX.Snmp.Definition;

public sealed class AuthPhrase : IEquatable<AuthPhrase>
{
    public static AuthPhrase EMPTY = new AuthPhrase(string.Empty);

    public AuthPhrase(string value)
    {
        // Rejecting null here means Value is never null, so Equals and the hash never need to
        // handle a missing string.
        this.Value = value ?? throw new ArgumentNullException(nameof(value));
    }

    public string Value
    {
        get;
    }

    public override bool Equals(object obj) => Equals(obj as AuthPhrase);
    public bool Equals(AuthPhrase other) => other != null && this.Value == other.Value;
    public override int GetHashCode() => -1937169414 + EqualityComparer<string>.Default.GetHashCode(this.Value);
    public static bool operator ==(AuthPhrase left, AuthPhrase right) => EqualityComparer<AuthPhrase>.Default.Equals(left, right);
    public static bool operator !=(AuthPhrase left, AuthPhrase right) => !(left == right);

}
