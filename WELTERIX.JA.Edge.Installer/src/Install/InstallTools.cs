using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using EF.Tools.SystemInfo;
using Newtonsoft.Json;
using WELTERIX.JA.Edge.Install.Definitions.Configuration;
using WELTERIX.JA.Edge.Install.Definitions.Interfaces;
using WELTERIX.JA.Edge.Installer.Definitions;
using WELTERIX.JA.Edge.Installer.Location.Definitions;

namespace WELTERIX.JA.Edge.Install.Definitions.Interfaces
{
    public interface IInstallInfoService
    {
        /// <summary>
        /// The installs recorded in install.json; none when there is no such file.
        /// </summary>
        Task<List<InstallDetail>> GetAllInstalled();
    }
}

namespace WELTERIX.JA.Edge.Install.Tools
{
    public class InstallInfoService : IInstallInfoService
    {
        private readonly IInstallLocations _InstallLocations;

        public InstallInfoService(IInstallLocations installLocations)
        {
            _InstallLocations = installLocations;
        }

        public async Task<List<InstallDetail>> GetAllInstalled()
        {
            if (!File.Exists(_InstallLocations.STORAGE_INSTALL_FILE))
                return new List<InstallDetail>();
            var install = JsonConvert.DeserializeObject<InstallConfigWrapper>(await File.ReadAllTextAsync(_InstallLocations.STORAGE_INSTALL_FILE).ConfigureAwait(false));
            return install?.InstallConfig?.Installs ?? new List<InstallDetail>();
        }
    }

    public class SystemInfoService : ISystemInfoService
    {
        public override string ToString() =>
            $"{new OSVersionInfo().ToDisplayString()}\r\n{new BitnessInfo().ToDisplayString()}\r\n{new NetCoreInfo().ToDisplayString()}";
    }
}

namespace WELTERIX.JA.Edge.Install.Tools.Extensions
{
    public static class DirectoryInfoExtensions
    {
        /// <summary>
        /// Deletes the files of the folder and, with subFolders, its sub-folders too; the folder
        /// itself stays.
        /// </summary>
        public static Task Clean(this DirectoryInfo directory, CancellationToken ct, Action<string> log, bool subFolders)
        {
            foreach (var file in directory.GetFiles())
            {
                ct.ThrowIfCancellationRequested();
                log($"Deleting {file.FullName}");
                file.Delete();
            }
            if (subFolders)
            {
                foreach (var folder in directory.GetDirectories())
                {
                    ct.ThrowIfCancellationRequested();
                    log($"Deleting {folder.FullName}");
                    folder.Delete(true);
                }
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Deletes the folder with all it holds; a missing folder is only logged.
        /// </summary>
        public static async Task Remove(this DirectoryInfo directory, CancellationToken ct, Action<string> log)
        {
            if (!directory.Exists)
            {
                log($"{directory.FullName} does not exist");
                return;
            }
            await directory.Clean(ct, log, true).ConfigureAwait(false);
            directory.Delete();
        }
    }
}

namespace WELTERIX.JA.Edge.Install.Version.Definitions
{
    /// <summary>
    /// Registered for the installer's services; none of them asks it anything yet.
    /// </summary>
    public interface IVersionService
    {
    }
}

namespace WELTERIX.JA.Edge.Install.Version
{
    using WELTERIX.JA.Edge.Install.Version.Definitions;

    public class VersionService : IVersionService
    {
    }
}

namespace WELTERIX.JA.Edge.Refit
{
    /// <summary>
    /// Registered for the API clients; none of them reports a failed sign-in to it yet.
    /// </summary>
    public interface IAuthenticationFailedService
    {
    }

    public class AuthenticationFailedService : IAuthenticationFailedService
    {
    }
}
