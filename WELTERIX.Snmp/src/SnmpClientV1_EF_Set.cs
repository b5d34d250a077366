/*
 * Runs a single SNMPv1 set. The public Set unpacks its parameter object into the private overload,
 * which awaits the message sender and maps the outcome to a SetResult. A timeout result carries
 * only the endpoint and the time, not the OID.
 */
using WELTERIX.Snmp.Definition;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace WELTERIX.Snmp;

/// <summary>
/// WELTERIX SnmpLib Implementation to Write value
/// </summary>
internal class SnmpClientV1_EF_Set : ISnmpClientV1_Set
{
    private readonly ISetMessageSender _SetMessageSender;
    private readonly ISetResultFactory _SetResultFactory;

    public SnmpClientV1_EF_Set(ISetMessageSender setMessageSender,
        ISetResultFactory setResultFactory)
    {
        _SetMessageSender = setMessageSender;
        _SetResultFactory = setResultFactory;
    }

    private async Task<SetResult> Set(IPEndPoint endPoint, SnmpContextV1 context, IVarBind varBind, ISnmpSendToOptions sendToOption, CancellationToken ct)
    {
        var result = await _SetMessageSender.Set(endPoint, context, varBind, sendToOption, ct).ConfigureAwait(false);

        switch (result)
        {
            case SendToResult.Timeout timeout:
                return _SetResultFactory.Timeout(endPoint, timeout.ResponseTime);

            case SendToResult.Ok okMessage:
                {
                    // The reply's single binding is taken as the outcome, and a reply with no
                    // binding throws SnmpException instead of returning an Ok result.
                    var single = okMessage.Message.Pdu.Single;
                    if (single == null)
                    {
                        throw new SnmpException("Message contains no VarBinds");
                    }
                    return _SetResultFactory.Ok(single, endPoint, okMessage.ResponseTime);
                }

            default:
                // Any SendToResult other than Timeout or Ok throws SnmpException.
                throw new SnmpException("Unknown ReplyMessage");
        }
    }
    public Task<SetResult> Set(SetParmV1 parm, CancellationToken ct)
    {
        return Set(parm.EndPoint, parm.Context, parm.VarBind, parm.SendToOption, ct);
    }
}
