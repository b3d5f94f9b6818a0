/*
 * View model for a license wizard that mirrors the injected software key's state into bindable
 * properties for a view. InitializeComponent and GetLicenseInfo read the key directly, so they
 * expect the constructor to have received a non-null key. GetLicenseInfo recomputes the three
 * button-enable flags each time it runs. OpenWebsiteCommand hands a URL to OpenWebsiteRequested,
 * leaving the actual opening to whoever subscribes.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System.ComponentModel;
using System.Threading.Tasks;
using galvoRio;
using galvoRio.ViewModels;
using daldeRex;
using System;

namespace tw.license.ViewModels;

internal partial class LicenseWizardView : ObservableValidator, ILicenseWizardView
{
    // Private fields
    string _licenseID;
    /// <summary>
    /// The toolkit generates a notifying LicenseManagerLoaded property from this field; it is only
    /// ever set to true, when the server is online.
    /// </summary>
    [ObservableProperty] private bool _licenseManagerLoaded;
    private readonly ITWLog _log;
    // UI fields
    string _password;
    private readonly IGalvoRioSoftwareKey _softwarekey;
    string _stationID;
    private bool _purchase_license_enabled;
    private bool _refresh_license_enabled;
    private bool _deactivate_license_enabled;

    // Constructors
    public LicenseWizardView(IGalvoRioSoftwareKey softwarekey, ITWLog logger)
    {
        _log = logger;
        _softwarekey = softwarekey;
        // A null key logs an error and returns before OpenWebsiteCommand is assigned, so that
        // command stays null.
        if(_softwarekey is null)
        {
            _log?.Error("Softwarekey is null");
            return;
        }
        _log?.Debug("License Wizard Instantiated");

        OpenWebsiteCommand = new AsyncRelayCommand(OpenWebsiteAsync);
    }

    /// <summary>
    /// The default handler lets the event be raised with no subscribers; with several handlers,
    /// awaiting the invocation awaits only the last handler's task.
    /// </summary>
    public event Func<string, Task> OpenWebsiteRequested = (string url) =>
    {
        // This is a "nothing" delegate to avoid null ref exception because we don't
        // want to use a null check
        return Task.CompletedTask;
    };

    public IAsyncRelayCommand OpenWebsiteCommand { get; }

    // And Properties

    [DisplayName("License ID")]
    public string LicenseID
    {
        get => _licenseID;
        // Unlike StationID, this setter raises no change notification, so a bound view won't see
        // code-side changes.
        set => _licenseID = value;
    }

    [PasswordPropertyText(true), DisplayName("Password")]
    public string Password
    {
        get => _password;
        set => _password = value;
    }

    [DisplayName("Station ID")]
    public string StationID
    {
        get => _stationID;
        private set
        {
            if(_stationID != value)
            {
                _stationID = value;
                OnPropertyChanged();
            }
        }
    }

    public bool PurchaseLicenseEnabled
    {
        get => _purchase_license_enabled;
        private set
        {
            if(_purchase_license_enabled != value)
            {
                _purchase_license_enabled = value;
                OnPropertyChanged();
            }
        }
    }

    public bool RefreshLicenseEnabled
    {
        get => _refresh_license_enabled;
        private set
        {
            if(_refresh_license_enabled != value)
            {
                _refresh_license_enabled = value;
                OnPropertyChanged();
            }
        }
    }

    public bool DeactivateLicenseEnabled
    {
        get => _deactivate_license_enabled;
        // This setter is public, unlike the other two flags.
        set
        {
            if(_deactivate_license_enabled != value)
            {
                _deactivate_license_enabled = value;
                OnPropertyChanged();
            }
        }
    }

    public void InitializeComponent()
    {
        if(_softwarekey.IsServerOnline)
        {
            LicenseManagerLoaded = true;
        }

        _log?.Debug("License Wizard is initialized.");
    }

    public void GetLicenseInfo()
    {
        RefreshLicenseEnabled = _softwarekey.RefreshOK;
        DeactivateLicenseEnabled = _softwarekey.DeactivateOK;
        // Purchasing is offered only while the key reports no valid license.
        PurchaseLicenseEnabled = !_softwarekey.IsLicenseValid;
    }

    private async Task OpenWebsiteAsync()
    {
        _log?.Debug("Opening website");
        await OpenWebsiteRequested("https://www.example.com");
    }
}
