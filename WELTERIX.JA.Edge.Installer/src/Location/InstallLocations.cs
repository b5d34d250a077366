/*
 * Works out where the installer puts things. InstallLocationsHelper picks three roots from the
 * runtime id, and InstallLocations appends the WELTERIX.JA.Edge sub-folder to each and derives the
 * JSON file paths inside the storage folder. InstallFolders maps each product to a folder and a
 * service executable below a chosen install path. The extensions register the locations as a
 * singleton, create the folders, and build service names from product names.
 */
using System;
using System.IO;
using Microsoft.Extensions.DependencyInjection;
using EF.Tools.BuildRuntimeID;
using WELTERIX.JA.Common.Enums;
using WELTERIX.JA.Edge.Installer.Location.Definitions.Extensions;

namespace WELTERIX.JA.Edge.Installer.Location.Definitions
{
    public interface IInstallLocations
    {
        string TMP_INSTALL_LOG_FOLDER { get; }
        string INSTALL_ROOT_FOLDER { get; }
        string STORAGE_APP_FOLDER { get; }
        string STORAGE_INSTALL_FILE { get; }
        string STORAGE_SETTINGS_UPDATER_FILE { get; }
        string STORAGE_SETTINGS_EDGE_FILE { get; }
        string STORAGE_SETTINGS_EDGE_UI_FILE { get; }
        string STORAGE_SETTINGS_EDGE_WRITER_FILE { get; }
        string STORAGE_CONFIG_FILE { get; }
        string CommonApplicationDataSubDir { get; }
        Guid OemID { get; }
    }

    /// <summary>
    /// Where the products, their settings and the install log go, below three roots: the install
    /// root, the storage root and the temp folder.
    /// </summary>
    public class InstallLocations : IInstallLocations
    {
        public InstallLocations(string installRoot, string storageRoot, string tempRoot)
        {
            // CommonApplicationDataSubDir is computed on access rather than stored, so reading it
            // here works; on Linux this gives /opt/WELTERIX.JA.Edge.
            INSTALL_ROOT_FOLDER = Path.Combine(installRoot, CommonApplicationDataSubDir);
            STORAGE_APP_FOLDER = Path.Combine(storageRoot, CommonApplicationDataSubDir);
            TMP_INSTALL_LOG_FOLDER = Path.Combine(tempRoot, CommonApplicationDataSubDir);
        }

        public string CommonApplicationDataSubDir => "WELTERIX.JA.Edge";
        public Guid OemID => Guid.Empty;
        public string TMP_INSTALL_LOG_FOLDER { get; }
        public string INSTALL_ROOT_FOLDER { get; }
        public string STORAGE_APP_FOLDER { get; }
        /// <summary>
        /// These paths are recomputed from STORAGE_APP_FOLDER on every access; on Linux
        /// install.json resolves to /var/lib/WELTERIX.JA.Edge/install.json.
        /// </summary>
        public string STORAGE_INSTALL_FILE => Path.Combine(STORAGE_APP_FOLDER, "install.json");
        public string STORAGE_SETTINGS_UPDATER_FILE => Path.Combine(STORAGE_APP_FOLDER, "settings.updater.json");
        public string STORAGE_SETTINGS_EDGE_FILE => Path.Combine(STORAGE_APP_FOLDER, "settings.edge.json");
        public string STORAGE_SETTINGS_EDGE_UI_FILE => Path.Combine(STORAGE_APP_FOLDER, "settings.edgeui.json");
        public string STORAGE_SETTINGS_EDGE_WRITER_FILE => Path.Combine(STORAGE_APP_FOLDER, "settings.edgewriter.json");
        public string STORAGE_CONFIG_FILE => Path.Combine(STORAGE_APP_FOLDER, "config.json");
    }

    /// <summary>
    /// The prefix check ignores case, so WIN-X64 also counts as Windows, and any other id, such as
    /// osx-x64, gets the Linux roots.
    /// </summary>
    public static class InstallLocationsHelper
    {
        /// <summary>
        /// Windows runtime ids install under Program Files and keep settings under ProgramData;
        /// the others under /opt and /var/lib.
        /// </summary>
        public static IInstallLocations GetInstallLocations(string rid) => rid.StartsWith("win", StringComparison.OrdinalIgnoreCase)
            ? new InstallLocations(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), Path.GetTempPath())
            : new InstallLocations("/opt", "/var/lib", Path.GetTempPath());
    }

    /// <summary>
    /// Each product's folder and service executable below one install path.
    /// </summary>
    public class InstallFolders
    {
        private readonly IInstallLocations _InstallLocations;
        private readonly string _InstallPath;

        public InstallFolders(IInstallLocations installLocations, string installPath)
        {
            _InstallLocations = installLocations;
            _InstallPath = installPath;
        }

        /// <summary>
        /// The folder is the enum name below the given path, so Edge with path
        /// /opt/WELTERIX.JA.Edge gives /opt/WELTERIX.JA.Edge/Edge.
        /// </summary>
        public string GetInstallPathFor(ProductType_Values product) => Path.Combine(_InstallPath, product.ToString());

        /// <summary>
        /// The suffix follows the OS this process runs on. EdgeUi on Linux gives
        /// /opt/WELTERIX.JA.Edge/EdgeUi/WELTERIX.JA.EdgeUi, and on Windows the same name ends in
        /// .exe.
        /// </summary>
        public string GetServiceExePathFor(ProductType_Values product) =>
            Path.Combine(GetInstallPathFor(product), _InstallLocations.ServiceName(product) + (OperatingSystem.IsWindows() ? ".exe" : string.Empty));
    }
}

namespace WELTERIX.JA.Edge.Installer.Location.Definitions.Extensions
{
    using WELTERIX.JA.Edge.Installer.Location.Definitions;

    public static class InstallLocationsExtensions
    {
        /// <summary>
        /// The runtime id is read once at registration, so every resolution shares the same
        /// locations.
        /// </summary>
        public static IServiceCollection UseInstallLocations(this IServiceCollection services) =>
            services.AddSingleton(InstallLocationsHelper.GetInstallLocations(BuildInfoHelper.GetRID()));

        /// <summary>
        /// Creates the install path with a folder for each product, and the settings folder.
        /// </summary>
        public static void InitInstallFolders(this IInstallLocations locations, string installPath)
        {
            // A folder is made for every enum value, since this method takes no product selection;
            // CreateDirectory also makes missing parents and leaves existing folders alone.
            var folders = new InstallFolders(locations, installPath);
            foreach (var product in Enum.GetValues<ProductType_Values>())
                Directory.CreateDirectory(folders.GetInstallPathFor(product));
            Directory.CreateDirectory(locations.STORAGE_APP_FOLDER);
        }

        /// <summary>
        /// Only the product name shapes the result, so Edge gives WELTERIX.JA.Edge, which is also
        /// the executable's base name.
        /// </summary>
        public static string ServiceName(this IInstallLocations locations, ProductType_Values product) => $"WELTERIX.JA.{product}";

        /// <summary>
        /// These differ from ServiceName by using spaces, so EdgeWriter gives WELTERIX JA
        /// EdgeWriter.
        /// </summary>
        public static string DisplayName(this IInstallLocations locations, ProductType_Values product) => $"WELTERIX JA {product}";

        public static string ServiceDescription(this IInstallLocations locations, ProductType_Values product) => $"WELTERIX JA {product} service";
    }
}
