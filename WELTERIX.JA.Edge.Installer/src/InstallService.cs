/*
 * Installs a selected set of products as services. For each product it asks the update API for the
 * latest version, downloads the package, checks its SHA1 hash and unpacks it into that product's
 * own folder under an update lock. Install then writes an install file holding the sign-in details
 * and the list of installed products, resets the settings and configuration files to defaults, and
 * registers and starts a service for each product still in the list. DownloadAndInstall reports
 * success per product, so a failed product drops out of registration and sets exit code 1 while
 * the other products carry on.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Microsoft.Extensions.Logging;
using WELTERIX.JA.Edge.Installer.Definitions;
using WELTERIX.JA.Edge.Installer.Definitions.Options;
using WELTERIX.JA.Common.Enums;
using WELTERIX.JA.Edge.Client.Configuration;
using WELTERIX.JA.Edge.ServiceManager.Definitions;
using WELTERIX.JA.Edge.Update.Client.Definitions;
using WELTERIX.JA.Edge.Update.Api.Definition;
using WELTERIX.JA.Edge.Api.DcaConfig.Definition;
using WELTERIX.JA.Edge.Install.Definitions.Interfaces;
using WELTERIX.JA.Edge.Install.Definitions.Configuration;
using WELTERIX.JA.Edge.Install.Tools.Extensions;
using WELTERIX.JA.Edge.Installer.Location.Definitions;
using WELTERIX.JA.Edge.Installer.Location.Definitions.Extensions;
using WELTERIX.JA.Edge.Installer.Services.Definitions;
using WELTERIX.JA.Edge.Update.Service.Definition.Interfaces;

namespace WELTERIX.JA.Edge.Installer
{
    public class InstallService : IInstallService
    {
        private readonly ILogger<InstallService> _Logger;
        private readonly IInstallLocations _InstallLocations;
        /// <summary>
        /// Generated once per InstallService object. It is the fallback instance ID when the
        /// options hold no parseable GUID, and it is the ID sent with every download request.
        /// </summary>
        private readonly Guid _DcaInstanceID = Guid.NewGuid();
        private readonly IUpdateApiClient _GetLatestVersionClient;

        private readonly IFileDownloadService _FileDownloadService;
        private readonly IFileValidationService _FileValidationService;
        private readonly IUpdateLock _UpdateLock;

        private readonly IServiceRegistrationService _ServiceRegistrationService;
        /// <summary>
        /// The wait limit for each service start, so each product gets its own 30 seconds.
        /// </summary>
        private readonly TimeSpan _ServiceOperationTimeout = TimeSpan.FromSeconds(30);
        private readonly IServiceManager _ServiceManager;

        // System Information Service
        private readonly ISystemInfoService _SystemInfoService;
        
        private readonly EF.Tools.BuildRuntimeID.IBuildInfo _BuildInfo;
        /// <summary>
        /// Not injected: Install builds a new provider from the option flags on every call and
        /// overwrites this field.
        /// </summary>
        private IProductListProvider _ProductListProvider;
        public InstallService(ILogger<InstallService> logger,
                              IInstallLocations installLocations,
                              IUpdateApiClient getLatestVersionClient,
                              IFileDownloadService fileDownloadService,
                              IFileValidationService fileValidationService,
                              IUpdateLock updateLock, 
                              IServiceRegistrationService serviceRegistrationService,
                              IServiceManager serviceManager,
                              ISystemInfoService systemInfoService,
                              EF.Tools.BuildRuntimeID.IBuildInfo buildInfo)
        {
            _Logger = logger;
            _InstallLocations = installLocations;
            this._GetLatestVersionClient = getLatestVersionClient;
            this._FileDownloadService = fileDownloadService;
            this._FileValidationService = fileValidationService;
            this._UpdateLock = updateLock;
            this._ServiceRegistrationService = serviceRegistrationService;
            this._ServiceManager = serviceManager;
            this._SystemInfoService = systemInfoService;
            _BuildInfo = buildInfo;
        }

        public async Task<int> Install(InstallOptions installOptions, CancellationToken ct)
        {
            // Set to 1 when a product fails to download or unpack, or when the whole run throws.
            // Registration and start failures leave it unchanged.
            var exitCode = 0;
            try
            {
                // A null or empty Path falls back to the default install root.
                string installPath = string.IsNullOrEmpty(installOptions.Path) ? _InstallLocations.INSTALL_ROOT_FOLDER : installOptions.Path;

                _Logger.LogInformation($"{Logging.Constants.LINE_STARS}\r\nInstallation starting\r\n{Logging.Constants.LINE_STARS}");

                _Logger.LogInformation($"{_SystemInfoService}");
                _Logger.LogInformation($"OEM: {_InstallLocations.OemID.ToString()}");

                _Logger.LogInformation($"Writing log to {_InstallLocations.TMP_INSTALL_LOG_FOLDER}");
                
                // Get our ID
                if (!Guid.TryParse(installOptions.InstanceID, out Guid dcaInstanceID))
                {
                    // Guid.TryParse fails on null, empty or malformed text, so any of these gives
                    // the generated ID. An existing install file may still replace it further
                    // down.
                    dcaInstanceID = this._DcaInstanceID;
                    _Logger.LogInformation($"InstanceID not specified using generated {dcaInstanceID}");
                }

                // Each option is a "don't install" flag, so it is negated to say which products to
                // include.
                _ProductListProvider = new ProductListProvider2( !installOptions.DontInstallEdge, 
                                                                !installOptions.DontInstallEdgeWriter, 
                                                                !installOptions.DontInstallEdgeUi, 
                                                                !installOptions.DontInstallUpdater);

                List<ProductType_Values> productList = _ProductListProvider.Products;

                _Logger.LogInformation($"Installer for {string.Join(',', productList)}");
                if (productList.Any() == false)
                {
                    _Logger.LogWarning($"Nothing selected to install");
                    // This returns before any folder or file is created. Because the return is
                    // inside the try, the closing "Installation Completed" log is not written on
                    // this path.
                    return 0;
                }

                _Logger.LogInformation($"Installing in base path - {installPath}");
                _Logger.LogInformation($"Creating install folders...");

                // Folders are initialised before the download loop, which uses folders to pick
                // each product's unpack target.
                _InstallLocations.InitInstallFolders(installPath);
                var folders = new InstallFolders(_InstallLocations, installPath);

                _Logger.LogInformation($"Created install folders  OK");


                List<InstallDetail> installDetails = new List<InstallDetail>();
                // With DownloadSkip set, nothing is downloaded and installDetails stays empty.
                // productList keeps every product, so all of them are still registered and started
                // below.
                if (!installOptions.DownloadSkip)
                {
                    var version = new Version(0,0,0,0);
                    Dictionary<ProductType_Values, GetLatestVersionDetailsResponse> productInstallInfo = new Dictionary<ProductType_Values, GetLatestVersionDetailsResponse>();

                    // get product infofirst
                    foreach (var productValue in productList)
                    {
                        _Logger.LogInformation($"Getting latest version for {productValue}");
                        var versionDetails = await _GetLatestVersionClient.GetLatestVersionV1_1(Guid.Empty, _BuildInfo.BuildRuntimeID, productValue, 
                            version.Major, version.Minor, version.Build, version.Revision, _InstallLocations.OemID, ct).ConfigureAwait(false);
                        // Dictionary.Add throws on a repeated key, so a product listed twice would
                        // end in the outer catch with exit code 1. A null response is stored as it
                        // is, and DownloadAndInstall then returns false for that product.
                        productInstallInfo.Add(productValue, versionDetails);
                        _Logger.LogInformation($"{productValue} {versionDetails?.LatestVersion}");
                    }

                    // Then Download and install
                    foreach ( var productInfo in productInstallInfo)
                    {
                        // A product that did not install is neither recorded nor registered.
                        if (!await DownloadAndInstall(productInfo.Key, productInfo.Value, folders.GetInstallPathFor(productInfo.Key), ct).ConfigureAwait(false))
                        {
                            // Removing from productList works here because the loop enumerates
                            // productInstallInfo, a separate collection. The removal keeps the
                            // failed product out of the registration and start loops below.
                            productList.Remove(productInfo.Key);
                            exitCode = 1;
                            continue;
                        }

                        installDetails.Add(new InstallDetail()
                        {
                            Product = productInfo.Key,
                            Folder = folders.GetInstallPathFor(productInfo.Key),
                            ServiceName = _InstallLocations.ServiceName(productInfo.Key),
                            BuildRID = _BuildInfo.BuildRuntimeID
                        });
                    }
                }
                // Write our own install file
                var install = new InstallConfigWrapper()
                {
                    InstallConfig =
                    {
                        ApiClient =
                        {
                            SignIn =
                            {
                                DcaInstanceID = dcaInstanceID,
                                InstallKey = installOptions.Key
                            }
                        },
                        Installs = installDetails
                    }
                };

                // Keep the sign-in details of an existing install file so a reinstall does not blank them out
                if (File.Exists(_InstallLocations.STORAGE_INSTALL_FILE))
                {
                    try
                    {
                        var existingInstallData = JsonConvert.DeserializeObject<InstallConfigWrapper>(File.ReadAllText(_InstallLocations.STORAGE_INSTALL_FILE));
                        // The whole SignIn object is taken from the old file, so on a reinstall
                        // both the instance ID and the install key from the options are dropped.
                        // Only Installs reflects this run.
                        install.InstallConfig.ApiClient.SignIn = existingInstallData.InstallConfig.ApiClient.SignIn;
                        _Logger.LogInformation($"Using existing install.json. InstanceID: {existingInstallData.InstallConfig.ApiClient.SignIn.DcaInstanceID}");
                    }
                    catch (Exception exc)
                    {
                        // Malformed JSON, or a null result that fails on member access, lands
                        // here. The error is logged and the fresh sign-in details are kept.
                        _Logger.LogError(exc, "Error reading previous install file");
                    }
                }

                _Logger.LogInformation($"Creating install.json...");
                // This overwrites any earlier file. The nested initializer above uses no new, so
                // InstallConfig, ApiClient and SignIn must already be created by the wrapper;
                // otherwise building it throws a NullReferenceException into the outer catch.
                File.WriteAllText(_InstallLocations.STORAGE_INSTALL_FILE, JsonConvert.SerializeObject(install));
                _Logger.LogInformation($"Created install.json OK");

                // Write out the default settings
                var updaterSettings = new UpdaterSettingsWrapper();
                // Each settings file is overwritten with default values on every run, including a
                // reinstall, whichever products were selected.
                File.WriteAllText(_InstallLocations.STORAGE_SETTINGS_UPDATER_FILE, JsonConvert.SerializeObject(updaterSettings));

                var edgeSettings = new EdgeSettingsWrapper();
                File.WriteAllText(_InstallLocations.STORAGE_SETTINGS_EDGE_FILE, JsonConvert.SerializeObject(edgeSettings));

                var edgeUiSettings = new EdgeUiSettingsWrapper();
                File.WriteAllText(_InstallLocations.STORAGE_SETTINGS_EDGE_UI_FILE, JsonConvert.SerializeObject(edgeUiSettings));

                var edgeWriterSettings = new EdgeWriterSettingsWrapper();
                File.WriteAllText(_InstallLocations.STORAGE_SETTINGS_EDGE_WRITER_FILE, JsonConvert.SerializeObject(edgeWriterSettings));


                // Write out the default config
                DcaConfiguration dcaConfig = new DcaConfiguration();
                // The configuration file is likewise reset to defaults on every run.
                File.WriteAllText(_InstallLocations.STORAGE_CONFIG_FILE, JsonConvert.SerializeObject(dcaConfig));


                // Register service details
                foreach (var productValue in productList)
                {
                    try
                    {
                        var serviceParm = new ServiceParm(
                                                _InstallLocations.ServiceName(productValue),
                                                _InstallLocations.DisplayName(productValue),
                                                _InstallLocations.ServiceDescription(productValue),
                                                folders.GetServiceExePathFor(productValue));
                        // A failed registration is logged and the loop moves on to the next
                        // product.
                        await _ServiceRegistrationService.RegisterService(serviceParm, ct);
                    }
                    catch (Exception exc)
                    {
                        _Logger.LogError(
                            $"Error registering {productValue} - {exc.Message}");
                    }
                }

                foreach (var productValue in productList)
                {
                    try
                    {
                        // A start is attempted even for a product whose registration failed. Each
                        // call waits up to _ServiceOperationTimeout, and a failure is only logged.
                        await _ServiceManager.Start(_InstallLocations.ServiceName(productValue), _ServiceOperationTimeout, ct);
                    }
                    catch (Exception exc)
                    {
                        _Logger.LogError(
                            $"Error starting {productValue.ToString()} - {exc.Message}");
                    }
                }

            }
            catch (Exception exc)
            {
                _Logger.LogError(
                    exc,
                    $"Error installing - {exc.Message}");
                // Any error not handled inside the steps above skips all the remaining steps and
                // gives exit code 1. The completion log below is still written.
                exitCode = 1;
            }

            _Logger.LogInformation(
                $"{Logging.Constants.LINE_STARS}\r\nInstallation Completed\r\n{Logging.Constants.LINE_STARS}\r\n\r\n");

            return exitCode;
        }

        /// <summary>
        /// True once the product is unpacked; a missing version, a failed hash check or any error
        /// is logged and gives false.
        /// </summary>
        private async Task<bool> DownloadAndInstall(ProductType_Values product_Value, GetLatestVersionDetailsResponse versionDetails, string installFolder, CancellationToken ct)
        {
            // This stays empty until the download returns, and the finally block uses it to decide
            // whether there is a file to remove. So the download is removed after a hash failure
            // or an unpack error as well, but nothing is removed when the download itself throws.
            var filePath = string.Empty;
            try
            {
                if (versionDetails != null)
                {
                    _Logger.LogInformation($"Installing {product_Value.ToString()} {versionDetails.LatestVersion}");
                    filePath =
                        await _FileDownloadService.DownloadFile(_DcaInstanceID, versionDetails.LatestVersionID, ct);

                    // The lock is taken only after the hash matches, so a download that fails the
                    // check never touches the existing install.
                    if (await _FileValidationService.VerifySha1Hash(filePath, versionDetails.SHA1Hash, ct))
                    {
                        try
                        {
                            await _UpdateLock.Lock();

                            // remove directory
                            if (Directory.GetFiles(installFolder).Length > 0)
                            {

                                // Only top-level files are counted, so a folder holding nothing
                                // but subfolders is not cleaned. GetFiles throws when the folder
                                // is missing, and the outer catch turns that into false.
                                var directoryInfo = new DirectoryInfo(installFolder);
                                _Logger.LogInformation($"Removing old version");
                                // The clean gets its own 30-second token rather than ct, so the
                                // caller's cancellation does not stop it part way.
                                using var cts = new CancellationTokenSource();
                                cts.CancelAfter(TimeSpan.FromSeconds(30));
                                await directoryInfo.Clean(cts.Token, (msg) => { _Logger.LogInformation(msg); },
                                        true)
                                    .ConfigureAwait(false);
                                _Logger.LogInformation($"Removed OK");
                            }

                            _Logger.LogInformation($"Unpacking new version from {filePath} to {installFolder}");
                            // The two-argument ExtractToDirectory throws if a file it would write
                            // already exists, which is why the old version is removed first.
                            System.IO.Compression.ZipFile.ExtractToDirectory(filePath, installFolder);
                            _Logger.LogInformation($"Unpacked OK");
                            // Returning here first runs the lock release, then the outer finally
                            // that deletes the downloaded file.
                            return true;
                        }
                        finally
                        {
                            await _UpdateLock.ReleaseLock();
                        }
                    }
                    else
                    {
                        _Logger.LogError($"SHA1 hash check failed for {product_Value.ToString()}");
                    }
                }
                else
                {
                    _Logger.LogInformation($"Error obtaining version information for {product_Value.ToString()}");
                }
            }
            catch (Exception exc)
            {
                _Logger.LogError(exc, $"Error installing {product_Value.ToString()}");
            }
            finally
            {
                if (!string.IsNullOrEmpty(filePath))
                {
                    _FileDownloadService.RemoveDownload(filePath, ct);
                }
            }
            return false;
        }
    }
}
