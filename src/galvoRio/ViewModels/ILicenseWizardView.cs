using CommunityToolkit.Mvvm.Input;

namespace galvoRio.ViewModels;

/// <summary>
/// What the licence wizard's window uses of its view model.
/// </summary>
public interface ILicenseWizardView
{
    event Func<string, Task> OpenWebsiteRequested;
    IAsyncRelayCommand OpenWebsiteCommand { get; }
    bool LicenseManagerLoaded { get; }
    string LicenseID { get; set; }
    string Password { get; set; }
    string StationID { get; }
    bool PurchaseLicenseEnabled { get; }
    bool RefreshLicenseEnabled { get; }
    bool DeactivateLicenseEnabled { get; set; }
    void InitializeComponent();
    void GetLicenseInfo();
}
