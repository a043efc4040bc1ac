/*
 * Holds one HTTP response as spans over the shared HttpModel storage. The start line is kept as
 * three spans (protocol, status digits, reason phrase), headers and cookies as offset ranges into
 * the cache, and Status as a parsed integer. Every Make… builder runs Clear, then SetBegin, then
 * optional headers, then SetBody, so a reused instance keeps nothing from an earlier response.
 * SetBegin turns the number into ASCII digits and picks a phrase from StatusPhrases, while
 * OnHeaderParsed reads the digits of a parsed response back into Status.
 */
using System;
using System.Buffers;
using System.Buffers.Text;
using System.Collections.Generic;
using JsonParsing;
using ElleVia.Contract;
using ElleVia.Memory;
using ElleVia.Pool;
using ElleVia.Utf8;
using Buffer = ElleVia.Memory.Buffer;

namespace ElleVia.Model;

public class ResponseModel : HttpModel<ResponseModel>, IRoutable
{
    /// <summary>
    /// Numeric status, where 0 means unset after Clear or that the parsed status digits were not a
    /// number.
    /// </summary>
    private int _status;
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public ResponseModel()
    {
        // Clear also resets the base storage, so a new instance starts with status 0 and no start
        // line, headers or body.
        this.Clear();
    }
    public int Status
    {
        get => this._status;
        // With a private setter, only SetBegin, Clear and OnHeaderParsed change Status, which
        // keeps it in step with the digits held in SecondSpan.
        private set => this._status = value;
    }
    /// <summary>
    /// The start line is stored as protocol, status digits and phrase in FirstSpan, SecondSpan and
    /// ThirdSpan, in that order (see SetBegin below).
    /// </summary>
    public ReadOnlySpan<byte> StatusPhraseSpan => this.ThirdSpan;
    public ReadOnlySpan<byte> ProtocolSpan => this.FirstSpan;
    /// <summary>
    /// Under the routing names, a response yields its status digits as MethodRoute and its reason
    /// phrase as UrlRoute, e.g. "404" and "Not Found".
    /// </summary>
    public ReadOnlySpan<byte> MethodRoute => this.SecondSpan;
    public ReadOnlySpan<byte> UrlRoute => this.ThirdSpan;
    /// <summary>
    /// Maps a numeric code to its reason phrase; SetBegin falls back to UnknownStatusPhrase for any
    /// code not listed, such as 299.
    /// </summary>
    public static readonly Dictionary<int, ByteString> StatusPhrases = new Dictionary<int, ByteString>
    {
        { 100, ByteString.CopyFrom("Continue"u8) },
        { 101, ByteString.CopyFrom("Switching Protocols"u8) },
        { 102, ByteString.CopyFrom("Processing"u8) },
        { 103, ByteString.CopyFrom("Early Hints"u8) },
        { 200, ByteString.CopyFrom("OK"u8) },
        { 201, ByteString.CopyFrom("Created"u8) },
        { 202, ByteString.CopyFrom("Accepted"u8) },
        { 203, ByteString.CopyFrom("Non-Authoritative Information"u8) },
        { 204, ByteString.CopyFrom("No Content"u8) },
        { 205, ByteString.CopyFrom("Reset Content"u8) },
        { 206, ByteString.CopyFrom("Partial Content"u8) },
        { 207, ByteString.CopyFrom("Multi-Status"u8) },
        { 208, ByteString.CopyFrom("Already Reported"u8) },
        { 226, ByteString.CopyFrom("IM Used"u8) },
        { 300, ByteString.CopyFrom("Multiple Choices"u8) },
        { 301, ByteString.CopyFrom("Moved Permanently"u8) },
        { 302, ByteString.CopyFrom("Found"u8) },
        { 303, ByteString.CopyFrom("See Other"u8) },
        { 304, ByteString.CopyFrom("Not Modified"u8) },
        { 305, ByteString.CopyFrom("Use Proxy"u8) },
        { 306, ByteString.CopyFrom("Switch Proxy"u8) },
        { 307, ByteString.CopyFrom("Temporary Redirect"u8) },
        { 308, ByteString.CopyFrom("Permanent Redirect"u8) },
        { 400, ByteString.CopyFrom("Bad Request"u8) },
        { 401, ByteString.CopyFrom("Unauthorized"u8) },
        { 402, ByteString.CopyFrom("Payment Required"u8) },
        { 403, ByteString.CopyFrom("Forbidden"u8) },
        { 404, ByteString.CopyFrom("Not Found"u8) },
        { 405, ByteString.CopyFrom("Method Not Allowed"u8) },
        { 406, ByteString.CopyFrom("Not Acceptable"u8) },
        { 407, ByteString.CopyFrom("Proxy Authentication Required"u8) },
        { 408, ByteString.CopyFrom("Request Timeout"u8) },
        { 409, ByteString.CopyFrom("Conflict"u8) },
        { 410, ByteString.CopyFrom("Gone"u8) },
        { 411, ByteString.CopyFrom("Length Required"u8) },
        { 412, ByteString.CopyFrom("Precondition Failed"u8) },
        { 413, ByteString.CopyFrom("Payload Too Large"u8) },
        { 414, ByteString.CopyFrom("URI Too Long"u8) },
        { 415, ByteString.CopyFrom("Unsupported Media Type"u8) },
        { 416, ByteString.CopyFrom("Range Not Satisfiable"u8) },
        { 417, ByteString.CopyFrom("Expectation Failed"u8) },
        { 421, ByteString.CopyFrom("Misdirected Request"u8) },
        { 422, ByteString.CopyFrom("Unprocessable Entity"u8) },
        { 423, ByteString.CopyFrom("Locked"u8) },
        { 424, ByteString.CopyFrom("Failed Dependency"u8) },
        { 425, ByteString.CopyFrom("Too Early"u8) },
        { 426, ByteString.CopyFrom("Upgrade Required"u8) },
        { 429, ByteString.CopyFrom("Too Many Requests"u8) },
        { 431, ByteString.CopyFrom("Request Header Fields Too Large"u8) },
        { 451, ByteString.CopyFrom("Unavailable For Legal Reasons"u8) },
        { 500, ByteString.CopyFrom("Internal Server Error"u8) },
        { 501, ByteString.CopyFrom("Not Implemented"u8) },
        { 502, ByteString.CopyFrom("Bad Gateway"u8) },
        { 503, ByteString.CopyFrom("Service Unavailable"u8) },
        { 504, ByteString.CopyFrom("Gateway Timeout"u8) },
        { 505, ByteString.CopyFrom("HTTP Version Not Supported"u8) },
        { 506, ByteString.CopyFrom("Variant Also Negotiates"u8) },
        { 507, ByteString.CopyFrom("Insufficient Storage"u8) },
        { 508, ByteString.CopyFrom("Loop Detected"u8) },
        { 510, ByteString.CopyFrom("Not Extended"u8) },
        { 511, ByteString.CopyFrom("Network Authentication Required"u8) }
    };
    private static readonly ByteString UnknownStatusPhrase = ByteString.CopyFrom("Unknown Status"u8);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public ResponseModel Clear()
    {
        // The base state is reset before Status, and returning this lets calls chain, as in
        // Clear().SetBegin(200).
        base.Clear();
        this.Status = 0;
        return this;
    }
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public override string ToString()
    {
        // The rented builder is disposed through using when the method exits, after b.ToString()
        // has already produced the string.
        using var b = ObjectPool.Rent<Utf8Builder>();
        // Headers is appended here as a number, the header count, and the loop below then lists
        // each header as name:value on its own line.
        b.Append("Status: "u8)
            .Append(this.Status)
            .Append('\n')
            .Append("Status phrase: "u8)
            .Append(this.StatusPhraseSpan)
            .Append('\n')
            .Append("Protocol: "u8)
            .Append(this.ProtocolSpan)
            .Append('\n')
            .Append("Headers: "u8)
            .Append(this.Headers);
        for (var i = 0; i < this.Headers; i++)
        {
            // Indices whose lookup fails are skipped without notice, so fewer lines can be listed
            // than the count printed above.
            if (this.TryGetHeader(i, out var name, out var value))
                b.Append('\n').Append(name).Append(':').Append(value);
        }
        b.Append('\n').Append("Body: "u8).Append(this.BodySpan);
        return b.ToString();
    }
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public ResponseModel SetBegin(int status)
    {
        // An empty protocol makes the next overload substitute "HTTP/1.1", so SetBegin(404)
        // produces "HTTP/1.1", "404" and "Not Found".
        return this.SetBegin(status, ReadOnlySpan<byte>.Empty);
    }
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public ResponseModel SetBegin<TProtocol>(int status, ReadOnlySpan<TProtocol> protocol) where TProtocol : unmanaged
    {
        // Unlisted codes still get a phrase; for example, 299 is stored with "Unknown Status"
        // rather than an empty phrase.
        if (!StatusPhrases.TryGetValue(status, out var phrase)) phrase = UnknownStatusPhrase;
        return protocol.IsEmpty ? this.SetBegin(status, (ReadOnlySpan<byte>)phrase, "HTTP/1.1"u8) : this.SetBegin(status, (ReadOnlySpan<byte>)phrase, protocol);
    }
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public ResponseModel SetBegin<TPhrase, TProtocol>(int status, ReadOnlySpan<TPhrase> statusPhrase, ReadOnlySpan<TProtocol> protocol) where TPhrase : unmanaged where TProtocol : unmanaged
    {
        // Eleven bytes hold any int in decimal with its sign; -2147483648, the longest case, is
        // exactly 11 characters.
        Span<byte> buffer = stackalloc byte[11];
        // If formatting fails, the model is returned unchanged, with Status left as it was.
        if (!Utf8Formatter.TryFormat(status, buffer, out var w, default)) return this;
        if (!protocol.IsEmpty) _ = System.Runtime.InteropServices.MemoryMarshal.Cast<TProtocol, byte>(protocol);
        // The base call takes protocol, status digits and phrase in that order, which is why the
        // span properties and OnHeaderParsed read FirstSpan, SecondSpan and ThirdSpan.
        this.SetBegin(protocol, (ReadOnlySpan<byte>)buffer.Slice(0, w), statusPhrase);
        // Status is set only after the start line is stored, so it matches the digits just
        // written.
        this.Status = status;
        return this;
    }
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public ResponseModel SetCookie<TName, TValue, TPath, TDomain>(ReadOnlySpan<TName> name, ReadOnlySpan<TValue> value, ReadOnlySpan<TPath> path = default, ReadOnlySpan<TDomain> domain = default, int maxAge = 86400, bool secure = true, bool strict = true, bool httpOnly = true) where TName : unmanaged where TValue : unmanaged where TPath : unmanaged where TDomain : unmanaged
    {
        // Both ranges are measured as Cache offsets taken before and after each append; the name
        // range ends up covering exactly the 10 bytes of "Set-Cookie".
        ByteRange headerNameRange = new((int)this.Cache.Size, 0);
        this.Cache.Append("Set-Cookie"u8);
        headerNameRange.SetLength((int)this.Cache.Size - headerNameRange.GetOffset());
        this.Cache.Append(": "u8);
        // The value range starts after ": " and, once its length is set below, ends before the
        // CRLF, so it covers name=value and every attribute.
        ByteRange headerValueRange = new((int)this.Cache.Size, 0);
        this.Cache.Append(name);
        this.Cache.Append((byte)'=');
        this.Cache.Append(value);
        this.Cache.Append("; Max-Age="u8);
        // With the defaults, name "id" and value "7" give "id=7; Max-Age=86400; Secure;
        // SameSite=Strict; HttpOnly". maxAge is written as decimal seconds, and 86400 is one day.
        this.Cache.AppendUtf8(maxAge);
        // Domain is written before Path when both are given; an empty span leaves out its
        // attribute.
        if (!domain.IsEmpty)
        {
            this.Cache.Append("; Domain="u8);
            this.Cache.Append(domain);
        }
        if (!path.IsEmpty)
        {
            this.Cache.Append("; Path="u8);
            this.Cache.Append(path);
        }
        if (secure) this.Cache.Append("; Secure"u8);
        if (strict) this.Cache.Append("; SameSite=Strict"u8);
        if (httpOnly) this.Cache.Append("; HttpOnly"u8);
        headerValueRange.SetLength((int)this.Cache.Size - headerValueRange.GetOffset());
        // The CRLF ends the stored line but lies outside the recorded value range.
        this.Cache.Append("\r\n"u8);
        // Each call appends its own pair to NameValueHeader, so setting two cookies produces two
        // separate Set-Cookie entries rather than one merged line.
        this.NameValueHeader.Append(new NameValueRange(headerNameRange, headerValueRange));
        return this;
    }
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public ResponseModel MakeOkResponse(int status = 200) => this.MakeCustomResponse(status, "HTTP/1.1"u8, ReadOnlySpan<byte>.Empty, ReadOnlySpan<byte>.Empty);
    #region Error Response
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public ResponseModel MakeErrorResponse<TContent>(int status, ReadOnlySpan<TContent> content) where TContent : unmanaged => this.MakeErrorResponse(status, "text/plain; charset=utf-8"u8, content);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public ResponseModel MakeErrorResponse<TType, TContent>(int status, ReadOnlySpan<TType> contentType, ReadOnlySpan<TContent> content) where TType : unmanaged where TContent : unmanaged => this.MakeCustomResponse(status, "HTTP/1.1"u8, contentType, content);
    #endregion
    #region HEAD Response
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public ResponseModel MakeHeadResponse() => this.MakeCustomResponse(200, "HTTP/1.1"u8, ReadOnlySpan<byte>.Empty, ReadOnlySpan<byte>.Empty);
    #endregion
    #region GET Response
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public ResponseModel MakeGetResponse<TContent>(ReadOnlySpan<TContent> content) where TContent : unmanaged => this.MakeGetResponse("text/plain; charset=utf-8"u8, content);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public ResponseModel MakeGetResponse<TType, TContent>(ReadOnlySpan<TType> contentType, ReadOnlySpan<TContent> content) where TType : unmanaged where TContent : unmanaged => this.MakeCustomResponse(200, "HTTP/1.1"u8, contentType, content);
    #endregion
    #region OPTIONS Response
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public ResponseModel MakeOptionsResponse() => this.MakeOptionsResponse("HEAD,GET,POST,PUT,DELETE,OPTIONS,TRACE"u8);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public ResponseModel MakeOptionsResponse<TAllow>(ReadOnlySpan<TAllow> allow) where TAllow : unmanaged
    {
        this.Clear();
        // SetBegin(200) produces "HTTP/1.1", "200" and "OK" through the default protocol and the
        // phrase table.
        this.SetBegin(200);
        // An empty allow span leaves the Allow header out entirely.
        if (!allow.IsEmpty) this.SetHeader("Allow"u8, allow);
        this.SetHeader("Access-Control-Allow-Methods"u8, "GET, POST, PUT, DELETE, OPTIONS"u8);
        this.SetHeader("Access-Control-Allow-Credentials"u8, "true"u8);
        this.SetHeader("Access-Control-Allow-Origin"u8, "*"u8);
        this.SetHeader("Access-Control-Max-Age"u8, "86400"u8);
        // The body is set last with no arguments, after all headers, keeping the order used by the
        // other builders.
        this.SetBody();
        return this;
    }
    #endregion
    #region TRACE Response
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public ResponseModel MakeTraceResponse(RequestModel request) => this.MakeTraceResponse((ReadOnlySpan<byte>)request.Cache);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public ResponseModel MakeTraceResponse<TContent>(ReadOnlySpan<TContent> content) where TContent : unmanaged
    {
        this.Clear();
        this.SetBegin(200);
        // message/http marks the body as an HTTP message.
        this.SetHeader("Content-Type"u8, "message/http"u8);
        this.SetBody(content);
        return this;
    }
    #endregion
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public ResponseModel MakeCustomResponse<TProtocol, TType, TContent>(int status, ReadOnlySpan<TProtocol> protocol, ReadOnlySpan<TType> contentType, ReadOnlySpan<TContent> content) where TProtocol : unmanaged where TType : unmanaged where TContent : unmanaged
    {
        this.Clear();
        // The protocol goes through SetBegin(status, protocol), so an empty protocol falls back to
        // "HTTP/1.1" and the phrase comes from StatusPhrases.
        this.SetBegin(status, protocol);
        if (!contentType.IsEmpty) this.SetHeader("Content-Type"u8, contentType);
        this.SetBody(content);
        return this;
    }
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public ResponseModel MakeCustomResponse<TProtocol, TPhrase, TType, TContent>(int status, ReadOnlySpan<TProtocol> protocol, ReadOnlySpan<TPhrase> statusPhrase, ReadOnlySpan<TType> contentType, ReadOnlySpan<TContent> content) where TProtocol : unmanaged where TPhrase : unmanaged where TType : unmanaged where TContent : unmanaged
    {
        this.Clear();
        // The caller's phrase is used as given, and an empty protocol here is passed through
        // without the "HTTP/1.1" fallback.
        this.SetBegin(status, statusPhrase, protocol);
        if (!contentType.IsEmpty) this.SetHeader("Content-Type"u8, contentType);
        this.SetBody(content);
        return this;
    }
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    protected override void ParseCookieHeader(ReadOnlySpan<byte> value, ReadOnlySpan<byte> full)
    {
        // Only the part before ';' is kept, so attributes never reach NameValueCookie; for
        // example, "id=7; Path=/" is reduced to "id=7".
        if (Buffer.TrySplitAt(value, (byte)';', out var valueSpan, out _)) value = valueSpan;
        // A value with no '=' records no cookie.
        if (!Buffer.TrySplitAt(value, (byte)'=', out var nameSpan, out var cookieSpan)) return;
        var nameSlice = Buffer.Trim(nameSpan);
        // A cookie whose name is empty after trimming is dropped, but an empty value is still
        // recorded.
        if (nameSlice.IsEmpty) return;
        var cookieSlice = Buffer.Trim(cookieSpan);
        // The ranges are offsets into full, computed by HttpModel.AbsoluteOffset from the trimmed
        // slices, which are themselves cut from full.
        this.NameValueCookie.Append(new NameValueRange(new ByteRange(HttpModel.AbsoluteOffset(full, nameSlice), nameSlice.Length), new ByteRange(HttpModel.AbsoluteOffset(full, cookieSlice), cookieSlice.Length)));
    }
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    protected override void OnHeaderParsed()
    {
        // Reads the status digits of the start line, so "404" becomes 404, while non-numeric text
        // leaves Status at 0.
        if (Utf8Parser.TryParse(this.SecondSpan, out int i, out _)) this.Status = i;
        else this.Status = 0;
    }
}
