/*
 * Registers the license settings and the software key service: the configuration section named
 * LicenseConfig binds to LicenseConfig options, and the same collection is returned so
 * registrations can chain.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Humanizer;


#nullable enable

namespace galvoRio;

public class LicenseConfig
{
    public LicenseConfig() { }
}

public static class DependencyInjectionExtensions
{
    public static IServiceCollection AddSoftwarekeyLicense(this IServiceCollection services, IConfiguration config)
    {
        services.Configure<LicenseConfig>(config.GetSection(nameof(LicenseConfig)));
        // As a singleton, every consumer resolves the same GalvoRioSoftwareKey instance.
        services.AddSingleton<IGalvoRioSoftwareKey, GalvoRioSoftwareKey>();
        return services;
    }
}
