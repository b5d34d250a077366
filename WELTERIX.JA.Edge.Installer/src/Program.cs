/*
 * Sets up and runs the installer command line. It resolves platform install locations from the
 * runtime ID and builds layered configuration. It then registers services, choosing Windows or
 * Linux implementations, and adds console and rolling-file logging. Finally it parses the
 * arguments into one of three verbs and returns the matching service's integer as the process exit
 * code. The order matters: configuration feeds ConfigureServices, and logging is registered before
 * the provider is built so that services receive working loggers.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using CommandLine;
using Microsoft.Extensions.Logging;
using System.IO;
using WELTERIX.JA.Edge.Installer.Definitions.Options;
using EF.Tools.TimeProvider;
using WELTERIX.JA.Edge.Installer.Definitions;
using Karambolo.Extensions.Logging.File;
using WELTERIX.JA.Edge.Installer.Location.Definitions;
using WELTERIX.JA.Edge.Installer.Location.Definitions.Extensions;
using WELTERIX.JA.Edge.Install.Definitions.Configuration;
using WELTERIX.JA.Edge.Install.Definitions.Interfaces;
using WELTERIX.JA.Edge.Install.Tools;
using WELTERIX.JA.Edge.Installer.Services;
using WELTERIX.JA.Edge.Installer.Services.Definitions;
using WELTERIX.JA.Edge.Install.Version;
using WELTERIX.JA.Edge.Install.Version.Definitions;
using WELTERIX.JA.Edge.Refit;
using WELTERIX.JA.Edge.ServiceManager;
using WELTERIX.JA.Edge.ServiceManager.Definitions;
using WELTERIX.JA.Edge.Unregister.Client.DependencyInjection;
using WELTERIX.JA.Edge.Update.Client.DependencyInjection;
using WELTERIX.JA.Edge.Update.Service.Definition.Interfaces;
using WELTERIX.JA.Edge.Update.Tools;
using WELTERIX.JA.Edge.Installer.Services.Linux;
using WELTERIX.JA.Edge.Installer.Services.Windows;
using WELTERIX.JA.Edge.Installer.Unregister;
using EF.Tools.BuildRuntimeID;
using EF.Tools.CmdExec.Definition;
using EF.Tools.CmdExec.DebianLinux;
using EF.Tools.CmdExec.Windows;

namespace WELTERIX.JA.Edge.Installer
{
  class Program
  {
    /// <summary>
    /// Main sets this static field first and the file-logging options lambda reads it. The DI
    /// container gets its own locations through UseInstallLocations.
    /// </summary>
    private static IInstallLocations _InstallLocations;

    static async Task<int> Main(string[] args)
    {
      try
      {
        // This must come first, because both the log folder and the path of the stored install
        // settings file are taken from these locations.
        _InstallLocations = InstallLocationsHelper.GetInstallLocations(BuildInfoHelper.GetRID());
        // Directory.CreateDirectory also creates missing parent folders and does nothing if the
        // folder already exists. The file logger writes here.
        Directory.CreateDirectory(_InstallLocations.TMP_INSTALL_LOG_FOLDER);

        // Later sources override earlier ones: appsettings.json, then the stored install file,
        // then environment variables, then command-line values. Both JSON files are optional, so a
        // missing file does not throw.
        IConfigurationBuilder configBuilder = new ConfigurationBuilder()
          .SetBasePath(Directory.GetCurrentDirectory())
          .AddJsonFile("appsettings.json", optional: true, reloadOnChange: true)
          .AddJsonFile(_InstallLocations.STORAGE_INSTALL_FILE, optional: true, reloadOnChange: true)
          .AddEnvironmentVariables();
        if (args != null)
        {
          // The same args are also parsed as verbs below, so any key=value style arguments can
          // override settings at the same time.
          configBuilder.AddCommandLine(args);
        }
        IConfigurationRoot config = configBuilder.Build();


        ServiceCollection serviceCollection = new ServiceCollection();
        ConfigureServices(serviceCollection, config);
        // Filters match by category prefix and the longest match wins. "EF" categories log from
        // Information up, while everything else, through the empty-prefix default, logs from
        // Warning up.
        serviceCollection.AddLogging(logging =>
        {
          logging.AddFilter("Microsoft", LogLevel.Warning);
          logging.AddFilter("System", LogLevel.Warning);
          logging.AddFilter("Refit", LogLevel.Warning);
          logging.AddFilter("EF", LogLevel.Information);
          logging.AddFilter("", LogLevel.Warning);
          logging.AddConsole();
          logging.AddFile(o =>
          {
            o.RootPath = _InstallLocations.TMP_INSTALL_LOG_FOLDER;
            o.FileEncodingName = "utf-8";
            o.DateFormat = "yyyyMMdd";
            o.IncludeScopes = true;
            o.CounterFormat = "000";
            // The limit is 10,485,760 bytes (10 MiB). When a file reaches it, the <counter> part
            // of the name advances, for example from 000 to 001, because CounterFormat pads it to
            // three digits.
            o.MaxFileSize = 1024 * 1024 * 10;
            o.MaxQueueSize = 100;
            // The file stays open and is flushed after writes, so the log survives if the process
            // ends abruptly.
            o.FileAccessMode = LogFileAccessMode.KeepOpenAndAutoFlush;
            // Exactly one file entry, named from the common data subfolder plus the date and counter.
            o.Files = new[]
            {
              new LogFileOptions
              {
                // The <date:...> tokens expand to the year, month and day in the patterns shown,
                // and <counter> expands to the padded counter set above.
                Path = _InstallLocations.CommonApplicationDataSubDir + "-Installer-<date:yyyy><date:MM><date:dd>-<counter>.log"
              }
            };
          });
        });
        // The provider is built only after AddLogging, because the services resolved below take
        // ILogger<T> in their constructors.
        ServiceProvider serviceProvider = serviceCollection.BuildServiceProvider();

        // Exactly one of the three verbs runs and its result is the exit code; on a parse error
        // the handler returns 1 without running any service.
        var cmdLineParseResult = Parser.Default.ParseArguments<InstallOptions, UninstallOptions, InfoOptions>(args);
        return await cmdLineParseResult.MapResult(
            async (InfoOptions opts) => await serviceProvider.GetRequiredService<BuildInfoService>().GetBuildInfo(opts, CancellationToken.None),
            async (InstallOptions opts) => await serviceProvider.GetRequiredService<InstallService>().Install(opts, CancellationToken.None),
            async (UninstallOptions opts) => await serviceProvider.GetRequiredService<UnInstallService>().Uninstall(opts, CancellationToken.None),
            async errs => {
                // This delay only gives the async error handler something to await; the handler
                // always returns 1.
                await Task.Delay(1);
                return 1;
            }
         );
      }
      catch (Exception ex)
      {
        // Any startup or command failure is written only to the console, because logging may not
        // be configured yet, and exits with 1.
        Console.WriteLine("Error - " + ex);
        return 1;
      }
    }

    /// <summary>
    /// Binds the InstallConfig section for IOptions consumers, and also reads it eagerly here
    /// because the Refit client registrations need the endpoint and client settings at registration
    /// time.
    /// </summary>
    public static void ConfigureServices(IServiceCollection services, IConfigurationRoot config)
    {
      services.AddOptions();
      services.Configure<InstallConfig>(config.GetSection(InstallConfig.SectionName));
      
      // ApiClientConfig is bound from a subsection nested inside the InstallConfig section, not
      // from a top-level section.
      services.Configure<ApiClientConfig>(config.GetSection(InstallConfig.SectionName).GetSection(ApiClientConfig.SectionName));
      // Get returns null when the section is absent. A default InstallConfig is used instead, so
      // the Refit setup below always receives an object.
      var installOptions = config.GetSection(InstallConfig.SectionName).Get<InstallConfig>();
      if (installOptions == null)
      {
        installOptions = new InstallConfig();
      }
        
      // refit for Updater Update registration calls
      services.UseUpdaterRefit(installOptions.ApiEndpoint, installOptions.ApiClient);

      // refit for Unregister calls
      services.UseUnregisterRefit(installOptions.ApiEndpoint, installOptions.ApiClient);

      // TryAddSingleton keeps any earlier registration of the interface, whereas AddSingleton
      // appends one more.
      services.TryAddSingleton<IUnRegisterEdgeInstanceService, UnregisterEdgeInstanceService>();
      services.AddSingleton<IVersionService, VersionService>();
      services.AddSingleton<IAuthenticationFailedService, AuthenticationFailedService>();

      services.UseBuildInfo(BuildInfoHelper.GetRID());
      services.TryAddSingleton<ITimeProvider, CurrentTimeProvider>();
      services.AddSingleton<IFileDownloadService, FileDownloadService>();
      services.AddSingleton<IFileValidationService, FileValidationService>();
      services.AddSingleton<IUpdateLock, UpdateLock>();
      services.AddSingleton<IServiceRegistrationService, ServiceRegistrationService>();
      services.AddSingleton<IServiceUnRegistrationService, ServiceUnRegistrationService>();
      services.AddSingleton<ISystemInfoService, SystemInfoService>();
      // This registers the fixed four-product provider, so anything resolving IProductListProvider
      // sees all four products.
      services.AddSingleton<IProductListProvider, ProductListProvider>();
      services.AddSingleton<IInstallInfoService, InstallInfoService>();
      services.UseInstallLocations();

      // These are transient, so a new instance is created per resolution, and Main resolves only
      // the one its verb needs.
      services.AddTransient<InstallService>();
      services.AddTransient<UnInstallService>();
      services.AddTransient<BuildInfoService>();

      // The platform is checked once at registration time. Every non-Windows OS gets the
      // Debian/Linux implementations, and only the matching service-builder interface is
      // registered.
      if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
      {
        services.AddSingleton<IRegisterService, RegisterServiceWindows>();
        services.AddSingleton<IUnRegisterService, UnRegisterServiceWindows>();
        services.AddSingleton<IServiceManager, WindowsServiceManager>();
        services.AddSingleton<ICmdExecute, CmdExecuteWindows>();
        services.AddSingleton<IWindowsServiceBuilder, WindowsServiceBuilder>();
        services.AddSingleton<ISetFileExecPermissions, SetExecPermissionsWindows>();
      }
      else
      {
        services.AddSingleton<IRegisterService, RegisterServiceLinux>();
        services.AddSingleton<IUnRegisterService, UnRegisterServiceLinux>();
        services.AddSingleton<IServiceManager, LinuxServiceManager>();
        services.AddSingleton<ICmdExecute, CmdExecuteDebianLinux>();
        services.AddSingleton<ILinuxServiceBuilder, DebianLinuxServiceBuilder>();
        services.AddSingleton<ISetFileExecPermissions, SetExecPermissionsDebianLinux>();
      }
    }
  }
}
