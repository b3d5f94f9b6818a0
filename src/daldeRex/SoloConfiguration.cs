using com.softwarekey.Client.Licensing;

namespace daldeRex;

/// <summary>
/// The product's licensing settings.
/// </summary>
public static class SoloConfiguration
{
    /// <summary>A placeholder: no key that verifies a licence ships with this source.</summary>
    public const string EncryptionKey = "ENCRYPTION-KEY-PLACEHOLDER";
    public const int ThisProductID = 1;
    public const string ThisProductVersion = "1.0";
    public const bool RefreshLicenseAlwaysRequired = true;
    /// <summary>Days between refresh attempts.</summary>
    public const int RefreshLicenseAttemptFrequency = 7;
    /// <summary>Days after which a refresh is required.</summary>
    public const int RefreshLicenseRequireFrequency = 30;

    public static readonly List<SystemIdentifierAlgorithm> SystemIdentifierAlgorithms = new() { new ComputerNameIdentifierAlgorithm() };

    /// <summary>Required matches for each identifier type.</summary>
    public static readonly Dictionary<string, int> ValidationSettings = new() { ["ComputerName"] = 1 };

    public static string LicenseFilePath { get; set; } = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "galvoRio", "license.xml");
}
