namespace galvoRio;

/// <summary>
/// Addresses of the licence service, read from the environment variable SOLO_SERVER_URL; unset, SoftwareKey's public server.
/// </summary>
internal class WebServiceHelper
{
    internal static string ServiceAddress =>
        Environment.GetEnvironmentVariable("SOLO_SERVER_URL") ?? "https://secure.softwarekey.com/solo";

    internal string M_XMLACTIVATIONSERVICEURL => ServiceAddress + "/webservices/XmlActivationService.asmx";
    internal string M_XMLLICENSEFILESERVICEURL => ServiceAddress + "/webservices/XmlLicenseFileService.asmx";
}
