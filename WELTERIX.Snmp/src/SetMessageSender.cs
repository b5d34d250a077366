/*
 * Turns a set for one variable binding into a request message carrying its OID and value, then
 * hands it to the sender with the endpoint, options and token. The task is returned unawaited, so
 * a failure while building throws directly to the caller.
 */
using WELTERIX.Snmp.Definition;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace WELTERIX.Snmp;

internal class SetMessageSender : ISetMessageSender
{
    private readonly ISnmpMessageBuilder _SnmpMessageBuilder;
    private readonly ISnmpSender _SnmpSender;

    public SetMessageSender(ISnmpMessageBuilder snmpMessageBuilder,
        ISnmpSender snmpSender)
    {
        _SnmpMessageBuilder = snmpMessageBuilder;
        _SnmpSender = snmpSender;
    }

    public Task<SendToResult> Set(IPEndPoint endPoint, SnmpContextV1 context, IVarBind varBind, ISnmpSendToOptions sendToOption, CancellationToken ct)
    {
        var message = _SnmpMessageBuilder.Set(varBind.Oid, varBind.Value, context);
        return _SnmpSender.SendTo(endPoint, message, sendToOption, ct);
    }
}
