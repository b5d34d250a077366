/*
 * Builds three multi-line texts that SystemInfoService joins: the OS description, version and
 * architecture; 64- or 32-bit for both the OS and the process; and the .NET runtime description
 * and version.
 */
using System;
using System.Runtime.InteropServices;

namespace EF.Tools.SystemInfo
{
    public class OSVersionInfo
    {
        public string ToDisplayString() =>
            $"OS: {RuntimeInformation.OSDescription}\r\nOS Version: {Environment.OSVersion.VersionString}\r\nOS Architecture: {RuntimeInformation.OSArchitecture}";
    }

    public class BitnessInfo
    {
        public string ToDisplayString() =>
            $"Operating System: {(Environment.Is64BitOperatingSystem ? 64 : 32)}-bit\r\nProcess: {(Environment.Is64BitProcess ? 64 : 32)}-bit";
    }

    public class NetCoreInfo
    {
        public string ToDisplayString() =>
            $".NET: {RuntimeInformation.FrameworkDescription}\r\n.NET Runtime Version: {Environment.Version}";
    }
}
