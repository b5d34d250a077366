/*
 * SNMPv1 tests against the shared agent, using the communities public and private. Most calls go
 * through the fixture's client with a 1000 ms timeout and one retry and check a result type along
 * with the agent's value or error status. The last two tests need no agent: one checks the
 * sender's handling of request ids that are still pending, the other checks BER integer encoding
 * and decoding.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using WELTERIX.Snmp;
using WELTERIX.Snmp.Definition;
using WELTERIX.Snmp.Enums;
using Xunit;

namespace WELTERIX.Tests;

[Collection("snmpd")]
public class SnmpV1Tests
{
    private readonly SnmpAgentFixture _Agent;

    public SnmpV1Tests(SnmpAgentFixture agent)
    {
        _Agent = agent;
    }

    private Task<GetResult> Get(string oid, string community = "public") =>
        _Agent.Client.Get(new GetParm(_Agent.EndPoint, SnmpAgentFixture.V1(community), Oid.Create(oid), SnmpAgentFixture.Options(1000, 1)), CancellationToken.None);

    [Fact]
    public async Task Get_ReturnsAgentValue()
    {
        // 1.3.6.1.2.1.1.6.0 is the standard sysLocation.0, which the fixture's configuration sets
        // to Location.
        var ok = Assert.IsType<GetResult.Ok>(await Get("1.3.6.1.2.1.1.6.0"));
        Assert.Equal(ErrorStatus.noError, ok.PduTag.ErrorStatus);
        Assert.Equal(SnmpAgentFixture.Location, _Agent.Converter.AsValueForExpression(ok.PduTag.Value).str);
    }

    [Fact]
    public async Task Walk_ReturnsSubtreeInOrderAndStopsAtItsEnd()
    {
        // This is the sysORDescr column of sysORTable. Every OID returned must lie exactly one arc
        // under it and the last arcs must run 1, 2, 3 and so on, so the walk neither skips a row
        // nor runs on into the next column.
        var root = Oid.Create("1.3.6.1.2.1.1.9.1.2");
        var result = await _Agent.Client.Walk(new WalkParm(_Agent.EndPoint, SnmpAgentFixture.V1("public"), root, SnmpAgentFixture.Options(1000, 1)), CancellationToken.None);

        var oids = Assert.IsType<WalkResult.Ok>(result).PduTags.Select(p => p.Oid).ToList();
        Assert.True(oids.Count > 1);
        Assert.All(oids, oid => Assert.True(oid.StartWith(root) && oid.Value.Length == root.Value.Length + 1));
        Assert.Equal(Enumerable.Range(1, oids.Count).Select(n => (uint)n), oids.Select(o => o.Value.Last()));
    }

    [Fact]
    public async Task Set_ChangesWritableValue()
    {
        // sysContact.0 is writable through the private community, and reading it back must give
        // the same encoded value; the v3 Set test writes the same object on the same agent.
        var value = OidValue.Create(MsgBuilder.CreateString("v1-admin"));
        var set = await _Agent.Client.Set(new SetParm(_Agent.EndPoint, SnmpAgentFixture.V1("private"), new VarBind(Oid.Create("1.3.6.1.2.1.1.4.0"), value), SnmpAgentFixture.Options(1000, 1)), CancellationToken.None);

        Assert.Equal(ErrorStatus.noError, Assert.IsType<SetResult.Ok>(set).PduTag.ErrorStatus);
        Assert.Equal(value, Assert.IsType<GetResult.Ok>(await Get("1.3.6.1.2.1.1.4.0")).PduTag.Value);
    }

    [Fact]
    public async Task Get_MissingOid_GivesAgentErrorStatus()
    {
        // system has no arc 99, so a v1 agent answers with noSuchName, which the client reports as
        // WithErrorStatus and not as Ok.
        var error = Assert.IsType<GetResult.UnexpectedResponse.WithErrorStatus>(await Get("1.3.6.1.2.1.1.99.0"));
        Assert.Equal(ErrorStatus.noSuchName, error.PduTag.ErrorStatus);
    }

    [Fact]
    public async Task SendTo_RequestIdStillPending_FailsInsteadOfWaitingForever()
    {
        await using var provider = new ServiceCollection().UseSnmp().BuildServiceProvider();
        var sender = provider.GetRequiredService<ISnmpSender>();
        // Both sends use request id 7 so the second one collides with the first while it is still
        // pending.
        var message = new SnmpMessageV1(SnmpCommunity.PUBLIC, new PduTag(SnmpTag.GetRequest, (Request_Values)7, ErrorStatus.noError, 0, new VarBindCollection(new VarBind(Oid.Create("1.3.6.1.2.1.1.5.0")))));
        // A port that was just freed has nothing listening, so no reply ever arrives.
        var silent = new IPEndPoint(IPAddress.Loopback, SnmpAgentFixture.FreePort());

        // The first send is left waiting; the 200 ms delay lets it register id 7 before the second
        // send. That second send must throw SnmpException at once, and WaitAsync limits the time
        // it can hang to 5 s. The first send still ends as a timeout after its own 1000 ms.
        var first = sender.SendTo(silent, message, SnmpAgentFixture.Options(1000, 0), CancellationToken.None);
        await Task.Delay(200);
        await Assert.ThrowsAsync<SnmpException>(() => sender.SendTo(silent, message, SnmpAgentFixture.Options(1000, 0), CancellationToken.None).WaitAsync(TimeSpan.FromSeconds(5)));
        Assert.IsType<SendToResult.Timeout>(await first);
    }

    [Fact]
    public async Task Get_NoAgent_TimesOutAfterRetries()
    {
        var endPoint = new IPEndPoint(IPAddress.Loopback, SnmpAgentFixture.FreePort());
        var watch = Stopwatch.StartNew();
        // A 300 ms timeout with 2 retries makes three attempts, so Timeout cannot come back before
        // about 900 ms.
        var result = await _Agent.Client.Get(new GetParm(endPoint, SnmpAgentFixture.V1("public"), Oid.Create("1.3.6.1.2.1.1.5.0"), SnmpAgentFixture.Options(300, 2)), CancellationToken.None);

        Assert.IsType<GetResult.Timeout>(result);
        Assert.True(watch.ElapsedMilliseconds >= 900, $"gave up after {watch.ElapsedMilliseconds} ms");
    }

    [Fact]
    public void Integers_AreTwosComplementBothWays()
    {
        // BER INTEGER is tag 0x02, a length, then minimal big-endian two's complement. -5 is 0xFB;
        // 128 needs a leading 0x00 because 0x80 alone reads as -128; -129 is 0xFF 0x7F.
        Assert.Equal(new byte[] { 0x02, 0x01, 0xFB }, MsgBuilder.CreateInteger(-5));
        Assert.Equal(new byte[] { 0x02, 0x02, 0x00, 0x80 }, MsgBuilder.CreateInteger(128));
        Assert.Equal(new byte[] { 0x02, 0x02, 0xFF, 0x7F }, MsgBuilder.CreateInteger(-129));
        // 0x41 is Counter32: the five bytes 00 80 00 00 00 decode to 2147483648, the leading zero
        // keeping it positive. 0x46 is Counter64: the six bytes 00 80 00 00 00 01 give 2^39 + 1 =
        // 549755813889.
        Assert.Equal(-5, _Agent.Converter.AsValueForExpression(OidValue.CreateFromHex("0201FB")).numeric);
        Assert.Equal(2147483648, _Agent.Converter.AsValueForExpression(OidValue.CreateFromHex("41050080000000")).numeric);
        Assert.Equal(549755813889, _Agent.Converter.AsValueForExpression(OidValue.CreateFromHex("4606008000000001")).numeric);

        // A negative request id and error index must survive serialization and both deserializers
        // unchanged.
        var message = new SnmpMessageV1(SnmpCommunity.PUBLIC, new PduTag(SnmpTag.GetRequest, (Request_Values)(-300), ErrorStatus.noError, (ErrorIndex_Values)(-1), new VarBindCollection(new VarBind(Oid.Create("1.3.6.1")))));
        var bytes = new SnmpMessageSerializer().Serialize(message);
        Assert.Equal(message, new SnmpMessageDeserializer2().Deserialize(bytes));
        Assert.Equal(message, new SnmpMessageDeserializer().Deserialize(bytes));
    }
}
