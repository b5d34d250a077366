/*
 * Holds one variable binding together with the error status of the reply it came from. Oid and
 * Value read straight through to the binding. Equality needs both the same status and an equal
 * binding, and ToString shows the value on success and the status otherwise.
 */
using WELTERIX.Snmp.Enums;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace WELTERIX.Snmp.Definition;

public sealed class PduTagSingle : IEquatable<PduTagSingle>
{

    /// <summary>
    /// This shared instance is built from VarBind.EMPTY with the default noError status.
    /// </summary>
    public static PduTagSingle EMPTY = new PduTagSingle(WELTERIX.Snmp.Definition.VarBind.EMPTY);

    public PduTagSingle(IVarBind varBind, WELTERIX.Snmp.Enums.ErrorStatus errorStatus = WELTERIX.Snmp.Enums.ErrorStatus.noError)
    {
        this.ErrorStatus = errorStatus;
        this.VarBind = varBind;
    }

    public IVarBind VarBind { get; }
    public ErrorStatus ErrorStatus { get; }

    public Oid Oid => this.VarBind.Oid;

    public OidValue Value => this.VarBind.Value;

    public override bool Equals(object obj) => Equals(obj as PduTagSingle);

    public bool Equals(PduTagSingle other)
    {
        if (other is null)
            return false;
        // The enum check runs first, so the binding's Equals is called only when the statuses
        // match.
        if (other.ErrorStatus != this.ErrorStatus)
            return false;

        return other.VarBind.Equals(this.VarBind);
    }


    public static bool operator ==(PduTagSingle left, PduTagSingle right)
    {
        if (left is null)
            return right is null;
        return EqualityComparer<PduTagSingle>.Default.Equals(left, right);
    }

    public static bool operator !=(PduTagSingle left, PduTagSingle right) => !(left == right);

    public override string ToString()
    {
        // Only noError prints the bound value; any other status takes its place, so a failed read
        // prints as the oid followed by the status.
        if (this.ErrorStatus == WELTERIX.Snmp.Enums.ErrorStatus.noError)
            return $"{this.Oid} {this.Value}";
        return $"{this.Oid} {this.ErrorStatus}";
    }

    public FormattableString ToDebugString()
    {
        // The text is computed once here and carried as the single argument of the
        // FormattableString.
        return $"{this.ToString()}";
    }

    public override int GetHashCode()
    {
        var hashCode = -1118529075;
        hashCode = hashCode * -1521134295 + this.ErrorStatus.GetHashCode();
        hashCode = hashCode * -1521134295 + EqualityComparer<IVarBind>.Default.GetHashCode(this.VarBind);
        return hashCode;
    }
}
