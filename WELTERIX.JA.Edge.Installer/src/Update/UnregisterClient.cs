/*
 * Takes this instance off the registration API. The Refit interface posts the sign-in, meaning the
 * instance ID and install key, as the JSON body. The extension registers a typed HTTP client for
 * it with the configured endpoint as base address. UnregisterEdgeInstanceService logs before and
 * after the call.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Refit;
using WELTERIX.JA.Edge.Install.Definitions.Configuration;
using WELTERIX.JA.Edge.Installer.Services.Definitions;
using WELTERIX.JA.Edge.Unregister.Client.DependencyInjection;

namespace WELTERIX.JA.Edge.Unregister.Client.DependencyInjection
{
    /// <summary>
    /// The registration API: takes an instance off with its sign-in.
    /// </summary>
    public interface IUnregisterApiClient
    {
        [Post("/api/v1.1/instance/unregister")]
        Task UnregisterV1_1([Body] SignInConfig signIn, CancellationToken ct);
    }

    public static class UnregisterClientExtensions
    {
        public static IServiceCollection UseUnregisterRefit(this IServiceCollection services, string apiEndpoint, ApiClientConfig apiClient)
        {
            // A null or empty endpoint leaves BaseAddress unset, so the relative route has no host
            // and each call fails.
            services.AddRefitClient<IUnregisterApiClient>()
                .ConfigureHttpClient(c => c.BaseAddress = string.IsNullOrEmpty(apiEndpoint) ? null : new Uri(apiEndpoint));
            return services;
        }
    }
}

namespace WELTERIX.JA.Edge.Installer.Services.Definitions
{
    public interface IUnRegisterEdgeInstanceService
    {
        Task UnRegister(SignInConfig signIn, CancellationToken ct);
    }
}

namespace WELTERIX.JA.Edge.Installer.Unregister
{
    public class UnregisterEdgeInstanceService : IUnRegisterEdgeInstanceService
    {
        private readonly IUnregisterApiClient _UnregisterApiClient;
        private readonly ILogger<UnregisterEdgeInstanceService> _Logger;

        public UnregisterEdgeInstanceService(IUnregisterApiClient unregisterApiClient, ILogger<UnregisterEdgeInstanceService> logger)
        {
            _UnregisterApiClient = unregisterApiClient;
            _Logger = logger;
        }

        public async Task UnRegister(SignInConfig signIn, CancellationToken ct)
        {
            // The second log line is reached only when the POST returns; an error status makes
            // Refit throw, which skips it.
            _Logger.LogInformation($"Unregistering instance {signIn.DcaInstanceID}");
            await _UnregisterApiClient.UnregisterV1_1(signIn, ct).ConfigureAwait(false);
            _Logger.LogInformation($"Unregistered instance {signIn.DcaInstanceID} OK");
        }
    }
}
