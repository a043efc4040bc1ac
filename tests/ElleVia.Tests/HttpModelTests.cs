using System.Runtime.CompilerServices;
using System.Text;
using ElleVia.Extensions;
using ElleVia.Model;
using HttpClient = ElleVia.NetCoreServer.Client.HttpClient;

namespace ElleVia.Tests;

public class HttpModelTests
{
    [ModuleInitializer]
    internal static void RegisterHttpPools()
    {
        DIExtensions.SetModelT<RequestModel>();
        DIExtensions.SetModelT<ResponseModel>();
    }

    /// <summary>
    /// Feeds bytes to a client that never connects, the way its receive path does, and records
    /// what it reports.
    /// </summary>
    private static List<string> Feed(IEnumerable<byte[]> pieces)
    {
        var seen = new List<string>();
        var client = new HttpClient("127.0.0.1", 1)
        {
            OnResponse = r => seen.Add($"{r.Status} {Encoding.UTF8.GetString(r.StatusPhraseSpan)}|{Header(r, "X-Id")}|{Encoding.UTF8.GetString(r.BodySpan)}"),
            OnResponseError = (_, e) => seen.Add(e)
        };
        foreach (var piece in pieces)
            client.OnReceived(piece, 0, piece.Length);
        return seen;
    }

    internal static string Header(ResponseModel response, string name)
    {
        for (var i = 0; i < response.Headers; i++)
            if (response.TryGetHeader(i, out var n, out var v) && string.Equals(Encoding.UTF8.GetString(n), name, StringComparison.OrdinalIgnoreCase))
                return Encoding.UTF8.GetString(v);
        return "";
    }

    private static IEnumerable<byte[]> Bytewise(string text) => Encoding.UTF8.GetBytes(text).Select(b => new[] { b });

    [Fact]
    public void Responses_split_at_every_byte_are_parsed_whole()
    {
        // Chunked, with an extension, a trailer and a cookie, then a Content-Length response on
        // the same connection.
        const string chunked = "HTTP/1.1 200 OK\r\nSet-Cookie: s=1; Path=/\r\nTransfer-Encoding: chunked\r\nX-Id: a\r\n\r\n" +
                               "5;ext=1\r\nhello\r\n1A\r\n, abcdefghijklmnopqrstuvwx\r\n0\r\nX-Trailer: t\r\n\r\n";
        const string sized = "HTTP/1.1 404 Not Found\r\nx-id:  b \r\nContent-Length: 4\r\n\r\nnone";

        Assert.Equal(["200 OK|a|hello, abcdefghijklmnopqrstuvwx", "404 Not Found|b|none"], Feed(Bytewise(chunked + sized)));
        // The whole response in one piece: the body completes in the call that ends the header.
        Assert.Equal(["404 Not Found|b|none"], Feed([Encoding.UTF8.GetBytes(sized)]));
    }

    [Fact]
    public void Malformed_header_or_chunk_size_is_reported_as_an_error()
    {
        Assert.Equal(["Invalid HTTP response header!"], Feed([Encoding.UTF8.GetBytes("HTTP/1.1 200 OK\r\nno colon\r\n\r\n")]));
        Assert.Equal(["Invalid HTTP response header!"], Feed([Encoding.UTF8.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: x\r\n\r\n")]));
        Assert.Equal(["Invalid HTTP response body!"], Feed(Bytewise("HTTP/1.1 200 OK\r\nTransfer-Encoding: chunked\r\n\r\nzz\r\n")));
    }
}
