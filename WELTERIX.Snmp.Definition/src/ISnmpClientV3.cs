/*
 * SNMPv3 client offering get, walk and set, each driven by a V3 parameter type and cancellable.
 */
using WELTERIX.Snmp.Definition;
using System.Threading;
using System.Threading.Tasks;

namespace WELTERIX.Snmp.Definition
{
    public interface ISnmpClientV3
    {
        Task<GetResult> Get(GetParmV3 parm, CancellationToken ct);

        Task<WalkResult> Walk(WalkParmV3 parm, CancellationToken ct);

        Task<SetResult> Set(SetParmV3 parm, CancellationToken ct);
    }



}
