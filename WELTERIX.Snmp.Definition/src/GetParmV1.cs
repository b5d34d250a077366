/*
 * Immutable bundle of endpoint, community-based V1 context, OID and send options for a get
 * request; the constructor stores each value without checks.
 */
using System.Net;

namespace WELTERIX.Snmp.Definition;

public readonly struct GetParmV1
{

    public GetParmV1(IPEndPoint endPoint, SnmpContextV1 context, Oid oid, ISnmpSendToOptions sendToOption)
    {
        this.EndPoint = endPoint;
        this.Context = context;
        this.Oid = oid;
        this.SendToOption = sendToOption;
    }

    public IPEndPoint EndPoint { get; }
    public SnmpContextV1 Context { get; }
    public Oid Oid { get; }
    public ISnmpSendToOptions SendToOption { get; }
}
