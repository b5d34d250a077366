/*
 * Builds the SNMPv1 request messages that the senders transmit. Each call makes one message with a
 * single variable binding, the context's community and a new request ID from the shared ID source.
 * Get and GetNext differ only in the PDU tag, and Set also carries the value.
 */
using System;
using WELTERIX.Snmp.Definition;

namespace WELTERIX.Snmp;

public sealed class SnmpMessageBuilder : ISnmpMessageBuilder
{
    private readonly ISnmpRequestID _SnmpRequestID;

    public SnmpMessageBuilder(ISnmpRequestID snmpRequestID)
    {
        // A null ID source fails here at construction rather than on the first request.
        _SnmpRequestID = snmpRequestID ?? throw new ArgumentNullException(nameof(snmpRequestID));
    }

    public SnmpMessageV1 Get(Oid oid, SnmpContextV1 context)
    {
        return new SnmpMessageV1Builder(Enums.SnmpTag.GetRequestPdu)
            .WithCommunity(context.Community)
            .With(new VarBind(oid))
            .WithRequestID(_SnmpRequestID.NextID)
            .Build();
    }

    public SnmpMessageV1 Set(Oid oid, OidValue oidValue, SnmpContextV1 context)
    {
        return new SnmpMessageV1Builder(Enums.SnmpTag.SetRequestPdu)
            .WithCommunity(context.Community)
            .With(new VarBind(oid, oidValue))
            .WithRequestID(_SnmpRequestID.NextID)
            .Build();
    }

    public SnmpMessageV1 GetNext(Oid oid, SnmpContextV1 context)
    {
        return new SnmpMessageV1Builder(Enums.SnmpTag.GetNextRequestPdu)
            .WithCommunity(context.Community)
            .With(new VarBind(oid))
            .WithRequestID(_SnmpRequestID.NextID)
            .Build();
    }
}
