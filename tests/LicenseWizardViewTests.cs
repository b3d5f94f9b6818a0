/*
 * Drives LicenseWizardView with managers built by LicenseTestBase, checking which buttons it
 * enables, when it counts the manager as loaded, how it passes the website address on through its
 * event, and that a missing manager is logged.
 */
using tw.license.ViewModels;

namespace Security.Tests;

public class LicenseWizardViewTests(StandInServer server) : LicenseTestBase(server)
{
    [Fact]
    public async Task InitializeComponent_LoadsOnlyWhenTheServerIsOnline()
    {
        var online = CreateManager();
        await online.RefreshLicenseAsync();
        PointAtClosedPort();
        var offline = CreateManager();
        await offline.RefreshLicenseAsync();

        var onlineWizard = new LicenseWizardView(online, new TestLog());
        var offlineWizard = new LicenseWizardView(offline, new TestLog());
        onlineWizard.InitializeComponent();
        offlineWizard.InitializeComponent();

        Assert.True(onlineWizard.LicenseManagerLoaded);
        Assert.False(offlineWizard.LicenseManagerLoaded);
    }

    [Fact]
    public void GetLicenseInfo_WithoutLicense_OffersPurchaseOnly()
    {
        var manager = CreateManager();
        manager.Load();
        // Deactivate starts enabled so the test shows GetLicenseInfo turning it off when there is
        // no licence.
        var wizard = new LicenseWizardView(manager, new TestLog()) { DeactivateLicenseEnabled = true };

        wizard.GetLicenseInfo();

        Assert.True(wizard.PurchaseLicenseEnabled);
        Assert.False(wizard.RefreshLicenseEnabled);
        Assert.False(wizard.DeactivateLicenseEnabled);
    }

    [Fact]
    public async Task OpenWebsiteCommand_RaisesOpenWebsiteRequested()
    {
        var wizard = new LicenseWizardView(CreateManager(), new TestLog());
        string opened = null;
        wizard.OpenWebsiteRequested += url =>
        {
            opened = url;
            return Task.CompletedTask;
        };

        await wizard.OpenWebsiteCommand.ExecuteAsync(null);

        Assert.Equal("https://www.example.com", opened);
    }

    [Fact]
    public void Constructor_WithoutLicenseManager_LogsTheError()
    {
        var log = new TestLog();

        // A null manager is logged as an error instead of throwing from the constructor.
        _ = new LicenseWizardView(null, log);

        Assert.Equal(["Softwarekey is null"], log.Errors);
    }
}
