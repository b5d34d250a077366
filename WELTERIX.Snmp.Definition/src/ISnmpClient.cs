/*
 * Version-neutral SNMP client that runs a get, a walk or a set against the endpoint and context
 * given in each parameter struct.
 */
using WELTERIX.Snmp.Definition;
using System.Threading;
using System.Threading.Tasks;

namespace WELTERIX.Snmp.Definition
{
    public interface ISnmpClient
    {
        Task<GetResult> Get(GetParm parm, CancellationToken ct);

        Task<WalkResult> Walk(WalkParm parm, CancellationToken ct);

        Task<SetResult> Set(SetParm parm, CancellationToken ct);
    }


}
