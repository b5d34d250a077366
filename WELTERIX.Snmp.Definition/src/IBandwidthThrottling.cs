using System.Threading;
using System.Threading.Tasks;

namespace WELTERIX.Snmp.Definition
{
    /// <summary>
    /// Allows to throttle the bandwidth
    /// </summary>
    public interface IBandwidthThrottling
    {
        /// <summary>
        /// Completes when the next request may go out. ct cancels the wait.
        /// </summary>
        Task AwaitNext(CancellationToken ct);
    }
}
