/*
 * Bundles the endpoint, context, OID and send options for a get request into an immutable struct;
 * it takes the base SnmpContext, so it accepts both V1 and V3 contexts.
 */
using System.Net;

namespace WELTERIX.Snmp.Definition;

public readonly struct GetParm
{

    public GetParm(IPEndPoint endPoint, SnmpContext context, Oid oid, ISnmpSendToOptions sendToOptions)
    {
        this.EndPoint = endPoint;
        this.Context = context;
        this.Oid = oid;
        this.SendToOptions = sendToOptions;
    }

    public IPEndPoint EndPoint { get; }
    public SnmpContext Context { get; }
    public Oid Oid { get; }
    public ISnmpSendToOptions SendToOptions { get; }

    /// <summary>
    /// This reads EndPoint.Address, so EndPoint must be set; the port is left out of the text.
    /// </summary>
    public override string ToString() => $"{this.Oid} {this.EndPoint.Address} {this.Context} {this.SendToOptions}";
}
