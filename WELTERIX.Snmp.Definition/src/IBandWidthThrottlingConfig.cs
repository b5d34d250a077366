using System.Threading;
using System.Threading.Tasks;

namespace WELTERIX.Snmp.Definition
{
    /// <summary>
    /// Exposes the current bandwidth setting and allows to configure it.
    /// </summary>
    public interface IBandwidthThrottlingConfig
    {
        BandWidthThrottlingFrequency CurrentFrequency { get; }
        /// <summary>
        /// Synchronous and awaitable forms of the same change. Only the awaitable one can be
        /// cancelled.
        /// </summary>
        void SetFrequency(BandWidthThrottlingFrequency frequency);
        Task SetFrequency(BandWidthThrottlingFrequency frequency, CancellationToken ct);
    }
}
