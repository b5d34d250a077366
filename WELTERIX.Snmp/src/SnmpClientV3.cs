/*
 * Collects the SNMP version 3 Walk, Get and Set handlers behind one interface and forwards each
 * call unchanged, with its cancellation token, to the matching handler.
 */
using System.Threading;
using System.Threading.Tasks;

using WELTERIX.Snmp.Definition;

namespace WELTERIX.Snmp
{
    internal class SnmpClientV3 : ISnmpClientV3
    {
        private readonly ISnmpClientV3_Walk _SnmpClientV3_Walk;
        private readonly ISnmpClientV3_Get _SnmpClientV3_Get;
        private readonly ISnmpClientV3_Set _SnmpClientV3_Set;
        /// <summary>
        /// The parameter order is Walk, Get, Set, unlike the version 1 client; the handlers are
        /// stored as given with no null check.
        /// </summary>
        public SnmpClientV3(ISnmpClientV3_Walk snmpClientV3_Walk, ISnmpClientV3_Get snmpClientV3_Get, ISnmpClientV3_Set snmpClientV3_Set)
        {
            _SnmpClientV3_Walk = snmpClientV3_Walk;
            _SnmpClientV3_Get = snmpClientV3_Get;
            _SnmpClientV3_Set = snmpClientV3_Set;
        }
        public Task<WalkResult> Walk(WalkParmV3 parm, CancellationToken ct) => _SnmpClientV3_Walk.Walk(parm, ct);
        public Task<GetResult> Get(GetParmV3 parm, CancellationToken ct) => _SnmpClientV3_Get.Get(parm, ct);
        public Task<SetResult> Set(SetParmV3 parm, CancellationToken ct) => _SnmpClientV3_Set.Set(parm, ct);
    }
}
