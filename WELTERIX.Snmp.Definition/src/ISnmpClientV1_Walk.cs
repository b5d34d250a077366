/*
 * Narrow SNMPv1 contract for callers that only need to do a walk.
 */
using WELTERIX.Snmp.Definition;
using System.Threading;
using System.Threading.Tasks;

namespace WELTERIX.Snmp.Definition
{
    public interface ISnmpClientV1_Walk
    {
        Task<WalkResult> Walk(WalkParmV1 parm, CancellationToken ct);
    }
}
