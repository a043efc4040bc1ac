using System.Collections.Concurrent;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using ElleVia.Extensions;
using ElleVia.Model;
using HttpClient = ElleVia.NetCoreServer.Client.HttpClient;

namespace ElleVia.Tests;

/// <summary>
/// A small HTTP/1.1 server on 127.0.0.1 for the tests: one request per connection, recorded, and
/// answered with the text the test gives for it; with a certificate it speaks TLS. An answer
/// without Content-Length is ended by closing the connection; otherwise the client closes it.
/// </summary>
internal sealed class TestHttpServer : IDisposable
{
    private readonly TcpListener listener = new(IPAddress.Loopback, 0);
    private readonly Func<string, string> answer;
    private readonly X509Certificate2? certificate;
    public readonly ConcurrentQueue<string> Requests = new();

    public TestHttpServer(Func<string, string> answer, X509Certificate2? certificate = null)
    {
        this.answer = answer;
        this.certificate = certificate;
        listener.Start();
        _ = Accept();
    }

    public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

    private async Task Accept()
    {
        while (true)
        {
            try
            {
                _ = Serve(await listener.AcceptTcpClientAsync());
            }
            catch
            {
                return;
            }
        }
    }

    private async Task Serve(System.Net.Sockets.TcpClient connection)
    {
        using (connection)
        {
            try
            {
                Stream stream = connection.GetStream();
                if (certificate != null)
                {
                    var tls = new SslStream(stream);
                    await tls.AuthenticateAsServerAsync(certificate);
                    stream = tls;
                }

                var request = await ReadRequest(stream);
                Requests.Enqueue(request);
                var reply = answer(request);
                await stream.WriteAsync(Encoding.UTF8.GetBytes(reply));
                if (reply.Contains("Content-Length"))
                    _ = await stream.ReadAsync(new byte[1]);
            }
            catch
            {
            }
        }
    }

    private static async Task<string> ReadRequest(Stream stream)
    {
        var data = new List<byte>();
        var piece = new byte[4096];
        while (true)
        {
            var text = Encoding.UTF8.GetString(data.ToArray());
            var end = text.IndexOf("\r\n\r\n", StringComparison.Ordinal);
            var length = Regex.Match(text, @"Content-Length: (\d+)", RegexOptions.IgnoreCase);
            if (end >= 0 && (!length.Success || data.Count >= end + 4 + int.Parse(length.Groups[1].Value)))
                return text;

            var n = await stream.ReadAsync(piece);
            if (n == 0)
                return text;
            data.AddRange(piece.AsSpan(0, n));
        }
    }

    public void Dispose() => listener.Stop();
}

public class HttpTests
{
    /// <summary>
    /// Runs one of the clients' static send helpers and waits for its response or error.
    /// </summary>
    internal static string Await(Func<Action<ResponseModel>, Action<string>, long> send)
    {
        var done = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
        send(r => done.TrySetResult($"{r.Status}|{HttpModelTests.Header(r, "X-Id")}|{Encoding.UTF8.GetString(r.BodySpan)}"),
            e => done.TrySetResult("error: " + e));
        Assert.True(done.Task.Wait(5000), "timed out");
        return done.Task.Result;
    }

    private static string Answer(string request)
    {
        var body = request[(request.IndexOf("\r\n\r\n", StringComparison.Ordinal) + 4)..];
        return request.Split(' ')[1] switch
        {
            "/hello" => "HTTP/1.1 200 OK\r\nX-Id: g\r\nContent-Length: 2\r\n\r\nhi",
            "/echo" => $"HTTP/1.1 201 Created\r\nX-Id: p\r\nContent-Length: {body.Length}\r\n\r\n{body}",
            "/until-close" => "HTTP/1.1 200 OK\r\n\r\nrest",
            _ => "HTTP/1.1 404 Not Found\r\nContent-Length: 0\r\n\r\n"
        };
    }

    [Fact]
    public void Get_post_and_not_found_are_read_back_from_a_local_server()
    {
        using var server = new TestHttpServer(Answer);
        DIExtensions.SetModelT<HttpClient>(() => new HttpClient("127.0.0.1", server.Port));

        Assert.Equal("200|g|hi", Await((ok, fail) => HttpClient.SendGetRequest("/hello"u8, ok, fail)));
        Assert.Equal("201|p|{\"a\":1}", Await((ok, fail) => HttpClient.SendPostRequest("/echo"u8, "application/json"u8, "{\"a\":1}"u8, ok, fail)));
        Assert.Equal("404||", Await((ok, fail) => HttpClient.SendGetRequest("/missing".AsSpan(), ok, fail)));
        // No Content-Length: the body is what arrived before the server closed.
        Assert.Equal("200||rest", Await((ok, fail) => HttpClient.SendGetRequest("/until-close"u8, ok, fail)));

        // The Host header is added to the finished request, ahead of its body.
        Assert.Contains("POST /echo HTTP/1.1\r\nContent-Type: application/json\r\nContent-Length: 7\r\nHost: 127.0.0.1\r\n\r\n{\"a\":1}", server.Requests);
    }

    [Fact]
    public void Head_response_ends_at_its_header_while_the_server_keeps_the_connection_open()
    {
        // The Content-Length is what a GET would carry; no body follows, and the server keeps the
        // connection open until the client closes it.
        using var server = new TestHttpServer(_ => "HTTP/1.1 200 OK\r\nContent-Length: 42\r\nX-Id: h\r\n\r\n");
        DIExtensions.SetModelT<HttpClient>(() => new HttpClient("127.0.0.1", server.Port));

        Assert.Equal("200|h|", Await((ok, fail) => HttpClient.SendHeadRequest("/hello"u8, ok, fail)));
    }
}
