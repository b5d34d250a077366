/*
 * Community-based context for version 1 requests; two contexts are equal exactly when their
 * communities have equal text, and ToString prints the version tag followed by the community, for
 * example "V1 public".
 */
using System;
using System.Collections.Generic;

namespace WELTERIX.Snmp.Definition;

public sealed class SnmpContextV1 : SnmpContext, IEquatable<SnmpContextV1>
{
    public SnmpCommunity Community { get; }


    public SnmpContextV1(SnmpCommunity community)
    {
        this.Community = community;
    }

    public override bool Equals(object obj) => Equals(obj as SnmpContextV1);
    public bool Equals(SnmpContextV1 other) => other != null &&  EqualityComparer<SnmpCommunity>.Default.Equals(Community, other.Community);
    /// <summary>
    /// Only the community is hashed, which matches Equals, and a null community contributes 0
    /// through the default comparer.
    /// </summary>
    public override int GetHashCode() => -1025185986 + EqualityComparer<SnmpCommunity>.Default.GetHashCode(this.Community);
    public static bool operator ==(SnmpContextV1 left, SnmpContextV1 right) => EqualityComparer<SnmpContextV1>.Default.Equals(left, right);
    public static bool operator !=(SnmpContextV1 left, SnmpContextV1 right) => !(left == right);


    public override string ToString() => $"V1 {this.Community}";
}
