/*
 * Registers and removes services on each platform by running service-manager commands through
 * ICmdExecute. On Linux, a systemd unit text is built and written as <name>.service beside the
 * executable, then enabled with systemctl and followed by a daemon-reload. Unregistering on Linux
 * disables the unit and reloads. On Windows, sc.exe creates an auto-start service and then sets
 * its description, and sc.exe delete removes it. Each command runs through ServiceCommand.Run with
 * a 30-second limit, so a non-zero exit throws.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using EF.Tools.CmdExec.Definition;
using WELTERIX.JA.Edge.Installer.Services.Definitions;
using WELTERIX.JA.Edge.ServiceManager;
using WELTERIX.JA.Edge.ServiceManager.Definitions;

namespace WELTERIX.JA.Edge.Installer.Services.Linux
{
    public interface ILinuxServiceBuilder
    {
        /// <summary>The systemd unit file of the service.</summary>
        string Build(ServiceParm serviceParm);
    }

    public class DebianLinuxServiceBuilder : ILinuxServiceBuilder
    {
        /// <summary>
        /// The closing quotes set how much indentation is stripped, and the blank line before them
        /// leaves the text ending in a newline. WorkingDirectory is the executable's own folder.
        /// </summary>
        public string Build(ServiceParm serviceParm) => $"""
            [Unit]
            Description={serviceParm.Description}
            After=network.target

            [Service]
            Type=simple
            ExecStart={serviceParm.ExePath}
            WorkingDirectory={Path.GetDirectoryName(serviceParm.ExePath)}
            Restart=always
            RestartSec=10

            [Install]
            WantedBy=multi-user.target

            """;
    }

    /// <summary>
    /// Writes the unit file beside the executable and enables it with systemctl.
    /// </summary>
    public class RegisterServiceLinux : IRegisterService
    {
        private readonly ILinuxServiceBuilder _ServiceBuilder;
        private readonly ICmdExecute _CmdExecute;

        public RegisterServiceLinux(ILinuxServiceBuilder serviceBuilder, ICmdExecute cmdExecute)
        {
            _ServiceBuilder = serviceBuilder;
            _CmdExecute = cmdExecute;
        }

        public async Task Register(ServiceParm serviceParm, CancellationToken ct)
        {
            // With name WELTERIX.JA.Edge and an executable in /opt/WELTERIX.JA.Edge/Edge, the unit
            // file is /opt/WELTERIX.JA.Edge/Edge/WELTERIX.JA.Edge.service.
            var unitFile = Path.Combine(Path.GetDirectoryName(serviceParm.ExePath), serviceParm.Name + ".service");
            await File.WriteAllTextAsync(unitFile, _ServiceBuilder.Build(serviceParm), ct).ConfigureAwait(false);
            // The file must be written before enable, which is given the full unit path; a failed
            // enable throws, and the reload is then skipped.
            await ServiceCommand.Run(_CmdExecute, "systemctl", $"enable {unitFile}", TimeSpan.FromSeconds(30), ct).ConfigureAwait(false);
            await ServiceCommand.Run(_CmdExecute, "systemctl", "daemon-reload", TimeSpan.FromSeconds(30), ct).ConfigureAwait(false);
        }
    }

    public class UnRegisterServiceLinux : IUnRegisterService
    {
        private readonly ICmdExecute _CmdExecute;

        public UnRegisterServiceLinux(ICmdExecute cmdExecute)
        {
            _CmdExecute = cmdExecute;
        }

        public async Task UnRegister(ServiceParm serviceParm, CancellationToken ct)
        {
            // Disable uses the bare unit name, which matches the file name written at
            // registration; this method leaves the unit file in place.
            await ServiceCommand.Run(_CmdExecute, "systemctl", $"disable {serviceParm.Name}", TimeSpan.FromSeconds(30), ct).ConfigureAwait(false);
            await ServiceCommand.Run(_CmdExecute, "systemctl", "daemon-reload", TimeSpan.FromSeconds(30), ct).ConfigureAwait(false);
        }
    }

    public class SetExecPermissionsDebianLinux : ISetFileExecPermissions
    {
        public Task SetExecPermissions(string filePath, CancellationToken ct)
        {
            // Adds execute permission for user, group and others while keeping the file's existing
            // mode bits.
            File.SetUnixFileMode(filePath, File.GetUnixFileMode(filePath) | UnixFileMode.UserExecute | UnixFileMode.GroupExecute | UnixFileMode.OtherExecute);
            return Task.CompletedTask;
        }
    }
}

namespace WELTERIX.JA.Edge.Installer.Services.Windows
{
    public interface IWindowsServiceBuilder
    {
        /// <summary>The sc.exe arguments that create the service.</summary>
        string Build(ServiceParm serviceParm);
    }

    public class WindowsServiceBuilder : IWindowsServiceBuilder
    {
        /// <summary>
        /// sc.exe needs a space after each key such as binPath=, the values are quoted, and start=
        /// auto starts the service at boot.
        /// </summary>
        public string Build(ServiceParm serviceParm) =>
            $"create \"{serviceParm.Name}\" binPath= \"{serviceParm.ExePath}\" DisplayName= \"{serviceParm.DisplayName}\" start= auto";
    }

    public class RegisterServiceWindows : IRegisterService
    {
        private readonly IWindowsServiceBuilder _ServiceBuilder;
        private readonly ICmdExecute _CmdExecute;

        public RegisterServiceWindows(IWindowsServiceBuilder serviceBuilder, ICmdExecute cmdExecute)
        {
            _ServiceBuilder = serviceBuilder;
            _CmdExecute = cmdExecute;
        }

        public async Task Register(ServiceParm serviceParm, CancellationToken ct)
        {
            // Create runs first because description needs an existing service; if create exits
            // non-zero, it throws and the description is never set.
            await ServiceCommand.Run(_CmdExecute, "sc.exe", _ServiceBuilder.Build(serviceParm), TimeSpan.FromSeconds(30), ct).ConfigureAwait(false);
            await ServiceCommand.Run(_CmdExecute, "sc.exe", $"description \"{serviceParm.Name}\" \"{serviceParm.Description}\"", TimeSpan.FromSeconds(30), ct).ConfigureAwait(false);
        }
    }

    public class UnRegisterServiceWindows : IUnRegisterService
    {
        private readonly ICmdExecute _CmdExecute;

        public UnRegisterServiceWindows(ICmdExecute cmdExecute)
        {
            _CmdExecute = cmdExecute;
        }

        public Task UnRegister(ServiceParm serviceParm, CancellationToken ct) =>
            ServiceCommand.Run(_CmdExecute, "sc.exe", $"delete \"{serviceParm.Name}\"", TimeSpan.FromSeconds(30), ct);
    }

    /// <summary>
    /// Windows runs any executable file; there is no permission bit to set.
    /// </summary>
    public class SetExecPermissionsWindows : ISetFileExecPermissions
    {
        public Task SetExecPermissions(string filePath, CancellationToken ct) => Task.CompletedTask;
    }
}
