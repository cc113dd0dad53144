// Stand-in for the MES web service (a server that commands other machines): a SOAP 1.1 endpoint on
// 127.0.0.1 for the two operations of the PCServiceSoap contract. It answers each call from its
// arguments and commands nothing. Run: dotnet Mes.dll <port>; the service is at http://127.0.0.1:<port>/PCService.asmx
using System.Net;
using System.Text;
using System.Xml.Linq;

XNamespace soap = "http://schemas.xmlsoap.org/soap/envelope/";
XNamespace tempuri = "http://tempuri.org/";
var listener = new HttpListener();
listener.Prefixes.Add($"http://127.0.0.1:{args[0]}/");
listener.Start();
Console.WriteLine($"listening on 127.0.0.1:{args[0]}");
while (true)
{
    var context = listener.GetContext();
    var call = XDocument.Load(context.Request.InputStream).Root!.Element(soap + "Body")!.Elements().First();
    string Arg(string name) => (string)call.Element(tempuri + name) ?? "";
    string result = call.Name.LocalName switch
    {
        "CreateWorkOrderIssue" => $"OK: work order {Arg("WorkOrderNo")} of {Arg("Corp")} issued",
        "CreateFQCPrint" => $"OK: carton {Arg("CartonBarcode")} of work order {Arg("WorkOrderNo")} ({Arg("Corp")}/{Arg("GroupCode")}, {Arg("Date")}) packed at {Arg("PackingWeight")}",
        _ => null,
    };
    Console.WriteLine($"{call.Name.LocalName}: {result}");
    var answer = result == null
        ? new XElement(soap + "Fault", new XElement("faultcode", "soap:Client"), new XElement("faultstring", "unknown operation " + call.Name.LocalName))
        : new XElement(tempuri + call.Name.LocalName + "Response", new XElement(tempuri + call.Name.LocalName + "Result", result));
    var bytes = Encoding.UTF8.GetBytes(new XDocument(new XElement(soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", soap), new XElement(soap + "Body", answer))).ToString());
    context.Response.StatusCode = result == null ? 500 : 200;
    context.Response.ContentType = "text/xml; charset=utf-8";
    context.Response.OutputStream.Write(bytes);
    context.Response.Close();
}
