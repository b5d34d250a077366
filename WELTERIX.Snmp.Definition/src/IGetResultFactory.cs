/*
 * Creation points for every GetResult variant. The SNMP clients call these so they need not know
 * the concrete classes. Every method but ExceptionError takes the endpoint and response time,
 * which the result keeps together as an EndPointResponse.
 */
using System;
using System.Net;

namespace WELTERIX.Snmp.Definition
{

    public interface IGetResultFactory
    {
        /// <summary>
        /// Implementations may return a non-Ok variant here, as GetResultFactory does for a nonzero
        /// ErrorStatus.
        /// </summary>
        GetResult Ok(PduTagSingle pduTag, IPEndPoint endPoint, TimeSpan responseTime);
        GetResult Timeout(IPEndPoint endPoint, Oid oid, TimeSpan responseTime);
        GetResult ExceptionError(Exception exception, IPEndPoint endPoint, Oid oid);
        GetResult SnmpV3UsmStatsResponse(IPEndPoint endPoint, Oid oid, TimeSpan responseTime, IVarBind stat);
        GetResult TimeoutWithUnexpectedOid(IPEndPoint endPoint, Oid oid, TimeSpan responseTime, IVarBind unexpected);
        GetResult UnknownSecurityName(IPEndPoint endPoint, Oid oid, TimeSpan responseTime);
        GetResult AuthenticationFailure(IPEndPoint endPoint, Oid oid, TimeSpan responseTime);
    }


}
