/*
 * Manages one product license held in a licensing library's License object and stored as a file at
 * SoloConfiguration.LicenseFilePath: activation, refresh, validation, deactivation and status
 * text. Bindable properties raise PropertyChanged only when their value really changes, so a UI
 * can follow activation, refresh and validity state. Loading goes through ReloadLicense (or Load),
 * which reads the file and then calls RefreshLicenseStatus; that runs Validate, which may first
 * refresh from the server once the refresh interval has passed, and then builds StatusText. Server
 * calls save or delete the license file depending on their result, and failures leave their reason
 * in the License object's LastError, which the message builders read back.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading.Tasks;
using com.softwarekey.Client.Licensing;
using com.softwarekey.Client.WebService.XmlActivationService;
using com.softwarekey.Client.WebService.XmlLicenseFileService;
using Humanizer;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Options;
using galvoRio.Utils;
using daldeRex;

namespace galvoRio
{
    /// <summary>
    /// Every query and server call works on the single License in _solo, so a reload, refresh or
    /// activation changes what all the pass-through properties report.
    /// </summary>
    internal class GalvoRioSoftwareKey : IGalvoRioSoftwareKey, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private bool _activateOK;
        private bool _deactivateOK;

        private bool _isLicenseValid;
        private bool _isServerOnline;
        private bool _isValid;
        private readonly ITWLog _log;
        private bool _refreshOK;
        /// <summary>
        /// Assigned only in the constructor; later calls change its contents through LoadFile,
        /// server calls and LastError rather than replacing it.
        /// </summary>
        private License _solo;
        private string _statusText = string.Empty;
        private string _warnings = string.Empty;

        public GalvoRioSoftwareKey(IOptions<LicenseConfig> lic_config, ITWLog logger)
        {
            // The logger may be null; every log call below uses ?. so the class also works without
            // one.
            _log = logger;
            _ = lic_config?.Value;
            _log?.Info("LicenseManager started");
            // The license file is not read here; until ReloadLicense or Load runs, the validity
            // flags keep their default false and the License holds no loaded data.
            _solo = new License(SoloConfiguration.EncryptionKey, true, true,
                                SoloConfiguration.ThisProductID, SoloConfiguration.ThisProductVersion,
                                SoloConfiguration.SystemIdentifierAlgorithms);
        }

        public bool ActivateOK
        {
            get => _activateOK;
            set
            {
                // Returning early on an equal value means PropertyChanged fires only on a real
                // change; the other bindable properties below follow the same pattern, each
                // raising its own property name.
                if (_activateOK == value)
                {
                    return;
                }

                _activateOK = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ActivateOK"));
            }
        }

        public bool DeactivateOK
        {
            get => _deactivateOK;
            set
            {
                if (_deactivateOK == value)
                {
                    return;
                }

                _deactivateOK = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("DeactivateOK"));
            }
        }

        public DateTime EffectiveEndDate
        {
            // Passes straight through to the License; setting it changes only the in-memory
            // license, since this class does not save the file afterwards.
            get => _solo.EffectiveEndDate;
            set => _solo.EffectiveEndDate = value;
        }

        public bool IsLicenseValid
        {
            get => _isLicenseValid;

            set
            {
                if (_isLicenseValid == value)
                {
                    return;
                }

                _isLicenseValid = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsLicenseValid"));
            }
        }

        public bool IsRefreshLicenseAttemptDue
        {
            get
            {
                // always check if this is after necessary check time
                var time_since_last_check = DateTime.UtcNow.Subtract(_solo.SignatureDate);

                // True only when refresh is always required, an attempt frequency is set, and the
                // signature is older than the attempt frequency or the required frequency.
                // Example: attempt 7 days, required 30 days, signature 10 days old gives 10 > 7,
                // so an attempt is due; with an attempt frequency of 0 it is never due.
                if (SoloConfiguration.RefreshLicenseAlwaysRequired
                    && SoloConfiguration.RefreshLicenseAttemptFrequency > 0
                    && (time_since_last_check.TotalDays > SoloConfiguration.RefreshLicenseAttemptFrequency
                        || (SoloConfiguration.RefreshLicenseRequireFrequency > 0
                            && time_since_last_check.TotalDays > SoloConfiguration.RefreshLicenseRequireFrequency)))
                {
                    return true;
                }

                return false;
            }
        }

        public bool IsRefreshLicenseRequired
        {
            get
            {
                // always check if this is after necessary check time
                var time_since_last_check = DateTime.UtcNow.Subtract(_solo.SignatureDate);

                // Stricter than IsRefreshLicenseAttemptDue: only the required frequency counts.
                // With required 30 days, a 10-day-old signature gives false and a 31-day-old one
                // gives true; a frequency of 0 turns the check off.
                if (SoloConfiguration.RefreshLicenseAlwaysRequired
                    && SoloConfiguration.RefreshLicenseRequireFrequency > 0
                    && time_since_last_check.TotalDays > SoloConfiguration.RefreshLicenseRequireFrequency)
                {
                    return true;
                }

                return false;
            }
        }

        public bool IsServerOnline
        {
            get => _isServerOnline;
            // Set only by RefreshLicenseAsync from the service availability probe.
            private set
            {
                if (_isServerOnline == value)
                {
                    return;
                }

                _isServerOnline = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsServerOnline"));
            }
        }

        public bool IsValid
        {
            get => _isValid;
            // Set by RefreshLicenseStatus to mirror IsLicenseValid.
            internal set
            { 
                if (_isValid == value)
                {
                    return;
                }

                _isValid = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsValid"));
            } 
        }

        /// <summary>
        /// Recomputed from the License on every read, so it follows the most recently loaded file.
        /// </summary>
        public LicenseTypes LicenseType => Utility.DetermineLicenseType(_solo);

        public bool RefreshOK
        {
            get => _refreshOK;
            set
            {
                if (_refreshOK == value)
                {
                    return;
                }

                _refreshOK = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("RefreshOK"));
            }
        }
        
        public DateTime SignatureDate
        {
            // Pass-through to the License; the refresh checks and the next-refresh dates are all
            // measured from this value.
            get => _solo.SignatureDate;
            set => _solo.SignatureDate = value;
        }

        public string StatusText
        {
            get => _statusText;

            set
            {
                if (_statusText == value)
                {
                    return;
                }

                _statusText = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("StatusText"));
            }
        }
        public string Warnings
        {
            get => _warnings;
            set
            {
                if (_warnings == value)
                {
                    return;
                }

                _warnings = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Warnings"));
            }
        }

        /// <summary>
        /// An installation with no installation ID is treated as an evaluation; refresh and
        /// deactivation are then turned off in RefreshLicenseStatus.
        /// </summary>
        internal bool IsEvaluation => Utility.IsNullOrEmpty(_solo.InstallationID);

        internal bool IsVolumeLicense => _solo.ProductOption.OptionType == LicenseProductOption.ProductOptionType.ftVolume;

        internal DateTime NextRefreshAttemptDate
        {
            get
            {
                // Counts back from the required date by the attempt frequency. Example: required
                // frequency 30 and attempt frequency 7 put the attempt date 23 days after
                // SignatureDate.
                return NextRefreshRequiredDate.AddDays(-SoloConfiguration.RefreshLicenseAttemptFrequency);
            }
        }

        internal DateTime NextRefreshRequiredDate
        {
            get
            {
                // SignatureDate plus the required frequency; a refresh that saves a new file moves
                // both this and the attempt date forward.
                return SignatureDate.AddDays(SoloConfiguration.RefreshLicenseRequireFrequency);
            }
        }

        /// <summary>
        /// Exposes the static helper that holds the service URLs and the service address used by
        /// every server call in this class.
        /// </summary>
        internal WebServiceHelper WebServiceHelper => _webServiceHelper;

        /// <summary>
        /// Turns the License's LastError into "number: text". The three error numbers with their
        /// own message text get fixed wording; the web-service case reports the extended error
        /// number and its library message instead; anything else prints the error object itself.
        /// </summary>
        internal string GenerateLicenseErrorString()
        {
            var str = new StringBuilder();
            switch (_solo.LastError.ErrorNumber)
            {
                case 9200:
                    str.Append(_solo.LastError.ErrorNumber);
                    str.Append(": ");
                    str.Append("License not found - activation is required.");
                    break;
                case 9202:
                    str.Append(_solo.LastError.ErrorNumber);
                    str.Append(": ");
                    str.Append("License not effective until ");
                    // Days until the license takes effect, counted from local midnight today and
                    // truncated by the int cast. Example: a start 3.5 days after midnight gives 3
                    // and prints the long date with "(3 days)"; 1 prints "tomorrow."; 0 or less
                    // prints the start time with "today.".
                    DateTime expires = _solo.EffectiveStartDate.ToLocalTime();
                    var days_to_validate = (int)expires.Subtract(DateTime.Now.Date).TotalDays;
                    if (days_to_validate > 1)
                    {
                        str.Append(expires.ToLongDateString());
                        str.Append(" (");
                        str.Append(days_to_validate);
                        str.Append(" days).");
                    }
                    else if (days_to_validate == 1)
                    {
                        str.Append("tomorrow.");
                    }
                    else
                    {
                        str.Append($"{expires.ToShortTimeString()} today.");
                    }

                    break;
                case 9203:
                    str.Append(_solo.LastError.ErrorNumber);
                    str.Append(": ");
                    str.Append("License invalid or expired.");
                    break;
                case 9102:
                    str.Append(_solo.LastError.ExtendedErrorNumber);
                    str.Append(": ");
                    str.Append(LicenseError.GetWebServiceErrorMessage(_solo.LastError.ExtendedErrorNumber));
                    break;
                default:
                    str.Append(_solo.LastError.ErrorNumber);
                    str.Append(": ");
                    str.Append(_solo.LastError);
                    break;
            }

            return str.ToString();
        }

        /// <summary>
        /// Builds the first part of StatusText: for a valid license the type, the option kind and,
        /// for time-limited kinds, the expiry; for an invalid one the error text from
        /// GenerateLicenseErrorString. The next refresh attempt and required dates are appended in
        /// both cases.
        /// </summary>
        internal string GenerateLicenseStatusEntry(bool isLicenseValid)
        {
            var str = new StringBuilder();

            if (isLicenseValid)
            {
                str.Append("License Status: ");
                if (LicenseTypes.Evaluation == LicenseType)
                {
                    str.Append("Evaluation");
                }
                else if (LicenseTypes.TimeLimitedSubscription == LicenseType)
                {
                    str.Append("Subscription");
                }
                else
                {
                    str.Append("OK");
                }

                if (_solo.ProductOption.OptionType == LicenseProductOption.ProductOptionType.ftVolume)
                {
                    str.Append(" (Volume License)");
                }
                else if (_solo.ProductOption.OptionType == LicenseProductOption.ProductOptionType.ftDownload)
                {
                    str.Append(" (Downloaded, Validated)");
                }

                if (LicenseTypes.TimeLimited == LicenseType || LicenseTypes.Evaluation == LicenseType || LicenseTypes.TimeLimitedSubscription == LicenseType)
                {
                    // Measured from local midnight today, so an expiry later today gives less than
                    // one day. Example: expiry 1.2 days after midnight truncates to 1 and prints
                    // "tomorrow."; 12 days prints the long date and "(In 12 days).".
                    TimeSpan ts = EffectiveEndDate.ToLocalTime().Subtract(DateTime.Now.Date);
                    str.Append(" - Expires ");
                    if ((int)ts.TotalDays < 1)
                    {
                        str.Append($"{EffectiveEndDate.ToLocalTime().ToShortTimeString()} today.");
                    }
                    else if ((int)ts.TotalDays == 1)
                    {
                        str.Append("tomorrow.");
                    }
                    else
                    {
                        str.Append(EffectiveEndDate.ToLocalTime().ToLongDateString());
                        str.Append($" (In {(int)ts.TotalDays} days).");
                    }
                }
            }
            else
            {
                str.Append(GenerateLicenseErrorString());
            }

            // Humanize renders the dates as relative text rather than calendar dates; these lines
            // are appended even when the license is invalid.
            str.Append("\r\nNext License Refresh Attempt on " + NextRefreshAttemptDate.Humanize());
            str.Append($"\r\nNext License Refresh Required by {NextRefreshRequiredDate.Humanize()}");

            return str.ToString();
        }

        internal void GetProductInfo()
        {
            var act_site = new XmlActivationService { Url = WebServiceHelper.M_XMLACTIVATIONSERVICEURL };
        }

        /// <summary>
        /// Overwrites the license file with the content returned by the server; ActivateOnline and
        /// RefreshLicense both report their result through this method's return value.
        /// </summary>
        internal bool SaveLicenseFile(string lfContent)
        {
            try
            {
                _log?.Info($"Saving license file to {SoloConfiguration.LicenseFilePath}");
                File.WriteAllText(SoloConfiguration.LicenseFilePath, lfContent);
            }
            catch (Exception ex)
            {
                // Records the failure in LastError with the exception attached, so callers that
                // read LastError see why saving failed instead of an older error.
                _solo.LastError = new LicenseError(9201, ex);
                _log?.Error($"Failed to save license file to {SoloConfiguration.LicenseFilePath} {_solo.LastError}", ex);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Maps a web-service result code to whether the local license file should be deleted;
        /// exactly the four codes listed return true and every other code returns false.
        /// </summary>
        internal static bool ShouldLicenseBeRevoked(int webServiceResultCode)
        {
            // License is not valid; check if it is invalid because it has been moved.
            var code = (WebServiceResultCodes)webServiceResultCode;
            if (code == WebServiceResultCodes.InvalidProductID
                || code == WebServiceResultCodes.InvalidProductVersion
                || code == WebServiceResultCodes.InvalidTrialLicense
                || code == WebServiceResultCodes.UnexpectedLicenseRevocation)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns true only when the refresh step, the clock and product checks and the system
        /// identifier checks all pass; the first failure stores its reason in LastError and returns
        /// false.
        /// </summary>
        internal bool Validate()
        {
            // check status times to validate with server requested or refresh intervals.
            if (IsRefreshLicenseAttemptDue)
            {
                // Runs only when a refresh attempt is due. Fails when the refresh failed and
                // either a refresh was required or the error calls for revocation, or when the
                // file cannot be loaded again afterwards; after a successful refresh this reload
                // picks up the newly saved file.
                if ((!RefreshLicense() && (IsRefreshLicenseRequired || ShouldLicenseBeRevoked(_solo.LastError.ExtendedErrorNumber))) || !_solo.LoadFile(SoloConfiguration.LicenseFilePath))
                {
                    // On the failure path the file is loaded again here, because the short-circuit
                    // in the condition above skips the load when the refresh failure alone decided
                    // the result.
                    _solo.LoadFile(SoloConfiguration.LicenseFilePath);
                    return false;
                }
            }

            var validations = new List<SystemValidation>();
            validations.Add(new SystemClockValidation());
            validations.Add(new LicenseProductValidation(_solo, _solo.ThisProductID));

            // A volume license is checked against an identifier built from its license ID rather
            // than this machine's identifiers, so it can be used on any machine.
            if (IsVolumeLicense)
            {
                var algorithm = new LicenseIDIdentifierAlgorithm();
                validations.Add(new SystemIdentifierValidation(_solo.AuthorizedIdentifiers, algorithm.GetIdentifier(_solo.LicenseID), -1));
            }
            else
            {
                // For other licenses the machine identifiers are checked first, one type at a
                // time, before the clock and product checks run.
                if (!ValidateSystemIdentifiers())
                {
                    return false;
                }
            }

            // Checks run in insertion order, clock first, and stop at the first failure so
            // LastError holds that check's reason.
            foreach (SystemValidation validation in validations)
            {
                if (!validation.Validate())
                {
                    _solo.LastError = validation.LastError;
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Compares the identifiers authorized in the license with this machine's current ones;
        /// returns false at the first identifier type that does not reach its required number of
        /// matches.
        /// </summary>
        internal bool ValidateSystemIdentifiers()
        {
            var validation = new SystemIdentifierValidation(_solo.AuthorizedIdentifiers, _solo.CurrentIdentifiers, -1);
            foreach (SystemIdentifier identifier in _solo.AuthorizedIdentifiers)
            {
                // The required match count comes from the configuration per identifier type, so
                // each authorized identifier's type sets the threshold before that type is
                // checked.
                validation.RequiredMatches = SoloConfiguration.ValidationSettings[identifier.Type];
                if (!validation.Validate(identifier.Type))
                {
                    _solo.LastError = validation.LastError;
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Requests an updated license from a license server and returns the result along with the license content
        /// </summary>
        /// <returns>True and the license file content on success, False on failure</returns>
        private (bool, string) AttemptToRefreshLicenseContentFromServer()
        {
            string license_file_content = string.Empty;
            var license_refresh_site = new XmlLicenseFileService();
            license_refresh_site.Url = WebServiceHelper.M_XMLLICENSEFILESERVICEURL;

            // The library fills license_file_content through the ref argument; the tuple returns
            // it alongside the success flag, and RefreshLicense uses the content only when the
            // flag is true.
            return (_solo.RefreshLicense(license_refresh_site, ref license_file_content), license_file_content);
        }

        /// <summary>
        /// Deletes the license file when the server deactivation succeeded or LastError holds a
        /// revocation code; returns true only when the delete ran, and logs any exception and
        /// returns false.
        /// </summary>
        private bool CheckForLocalLicenseRevocation(bool online_deactivated)
        {
            try
            {
                if (online_deactivated || ShouldLicenseBeRevoked(_solo.LastError.ExtendedErrorNumber))
                {
                    // remove license file if one exists
                    _log?.Info("Deactivation successful");
                    File.Delete(SoloConfiguration.LicenseFilePath);
                    return true;
                }
            }
            catch (Exception ex)
            {
                _log?.Error("Deactivation failed", ex);
            }

            return false;
        }

        private bool IsNetworkUp()
        {
            return Utility.IsInternetAvailable();
        }

        /// <summary>
        /// Probes the service address; the result is used only to set IsServerOnline in
        /// RefreshLicenseAsync.
        /// </summary>
        private async Task<bool> IsSoloUpAsync()
        {
            _log?.Info("Testing if the license service is available");
            return await Utility.IsServiceAvailableAsync(WebServiceHelper.ServiceAddress, _log);
        }

        /// <summary>
        /// Asks the server to deactivate this installation; any exception is logged and reported as
        /// false, so Deactivate always reaches the local step.
        /// </summary>
        private bool LicenseDeactivateOnServer()
        {
            try
            {
                var lic_site = new XmlActivationService();
                lic_site.Url = WebServiceHelper.M_XMLACTIVATIONSERVICEURL;
                _log?.Info("Deactivating license online");
                return _solo.DeactivateInstallation(lic_site);
            }
            catch (Exception ex)
            {
                _log?.Error("Deactivation failed", ex);
            }

            return false;
        }

        public bool ActivateOnline(int licenseId, string password)
        {
            var license_activation_content = string.Empty;
            var license_activate_site = new XmlActivationService();
            license_activate_site.Url = WebServiceHelper.M_XMLACTIVATIONSERVICEURL;
            // On failure the reason stays in LastError; on success the returned content is saved,
            // so the result also depends on the file write.
            if (!_solo.ActivateInstallationLicenseFile(licenseId, password, license_activate_site, ref license_activation_content))
            {
                // see _solo.LastError
                return false;
            }

            // save license file
            return SaveLicenseFile(license_activation_content);
        }
        
        /// <summary>
        /// Returns a UTC date duration days after today. When extending, positive remaining days
        /// are added. Example: duration 30 with 10 days left gives 40 days from today; with the
        /// license already expired, days remaining are not positive and the result is 30 days from
        /// today.
        /// </summary>
        public DateTime CalculateNewEffectiveEndDate(int duration, bool extendExisting)
        {
            if (duration > 0 & extendExisting)
            {
                var days_remain = (int)EffectiveEndDate.Subtract(DateTime.UtcNow.Date).TotalDays;
                // add any 'days' remaining if positive
                if (days_remain > 0)
                {
                    duration += days_remain;
                }

            }

            return DateTime.UtcNow.Date.AddDays(duration);
        }

        public bool CheckInstallationStatus()
        {
            var lic_site = new XmlActivationService();
            lic_site.Url = WebServiceHelper.M_XMLLICENSEFILESERVICEURL;

            // written as such to catch the error code and delete the license file if needed
            if (!_solo.CheckInstallationStatus(lic_site))
            {
                // Only the revocation codes delete the license file; other failures leave the file
                // in place and just return false.
                if (ShouldLicenseBeRevoked(_solo.LastError.ExtendedErrorNumber))
                {
                    try
                    {
                        _log?.Debug("License should be revoked, deleting license file");
                        // Wrapped in its own try so a failed delete is logged and the method still
                        // returns false rather than throwing.
                        File.Delete(SoloConfiguration.LicenseFilePath);
                    }
                    catch (Exception ex)
                    {
                        _log?.Error("CheckInstallationStatus Failed to delete license file", ex);
                    }
                }

                _log?.Info("License status is false.");

                return false;
            }

            return true;
        }

        public async Task<bool> CheckInstallationStatusAsync()
        {
            // Runs the blocking server call on the thread pool so the caller does not block.
            return await Task.Run(() => CheckInstallationStatus());
        }

        /// <summary>
        /// Deactivates on the server first; the local file is then removed if that succeeded or if
        /// the last error calls for revocation.
        /// </summary>
        public bool Deactivate()
        {
            // try to deactivate on server
            bool deactivated_online = LicenseDeactivateOnServer();

            // update our local license
            return CheckForLocalLicenseRevocation(deactivated_online);
        }

        /// <summary>
        /// ToString calls Validate, which may refresh from the server and rewrite the license file.
        /// </summary>
        public string GetDebuggerDisplay()
        {
            return ToString();
        }

        public void Load()
        {
            // A previous operation's error with this number is kept as a warning before the reload
            // overwrites LastError.
            if (_solo.LastError.ErrorNumber == 9019)
            {
                Warnings = $"Warning: ({_solo.LastError.ErrorNumber}) {_solo.LastError.ErrorString}";
            }

            ReloadLicense();
        }

        /// <summary>
        /// Requests an updated license from a license server and if valid, saves it to the license file
        /// </summary>
        /// <returns>True on success, False on failure</returns>
        public bool RefreshLicense()
        {
            // attempt to update the license
            (bool license_content_refreshed, string license_file_content) = AttemptToRefreshLicenseContentFromServer();
            // Check the refresh responses here, ORDER MATTERS!!!
            // reference https://secure.softwarekey.com/solo/Reference/ErrorCodes
            if (!license_content_refreshed)
            {
                _log?.Debug("License refresh is not OK, checking...");
                // license should be revoked so the license file needs to be deleted
                if (ShouldLicenseBeRevoked(_solo.LastError.ExtendedErrorNumber))
                {
                    // remove license file if one exists
                    _log?.Debug("License should be revoked, deleting license file");
                    // Unlike CheckInstallationStatus, this delete is not inside a try, so an I/O
                    // exception propagates to the caller.
                    File.Delete(SoloConfiguration.LicenseFilePath);
                    return false;
                }

                _log?.Debug("License refresh failed but does not need to be revoked.");
                return false;

            }

            // Check updated file, write if OK.
            if (!SaveLicenseFile(license_file_content))
            {
                _log?.Debug("License saved failed, could not save license file.");
                return false;
            }

            _log?.Info("License refreshed successfully.");
            return true;
        }

        public async Task<bool> RefreshLicenseAsync()
        {
            // The server probe result is stored first; the refresh runs on the thread pool
            // whatever the probe returned.
            IsServerOnline = await IsSoloUpAsync();
            return await Task.Run(() => RefreshLicense());
        }

        public void RefreshLicenseStatus()
        {
            // Refresh and deactivation are enabled only for installations that have an
            // installation ID.
            if (!IsEvaluation)
            {
                RefreshOK = true;
                DeactivateOK = true;
            }
            else
            {
                RefreshOK = false;
                DeactivateOK = false;
            }

            // Validate may refresh and reload the license, so the registration details below are
            // read after it.
            IsLicenseValid = Validate();
            IsValid = IsLicenseValid;

            var registered = new StringBuilder();

            if (!IsEvaluation)
            {
                // Customer fields that are empty or the literal "UNREGISTERED" are skipped.
                // Example: first and last name skipped with company C gives "Registered To: [C]";
                // all three present give "Registered To: First Last [C]".
                if (_solo.Customer.FirstName != string.Empty && _solo.Customer.FirstName != "UNREGISTERED")
                {
                    registered.Append("Registered To: ");
                    registered.Append(_solo.Customer.FirstName);
                }

                if (_solo.Customer.LastName != string.Empty && _solo.Customer.LastName != "UNREGISTERED")
                {
                    // The prefix is added here only when no earlier field wrote it; the following
                    // " " supplies the separating space.
                    if (registered.ToString() == string.Empty)
                    {
                        registered.Append("Registered To:");
                    }

                    registered.Append(" ");
                    registered.Append(_solo.Customer.LastName);
                }

                if (_solo.Customer.CompanyName != string.Empty && _solo.Customer.CompanyName != "UNREGISTERED")
                {
                    if (registered.ToString() == string.Empty)
                    {
                        registered.Append("Registered To:");
                    }

                    registered.Append(" ");
                    registered.Append($"[{_solo.Customer.CompanyName}]");
                }

                if (registered.ToString() != string.Empty)
                {
                    registered.Append(Environment.NewLine);
                }

                // The test-license note is added only for non-evaluation installations.
                if (_solo.IsTestLicense)
                {
                    registered.AppendLine("TEST LICENSE (Deleted at the start of each month.)");
                }
            }

            // The status entry comes first, then a line break and the registration text, which is
            // empty for evaluations.
            StatusText = $"{GenerateLicenseStatusEntry(IsLicenseValid)}{Environment.NewLine}{registered}";
        }

        public void ReloadLicense()
        {
            // A failed load disables refresh and deactivation; for this error number the library's
            // own text is shown and activation is also disabled, otherwise the formatted error
            // string is shown.
            if (!_solo.LoadFile(SoloConfiguration.LicenseFilePath))
            {
                RefreshOK = false;
                DeactivateOK = false;

                if (_solo.LastError.ErrorNumber == 9020)
                {
                    StatusText = _solo.LastError.ErrorString;
                    ActivateOK = false;
                }
                else
                {
                    StatusText = GenerateLicenseErrorString();
                }
            }
            else
            {
                // These values are set before RefreshLicenseStatus, which then sets RefreshOK and
                // DeactivateOK again from IsEvaluation.
                RefreshOK = false;
                DeactivateOK = !IsVolumeLicense;
                RefreshLicenseStatus();
            }
        }

        public override string ToString()
        {
            var str = new StringBuilder();

            // Calls Validate, which may contact the server; the license details are included only
            // when validation passes, otherwise the result is empty.
            if (Validate())
            {
                str.AppendLine($"License ID: {_solo.LicenseID}");
                str.AppendLine($"Installation Name: {_solo.InstallationName}");
                str.Append($"Installation ID: {_solo.InstallationID}");
            }

            return str.ToString();
        }

        /// <summary>
        /// Static and shared by every instance; hidden from debugger variable views.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static WebServiceHelper _webServiceHelper = new();
    }
}
