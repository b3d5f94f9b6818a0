// Stand-in for SoftwareKey's SOLO Server licence service, which cannot be had here. It listens on
// 127.0.0.1 only and holds no licences and no installations, so it refuses every request: an
// activation with result code 5009 (licence ID or password not recognised), a refresh, status check
// or deactivation with 5015 (installation ID not recognised). A GET answers 200 so that an
// availability check sees it. Usage: SoloServer [port] (default 5090).
using System.Net;
using System.Text;
using System.Xml.Linq;

int port = args.Length > 0 ? int.Parse(args[0]) : 5090;
using var server = new SoloServerStandIn(port);
Console.WriteLine($"SOLO Server stand-in listening on http://127.0.0.1:{port}");
await Task.Delay(Timeout.Infinite);

public sealed class SoloServerStandIn : IDisposable
{
    private readonly HttpListener _listener = new();

    public SoloServerStandIn(int port)
    {
        _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        _listener.Start();
        _ = Task.Run(ServeAsync);
    }

    public void Dispose() => _listener.Close();

    private async Task ServeAsync()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = await _listener.GetContextAsync();
            }
            catch (Exception) when (!_listener.IsListening)
            {
                return;
            }

            using var response = context.Response;
            string answer = "SOLO Server stand-in";
            if (context.Request.HttpMethod == "POST")
            {
                try
                {
                    var request = XElement.Load(context.Request.InputStream);
                    // No licence matches an ID and password, and no installation ID is known.
                    int code = request.Name.LocalName == "ActivateInstallationLicenseFile" ? 5009 : 5015;
                    answer = new XElement("Response", new XElement("ResultCode", code)).ToString();
                    response.ContentType = "text/xml";
                }
                catch (System.Xml.XmlException)
                {
                    response.StatusCode = 400;
                    answer = "Malformed request";
                }
            }

            byte[] body = Encoding.UTF8.GetBytes(answer);
            response.OutputStream.Write(body);
        }
    }
}
