/*
 * Counts client events such as packets sent, packets received and sorted by outcome, timeouts, and
 * completions that arrive just before a retry or a removal. Each counter has its own increment
 * method that uses Interlocked, so it can be called from any thread. Dump turns the counters into
 * lines of text.
 */
using System.Collections.Generic;

namespace WELTERIX.Snmp.Client.Internal
{
    class SnmpStatistics
    {
        long _PackageSend;
        long _PackageReceived;
        long _PackageReceivedNoRequestID;
        long _PackageReceivedUnknown;
        long _PackageReceivedDeserializeFailed;

        long _TimeoutDetected;
        long _TimeoutRetryDetected;
        long _CompletedJustBeforeRetry;
        long _CompletedJustBeforeRemoval;

        /// <summary>
        /// This is a lazy iterator, so each counter is read only when its line is enumerated, and
        /// the lines do not form one snapshot taken at a single moment.
        /// </summary>
        public IEnumerable<string> Dump()
        {
            yield return "SNMP Statistics:";
            // The labels are padded to the length of the longest one, so the colons line up in the
            // output.
            yield return $"                     PackageSend : {_PackageSend}";
            yield return $"                 PackageReceived : {_PackageReceived}";
            yield return $"      PackageReceivedNoRequestID : {_PackageReceivedNoRequestID}";
            yield return $"          PackageReceivedUnknown : {_PackageReceivedUnknown}";
            yield return $"PackageReceivedDeserializeFailed : {_PackageReceivedDeserializeFailed}";
            yield return $"                 TimeoutDetected : {_TimeoutDetected}";
            yield return $"            TimeoutRetryDetected : {_TimeoutRetryDetected}";
            yield return $"        CompletedJustBeforeRetry : {_CompletedJustBeforeRetry}";
            yield return $"      CompletedJustBeforeRemoval : {_CompletedJustBeforeRemoval}";
        }
        /// <summary>
        /// Interlocked.Increment keeps counts from being lost when several threads record the same
        /// event at once.
        /// </summary>
        internal void PackageReceived() => System.Threading.Interlocked.Increment(ref _PackageReceived);
        internal void PackageReceivedNoRequestID() => System.Threading.Interlocked.Increment(ref _PackageReceivedNoRequestID);
        internal void PackageReceivedUnknown() => System.Threading.Interlocked.Increment(ref _PackageReceivedUnknown);
        internal void PackageReceivedDeserializeFailed() => System.Threading.Interlocked.Increment(ref _PackageReceivedDeserializeFailed);
        internal void PackageSend() => System.Threading.Interlocked.Increment(ref _PackageSend);
        internal void TimeoutRetryDetected() => System.Threading.Interlocked.Increment(ref _TimeoutRetryDetected);
        internal void TimeoutDetected() => System.Threading.Interlocked.Increment(ref _TimeoutDetected);
        internal void CompletedJustBeforeRetry() => System.Threading.Interlocked.Increment(ref _CompletedJustBeforeRetry);
        internal void CompletedJustBeforeRemoval() => System.Threading.Interlocked.Increment(ref _CompletedJustBeforeRemoval);
    }
}
