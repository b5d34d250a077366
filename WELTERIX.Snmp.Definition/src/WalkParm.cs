/*
 * Immutable input for one SNMP walk: the target endpoint, the SNMP context, the OID to walk from
 * and the timeout and retry options. Being a readonly struct, it is copied when passed and cannot
 * change after construction.
 */
using WELTERIX.Snmp.Definition;
using System.Net;

namespace WELTERIX.Snmp.Definition
{
    public readonly struct WalkParm
    {
        public WalkParm(IPEndPoint endPoint, SnmpContext context, Oid oid, ISnmpSendToOptions sendToOptions)
        {
            EndPoint = endPoint;
            Context = context;
            Oid = oid;
            SendToOptions = sendToOptions;
        }

        public IPEndPoint EndPoint { get; }

        public SnmpContext Context { get; }

        public Oid Oid { get; }

        public ISnmpSendToOptions SendToOptions { get; }

        public override string ToString()
        {
            // Reads EndPoint.Address, so a default WalkParm, whose EndPoint is null, throws here.
            return $"{Oid} {EndPoint.Address} {Context} {SendToOptions}";
        }
    }


}
