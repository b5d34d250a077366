/*
 * Paces callers to a set number of operations per second using Stopwatch ticks. StopwatchHelper
 * waits a tick count by sleeping the whole milliseconds, then spinning through the rest with
 * Task.Yield. Each throttling class guards AwaitNext and frequency changes with one SemaphoreSlim,
 * so waiting callers are released one at a time. Releases are at least one interval apart, counted
 * from the end of the previous wait, and a frequency value of zero bypasses all waiting.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

using WELTERIX.Snmp.Definition;

namespace WELTERIX.Snmp
{
    public static class StopwatchHelper
    {
        public static async Task StopwatchDelay(long time, CancellationToken ct)
        {
            // Whole milliseconds, rounded down: with a 10,000,000 Hz clock, 25,000 ticks give 2 ms
            // and leave 5,000 ticks for the spin below.
            long delay = (1000 * time) / Stopwatch.Frequency;
            if (delay >= 1)
            {
                await Task.Delay((int)delay, ct).ConfigureAwait(false);
                time -= delay * Stopwatch.Frequency / 1000;
            }
            ct.ThrowIfCancellationRequested();
            // A zero or negative time ends the loop at once.
            var stop = Stopwatch.GetTimestamp() + time;
            while (Stopwatch.GetTimestamp() < stop)
            {
                await Task.Yield();
            }
        }
    }
    public sealed class BandwidthThrottling : IBandwidthThrottling, IBandwidthThrottlingConfig
    {
        public BandWidthThrottlingFrequency CurrentFrequency { get; private set; }
        private long _Delta;
        /// <summary>
        /// Starts at construction time, so the first AwaitNext does not wait.
        /// </summary>
        private long _Next = Stopwatch.GetTimestamp();
        private SemaphoreSlim _SemaphoreSlim = new(1, 1);
        public BandwidthThrottling()
        {
            CurrentFrequency = BandWidthThrottlingFrequency.DEFAULT;
            SetFrequencyRaw(BandWidthThrottlingFrequency.DEFAULT);

        }
        public async Task AwaitNext(CancellationToken ct)
        {
            if (CurrentFrequency.Value == 0)
            {
                return;
            }
            await _SemaphoreSlim.WaitAsync(ct).ConfigureAwait(false);
            try
            {
                // A past slot gives a negative time, which returns without waiting; a cancellation
                // seen in the delay throws and leaves _Next unchanged.
                await StopwatchHelper.StopwatchDelay(_Next - Stopwatch.GetTimestamp(), ct);
                // Set after the wait, so the interval runs from this release and missed time is
                // not made up.
                _Next = Stopwatch.GetTimestamp() + _Delta;
            }
            finally
            {
                _SemaphoreSlim.Release();
            }
        }
        private void SetFrequencyRaw(BandWidthThrottlingFrequency frequency)
        {
            CurrentFrequency = frequency;
            if (CurrentFrequency.Value == 0)
            {
                _Delta = 0;
                return;
            }
            // Ticks per operation, rounded down: 10,000,000 Hz at 100 per second gives 100,000
            // ticks.
            _Delta = Stopwatch.Frequency / CurrentFrequency.Value;
        }
        public void SetFrequency(BandWidthThrottlingFrequency frequency)
        {
            // Blocks the thread; an AwaitNext holding the semaphore delays the change until its
            // wait ends.
            _SemaphoreSlim.Wait();
            try
            {
                SetFrequencyRaw(frequency);
            }
            finally
            {
                _SemaphoreSlim.Release();
            }
        }
        public async Task SetFrequency(BandWidthThrottlingFrequency frequency, CancellationToken ct)
        {
            await _SemaphoreSlim.WaitAsync(ct).ConfigureAwait(false);
            try
            {
                SetFrequencyRaw(frequency);
            }
            finally
            {
                _SemaphoreSlim.Release();
            }
        }
    }

    public sealed class BandwidthThrottlingV2 : IBandwidthThrottling, IBandwidthThrottlingConfig
    {
        public BandWidthThrottlingFrequency CurrentFrequency { get; private set; }
        private long _Last;
        private long _Delta;
        private SemaphoreSlim _SemaphoreSlim = new(1, 1);
        public BandwidthThrottlingV2()
        {
            CurrentFrequency = BandWidthThrottlingFrequency.DEFAULT;
            SetFrequencyRaw(BandWidthThrottlingFrequency.DEFAULT);

        }
        public async Task AwaitNext(CancellationToken ct)
        {
            if (CurrentFrequency.Value == 0)
            {
                return;
            }
            await _SemaphoreSlim.WaitAsync(ct).ConfigureAwait(false);
            try
            {
                var currentTime = Stopwatch.GetTimestamp();
                var delta = currentTime - _Last;
                // Waits only the unused part of the interval, and makes no delay call once it has
                // passed.
                if (delta < _Delta)
                {
                    await StopwatchHelper.StopwatchDelay(_Delta - delta, ct);
                }
                // Taken after the delay, so the next interval runs from this release.
                _Last = Stopwatch.GetTimestamp();

            }
            finally
            {
                _SemaphoreSlim.Release();
            }
        }
        private void SetFrequencyRaw(BandWidthThrottlingFrequency frequency)
        {
            CurrentFrequency = frequency;
            if (CurrentFrequency.Value == 0)
            {
                _Delta = 0;
                return;
            }
            _Delta = Stopwatch.Frequency / CurrentFrequency.Value;
        }
        public void SetFrequency(BandWidthThrottlingFrequency frequency)
        {
            _SemaphoreSlim.Wait();
            try
            {
                SetFrequencyRaw(frequency);
            }
            finally
            {
                _SemaphoreSlim.Release();
            }
        }
        /// <summary>
        /// Cancellation while waiting for the semaphore leaves the frequency unchanged.
        /// </summary>
        public async Task SetFrequency(BandWidthThrottlingFrequency frequency, CancellationToken ct)
        {
            await _SemaphoreSlim.WaitAsync(ct).ConfigureAwait(false);
            try
            {
                SetFrequencyRaw(frequency);
            }
            finally
            {
                _SemaphoreSlim.Release();
            }
        }
    }
}
