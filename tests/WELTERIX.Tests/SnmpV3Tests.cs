using System;
using System.Linq;
using System.Net;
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
        var ok = Assert.IsType<GetResult.Ok>(await Get(User(user, auth, authPhrase, priv, privPhrase)));
        Assert.Equal(SnmpAgentFixture.Location, _Agent.Converter.AsValueForExpression(ok.PduTag.Value).str);
    }

    [Fact]
    public async Task Walk_ReturnsWholeSubtree()
    {
        var root = Oid.Create("1.3.6.1.2.1.1.9.1.2");
        var v1 = await _Agent.Client.Walk(new WalkParm(_Agent.EndPoint, SnmpAgentFixture.V1("public"), root, SnmpAgentFixture.Options(1000, 1)), CancellationToken.None);
        var v3 = await _Agent.Client.Walk(new WalkParm(_Agent.EndPoint, ShaAes, root, SnmpAgentFixture.Options(1000, 1)), CancellationToken.None);

        Assert.Equal(Assert.IsType<WalkResult.Ok>(v1).PduTags, Assert.IsType<WalkResult.Ok>(v3).PduTags);
    }

    [Fact]
    public async Task Set_ChangesWritableValue()
    {
        var value = OidValue.Create(MsgBuilder.CreateString("v3-admin"));
        var set = await _Agent.Client.Set(new SetParm(_Agent.EndPoint, User("s256a256", AuthType_Values.SHA256, "sha256password", PrivacyType_Values.AES256, "aes256password"),
            new VarBind(Oid.Create("1.3.6.1.2.1.1.4.0"), value), SnmpAgentFixture.Options(1000, 1)), CancellationToken.None);

        Assert.IsType<SetResult.Ok>(set);
        Assert.Equal(value, Assert.IsType<GetResult.Ok>(await Get(ShaAes, "1.3.6.1.2.1.1.4.0")).PduTag.Value);
    }

    [Fact]
    public async Task Get_ReportsUnknownUserWrongPhraseAndMissingAgent()
    {
        Assert.IsType<GetResult.UnexpectedResponse.UnknownSecurityName>(await Get(User("nobody")));
        Assert.IsType<GetResult.UnexpectedResponse.AuthenticationFailure>(await Get(User("shaaes", AuthType_Values.SHA, "wrongpassword", PrivacyType_Values.AES128, "aespassword")));
        Assert.IsType<GetResult.Timeout>(await Get(ShaAes, endPoint: new IPEndPoint(IPAddress.Loopback, SnmpAgentFixture.FreePort())));
    }

    [Fact]
    public void BouncyCastleProviders_PutTheSameBytesOnTheWire()
    {
        var auth = new SHA1AuthenticationProvider(new OctetString("shapassword"));
        var phrase = new OctetString("privpassword");
        var engineId = Convert.FromHexString("80001F8880E1B2C3D4");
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
            var sent = dotNet.Encrypt(pdu, engineId, 3, 1000, out var salt);
            Assert.NotEqual(pdu, sent.Take(pdu.Length));
            Assert.Equal(pdu, bouncyCastle.Decrypt(sent, engineId, 3, 1000, salt).Take(pdu.Length));
            var back = bouncyCastle.Encrypt(pdu, engineId, 3, 1000, out salt);
            Assert.Equal(pdu, dotNet.Decrypt(back, engineId, 3, 1000, salt).Take(pdu.Length));
        }
    }
}
