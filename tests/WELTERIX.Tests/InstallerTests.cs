using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using EF.Tools.BuildRuntimeID;
using EF.Tools.SystemInfo;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Refit;
using WELTERIX.JA.Common.Enums;
using WELTERIX.JA.Edge.Install.Definitions.Configuration;
using WELTERIX.JA.Edge.Installer;
using WELTERIX.JA.Edge.Installer.Definitions.Options;
using WELTERIX.JA.Edge.Installer.Location.Definitions;
using WELTERIX.JA.Edge.Update.Api.Definition;
using WELTERIX.JA.Edge.Update.Client.Definitions;
using Xunit;

namespace WELTERIX.Tests;

/// <summary>
/// Console.SetOut and environment variables are global to the process, so tests running at the same
/// time would capture each other's output and share PATH.
/// </summary>
[CollectionDefinition("installer", DisableParallelization = true)]
public sealed class InstallerCollection
{
}

[Collection("installer")]
public class InstallerStartTests
{
    private static (string Output, int ExitCode) RunMain(params string[] args)
    {
        // Main is static and not public, so it is looked up by name on the installer's assembly;
        // its Task<int> is blocked on with Result to get the exit code.
        var main = typeof(InstallService).Assembly.GetType("WELTERIX.JA.Edge.Installer.Program").GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
        var output = new StringWriter();
        var oldOut = Console.Out;
        // Output is redirected so the printed text can be compared; the finally block puts the old
        // writer back even if Main throws.
        Console.SetOut(output);
        try
        {
            var exitCode = ((Task<int>)main.Invoke(null, new object[] { args })).Result;
            return (output.ToString(), exitCode);
        }
        finally
        {
            Console.SetOut(oldOut);
        }
    }

    [Fact]
    public void Info_PrintsExactlyTheAskedSectionsInOrder()
    {
        var nl = Environment.NewLine;
        // The options are given as --netcore then --os, yet OS info is expected first, so the
        // order of sections is fixed by the installer and not by the order of the arguments; each
        // section ends with "\r\n" followed by the platform newline.
        Assert.Equal(($"{new OSVersionInfo().ToDisplayString()}\r\n{nl}{new NetCoreInfo().ToDisplayString()}\r\n{nl}", 0), RunMain("info", "--netcore", "--os"));
    }

    [Fact]
    public void UnknownVerbOrOption_RunsNoService()
    {
        // An unknown option or an unknown verb must give exit code 1 before anything is printed.
        Assert.Equal((string.Empty, 1), RunMain("info", "--os", "--nosuchoption"));
        Assert.Equal((string.Empty, 1), RunMain("reinstall", "--os"));
    }
}

/// <summary>
/// The installer as Program.ConfigureServices joins it, with its locations under a temp folder,
/// the update-server stand-in on 127.0.0.1 and the systemctl stand-in first on PATH.
/// </summary>
[Collection("installer")]
public sealed class InstallerTests : IDisposable
{
    /// <summary>
    /// The instance id is fixed so it can be compared with what install.json and the unregister
    /// request carry.
    /// </summary>
    private static readonly Guid InstanceID = Guid.Parse("4a7f0c1e-3b7d-4c55-9a1e-2f6d8b9c0e11");
    private readonly string _Root = Directory.CreateTempSubdirectory("installer").FullName;
    private readonly IInstallLocations _Locations;
    private readonly string _Endpoint;
    private readonly global::UpdateServer.UpdateServer _Server;

    public InstallerTests()
    {
        // The installer's opt, var and tmp locations all sit under the temp root, so Dispose
        // removes everything an install wrote there.
        _Locations = new InstallLocations(Path.Combine(_Root, "opt"), Path.Combine(_Root, "var"), Path.Combine(_Root, "tmp"));
        var repo = new DirectoryInfo(AppContext.BaseDirectory);
        // This walks up from the test binary's folder until it reaches the folder holding
        // WELTERIX.sln, where stubs/bin lives.
        while (!File.Exists(Path.Combine(repo.FullName, "WELTERIX.sln")))
            repo = repo.Parent;
        var stubsBin = Path.Combine(repo.FullName, "stubs", "bin");
        // The constructor runs once per test, so the StartsWith check keeps stubs/bin from being
        // prepended to PATH again and again.
        if (!Environment.GetEnvironmentVariable("PATH").StartsWith(stubsBin))
            Environment.SetEnvironmentVariable("PATH", stubsBin + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
        // A separate state folder for each test; ServiceState reads NAME.state from it.
        Environment.SetEnvironmentVariable("SYSTEMCTL_STATE_DIR", Path.Combine(_Root, "systemd"));

        // For each product, a one-line shell script named WELTERIX.JA.PRODUCT is written and
        // zipped as PRODUCT-1.2.0.0.zip under packages/RID, which is the layout the server's
        // file-name pattern accepts.
        foreach (var product in new[] { ProductType_Values.Edge, ProductType_Values.EdgeWriter })
        {
            var source = Directory.CreateDirectory(Path.Combine(_Root, "src", product.ToString())).FullName;
            File.WriteAllText(Path.Combine(source, $"WELTERIX.JA.{product}"), $"#!/bin/sh\necho {product}\n");
            Directory.CreateDirectory(Path.Combine(_Root, "packages", BuildInfoHelper.GetRID()));
            ZipFile.CreateFromDirectory(source, Path.Combine(_Root, "packages", BuildInfoHelper.GetRID(), $"{product}-1.2.0.0.zip"));
        }
        // Port 0 lets the OS pick a free TCP port; the port is read and the listener is released
        // so that the HttpListener can bind it.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        _Endpoint = $"http://127.0.0.1:{port}";
        _Server = new global::UpdateServer.UpdateServer(port, Path.Combine(_Root, "packages"));
        _Server.Start();
    }

    public void Dispose()
    {
        _Server.Dispose();
        Directory.Delete(_Root, true);
    }

    /// <summary>A new container, as Main builds one, reading install.json as it stands now over the endpoint, as over appsettings.json.</summary>
    private ServiceProvider Provider(Action<IServiceCollection> replace = null)
    {
        // Later sources override earlier ones, so an ApiEndpoint stored in install.json wins over
        // the in-memory one. The file is optional because it does not exist before the first
        // install, and it is read again on every call so each step sees what the previous one
        // wrote.
        var config = new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string> { ["InstallConfig:ApiEndpoint"] = _Endpoint })
            .AddJsonFile(_Locations.STORAGE_INSTALL_FILE, optional: true)
            .Build();
        var services = new ServiceCollection();
        Program.ConfigureServices(services, config);
        services.AddLogging();
        // With Microsoft DI the last registration of a service is the one resolved, so these temp
        // locations are used in place of any that ConfigureServices registers.
        services.AddSingleton(_Locations);
        // The replacement runs last for the same reason, so a swapped-in IUpdateApiClient is the
        // one resolved.
        replace?.Invoke(services);
        return services.BuildServiceProvider();
    }

    private string InstallPath => Path.Combine(_Root, "install");

    /// <summary>
    /// Each call builds a new container and returns the installer's exit code; the options fix the
    /// instance id and key that later asserts look for.
    /// </summary>
    private Task<int> Install(bool downloadSkip = false, Action<IServiceCollection> replace = null) =>
        Provider(replace).GetRequiredService<InstallService>().Install(new InstallOptions
        {
            Path = InstallPath, InstanceID = InstanceID.ToString(), Key = "KEY-1",
            DontInstallEdgeUi = true, DontInstallUpdater = true, DownloadSkip = downloadSkip,
        }, CancellationToken.None);

    private Task<int> Uninstall(UninstallOptions options) => Provider().GetRequiredService<UnInstallService>().Uninstall(options, CancellationToken.None);

    /// <summary>
    /// install.json holds the settings under an InstallConfig property, so it is read through the
    /// wrapper type.
    /// </summary>
    private InstallConfig InstallFile() => JsonConvert.DeserializeObject<InstallConfigWrapper>(File.ReadAllText(_Locations.STORAGE_INSTALL_FILE)).InstallConfig;

    private string ServiceState(string name) => File.ReadAllText(Path.Combine(_Root, "systemd", name + ".state")).Trim();

    [Fact]
    public async Task Install_UnpacksEachProductRecordsItAndStartsItsService()
    {
        // A full install is expected to return 0, unpack each product's script into its own
        // folder, leave each service active, and record both products in order together with the
        // sign-in taken from the options.
        Assert.Equal(0, await Install());

        foreach (var product in new[] { "Edge", "EdgeWriter" })
        {
            Assert.True(File.Exists(Path.Combine(InstallPath, product, $"WELTERIX.JA.{product}")));
            Assert.Equal("active", ServiceState($"WELTERIX.JA.{product}"));
        }
        var install = InstallFile();
        Assert.Equal(new[] { ProductType_Values.Edge, ProductType_Values.EdgeWriter }, install.Installs.Select(i => i.Product));
        Assert.Equal(InstanceID, install.ApiClient.SignIn.DcaInstanceID);
        Assert.Equal("KEY-1", install.ApiClient.SignIn.InstallKey);
        Assert.True(File.Exists(_Locations.STORAGE_SETTINGS_EDGE_FILE) && File.Exists(_Locations.STORAGE_CONFIG_FILE));
    }

    /// <summary>The update API as served, with the version details of one product changed.</summary>
    private sealed class ChangedDetailsClient : IUpdateApiClient
    {
        private readonly IUpdateApiClient _Inner;
        private readonly ProductType_Values _Product;
        private readonly Func<GetLatestVersionDetailsResponse, GetLatestVersionDetailsResponse> _Change;

        public ChangedDetailsClient(string endpoint, ProductType_Values product, Func<GetLatestVersionDetailsResponse, GetLatestVersionDetailsResponse> change)
        {
            _Inner = RestService.For<IUpdateApiClient>(endpoint);
            _Product = product;
            _Change = change;
        }

        public async Task<GetLatestVersionDetailsResponse> GetLatestVersionV1_1(Guid instanceId, string buildRuntimeId, ProductType_Values product, int major, int minor, int build, int revision, Guid oemId, CancellationToken ct)
        {
            var details = await _Inner.GetLatestVersionV1_1(instanceId, buildRuntimeId, product, major, minor, build, revision, oemId, ct);
            // _Change may return null, which lets a test simulate a product for which the server
            // gave no version details.
            return product == _Product ? _Change(details) : details;
        }

        public Task<Stream> DownloadV1_1(Guid versionId, Guid instanceId, CancellationToken ct) => _Inner.DownloadV1_1(versionId, instanceId, ct);
    }

    private Action<IServiceCollection> Changed(ProductType_Values product, Func<GetLatestVersionDetailsResponse, GetLatestVersionDetailsResponse> change) =>
        services => services.AddSingleton<IUpdateApiClient>(new ChangedDetailsClient(_Endpoint, product, change));

    [Fact]
    public async Task Install_PackageFailingSha1OrUnpack_IsNotRecordedNorStarted()
    {
        // Overwriting the zip changes its SHA1 and therefore its id, and the server hashes the
        // file on every request. EdgeWriter's reply therefore matches the broken file and fails
        // only at unpack. Edge's reply gets a string of 40 zeros as its hash, which the test
        // expects to fail the check.
        File.WriteAllText(Path.Combine(_Root, "packages", BuildInfoHelper.GetRID(), "EdgeWriter-1.2.0.0.zip"), "not a zip");
        var exitCode = await Install(replace: Changed(ProductType_Values.Edge, details => { details.SHA1Hash = new string('0', 40); return details; }));

        Assert.Equal(1, exitCode);
        Assert.Empty(Directory.GetFiles(Path.Combine(InstallPath, "Edge")));
        Assert.Empty(Directory.GetFiles(Path.Combine(InstallPath, "EdgeWriter")));
        Assert.Empty(InstallFile().Installs);
        // The check passes if the systemd state folder is missing or empty, meaning no service was
        // set up for either product.
        Assert.False(Directory.Exists(Path.Combine(_Root, "systemd")) && Directory.EnumerateFiles(Path.Combine(_Root, "systemd")).Any());
    }

    [Fact]
    public async Task Install_ProductWithoutVersionDetails_IsSkippedAndTheOthersInstalled()
    {
        // A null reply for EdgeWriter still gives exit code 1, but Edge is installed and started
        // and no state file is created for EdgeWriter.
        var exitCode = await Install(replace: Changed(ProductType_Values.EdgeWriter, details => null));

        Assert.Equal(1, exitCode);
        Assert.Equal(ProductType_Values.Edge, Assert.Single(InstallFile().Installs).Product);
        Assert.Equal("active", ServiceState("WELTERIX.JA.Edge"));
        Assert.False(File.Exists(Path.Combine(_Root, "systemd", "WELTERIX.JA.EdgeWriter.state")));
    }

    [Fact]
    public async Task InstallAndUninstall_ServerUnreachable_ExitWithOne()
    {
        Assert.Equal(0, await Install());
        // Dispose closes the listener, so the second install and the unregister both fail to reach
        // the endpoint that the first install stored in install.json, and each exits with 1.
        _Server.Dispose();
        Assert.Equal(1, await Install());
        Assert.Equal(1, await Uninstall(new UninstallOptions { Unregister = true, KeepSettings = true }));
    }

    [Fact]
    public async Task Install_DownloadSkip_WritesFilesWithoutDownloading()
    {
        // With DownloadSkip nothing is recorded and no files are unpacked, yet the updater
        // settings are written and the Edge folder exists, since GetFiles would throw on a missing
        // folder.
        await Install(downloadSkip: true);

        Assert.Empty(InstallFile().Installs);
        Assert.True(File.Exists(_Locations.STORAGE_SETTINGS_UPDATER_FILE));
        Assert.Empty(Directory.GetFiles(Path.Combine(InstallPath, "Edge")));
    }

    [Fact]
    public async Task Uninstall_RemovesServicesAndFolders_KeepsSettingsOnlyWhenAsked()
    {
        await Install();

        // With Removeservice the product folders and the unit files are removed, while
        // KeepSettings keeps install.json; the second call, using default options, removes the
        // whole storage folder.
        await Uninstall(new UninstallOptions { Removeservice = true, KeepSettings = true });
        Assert.False(Directory.Exists(Path.Combine(InstallPath, "Edge")));
        Assert.False(Directory.Exists(Path.Combine(InstallPath, "EdgeWriter")));
        Assert.False(File.Exists(Path.Combine(_Root, "systemd", "WELTERIX.JA.Edge.service")));
        Assert.True(File.Exists(_Locations.STORAGE_INSTALL_FILE));

        await Uninstall(new UninstallOptions());
        Assert.False(Directory.Exists(_Locations.STORAGE_APP_FOLDER));
    }

    [Fact]
    public async Task Unregister_SendsTheSignInOnlyWithAnInstallKey()
    {
        // Before any install there is no stored install key, so no unregister request reaches the
        // server; after an install, exactly one body is sent, holding the instance id and key.
        await Uninstall(new UninstallOptions { Unregister = true, KeepSettings = true });
        Assert.Empty(_Server.Unregistered);

        await Install();
        await Uninstall(new UninstallOptions { Unregister = true, KeepSettings = true });
        var signIn = JsonConvert.DeserializeObject<SignInConfig>(Assert.Single(_Server.Unregistered));
        Assert.Equal(InstanceID, signIn.DcaInstanceID);
        Assert.Equal("KEY-1", signIn.InstallKey);
    }
}
