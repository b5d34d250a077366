/*
 * Wraps one IPv4 UDP socket bound to an ephemeral port. The constructor starts a receive loop at
 * once, SendToAsync writes datagrams from the same socket, and DisposeAsync cancels the loop,
 * waits for it to end, and only then closes the socket. Replies reach callers only through the
 * callback given at construction, and UdpSenderFactory makes a new sender on each call.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using WELTERIX.Snmp.Definition;

namespace WELTERIX.Snmp.Client.Internal
{
    /// <summary>
    /// One socket on an ephemeral local port; a receive loop hands each datagram to the callback
    /// until the sender is disposed.
    /// </summary>
    internal sealed class UdpSender : IUdpSender
    {
        private readonly Socket _Socket;
        private readonly CancellationTokenSource _Cts = new CancellationTokenSource();
        private readonly Task _ReceiveTask;

        public UdpSender(Action<UdpReceiveResult> onReceived)
        {
            _Socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            _Socket.InitSocket();
            _Socket.Bind(new IPEndPoint(IPAddress.Any, 0));
            // The loop starts before the constructor returns, so the callback can run on a pool
            // thread before the caller holds the finished sender.
            _ReceiveTask = ReceiveLoop(onReceived, _Cts.Token);
        }

        private async Task ReceiveLoop(Action<UdpReceiveResult> onReceived, CancellationToken ct)
        {
            var buffer = new byte[65536];
            while (!ct.IsCancellationRequested)
            {
                try
                {
                    var result = await _Socket.ReceiveFromAsync(buffer, SocketFlags.None, new IPEndPoint(IPAddress.Any, 0), ct).ConfigureAwait(false);
                    // The one 64 KiB buffer is reused for every receive, so the datagram is copied
                    // into a new array before the callback. The callback runs inside the loop, so
                    // a slow callback delays the next receive.
                    onReceived(new UdpReceiveResult(buffer.AsSpan(0, result.ReceivedBytes).ToArray(), (IPEndPoint)result.RemoteEndPoint));
                }
                catch (OperationCanceledException)
                {
                    break;
                }
                catch (SocketException)
                {
                    // ICMP port unreachable from an earlier send; the request times out instead.
                }
            }
        }

        public async Task SendToAsync(UdpSendRequest request, CancellationToken ct)
        {
            await _Socket.SendToAsync(request.Buffer, SocketFlags.None, request.RemoteEndPoint, ct).ConfigureAwait(false);
        }

        public async ValueTask DisposeAsync()
        {
            _Cts.Cancel();
            await _ReceiveTask.ConfigureAwait(false);
            _Socket.Dispose();
            _Cts.Dispose();
        }
    }

    internal sealed class UdpSenderFactory : IUdpSenderFactory
    {
        public IUdpSender Create(Action<UdpReceiveResult> onReceived) => new UdpSender(onReceived);
    }
}
