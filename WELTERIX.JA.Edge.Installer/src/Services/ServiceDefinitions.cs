/*
 * Holds the service contracts and the shared runner behind them. ServiceParm carries a service's
 * name, display name, description and executable path. ServiceRegistrationService sets execute
 * permission on that path before registering. ServiceCommand runs one command with a timeout
 * linked to the caller's token and turns a non-zero exit into an exception. The Linux and Windows
 * service managers start and stop services through systemctl and net.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using WELTERIX.JA.Edge.Installer.Services.Definitions;
using WELTERIX.JA.Edge.ServiceManager.Definitions;

namespace WELTERIX.JA.Edge.ServiceManager.Definitions
{
    /// <summary>
    /// What the platform's service manager needs to know of one service.
    /// </summary>
    public class ServiceParm
    {
        /// <summary>
        /// Values are stored as given, with no checks; Linux registration builds the unit file name
        /// from Name and later disables by Name, so both calls must get the same Name.
        /// </summary>
        public ServiceParm(string name, string displayName, string description, string exePath)
        {
            Name = name;
            DisplayName = displayName;
            Description = description;
            ExePath = exePath;
        }

        public string Name { get; }
        public string DisplayName { get; }
        public string Description { get; }
        public string ExePath { get; }
    }

    public interface IServiceManager
    {
        /// <summary>
        /// timeout bounds the whole command; once it passes, the process is killed and the call
        /// throws OperationCanceledException.
        /// </summary>
        Task Start(string serviceName, TimeSpan timeout, CancellationToken ct);
        Task Stop(string serviceName, TimeSpan timeout, CancellationToken ct);
    }

    public interface IRegisterService
    {
        Task Register(ServiceParm serviceParm, CancellationToken ct);
    }

    public interface IUnRegisterService
    {
        Task UnRegister(ServiceParm serviceParm, CancellationToken ct);
    }
}

namespace WELTERIX.JA.Edge.Installer.Services.Definitions
{
    public interface IServiceRegistrationService
    {
        Task RegisterService(ServiceParm serviceParm, CancellationToken ct);
    }

    /// <summary>
    /// Registered beside IServiceRegistrationService; uninstall goes to IUnRegisterService itself.
    /// </summary>
    public interface IServiceUnRegistrationService
    {
    }

    public interface ISetFileExecPermissions
    {
        Task SetExecPermissions(string filePath, CancellationToken ct);
    }
}

namespace WELTERIX.JA.Edge.Installer.Services
{
    /// <summary>
    /// Makes the service executable runnable, then registers it with the platform.
    /// </summary>
    public class ServiceRegistrationService : IServiceRegistrationService
    {
        private readonly IRegisterService _RegisterService;
        private readonly ISetFileExecPermissions _SetFileExecPermissions;

        public ServiceRegistrationService(IRegisterService registerService, ISetFileExecPermissions setFileExecPermissions)
        {
            _RegisterService = registerService;
            _SetFileExecPermissions = setFileExecPermissions;
        }

        /// <summary>
        /// The execute bit is set before registering, so the file the service manager will launch
        /// can already run.
        /// </summary>
        public async Task RegisterService(ServiceParm serviceParm, CancellationToken ct)
        {
            await _SetFileExecPermissions.SetExecPermissions(serviceParm.ExePath, ct).ConfigureAwait(false);
            await _RegisterService.Register(serviceParm, ct).ConfigureAwait(false);
        }
    }

    public class ServiceUnRegistrationService : IServiceUnRegistrationService
    {
    }
}

namespace WELTERIX.JA.Edge.ServiceManager
{
    using EF.Tools.CmdExec.Definition;

    /// <summary>
    /// Runs one service-manager command within the timeout; a non-zero exit throws with what it
    /// printed.
    /// </summary>
    internal static class ServiceCommand
    {
        public static async Task Run(ICmdExecute cmdExecute, string command, string arguments, TimeSpan timeout, CancellationToken ct)
        {
            // Linking keeps the caller's token in force while CancelAfter adds the limit, and
            // disposing the source at the end stops its timer.
            using var cts = CancellationTokenSource.CreateLinkedTokenSource(ct);
            cts.CancelAfter(timeout);
            // With a 30 s timeout, a command still running after 30 s is killed, and the exception
            // propagates in place of an exit code.
            var (exitCode, output) = await cmdExecute.Execute(command, arguments, cts.Token).ConfigureAwait(false);
            // Only exit code 0 counts as success; the trimmed output goes into the message, for
            // example net start "X" exited with 2 followed by what it printed.
            if (exitCode != 0)
                throw new InvalidOperationException($"{command} {arguments} exited with {exitCode}: {output.Trim()}");
        }
    }

    /// <summary>
    /// Both managers pass the caller's timeout straight to ServiceCommand, whereas registration
    /// fixes it at 30 seconds.
    /// </summary>
    public class LinuxServiceManager : IServiceManager
    {
        private readonly ICmdExecute _CmdExecute;

        public LinuxServiceManager(ICmdExecute cmdExecute)
        {
            _CmdExecute = cmdExecute;
        }

        public Task Start(string serviceName, TimeSpan timeout, CancellationToken ct) =>
            ServiceCommand.Run(_CmdExecute, "systemctl", $"start {serviceName}", timeout, ct);

        public Task Stop(string serviceName, TimeSpan timeout, CancellationToken ct) =>
            ServiceCommand.Run(_CmdExecute, "systemctl", $"stop {serviceName}", timeout, ct);
    }

    public class WindowsServiceManager : IServiceManager
    {
        private readonly ICmdExecute _CmdExecute;

        public WindowsServiceManager(ICmdExecute cmdExecute)
        {
            _CmdExecute = cmdExecute;
        }

        public Task Start(string serviceName, TimeSpan timeout, CancellationToken ct) =>
            ServiceCommand.Run(_CmdExecute, "net", $"start \"{serviceName}\"", timeout, ct);

        public Task Stop(string serviceName, TimeSpan timeout, CancellationToken ct) =>
            ServiceCommand.Run(_CmdExecute, "net", $"stop \"{serviceName}\"", timeout, ct);
    }
}
