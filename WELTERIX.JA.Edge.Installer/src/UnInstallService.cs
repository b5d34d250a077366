/*
 * Uninstall runs optional steps in a fixed order. First it unregisters the instance remotely when
 * an install key exists, then loads the installed products. When service removal is requested, it
 * makes three passes over the products: stop every service, then unregister every service, then
 * delete every folder, so no service is still running when its files are removed. It can then
 * delete the settings folder. Errors inside a per-product pass are logged and the loop continues.
 * Errors elsewhere jump to the outer catch and produce exit code 1.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using WELTERIX.JA.Edge.Installer.Definitions;
using WELTERIX.JA.Edge.Installer.Definitions.Options;
using WELTERIX.JA.Edge.Install.Definitions.Configuration;
using WELTERIX.JA.Edge.Install.Definitions.Interfaces;
using WELTERIX.JA.Edge.Install.Tools.Extensions;
using WELTERIX.JA.Edge.Installer.Location.Definitions;
using WELTERIX.JA.Edge.Installer.Location.Definitions.Extensions;
using WELTERIX.JA.Edge.Installer.Services.Definitions;
using WELTERIX.JA.Edge.Logging;
using WELTERIX.JA.Edge.ServiceManager.Definitions;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace WELTERIX.JA.Edge.Installer
{
  /// <summary>
  /// Runs the uninstall steps requested by the options. Failures are logged; one that stops the
  /// uninstall makes the method return 1.
  /// </summary>
  public class UnInstallService : IUninstallService
  {
    private readonly ILogger<UnInstallService> _Logger;
    private readonly IServiceManager _ServiceManager;
    private readonly IUnRegisterService _UnRegisterService;
    private readonly IInstallInfoService _InstallInfoService;
    private readonly IInstallLocations _InstallLocations;
    private readonly IUnRegisterEdgeInstanceService _UnRegisterEdgeInstanceService;
    private readonly IOptions<InstallConfig> _Config;
    /// <summary>
    /// This timeout applies only to stopping each service. Folder removals use their own 30-second
    /// tokens below.
    /// </summary>
    private readonly TimeSpan _ServiceOperationTimeout = TimeSpan.FromSeconds(30);

    public UnInstallService(ILogger<UnInstallService> logger, IServiceManager serviceManager, IUnRegisterService unRegisterService, IInstallInfoService installInfoService, IInstallLocations installLocations, IUnRegisterEdgeInstanceService unRegisterEdgeInstanceService, IOptions<InstallConfig> config)
    {
      _Logger = logger;
      _ServiceManager = serviceManager;
      _UnRegisterService = unRegisterService;
      _InstallInfoService = installInfoService;
      _InstallLocations = installLocations;
      _UnRegisterEdgeInstanceService = unRegisterEdgeInstanceService;
      _Config = config;
    }

    /// <summary>
    /// ct reaches the remote unregister call, service stop and service unregistration, but not the
    /// folder removals, which have independent timeouts.
    /// </summary>
    public async Task<int> Uninstall(UninstallOptions options, CancellationToken ct)
    {
      var exitCode = 0;
      try
      {
        _Logger.LogInformation("\r\n\r\n" + Constants.LINE_STARS + "\r\nUninstall starting\r\n" + Constants.LINE_STARS);

        if (options.Unregister)
        {
          // An empty install key only logs a message and skips the remote call. It is not treated
          // as a failure.
          if (!string.IsNullOrEmpty(_Config.Value.ApiClient.SignIn.InstallKey))
          {
            // Exceptions from this call are not caught here, so they skip every later step and
            // yield exit code 1.
            await _UnRegisterEdgeInstanceService.UnRegister(
                                                     _Config.Value.ApiClient.SignIn,
                                                     ct
                                                   );
          }
          else
          {
            _Logger.LogInformation("Missing data to unregister");
          }
        }

        // Any exception here also aborts the rest of the uninstall with exit code 1.
        var installDetails = await _InstallInfoService.GetAllInstalled();

        if (options.Removeservice)
        {
          foreach (var product in installDetails)
          {
            try
            {
              await _ServiceManager.Stop(product.ServiceName, _ServiceOperationTimeout, ct);
            }
            catch (Exception ex)
            {
              _Logger.LogError("Error stopping " + product + " - " + ex.Message, ex);
            }
          }

          foreach (var product in installDetails)
          {
            try
            {
              // Service name, display name and description come from the install locations by
              // product type; only the executable path comes from the install details.
              ServiceParm serviceParm = new ServiceParm(_InstallLocations.ServiceName(product.Product), _InstallLocations.DisplayName(product.Product),
                  _InstallLocations.ServiceDescription(product.Product), product.ServiceExe);

              await _UnRegisterService.UnRegister(serviceParm, ct);
            }
            catch (Exception ex)
            {
              _Logger.LogError("Error unregistering service " + product + " - " + ex.Message, ex);
            }
          }

          foreach (var product in installDetails)
          {
            try
            {
              _Logger.LogInformation("Removing folder " + product.Folder + "...");
              var dirApp = new DirectoryInfo(product.Folder);
              using CancellationTokenSource timeout = new CancellationTokenSource();
              timeout.CancelAfter(TimeSpan.FromSeconds(30));
              await dirApp.Remove(
                  timeout.Token,
                  msg => _Logger.LogInformation(msg))
                  .ConfigureAwait(false);
              _Logger.LogInformation("Removed folder " + product.Folder + " OK");
            }
            catch (Exception ex)
            {
              // A failed removal is logged and the loop moves on to the next product's folder.
              _Logger.LogError("Error removing folder " + product.Folder + " - " + ex.Message);
            }
          }
        }

        // Settings removal does not depend on Removeservice. Failures here have no local catch, so
        // they end in exit code 1.
        if (!options.KeepSettings)
        {
          string settingsFolder = _InstallLocations.STORAGE_APP_FOLDER;

          _Logger.LogInformation("Removing " + settingsFolder + "...");

          var dirSettings = new DirectoryInfo(settingsFolder);
          using CancellationTokenSource timeout = new CancellationTokenSource();
          timeout.CancelAfter(TimeSpan.FromSeconds(30));
          await dirSettings.Remove(
              timeout.Token,
              msg => _Logger.LogInformation(msg))
              .ConfigureAwait(false);
          _Logger.LogInformation("Removed " + settingsFolder + " OK");
        }

        _Logger.LogInformation("Uninstall log file in " + Path.GetTempPath() + "\r\nPlease restart the computer for the changes to take effect.");
      }
      catch (Exception ex)
      {
        _Logger.LogError("Uninstall error - " + ex.Message, ex);
        // On failure the method still reaches the completion banner below before returning 1.
        exitCode = 1;
      }

      _Logger.LogInformation(Constants.LINE_STARS + "\r\nUninstall Completed\r\n" + Constants.LINE_STARS + "\r\n\r\n");
      return exitCode;
    }
  }
}
