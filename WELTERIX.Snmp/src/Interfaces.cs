/*
 * Contracts between the client's layers: a sender for each operation (Get, Set, GetNext) returning
 * a SendToResult, the builder that makes the matching SnmpMessageV1, the request-ID source, a v3
 * privacy-provider lookup, metering hooks, and the UDP transport with its factory.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Lextm.SharpSnmpLib.Security;
using WELTERIX.Snmp.Definition;

namespace WELTERIX.Snmp
{
    public interface IGetMessageSender
    {
        Task<SendToResult> Get(IPEndPoint endPoint, SnmpContextV1 context, Oid oid, ISnmpSendToOptions sendToOption, CancellationToken ct);
    }

    public interface ISetMessageSender
    {
        Task<SendToResult> Set(IPEndPoint endPoint, SnmpContextV1 context, IVarBind varBind, ISnmpSendToOptions sendToOption, CancellationToken ct);
    }

    public interface IWalkMessageSender
    {
        Task<SendToResult> GetNext(IPEndPoint endPoint, SnmpContextV1 context, Oid oid, ISnmpSendToOptions sendToOption, CancellationToken ct);
    }

    public interface ISnmpMessageBuilder
    {
        SnmpMessageV1 Get(Oid oid, SnmpContextV1 context);
        SnmpMessageV1 Set(Oid oid, OidValue oidValue, SnmpContextV1 context);
        SnmpMessageV1 GetNext(Oid oid, SnmpContextV1 context);
    }

    public interface ISnmpRequestID
    {
        /// <summary>
        /// Request_Values has no named members, so every ID is an unnamed value of that enum.
        /// </summary>
        Enums.Request_Values NextID { get; }
    }

    public interface IPrivacyProviderFactory
    {
        IPrivacyProvider GetPrivacyProviderByID(SnmpContextV3 operationContext);
    }

    public interface IMeterMonitor
    {
        void Add(long deltaTime, long deltaWork);
    }

    public interface IBandwidthMeasure
    {
        void Increment();
    }

    /// <summary>
    /// The sender's link to the network: sends datagrams and hands every received one to the
    /// callback given to its factory.
    /// </summary>
    public interface IUdpSender : IAsyncDisposable
    {
        Task SendToAsync(UdpSendRequest request, CancellationToken ct);
    }

    public interface IUdpSenderFactory
    {
        /// <summary>
        /// The callback is fixed when the sender is created, so one handler sees the replies to
        /// every request sent through that sender.
        /// </summary>
        IUdpSender Create(Action<UdpReceiveResult> onReceived);
    }
}
