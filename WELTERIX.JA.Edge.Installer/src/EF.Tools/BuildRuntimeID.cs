/*
 * Exposes the runtime identifier the process runs as. It also registers one build-info object with
 * dependency injection, whose display text combines the given runtime id with the entry assembly's
 * version.
 */
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Extensions.DependencyInjection;

namespace EF.Tools.BuildRuntimeID
{
    public static class BuildInfoHelper
    {
        /// <summary>
        /// The runtime identifier this build runs as, such as linux-x64 or win-x64.
        /// </summary>
        public static string GetRID() => RuntimeInformation.RuntimeIdentifier;

        public static IServiceCollection UseBuildInfo(this IServiceCollection services, string buildRuntimeID)
        {
            return services.AddSingleton<IBuildInfo>(new BuildInfo(buildRuntimeID));
        }
    }

    public interface IBuildInfo
    {
        string BuildRuntimeID { get; }
        string ToDisplayString();
    }

    public class BuildInfo : IBuildInfo
    {
        public BuildInfo(string buildRuntimeID)
        {
            BuildRuntimeID = buildRuntimeID;
        }

        public string BuildRuntimeID { get; }

        /// <summary>
        /// The version part is empty when there is no entry assembly, because of the
        /// null-conditional.
        /// </summary>
        public string ToDisplayString() =>
            $"Build Runtime ID: {BuildRuntimeID}\r\nBuild Version: {Assembly.GetEntryAssembly()?.GetName().Version}";
    }
}
