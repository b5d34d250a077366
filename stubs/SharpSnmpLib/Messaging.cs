// Stand-in for Lextm.SharpSnmpLib.Messaging (not served by NuGet here): SNMPv3 messages
// (RFC 3412), USM discovery, authentication and privacy (RFC 3414), reports and the get-bulk
// walk, over UDP. Written from the callers and the RFCs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Lextm.SharpSnmpLib.Messaging;
using Lextm.SharpSnmpLib.Security;

namespace Lextm.SharpSnmpLib
{
    public interface ISnmpPdu
    {
        SnmpType TypeCode { get; }
        int RequestId { get; }
        Integer32 ErrorStatus { get; }
        IList<Variable> Variables { get; }
    }

    public interface ISnmpMessage
    {
        ISnmpPdu Pdu();
    }

    /// <summary>An agent answered with an error status.</summary>
    public sealed class ErrorException : Exception
    {
        /// <summary>
        /// This stub's ErrorException derives straight from Exception, whereas the library's
        /// ErrorException derives from its OperationException, so a catch written for
        /// OperationException does not catch it here.
        /// </summary>
        private ErrorException(string message, ISnmpMessage body) : base(message)
        {
            Body = body;
        }

        public ISnmpMessage Body { get; }

        public static ErrorException Create(string message, IPAddress agent, ISnmpMessage body) =>
            new ErrorException($"{message}: agent {agent} error status {body?.Pdu().ErrorStatus.ToInt32()}", body);
    }
}

namespace Lextm.SharpSnmpLib.Messaging
{
    public interface ITimeoutSpec
    {
        TimeSpan Timeout { get; }
        int Retries { get; }
    }

    public sealed class TimeoutSpec : ITimeoutSpec
    {
        private TimeoutSpec(TimeSpan timeout, int retries)
        {
            Timeout = timeout;
            Retries = retries;
        }

        public TimeSpan Timeout { get; }
        public int Retries { get; }

        public static ITimeoutSpec Create(TimeSpan timeout, int retries) => new TimeoutSpec(timeout, retries);
    }

    /// <summary>
    /// This stub's TimeoutException derives from System.TimeoutException and has no Create factory
    /// or Timeout property, whereas the library's derives from its OperationException. A catch for
    /// System.TimeoutException therefore takes it here but not with the library, and a catch for
    /// OperationException does the reverse.
    /// </summary>
    public sealed class TimeoutException : System.TimeoutException
    {
        public TimeoutException(string message) : base(message) { }
    }

    public enum WalkMode
    {
        Default,
        WithinSubtree,
    }

    public abstract record BulkWalkResult
    {
        public sealed record Ok : BulkWalkResult;

        /// <summary>Index counts the requests sent; Seed is the variable the unanswered one started from.</summary>
        public sealed record Timeout(int Index, Variable Seed) : BulkWalkResult;
    }

    public sealed class Pdu : ISnmpPdu
    {
        public Pdu(SnmpType typeCode, int requestId, int errorStatus, int errorIndex, IList<Variable> variables)
        {
            TypeCode = typeCode;
            RequestId = requestId;
            ErrorStatus = new Integer32(errorStatus);
            ErrorIndex = errorIndex;
            Variables = variables;
        }

        public SnmpType TypeCode { get; }
        public int RequestId { get; }
        public Integer32 ErrorStatus { get; }
        public int ErrorIndex { get; }
        public IList<Variable> Variables { get; }

        public byte[] ToBytes() => Ber.Tlv((byte)TypeCode, Ber.Int(RequestId), Ber.Int(ErrorStatus.ToInt32()), Ber.Int(ErrorIndex),
            Ber.Tlv(0x30, Variables.Select(v => Ber.Tlv(0x30, Ber.Bytes(v.Id), Ber.Bytes(v.Data))).ToArray()));

        internal static Pdu Read(byte[] buffer, Ber.Element element)
        {
            var parts = Ber.Children(buffer, element);
            var variables = Ber.Children(buffer, parts[3]).Select(vb =>
            {
                var pair = Ber.Children(buffer, vb);
                return new Variable((ObjectIdentifier)Ber.ReadData(buffer, pair[0]), Ber.ReadData(buffer, pair[1]));
            }).ToList();
            int Int(int i) => (int)Ber.ReadInt(buffer, parts[i].Start, parts[i].Length);
            return new Pdu((SnmpType)element.Tag, Int(0), Int(1), Int(2), variables);
        }
    }

    /// <summary>
    /// One SNMPv3 message with the user-based security model: header, USM parameters and scoped PDU.
    /// </summary>
    public abstract class SnmpV3Message : ISnmpMessage
    {
        private const int FlagAuth = 1, FlagPriv = 2, FlagReportable = 4;
        private readonly Pdu _Pdu;

        protected SnmpV3Message(int messageId, int maxMessageSize, byte[] engineId, int engineBoots, int engineTime,
            OctetString userName, OctetString contextName, Pdu pdu, IPrivacyProvider privacy)
        {
            MessageId = messageId;
            MaxMessageSize = maxMessageSize;
            EngineId = engineId;
            EngineBoots = engineBoots;
            EngineTime = engineTime;
            UserName = userName;
            ContextName = contextName;
            _Pdu = pdu;
            Privacy = privacy;
        }

        public int MessageId { get; }
        public int MaxMessageSize { get; }
        public byte[] EngineId { get; }
        public int EngineBoots { get; }
        public int EngineTime { get; }
        public OctetString UserName { get; }
        public OctetString ContextName { get; }
        public IPrivacyProvider Privacy { get; }

        public ISnmpPdu Pdu() => _Pdu;

        private byte[] Encode(byte flags, byte[] authParameters, byte[] privParameters, byte[] data) =>
            Ber.Tlv(0x30,
                Ber.Int(3),
                Ber.Tlv(0x30, Ber.Int(MessageId), Ber.Int(MaxMessageSize), Ber.Octets(new[] { flags }), Ber.Int(3)),
                Ber.Octets(Ber.Tlv(0x30, Ber.Octets(EngineId), Ber.Int(EngineBoots), Ber.Int(EngineTime),
                    Ber.Octets(UserName.GetRaw()), Ber.Octets(authParameters), Ber.Octets(privParameters))),
                data);

        public byte[] ToBytes()
        {
            var auth = Privacy.AuthenticationProvider;
            var priv = Privacy is not DefaultPrivacyProvider;
            var flags = (byte)(FlagReportable | (auth.DigestLength > 0 ? FlagAuth : 0) | (priv ? FlagPriv : 0));
            var scopedPdu = Ber.Tlv(0x30, Ber.Octets(EngineId), Ber.Octets(ContextName.GetRaw()), _Pdu.ToBytes());
            var privParameters = Array.Empty<byte>();
            var data = priv ? Ber.Octets(Privacy.Encrypt(scopedPdu, EngineId, EngineBoots, EngineTime, out privParameters)) : scopedPdu;
            var message = Encode(flags, new byte[auth.DigestLength], privParameters, data);
            return auth.DigestLength > 0 ? Encode(flags, auth.ComputeHash(message, EngineId), privParameters, data) : message;
        }

        /// <summary>The msgID of a received message, or -1 when it is not one.</summary>
        internal static int PeekMessageId(byte[] buffer)
        {
            try
            {
                var parts = Ber.Children(buffer, Ber.Read(buffer, 0));
                var header = Ber.Children(buffer, parts[1]);
                return (int)Ber.ReadInt(buffer, header[0].Start, header[0].Length);
            }
            catch (Exception)
            {
                return -1;
            }
        }

        /// <summary>
        /// Decodes a reply, checks its digest and decrypts it with the request's providers; gives
        /// a ReportMessage or a ResponseMessage.
        /// </summary>
        internal static ISnmpMessage Parse(byte[] buffer, IPrivacyProvider privacy)
        {
            var parts = Ber.Children(buffer, Ber.Read(buffer, 0));
            var header = Ber.Children(buffer, parts[1]);
            int Int(Ber.Element e) => (int)Ber.ReadInt(buffer, e.Start, e.Length);
            var flags = buffer[header[2].Start];
            var usm = Ber.Children(buffer, Ber.Read(buffer, parts[2].Start));
            var engineId = usm[0].Content(buffer);
            int boots = Int(usm[1]), time = Int(usm[2]);
            if ((flags & FlagAuth) != 0)
            {
                var copy = (byte[])buffer.Clone();
                Array.Clear(copy, usm[4].Start, usm[4].Length);
                if (!privacy.AuthenticationProvider.ComputeHash(copy, engineId).SequenceEqual(usm[4].Content(buffer)))
                    throw new InvalidOperationException("reply digest does not match");
            }
            var scoped = buffer;
            var scopedElement = parts[3];
            if ((flags & FlagPriv) != 0)
            {
                scoped = privacy.Decrypt(parts[3].Content(buffer), engineId, boots, time, usm[5].Content(buffer));
                scopedElement = Ber.Read(scoped, 0);
            }
            var scopedParts = Ber.Children(scoped, scopedElement);
            var pdu = SharpSnmpLib.Messaging.Pdu.Read(scoped, scopedParts[2]);
            var user = new OctetString(usm[3].Content(buffer));
            var context = new OctetString(scopedParts[1].Content(scoped));
            return pdu.TypeCode == SnmpType.ReportPdu
                ? new ReportMessage(Int(header[0]), engineId, boots, time, user, context, pdu, privacy)
                : new ResponseMessage(Int(header[0]), engineId, boots, time, user, context, pdu, privacy);
        }

        /// <summary>
        /// Sends this message and waits for the reply with its msgID, resending on each timeout;
        /// null when every try timed out.
        /// </summary>
        public async Task<ISnmpMessage> GetResponseAsyncFast(IPEndPoint receiver, ITimeoutSpec timeout, CancellationToken ct)
        {
            var request = ToBytes();
            using var udp = new UdpClient(receiver.AddressFamily);
            for (var attempt = 0; attempt <= timeout.Retries; attempt++)
            {
                await udp.SendAsync(request, receiver, ct).ConfigureAwait(false);
                using var wait = CancellationTokenSource.CreateLinkedTokenSource(ct);
                wait.CancelAfter(timeout.Timeout);
                try
                {
                    while (true)
                    {
                        var received = await udp.ReceiveAsync(wait.Token).ConfigureAwait(false);
                        if (PeekMessageId(received.Buffer) == MessageId)
                            return Parse(received.Buffer, Privacy);
                    }
                }
                catch (OperationCanceledException) when (!ct.IsCancellationRequested)
                {
                }
                catch (SocketException)
                {
                    // ICMP port unreachable: nothing listens; wait out the timeout as for silence.
                    await Task.Delay(timeout.Timeout, ct).ConfigureAwait(false);
                }
            }
            return null;
        }
    }

    public sealed class ReportMessage : SnmpV3Message
    {
        internal ReportMessage(int messageId, byte[] engineId, int engineBoots, int engineTime, OctetString userName, OctetString contextName, Pdu pdu, IPrivacyProvider privacy)
            : base(messageId, Messenger.MaxMessageSize, engineId, engineBoots, engineTime, userName, contextName, pdu, privacy) { }
    }

    public sealed class ResponseMessage : SnmpV3Message
    {
        internal ResponseMessage(int messageId, byte[] engineId, int engineBoots, int engineTime, OctetString userName, OctetString contextName, Pdu pdu, IPrivacyProvider privacy)
            : base(messageId, Messenger.MaxMessageSize, engineId, engineBoots, engineTime, userName, contextName, pdu, privacy) { }

        public Integer32 ErrorStatus => Pdu().ErrorStatus;
    }

    /// <summary>A request built on the engine id, boots and time that a report carried.</summary>
    public abstract class RequestMessage : SnmpV3Message
    {
        protected RequestMessage(SnmpType type, VersionCode version, int messageId, int requestId, OctetString userName, OctetString contextName,
            IList<Variable> variables, IPrivacyProvider privacy, int maxMessageSize, ISnmpMessage report, int errorStatus = 0, int errorIndex = 0)
            : base(messageId, maxMessageSize, ((SnmpV3Message)report).EngineId, ((SnmpV3Message)report).EngineBoots, ((SnmpV3Message)report).EngineTime,
                userName, contextName, new Pdu(type, requestId, errorStatus, errorIndex, variables), privacy)
        {
            if (version != VersionCode.V3)
                throw new ArgumentException("only SNMPv3 is supported", nameof(version));
        }
    }

    public sealed class GetRequestMessage : RequestMessage
    {
        public GetRequestMessage(VersionCode version, int messageId, int requestId, OctetString userName, OctetString contextName,
            IList<Variable> variables, IPrivacyProvider privacy, int maxMessageSize, ISnmpMessage report)
            : base(SnmpType.GetRequestPdu, version, messageId, requestId, userName, contextName, variables, privacy, maxMessageSize, report) { }
    }

    public sealed class SetRequestMessage : RequestMessage
    {
        public SetRequestMessage(VersionCode version, int messageId, int requestId, OctetString userName, OctetString contextName,
            IList<Variable> variables, IPrivacyProvider privacy, int maxMessageSize, ISnmpMessage report)
            : base(SnmpType.SetRequestPdu, version, messageId, requestId, userName, contextName, variables, privacy, maxMessageSize, report) { }
    }

    /// <summary>Get-bulk: non-repeaters in the error-status place, max-repetitions in the error-index place.</summary>
    public sealed class GetBulkRequestMessage : RequestMessage
    {
        public GetBulkRequestMessage(VersionCode version, int messageId, int requestId, OctetString userName, OctetString contextName,
            int nonRepeaters, int maxRepetitions, IList<Variable> variables, IPrivacyProvider privacy, int maxMessageSize, ISnmpMessage report)
            : base(SnmpType.GetBulkRequestPdu, version, messageId, requestId, userName, contextName, variables, privacy, maxMessageSize, report, nonRepeaters, maxRepetitions) { }
    }

    /// <summary>RFC 3414 4: an unauthenticated, reportable request with no engine id, answered by a report.</summary>
    public sealed class Discovery
    {
        private readonly SnmpType _Type;

        internal Discovery(SnmpType type)
        {
            _Type = type;
        }

        public async Task<ReportMessage> GetResponseAsyncFast(IPEndPoint receiver, ITimeoutSpec timeout, CancellationToken ct)
        {
            var request = new DiscoveryMessage(new Pdu(_Type, Messenger.NextRequestId, 0, 0, new List<Variable>()));
            return await request.GetResponseAsyncFast(receiver, timeout, ct).ConfigureAwait(false) as ReportMessage;
        }

        private sealed class DiscoveryMessage : SnmpV3Message
        {
            public DiscoveryMessage(Pdu pdu)
                : base(Messenger.NextMessageId, Messenger.MaxMessageSize, Array.Empty<byte>(), 0, 0, new OctetString(Array.Empty<byte>()),
                    new OctetString(Array.Empty<byte>()), pdu, new DefaultPrivacyProvider(DefaultAuthenticationProvider.Instance)) { }
        }
    }

    public static class Messenger
    {
        private static int _MessageId = Random.Shared.Next(1, 1 << 20);
        private static int _RequestId = Random.Shared.Next(1, 1 << 20);

        public static int NextMessageId => Interlocked.Increment(ref _MessageId) & int.MaxValue;
        public static int NextRequestId => Interlocked.Increment(ref _RequestId) & int.MaxValue;
        public static int MaxMessageSize => 65507;

        private static readonly ObjectIdentifier UsmStats = new ObjectIdentifier("1.3.6.1.6.3.15.1.1");
        public static readonly ObjectIdentifier NotInTimeWindow = new ObjectIdentifier("1.3.6.1.6.3.15.1.1.2.0");

        public static Discovery GetNextDiscovery(SnmpType type) => new Discovery(type);

        /// <summary>The text of a USM statistics report (RFC 3414 usmStats).</summary>
        public static string GetErrorMessage(ObjectIdentifier id) => id.IsBelow(UsmStats) ? id.Numbers[UsmStats.Numbers.Length] switch
        {
            1 => "unsupported security level",
            2 => "not in time window",
            3 => "unknown security name",
            4 => "unknown engine ID",
            5 => "authentication failure",
            6 => "decryption error",
            _ => "unknown report",
        } : "unknown report";

        /// <summary>
        /// Walks with get-bulk from table, adding each variable to list until one leaves the subtree
        /// (WithinSubtree) or the agent's view ends. A not-in-time-window report is answered once
        /// with its newer engine time; another report throws.
        /// </summary>
        public static async Task<BulkWalkResult> BulkWalkAsyncFast2(VersionCode version, IPEndPoint endpoint, OctetString community, OctetString contextName,
            ObjectIdentifier table, IList<Variable> list, int maxRepetitions, WalkMode mode, IPrivacyProvider privacy, ISnmpMessage report,
            ITimeoutSpec timeout, CancellationToken ct)
        {
            var seed = new Variable(table);
            var index = 0;
            var resynced = false;
            while (true)
            {
                index++;
                var request = new GetBulkRequestMessage(version, NextMessageId, NextRequestId, community, contextName, 0, maxRepetitions,
                    new List<Variable> { new Variable(seed.Id) }, privacy, MaxMessageSize, report);
                var reply = await request.GetResponseAsyncFast(endpoint, timeout, ct).ConfigureAwait(false);
                if (reply is null)
                    return new BulkWalkResult.Timeout(index, seed);
                if (reply is ReportMessage newReport)
                {
                    var id = reply.Pdu().Variables.FirstOrDefault()?.Id;
                    if (id != NotInTimeWindow || resynced)
                        throw new InvalidOperationException(id is null ? "wrong report message received" : GetErrorMessage(id));
                    report = newReport;
                    resynced = true;
                    index--;
                    continue;
                }
                if (reply.Pdu().ErrorStatus.ToInt32() != 0)
                    throw ErrorException.Create("error in response", endpoint.Address, reply);
                if (reply.Pdu().Variables.Count == 0)
                    return new BulkWalkResult.Ok();
                foreach (var variable in reply.Pdu().Variables)
                {
                    if (variable.Data.TypeCode == SnmpType.EndOfMibView || mode == WalkMode.WithinSubtree && !variable.Id.IsBelow(table))
                        return new BulkWalkResult.Ok();
                    list.Add(variable);
                    seed = variable;
                }
            }
        }
    }
}
