// Stand-in for SoftwareKey's PLUS5 .NET client library, which no package registry serves: only the
// members this project calls. Its four service calls post a small XML request to the service
// object's Url and read the result code from the answer (see stubs/SoloServer). No key exists
// here to verify a licence server's signature, so LoadFile refuses every licence file.
using System.Text;
using System.Xml.Linq;

namespace com.softwarekey.Client.Licensing
{
    using com.softwarekey.Client.WebService.XmlActivationService;
    using com.softwarekey.Client.WebService.XmlLicenseFileService;

    public class License
    {
        private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(30) };

        /// <summary>
        /// The encryption key and the encrypted and signed flags are ignored here, while PLUS5 uses
        /// them to decrypt the licence file and check its signature.
        /// </summary>
        public License(string encryptionKey, bool isEncrypted, bool isSigned, int thisProductID,
                       string thisProductVersion, List<SystemIdentifierAlgorithm> algorithms)
        {
            ThisProductID = thisProductID;
            ThisProductVersion = thisProductVersion;
            CurrentIdentifiers = algorithms.SelectMany(a => a.GetIdentifiers()).ToList();
        }

        public int ThisProductID { get; }
        public string ThisProductVersion { get; }
        public LicenseError LastError { get; set; } = new(0, null);
        public int ProductID { get; private set; }
        public int LicenseID { get; private set; }
        public string InstallationID { get; private set; } = string.Empty;
        public string InstallationName { get; private set; } = string.Empty;
        public int TriggerCode { get; set; }
        public bool IsTestLicense { get; private set; }
        public DateTime EffectiveStartDate { get; private set; }
        public DateTime EffectiveEndDate { get; set; }
        public DateTime SignatureDate { get; set; }
        public LicenseProductOption ProductOption { get; } = new();
        public Customer Customer { get; } = new();
        public List<SystemIdentifier> AuthorizedIdentifiers { get; } = new();
        public List<SystemIdentifier> CurrentIdentifiers { get; }

        public bool LoadFile(string path)
        {
            if (!File.Exists(path))
            {
                LastError = new LicenseError(9200, null);
                return false;
            }

            try
            {
                File.ReadAllText(path);
                LastError = new LicenseError(9012, null);
            }
            catch (Exception ex)
            {
                LastError = new LicenseError(9012, ex);
            }

            return false;
        }

        public bool ActivateInstallationLicenseFile(int licenseID, string password, XmlActivationService service,
                                                    ref string licenseContent)
        {
            return Call(service.Url, "ActivateInstallationLicenseFile", ref licenseContent,
                        new XElement("LicenseID", licenseID), new XElement("Password", password));
        }

        public bool RefreshLicense(XmlLicenseFileService service, ref string licenseContent)
        {
            return Call(service.Url, "RefreshLicense", ref licenseContent, new XElement("InstallationID", InstallationID));
        }

        public bool DeactivateInstallation(XmlActivationService service)
        {
            string unused = string.Empty;
            return Call(service.Url, "DeactivateInstallation", ref unused, new XElement("InstallationID", InstallationID));
        }

        public bool CheckInstallationStatus(XmlActivationService service)
        {
            string unused = string.Empty;
            return Call(service.Url, "CheckInstallationStatus", ref unused, new XElement("InstallationID", InstallationID));
        }

        /// <summary>Posts one request; result code 1 is success and carries the licence content.</summary>
        private bool Call(string url, string action, ref string licenseContent, params XElement[] fields)
        {
            var request = new XElement(action, new XElement("ProductID", ThisProductID), fields);
            int code;
            XElement answer;
            try
            {
                using var message = new HttpRequestMessage(HttpMethod.Post, url)
                {
                    Content = new StringContent(request.ToString(), Encoding.UTF8, "text/xml")
                };
                // Requests go out as plain XML through a blocking HttpClient.Send, where PLUS5
                // calls the SOAP web services at these addresses.
                using var response = Http.Send(message);
                response.EnsureSuccessStatusCode();
                answer = XElement.Load(response.Content.ReadAsStream());
                code = (int)answer.Element("ResultCode");
            }
            catch (Exception ex)
            {
                LastError = new LicenseError(9101, ex);
                return false;
            }

            if (code != 1)
            {
                LastError = new LicenseError(9102, null)
                {
                    ExtendedErrorNumber = code, ErrorString = LicenseError.GetWebServiceErrorMessage(code)
                };
                return false;
            }

            LastError = new LicenseError(0, null);
            licenseContent = (string)answer.Element("LicenseFile") ?? string.Empty;
            return true;
        }
    }

    public class LicenseError
    {
        public LicenseError(int errorNumber, Exception innerException)
        {
            ErrorNumber = errorNumber;
            InnerException = innerException;
            ErrorString = errorNumber switch
            {
                0 => "No error.",
                9012 => "The licence file's signature could not be verified.",
                9013 => "The system clock has been set back.",
                9014 => "The licence is for another product.",
                9015 => "The licence is not authorised for this system.",
                9101 => "The licence service could not be reached.",
                9200 => "The licence file was not found.",
                9201 => "The licence file could not be saved.",
                _ => $"Licence error {errorNumber}."
            };
        }

        public int ErrorNumber { get; }
        public int ExtendedErrorNumber { get; internal set; }
        public string ErrorString { get; internal set; }
        public Exception InnerException { get; }

        public static string GetWebServiceErrorMessage(int resultCode)
        {
            return resultCode switch
            {
                5009 => "The license ID or password was not recognised.",
                5015 => "The installation ID was not recognised.",
                _ => $"The licence service refused the request (result code {resultCode})."
            };
        }

        public override string ToString()
        {
            return InnerException is null ? ErrorString : $"{ErrorString} ({InnerException.Message})";
        }
    }

    public class LicenseProductOption
    {
        public enum ProductOptionType { ftNone, ftVolume, ftDownload }

        public ProductOptionType OptionType { get; set; }
    }

    public class Customer
    {
        public string FirstName { get; set; } = string.Empty;
        public string LastName { get; set; } = string.Empty;
        public string CompanyName { get; set; } = string.Empty;
    }

    public record SystemIdentifier(string Type, string Value);

    public abstract class SystemIdentifierAlgorithm
    {
        public abstract List<SystemIdentifier> GetIdentifiers();
    }

    public class ComputerNameIdentifierAlgorithm : SystemIdentifierAlgorithm
    {
        public override List<SystemIdentifier> GetIdentifiers() => new() { new("ComputerName", Environment.MachineName) };
    }

    public class LicenseIDIdentifierAlgorithm
    {
        public List<SystemIdentifier> GetIdentifier(int licenseID) => new() { new("LicenseID", licenseID.ToString()) };
    }

    public abstract class SystemValidation
    {
        public LicenseError LastError { get; protected set; } = new(0, null);

        public abstract bool Validate();

        protected bool Fail(int errorNumber)
        {
            LastError = new LicenseError(errorNumber, null);
            return false;
        }
    }

    /// <summary>Fails when the clock reads earlier than the latest time it was seen.</summary>
    public class SystemClockValidation : SystemValidation
    {
        private static DateTime _latestSeen = DateTime.MinValue;

        public override bool Validate()
        {
            DateTime now = DateTime.UtcNow;
            if (now < _latestSeen)
            {
                return Fail(9013);
            }

            _latestSeen = now;
            return true;
        }
    }

    public class LicenseProductValidation(License license, int productID) : SystemValidation
    {
        public override bool Validate() => license.ProductID == productID || Fail(9014);
    }

    /// <summary>Counts the authorised identifiers found among the current ones; -1 requires them all.</summary>
    public class SystemIdentifierValidation(List<SystemIdentifier> authorized, List<SystemIdentifier> current,
                                            int requiredMatches) : SystemValidation
    {
        public int RequiredMatches { get; set; } = requiredMatches;

        public override bool Validate() => Validate(null);

        public bool Validate(string type)
        {
            var wanted = authorized.Where(a => type is null || a.Type == type).ToList();
            int required = RequiredMatches < 0 ? wanted.Count : RequiredMatches;
            return wanted.Count(current.Contains) >= required || Fail(9015);
        }
    }
}

namespace com.softwarekey.Client.WebService.XmlActivationService
{
    public class XmlActivationService
    {
        public string Url { get; set; }
    }
}

namespace com.softwarekey.Client.WebService.XmlLicenseFileService
{
    public class XmlLicenseFileService
    {
        public string Url { get; set; }
    }
}
