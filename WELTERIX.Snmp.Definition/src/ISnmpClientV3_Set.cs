/*
 * Narrow SNMPv3 contract for callers that only need to do a set.
 */
using WELTERIX.Snmp.Definition;
using System.Threading;
using System.Threading.Tasks;

namespace WELTERIX.Snmp.Definition
{
    public interface ISnmpClientV3_Set
    {
        Task<SetResult> Set(SetParmV3 parm, CancellationToken ct);
    }

}
