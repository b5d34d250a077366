/*
 * Pairs a responding endpoint with its response time; ToDebugString prints the time in
 * milliseconds, for example 12.5 ms.
 */
namespace WELTERIX.Snmp.Definition
{
    using System;
    using System.Net;
    using System.Runtime.CompilerServices;

    public record EndPointResponse(IPEndPoint EndPoint, TimeSpan ResponseTime)
    {
        public FormattableString ToDebugString()
        {
            return $"EndPoint {this.EndPoint} ResponseTime: {this.ResponseTime.TotalMilliseconds} ms";
        }
    }
}
