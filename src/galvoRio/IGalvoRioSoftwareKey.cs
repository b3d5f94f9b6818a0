using System.ComponentModel;

namespace galvoRio
{
    /// <summary>
    /// Interface to SoftwareKey license manager
    /// </summary>
    public interface IGalvoRioSoftwareKey
    {
        #region Properties
        /// <summary>Gets/sets activation ok</summary>
        /// <value>Boolean indicates activation is OK</value>
        bool ActivateOK { get; set; }
        /// <summary>Gets/sets deactivation ok</summary>
        /// <value>Boolean indicates deactivation is OK</value>
        bool DeactivateOK { get; set; }
        /// <summary>Gets/sets if license is valid</summary>
        /// <value>Boolean indicates if the licenses is valid</value>
        bool IsLicenseValid { get; set; }
        /// <summary>
        /// Gets the flag indicating if a license refresh attempt is due per LicenseRefreshIntervalInMinutes
        /// </summary>
        /// <value>Boolean indicates if a license refresh attempt is due</value>
        bool IsRefreshLicenseAttemptDue { get; }
        /// <summary>
        /// Gets the flag indicating whether the license server is up or down
        /// </summary>
        /// <value>Boolean indicates if the server is online or offline</value>
        bool IsServerOnline { get; }
        /// <summary>
        /// Gets the flag indicating if the license is valid
        /// </summary>
        /// <value>Boolean indicates if the licenses is valid</value>
        bool IsValid { get; }
        /// <summary>
        /// Gets the license type
        /// </summary>
        /// <value>Type of license</value>
        LicenseTypes LicenseType { get; }
        /// <summary>
        /// Gets the server refresh license result
        /// </summary>
        /// <value>Boolean indicates status result of server refresh license</value>
        bool RefreshOK { get; }
        /// <summary>
        /// Gets the status text which can be reported to the user
        /// </summary>
        /// <value>String status message</value>
        string StatusText { get; }
        /// <summary>
        /// Gets the string to give warnings as appropriate.
        /// </summary>
        /// <value>String warnings when issued</value>
        string Warnings { get; }
        #endregion
        #region Functions
        /// <summary>Check installation status</summary>
        /// <returns>Boolean indicating valid installation status</returns>
        bool CheckInstallationStatus();
        /// <summary>
        /// Deactivates a license stored in the user's profile.
        /// </summary>
        /// <returns>
        /// This function returns true if the operation is successful and false if the operation fails. 
        /// </returns>
        bool Deactivate();
        /// <summary>Refresh the license</summary>
        /// <remarks>See asynchronous to refresh periodically</remarks>
        /// <returns>Boolean signifying pass/fail</returns>
        bool RefreshLicense();
        /// <summary>Refresh/ get a new license from server</summary>
        /// <remarks>Call this function periodically to stay current with the server status</remarks>
        /// <returns>Boolean signifying pass/fail</returns>
        Task<bool> RefreshLicenseAsync();
        #endregion
    }
    /// <summary>
    /// Enumeration list of possible license modes
    /// </summary>
    public enum LicenseTypes
    {
        /// <summary>
        /// The Description text is the user-facing name of each type; changing it changes what
        /// users see, not the numeric value.
        /// </summary>
        [Description("None")]
        Unlicensed = 0,
        /// <summary>
        /// Numeric values are explicit and not contiguous, so code that stores or compares them
        /// relies on these exact numbers; renumbering breaks stored or compared values.
        /// </summary>
        [Description("Full Non-expiring")]
        FullNonExpiring = 1,
        [Description("Full Subscription")]
        Subscription = 2,
        /// <summary>
        /// TimeLimited and TimeLimitedSubscription use 10 and 11, leaving a gap after Subscription,
        /// so do not assume the values are sequential.
        /// </summary>
        [Description("Time Limited")]
        TimeLimited = 10,
        [Description("Subscription - Time Limited")]
        TimeLimitedSubscription = 11,
        [Description("Evaluation")]
        Evaluation = 20,
    }
    /// <summary>
    /// Enumeration list of possible result codes
    /// </summary>
    public enum WebServiceResultCodes
    {
        /// <summary>
        /// These values are compared against numeric result codes returned by the web service, so
        /// each must match the service's number exactly.
        /// </summary>
        InvalidProductID = 5010, //the product ID is not recognized as a primary key in Account Master.
        InvalidProductVersion = 5011, //the product version is not recognized for the product.
        InvalidTrialLicense = 5012, //the trial license is not valid for this installation.
        UnexpectedLicenseRevocation = 5013, //the license was revoked on the server.
        /// <summary>
        /// An installation ID the service does not recognise.
        /// </summary>
        InvalidInstallationID = 5015,
        DeactivatedInstallation = 5016, //the installation ID indicates that the account has been deactivated.
        /// <summary>
        /// Any status outside the allowed set yields this code.
        /// </summary>
        InvalidLicenseStatus = 5017, //the license status is not one of the allowed values.
    }
}
