// Does the part of the product's window: resolves the licence manager and runs one job.
using daldeRex;
using galvoRio;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using tw.license.ViewModels;
using twLogging;

// Points the licence file into the temp folder instead of the default under LocalApplicationData,
// so running the example leaves the product's own licence untouched.
SoloConfiguration.LicenseFilePath = Path.Combine(Path.GetTempPath(), "galvoRio-example", "license.xml");
// Directory.CreateDirectory makes the folder and any missing parents, and does nothing if it
// already exists.
Directory.CreateDirectory(Path.GetDirectoryName(SoloConfiguration.LicenseFilePath));

var services = new ServiceCollection();
services.AddSingleton<ITWLog, ConsoleLog>();
// The configuration is built from an empty in-memory source, so it holds no keys.
services.AddSoftwarekeyLicense(new ConfigurationBuilder().AddInMemoryCollection().Build());
var provider = services.BuildServiceProvider();
// The cast throws InvalidCastException if the registration ever maps the interface to another
// type.
var manager = (GalvoRioSoftwareKey)provider.GetRequiredService<IGalvoRioSoftwareKey>();

// Each case is a list pattern that matches an exact number of arguments, so no arguments, extra
// arguments or an unknown word all fall to the default and exit with 1.
switch (args)
{
    case ["status"]:
        manager.Load();
        Console.WriteLine(manager.StatusText);
        Console.WriteLine($"Warnings: {manager.Warnings}");
        Console.WriteLine($"LicenseType: {manager.LicenseType}, IsLicenseValid: {manager.IsLicenseValid}, IsValid: {manager.IsValid}");
        break;
    // A licence ID that int.TryParse rejects, as in activate abc pw, fails the guard and prints
    // the usage instead.
    case ["activate", var id, var password] when int.TryParse(id, out int licenseId):
        Console.WriteLine($"Activated: {manager.ActivateOnline(licenseId, password)}");
        Console.WriteLine(manager.GenerateLicenseErrorString());
        break;
    case ["refresh"]:
        Console.WriteLine($"Refreshed: {await manager.RefreshLicenseAsync()}, IsServerOnline: {manager.IsServerOnline}");
        Console.WriteLine(manager.GenerateLicenseErrorString());
        break;
    case ["check"]:
        Console.WriteLine($"Installation status OK: {await manager.CheckInstallationStatusAsync()}");
        Console.WriteLine(manager.GenerateLicenseErrorString());
        break;
    case ["deactivate"]:
        Console.WriteLine($"Deactivated: {manager.Deactivate()}");
        Console.WriteLine(manager.GenerateLicenseErrorString());
        break;
    case ["describe"]:
        Console.WriteLine($"Description: \"{manager.GetDebuggerDisplay()}\"");
        break;
    // Both values must parse, so enddate 30 true runs while enddate 30 yes prints the usage.
    case ["enddate", var days, var extend] when int.TryParse(days, out int duration) && bool.TryParse(extend, out bool extendExisting):
        Console.WriteLine($"New effective end date: {manager.CalculateNewEffectiveEndDate(duration, extendExisting):yyyy-MM-dd}");
        break;
    case ["wizard"]:
        // Refresh runs first because InitializeComponent only marks the manager loaded when the
        // server was found online, as the wizard tests show.
        await manager.RefreshLicenseAsync();
        manager.Load();
        var wizard = new LicenseWizardView(manager, provider.GetRequiredService<ITWLog>());
        wizard.InitializeComponent();
        wizard.GetLicenseInfo();
        Console.WriteLine($"LicenseManagerLoaded: {wizard.LicenseManagerLoaded}, PurchaseLicenseEnabled: {wizard.PurchaseLicenseEnabled}, " +
                          $"RefreshLicenseEnabled: {wizard.RefreshLicenseEnabled}, DeactivateLicenseEnabled: {wizard.DeactivateLicenseEnabled}");
        // The handler is attached before the command runs, so the address the command raises
        // reaches the console.
        wizard.OpenWebsiteRequested += url =>
        {
            Console.WriteLine($"Open website: {url}");
            return Task.CompletedTask;
        };
        await wizard.OpenWebsiteCommand.ExecuteAsync(null);
        break;
    default:
        Console.WriteLine("usage: Example status | activate <licenseId> <password> | refresh | check | deactivate | describe" +
                          " | enddate <days> <true|false> | wizard");
        return 1;
}

return 0;

internal class ConsoleLog : ITWLog
{
    public void Info(string message) => Console.WriteLine($"[info] {message}");
    public void Debug(string message) => Console.WriteLine($"[debug] {message}");
    public void Error(string message, Exception exception = null) => Console.WriteLine($"[error] {message} {exception?.Message}");
}
