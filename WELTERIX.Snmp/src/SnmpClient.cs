/*
 * Routes version-neutral Get, Walk and Set requests to the version 1 or version 3 client by the
 * runtime type of the request's context. The endpoint, OID or variable binding, and send options
 * are copied into the matching version-specific parameter. A context of any other type, null
 * included, throws SnmpException instead of reaching either client.
 */
using System.Threading;
using System.Threading.Tasks;

using WELTERIX.Snmp.Definition;

namespace WELTERIX.Snmp
{
    internal class SnmpClient : ISnmpClient
    {
        private readonly ISnmpClientV3 _SnmpClientV3;
        private readonly ISnmpClientV1 _SnmpClientV1;
        public SnmpClient(ISnmpClientV3 snmpClientV3, ISnmpClientV1 snmpClientV1)
        {
            _SnmpClientV3 = snmpClientV3;
            _SnmpClientV1 = snmpClientV1;
        }
        /// <summary>
        /// The switch runs when Get is called, so an unknown context throws synchronously rather
        /// than as a faulted task.
        /// </summary>
        public Task<GetResult> Get(GetParm parm, CancellationToken ct) => parm.Context switch
        {
            SnmpContextV1 snmpContextV1 => _SnmpClientV1.Get(new GetParmV1(parm.EndPoint, snmpContextV1, parm.Oid, parm.SendToOptions), ct),
            SnmpContextV3 snmpContextV3 => _SnmpClientV3.Get(new GetParmV3(parm.EndPoint, snmpContextV3, parm.Oid, parm.SendToOptions), ct),
            _ => throw new SnmpException("Unknown Context")
        };
        public Task<WalkResult> Walk(WalkParm parm, CancellationToken ct) => parm.Context switch
        {
            SnmpContextV1 snmpContextV1 => _SnmpClientV1.Walk(new WalkParmV1(parm.EndPoint, snmpContextV1, parm.Oid, parm.SendToOptions), ct),
            SnmpContextV3 snmpContextV3 => _SnmpClientV3.Walk(new WalkParmV3(parm.EndPoint, snmpContextV3, parm.Oid, parm.SendToOptions), ct),
            _ => throw new SnmpException("Unknown Context")
        };
        public Task<SetResult> Set(SetParm parm, CancellationToken ct) => parm.Context switch
        {
            SnmpContextV1 snmpContextV1 => _SnmpClientV1.Set(new SetParmV1(parm.EndPoint, snmpContextV1, parm.VarBind, parm.SendToOptions), ct),
            SnmpContextV3 snmpContextV3 => _SnmpClientV3.Set(new SetParmV3(parm.EndPoint, snmpContextV3, parm.VarBind, parm.SendToOptions), ct),
            _ => throw new SnmpException("Unknown Context")
        };
    }
}
