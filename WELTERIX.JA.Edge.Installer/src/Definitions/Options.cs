/*
 * Defines the three command-line verbs that the CommandLine library parses: install, uninstall and
 * info. Each class holds one verb's options as settable properties, which the parser fills from
 * named flags such as --path or --noedge. String options stay null when their flag is not given.
 * Every bool option is false unless its flag is present, so the no... flags turn products off
 * rather than on.
 */
using CommandLine;

namespace WELTERIX.JA.Edge.Installer.Definitions.Options
{
    [Verb("install", HelpText = "Install the products, register and start their services.")]
    public class InstallOptions
    {
        /// <summary>
        /// Null when --path is not given, because this class applies no default.
        /// </summary>
        [Option("path", HelpText = "Base folder to install into (default: the platform's install folder).")]
        public string Path { get; set; }

        /// <summary>
        /// It is a string, so the parser does no Guid check on it, and it is null when the flag is
        /// absent.
        /// </summary>
        [Option("instanceid", HelpText = "Instance ID to register with (default: a new one).")]
        public string InstanceID { get; set; }

        [Option("key", HelpText = "Install key for the API sign-in.")]
        public string Key { get; set; }

        [Option("noedge", HelpText = "Do not install Edge.")]
        public bool DontInstallEdge { get; set; }

        [Option("noedgewriter", HelpText = "Do not install Edge Writer.")]
        public bool DontInstallEdgeWriter { get; set; }

        [Option("noedgeui", HelpText = "Do not install Edge UI.")]
        public bool DontInstallEdgeUi { get; set; }

        [Option("noupdater", HelpText = "Do not install the Updater.")]
        public bool DontInstallUpdater { get; set; }

        [Option("downloadskip", HelpText = "Write settings and services without downloading the products.")]
        public bool DownloadSkip { get; set; }
    }

    [Verb("uninstall", HelpText = "Stop and remove the installed products.")]
    public class UninstallOptions
    {
        [Option("unregister", HelpText = "Unregister this instance at the API.")]
        public bool Unregister { get; set; }

        [Option("removeservice", HelpText = "Stop and unregister the services and remove their folders.")]
        public bool Removeservice { get; set; }

        [Option("keepsettings", HelpText = "Keep the settings folder.")]
        public bool KeepSettings { get; set; }
    }

    [Verb("info", HelpText = "Show information about this machine and build.")]
    public class InfoOptions
    {
        [Option("os", HelpText = "Operating system.")]
        public bool OSInfo { get; set; }

        [Option("bitness", HelpText = "Operating system and process bitness.")]
        public bool BitnessInfo { get; set; }

        [Option("netcore", HelpText = ".NET runtime.")]
        public bool NetCoreInfo { get; set; }

        [Option("build", HelpText = "Build runtime ID and version.")]
        public bool BuildInfo { get; set; }
    }
}
