/*
 * A version 1 message made of the community plus the decoded PduTag. Equality needs the same
 * community text and an equal PDU, and the hash mixes the same two parts, so equal messages hash
 * alike.
 */
using System;
using System.Collections.Generic;

namespace WELTERIX.Snmp.Definition;

public sealed class SnmpMessageV1 : SnmpMessage, IEquatable<SnmpMessageV1>
{

    public SnmpCommunity Community { get; }
    public PduTag Pdu { get; }

    public SnmpMessageV1(SnmpCommunity community, PduTag pdu)
    {
        this.Community = community;
        this.Pdu = pdu;
    }

    public override bool Equals(object obj) => Equals(obj as SnmpMessageV1);

    /// <summary>
    /// The community is compared with SnmpCommunity's null-aware ==, while the PDU goes through
    /// PduTag's Equals by way of the default comparer.
    /// </summary>
    public bool Equals(SnmpMessageV1 other) => other is not null &&
               this.Community == other.Community &&
               EqualityComparer<PduTag>.Default.Equals(this.Pdu, other.Pdu);

    public override int GetHashCode()
    {
        var hashCode = 2117571338;
        hashCode = hashCode * -1521134295 + EqualityComparer<SnmpCommunity>.Default.GetHashCode(this.Community);
        hashCode = hashCode * -1521134295 + EqualityComparer<PduTag>.Default.GetHashCode(this.Pdu);
        return hashCode;
    }

    public static bool operator ==(SnmpMessageV1 left, SnmpMessageV1 right)
    {
        // A null left side is settled here, and two nulls count as equal.
        if (left is null)
            return right is null;
        return EqualityComparer<SnmpMessageV1>.Default.Equals(left, right);
    }

    public static bool operator !=(SnmpMessageV1 left, SnmpMessageV1 right) => !(left == right);
}
