/*
 * Models every outcome of one SNMP get as a subclass of GetResult: Ok, the UnexpectedResponse
 * variants, Timeout and Fail.ExceptionError. GetResultFactory builds them and wraps the endpoint
 * and response time into an EndPointResponse. A reply whose ErrorStatus is not noError becomes
 * WithErrorStatus rather than Ok, so Ok always means an error-free reply. A retry loop asks
 * IsFinalResult whether to stop, and each variant describes itself through ToDebugString for
 * logging.
 */
using WELTERIX.Snmp.Definition;
using System;
using System.Net;

namespace WELTERIX.Snmp.Definition
{
    public abstract class GetResult
    {

        /// <summary>
        /// Protected, so a GetResult can only exist as one of the derived variants.
        /// </summary>
        protected GetResult()
        {

        }

        /// <summary>
        /// Returns a FormattableString rather than a string, so the caller chooses the culture and
        /// when formatting happens.
        /// </summary>
        public abstract FormattableString ToDebugString();

        /// <summary>
        /// Only a Timeout with retries left is non-final; Ok, every UnexpectedResponse and every
        /// Fail always end the loop. For example, a Timeout with retry Value 2 gives false, so the
        /// loop tries again; the same Timeout with SnmpRetry.Never gives true.
        /// </summary>
        public bool IsFinalResult(SnmpRetry retry)
        {
            return this is Ok || !(this is Timeout) || !retry.MoreRetries;
        }

        /// <summary>
        /// A reply that arrived with ErrorStatus noError when built by GetResultFactory.Ok.
        /// </summary>
        public class Ok : GetResult
        {
            public Ok(PduTagSingle pduTag, EndPointResponse response)
            {
                PduTag = pduTag;
                Response = response;
            }

            public PduTagSingle PduTag { get; }

            public EndPointResponse Response { get; }

            public override FormattableString ToDebugString()
            {
                return $"GetResult:Ok Oid: {PduTag.ToDebugString()} {Response.ToDebugString()}";
            }
        }

        /// <summary>
        /// A reply arrived but cannot be used as the value; Oid is the requested OID and Response
        /// carries the endpoint and timing.
        /// </summary>
        public abstract class UnexpectedResponse : GetResult
        {

            public UnexpectedResponse(Oid oid, EndPointResponse response)
            {
                Oid = oid;
                Response = response;
            }

            public Oid Oid { get; }

            public EndPointResponse Response { get; }

            /// <summary>
            /// VarBind holds the varbind the endpoint returned in place of the requested value, as
            /// handed to the factory's stat parameter.
            /// </summary>
            public class V3UsmStatsResponse : UnexpectedResponse
            {
                public V3UsmStatsResponse(Oid oid, EndPointResponse response, IVarBind varBind) : base(oid, response)
                {
                    VarBind = varBind;
                }

                public IVarBind VarBind { get; }

                public override FormattableString ToDebugString()
                {
                    // Prints the returned varbind's OID and hex value, not the requested Oid.
                    return $"GetResult:UnexpectedResponse:V3UsmStatsResponse Oid:{VarBind.Oid.ToDottedString()} Value:{VarBind.Value.ToHexString()} {Response.ToDebugString()}";
                }
            }

            /// <summary>
            /// Built by GetResultFactory.TimeoutWithUnexpectedOid, yet it derives from
            /// UnexpectedResponse, not Timeout, so IsFinalResult treats it as final.
            /// </summary>
            public class UnexpectedOid : UnexpectedResponse
            {
                public UnexpectedOid(Oid oid, EndPointResponse response, IVarBind varBind) : base(oid, response)
                {
                    VarBind = varBind;
                }

                public IVarBind VarBind { get; }

                public override FormattableString ToDebugString()
                {
                    return $"GetResult:UnexpectedResponse:UnexpectedOid Oid:{VarBind.Oid.ToDottedString()} Value:{VarBind.Value.ToHexString()} {Response.ToDebugString()}";
                }
            }

            public class UnknownSecurityName : UnexpectedResponse
            {
                public UnknownSecurityName(Oid oid, EndPointResponse response) : base(oid, response)
                {
                }

                public override FormattableString ToDebugString()
                {
                    return $"GetResult:UnexpectedResponse:UnknownSecurityName Oid:{Oid.ToDottedString()} {Response.ToDebugString()}";
                }
            }

            public class AuthenticationFailure : UnexpectedResponse
            {
                public AuthenticationFailure(Oid oid, EndPointResponse response) : base(oid, response)
                {
                }

                public override FormattableString ToDebugString()
                {
                    return $"GetResult:UnexpectedResponse:AuthenticationFailure Oid:{Oid.ToDottedString()} {Response.ToDebugString()}";
                }
            }

            /// <summary>
            /// Built by GetResultFactory.Ok when the reply's ErrorStatus is not noError; Oid is
            /// then taken from pduTag.Oid.
            /// </summary>
            public class WithErrorStatus : UnexpectedResponse
            {
                public WithErrorStatus(PduTagSingle pduTag, Oid oid, EndPointResponse response) : base(oid, response)
                {
                    PduTag = pduTag;
                }

                public PduTagSingle PduTag { get; }

                public override FormattableString ToDebugString()
                {
                    // ErrorStatus is read from PduTag, so PduTag must not be null when this is
                    // logged.
                    return $"GetResult:UnexpectedResponse:WithErrorStatus Oid:{Oid.ToDottedString()} ErrorStatus:{PduTag.ErrorStatus} {Response.ToDebugString()}";
                }
            }
        }


        /// <summary>
        /// The only variant for which IsFinalResult can return false.
        /// </summary>
        public class Timeout : GetResult
        {
            public Timeout(Oid oid, EndPointResponse response)
            {
                Oid = oid;
                Response = response;
            }

            public Oid Oid { get; }

            public EndPointResponse Response { get; }

            public override FormattableString ToDebugString()
            {
                return $"GetResult:Timeout Oid: {Oid} {Response.ToDebugString()}";
            }
        }

        /// <summary>
        /// Abstract with a protected constructor, so a failure is always a concrete subclass such
        /// as ExceptionError.
        /// </summary>
        public abstract class Fail : GetResult
        {
            protected Fail() { }

            /// <summary>
            /// Holds no response time, only the endpoint, OID and the caught exception.
            /// </summary>
            public class ExceptionError : Fail
            {
                public ExceptionError(Exception exception, IPEndPoint endPoint, Oid oid)
                {
                    Exception = exception;
                    EndPoint = endPoint;
                    Oid = oid;
                }

                public Exception Exception { get; }

                public IPEndPoint EndPoint { get; }

                public Oid Oid { get; }

                public override FormattableString ToDebugString()
                {
                    // Only the endpoint is printed; the exception and Oid are left out of this
                    // text.
                    return $"GetResult:Fail:ExceptionError EndPoint:{EndPoint}";
                }
            }
        }
    }

    public class GetResultFactory : IGetResultFactory
    {
        public GetResult ExceptionError(Exception exception, IPEndPoint endPoint, Oid oid)
        {
            return new GetResult.Fail.ExceptionError(exception, endPoint, oid);
        }

        /// <summary>
        /// Chooses the variant from pduTag.ErrorStatus: noError gives Ok, anything else gives
        /// WithErrorStatus with the same timing.
        /// </summary>
        public GetResult Ok(PduTagSingle pduTag, IPEndPoint endPoint, TimeSpan responseTime)
        {
            if (pduTag.ErrorStatus != Enums.ErrorStatus.noError)
            {
                return new GetResult.UnexpectedResponse.WithErrorStatus(pduTag, pduTag.Oid, new EndPointResponse(endPoint, responseTime));
            }

            return new GetResult.Ok(pduTag, new EndPointResponse(endPoint, responseTime));
        }

        public GetResult Timeout(IPEndPoint endPoint, Oid oid, TimeSpan responseTime)
        {
            return new GetResult.Timeout(oid, new EndPointResponse(endPoint, responseTime));
        }

        public GetResult SnmpV3UsmStatsResponse(IPEndPoint endPoint, Oid oid, TimeSpan responseTime, IVarBind stat)
        {
            return new GetResult.UnexpectedResponse.V3UsmStatsResponse(oid, new EndPointResponse(endPoint, responseTime), stat);
        }

        /// <summary>
        /// Despite its name, this returns an UnexpectedResponse.UnexpectedOid, not a Timeout, so
        /// the result counts as final.
        /// </summary>
        public GetResult TimeoutWithUnexpectedOid(IPEndPoint endPoint, Oid oid, TimeSpan responseTime, IVarBind unexpected)
        {
            return new GetResult.UnexpectedResponse.UnexpectedOid(oid, new EndPointResponse(endPoint, responseTime), unexpected);
        }


        public GetResult UnknownSecurityName(IPEndPoint endPoint, Oid oid, TimeSpan responseTime)
        {
            return new GetResult.UnexpectedResponse.UnknownSecurityName(oid, new EndPointResponse(endPoint, responseTime));
        }

        public GetResult AuthenticationFailure(IPEndPoint endPoint, Oid oid, TimeSpan responseTime)
        {
            return new GetResult.UnexpectedResponse.AuthenticationFailure(oid, new EndPointResponse(endPoint, responseTime));
        }
    }


}
