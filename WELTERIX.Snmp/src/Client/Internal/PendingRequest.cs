/*
 * Tracks one outgoing SNMP request while it waits for an answer: the endpoint, the completion
 * source, the encoded bytes, the request id and the start tick sit in an immutable FixedRequest.
 * The outer object adds a deadline and the send options. Retrying builds a new PendingRequest
 * around the same FixedRequest, so the start time and completion source carry over. Only the
 * deadline and the retry count change.
 */
using System;
using System.Threading.Tasks;
using WELTERIX.Snmp.Definition;

namespace WELTERIX.Snmp.Client.Internal
{

    /// <summary>
    /// ISnmpSendToOptions(TotalMilliseconds,Retry) many properties (RequestStartTime,IsExpired, ...)
    /// </summary>
    class PendingRequest
    {
        /// <summary>
        /// Immutable object
        /// </summary>
        public class FixedRequest
        {
            /// <summary>
            /// The start tick is passed in rather than read here, so a retry can reuse the object
            /// with the tick of the first send.
            /// </summary>
            public FixedRequest(System.Net.IPEndPoint endPoint, TaskCompletionSource<SendToResult> tcs, byte[] requestBuf, Enums.Request_Values requestID, int requestStartTime)
            {
                this.EndPoint = endPoint;
                this.TaskCompletionSource = tcs;
                this.RequestStartTime = requestStartTime;
                this.RequestBuf = requestBuf;
                this.RequestID = requestID;
            }
            public System.Net.IPEndPoint EndPoint { get; }
            public TaskCompletionSource<SendToResult> TaskCompletionSource { get; }
            public int RequestStartTime { get; }
            public byte[] RequestBuf { get; }
            public Enums.Request_Values RequestID { get; }
        }
        readonly private FixedRequest _FixedRequest;

        public PendingRequest(FixedRequest fixedRequest, ISnmpSendToOptions sendToOptions)
        {
            this._FixedRequest = fixedRequest;
            // The deadline is counted from the moment of construction: with TickCount 1000 and a
            // 500 ms timeout it is 1500, and each retry gets a fresh full timeout from its own
            // construction.
            this.ExpiresAtTickCount = Environment.TickCount + sendToOptions.Timeout.TotalMilliseconds;
            this.SendToOptions = sendToOptions;
        }
        /// <summary>
        /// Stamps the current TickCount as the request start; the other constructor only wraps an
        /// existing FixedRequest.
        /// </summary>
        public PendingRequest(System.Net.IPEndPoint endPoint, TaskCompletionSource<SendToResult> tcs, byte[] requestBuf, Enums.Request_Values requestID, ISnmpSendToOptions sendToOptions)
            : this(new FixedRequest(endPoint, tcs, requestBuf, requestID, Environment.TickCount), sendToOptions)
        {
        }
        public System.Net.IPEndPoint EndPoint => _FixedRequest.EndPoint;
        public TaskCompletionSource<SendToResult> TaskCompletionSource => _FixedRequest.TaskCompletionSource;
        public byte[] RequestBuf => _FixedRequest.RequestBuf;
        public Enums.Request_Values RequestID => _FixedRequest.RequestID;
        public int RequestStartTime => _FixedRequest.RequestStartTime;

        public int ExpiresAtTickCount { get; }
        public ISnmpSendToOptions SendToOptions { get; }
        /// <summary>
        /// Compares the difference of the tick counts, so it stays right when TickCount wraps near
        /// int.MaxValue.
        /// </summary>
        public bool IsExpired => unchecked(Environment.TickCount - ExpiresAtTickCount) > 0;
        /// <summary>
        /// Shows the retries still left in the current options, not the number already used.
        /// </summary>
        public string RemoveMsg => $"Request from {EndPoint} with RequestID:{RequestID} timeout after {ResponseTime.TotalMilliseconds} ms RetriesLeft: {SendToOptions.Retry}";
        /// <summary>
        /// Measured from the first send, so after retries it covers every attempt, not just the
        /// last one.
        /// </summary>
        public TimeSpan ResponseTime => TimeSpan.FromMilliseconds(Environment.TickCount - _FixedRequest.RequestStartTime);
        /// <summary>
        /// Keeps the same FixedRequest, so the buffer, id and completion source are shared with the
        /// old object; the deadline is recomputed from now.
        /// </summary>
        public PendingRequest WithDecreasedRetry() => new PendingRequest(_FixedRequest, SendToOptions.WithDecreasedRetry());
    }
}
