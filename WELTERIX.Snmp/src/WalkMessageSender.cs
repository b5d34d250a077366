/*
 * Turns a GetNext for one OID into a request message and hands it to the sender; the walk client
 * calls this once per step. The task is returned unawaited, so a failure while building throws
 * directly to the caller.
 */
using WELTERIX.Snmp.Definition;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace WELTERIX.Snmp;

internal class WalkMessageSender : IWalkMessageSender
{
    private readonly ISnmpMessageBuilder _SnmpMessageBuilder;
    private readonly ISnmpSender _SnmpSender;

    public WalkMessageSender(ISnmpMessageBuilder snmpMessageBuilder,
        ISnmpSender snmpSender)
    {
        _SnmpMessageBuilder = snmpMessageBuilder;
        _SnmpSender = snmpSender;
    }

    public Task<SendToResult> GetNext(IPEndPoint endPoint, SnmpContextV1 context, Oid oid, ISnmpSendToOptions sendToOption, CancellationToken ct)
    {
        var message = _SnmpMessageBuilder.GetNext(oid, context);
        return _SnmpSender.SendTo(endPoint, message, sendToOption, ct);
    }
}
