/*
 * Sends HTTP requests over a TCP connection and parses the replies through pooled request and
 * response models. The send paths add a Host header and record whether the method is HEAD.
 * OnReceived then feeds incoming bytes first to the header parser and then to the body parser. It
 * raises the header, response or error callbacks and clears the response after each completed or
 * failed message. Disconnecting delivers a response still waiting for its body and disposes both
 * models. The static helpers build one request, connect, send it synchronously and disconnect
 * after the first response.
 */
using System.Net;
using System.Runtime.CompilerServices;
using ElleVia;
using ElleVia.Extensions;
using ElleVia.Model;
using ElleVia.NetCoreServer.Transport.TCP;
using ElleVia.Pool;

namespace ElleVia.NetCoreServer.Client
{
	public class HttpClient : TcpClient
	{
		private RequestModel? _request;
		private ResponseModel? _response;
		/// <summary>
		/// Set when the request last sent is HEAD, whose response ends at its header.
		/// </summary>
		private bool _headSent;
		private Action<ResponseModel>? _onResponse;
		private Action<ResponseModel>? _onResponseHeader;
		private Action<ResponseModel, string>? _onResponseError;
		
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public HttpClient(DnsEndPoint endpoint) : base(endpoint)
		{
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public HttpClient(IPAddress address, int port) : base(address, port)
		{
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public HttpClient(string hostOrAddress, int port = 80) : base(hostOrAddress, port)
		{
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public HttpClient(IPEndPoint endpoint) : base(endpoint)
		{
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public HttpClient(EndPoint endpoint, string hostOrAddress, int port) : base(endpoint, hostOrAddress, port)
		{
		}

		/// <summary>
		/// Each access after a disconnect rents a new model from the pool, because OnDisconnected
		/// disposes the current one and sets the field back to null.
		/// </summary>
		public RequestModel Request => _request ??= ObjectPool.Rent<RequestModel>();
		public ResponseModel Response => _response ??= ObjectPool.Rent<ResponseModel>();
		public Action<ResponseModel>? OnResponse { get => _onResponse; set => _onResponse = value; }
		public Action<ResponseModel>? OnResponseHeader { get => _onResponseHeader; set => _onResponseHeader = value; }
		public Action<ResponseModel, string>? OnResponseError { get => _onResponseError; set => _onResponseError = value; }

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public long SendRequest() => SendRequest(Request);
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public long SendRequest(RequestModel request)
		{
			// The Host header is added on every send, using the Host value of the base TCP client.
			request.AddHeader<byte, char>("Host"u8, Host);
			// The request's first span is compared byte for byte with HEAD, and the flag tells
			// OnReceived that the coming response has no body. It is overwritten on each send, so
			// it reflects only the latest request.
			_headSent = request.FirstSpan.SequenceEqual("HEAD"u8);
			return base.Send<byte>(request);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool SendRequestAsync() => SendRequestAsync(Request);

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool SendRequestAsync(RequestModel request)
		{
			request.AddHeader<byte, char>("Host"u8, Host);
			_headSent = request.FirstSpan.SequenceEqual("HEAD"u8);
			// The preparation is the same as in SendRequest, but the bytes go through the base
			// asynchronous send, which returns a bool instead of the long from Send.
			return SendAsync<byte>(request);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		protected internal override void OnReceived(byte[] buffer, long offset, long size)
		{
			// In the header phase the whole chunk is handed to ReceiveHeader, and the header
			// callback fires once it reports the header complete.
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
				// The chunk has already gone to the header parser, so size is zeroed. The
				// ReceiveBody call below then gets no new bytes and only decides whether the
				// response is already complete, as after EndAtHeader.
				size = 0;
			}
			// A header parse error is reported, the response is cleared and the connection is
			// closed; returning here skips the body step.
			if (Response.IsErrorSet)
			{
				OnReceivedResponseError(Response, "Invalid HTTP response header!");
				Response.Clear();
				Disconnect();
				return;
			}

			// A completed body raises OnReceivedResponse and clears the model, so the same
			// Response instance parses the next message on this connection.
			if (Response.ReceiveBody(buffer, (int)offset, (int)size))
			{
				OnReceivedResponse(Response);
				Response.Clear();
				return;
			}

			// When ReceiveBody returns false without an error, more bytes are needed, and the
			// partial state stays in Response until the next call.
			if (Response.IsErrorSet)
			{
				OnReceivedResponseError(Response, "Invalid HTTP response body!");
				Response.Clear();
				Disconnect();
			}
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		protected override void OnDisconnected()
		{
			// A response whose body is still pending at disconnect is delivered as it stands,
			// before the models are disposed.
			if (Response.IsPendingBody())
				OnReceivedResponse(Response);
			
			// Both models are disposed and nulled, so any later access to Request or Response
			// rents new ones.
			_request?.Dispose();
			_request = null;
			_response?.Dispose();
			_response = null;
			// The base handling runs last, after the response callback and the disposal.
			base.OnDisconnected();
		}

		/// <summary>
		/// Each of these three hooks only invokes its delegate, so a subclass can override them to
		/// handle events without setting the properties.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		protected internal virtual void OnReceivedResponseHeader(ResponseModel response)
		{
			OnResponseHeader?.Invoke(response);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		protected internal virtual void OnReceivedResponse(ResponseModel response)
		{
			OnResponse?.Invoke(response);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		protected internal virtual void OnReceivedResponseError(ResponseModel response, string error)
		{
			OnResponseError?.Invoke(response, error);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static long SendRequest(RequestModel request, Action<ResponseModel> onResponse, Action<string>? onError = null)
		{
			// The client instance comes from DIExtensions.GetModelT. Its synchronous Connect
			// result decides whether anything is sent.
			var client = DIExtensions.GetModelT<HttpClient>();

			if (!client.Connect())
			{
				onError?.Invoke("Failed to connect to the server.");
				// On a failed connection onError receives a message and zero is returned.
				return 0;
			}

			// Header and body parse errors are forwarded as their message strings, and the
			// ResponseModel argument is dropped.
			client.OnResponseError = (x, err) => onError?.Invoke(err);
			// An exception from onResponse becomes an onError message, and the finally block
			// disconnects after the first response whether or not the handler threw. Both
			// callbacks are assigned before SendRequest.
			client.OnResponse = x =>
			{
				try
				{
					onResponse(x);
				}
				catch (Exception e)
				{
					onError?.Invoke("Error in response handler: " + e.Message);
				}
				finally
				{
					client.Disconnect();
				}
			};
			// Returns whatever the synchronous instance SendRequest returns for this request.
			return client.SendRequest(request);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static long SendHeadRequest<T>(ReadOnlySpan<T> url, Action<ResponseModel> onResponse, Action<string>? onError = null) where T : unmanaged
		{
			// The request is rented, built by the extension method and disposed when this method
			// returns, after the send call has returned.
			using var request = ObjectPool.Rent<RequestModel>().MakeHeadRequest<T>(url);
			return SendRequest(request, onResponse, onError);
		}


		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static long SendGetRequest<T>(ReadOnlySpan<T> url, Action<ResponseModel> onResponse, Action<string>? onError = null) where T : unmanaged
		{
			using var request = ObjectPool.Rent<RequestModel>().MakeGetRequest<T>(url);
			return SendRequest(request, onResponse, onError);
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static long SendPostRequest<TUrl, TBody>(ReadOnlySpan<TUrl> url, ReadOnlySpan<TBody> body, Action<ResponseModel> onResponse, Action<string>? onError = null) where TUrl : unmanaged where TBody : unmanaged
		{
			using var request = ObjectPool.Rent<RequestModel>().MakePostRequest(url, body);
			return SendRequest(request, onResponse, onError);
		}
		/// <summary>
		/// This overload also sets a content type and otherwise matches the two-argument POST
		/// helper.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static long SendPostRequest<TUrl, TType, TBody>(ReadOnlySpan<TUrl> url, ReadOnlySpan<TType> contentType, ReadOnlySpan<TBody> body, Action<ResponseModel> onResponse, Action<string>? onError = null) where TUrl : unmanaged where TType : unmanaged where TBody : unmanaged
		{
			using var request = ObjectPool.Rent<RequestModel>().MakePostRequest(url, contentType, body);
			return SendRequest(request, onResponse, onError);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static long SendPutRequest<TUrl, TBody>(ReadOnlySpan<TUrl> url, ReadOnlySpan<TBody> body, Action<ResponseModel> onResponse, Action<string>? onError = null) where TUrl : unmanaged where TBody : unmanaged
		{
			using var request = ObjectPool.Rent<RequestModel>().MakePutRequest(url, body);
			return SendRequest(request, onResponse, onError);
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static long SendPutRequest<TUrl, TType, TBody>(ReadOnlySpan<TUrl> url, ReadOnlySpan<TType> contentType, ReadOnlySpan<TBody> body, Action<ResponseModel> onResponse, Action<string>? onError = null) where TUrl : unmanaged where TType : unmanaged where TBody : unmanaged
		{
			using var request = ObjectPool.Rent<RequestModel>().MakePutRequest(url, contentType, body);
			return SendRequest(request, onResponse, onError);
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static long SendDeleteRequest<T>(ReadOnlySpan<T> url, Action<ResponseModel> onResponse, Action<string>? onError = null) where T : unmanaged
		{
			using var request = ObjectPool.Rent<RequestModel>().MakeDeleteRequest<T>(url);
			return SendRequest(request, onResponse, onError);
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static long SendOptionsRequest<T>(ReadOnlySpan<T> url, Action<ResponseModel> onResponse, Action<string>? onError = null) where T : unmanaged
		{
			using var request = ObjectPool.Rent<RequestModel>().MakeOptionsRequest<T>(url);
			return SendRequest(request, onResponse, onError);
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static long SendTraceRequest<T>(ReadOnlySpan<T> url, Action<ResponseModel> onResponse, Action<string>? onError = null) where T : unmanaged
		{
			using var request = ObjectPool.Rent<RequestModel>().MakeTraceRequest<T>(url);
			return SendRequest(request, onResponse, onError);
		}
	}
}
