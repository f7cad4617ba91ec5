/*
 * Registers the detection services as singletons, building the fingerprint registry from the
 * fingerprints directory of AppPaths and exposing that one registry through two interfaces.
 */
using TELNELIN.Core.Import;
using TELNELIN.Core.Storage;
using Microsoft.Extensions.DependencyInjection;

namespace TELNELIN.Detection;

public static class ServiceCollectionExtensions
{
    public static IServiceCollection AddTelnelinDetection(this IServiceCollection services)
    {
        services.AddSingleton(sp => new BaseFingerprintRegistry(sp.GetRequiredService<AppPaths>().FingerprintsDirectory));
        // Both interfaces resolve through the concrete registration, so fingerprint lookups and
        // registrations share one registry instance.
        services.AddSingleton<IBaseFingerprintSource>(sp => sp.GetRequiredService<BaseFingerprintRegistry>());
        services.AddSingleton<IBaseRegistrar>(sp => sp.GetRequiredService<BaseFingerprintRegistry>());
        services.AddSingleton<IAssetAnalyzer>(sp => new AssetAnalyzer(sp.GetRequiredService<IBaseFingerprintSource>()));
        services.AddSingleton<ICompanionPairing, CompanionPairing>();
        services.AddSingleton<IPayloadPackageScanner, PayloadPackageScanner>();
        return services;
    }
}
