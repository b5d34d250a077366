/*
 * Sends SNMPv1 requests over UDP and matches replies to them by request id. SendTo serializes the
 * message, waits on bandwidth throttling, registers a PendingRequest keyed by its request id,
 * sends, then awaits a TaskCompletionSource. The UDP receive callback only queues packets with
 * their arrival tick; one background loop dequeues, deserializes and completes the matching
 * request with Ok. A second loop scans for expired requests, resending while retries remain and
 * otherwise completing them with Timeout, and when cancelled completes every remaining request
 * with Timeout. Both loops start in the constructor, share one cancellation token and share the
 * pending-request dictionary.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using WELTERIX.Snmp.Client.Internal;
using WELTERIX.Snmp.Definition;
using WELTERIX.Snmp.Enums;

namespace WELTERIX.Snmp
{
		// https://tools.ietf.org/html/rfc1157
		// https://tools.ietf.org/html/rfc3416
		// https://tools.ietf.org/html/rfc2578 (https://tools.ietf.org/html/std58)
		public sealed class SnmpSender:
				ISnmpSender,
				IAsyncDisposable
		{

				#region  Record ReceiveItem
				/// <summary>
				/// The tick count is taken on arrival, so the measured response time excludes the
				/// time a packet waits in the queue.
				/// </summary>
				private record ReceiveItem( int TickCount, UdpReceiveResult Packet);
				#endregion
				private readonly IUdpSender _UdpSender;
				private readonly IBandwidthThrottling _BandwidthThrottling;
				private readonly ISnmpMessageSerializer _SnmpMessageSerializer;
				private readonly ISnmpMessageDeserializer _SnmpMessageDeserializer;
				private readonly ISnmpLogger<SnmpSender> _SnmpSenderLogger;

				private readonly SnmpStatistics _SnmpStatistics = new SnmpStatistics();
				private readonly Task _TimeOutTask;
				private readonly Task _HandleReceivedPacketsTask;
				/// <summary>
				/// Whichever loop removes an entry first, reply handling or timeout handling,
				/// completes its task, so each request's task is completed once.
				/// </summary>
				private readonly ConcurrentDictionary<Request_Values, PendingRequest> _PendingReplies = new ConcurrentDictionary<Request_Values, PendingRequest>();
				private readonly CancellationTokenSource _TimeOutCts;
				private readonly ISnmpSenderOptions _Options;
				 /// <summary>
				 /// Filled by the UDP receive callback and emptied only by HandleReceivedPackets.
				 /// </summary>
				 private ConcurrentQueue<ReceiveItem> _ReceivedPackets = new ConcurrentQueue<ReceiveItem>();

				public SnmpSender(
						IBandwidthThrottling        bandwidthThrottling,
						ISnmpMessageSerializer      snmpMessageSerializer,
						ISnmpMessageDeserializer    snmpMessageDeserializer,
						ISnmpLogger<SnmpSender>     snmpSenderLogger,
						IUdpSenderFactory           udpSenderFactory,
						ISnmpSenderOptions          options)
				{
						// OnPacketReceived touches only _ReceivedPackets, which the field
						// initializer creates before this body runs, so packets arriving this
						// early are still queued.
						_UdpSender                = udpSenderFactory.Create(OnPacketReceived);
						_BandwidthThrottling      = bandwidthThrottling;
						_SnmpMessageSerializer    = snmpMessageSerializer;
						_SnmpMessageDeserializer  = snmpMessageDeserializer;
						_SnmpSenderLogger         = snmpSenderLogger;
						_Options                  = options;

						// Both loops observe this one token, so cancelling it in DisposeAsync
						// stops both.
						_TimeOutCts               = new CancellationTokenSource();
						_TimeOutTask              = CheckTimeoutTask(_TimeOutCts.Token);
						_HandleReceivedPacketsTask= HandleReceivedPackets(_TimeOutCts.Token);
				}

				private void LogTrace(string msg)
				{
						_SnmpSenderLogger.LogTrace(msg);
				}
				private void LogStatistics(IEnumerable<string> statistics)
				{
						if(_Options.LogStatistics)
								_SnmpSenderLogger.LogInformation(String.Join(Environment.NewLine,statistics));
				}
				/// <summary>
				/// Runs on the UDP receive path; it only queues, leaving decoding to
				/// HandleReceivedPackets.
				/// </summary>
				private void OnPacketReceived(UdpReceiveResult packet)
				{
						_ReceivedPackets.Enqueue(new ReceiveItem(Environment.TickCount, packet));
				}
				/// <summary>
				/// Polls the queue, pausing about 1 ms whenever it is empty, and handles one packet
				/// per pass.
				/// </summary>
				private async Task HandleReceivedPackets(CancellationToken ct)
				{
						while (!ct.IsCancellationRequested)
						{
								if (_ReceivedPackets.TryDequeue(out var item))
								{
										var message = _SnmpMessageDeserializer.Deserialize(item.Packet.Buffer);

										switch (message)
										{
												case SnmpMessageV1 messageV1:
														Request_Values requestID = messageV1.Pdu.RequestID;

														// Removing the entry claims it; if the timeout loop
														// removed it first, the reply is counted as
														// unexpected instead.
														if (_PendingReplies.TryRemove(requestID, out var pendingRequest))
														{
																_SnmpStatistics.PackageReceived();

																// The response time is the arrival tick minus the
																// request's start time: arrival at 1500 with a start
																// at 1200 gives 300 ms.
																var result    = new SendToResult.Ok(
																		messageV1, item.Packet.RemoteEndPoint, TimeSpan.FromMilliseconds(item.TickCount-pendingRequest.RequestStartTime));

																pendingRequest.TaskCompletionSource.SetResult(result);
														}
														else
														{
																// Handle re-send
																_SnmpStatistics.PackageReceivedNoRequestID();
																if(_Options.LogUnexpectedRequests)
																		_SnmpSenderLogger.LogInformation($@"Unexpected RequestID {(int) requestID} - {item.Packet.RemoteEndPoint.Address}");

														}

														break;

												// The deserializer returns null when parsing fails.
												case null:
														// Deserialization error
														_SnmpSenderLogger.LogWarning($"OnPacketReceived: {item.Packet.RemoteEndPoint.Address} Failed deserialization");
														_SnmpStatistics.PackageReceivedDeserializeFailed();
														break;


												// Any SnmpMessage type other than SnmpMessageV1 is
												// counted and dropped.
												default:
														_SnmpStatistics.PackageReceivedUnknown();
														break;
										}
								}
								else
								{
										await Task.Delay(1);
								}
						}
				}

				/// <summary>
				/// Awaiting the timeout loop lets it complete every still-pending request with
				/// Timeout before the UDP sender is disposed.
				/// </summary>
				public async ValueTask DisposeAsync()
				{
						_TimeOutCts.Cancel();
						await _TimeOutTask;
						await _UdpSender.DisposeAsync();
				}

				public async Task<SendToResult> SendTo(IPEndPoint endPoint, SnmpMessageV1 message, ISnmpSendToOptions sendToOptions, CancellationToken ct)
				{
						var requestBuf = _SnmpMessageSerializer.Serialize(message);
						// RunContinuationsAsynchronously keeps the caller's continuation from
						// running inline on the background loop that calls SetResult.
						var taskCompletionSource = new TaskCompletionSource<SendToResult>(TaskCreationOptions.RunContinuationsAsynchronously);

						await _BandwidthThrottling.AwaitNext(ct).ConfigureAwait(false);
						var pendingReply = new PendingRequest(endPoint, taskCompletionSource, requestBuf, message.Pdu.RequestID,sendToOptions);
						// Request ids are the dictionary key, so a request reusing an id still in
						// flight could never be completed: it is logged and thrown, not sent.
						if (!_PendingReplies.TryAdd(pendingReply.RequestID, pendingReply))
						{
								_SnmpSenderLogger.LogError($"SendTo: Unable to insert RequestID:{pendingReply.RequestID}");
								throw new SnmpException($"SendTo: RequestID:{pendingReply.RequestID} is still pending");
						}

						await _UdpSender.SendToAsync(new UdpSendRequest(pendingReply.RequestBuf, pendingReply.EndPoint),ct).ConfigureAwait(false);
						_SnmpStatistics.PackageSend();


						// Completes with Ok from the reply loop, or with Timeout from the timeout
						// loop once retries are used up or the sender is disposed.
						return await taskCompletionSource.Task;
				}


				/// <summary>
				/// Statistics go to the information log only when LogStatistics is on, and to the
				/// trace log on every call.
				/// </summary>
				private void DumpStatistics()
				{
						LogStatistics(_SnmpStatistics.Dump());

						var statistics = _SnmpStatistics.Dump();
						foreach (var s in statistics)
								LogTrace(s);
				}

				private async Task CheckTimeout(CancellationToken ct)
				{
						try {
								if (_PendingReplies.Any())
						{
								// A snapshot of expired entries; each is checked again below,
								// since the reply loop may remove it at any time.
								var pending = _PendingReplies.Where(p => p.Value.IsExpired).ToList();

								foreach (var kv in pending)
								{
										if (_PendingReplies.TryGetValue(kv.Key, out var peekPendingRequest))
										{
												// While retries remain, the entry is swapped for a
												// copy with one retry fewer and the same request
												// bytes are sent again.
												if (peekPendingRequest.SendToOptions.Retry.MoreRetries)
												{
														await _BandwidthThrottling.AwaitNext(ct).ConfigureAwait(false);

														peekPendingRequest = peekPendingRequest.WithDecreasedRetry();

														// If removal fails, a reply claimed the request
														// between the lookup and here, so nothing is resent.
														if (_PendingReplies.TryRemove(kv.Key, out _))
														{
																// check if we have change the record before try add
																if (!_PendingReplies.TryAdd(kv.Key, peekPendingRequest))
																{
																		_SnmpSenderLogger.LogError(
																				$"SendTo: Unable to insert RequestID:{peekPendingRequest.RequestID}");
																}

																await _UdpSender.SendToAsync(
																		new UdpSendRequest(peekPendingRequest.RequestBuf,
																		                   peekPendingRequest.EndPoint), ct).ConfigureAwait(false);

																_SnmpStatistics.TimeoutRetryDetected();
														}
														else
														{
																_SnmpStatistics.CompletedJustBeforeRetry();
														}
												}
												else if (_PendingReplies.TryRemove(KeyValuePair.Create(kv.Key, peekPendingRequest)))
												{
														// Retries are used up, so the request completes as a
														// timeout, unless its reply removed it first.
														_SnmpStatistics.TimeoutDetected();
														peekPendingRequest.TaskCompletionSource.SetResult(
																new SendToResult.Timeout(peekPendingRequest.EndPoint,
																                         peekPendingRequest.ResponseTime));
												}
										}
										else
										{
												// The entry was removed after the snapshot was
												// taken, by a reply or an earlier removal.
												_SnmpStatistics.CompletedJustBeforeRemoval();
										}
								} // end foreach


						}} catch (Exception e) {
								// An exception ends this scan only; the outer loop calls
								// CheckTimeout again after its delay.
								_SnmpSenderLogger.LogError(e, "CheckTimeout: Exception");
						}

				}

				private async Task CheckTimeoutTask(CancellationToken ct)
				{
						try
						{

								// The dump interval in milliseconds, compared with
								// Environment.TickCount: the default 5 minutes gives 300000.
								var nextDumpTicks       = _Options.LogStatisticsInterval.TotalMilliseconds;
								var nextDumpStatistics  = Environment.TickCount + nextDumpTicks;

								while (!ct.IsCancellationRequested)
								{
										await CheckTimeout(ct).ConfigureAwait(false);
										try
										{
												await Task.Delay(_Options.DelayAfterCheckTimeout, ct).ConfigureAwait(false);
										}
										catch (OperationCanceledException)
										{
												// Cancellation during the delay leaves the loop, so
												// the drain below still runs.
												break;
										}
										await Task.Yield();

										if (Environment.TickCount >= nextDumpStatistics)
										{
												DumpStatistics();
												nextDumpStatistics = Environment.TickCount + nextDumpTicks;
										}
								}

								// we want get handle pending requests when task is about to quit
								var pending = _PendingReplies.ToList();

								// Completing every remaining request with Timeout lets all
								// awaiting SendTo calls finish after shutdown.
								foreach (var p in pending)
								{
										if (_PendingReplies.TryRemove(p.Key, out var pendingRequest))
										{
												pendingRequest.TaskCompletionSource.SetResult(
														new SendToResult.Timeout(pendingRequest.EndPoint,
														                         pendingRequest.ResponseTime));
										}
								}
						}
						catch (Exception e)
						{
								_SnmpSenderLogger.LogError(e, "CheckTimeoutTask: Exception");
						}
				}
		}
}
