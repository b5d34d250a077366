/*
 * Fetches and checks product packages from the update API. IUpdateApiClient asks for the latest
 * version of a product, sending the current version as four numbers, and streams a package by
 * version id. FileDownloadService copies that stream into a new temp file. FileValidationService
 * compares the file's SHA1 with the expected hex text. UpdateLock lets one holder through at a
 * time. The response's LatestVersionID and SHA1Hash are the values that the download and the check
 * take.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Refit;
using WELTERIX.JA.Common.Enums;
using WELTERIX.JA.Edge.Install.Definitions.Configuration;
using WELTERIX.JA.Edge.Update.Api.Definition;
using WELTERIX.JA.Edge.Update.Client.Definitions;
using WELTERIX.JA.Edge.Update.Service.Definition.Interfaces;

namespace WELTERIX.JA.Edge.Update.Api.Definition
{
    public class GetLatestVersionDetailsResponse
    {
        public System.Version LatestVersion { get; set; }
        public Guid LatestVersionID { get; set; }
        public string SHA1Hash { get; set; }
    }
}

namespace WELTERIX.JA.Edge.Update.Client.Definitions
{
    /// <summary>
    /// The update API: the latest version of a product for a runtime id, and its package by id.
    /// </summary>
    public interface IUpdateApiClient
    {
        /// <summary>
        /// Refit puts parameters that are not in the route into the query string, so every
        /// argument, including the four version parts, is sent as a query value.
        /// </summary>
        [Get("/api/v1.1/update/latest")]
        Task<GetLatestVersionDetailsResponse> GetLatestVersionV1_1(Guid instanceId, string buildRuntimeId, ProductType_Values product,
            int major, int minor, int build, int revision, Guid oemId, CancellationToken ct);

        /// <summary>
        /// versionId fills the route segment and instanceId goes into the query string.
        /// </summary>
        [Get("/api/v1.1/update/download/{versionId}")]
        Task<Stream> DownloadV1_1(Guid versionId, Guid instanceId, CancellationToken ct);
    }
}

namespace WELTERIX.JA.Edge.Update.Client.DependencyInjection
{
    public static class UpdateClientExtensions
    {
        /// <summary>
        /// The update API client at endpoint (InstallConfig:ApiEndpoint); without an endpoint the
        /// client has no base address and each call fails.
        /// </summary>
        public static IServiceCollection UseUpdaterRefit(this IServiceCollection services, string apiEndpoint, ApiClientConfig apiClient)
        {
            services.AddRefitClient<IUpdateApiClient>()
                .ConfigureHttpClient(c => c.BaseAddress = string.IsNullOrEmpty(apiEndpoint) ? null : new Uri(apiEndpoint));
            return services;
        }
    }
}

namespace WELTERIX.JA.Edge.Update.Service.Definition.Interfaces
{
    public interface IFileDownloadService
    {
        /// <summary>Downloads a package into a temp file and gives its path.</summary>
        Task<string> DownloadFile(Guid instanceId, Guid versionId, CancellationToken ct);
        void RemoveDownload(string filePath, CancellationToken ct);
    }

    public interface IFileValidationService
    {
        Task<bool> VerifySha1Hash(string filePath, string sha1Hash, CancellationToken ct);
    }

    /// <summary>One update at a time: Lock waits for the one before to release.</summary>
    public interface IUpdateLock
    {
        Task Lock();
        Task ReleaseLock();
    }
}

namespace WELTERIX.JA.Edge.Update.Tools
{
    public class FileDownloadService : IFileDownloadService
    {
        private readonly IUpdateApiClient _UpdateApiClient;

        public FileDownloadService(IUpdateApiClient updateApiClient)
        {
            _UpdateApiClient = updateApiClient;
        }

        public async Task<string> DownloadFile(Guid instanceId, Guid versionId, CancellationToken ct)
        {
            // GetTempFileName first creates an empty file, which File.Create then truncates and
            // reuses.
            var filePath = Path.GetTempFileName();
            // Both streams are disposed when the method returns, after the copy, so the returned
            // path names a complete, closed file.
            await using var download = await _UpdateApiClient.DownloadV1_1(versionId, instanceId, ct).ConfigureAwait(false);
            await using var file = File.Create(filePath);
            await download.CopyToAsync(file, ct).ConfigureAwait(false);
            return filePath;
        }

        public void RemoveDownload(string filePath, CancellationToken ct)
        {
            File.Delete(filePath);
        }
    }

    public class FileValidationService : IFileValidationService
    {
        private readonly ILogger<FileValidationService> _Logger;

        public FileValidationService(ILogger<FileValidationService> logger)
        {
            _Logger = logger;
        }

        public async Task<bool> VerifySha1Hash(string filePath, string sha1Hash, CancellationToken ct)
        {
            await using var file = File.OpenRead(filePath);
            // ToHexString gives upper-case hex, so the compare ignores case and accepts a
            // lower-case expected hash; a null expected hash never matches.
            var actual = Convert.ToHexString(await SHA1.HashDataAsync(file, ct).ConfigureAwait(false));
            if (string.Equals(actual, sha1Hash, StringComparison.OrdinalIgnoreCase))
                return true;
            _Logger.LogError($"SHA1 of {filePath} is {actual}, expected {sha1Hash}");
            return false;
        }
    }

    public class UpdateLock : IUpdateLock
    {
        /// <summary>
        /// Initial and maximum count are both 1: one Lock passes and the next waits until
        /// ReleaseLock, and a Release while none is held throws SemaphoreFullException.
        /// </summary>
        private readonly SemaphoreSlim _Semaphore = new SemaphoreSlim(1, 1);

        /// <summary>
        /// There is no token or timeout, so a waiter blocks until the holder releases.
        /// </summary>
        public Task Lock() => _Semaphore.WaitAsync();

        public Task ReleaseLock()
        {
            _Semaphore.Release();
            return Task.CompletedTask;
        }
    }
}
