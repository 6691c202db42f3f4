// Stand-in for the wsTestProtocol SOAP web service (wsTestProtocol.asmx) that Medusa.exe calls.
// It is not that service: it serves only AddTestProtocol, checks the login against the user name
// and password it was started with, and stores each accepted record in a numbered folder.
// Start: dotnet run --project stubs/TestProtocolService -- PORT USER PASSWORD STOREDIR
using System.Net;
using System.Text;
using System.Xml.Linq;

string port = args[0], user = args[1], password = args[2], storeDir = args[3];
const string ServicePath = "/public/webservices/interface/wsTestProtocol.asmx";
XNamespace tempuri = "http://tempuri.org/";
XNamespace soap = "http://schemas.xmlsoap.org/soap/envelope/";
string[] recordFields = { "p_strEquipmentNo", "p_datTestDate", "p_strTestEquipmentNo", "p_strComment", "p_strStatus",
    "p_strTestPerformedBy", "p_strWorkOrderNo", "p_strWSCallerID", "p_strUserName" };

Directory.CreateDirectory(storeDir);
var listener = new HttpListener();
listener.Prefixes.Add($"http://+:{port}/");
listener.Start();
Console.WriteLine($"wsTestProtocol stand-in listening on port {port}, storing in {storeDir}");

while (true)
{
    var context = listener.GetContext();
    var request = context.Request;
    // A proxy sends the absolute URL in the request line; only its path is looked at.
    string rawUrl = request.RawUrl ?? "";
    string path = Uri.TryCreate(rawUrl, UriKind.Absolute, out var absolute) ? absolute.AbsolutePath : rawUrl.Split('?')[0];
    if (request.HttpMethod != "POST" || !path.EndsWith(ServicePath))
    {
        Console.WriteLine($"{request.HttpMethod} {rawUrl}: 404");
        context.Response.StatusCode = 404;
        context.Response.Close();
        continue;
    }
    var call = XDocument.Load(request.InputStream).Descendants(tempuri + "AddTestProtocol").First();
    string Value(string name) => (string?)call.Element(tempuri + name) ?? "";

    string message = "";
    if (Value("p_strUserName") != user || Value("p_strPassword") != password)
        message = "Wrong username or password";
    else if (Value("p_strWSCallerID").Length == 0)
        message = "Missing value in p_strWSCallerID";
    else if (Value("p_strEquipmentNo").Length == 0)
        message = "Missing value in equipment number";
    else
    {
        int number = 1;
        while (Directory.Exists(Path.Combine(storeDir, number.ToString())))
            number++;
        string folder = Directory.CreateDirectory(Path.Combine(storeDir, number.ToString())).FullName;
        File.WriteAllLines(Path.Combine(folder, "record.txt"), recordFields.Select(name => $"{name}: {Value(name)}"));
        // Each row of the DataTable's diffgram holds strFileName and a base64 binArray.
        foreach (var row in call.Descendants("strFileName").Select(name => name.Parent!))
        {
            try
            {
                File.WriteAllBytes(Path.Combine(folder, (string)row.Element("strFileName")!),
                    Convert.FromBase64String((string?)row.Element("binArray") ?? ""));
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                message = "Error trying to save attached file";
            }
        }
    }
    Console.WriteLine($"AddTestProtocol from {Value("p_strUserName")}: {(message.Length == 0 ? "stored" : message)}");

    var reply = new XDocument(new XElement(soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", soap),
        new XElement(soap + "Body", new XElement(tempuri + "AddTestProtocolResponse",
            new XElement(tempuri + "AddTestProtocolResult", message.Length == 0 ? "true" : "false"),
            new XElement(tempuri + "p_strReturnMessage", message)))));
    byte[] body = new UTF8Encoding(false).GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?>" + reply.ToString(SaveOptions.DisableFormatting));
    context.Response.ContentType = "text/xml; charset=utf-8";
    context.Response.ContentLength64 = body.Length;
    context.Response.OutputStream.Write(body);
    context.Response.Close();
}
