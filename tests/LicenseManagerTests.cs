using com.softwarekey.Client.Licensing;
using daldeRex;
using galvoRio;
using galvoRio.Utils;
using Microsoft.Extensions.DependencyInjection;

namespace Security.Tests;

public class LicenseManagerTests(StandInServer server) : LicenseTestBase(server)
{
    [Fact]
    public void AddSoftwarekeyLicense_ResolvesOneSharedManager()
    {
        var provider = BuildServices();
        var first = provider.GetRequiredService<IGalvoRioSoftwareKey>();

        Assert.IsType<GalvoRioSoftwareKey>(first);
        // A second resolve from the same provider must return the very same object.
        Assert.Same(first, provider.GetRequiredService<IGalvoRioSoftwareKey>());
    }

    [Fact]
    public void Load_WithoutLicenseFile_AsksForActivation()
    {
        var manager = CreateManager();

        manager.Load();

        // With no file, the status carries error 9200 and neither refresh nor deactivation is
        // offered.
        Assert.StartsWith("9200: License not found - activation is required.", manager.StatusText);
        Assert.False(manager.RefreshOK);
        Assert.False(manager.DeactivateOK);
        Assert.Equal(LicenseTypes.Unlicensed, manager.LicenseType);
    }

    [Fact]
    public void Load_ExistingLicenseFile_IsRefusedAndKept()
    {
        // Any content works: LoadFile refuses every existing file with 9012, so the status must
        // not read as not found.
        File.WriteAllText(SoloConfiguration.LicenseFilePath, "<License />");
        var manager = CreateManager();

        manager.Load();

        Assert.False(manager.IsLicenseValid);
        Assert.DoesNotContain("9200", manager.StatusText);
        Assert.True(File.Exists(SoloConfiguration.LicenseFilePath));
    }

    /// <summary>
    /// Worked rows: 10 days left, extending by 30, gives today plus 40; an end date 5 days past
    /// gives only today plus 30, as does not extending.
    /// </summary>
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

    /// <summary>
    /// Trigger code 6 maps to a full licence without expiry, 28 to a subscription, 29 to
    /// time-limited and 7 to unlicensed.
    /// </summary>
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

    [Fact]
    public void ActivateOnline_UnknownLicense_IsRefusedWithTheServiceCode()
    {
        var manager = CreateManager();

        Assert.False(manager.ActivateOnline(123456, "secret"));
        Assert.Equal("5009: The license ID or password was not recognised.", manager.GenerateLicenseErrorString());
        Assert.False(File.Exists(SoloConfiguration.LicenseFilePath));
    }

    [Fact]
    public async Task RefreshLicenseAsync_IsRefusedWhileTheServerIsOnline()
    {
        var manager = CreateManager();

        // The server answers, so the manager counts it online even though the refresh itself is
        // refused with 5015.
        Assert.False(await manager.RefreshLicenseAsync());
        Assert.True(manager.IsServerOnline);
        Assert.Equal("5015: The installation ID was not recognised.", manager.GenerateLicenseErrorString());
    }

    [Fact]
    public async Task RefreshLicenseAsync_WithNothingListening_ReadsOffline()
    {
        // With nothing listening, the post fails to connect, giving 9101 and an offline server;
        // StartsWith leaves any text after the message unchecked.
        PointAtClosedPort();
        var manager = CreateManager();

        Assert.False(await manager.RefreshLicenseAsync());
        Assert.False(manager.IsServerOnline);
        Assert.StartsWith("9101: The licence service could not be reached.", manager.GenerateLicenseErrorString());
    }

    [Fact]
    public async Task CheckInstallationStatus_IsRefusedAndKeepsTheLicenseFile()
    {
        File.WriteAllText(SoloConfiguration.LicenseFilePath, "<License />");
        var manager = CreateManager();

        Assert.False(await manager.CheckInstallationStatusAsync());
        Assert.True(File.Exists(SoloConfiguration.LicenseFilePath));
    }

    [Fact]
    public void Deactivate_IsRefusedAndKeepsTheLicenseFile()
    {
        File.WriteAllText(SoloConfiguration.LicenseFilePath, "<License />");
        var manager = CreateManager();

        Assert.False(manager.Deactivate());
        Assert.StartsWith("5015: ", manager.GenerateLicenseErrorString());
        Assert.True(File.Exists(SoloConfiguration.LicenseFilePath));
    }

    [Fact]
    public void ToString_IsEmptyForALicenseNeverSigned()
    {
        var manager = CreateManager();

        Assert.True(manager.IsRefreshLicenseAttemptDue);
        Assert.True(manager.IsRefreshLicenseRequired);
        Assert.Equal(string.Empty, manager.ToString());
    }

    [Fact]
    public async Task IsServiceAvailableAsync_OnlyForAnAnsweringServer()
    {
        Assert.True(await Utility.IsServiceAvailableAsync(WebServiceHelper.ServiceAddress));
        PointAtClosedPort();
        Assert.False(await Utility.IsServiceAvailableAsync(WebServiceHelper.ServiceAddress));
        Assert.False(await Utility.IsServiceAvailableAsync("not an address"));
    }
}
