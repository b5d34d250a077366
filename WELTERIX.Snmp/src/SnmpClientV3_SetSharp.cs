/*
 * Writes one value to an SNMPv3 agent and turns the outcome into a SetResult. The public Set times
 * the call and passes through SetLocal to the private Set. The private Set sends a discovery
 * request, builds the set request from the report, and resends it once on a notInTimeWindow
 * report. A null reply becomes a Timeout result, a nonzero error status becomes an Ok result that
 * carries that status, and every other exception becomes ExceptionError.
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
    internal class SnmpClientV3_SetSharp
        : SnmpClient_Common_SharpSnmp
        , ISnmpClientV3_Set
    {
        #region Field

        /// <summary>
        /// Builds every SetResult this class returns.
        /// </summary>
        private readonly ISetResultFactory _SetResultFactory;
        private readonly IPrivacyProviderFactory _ProviderFactory;

        #endregion
        #region Constructor

        public SnmpClientV3_SetSharp(ISetResultFactory setResultFactory, IPrivacyProviderFactory providerFactory)
        {
            _SetResultFactory = setResultFactory;
            _ProviderFactory = providerFactory;
        }

        #endregion
        #region Method

        private async Task<Variable> Set(
            IPEndPoint endPoint,
            Oid oid,
            OidValue oidValue,
            SnmpContextV3 context,
            SnmpTimeout snmpTimeout,
            SnmpRetry snmpRetry,
            CancellationToken ct)
        {
            ITimeoutSpec timeout = TimeoutSpec.Create(snmpTimeout.TimeSpan, snmpRetry.Value);
            // Wraps the OidValue as SNMP data so that the varbind carries the value to be written.
            var data = new SnmpDataFromOidValue(oidValue);
            var list = new List<Variable>() { new Variable(new ObjectIdentifier(oid.ToDottedString()), data) };
            IPrivacyProvider priv = _ProviderFactory.GetPrivacyProviderByID(context);
            // Discovery is sent as a get-request PDU here too; only its report is used, to build
            // the set request.
            var report = await Messenger.GetNextDiscovery(SnmpType.GetRequestPdu)
                .GetResponseAsyncFast(endPoint, timeout, ct)
                .ConfigureAwait(false);
            if (report == null)
            {
                return null; // timeout
            }

            ISnmpMessage reply = await CreateRequestMessage(context, list, priv, report)
                .GetResponseAsyncFast(endPoint, timeout, ct)
                .ConfigureAwait(false);
            if (reply == null)
            {
                return null; // timeout
            }

            {
                if (reply is ReportMessage newerReport)
                {
                    // A report with no varbinds gives no reason to act on, so it is treated as a
                    // protocol error.
                    if (reply.Pdu().Variables.Count == 0)
                    {
                        throw new SnmpException("wrong report message received");
                    }

                    ObjectIdentifier id = reply.Pdu().Variables[0].Id;
                    // Only notInTimeWindow is retried; any other report reason is thrown with the
                    // message Messenger gives for that OID.
                    if (id != Messenger.NotInTimeWindow)
                    {
                        throw new SnmpException(Messenger.GetErrorMessage(id));
                    }

                    // One resend only: a second report is not checked as a report and passes on to
                    // the status check.
                    reply = await CreateRequestMessage(context, list, priv, newerReport)
                        .GetResponseAsyncFast(endPoint, timeout, ct)
                        .ConfigureAwait(false);
                    if (reply == null)
                    {
                        return null; // timeout
                    }
                }

                // Checked after the retry too, so its error status is not lost.
                if (reply.Pdu().ErrorStatus.ToInt32() != 0)
                {
                    throw ErrorException.Create("error in response", endPoint.Address, reply);
                }
            }

            // Returns the agent's first varbind rather than the value that was sent; an empty list
            // throws and ends in ExceptionError.
            return reply.Pdu().Variables.First();
        }
        private async Task<PduTagSingle> SetLocal(IPEndPoint endpoint, SetParmV3 parm, CancellationToken ct)
        {
            Variable variable = await Set(
                endpoint,
                parm.VarBind.Oid,
                parm.VarBind.Value,
                parm.Context,
                parm.SendToOption.Timeout,
                parm.SendToOption.Retry,
                ct)
                .ConfigureAwait(false);

            if (variable == null)
            {
                return null; // timeout
            }
            var varBind = ToVarBind(variable);
            // A zero status is implied here, since a nonzero one was thrown in Set.
            return new PduTagSingle(varBind, ErrorStatus.EveryThingIsAlright);
        }
        public async Task<SetResult> Set(SetParmV3 parm, CancellationToken ct)
        {
            int startTick = Environment.TickCount;
            try
            {
                PduTagSingle pdu = await SetLocal(parm.EndPoint, parm, ct).ConfigureAwait(false);
                // Elapsed is in TickCount milliseconds; for example, a start of 5000 and an end of
                // 5400 give 400 ms.
                var elapsed = TimeSpan.FromMilliseconds(Environment.TickCount - startTick);
                if (pdu == null)
                {
                    // The timeout result carries no OID, and the OID that comes back is never
                    // compared with the one that was written.
                    return _SetResultFactory.Timeout(parm.EndPoint, elapsed);
                }

                return _SetResultFactory.Ok(pdu, parm.EndPoint, elapsed);
            }
            catch (Exception ex)
            {
                var elapsed = TimeSpan.FromMilliseconds(Environment.TickCount - startTick);
                if (ex is ErrorException errorException)
                {
                    // The agent's nonzero error status is returned as an Ok result that holds the
                    // written OID with no value and the status cast to ErrorStatus.
                    if (errorException.Body is ResponseMessage body)
                    {
                        var pdu = new PduTagSingle(new VarBind(parm.VarBind.Oid), (ErrorStatus)body.ErrorStatus.ToInt32());
                        return _SetResultFactory.Ok(pdu, parm.EndPoint, elapsed);
                    }
                }

                // No timeout or security-message matching is done here: library timeouts,
                // cancellation and report errors all end in ExceptionError, which gets only the
                // exception.
                return _SetResultFactory.ExceptionError(ex);
            }
        }

        /// <summary>
        /// Used for the first request and the resend; each build takes new ids from Messenger and
        /// engine data from the report.
        /// </summary>
        internal static SetRequestMessage CreateRequestMessage(
            SnmpContextV3 context,
            List<Variable> list,
            IPrivacyProvider priv,
            ReportMessage report)
        {
            // A blank or whitespace-only context name is sent as an empty string.
            return new SetRequestMessage(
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
