using com.softwarekey.Client.Licensing;

using System.ComponentModel;

using galvoRio;

using twLogging;

namespace galvoRio.Utils
{
    /// <summary>
    /// Utility class for common operations to license package
    /// </summary>
    internal static class Utility
    {
        /// <summary>
        /// Checks if the network connection is up
        /// </summary>
        /// <remarks>
        /// If the network connection is up, it does not mean that the server is available.
        /// Need to use IsServiceAvailableAsync to pinpoint the availability.
        /// </remarks>
        /// <param name="log">Pre-existing ITWLog implementation</param>
        /// <returns>True if the connection seems OK</returns>
        internal static bool IsInternetAvailable(ITWLog? log = null)
        {
            try
            {
                // The result only says some interface is up, not that the internet or the licence
                // server is reachable.
                return System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable();
            }
            catch (Exception ex)
            {
                // Failure to query the adapters is treated as offline so callers never see an
                // exception.
                log?.Error("Failed to check if the network is available", ex);
                return false;
            }
        }
        /// <summary>
        /// Tests if a connection to the specified server can be established
        /// </summary>
        /// <param name="http_location">Location of the server</param>
        /// <param name="log">Pre-existing ITWLog implementation</param>
        /// <returns>True if the service responds</returns>
        internal static async Task<bool> IsServiceAvailableAsync(string http_location, ITWLog? log = null)
        {
            // A machine with no usable network interface returns false here without attempting the
            // request, so no HTTP call or timeout is spent.
            if (!IsInternetAvailable(log))
                return false;

            // The client is created and disposed per call, so each check opens its own connection
            // and nothing is shared between checks.
            using var client = new HttpClient();

            try
            {
                var response = await client.GetAsync(http_location);
                // Any non-2xx reply, such as 404 or 503, counts as unavailable even though the
                // server answered.
                return response.IsSuccessStatusCode;
            }
            catch (Exception ex)
            {
                // Unreachable hosts, bad URLs and timeouts all end here and are reported as
                // unavailable rather than thrown to the caller.
                log?.Error("Failed to connect to " + http_location, ex);
                return false;
            }
        }
        /// <summary>
        /// Translate number to a LicenseTypes enumeration
        /// </summary>
        /// <param name="lic">A License model</param>
        /// <returns>A friendly 'mapped' version of the Trigger code</returns>
        internal static LicenseTypes DetermineLicenseType(this License lic)
        {
            // Several trigger codes share one licence type; any code not listed, including 0, maps
            // to Unlicensed. TimeLimitedSubscription is never produced by this mapping.
            return lic.TriggerCode switch
            {
                1 or 6 or 18 => LicenseTypes.FullNonExpiring,
                28 => LicenseTypes.Subscription,
                10 or 11 or 29 => LicenseTypes.TimeLimited,
                _ => LicenseTypes.Unlicensed,
            };
        }
        /// <summary>
        /// Returns boolean if null or empty string
        /// </summary>
        /// <param name="str">String to test</param>
        /// <returns>True or false.</returns>
        internal static bool IsNullOrEmpty(this string str)
        {
            // Calling this on a null reference is allowed because it is an extension method; it
            // returns true.
            return string.IsNullOrEmpty(str);
        }
    }
}
