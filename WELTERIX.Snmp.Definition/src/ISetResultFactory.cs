/*
 * Builds SetResult variants from a reply, a timeout or a caught exception, without callers needing
 * the concrete classes.
 */
using System;
using System.Net;

namespace WELTERIX.Snmp.Definition
{
    public interface ISetResultFactory
    {
        SetResult Ok(PduTagSingle pduTag, IPEndPoint endPoint, TimeSpan responseTime);
        SetResult Timeout(IPEndPoint endPoint, TimeSpan responseTime);
        SetResult ExceptionError(Exception exception);
    }


}
