/*
 * Runs a single SNMPv1 get: the outcome from the message sender is awaited and mapped to a
 * GetResult by the result factory. A timeout yields a timeout result that names the requested OID.
 * An Ok reply passes on the response binding looked up for that OID, together with the response
 * time.
 */
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

using WELTERIX.Snmp.Definition;

namespace WELTERIX.Snmp;

/// <summary>
/// WELTERIX SnmpLib Implementation to Get value
/// </summary>
internal class SnmpClientV1_EF_Get : ISnmpClientV1_Get
{
    private readonly IGetMessageSender _GetMessageSender;
    private readonly IGetResultFactory _GetResultFactory;

    public SnmpClientV1_EF_Get(IGetMessageSender getMessageSender,
        IGetResultFactory getResultFactory)
    {
        _GetMessageSender = getMessageSender;
        _GetResultFactory = getResultFactory;
    }

    public async Task<GetResult> Get(GetParmV1 parm, CancellationToken ct)
    {
        var result = await _GetMessageSender.Get(parm.EndPoint, parm.Context, parm.Oid, parm.SendToOption, ct).ConfigureAwait(false);
        // Any SendToResult other than Timeout or Ok throws SnmpException instead of producing a
        // result.
        switch (result)
        {
            case SendToResult.Timeout timeout:
                return _GetResultFactory.Timeout(parm.EndPoint, parm.Oid, timeout.ResponseTime);

            case SendToResult.Ok okMessage:
                return _GetResultFactory.Ok(okMessage.Message.Pdu.SingleOrDefault(parm.Oid), parm.EndPoint, okMessage.ResponseTime);

            default:
                throw new SnmpException("Unknown ReplyMessage");
        }


    }

}
