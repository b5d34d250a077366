/*
 * Immutable bundle of endpoint, V3 user context, the variable binding to write and send options
 * for a set request; it carries a whole binding rather than an OID.
 */
using System.Net;

namespace WELTERIX.Snmp.Definition;

public readonly struct SetParmV3
{

    public SetParmV3(IPEndPoint endPoint, SnmpContextV3 context, IVarBind varBind, ISnmpSendToOptions sendToOption)
    {
        this.EndPoint = endPoint;
        this.Context = context;
        this.VarBind = varBind;
        this.SendToOption = sendToOption;
    }

    public IPEndPoint EndPoint { get; }
    public SnmpContextV3 Context { get; }
    public IVarBind VarBind { get; }
    public ISnmpSendToOptions SendToOption { get; }
}
