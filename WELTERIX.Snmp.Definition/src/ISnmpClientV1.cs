/*
 * SNMPv1 client offering get, walk and set, each driven by a V1 parameter type and cancellable.
 */
using WELTERIX.Snmp.Definition;
using System.Threading;
using System.Threading.Tasks;

namespace WELTERIX.Snmp.Definition
{
    public interface ISnmpClientV1
    {
        Task<GetResult> Get(GetParmV1 parm, CancellationToken ct);

        Task<WalkResult> Walk(WalkParmV1 parm, CancellationToken ct);

        Task<SetResult> Set(SetParmV1 parm, CancellationToken ct);
    }


}
