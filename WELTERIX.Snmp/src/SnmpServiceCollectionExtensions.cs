/*
 * Wires the SNMP client into Microsoft dependency injection, registering every service as a
 * singleton. Any state a service keeps, such as the request-ID source or the throttling, is
 * therefore shared for the container's whole lifetime.
 */
using Microsoft.Extensions.DependencyInjection;
using WELTERIX.Snmp.Client.Internal;
using WELTERIX.Snmp.Definition;

namespace WELTERIX.Snmp;

public static class SnmpServiceCollectionExtensions
{
    /// <summary>
    /// Registers the whole client chain, so a caller gets a working ISnmpClient (v1 through the
    /// project's own sender, v3 through SharpSnmpLib). One SnmpSender and one socket serve all
    /// v1 requests.
    /// </summary>
    public static IServiceCollection UseSnmp(this IServiceCollection services)
    {
        services.AddSingleton<ISnmpClient, SnmpClient>();
        services.AddSingleton<ISnmpClientV1, SnmpClientV1>();
        services.AddSingleton<ISnmpClientV3, SnmpClientV3>();
        services.AddSingleton<ISnmpClientV1_Get, SnmpClientV1_EF_Get>();
        services.AddSingleton<ISnmpClientV1_Set, SnmpClientV1_EF_Set>();
        services.AddSingleton<ISnmpClientV1_Walk, SnmpClientV1_EF_Walk>();
        services.AddSingleton<IGetMessageSender, GetMessageSender>();
        services.AddSingleton<ISetMessageSender, SetMessageSender>();
        services.AddSingleton<IWalkMessageSender, WalkMessageSender>();
        services.AddSingleton<ISnmpMessageBuilder, SnmpMessageBuilder>();
        services.AddSingleton<ISnmpRequestID, SnmpRequestID>();
        services.AddSingleton<ISnmpSender, SnmpSender>();
        services.AddSingleton<ISnmpMessageSerializer, SnmpMessageSerializer>();
        services.AddSingleton<ISnmpMessageDeserializer, SnmpMessageDeserializer2>();
        // BandwidthThrottling is registered once as itself, and both of its interfaces resolve to
        // that one instance. Settings made through IBandwidthThrottlingConfig therefore apply to
        // the throttling that IBandwidthThrottling callers use. Mapping each interface straight to
        // the class would make two separate objects.
        services.AddSingleton<BandwidthThrottling>();
        services.AddSingleton<IBandwidthThrottling>(sp => sp.GetRequiredService<BandwidthThrottling>());
        services.AddSingleton<IBandwidthThrottlingConfig>(sp => sp.GetRequiredService<BandwidthThrottling>());
        // A caller can replace these defaults by registering its own SnmpSenderOptions afterwards,
        // since the container resolves the last registration.
        services.AddSingleton(SnmpSenderOptions.DEFAULT);
        // Open generic registration: every ISnmpLogger<T> resolves to SnmpLoggerNull<T> for the T
        // requested.
        services.AddSingleton(typeof(ISnmpLogger<>), typeof(SnmpLoggerNull<>));
        services.AddSingleton<IUdpSenderFactory, UdpSenderFactory>();
        services.AddSingleton<IGetResultFactory, GetResultFactory>();
        services.AddSingleton<ISetResultFactory, SetResultFactory>();
        services.AddSingleton<IWalkResultFactory, WalkResultFactory>();
        services.AddSingleton<IBerValueConverter, BerValueConverter>();
        services.AddSingleton<ISnmpClientV3_Get, SnmpClientV3_GetSharp>();
        services.AddSingleton<ISnmpClientV3_Set, SnmpClientV3_SetSharp>();
        services.AddSingleton<ISnmpClientV3_Walk, SnmpClientV3_WalkSharp>();
        services.AddSingleton<IPrivacyProviderFactory, PrivacyProviderFactory>();
        return services;
    }
}
