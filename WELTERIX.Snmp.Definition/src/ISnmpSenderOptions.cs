/*
 * Settings for a sender: statistics logging and its interval, post-timeout delay, and logging of
 * unexpected requests.
 */
using System;

namespace WELTERIX.Snmp.Definition
{
    public interface ISnmpSenderOptions
    {
        TimeSpan LogStatisticsInterval { get; }
        TimeSpan DelayAfterCheckTimeout { get; }
        bool LogStatistics { get; }
        bool LogUnexpectedRequests { get; }
    }

}
