/*
 * Narrow SNMPv3 contract for callers that only need to do a get.
 */
using WELTERIX.Snmp.Definition;
using System.Threading;
using System.Threading.Tasks;

namespace WELTERIX.Snmp.Definition
{
    public interface ISnmpClientV3_Get
    {
        Task<GetResult> Get(GetParmV3 parm, CancellationToken ct);
    }


}
