/*
 * Outcome of one SNMP set: Ok with the reply PDU, Timeout, or Fail.ExceptionError.
 * SetResultFactory builds each of them and pairs the endpoint with the response time in an
 * EndPointResponse. Unlike GetResultFactory, Ok is returned whatever the reply's error status is.
 * IsFinalResult lets a retry loop decide whether to send again.
 */
using WELTERIX.Snmp.Definition;
using System;
using System.Net;

namespace WELTERIX.Snmp.Definition
{

    public abstract class SetResult
    {
        protected SetResult() { }

        /// <summary>
        /// False only for a Timeout while retry.MoreRetries is true. For example, a Timeout with
        /// retry Value 1 gives false, and with Value 0 gives true; Ok and Fail always give true.
        /// </summary>
        public bool IsFinalResult(SnmpRetry retry)
        {
            return this is Ok || !(this is Timeout) || !retry.MoreRetries;
        }

        public class Ok : SetResult
        {
            public Ok(PduTagSingle pduTag, EndPointResponse response)
            {
                PduTag = pduTag;
                Response = response;
            }

            public PduTagSingle PduTag { get; }

            public EndPointResponse Response { get; }
        }

        public class Timeout : SetResult
        {
            public Timeout(EndPointResponse response)
            {
                Response = response;
            }

            public EndPointResponse Response { get; }
        }

        /// <summary>
        /// Not abstract, so a bare Fail can be created; ExceptionError is the subclass that carries
        /// the cause.
        /// </summary>
        public class Fail : SetResult
        {
            public Fail() { }

            public class ExceptionError : Fail
            {
                public ExceptionError(Exception exception)
                {
                    Exception = exception;
                }

                public Exception Exception { get; }

            }
        }
    }

    /// <summary>
    /// Each method wraps its arguments in the matching SetResult variant; Ok does not inspect
    /// pduTag.
    /// </summary>
    public class SetResultFactory : ISetResultFactory
    {
        public SetResult ExceptionError(Exception exception)
        {
            return new SetResult.Fail.ExceptionError(exception);
        }

        /// <summary>
        /// Returns Ok even when the reply's ErrorStatus is not noError, unlike the get factory.
        /// </summary>
        public SetResult Ok(PduTagSingle pduTag, IPEndPoint endPoint, TimeSpan responseTime)
        {
            return new SetResult.Ok(pduTag, new EndPointResponse(endPoint, responseTime));
        }

        public SetResult Timeout(IPEndPoint endPoint, TimeSpan responseTime)
        {
            return new SetResult.Timeout(new EndPointResponse(endPoint, responseTime));
        }
    }


}
