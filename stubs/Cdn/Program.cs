// Stands in for the resource CDN: an HTTPS static-file server on 127.0.0.1. At start it makes a
// self-signed certificate for 127.0.0.1 and localhost and writes it (PEM) to a file, so a run can
// trust it through SSL_CERT_FILE. GET /a/b returns <folder>/a/b with 200 and Content-Length, or
// 404; other methods get 405.
//
// Usage: Cdn <port> <folder> <cert.pem>   (port 0 picks a free one; the chosen port is printed)
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

if (args.Length < 3 || !int.TryParse(args[0], out int port) || !Directory.Exists(args[1]))
{
    Console.Error.WriteLine("usage: Cdn <port> <folder> <cert.pem>");
    return 2;
}

string root = Path.GetFullPath(args[1]);
X509Certificate2 certificate = MakeCertificate();
File.WriteAllText(args[2], certificate.ExportCertificatePem() + "\n");

var listener = new TcpListener(IPAddress.Loopback, port);
listener.Start();
Console.WriteLine($"serving {root} on https://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}/, certificate in {Path.GetFullPath(args[2])}");

while (true)
{
    TcpClient client = await listener.AcceptTcpClientAsync();
    _ = Task.Run(() => Serve(client));
}

static X509Certificate2 MakeCertificate()
{
    using RSA key = RSA.Create(2048);
    var request = new CertificateRequest("CN=localhost", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
    var names = new SubjectAlternativeNameBuilder();
    names.AddDnsName("localhost");
    names.AddIpAddress(IPAddress.Loopback);
    request.CertificateExtensions.Add(names.Build());
    request.CertificateExtensions.Add(new X509BasicConstraintsExtension(false, false, 0, true));
    request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.DigitalSignature | X509KeyUsageFlags.KeyEncipherment, true));
    request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
    DateTimeOffset now = DateTimeOffset.UtcNow;
    return request.CreateSelfSigned(now.AddDays(-1), now.AddDays(30));
}

async Task Serve(TcpClient client)
{
    try
    {
        using (client)
        using (var tls = new SslStream(client.GetStream()))
        {
            await tls.AuthenticateAsServerAsync(certificate);
            // Requests on one connection are answered in turn until the client closes it.
            while (await ReadHeader(tls) is string header)
            {
                string[] requestLine = header.Split("\r\n")[0].Split(' ');
                string method = requestLine[0];
                string target = requestLine.Length > 1 ? requestLine[1] : "/";
                string? file = method == "GET" ? Resolve(target) : null;
                int status = method != "GET" ? 405 : file == null ? 404 : 200;
                byte[] body = status == 200 ? await File.ReadAllBytesAsync(file!) : Encoding.ASCII.GetBytes(status == 404 ? "Not Found" : "Method Not Allowed");
                string reason = status switch { 200 => "OK", 404 => "Not Found", _ => "Method Not Allowed" };
                string head = $"HTTP/1.1 {status} {reason}\r\nContent-Type: {(status == 200 ? "application/octet-stream" : "text/plain")}\r\nContent-Length: {body.Length}\r\n\r\n";
                await tls.WriteAsync(Encoding.ASCII.GetBytes(head));
                await tls.WriteAsync(body);
                await tls.FlushAsync();
                Console.WriteLine($"{method} {target} {status} {body.Length}");
            }
        }
    }
    catch (Exception ex) when (ex is IOException or SocketException or System.Security.Authentication.AuthenticationException)
    {
        Console.WriteLine($"connection error: {ex.Message}");
    }
}

// The file under the served folder that the request path names, or null.
string? Resolve(string target)
{
    string path = Uri.UnescapeDataString(target.Split('?', '#')[0]).TrimStart('/');
    string full = Path.GetFullPath(Path.Combine(root, path));
    bool inside = full.StartsWith(root.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar, StringComparison.Ordinal);
    return inside && File.Exists(full) ? full : null;
}

// The request head up to its blank line, or null when the connection ends first. Requests carry
// no body here.
static async Task<string?> ReadHeader(Stream stream)
{
    var head = new List<byte>();
    byte[] one = new byte[1];
    while (head.Count < 65536)
    {
        if (await stream.ReadAsync(one) == 0) return null;
        head.Add(one[0]);
        int n = head.Count;
        if (n >= 4 && head[n - 4] == '\r' && head[n - 3] == '\n' && head[n - 2] == '\r' && head[n - 1] == '\n')
            return Encoding.ASCII.GetString(head.ToArray());
    }
    return null;
}
