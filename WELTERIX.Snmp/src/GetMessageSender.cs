/*
 * Turns a get for one OID into a request message through the message builder and hands it to the
 * sender with the endpoint, options and token. The send task is returned unawaited, so a failure
 * while building the message throws straight to the caller instead of surfacing through the task.
 */
using WELTERIX.Snmp.Definition;

using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace WELTERIX.Snmp;

internal class GetMessageSender : IGetMessageSender
{
    private readonly ISnmpMessageBuilder _SnmpMessageBuilder;
    private readonly ISnmpSender _SnmpSender;

    public GetMessageSender(ISnmpMessageBuilder snmpMessageBuilder,
        ISnmpSender snmpSender)
    {
        _SnmpMessageBuilder = snmpMessageBuilder;
        _SnmpSender = snmpSender;
    }

    public Task<SendToResult> Get(IPEndPoint endPoint, SnmpContextV1 context, Oid oid, ISnmpSendToOptions sendToOption, CancellationToken ct)
    {
        var message = _SnmpMessageBuilder.Get(oid, context);
        return _SnmpSender.SendTo(endPoint, message, sendToOption, ct);
    }
}
