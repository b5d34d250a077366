/*
 * SNMPv3 tests against the shared agent with the users the fixture creates. They cover a get for
 * each auth and privacy pair, a walk and a set, and each error the client reports. They also cover
 * recovery when the agent finds a request outside its time window, using a UDP relay that alters
 * the discovery report. The last test checks that the BouncyCastle privacy providers and
 * SharpSnmpLib's own providers decrypt each other's output.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Security;
using WELTERIX.Snmp;
using WELTERIX.Snmp.BouncyCastle;
using WELTERIX.Snmp.Definition;
using WELTERIX.Snmp.Enums;
using Xunit;

namespace WELTERIX.Tests;

[Collection("snmpd")]
public class SnmpV3Tests
{
    private readonly SnmpAgentFixture _Agent;

    public SnmpV3Tests(SnmpAgentFixture agent)
    {
        _Agent = agent;
    }

    /// <summary>
    /// The security level follows from the arguments: any privacy type gives AuthPriv, otherwise an
    /// auth type other than Any gives AuthNoPriv, otherwise NoAuthNoPriv. User("nobody") is
    /// therefore NoAuthNoPriv with empty phrases.
    /// </summary>
    private static SnmpContextV3 User(string user, AuthType_Values auth = AuthType_Values.Any, string authPhrase = "", PrivacyType_Values priv = PrivacyType_Values.None, string privPhrase = "") =>
        new SnmpContextV3(new SnmpUser(user), SnmpContextName.EMPTY,
            priv != PrivacyType_Values.None ? SecurityLevel_Values.AuthPriv : auth != AuthType_Values.Any ? SecurityLevel_Values.AuthNoPriv : SecurityLevel_Values.NoAuthNoPriv,
            new SnmpAuth(authPhrase, auth), new SnmpPriv(privPhrase, priv));

    private static readonly SnmpContextV3 ShaAes = User("shaaes", AuthType_Values.SHA, "shapassword", PrivacyType_Values.AES128, "aespassword");

    private Task<GetResult> Get(SnmpContextV3 context, string oid = "1.3.6.1.2.1.1.6.0", IPEndPoint endPoint = null) =>
        _Agent.Client.Get(new GetParm(endPoint ?? _Agent.EndPoint, context, Oid.Create(oid), SnmpAgentFixture.Options(1000, 1)), CancellationToken.None);

    [Theory]
    [InlineData("noauth", AuthType_Values.Any, "", PrivacyType_Values.None, "")]
    [InlineData("md5des", AuthType_Values.MD5, "md5password", PrivacyType_Values.DES, "despassword")]
    [InlineData("shaaes", AuthType_Values.SHA, "shapassword", PrivacyType_Values.AES128, "aespassword")]
    [InlineData("s256a192", AuthType_Values.SHA256, "sha256password", PrivacyType_Values.AES192, "aes192password")]
    [InlineData("s256a256", AuthType_Values.SHA256, "sha256password", PrivacyType_Values.AES256, "aes256password")]
    public async Task Get_ReturnsAgentValueForEachSecurityKind(string user, AuthType_Values auth, string authPhrase, PrivacyType_Values priv, string privPhrase)
    {
        // Each row matches one createUser line in the fixture, so every security kind the agent
        // offers is exercised.
        var ok = Assert.IsType<GetResult.Ok>(await Get(User(user, auth, authPhrase, priv, privPhrase)));
        Assert.Equal(SnmpAgentFixture.Location, _Agent.Converter.AsValueForExpression(ok.PduTag.Value).str);
    }

    [Fact]
    public async Task Walk_ReturnsWholeSubtree()
    {
        var root = Oid.Create("1.3.6.1.2.1.1.9.1.2");
        var v1 = await _Agent.Client.Walk(new WalkParm(_Agent.EndPoint, SnmpAgentFixture.V1("public"), root, SnmpAgentFixture.Options(1000, 1)), CancellationToken.None);
        var v3 = await _Agent.Client.Walk(new WalkParm(_Agent.EndPoint, ShaAes, root, SnmpAgentFixture.Options(1000, 1)), CancellationToken.None);

        // The same subtree read over v1 and over v3 must yield equal PDU tags.
        Assert.Equal(Assert.IsType<WalkResult.Ok>(v1).PduTags, Assert.IsType<WalkResult.Ok>(v3).PduTags);
    }

    [Fact]
    public async Task Set_ChangesWritableValue()
    {
        var value = OidValue.Create(MsgBuilder.CreateString("v3-admin"));
        // The value is written by the SHA-256/AES-256 user and read back by shaaes; both have
        // read-write access at the priv level.
        var set = await _Agent.Client.Set(new SetParm(_Agent.EndPoint, User("s256a256", AuthType_Values.SHA256, "sha256password", PrivacyType_Values.AES256, "aes256password"),
            new VarBind(Oid.Create("1.3.6.1.2.1.1.4.0"), value), SnmpAgentFixture.Options(1000, 1)), CancellationToken.None);

        Assert.IsType<SetResult.Ok>(set);
        Assert.Equal(value, Assert.IsType<GetResult.Ok>(await Get(ShaAes, "1.3.6.1.2.1.1.4.0")).PduTag.Value);
    }

    [Fact]
    public async Task Get_ReportsUnknownUserWrongPhraseAndMissingAgent()
    {
        // An unknown user gives UnknownSecurityName, a wrong auth phrase gives
        // AuthenticationFailure, and a port with no agent gives Timeout.
        Assert.IsType<GetResult.UnexpectedResponse.UnknownSecurityName>(await Get(User("nobody")));
        Assert.IsType<GetResult.UnexpectedResponse.AuthenticationFailure>(await Get(User("shaaes", AuthType_Values.SHA, "wrongpassword", PrivacyType_Values.AES128, "aespassword")));
        Assert.IsType<GetResult.Timeout>(await Get(ShaAes, endPoint: new IPEndPoint(IPAddress.Loopback, SnmpAgentFixture.FreePort())));
    }

    /// <summary>
    /// Relays between the client and the agent, moving on the engine boots of the first reply (the
    /// discovery report) by one, so that the agent finds the request that follows outside its time
    /// window, as after a restart, and the client retries with the newer report.
    /// </summary>
    private async Task<T> AfterAgentRestart<T>(Func<IPEndPoint, Task<T>> run)
    {
        // front is the port the client is pointed at; back is connected to the agent. The relay
        // handles one request and one reply at a time and stops when these sockets are disposed at
        // the end of the method.
        using var front = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        using var back = new UdpClient();
        back.Connect(_Agent.EndPoint);
        _ = Task.Run(async () =>
        {
            for (var first = true; ; first = false)
            {
                var request = await front.ReceiveAsync();
                await back.SendAsync(request.Buffer);
                var reply = (await back.ReceiveAsync()).Buffer;
                if (first)
                {
                    (int Start, int Length) Element(int i)
                    {
                        int length = reply[i + 1], start = i + 2;
                        if (length > 0x80)
                            for (int n = length & 0x7F, k = length = 0; k < n; k++)
                                length = length << 8 | reply[start++];
                        return (start, length);
                    }
                    // Next gives the index just after the whole element starting at i, that is,
                    // the start of its next sibling.
                    int Next(int i) => Element(i).Start + Element(i).Length;
                    // message { version, header, usm parameters { { engine id, boots, ... } }, ... }
                    var boots = Next(Element(Element(Next(Next(Element(0).Start))).Start).Start);
                    // Flipping the lowest bit of the last byte of boots changes its value by one
                    // (4 becomes 5, 5 becomes 4) without changing its length, so the rest of the
                    // message stays intact.
                    reply[Next(boots) - 1] ^= 1;
                }
                // The reply, altered or not, goes back to the client endpoint that sent the
                // request.
                await front.SendAsync(reply, request.RemoteEndPoint);
            }
        });
        return await run((IPEndPoint)front.Client.LocalEndPoint);
    }

    [Fact]
    public async Task GetAndSet_RetriedAfterNotInTimeWindow_KeepTheAgentsErrorStatus()
    {
        // noaccess authenticates but has no access line, so after the retry the agent's
        // authorizationError must come through unchanged, not a time-window error.
        var noAccess = User("noaccess", AuthType_Values.SHA, "shapassword", PrivacyType_Values.AES128, "aespassword");
        var get = await AfterAgentRestart(endPoint => Get(noAccess, endPoint: endPoint));
        Assert.Equal(ErrorStatus.authorizationError, Assert.IsType<GetResult.UnexpectedResponse.WithErrorStatus>(get).PduTag.ErrorStatus);

        // sysServices.0 is read-only, so the agent answers notWritable; the client returns that
        // inside SetResult.Ok.
        var set = await AfterAgentRestart(endPoint => _Agent.Client.Set(new SetParm(endPoint, ShaAes,
            new VarBind(Oid.Create("1.3.6.1.2.1.1.7.0"), OidValue.Create(MsgBuilder.CreateInteger(5))), SnmpAgentFixture.Options(1000, 1)), CancellationToken.None));
        Assert.Equal(ErrorStatus.notWritable, Assert.IsType<SetResult.Ok>(set).PduTag.ErrorStatus);
        Assert.IsType<GetResult.Ok>(await AfterAgentRestart(endPoint => Get(ShaAes, endPoint: endPoint)));
    }

    [Fact]
    public void BouncyCastleProviders_PutTheSameBytesOnTheWire()
    {
        // Privacy keys are derived from the phrase through the auth provider's hash and localized
        // with the engine id, so both providers of a pair share one auth provider.
        var auth = new SHA1AuthenticationProvider(new OctetString("shapassword"));
        var phrase = new OctetString("privpassword");
        // The same engine id, boots (3) and time (1000) are passed to every call, so both sides
        // derive the same key and IV.
        var engineId = Convert.FromHexString("80001F8880E1B2C3D4");
        // The length is not a whole number of cipher blocks, and decrypted output can be longer
        // than the input, so only the first pdu.Length bytes are compared.
        var pdu = Encoding.ASCII.GetBytes("a scoped PDU that is not a whole number of blocks");
        (IPrivacyProvider, IPrivacyProvider)[] pairs =
        {
            (new DESPrivacyProvider(phrase, auth), new BouncyCastleDESPrivacyProvider(phrase, auth)),
            (new AESPrivacyProvider(phrase, auth), new BouncyCastleAESPrivacyProvider(phrase, auth)),
            (new AES192PrivacyProvider(phrase, auth), new BouncyCastleAES192PrivacyProvider(phrase, auth)),
            (new AES256PrivacyProvider(phrase, auth), new BouncyCastleAES256PrivacyProvider(phrase, auth)),
        };
        foreach (var (dotNet, bouncyCastle) in pairs)
        {
            // Each pair is checked in both directions, and the salt that Encrypt gives out must be
            // passed to the other side's Decrypt.
            var sent = dotNet.Encrypt(pdu, engineId, 3, 1000, out var salt);
            Assert.NotEqual(pdu, sent.Take(pdu.Length));
            Assert.Equal(pdu, bouncyCastle.Decrypt(sent, engineId, 3, 1000, salt).Take(pdu.Length));
            var back = bouncyCastle.Encrypt(pdu, engineId, 3, 1000, out salt);
            Assert.Equal(pdu, dotNet.Decrypt(back, engineId, 3, 1000, salt).Take(pdu.Length));
        }
    }
}
