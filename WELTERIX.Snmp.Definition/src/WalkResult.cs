/*
 * Outcome of an SNMP walk: Ok with the collected PDUs, Timeout, Timeout.WithMessage, or
 * Fail.ExceptionError. WalkResultFactory builds each of them and pairs the endpoint with the
 * response time in an EndPointResponse. WithMessage derives from Timeout, so a check for Timeout
 * also matches it. A retry loop calls IsFinalResult to decide whether to walk again.
 */
using WELTERIX.Snmp.Definition;
using System;
using System.Net;

namespace WELTERIX.Snmp.Definition
{
    public abstract class WalkResult
    {
        protected WalkResult() { }

        /// <summary>
        /// False only for a Timeout, including WithMessage, while retry.MoreRetries is true; for
        /// example, WithMessage with retry Value 3 gives false. Ok and Fail are always final.
        /// </summary>
        public bool IsFinalResult(SnmpRetry retry)
        {
            return this is Ok || !(this is Timeout) || !retry.MoreRetries;
        }

        public class Ok : WalkResult
        {
            public Ok(PduTagSingleCollection pduTags, EndPointResponse response)
            {
                PduTags = pduTags;
                Response = response;
            }

            public PduTagSingleCollection PduTags { get; }

            public EndPointResponse Response { get; }
        }

        public class Timeout : WalkResult
        {
            public Timeout(EndPointResponse response)
            {
                Response = response;
            }

            public EndPointResponse Response { get; }

            /// <summary>
            /// Adds the OID and the index at which the walk timed out; as a Timeout it is retried
            /// like a plain one.
            /// </summary>
            public class WithMessage : Timeout
            {
                public WithMessage(EndPointResponse response, Oid timeoutOid, int index) : base(response)
                {
                    TimeoutOid = timeoutOid;
                    Index = index;
                }

                public Oid TimeoutOid { get; }
                public int Index { get; }
            }
        }

        /// <summary>
        /// Not abstract, so a bare Fail can be created; ExceptionError is the subclass that carries
        /// the cause.
        /// </summary>
        public class Fail : WalkResult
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
    /// Each method wraps its arguments in the matching WalkResult variant without checking them.
    /// </summary>
    public class WalkResultFactory : IWalkResultFactory
    {
        public WalkResult ExceptionError(Exception exception)
        {
            return new WalkResult.Fail.ExceptionError(exception);
        }

        public WalkResult Ok(PduTagSingleCollection pduTags, IPEndPoint endPoint, TimeSpan responseTime)
        {
            return new WalkResult.Ok(pduTags, new EndPointResponse(endPoint, responseTime));
        }

        public WalkResult Timeout(IPEndPoint endPoint, TimeSpan responseTime)
        {
            return new WalkResult.Timeout(new EndPointResponse(endPoint, responseTime));
        }

        public WalkResult TimeoutWithMessage(IPEndPoint endPoint, TimeSpan responseTime, Oid timeoutOid, int index)
        {
            return new WalkResult.Timeout.WithMessage(new EndPointResponse(endPoint, responseTime), timeoutOid, index);
        }
    }


}
