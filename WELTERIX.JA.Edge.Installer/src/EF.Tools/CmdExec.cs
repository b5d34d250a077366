/*
 * Runs external commands as child processes and returns the exit code with the captured text. The
 * Linux variant starts the command directly, and the Windows variant hands the command line to
 * cmd.exe /c. Both go through CmdExecuteProcess.Run, which redirects both streams, waits for the
 * exit, and kills the process tree when the token is cancelled.
 */
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace EF.Tools.CmdExec.Definition
{
    public interface ICmdExecute
    {
        /// <summary>
        /// Runs a command to its end and gives its exit code and what it printed.
        /// </summary>
        Task<(int ExitCode, string Output)> Execute(string command, string arguments, CancellationToken ct);
    }
}

namespace EF.Tools.CmdExec.DebianLinux
{
    using EF.Tools.CmdExec.Definition;

    public class CmdExecuteDebianLinux : ICmdExecute
    {
        public Task<(int ExitCode, string Output)> Execute(string command, string arguments, CancellationToken ct) =>
            CmdExecuteProcess.Run(new ProcessStartInfo(command, arguments), ct);
    }
}

namespace EF.Tools.CmdExec.Windows
{
    using EF.Tools.CmdExec.Definition;

    public class CmdExecuteWindows : ICmdExecute
    {
        public Task<(int ExitCode, string Output)> Execute(string command, string arguments, CancellationToken ct) =>
            CmdExecuteProcess.Run(new ProcessStartInfo("cmd.exe", $"/c {command} {arguments}"), ct);
    }
}

namespace EF.Tools.CmdExec
{
    internal static class CmdExecuteProcess
    {
        public static async Task<(int ExitCode, string Output)> Run(ProcessStartInfo startInfo, CancellationToken ct)
        {
            startInfo.RedirectStandardOutput = true;
            startInfo.RedirectStandardError = true;
            startInfo.UseShellExecute = false;
            using var process = Process.Start(startInfo);
            // Both streams are read while the process runs, so a full pipe buffer cannot block the
            // process before it exits.
            var output = process.StandardOutput.ReadToEndAsync(ct);
            var error = process.StandardError.ReadToEndAsync(ct);
            try
            {
                await process.WaitForExitAsync(ct).ConfigureAwait(false);
            }
            catch (System.OperationCanceledException)
            {
                process.Kill(true);
                throw;
            }
            // Stdout comes first and stderr is appended with no separator, so the two outputs are
            // not interleaved by time.
            return (process.ExitCode, (await output.ConfigureAwait(false)) + (await error.ConfigureAwait(false)));
        }
    }
}
