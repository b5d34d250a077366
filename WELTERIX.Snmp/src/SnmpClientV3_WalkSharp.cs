/*
 * Runs an SNMPv3 subtree walk through SharpSnmpLib and maps the result to this library's
 * WalkResult. It first sends an engine discovery. It then gets a privacy provider for the context
 * and bulk-walks from the start OID. The outcome is turned into an Ok or Timeout record. Walk
 * converts the variables to VarBinds and measures the elapsed time. It turns every exception into
 * an error result.
 */
using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Messaging;
using Lextm.SharpSnmpLib.Security;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using WELTERIX.Snmp;
using WELTERIX.Snmp.Definition;
using Oid = WELTERIX.Snmp.Definition.Oid;

namespace WELTERIX.Snmp
{
    internal class SnmpClientV3_WalkSharp : SnmpClient_Common_SharpSnmp, ISnmpClientV3_Walk
    {
        private readonly IWalkResultFactory _WalkResultFactory;
        private readonly IPrivacyProviderFactory _ProviderFactory;

        /// <summary>
        /// A closed pair of outcomes: Ok with all variables, or Timeout with what was collected so
        /// far plus the point where it stopped.
        /// </summary>
        private record SharpSnmpWalkResult
        {
            public record Ok(IEnumerable<Variable> Variables) : SharpSnmpWalkResult;

            public record Timeout(IEnumerable<Variable> Variables, Int32 Index, ObjectIdentifier TimeOutOid) : SharpSnmpWalkResult;
        }

        public SnmpClientV3_WalkSharp(IWalkResultFactory walkResultFactory, IPrivacyProviderFactory providerFactory)
        {
            this._WalkResultFactory = walkResultFactory;
            this._ProviderFactory = providerFactory;
        }

        private async Task<SharpSnmpWalkResult> WalkV3(IPEndPoint endPoint, ObjectIdentifier walkStart, SnmpContextV3 context, SnmpTimeout snmpTimeout, SnmpRetry snmpRetry, CancellationToken ct)
        {
            // One spec carries both the per-try timeout and the retry count into discovery and the
            // walk.
            var timeout = TimeoutSpec.Create(snmpTimeout.TimeSpan, snmpRetry.Value);
            // Discovery must succeed before the walk, because its response message is passed to
            // BulkWalkAsyncFast2.
            var discoveryMsg = await Messenger.GetNextDiscovery(SnmpType.GetBulkRequestPdu)
                .GetResponseAsyncFast(endPoint, timeout, ct).ConfigureAwait(false);
            // A failed discovery is reported as a timeout at index 1 on the start OID, with no
            // variables.
            if (discoveryMsg is null)
            {
                return new SharpSnmpWalkResult.Timeout(Array.Empty<Variable>(), 1, walkStart);
            }

            var privacyProvider = _ProviderFactory.GetPrivacyProviderByID(context);

            var variables = new List<Variable>();
            // The variables list is filled by the walk, so on a timeout it still holds the
            // variables received before it.
            var bulkWalkResult = await Messenger.BulkWalkAsyncFast2(VersionCode.V3, endPoint,
                new OctetString(context.User.Value),
                new OctetString(string.IsNullOrWhiteSpace(context.ContextName.Value) ? string.Empty : context.ContextName.Value),
                walkStart,
                variables,
                1, WalkMode.WithinSubtree,
                privacyProvider, discoveryMsg, timeout, ct).ConfigureAwait(false);

            // Any other result type throws, and Walk catches that and returns it as an exception
            // error.
            return bulkWalkResult switch
            {
                BulkWalkResult.Ok => new SharpSnmpWalkResult.Ok(variables),
                BulkWalkResult.Timeout bulkWalkTimeout => new SharpSnmpWalkResult.Timeout(variables, bulkWalkTimeout.Index, bulkWalkTimeout.Seed.Id),
                _ => throw new Exception("Unknown BulkWalkResult"),
            };
        }
        /// <summary>
        /// Never lets an exception escape from the walk itself: failures and cancellation come back
        /// as ExceptionError results.
        /// </summary>
        public async Task<WalkResult> Walk(WalkParmV3 parm, CancellationToken ct)
        {
            // The elapsed time covers discovery and the whole walk, from this tick to the end.
            var start = Environment.TickCount;
            try
            {
                var walkResult = await WalkV3(parm.EndPoint,
                                                            new ObjectIdentifier(parm.Oid.ToDottedString()),
                                                            parm.Context,
                                                            parm.SendToOption.Timeout, parm.SendToOption.Retry,
                                                            ct).ConfigureAwait(false);
                var elapsed = TimeSpan.FromMilliseconds(Environment.TickCount - start);
                if (walkResult is SharpSnmpWalkResult.Ok ok)
                {
                    // Every variable is marked NoError, because only completed walks reach this
                    // branch.
                    var variables = new PduTagSingleCollection(ok.Variables.Select(p => new PduTagSingle(ToVarBind(p), WELTERIX.Snmp.Enums.ErrorStatus.NoError)));
                    return _WalkResultFactory.Ok(variables, parm.EndPoint, elapsed);
                }
                else if (walkResult is SharpSnmpWalkResult.Timeout timeout)
                {
                    // Only the stop OID and its index are reported; the partial variables in the
                    // timeout record are dropped here.
                    return _WalkResultFactory.TimeoutWithMessage(parm.EndPoint, elapsed, WELTERIX.Snmp.Definition.Oid.Create(timeout.TimeOutOid.ToDottedString()), timeout.Index);
                }
                else
                {
                    throw new Exception("Unknown SharpSnmpWalkResult");
                }
            }
            catch (Exception ex)
            {
                return _WalkResultFactory.ExceptionError(ex);
            }
        }
    }
}
