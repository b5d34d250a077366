/*
 * Reads one OID from an SNMPv3 agent and turns the outcome into a GetResult. The public Get times
 * the call and passes through GetLocal to the private Get. The private Get first sends a discovery
 * request, then builds the real request from the discovery report through CreateRequestMessage,
 * and resends it once if the agent reports that the request fell outside its time window. A null
 * at any step means no answer came in time and becomes a Timeout result. Thrown exceptions are
 * sorted in the catch of the public Get into error-status, timeout, security and generic results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

using WELTERIX.Snmp.Definition;
using WELTERIX.Snmp.Enums;

using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Messaging;
using Lextm.SharpSnmpLib.Security;

namespace WELTERIX.Snmp
{
    internal class SnmpClientV3_GetSharp
        : SnmpClient_Common_SharpSnmp
        , ISnmpClientV3_Get
    {
        #region Field

        /// <summary>
        /// Builds every GetResult this class returns, for success and for each failure kind.
        /// </summary>
        private readonly IGetResultFactory _GetResultFactory;
        /// <summary>
        /// Picks the privacy provider for each call from the request's SnmpContextV3.
        /// </summary>
        private readonly IPrivacyProviderFactory _ProviderFactory;

        #endregion
        #region Constructor

        public SnmpClientV3_GetSharp(IGetResultFactory getResultFactory, IPrivacyProviderFactory providerFactory)
        {
            _GetResultFactory = getResultFactory;
            _ProviderFactory = providerFactory;
        }

        #endregion
        #region Method

        /// <summary>
        /// Returns the first variable of the agent's reply, or null when any of up to three
        /// exchanges times out; throws for an empty or unexpected report or for a nonzero error
        /// status.
        /// </summary>
        private async Task<Variable> Get(
            IPEndPoint receiver,
            Oid oid,
            SnmpContextV3 context,
            SnmpTimeout snmpTimeout,
            SnmpRetry snmpRetry,
            CancellationToken ct)
        {
            // The same spec applies separately to discovery, the first request and the resend, so
            // one call can last longer than a single timeout.
            ITimeoutSpec timeout = TimeoutSpec.Create(snmpTimeout.TimeSpan, snmpRetry.Value);
            IPrivacyProvider priv = _ProviderFactory.GetPrivacyProviderByID(context);
            // The discovery report is passed to CreateRequestMessage, and the signed or encrypted
            // request is built from it. No request is sent until discovery has answered.
            var report = await Messenger.GetNextDiscovery(SnmpType.GetRequestPdu)
                .GetResponseAsyncFast(receiver, timeout, ct)
                .ConfigureAwait(false);
            if (report == null)
            {
                return null; // timeout
            }

            // A single varbind holding the OID and no value, as a get needs.
            var list = new List<Variable> { new Variable(new ObjectIdentifier(oid.ToDottedString())) };
            ISnmpMessage reply = await CreateRequestMessage(context, list, priv, report)
                .GetResponseAsyncFast(receiver, timeout, ct)
                .ConfigureAwait(false);
            if (reply == null)
            {
                return null; // timeout
            }

            {
                if (reply is ReportMessage newerReport)
                {
                    if (reply.Pdu().Variables.Count == 0)
                    {
                        throw new SnmpException("wrong report message received");
                    }

                    ObjectIdentifier id = reply.Pdu().Variables[0].Id;
                    // Only notInTimeWindow is retried, with the newer report's time data; any
                    // other report reason is thrown with the message Messenger gives for that OID.
                    if (id != Messenger.NotInTimeWindow)
                    {
                        throw new SnmpException(Messenger.GetErrorMessage(id));
                    }

                    // One resend only: if this reply is again a report, it is not checked as a
                    // report, and its first variable is returned below.
                    reply = await CreateRequestMessage(context, list, priv, newerReport)
                        .GetResponseAsyncFast(receiver, timeout, ct)
                        .ConfigureAwait(false);
                    if (reply == null)
                    {
                        return null; // timeout
                    }
                }

                // Checked after the retry too, so its error status is not lost.
                if (reply.Pdu().ErrorStatus.ToInt32() != 0)
                {
                    // The public Get turns this into a WithErrorStatus result that carries the
                    // device's error status.
                    throw ErrorException.Create("error in response", receiver.Address, reply);
                }
            }

            IList<Variable> variables = reply.Pdu().Variables;
            // First throws on an empty varbind list, and the catch in the public Get then reports
            // that through ExceptionError.
            return variables.First();
        }
        private async Task<PduTagSingle> GetLocal(IPEndPoint endPoint, GetParmV3 parm, CancellationToken ct)
        {
            Variable variable = await Get(endPoint, parm.Oid, parm.Context, parm.SendToOption.Timeout, parm.SendToOption.Retry, ct)
                .ConfigureAwait(false);
            if (variable == null)
            {
                return null; // timeout
            }

            VarBind varBind = ToVarBind(variable);
            // The status is set to EveryThingIsAlright rather than read, because a nonzero status
            // has already been thrown.
            return new PduTagSingle(varBind, ErrorStatus.EveryThingIsAlright);
        }

        public async Task<GetResult> Get(GetParmV3 parm, CancellationToken ct)
        {
            // Elapsed is the difference of two TickCount readings in milliseconds; a start of 1000
            // and an end of 1250 give 250 ms.
            int startTick = Environment.TickCount;
            try
            {
                PduTagSingle pdu = await GetLocal(parm.EndPoint, parm, ct)
                    .ConfigureAwait(false);
                var elapsed = TimeSpan.FromMilliseconds(Environment.TickCount - startTick);
                if (pdu == null)
                {
                    return _GetResultFactory.Timeout(parm.EndPoint, parm.Oid, elapsed);
                }

                // Must come before the OID comparison, because an OID under IdPrefix would also
                // fail that comparison and be reported as an unexpected OID.
                if (pdu.Oid.StartWith(IdPrefix))
                {
                    return _GetResultFactory.SnmpV3UsmStatsResponse(parm.EndPoint, parm.Oid, elapsed, pdu.VarBind);
                }

                if (! pdu.Oid.Equals(parm.Oid))
                {
                    return _GetResultFactory.TimeoutWithUnexpectedOid(parm.EndPoint, parm.Oid, elapsed, pdu.VarBind);
                }

                return _GetResultFactory.Ok(pdu, parm.EndPoint, elapsed);
            }
            catch (Exception ex)
            {
                var elapsed = TimeSpan.FromMilliseconds(Environment.TickCount - startTick);
                // A nonzero error status becomes an Ok result that holds the requested OID with no
                // value and the status cast to ErrorStatus. A body that is not a ResponseMessage
                // falls through to ExceptionError.
                if (ex is ErrorException errorException)
                {
                    if (errorException.Body is ResponseMessage body)
                    {
                        var pdu = new PduTagSingle(new VarBind(parm.Oid), (ErrorStatus)body.ErrorStatus.ToInt32());
                        return _GetResultFactory.Ok(pdu, parm.EndPoint, elapsed);
                    }
                }
                else if (ex is Lextm.SharpSnmpLib.Messaging.TimeoutException)
                {
                    return _GetResultFactory.Timeout(parm.EndPoint, parm.Oid, elapsed);
                }
                else if (ex is SnmpException snmpException)
                {
                    // Security failures are recognised by exact message text only; any other
                    // SnmpException, such as "wrong report message received", ends in
                    // ExceptionError.
                    if (snmpException.Message == "unknown security name")
                    {
                        return _GetResultFactory.UnknownSecurityName(parm.EndPoint, parm.Oid, elapsed);
                    }
                    else if (snmpException.Message == "authentication failure")
                    {
                        return _GetResultFactory.AuthenticationFailure(parm.EndPoint, parm.Oid, elapsed);
                    }
                }
                
                // Cancellation and every other unmatched exception end here.
                return _GetResultFactory.ExceptionError(ex, parm.EndPoint, parm.Oid);
            }
        }

        /// <summary>
        /// Used for both the first request and the notInTimeWindow resend; each call takes fresh
        /// message and request ids from Messenger, and the report supplies the agent's engine data.
        /// </summary>
        internal static GetRequestMessage CreateRequestMessage(
            SnmpContextV3 context,
            List<Variable> list,
            IPrivacyProvider priv,
            ReportMessage report)
        {
            // A context name that is null, empty or only whitespace is sent as an empty string, so
            // "  " becomes "".
            return new GetRequestMessage(
                VersionCode.V3,
                Messenger.NextMessageId,
                Messenger.NextRequestId,
                new OctetString(context.User.Value),
                new OctetString(string.IsNullOrWhiteSpace(context.ContextName.Value) ? string.Empty : context.ContextName.Value),
                list,
                priv,
                Messenger.MaxMessageSize,
                report);
        }

        #endregion
    }
}
