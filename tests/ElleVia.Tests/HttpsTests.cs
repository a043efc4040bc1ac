using System.Net;
using System.Runtime.InteropServices;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using ElleVia.Extensions;
using ElleVia.NetCoreServer.Client;
using ElleVia.NetCoreServer.Transport.SSL;

namespace ElleVia.Tests;

/// <summary>
/// The only TLS tests of this assembly. The client validates certificates the normal way; the
/// test's own certificate becomes the trusted root through SSL_CERT_FILE.
/// </summary>
public class HttpsTests
{
    private static readonly X509Certificate2 Trusted = MakeCertificate();

    [DllImport("libc")]
    private static extern int setenv(string name, string value, int overwrite);

    static HttpsTests()
    {
        // .NET on Linux reads SSL_CERT_FILE from the native environment once per process, at its
        // first certificate validation; Environment.SetEnvironmentVariable does not reach it. It is
        // set here, before this class's first TLS use.
        var file = Path.Combine(Path.GetTempPath(), $"ellevia-tests-root-{Environment.ProcessId}.pem");
        File.WriteAllText(file, Trusted.ExportCertificatePem());
        setenv("SSL_CERT_FILE", file, 1);
        AppDomain.CurrentDomain.ProcessExit += (_, _) => File.Delete(file);
    }

    private static X509Certificate2 MakeCertificate()
    {
        using var key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        var request = new CertificateRequest("CN=127.0.0.1", key, HashAlgorithmName.SHA256);
        var names = new SubjectAlternativeNameBuilder();
        names.AddIpAddress(IPAddress.Loopback);
        request.CertificateExtensions.Add(names.Build());
        return request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(1));
    }

    private static string Get(X509Certificate2 certificate)
    {
        using var server = new TestHttpServer(_ => "HTTP/1.1 200 OK\r\nX-Id: s\r\nContent-Length: 6\r\n\r\nsecure", certificate);
        DIExtensions.SetModelT<HttpsClient>(() => new HttpsClient(new SslContext(SslProtocols.Tls12 | SslProtocols.Tls13), "127.0.0.1", server.Port));
        return HttpTests.Await((ok, fail) => HttpsClient.SendGetRequest("/file"u8, ok, fail));
    }

    [Fact]
    public void Get_over_tls_reads_the_response_when_the_certificate_is_trusted()
    {
        Assert.Equal("200|s|secure", Get(Trusted));
    }

    [Fact]
    public void Head_over_tls_ends_at_its_header_while_the_server_keeps_the_connection_open()
    {
        using var server = new TestHttpServer(_ => "HTTP/1.1 200 OK\r\nContent-Length: 42\r\nX-Id: h\r\n\r\n", Trusted);
        DIExtensions.SetModelT<HttpsClient>(() => new HttpsClient(new SslContext(SslProtocols.Tls12 | SslProtocols.Tls13), "127.0.0.1", server.Port));
        Assert.Equal("200|h|", HttpTests.Await((ok, fail) => HttpsClient.SendHeadRequest("/file"u8, ok, fail)));
    }

    [Fact]
    public void Untrusted_certificate_fails_the_connection()
    {
        Assert.Equal("error: Failed to connect to the server.", Get(MakeCertificate()));
    }
}
