/*
 * Writes selected system and build details to the console, picking sections by flags in the passed
 * options.
 */
using WELTERIX.JA.Edge.Installer.Definitions.Options;
using EF.Tools.BuildRuntimeID;
using EF.Tools.SystemInfo;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace WELTERIX.JA.Edge.Installer {
    public class BuildInfoService {

        #region Private Fields
        private readonly IBuildInfo _BuildInfo;
        #endregion

        #region Constructor
        public BuildInfoService(IBuildInfo buildInfo) {
            _BuildInfo = buildInfo;
        }
        #endregion

        #region Implementation: GetBuildInfo
        /// <summary>
        /// Sections print in a fixed order (OS, bitness, .NET Core, build), and each is followed by
        /// a blank line; with no flags set nothing prints, and the result is always an
        /// already-completed task holding 0.
        /// </summary>
        public Task<int> GetBuildInfo(InfoOptions opts, CancellationToken ct) {
            if (opts.OSInfo) {
                Console.WriteLine(new OSVersionInfo().ToDisplayString() + "\r\n");
            }
            if (opts.BitnessInfo) {
                Console.WriteLine(new BitnessInfo().ToDisplayString() + "\r\n");
            }
            if (opts.NetCoreInfo) {
                Console.WriteLine(new NetCoreInfo().ToDisplayString() + "\r\n");
            }
            if (opts.BuildInfo) {
                // Unlike the other sections, this one uses the instance passed to the constructor
                // rather than a new object.
                Console.WriteLine(_BuildInfo.ToDisplayString() + "\r\n");
            }
            return Task.FromResult(0);
        }
        #endregion
    }
}
