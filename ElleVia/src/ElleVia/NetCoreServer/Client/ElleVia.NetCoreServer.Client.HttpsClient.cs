using System;
using System.Net;
using System.Runtime.CompilerServices;
using ElleVia.Extensions;
using ElleVia.Model;
using ElleVia.Pool;
using ElleVia.NetCoreServer.Transport.SSL;

namespace ElleVia.NetCoreServer.Client;

/// <summary>
/// Represents an HTTPS client that inherits from <see cref="NetCoreServer.Transport.SSL.SslClient"/>.
/// </summary>
public class HttpsClient : SslClient
{
    /// <summary>
    /// Represents the request model used for making HTTP requests.
    /// </summary>
    private RequestModel? RequestModel;

    /// <summary>
    /// Represents a model for handling requests.
    /// </summary>
    public RequestModel Request => RequestModel ??= ObjectPool.Rent<RequestModel>();

    /// <summary>
    /// Represents a response model for handling HTTP responses.
    /// </summary>
    private ResponseModel? ResponseModel;

    /// <summary>
    /// Gets the response model associated with the client.
    /// </summary>
    public ResponseModel Response => ResponseModel ??= ObjectPool.Rent<ResponseModel>();

    /// <summary>
    /// Set when the request last sent is HEAD, whose response ends at its header.
    /// </summary>
    private bool _headSent;

    /// <summary>
    /// Represents an action to be invoked when a response is received.
    /// </summary>
    private Action<ResponseModel>? _onResponse;

    /// <summary>
    /// Gets or sets the action to be performed on the response.
    /// </summary>
    public Action<ResponseModel>? OnResponse
    {
        get => _onResponse;

        set => _onResponse = value;
    }

    /// <summary>
    /// Represents an action to be invoked when the client receives a response header.
    /// </summary>
    private Action<ResponseModel>? _onResponseHeader;

    /// <summary>
    /// Gets or sets the action to be performed when a response header is received.
    /// </summary>
    public Action<ResponseModel>? OnResponseHeader
    {
        get => _onResponseHeader;

        set => _onResponseHeader = value;
    }

    /// <summary>
    /// Represents an action to be invoked when a response error occurs.
    /// </summary>
    /// <remarks>
    /// The handler receives the response and an error message.
    /// </remarks>
    private Action<ResponseModel, string>? _onResponseError;

    /// <summary>
    /// Gets or sets the action to be invoked when a response error occurs.
    /// </summary>
    /// <remarks>
    /// The handler receives the response and an error message.
    /// </remarks>
    public Action<ResponseModel, string>? OnResponseError
    {
        get => _onResponseError;

        set => _onResponseError = value;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="HttpsClient"/> class with the specified SSL context and endpoint.
    /// </summary>
    /// <param name="context">The SSL context.</param>
    /// <param name="endpoint">The DNS endpoint.</param>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public HttpsClient(SslContext context, DnsEndPoint endpoint) : base(context, endpoint) { }

    /// <summary>
    /// Initializes a new instance of the <see cref="HttpsClient"/> class with the specified parameters.
    /// </summary>
    /// <param name="context">The SSL context.</param>
    /// <param name="address">The IP address.</param>
    /// <param name="port">The port number.</param>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public HttpsClient(SslContext context, IPAddress address, int port) : base(context, address, port) { }

    /// <summary>
    /// Represents an HTTPS client that communicates over SSL.
    /// </summary>
    /// <param name="context">The SSL context.</param>
    /// <param name="hostOrAddress">The host or IP address of the server.</param>
    /// <param name="port">The port number.</param>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public HttpsClient(SslContext context, string hostOrAddress, int port = 443) : base(context, hostOrAddress, port) { }

    /// <summary>
    /// Represents an HTTPS client that communicates over SSL.
    /// </summary>
    /// <param name="context">The SSL context.</param>
    /// <param name="endpoint">The IP endpoint to connect to.</param>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public HttpsClient(SslContext context, IPEndPoint endpoint) : base(context, endpoint) { }

    /// <summary>
    /// Initializes a new instance of the <see cref="HttpsClient"/> class.
    /// </summary>
    /// <param name="context">The SSL context.</param>
    /// <param name="endpoint">The endpoint to connect to.</param>
    /// <param name="hostOrAddress">The host or IP address of the server.</param>
    /// <param name="port">The port number.</param>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public HttpsClient(SslContext context, EndPoint endpoint, string hostOrAddress, int port) : base(context, endpoint, hostOrAddress, port) { }

    /// <summary>
    /// Sends an HTTP request to the server.
    /// </summary>
    /// <returns>The number of bytes sent to the server.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public long SendRequest() => SendRequest(Request);

    /// <summary>
    /// Sends an HTTP request to the server.
    /// </summary>
    /// <returns>The number of bytes sent to the server.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public long SendRequest(RequestModel request)
    {
        // The Host header is added from the client's own Host at send time, so callers build
        // requests without it. The same step runs in the async variant.
        request.AddHeader("Host"u8, Host.AsSpan());
        _headSent = request.FirstSpan.SequenceEqual("HEAD"u8);
        // The explicit conversion turns the request into its wire bytes. Send is synchronous and
        // returns the byte count.
        return Send((ReadOnlySpan<byte>)request);
    }

    /// <summary>
    /// Sends an asynchronous HTTP request to the server.
    /// </summary>
    /// <returns>true if the HTTP request was sent asynchronously; otherwise, false.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool SendRequestAsync() => SendRequestAsync(Request);

    /// <summary>
    /// Sends an asynchronous HTTP request to the server.
    /// </summary>
    /// <returns>true if the HTTP request was sent asynchronously; otherwise, false.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool SendRequestAsync(RequestModel request)
    {
        request.AddHeader("Host"u8, Host.AsSpan());
        _headSent = request.FirstSpan.SequenceEqual("HEAD"u8);
        // SendAsync only reports whether the send was started. Completion is not awaited here.
        return SendAsync((ReadOnlySpan<byte>)request);
    }

    /// <summary>
    /// Called when data is received from the server.
    /// </summary>
    /// <param name="buffer">The buffer containing the received data.</param>
    /// <param name="offset">The offset in the buffer where the data starts.</param>
    /// <param name="size">The size of the received data.</param>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    protected internal override void OnReceived(byte[] buffer, long offset, long size)
    {
        // While the header is incomplete, the whole chunk goes to the header parser, and the body
        // step below then runs with size 0 so the same bytes are never fed to the parser twice.
        if (Response.IsPendingHeader())
        {
            if (Response.ReceiveHeader(buffer, (int)offset, (int)size))
            {
                // A response to HEAD has no body, whatever its Content-Length says, so the body
                // step below completes it.
                if (_headSent)
                    Response.EndAtHeader();
                OnReceivedResponseHeader(Response);
            }
            // ReceiveBody still runs after this with no new bytes. A response completed by the
            // chunk that finished the header can therefore be delivered in the same call.
            size = 0;
        }

        // This is checked after the header stage so that a malformed header stops processing
        // before any body parsing is tried for this chunk.
        if (Response.IsErrorSet)
        {
            OnReceivedResponseError(Response, "Invalid HTTP response header!");
            // The response is cleared before disconnecting, so the parser state from the failed
            // response is not left behind.
            Response.Clear();
            Disconnect();
            // The return skips the body step, which would otherwise work on a response that has
            // just been cleared.
            return;
        }

        // A true result means a full response has been parsed. False with no error set means more
        // data is still expected.
        if (Response.ReceiveBody(buffer, (int)offset, (int)size))
        {
            // The callback receives the live Response object, and Clear runs right after it
            // returns. A handler must copy anything it needs before returning.
            OnReceivedResponse(Response);
            // Clearing lets the next response on the same connection start with an empty parser.
            Response.Clear();
        }
        else if (Response.IsErrorSet)
        {
            // A body parse failure is handled like a header failure: report the error, clear the
            // response, then drop the connection.
            OnReceivedResponseError(Response, "Invalid HTTP response body!");
            Response.Clear();
            Disconnect();
        }
    }

    /// <summary>
    /// Invoked when the client is disconnected from the server.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    protected override void OnDisconnected()
    {
        // A response whose body is still pending when the connection closes is delivered as it
        // stands. This covers responses whose end is marked only by the close.
        if (Response.IsPendingBody())
            OnReceivedResponse(Response);

        // The response is delivered above before the models are disposed. Reversing the order
        // would hand the callback a response already returned to the pool.
        this.RequestModel?.Dispose();
        // Nulling the fields makes the next access to Request or Response rent a fresh object from
        // the pool instead of reusing a disposed one.
        this.RequestModel = null;

        this.ResponseModel?.Dispose();
        this.ResponseModel = null;
        // The base handler runs last, after this client's models have been released.
        base.OnDisconnected();
    }

    /// <summary>
    /// Invoked when a response header is received from the server.
    /// </summary>
    /// <param name="response">The response whose header was received.</param>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    protected internal virtual void OnReceivedResponseHeader(ResponseModel response) => OnResponseHeader?.Invoke(response);

    /// <summary>
    /// Invoked when a response is received from the server.
    /// </summary>
    /// <param name="response">The response received from the server.</param>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    protected internal virtual void OnReceivedResponse(ResponseModel response) => OnResponse?.Invoke(response);

    /// <summary>
    /// Invoked when an error occurs while processing a response.
    /// </summary>
    /// <remarks>
    /// Unless overridden, the OnResponseError action is invoked with the response and error parameters.
    /// </remarks>
    /// <param name="response">The response associated with the error.</param>
    /// <param name="error">The error message.</param>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    protected internal virtual void OnReceivedResponseError(ResponseModel response, string error) => OnResponseError?.Invoke(response, error);

    /// <summary>
    /// Sends an HTTP request to the server and handles the response using the provided onResponse delegate.
    /// </summary>
    /// <param name="request">The HTTP request to be sent.</param>
    /// <param name="onResponse">The delegate to be invoked when the response is received.</param>
    /// <param name="onError">The delegate to be invoked when an error occurs.</param>
    /// <returns>The number of bytes sent, or 0 if the connection failed.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static long SendRequest(RequestModel request, Action<ResponseModel> onResponse, Action<string>? onError = null)
    {
        // A new client comes from the DI container on each call. The request is sent on that
        // client and never on a shared one.
        var client = DIExtensions.GetModelT<HttpsClient>();

        // The connection is made before the handlers are attached. On failure only onError is
        // invoked, and 0 bytes are reported.
        if (!client.Connect())
        {
            onError?.Invoke("Failed to connect to the server.");
            return 0;
        }

        // The parse error message is passed on and the response object is dropped. OnReceived
        // disconnects after calling this, so the client is not reused.
        client.OnResponseError = (r, e) =>
        {
            onError?.Invoke(e);
        };

        // The client is single-use: after the first full response it disconnects in the finally
        // block, whether or not the handler succeeded.
        client.OnResponse = r =>
        {
            // An exception from the caller's handler is turned into an onError message instead of
            // escaping into the receive path. If onError is null, the exception is swallowed.
            try
            {
                onResponse.Invoke(r);
            }
            catch (Exception ex)
            {
                onError?.Invoke($"Error in response handler: {ex.Message}");
            }
            finally
            {
                client.Disconnect();
            }
        };

        // The return value is only the number of bytes sent. The response arrives later through
        // the handlers attached above.
        return client.SendRequest(request);
    }

    /// <summary>
    /// Sends a HEAD request to the specified URL and invokes the callback function when a response is received.
    /// </summary>
    /// <param name="url">The URL to send the request to.</param>
    /// <param name="onResponse">The callback function to be invoked when a response is received.</param>
    /// <param name="onError">The callback function to be invoked when an error occurs.</param>
    /// <returns>The number of bytes sent.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static long SendHeadRequest<T>(ReadOnlySpan<T> url, Action<ResponseModel> onResponse, Action<string>? onError = null)
    where T : unmanaged
    {
        // The request is disposed when this method returns. That happens after the synchronous
        // Send in SendRequest has written it, so the pooled object is not released mid-send.
        using var request = ObjectPool.Rent<RequestModel>().MakeHeadRequest(url);
        return SendRequest(request, onResponse, onError);
    }

    /// <summary>
    /// Sends a GET request to the specified URL and invokes the callback action when the response is received.
    /// </summary>
    /// <typeparam name="T">The type of the URL.</typeparam>
    /// <param name="url">The URL to send the request to.</param>
    /// <param name="onResponse">The callback action to invoke when the response is received.</param>
    /// <param name="onError">The callback action to invoke when an error occurs.</param>
    /// <remarks>
    /// The response model passed to the callback action can be used to access the response data.
    /// </remarks>
    /// <returns>The number of bytes sent.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static long SendGetRequest<T>(ReadOnlySpan<T> url, Action<ResponseModel> onResponse, Action<string>? onError = null)
    where T : unmanaged
    {
        using var request = ObjectPool.Rent<RequestModel>().MakeGetRequest(url);
        return SendRequest(request, onResponse, onError);
    }

    /// <summary>
    /// Sends a POST request to the specified URL with the provided body and invokes the callback action when the response is received.
    /// </summary>
    /// <typeparam name="TUrl">The type of the URL.</typeparam>
    /// <typeparam name="TBody">The type of the body.</typeparam>
    /// <param name="url">The URL to send the request to.</param>
    /// <param name="body">The body of the request.</param>
    /// <param name="onResponse">The callback action to invoke when the response is received.</param>
    /// <param name="onError">The callback action to invoke when an error occurs.</param>
    /// <returns>The number of bytes sent.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static long SendPostRequest<TUrl, TBody>(ReadOnlySpan<TUrl> url, ReadOnlySpan<TBody> body, Action<ResponseModel> onResponse, Action<string>? onError = null)
    where TUrl : unmanaged
    where TBody : unmanaged
    {
        // Each helper here follows the same pattern: rent, build with the matching Make method,
        // send, then dispose on return.
        using var request = ObjectPool.Rent<RequestModel>().MakePostRequest(url, body);
        return SendRequest(request, onResponse, onError);
    }

    /// <summary>
    /// Sends a POST request to the specified URL with the given content type and body.
    /// </summary>
    /// <typeparam name="TUrl">The type of the URL.</typeparam>
    /// <typeparam name="TType">The type of the content type.</typeparam>
    /// <typeparam name="TBody">The type of the body.</typeparam>
    /// <param name="url">The URL to send the request to.</param>
    /// <param name="contentType">The content type of the request.</param>
    /// <param name="body">The body of the request.</param>
    /// <param name="onResponse">The callback action to be invoked when the response is received.</param>
    /// <param name="onError">The callback action to be invoked when an error occurs.</param>
    /// <returns>The number of bytes sent in the request.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static long SendPostRequest<TUrl, TType, TBody>(ReadOnlySpan<TUrl> url, ReadOnlySpan<TType> contentType, ReadOnlySpan<TBody> body, Action<ResponseModel> onResponse, Action<string>? onError = null)
    where TUrl : unmanaged
    where TType : unmanaged
    where TBody : unmanaged
    {
        using var request = ObjectPool.Rent<RequestModel>().MakePostRequest(url, contentType, body);
        return SendRequest(request, onResponse, onError);
    }

    /// <summary>
    /// Sends a PUT request to the specified URL with the given body and invokes the callback function when the response is received.
    /// </summary>
    /// <typeparam name="TUrl">The type of the URL.</typeparam>
    /// <typeparam name="TBody">The type of the body.</typeparam>
    /// <param name="url">The URL to send the request to.</param>
    /// <param name="body">The body of the request.</param>
    /// <param name="onResponse">The callback function to invoke when the response is received.</param>
    /// <param name="onError">Optional. The callback function to invoke when an error occurs.</param>
    /// <returns>The number of bytes sent.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static long SendPutRequest<TUrl, TBody>(ReadOnlySpan<TUrl> url, ReadOnlySpan<TBody> body, Action<ResponseModel> onResponse, Action<string>? onError = null)
    where TUrl : unmanaged
    where TBody : unmanaged
    {
        using var request = ObjectPool.Rent<RequestModel>().MakePutRequest(url, body);
        return SendRequest(request, onResponse, onError);
    }

    /// <summary>
    /// Sends a PUT request to the specified URL with the given body and invokes the callback function when the response is received.
    /// </summary>
    /// <typeparam name="TUrl">The type of the URL.</typeparam>
    /// <typeparam name="TType">Content type</typeparam>
    /// <typeparam name="TBody">The type of the body.</typeparam>
    /// <param name="url">The URL to send the request to.</param>
    /// <param name="contentType">The content type of the request body.</param>
    /// <param name="body">The body of the request.</param>
    /// <param name="onResponse">The callback function to invoke when the response is received.</param>
    /// <param name="onError">Optional. The callback function to invoke when an error occurs.</param>
    /// <returns>The number of bytes sent.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static long SendPutRequest<TUrl, TType, TBody>(ReadOnlySpan<TUrl> url, ReadOnlySpan<TType> contentType, ReadOnlySpan<TBody> body, Action<ResponseModel> onResponse, Action<string>? onError = null)
        where TUrl : unmanaged
        where TType : unmanaged
        where TBody : unmanaged
    {
        using var request = ObjectPool.Rent<RequestModel>().MakePutRequest(url, contentType, body);
        return SendRequest(request, onResponse, onError);
    }

    /// <summary>
    /// Sends a DELETE request to the specified URL and invokes the callback function when the response is received.
    /// </summary>
    /// <typeparam name="T">The type of the URL.</typeparam>
    /// <param name="url">The URL to send the DELETE request to.</param>
    /// <param name="onResponse">The callback function to invoke when the response is received.</param>
    /// <param name="onError">Optional. The callback function to invoke when an error occurs.</param>
    /// <returns>The number of bytes sent.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static long SendDeleteRequest<T>(ReadOnlySpan<T> url, Action<ResponseModel> onResponse, Action<string>? onError = null)
    where T : unmanaged
    {
        using var request = ObjectPool.Rent<RequestModel>().MakeDeleteRequest(url);
        return SendRequest(request, onResponse, onError);
    }

    /// <summary>
    /// Sends an OPTIONS request to the specified URL.
    /// </summary>
    /// <typeparam name="T">The type of the URL.</typeparam>
    /// <param name="url">The URL to send the request to.</param>
    /// <param name="onResponse">The callback action to execute when a response is received.</param>
    /// <param name="onError">The callback action to execute when an error occurs.</param>
    /// <returns>The number of bytes sent.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static long SendOptionsRequest<T>(ReadOnlySpan<T> url, Action<ResponseModel> onResponse, Action<string>? onError = null)
    where T : unmanaged
    {
        using var request = ObjectPool.Rent<RequestModel>().MakeOptionsRequest(url);
        return SendRequest(request, onResponse, onError);
    }

    /// <summary>
    /// Sends a TRACE request to the specified URL.
    /// </summary>
    /// <typeparam name="T">The type of the URL.</typeparam>
    /// <param name="url">The URL to send the request to.</param>
    /// <param name="onResponse">The callback action to execute when the response is received.</param>
    /// <param name="onError">The callback action to execute when an error occurs.</param>
    /// <returns>The number of bytes sent.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static long SendTraceRequest<T>(ReadOnlySpan<T> url, Action<ResponseModel> onResponse, Action<string>? onError = null)
    where T : unmanaged
    {
        using var request = ObjectPool.Rent<RequestModel>().MakeTraceRequest(url);
        return SendRequest(request, onResponse, onError);
    }
}
