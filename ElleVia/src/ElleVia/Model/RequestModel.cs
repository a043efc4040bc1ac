/*
 * Builds whole HTTP/1.1 request messages on the model. Each public Make...Request picks a method
 * token and forwards to MakeRequest, which resets the model, writes the start line, adds a
 * Content-Type header when one is given, and sets the body. HEAD, GET, DELETE, OPTIONS and TRACE
 * pass an empty content type and an empty body. POST and PUT each come in two forms, with and
 * without a content type. URL, content type and body are spans of any unmanaged element type.
 */
using System;
using System.Runtime.CompilerServices;

namespace ElleVia.Model;

/// <summary>
/// An HTTP/1.1 request. Each Make...Request clears the model and builds a whole request; the
/// client adds the Host header when it sends.
/// </summary>
public class RequestModel : HttpModel<RequestModel>
{
    /// <summary>
    /// Both the content type and the body are empty here, so MakeRequest adds no Content-Type
    /// header and sets an empty body.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public RequestModel MakeHeadRequest<T>(ReadOnlySpan<T> url) where T : unmanaged => MakeRequest("HEAD"u8, url, ReadOnlySpan<byte>.Empty, ReadOnlySpan<byte>.Empty);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public RequestModel MakeGetRequest<T>(ReadOnlySpan<T> url) where T : unmanaged => MakeRequest("GET"u8, url, ReadOnlySpan<byte>.Empty, ReadOnlySpan<byte>.Empty);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public RequestModel MakeDeleteRequest<T>(ReadOnlySpan<T> url) where T : unmanaged => MakeRequest("DELETE"u8, url, ReadOnlySpan<byte>.Empty, ReadOnlySpan<byte>.Empty);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public RequestModel MakeOptionsRequest<T>(ReadOnlySpan<T> url) where T : unmanaged => MakeRequest("OPTIONS"u8, url, ReadOnlySpan<byte>.Empty, ReadOnlySpan<byte>.Empty);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public RequestModel MakeTraceRequest<T>(ReadOnlySpan<T> url) where T : unmanaged => MakeRequest("TRACE"u8, url, ReadOnlySpan<byte>.Empty, ReadOnlySpan<byte>.Empty);

    /// <summary>
    /// Without a content type, POST gets no Content-Type header at all; only the body is set.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public RequestModel MakePostRequest<TUrl, TBody>(ReadOnlySpan<TUrl> url, ReadOnlySpan<TBody> body) where TUrl : unmanaged where TBody : unmanaged => MakeRequest("POST"u8, url, ReadOnlySpan<byte>.Empty, body);

    /// <summary>
    /// For example, "application/json" as contentType adds that header before the body is set.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public RequestModel MakePostRequest<TUrl, TType, TBody>(ReadOnlySpan<TUrl> url, ReadOnlySpan<TType> contentType, ReadOnlySpan<TBody> body) where TUrl : unmanaged where TType : unmanaged where TBody : unmanaged => MakeRequest("POST"u8, url, contentType, body);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public RequestModel MakePutRequest<TUrl, TBody>(ReadOnlySpan<TUrl> url, ReadOnlySpan<TBody> body) where TUrl : unmanaged where TBody : unmanaged => MakeRequest("PUT"u8, url, ReadOnlySpan<byte>.Empty, body);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public RequestModel MakePutRequest<TUrl, TType, TBody>(ReadOnlySpan<TUrl> url, ReadOnlySpan<TType> contentType, ReadOnlySpan<TBody> body) where TUrl : unmanaged where TType : unmanaged where TBody : unmanaged => MakeRequest("PUT"u8, url, contentType, body);

    /// <summary>
    /// Start line, Content-Type when one is given, then Content-Length and the body.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private RequestModel MakeRequest<TUrl, TType, TBody>(ReadOnlySpan<byte> method, ReadOnlySpan<TUrl> url, ReadOnlySpan<TType> contentType, ReadOnlySpan<TBody> body)
        where TUrl : unmanaged where TType : unmanaged where TBody : unmanaged
    {
        // The reset comes first so a reused model keeps no start line, header or body from the
        // request it built before.
        Clear();
        SetBegin(method, url, "HTTP/1.1"u8);
        // An empty span means no content type was given, so the header is left out rather than
        // written with an empty value.
        if (!contentType.IsEmpty)
            SetHeader("Content-Type"u8, contentType);
        // The body goes last, after the headers; the bodyless verbs pass an empty span here.
        return SetBody(body);
    }
}
