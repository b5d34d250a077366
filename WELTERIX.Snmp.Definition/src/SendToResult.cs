/*
 * Result of sending one SNMP message. Ok carries the reply, the endpoint and how long the reply
 * took. Timeout carries only the endpoint and the time spent waiting. The base constructor is
 * protected, so a result is always one of these two nested classes.
 */
using WELTERIX.Snmp.Definition;
using System;
using System.Net;

namespace WELTERIX.Snmp.Definition
{
    public abstract class SendToResult
    {
        protected SendToResult() { }

        public class Ok : SendToResult
        {
            public Ok(SnmpMessageV1 message, IPEndPoint endPoint, TimeSpan responseTime)
            {
                Message = message;
                EndPoint = endPoint;
                ResponseTime = responseTime;
            }

            public SnmpMessageV1 Message { get; }

            public IPEndPoint EndPoint { get; }

            public TimeSpan ResponseTime { get; }
        }

        /// <summary>
        /// Has no message; ResponseTime is the time spent waiting before giving up.
        /// </summary>
        public class Timeout : SendToResult
        {
            public Timeout(IPEndPoint endPoint, TimeSpan responseTime)
            {
                EndPoint = endPoint;
                ResponseTime = responseTime;
            }

            public IPEndPoint EndPoint { get; }
            public TimeSpan ResponseTime { get; }
        }
    }


}
