/*
 * Immutable bundle of endpoint, user-based V3 context, OID and send options for a get request; the
 * constructor stores each value without checks.
 */
using System.Net;

namespace WELTERIX.Snmp.Definition;

public readonly struct GetParmV3
{

    public GetParmV3(IPEndPoint endPoint, SnmpContextV3 context, Oid oid, ISnmpSendToOptions sendToOption)
    {
        this.EndPoint = endPoint;
        this.Context = context;
        this.Oid = oid;
        this.SendToOption = sendToOption;
    }


    public IPEndPoint EndPoint { get; }
    public SnmpContextV3 Context { get; }
    public Oid Oid { get; }
    public ISnmpSendToOptions SendToOption { get; }
}
