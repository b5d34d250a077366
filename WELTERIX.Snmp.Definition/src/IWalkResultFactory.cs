/*
 * Builds WalkResult variants, including a timeout that records which OID and index the walk was at
 * when it stopped.
 */
using System;
using System.Net;

namespace WELTERIX.Snmp.Definition
{

    public interface IWalkResultFactory
    {
        WalkResult Ok(PduTagSingleCollection pduTags, IPEndPoint endPoint, TimeSpan responseTime);
        WalkResult Timeout(IPEndPoint endPoint, TimeSpan responseTime);
        WalkResult ExceptionError(Exception exception);
        /// <summary>
        /// The timeoutOid and index are stored unchanged on WalkResult.Timeout.WithMessage.
        /// </summary>
        WalkResult TimeoutWithMessage(IPEndPoint endPoint, TimeSpan responseTime, Oid timeoutOid, int index);
    }


}
