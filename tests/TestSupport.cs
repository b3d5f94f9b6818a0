using System.Net;
using System.Net.Sockets;
using daldeRex;
using galvoRio;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Security.Tests;

/// <summary>The licence server stand-in on a free loopback port.</summary>
public sealed class StandInServer : IDisposable
{
    private readonly SoloServerStandIn _server;

    public StandInServer()
    {
        int port = FreePort();
        _server = new SoloServerStandIn(port);
        Address = $"http://127.0.0.1:{port}";
    }

    public string Address { get; }

    public static int FreePort()
    {
        // Port 0 lets the system pick a free port; the listener stops at once so the port is free
        // for the next listener.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    public void Dispose() => _server.Dispose();
}

/// <summary>Points the licence file at a temporary folder and the service address at the stand-in.</summary>
public abstract class LicenseTestBase : IClassFixture<StandInServer>, IDisposable
{
    private readonly string _folder = Directory.CreateTempSubdirectory("galvoRio-tests").FullName;

    protected LicenseTestBase(StandInServer server)
    {
        SoloConfiguration.LicenseFilePath = Path.Combine(_folder, "license.xml");
        Environment.SetEnvironmentVariable("SOLO_SERVER_URL", server.Address);
    }

    /// <summary>
    /// xUnit builds a new test class instance for each test, so each test gets and deletes its own
    /// folder, contents included.
    /// </summary>
    public void Dispose() => Directory.Delete(_folder, true);

    internal static IServiceProvider BuildServices()
    {
        var services = new ServiceCollection();
        services.AddSingleton<ITWLog, TestLog>();
        services.AddSoftwarekeyLicense(new ConfigurationBuilder().Build());
        return services.BuildServiceProvider();
    }

    internal static GalvoRioSoftwareKey CreateManager() =>
        (GalvoRioSoftwareKey)BuildServices().GetRequiredService<IGalvoRioSoftwareKey>();

    /// <summary>
    /// A port just freed has nothing listening, so calls to it fail to connect.
    /// </summary>
    protected static void PointAtClosedPort() =>
        Environment.SetEnvironmentVariable("SOLO_SERVER_URL", $"http://127.0.0.1:{StandInServer.FreePort()}");
}

internal class TestLog : ITWLog
{
    public List<string> Errors { get; } = new();
    public void Info(string message) { }
    public void Debug(string message) { }
    public void Error(string message, Exception exception = null) => Errors.Add(message);
}
