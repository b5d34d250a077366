/*
 * Gathers the SNMP version 1 Get, Set and Walk handlers behind one interface, passing each call
 * straight to its handler with the same parameters and cancellation token.
 */
using System.Threading;
using System.Threading.Tasks;

using WELTERIX.Snmp.Definition;

namespace WELTERIX.Snmp
{
    internal class SnmpClientV1 : ISnmpClientV1
    {
        private readonly ISnmpClientV1_Get _SnmpClientV1_Get;
        private readonly ISnmpClientV1_Set _SnmpClientV1_Set;
        private readonly ISnmpClientV1_Walk _SnmpClientV1_Walk;
        /// <summary>
        /// The three handlers are stored as given; a null one fails only when its operation is
        /// called.
        /// </summary>
        public SnmpClientV1(ISnmpClientV1_Get snmpClientV1_Get, ISnmpClientV1_Set snmpClientV1_Set, ISnmpClientV1_Walk snmpClientV1_Walk)
        {
            _SnmpClientV1_Get = snmpClientV1_Get;
            _SnmpClientV1_Set = snmpClientV1_Set;
            _SnmpClientV1_Walk = snmpClientV1_Walk;
        }
        public Task<GetResult> Get(GetParmV1 parm, CancellationToken ct) => _SnmpClientV1_Get.Get(parm, ct);
        public Task<SetResult> Set(SetParmV1 parm, CancellationToken ct) => _SnmpClientV1_Set.Set(parm, ct);
        public Task<WalkResult> Walk(WalkParmV1 parm, CancellationToken ct) => _SnmpClientV1_Walk.Walk(parm, ct);
    }
}
