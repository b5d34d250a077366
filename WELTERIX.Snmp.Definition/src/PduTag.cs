/*
 * Models a decoded PDU as its tag, request id, error status, error index and variable bindings.
 * First, Single and SingleOrDefault expose the first binding for single-result requests, and the
 * last two wrap it in a PduTagSingle together with the PDU's error status. Equality and hashing
 * cover all five fields, and VarBinds are compared the way VarBindCollection defines it.
 */
using WELTERIX.Snmp.Enums;
using System;
using System.Collections.Generic;
using System.Linq;

namespace WELTERIX.Snmp.Definition;

public sealed class PduTag : IEquatable<PduTag>
{

    public PduTag(WELTERIX.Snmp.Enums.SnmpTag tag, WELTERIX.Snmp.Enums.Request_Values requestID, ErrorStatus errorStatus, ErrorIndex_Values errorIndex, VarBindCollection varBinds)
    {
        this.Tag = tag;
        this.RequestID = requestID;
        this.ErrorStatus = errorStatus;
        this.ErrorIndex = errorIndex;
        this.VarBinds = varBinds;
    }

    public SnmpTag Tag { get; }
    public Request_Values RequestID { get; }
    public ErrorStatus ErrorStatus { get; }
    public ErrorIndex_Values ErrorIndex { get; }
    public VarBindCollection VarBinds { get; }

    /// <summary>
    /// Return the first VarBind for all methods except walk
    /// </summary>
    public IVarBind First
    {
        get
        {
            // An empty binding list yields null here instead of the exception that First() would
            // throw.
            if (this.VarBinds.Any())
                return this.VarBinds.First();
            return null;
        }
    }

    /// <summary>
    /// Return the first VarBind for all methods except walk
    /// </summary>
    public PduTagSingle Single
    {
        get
        {
            // The PDU-level ErrorStatus is copied onto the result, so a caller can tell an error
            // reply from a value without keeping the PduTag.
            if (this.VarBinds.Any())
                return new PduTagSingle(this.VarBinds.First(), ErrorStatus);
            return null;
        }
    }

    /// <summary>
    /// Return the first VarBind for all methods except walk
    /// </summary>
    public PduTagSingle SingleOrDefault(Oid oid)
    {
        // Unlike Single, this never returns null: with no bindings it builds a VarBind from the
        // requested oid. A reply with zero bindings for OID X therefore still yields a result
        // whose Oid is X and whose ErrorStatus is the PDU's.
        if (this.VarBinds.Any())
            return new PduTagSingle(this.VarBinds.First(), ErrorStatus);

        return new PduTagSingle(new VarBind(oid), ErrorStatus);
    }

    public override bool Equals(object obj) => Equals(obj as PduTag);

    public bool Equals(PduTag other) => other is not null &&
               this.Tag == other.Tag &&
               this.RequestID == other.RequestID &&
               this.ErrorStatus == other.ErrorStatus &&
               this.ErrorIndex == other.ErrorIndex &&
               EqualityComparer<VarBindCollection>.Default.Equals(this.VarBinds, other.VarBinds);

    public override int GetHashCode()
    {
        var hashCode = 1940094534;
        hashCode = hashCode * -1521134295 + this.Tag.GetHashCode();
        hashCode = hashCode * -1521134295 + this.RequestID.GetHashCode();
        hashCode = hashCode * -1521134295 + this.ErrorStatus.GetHashCode();
        hashCode = hashCode * -1521134295 + this.ErrorIndex.GetHashCode();
        hashCode = hashCode * -1521134295 + EqualityComparer<VarBindCollection>.Default.GetHashCode(this.VarBinds);
        return hashCode;
    }

    public static bool operator ==(PduTag left, PduTag right)
    {
        // A null left operand is settled here; otherwise the default comparer calls Equals, which
        // returns false when the right operand is null.
        if (left is null)
            return right is null;
        return EqualityComparer<PduTag>.Default.Equals(left, right);
    }

    public static bool operator !=(PduTag left, PduTag right) => !(left == right);

    public override string ToString()
    {
        // Each binding's ToString is joined with ";", so two bindings give "a;b" and an empty list
        // gives an empty string.
        return string.Join(";", this.VarBinds.Select(p => p.ToString()));
    }
}
