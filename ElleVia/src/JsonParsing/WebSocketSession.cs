/*
 * Encodes outgoing WebSocket frames and decodes incoming ones for one transport, passing decoded
 * events to an IWebSocketHandler. The send paths turn a typed payload into bytes, frame it through
 * FrameCodec with client or server masking rules, and send the pooled result. ProcessData drives a
 * lazily rented FrameCodec. Each complete frame is checked for masking, dispatched to data,
 * fragment or control handling, then discarded from the receive buffer. The codec is disposed once
 * no buffered bytes or fragments remain.
 */
using System.Buffers;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text.Unicode;
using ElleVia;
using ElleVia.Memory;
using ElleVia.Model;
using ElleVia.NetCoreServer.Transport.Core;
using ElleVia.Pool;
using Buffer = ElleVia.Memory.Buffer;

namespace JsonParsing
{
	internal class WebSocketSession
	{
		private readonly SessionTransport _transport;
		private FrameCodec? _protocol;
		internal readonly bool IsClient;

		/// <summary>
		/// Servers require masked frames and clients require unmasked ones, and ProcessData checks
		/// this only once IsWsConnected is set.
		/// </summary>
		private readonly bool _expectMaskedFrames;
		protected readonly IWebSocketHandler handler;

		public bool IsWsConnected;
		/// <summary>
		/// Passed to FrameCodec.WriteFrame with every outgoing frame.
		/// </summary>
		protected readonly byte[] maskKey = new byte[4];
		/// <summary>
		/// GenerateKey fills this with 16 random bytes at construction and on each later call.
		/// </summary>
		protected internal readonly byte[] WebSocketKey = new byte[16];

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public WebSocketSession(SessionTransport sessionTransport, IWebSocketHandler impl)
		{
			_transport = sessionTransport;
			IsClient = sessionTransport is ClientTransport;
			_expectMaskedFrames = !IsClient;
			handler = impl;
			GenerateKey();
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void GenerateKey()
		{
			Random.Shared.NextBytes(WebSocketKey);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public long SendFrame<T>(ReadOnlySpan<T> buffer, byte opCode, int closeCode = 0)
			where T : unmanaged
		{
			using var msg = GetMessageBuffer<T>(opCode, buffer, closeCode);
			return _transport.Send<byte>((ReadOnlySpan<byte>)msg);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool SendFrameAsync<T>(ReadOnlySpan<T> buffer, byte opCode, int closeCode = 0)
			where T : unmanaged
		{
			using var msg = GetMessageBuffer<T>(opCode, buffer, closeCode);
			{
				return _transport.SendAsync<byte>((ReadOnlySpan<byte>)msg);
			}
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private Buffer GetMessageBuffer<T>(byte opcode, ReadOnlySpan<T> buffer, int closeCode = 0)
			where T : unmanaged
		{
			// Byte payloads are reinterpreted in place. Char payloads are appended into a pooled
			// Buffer first and framed from its bytes. Any other unmanaged type is framed from its
			// raw memory.
			if (typeof(T) == typeof(byte))
				return GetMessageBuffer(opcode,
					MemoryMarshal.AsBytes<T>(buffer), closeCode);

			if (typeof(T) == typeof(char))
				using (var msg = ObjectPool.Rent<Buffer>())
				{
					msg.Append<T>(buffer);
					return GetMessageBuffer(opcode, (ReadOnlySpan<byte>)msg, closeCode);
				}

			var span = MemoryMarshal.AsBytes(buffer);
			return GetMessageBuffer(opcode, span, closeCode);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private Buffer GetMessageBuffer(byte opCode, ReadOnlySpan<byte> buffer, int closeCode = 0)
		{
			// Only the low four bits are the opcode, so isClose is true for a close frame (8) even
			// with FIN set.
			var isClose = (opCode & 0x0F) == FrameCodec.CloseOpcode;
			// The Buffer is sized by GetFrameSize before writing and resized to the count
			// WriteFrame returns. The caller owns it, and SendFrame and SendFrameAsync dispose it
			// with using.
			var bufferSize = FrameCodec.GetFrameSize(buffer.Length, isClose, IsClient);
			var dataFrame = ObjectPool.Rent<Buffer>();
			dataFrame.Resize(bufferSize);
			var actualSize = FrameCodec.WriteFrame(opCode, IsClient, maskKey, buffer,
				dataFrame.Data.AsSpan(0, bufferSize), closeCode);
			dataFrame.Resize(actualSize);
			return dataFrame;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void SendRange(byte[] buffer, long offset, long size)
		{
			ProcessData(buffer.AsSpan((int)offset, (int)size));
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void ProcessData(ReadOnlySpan<byte> buffer)
		{
			_protocol ??= ObjectPool.Rent<FrameCodec>();
			while (_protocol.TryReceiveFrame(buffer, out var dataFrame))
			{
				// The input span is handed in only on the first pass; emptying it means later
				// passes only take further frames the codec already holds.
				buffer = [];

				// A masking mismatch on a connected session reports close status 1002 and drops
				// the codec's buffers.
				if (IsWsConnected && dataFrame.Masked != _expectMaskedFrames)
				{
					handler.OnWsClose(null!, 0, 0, 1002);
					_protocol.DisposeBuffers();
					return;
				}

				HandleDataFrame(dataFrame);
				// Handler callbacks can run CleanupSession, which sets _protocol to null, so
				// processing stops here.
				if (_protocol is null) return;
				if (_protocol.ProtocolError || _protocol.ReceiveBuffer is null)
				{
					_protocol.ReleaseEmptyBuffer();
					return;
				}

				// Offset plus payload length is the whole frame's length in the receive buffer.
				// For example, a 2-byte header with a 5-byte payload gives 7 bytes to discard.
				var longSize =  dataFrame.PayloadOffset + dataFrame.PayloadLength;
				if (longSize <= 0 || longSize > int.MaxValue)
				{
					handler.OnWsError("Invalid WebSocket frame size");
					_protocol.DisposeBuffers();
					return;
				}
				var size = (int)longSize;
				_protocol.DiscardBytes(size);
				
				_protocol.ReleaseEmptyBuffer();
			}

			if (_protocol.ProtocolError)
				handler.OnWsError("Invalid WebSocket frame received");
			_protocol.ReleaseEmptyBuffer();
			// The codec is kept while unread bytes or an unfinished fragmented message remain.
			// Otherwise it is disposed, and the next call rents a fresh one.
			if (_protocol is not null)
			{
				if (_protocol.ReceiveBuffer is null || _protocol.ReceiveBuffer.Size == 0)
				{
					if (_protocol.FragmentBuffer is null)
					{
						_protocol.Dispose();
						_protocol = null;
					}
				}
			}
			
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void NotifyDisconnecting()
		{
			if (IsWsConnected)
				handler.OnWsDisconnecting();
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void CleanupSession()
		{
			// Clearing IsWsConnected before the callback means OnWsDisconnected fires only once,
			// even if CleanupSession runs again.
			if (IsWsConnected)
			{
				IsWsConnected = false;
				handler.OnWsDisconnected();
			}

			if (_protocol != null)
			{
				_protocol.Dispose();
				_protocol = null;
			}
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private void HandleDataFrame(FrameCodec.FrameHeader frame)
		{
			var size = (int)frame.PayloadLength;
			var offset = frame.PayloadOffset;
			var source = _protocol.ReceiveBuffer.AsSpan(offset, size);
			// Opcodes 0x3 to 0x7 and anything above Pong are rejected: ProtocolError is set, the
			// receive buffer is emptied, and the handler gets OnWsClose with 1002.
			if (frame.Opcode > FrameCodec.PongOpcode || frame.Opcode is >= 0x3 and <= 0x7)
			{
				_protocol.ProtocolError = true;
				_protocol.ReceiveBuffer?.Resize(0);
				handler.OnWsClose(null!, 0, 0, 1002);
				return;
			}


			if (frame.Opcode == FrameCodec.ContinuationOpcode)
			{
				// The codec joins the fragment to the pending message and returns the whole
				// message only when it reports completion. The message Buffer is disposed after
				// the handler has read it.
				if (_protocol.TryAppendFragment(frame, source, out var message))
				{
					handler.OnWsReceived(message.Data, 0, (int)message.Size);
					message.Dispose();
				}

				return;
			}

			switch (frame.Opcode)
			{
				// Opcodes from Close upward that passed the check above go to HandleControlFrame.
				case >= FrameCodec.CloseOpcode:
					HandleControlFrame(frame);
					return;
				default:
					// A data frame without FIN starts a fragmented message in the codec; a final
					// one is delivered straight from the receive buffer at its payload offset.
					if (!frame.Fin)
						_protocol.AppendFragment(source);
					else
						handler.OnWsReceived(_protocol.ReceiveBuffer.Data, offset, size);
					break;
			}
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private void HandleControlFrame(FrameCodec.FrameHeader frame)
		{
			var size = (int)frame.PayloadLength;
			var source = _protocol.ReceiveBuffer.Data;
			var offset = frame.PayloadOffset;
			switch (frame.Opcode)
			{
				case FrameCodec.PingOpcode:
					handler.OnWsPing(source, offset, size);
					break;
				case FrameCodec.PongOpcode:
					handler.OnWsPong(source, offset, size);
					break;
				case FrameCodec.CloseOpcode:
					var status = 1000;

					// With fewer than two payload bytes there is no status, so the close is
					// reported as 1000 with the payload as it is.
					if (size < 2)
					{
						handler.OnWsClose(source, offset, size, status);
						return;
					}

					// The status is big-endian, so bytes 0x03 0xE9 give 1001.
					status = source[offset] << 8 | source[offset + 1];
					var reasonOffset = offset + 2;
					var reasonSize = size - 2;
					// An invalid code closes with 1002 and a non-UTF-8 reason with 1007; both set
					// ProtocolError so ProcessData stops reading frames.
					if (!IsValidCloseStatus(status))
					{
						handler.OnWsClose(null!, 0, 0, 1002);
						_protocol.ProtocolError = true;
						_protocol.ReceiveBuffer?.Resize(0);
						return;
					}

					if (reasonSize > 0 && !IsValidUtf8(source.AsSpan(reasonOffset, reasonSize)))
					{
						handler.OnWsClose(null!, 0, 0, 1007);
						_protocol.ProtocolError = true;
						_protocol.ReceiveBuffer?.Resize(0);
						return;
					}

					// Only the reason text after the two status bytes is passed on.
					handler.OnWsClose(source, reasonOffset, reasonSize, status);
					break;
			}
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		protected static bool ContainsToken(ReadOnlySpan<byte> headerValues, ReadOnlySpan<byte> expectedKey)
		{
			var index = 0;
			for (var i = 0; i <= headerValues.Length; ++i)
				if (i == headerValues.Length || headerValues[i] == ',')
				{
					var token = headerValues.Slice(index, i - index);
					while (token.Length > 0 && token[0] == ' ')
						token = token.Slice(1);
					while (token.Length > 0 && token[^1] == ' ')
						token = token[..^1];
					if (Buffer.Equals<byte>(token, expectedKey, true))
						return true;
					index = i + 1;
				}

			return false;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static bool IsValidCloseStatus(int status)
		{
			// Accepts 1000 to 1003, 1007 to 1014 and 3000 to 4999; for example, 1005 and 2000 fail
			// and 4000 passes.
			if (status is < 1000 or >= 5000)
				return false;

			if (status is >= 1004 and <= 1006 or 1015)
				return false;

			if (status is >= 1016 and <= 2999)
				return false;

			return true;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static bool IsValidUtf8(ReadOnlySpan<byte> data)
		{
			return Utf8.IsValid(data);
		}
	}
}
