/*
 * A single OID paired with its value, comparable with any other IVarBind.
 */
using WELTERIX.Snmp.Definition;
using System;

namespace WELTERIX.Snmp.Definition
{
    public interface IVarBind: IEquatable<IVarBind>
    {
        Oid Oid { get; }
        OidValue Value { get; }
    }

}
