using com.softwarekey.Client.Licensing;
using daldeRex;
using galvoRio;
using galvoRio.Utils;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Security.Tests;

public class LicenseManagerTests : IDisposable
{
    private readonly string _folder = Directory.CreateTempSubdirectory("galvoRio-tests").FullName;

    public LicenseManagerTests()
    {
        SoloConfiguration.LicenseFilePath = Path.Combine(_folder, "license.xml");
    }

    public void Dispose() => Directory.Delete(_folder, true);

    internal static IServiceProvider BuildServices()
    {
        var services = new ServiceCollection();
        services.AddSingleton<ITWLog, NullLog>();
        services.AddSoftwarekeyLicense(new ConfigurationBuilder().Build());
        return services.BuildServiceProvider();
    }

    internal static GalvoRioSoftwareKey CreateManager() =>
        (GalvoRioSoftwareKey)BuildServices().GetRequiredService<IGalvoRioSoftwareKey>();

    [Fact]
    public void AddSoftwarekeyLicense_ResolvesOneSharedManager()
    {
        var provider = BuildServices();
        var first = provider.GetRequiredService<IGalvoRioSoftwareKey>();

        Assert.IsType<GalvoRioSoftwareKey>(first);
        Assert.Same(first, provider.GetRequiredService<IGalvoRioSoftwareKey>());
    }

    [Fact]
    public void Load_WithoutLicenseFile_AsksForActivation()
    {
        var manager = CreateManager();

        manager.Load();

        Assert.StartsWith("9200: License not found - activation is required.", manager.StatusText);
        Assert.False(manager.RefreshOK);
        Assert.False(manager.DeactivateOK);
        Assert.Equal(LicenseTypes.Unlicensed, manager.LicenseType);
    }

    [Fact]
    public void Load_ExistingLicenseFile_IsRefusedAndKept()
    {
        File.WriteAllText(SoloConfiguration.LicenseFilePath, "<License />");
        var manager = CreateManager();

        manager.Load();

        Assert.False(manager.IsLicenseValid);
        Assert.DoesNotContain("9200", manager.StatusText);
        Assert.True(File.Exists(SoloConfiguration.LicenseFilePath));
    }

    [Theory]
    [InlineData(30, true, 10, 40)]
    [InlineData(30, true, -5, 30)]
    [InlineData(30, false, 10, 30)]
    public void CalculateNewEffectiveEndDate_AddsOnlyUnexpiredDaysWhenExtending(int duration, bool extend, int daysLeft, int expected)
    {
        var manager = CreateManager();
        manager.EffectiveEndDate = DateTime.UtcNow.Date.AddDays(daysLeft);

        Assert.Equal(DateTime.UtcNow.Date.AddDays(expected), manager.CalculateNewEffectiveEndDate(duration, extend));
    }

    [Theory]
    [InlineData(5010, true)]
    [InlineData(5011, true)]
    [InlineData(5012, true)]
    [InlineData(5013, true)]
    [InlineData(5015, false)]
    public void ShouldLicenseBeRevoked_OnlyForRevocationCodes(int code, bool revoked)
    {
        Assert.Equal(revoked, GalvoRioSoftwareKey.ShouldLicenseBeRevoked(code));
    }

    [Theory]
    [InlineData(6, LicenseTypes.FullNonExpiring)]
    [InlineData(28, LicenseTypes.Subscription)]
    [InlineData(29, LicenseTypes.TimeLimited)]
    [InlineData(7, LicenseTypes.Unlicensed)]
    public void DetermineLicenseType_MapsTriggerCodes(int triggerCode, LicenseTypes expected)
    {
        var license = new License(SoloConfiguration.EncryptionKey, true, true, SoloConfiguration.ThisProductID,
                                  SoloConfiguration.ThisProductVersion, SoloConfiguration.SystemIdentifierAlgorithms)
        {
            TriggerCode = triggerCode
        };

        Assert.Equal(expected, license.DetermineLicenseType());
    }
}

internal class NullLog : ITWLog
{
    public void Info(string message) { }
    public void Debug(string message) { }
    public void Error(string message, Exception exception = null) { }
}
