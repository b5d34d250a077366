/*
 * Walks an SNMPv1 subtree with repeated GetNext requests, each asking for the OID returned by the
 * previous reply, and collects every binding that stays under the starting OID. The walk ends on a
 * reply with an error status, with no binding, or with an OID outside the subtree. It then returns
 * the collected bindings with the total elapsed time. A timeout at any step returns a timeout
 * result instead, and the bindings gathered so far are not passed on.
 */
using WELTERIX.Snmp.Definition;

using System.Threading;
using System.Threading.Tasks;

namespace WELTERIX.Snmp;

/// <summary>
/// WELTERIX SnmpLib Implementation to walk through OIDs
/// </summary>
internal class SnmpClientV1_EF_Walk : ISnmpClientV1_Walk
{
    private readonly IWalkMessageSender _WalkMessageSender;
    private readonly IWalkResultFactory _WalkResultFactory;
    private readonly ISnmpLogger<SnmpClientV1_EF_Walk> _Logger;

    public SnmpClientV1_EF_Walk(IWalkMessageSender walkMessageSender,
        IWalkResultFactory walkResultFactory,
        ISnmpLogger<SnmpClientV1_EF_Walk> logger)
    {
        _WalkMessageSender = walkMessageSender;
        _WalkResultFactory = walkResultFactory;
        _Logger = logger ?? throw new System.ArgumentNullException(nameof(logger));
    }

    private async Task<WalkResult> Walk(System.Net.IPEndPoint endPoint, SnmpContextV1 context, Oid oid, ISnmpSendToOptions sendToOption, CancellationToken ct)
    {
        // This start time spans the whole walk, so the Ok result's time covers every request
        // rather than one reply.
        var startofWalk = System.Environment.TickCount;
        var res = new System.Collections.Generic.List<PduTagSingle>(); // create an array to hold all events

        // preset for first loop
        Oid nextOid = oid;
        var breakWalk = false;

        var i = 0; // used for log info, just count the request
        while (!breakWalk)
        {
            // Cancellation is checked before each request and is also passed to the sender, so it
            // throws OperationCanceledException between steps.
            ct.ThrowIfCancellationRequested();
            i++;

            // get the next lower OID

            // send async request to interface!
            var result = await _WalkMessageSender.GetNext(endPoint, context, nextOid, sendToOption, ct).ConfigureAwait(false);

            switch (result)
            {
                case SendToResult.Timeout timeout:
                    {
                        // Reports the OID that got no answer and the number of requests sent, for
                        // example 4 when the fourth GetNext timed out.
                        return _WalkResultFactory.TimeoutWithMessage(endPoint, timeout.ResponseTime, nextOid, i);

                    }

                case SendToResult.Ok okMessage:
                    {
                        var pdu = okMessage.Message.Pdu;
                        if (pdu.ErrorStatus != 0)
                        {
                            // invalid result packet, stop walking
                            breakWalk = true;
                            // The continue re-tests the loop condition, which is now false, so the
                            // walk returns the bindings collected so far.
                            continue;
                        }
                        var single = pdu.Single;
                        if(single == null)
                        {
                            // end of walks
                            breakWalk = true;
                            continue;
                        }

                        nextOid = single.Oid;

                        // Inside means strictly longer than the start OID and equal to it on all
                        // of its arcs. When walking 1.3.6.1.2.1.1, a reply of 1.3.6.1.2.1.1.5.0 is
                        // kept, while 1.3.6.1.2.1.2.1.0 or the start OID itself ends the walk.
                        if (!OidTreeHelper.InsideWalkTreeFast(nextOid, oid))
                        {
                            // if the lower OID isn't within the requested tree end the walking procedure
                            breakWalk = true;
                            continue;
                        }

                        // valid walk result
                        res.Add(single);
                    }
                    // This leaves only the switch, and the loop goes on from the updated nextOid.
                    break;

                default:
                    throw new SnmpException("Unknown replyMessage");
            }


        }
        // Return
        var responseTime = System.TimeSpan.FromMilliseconds(System.Environment.TickCount - startofWalk);
        return _WalkResultFactory.Ok(new PduTagSingleCollection(res), endPoint, responseTime);
    }

    public Task<WalkResult> Walk(WalkParmV1 parm, CancellationToken ct)
    {
        return Walk(parm.EndPoint, parm.Context, parm.Oid, parm.SendToOption, ct);
    }

}
