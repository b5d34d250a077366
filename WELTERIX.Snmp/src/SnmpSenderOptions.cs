/*
 * Immutable settings read by SnmpSender: how often statistics are logged, the pause between
 * timeout scans, and two switches for optional logging.
 */
using System;
using WELTERIX.Snmp.Definition;

namespace WELTERIX.Snmp;

public sealed class SnmpSenderOptions :
		ISnmpSenderOptions
{
		public TimeSpan LogStatisticsInterval  { get; }
		public TimeSpan DelayAfterCheckTimeout { get; }
		public bool     LogStatistics          { get; }
		public bool     LogUnexpectedRequests  { get; }

		public SnmpSenderOptions(
				TimeSpan  logStatisticsInterval,
				TimeSpan  delayAfterCheckTimeout,
				bool      logStatistics,
				bool      logUnexpectedRequests)
		{
				LogStatisticsInterval  = logStatisticsInterval;
				DelayAfterCheckTimeout = delayAfterCheckTimeout;
				LogStatistics          = logStatistics;
				LogUnexpectedRequests  = logUnexpectedRequests;
		}

		/// <summary>
		/// Logs statistics every 5 minutes, pauses 100 ms between timeout scans, and leaves both
		/// optional logs off.
		/// </summary>
		public static ISnmpSenderOptions DEFAULT = new SnmpSenderOptions(TimeSpan.FromMinutes(5),TimeSpan.FromMilliseconds(100),false,false);
}
