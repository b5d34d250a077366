/*
 * Counts packets and, roughly once per second of Stopwatch time, hands the meter monitor two
 * values: the packets counted since the previous report and the ticks that elapsed. Every call to
 * Increment adds one and checks whether a report is due.
 */
using System.Diagnostics;

namespace WELTERIX.Snmp
{
    internal class BandwidthMeasure : IBandwidthMeasure
    {
        private readonly IMeterMonitor _MeterMonitor;

        private long _PacketCount = 0;

        private long _Delta;
        private long _LastPacketCount = 0;
        private long _LastPacketMeasure;
        private long _NextPacketMeasure;

        public BandwidthMeasure(IMeterMonitor meterMonitor)
        {
            // One second in ticks, the minimum gap between reports.
            _Delta = Stopwatch.Frequency;
            _LastPacketMeasure = Stopwatch.GetTimestamp();

            _MeterMonitor = meterMonitor;
        }
        public void Increment()
        {
            _PacketCount++;
            long packetMeasure = Stopwatch.GetTimestamp();
            // _NextPacketMeasure starts at zero, so the first call always reports.
            if (packetMeasure > _NextPacketMeasure)
            {
                long packetCount = _PacketCount - _LastPacketCount;
                long stopwatchTime = packetMeasure - _LastPacketMeasure;
                _MeterMonitor.Add(stopwatchTime, packetCount);

                _LastPacketCount = _PacketCount;
                _LastPacketMeasure = packetMeasure;
                _NextPacketMeasure = packetMeasure + _Delta;
            }
        }

    }
}
