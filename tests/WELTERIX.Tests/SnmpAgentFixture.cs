/*
 * One snmpd process is shared by every test class in the "snmpd" collection: xUnit creates the
 * fixture once, injects it into each constructor and disposes it after the last test. The
 * constructor writes a configuration into a temp folder, starts the agent in the foreground and
 * polls sysLocation.0 over v1 until it answers. That way no test runs before the agent is ready.
 * Tests use the fixture's Client and Converter, together with the static helpers for a v1 context,
 * send options and free ports.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Microsoft.Extensions.DependencyInjection;
using WELTERIX.Snmp;
using WELTERIX.Snmp.Definition;
using Xunit;

namespace WELTERIX.Tests;

/// <summary>
/// Debian's snmpd on 127.0.0.1 at a free port, with a v1 community, a v3 user for each
/// security kind and one with no access; stopped by its process id. Also the client as a caller joins it, with UseSnmp().
/// </summary>
public sealed class SnmpAgentFixture : IDisposable
{
    public const string Location = "TestLab";
    private readonly string _Folder = Directory.CreateTempSubdirectory("snmpd").FullName;
    private readonly Process _Agent;
    private readonly ServiceProvider _Provider = new ServiceCollection().UseSnmp().BuildServiceProvider();

    public SnmpAgentFixture()
    {
        // FreePort binds a UDP socket to port 0 and releases it again, so the agent can take the
        // port.
        Port = FreePort();
        // Each createUser line sets a user's auth and privacy protocols with their passphrases,
        // and each rwuser line grants read-write access at a minimum security level. The user
        // noaccess has keys but no rwuser line, so it can authenticate but is refused access.
        File.WriteAllText(Path.Combine(_Folder, "snmpd.conf"), $"""
            agentAddress udp:127.0.0.1:{Port}
            sysLocation {Location}
            rocommunity public 127.0.0.1
            rwcommunity private 127.0.0.1
            createUser noauth
            createUser md5des MD5 md5password DES despassword
            createUser shaaes SHA shapassword AES aespassword
            createUser s256a192 SHA-256 sha256password AES-192 aes192password
            createUser s256a256 SHA-256 sha256password AES-256 aes256password
            createUser noaccess SHA shapassword AES aespassword
            rwuser noauth noauth
            rwuser md5des priv
            rwuser shaaes priv
            rwuser s256a192 priv
            rwuser s256a256 priv
            """);
        // -f keeps snmpd in the foreground, so the started process is the agent itself and Kill
        // stops it. -C skips the default configuration files, so only the file given by -c is
        // read, and -Lf writes the log into the temp folder.
        var start = new ProcessStartInfo("/usr/sbin/snmpd", $"-f -Lf {Path.Combine(_Folder, "log")} -C -c {Path.Combine(_Folder, "snmpd.conf")}");
        // Persistent agent state goes to the temp folder and no MIB modules are named, so the
        // host's own files are left alone.
        start.Environment["SNMP_PERSISTENT_DIR"] = Path.Combine(_Folder, "persist");
        start.Environment["MIBS"] = "";
        _Agent = Process.Start(start);
        var client = Client;
        // At most 50 tries, each a 200 ms get with no retry followed by a 100 ms sleep, which caps
        // the wait at about 15 s. If the agent never answers the loop just ends, and the tests
        // then fail on their own.
        for (var i = 0; i < 50 && client.Get(new GetParm(EndPoint, V1("public"), Oid.Create("1.3.6.1.2.1.1.6.0"), Options(200, 0)), CancellationToken.None).Result is not GetResult.Ok; i++)
            Thread.Sleep(100);
    }

    public int Port { get; }
    public IPEndPoint EndPoint => new IPEndPoint(IPAddress.Loopback, Port);
    public ISnmpClient Client => _Provider.GetRequiredService<ISnmpClient>();
    public IBerValueConverter Converter => _Provider.GetRequiredService<IBerValueConverter>();

    public static SnmpContextV1 V1(string community) => new SnmpContextV1(new SnmpCommunity(community));
    public static ISnmpSendToOptions Options(int milliseconds, int retries) => new SnmpSendToOptions(new SnmpTimeout(TimeSpan.FromMilliseconds(milliseconds)), SnmpRetry.Create(retries));

    public static int FreePort()
    {
        using var socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
        socket.Bind(new IPEndPoint(IPAddress.Loopback, 0));
        return ((IPEndPoint)socket.LocalEndPoint).Port;
    }

    public void Dispose()
    {
        // Waiting for exit after the kill releases the agent's files before the folder is deleted.
        _Agent.Kill();
        _Agent.WaitForExit();
        _Provider.DisposeAsync().AsTask().Wait();
        Directory.Delete(_Folder, true);
    }
}

/// <summary>
/// ICollectionFixture makes xUnit create one SnmpAgentFixture for the collection and pass it to
/// every class marked [Collection("snmpd")].
/// </summary>
[CollectionDefinition("snmpd")]
public sealed class SnmpAgentCollection : ICollectionFixture<SnmpAgentFixture>
{
}
