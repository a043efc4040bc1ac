/*
 * Splits a TCP byte stream into command frames, builds outgoing frames, and runs the per-frame
 * loop that hands received commands to the router. A frame is one command byte, a four-byte
 * big-endian payload length, then the payload, all held in a pooled buffer. The transport's
 * receive path calls ProcessStream, which copies each complete frame into its own rented CmdModel
 * and queues it on the shared channel. Update later drains that channel, routes each packet and
 * returns it to the pool. Outgoing packets are built with SetCmd and the Write methods, then
 * framed by BuildFrameSpan.
 */
using ElleVia.Contract;
using ElleVia.Memory;
using ElleVia.Pool;
using RALDARO.ClientNew.Engine;
using RALDARO.ClientNew.GameplayModes;
using RALDARO.ClientNew.Infrastructure.Collections;
using RALDARO.ClientNew.Infrastructure.GodotAdapters;
using RALDARO.ClientNew.Network.Routing;
using System;
using System.Buffers.Binary;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Channels;

namespace RALDARO.ClientNew.Network.Core {
    public class CmdModel : PooledObject<CmdModel>, IRoutable {
        /// <summary>
        /// One route per possible command byte, built once so UrlRoute needs no work per call;
        /// index i is cast to sbyte first, so slot 255 holds "/v1/cmd/-1".
        /// </summary>
        private static readonly byte[][] s_urlTable = new byte[256][];

        /// <summary>
        /// Unbounded queue between the network receive path, which writes, and Update, which reads;
        /// every queued packet is rented from the pool and must be disposed by whoever takes it
        /// out.
        /// </summary>
        public static Channel<(CmdModel packet, RaldaroClientTransport client)> cmdChannel = Channel.CreateUnbounded<(CmdModel, RaldaroClientTransport)>();
        public static bool isLoadingData = false;
        public static bool isStopReadMessage = false;
        public static bool isConnectOK = false;
        public static bool isConnectionFail = false;
        public static bool isDisconnected = false;
        public static bool isMain = false;
        public static MyHashTable frameHT_NEWBOSS = new MyHashTable();

        /// <summary>
        /// A packet kept past its routing call; Update and ResetStateOnDisconnect skip disposing it
        /// while it is held here.
        /// </summary>
        public static CmdModel PendingMapInfoPacket = null;

        static CmdModel() {
            for (int i = 0; i < 256; i++) {
                sbyte c = (sbyte)i;
                s_urlTable[i] = Encoding.UTF8.GetBytes($"/v1/cmd/{c}");
            }
        }

        public ElleVia.Memory.Buffer Cache => _cache ??= ObjectPool.Rent<ElleVia.Memory.Buffer>();

        private ElleVia.Memory.Buffer _cache = null;
        private int _readOffset = 0;
        private int _payloadOffset = 0;
        private int _payloadLength = 0;

        public sbyte Cmd { get; set; }

        public ReadOnlySpan<byte> MethodRoute => "MSG"u8;

        /// <summary>
        /// Casting through byte maps negative commands to the upper half of the table, e.g. Cmd -1
        /// reads slot 255.
        /// </summary>
        public ReadOnlySpan<byte> UrlRoute => s_urlTable[(byte)Cmd];

        public ReadOnlySpan<byte> AuthToken => default;

        /// <summary>
        /// Inbound packets have a known length and return exactly that slice; outbound packets have
        /// length 0 and return everything after the 5-byte header; a model with no header returns
        /// the whole buffer.
        /// </summary>
        public ReadOnlySpan<byte> Payload {
            get {
                if (_payloadLength > 0)
                    return Cache.AsReadOnlySpan(_payloadOffset, _payloadLength);

                if (_payloadOffset > 0 && Cache.Size >= _payloadOffset)
                    return Cache.AsReadOnlySpan(_payloadOffset, (int)(Cache.Size - _payloadOffset));

                return Cache.AsReadOnlySpan();
            }
        }

        public CmdModel() { }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void EnsureOutboundHeader() {
            if (_payloadOffset == 0 && _payloadLength == 0 && Cache.Size == 0) {
                Cache.Resize(5);
                _payloadOffset = 5;
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public CmdModel SetCmd(sbyte cmd) {
            Cmd = cmd;
            EnsureOutboundHeader();
            return this;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public ReadOnlySpan<byte> BuildFrameSpan() {
            EnsureOutboundHeader();

            if (_payloadOffset == 5 && Cache.Size >= 5) {
                int payloadLen = (int)(Cache.Size - 5);
                var span = Cache.AsSpan();

                span[0] = (byte)Cmd;
                System.Buffers.Binary.BinaryPrimitives.WriteInt32BigEndian(span.Slice(1, 4), payloadLen);

                return span;
            }
            // Any layout other than the 5-byte outbound header gives an empty span, which the
            // transport's Send treats as nothing to send.
            return ReadOnlySpan<byte>.Empty;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public byte[] GetData() => Payload.ToArray();

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public CmdModel Write<T>(T value) where T : unmanaged {
            EnsureOutboundHeader();
            Cache.AppendBE(value);
            return this;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public CmdModel Write(ReadOnlySpan<char> span) {
            EnsureOutboundHeader();
            // Two bytes are reserved for a ushort length prefix, the text is appended, and the
            // prefix is then filled with the length that Append returns.
            long lengthOffset = Cache.Size;
            Cache.Resize(Cache.Size + 2);
            long length = Cache.Append(span);
            Cache.WriteBE(lengthOffset, (ushort)length, true);

            return this;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public CmdModel Write(ReadOnlySpan<byte> data) {
            EnsureOutboundHeader();
            Cache.Append(data);
            return this;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public CmdModel Write(ReadOnlySpan<sbyte> data) {
            EnsureOutboundHeader();
            Cache.Append(data);
            return this;
        }

        #region Compat

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public CmdModel writer() => this;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void cleanup() { }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public CmdModel writeByte(sbyte value) => Write(value);

        /// <summary>
        /// The int is cast to sbyte, so only its low 8 bits are written.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public CmdModel writeByte(int value) => Write((sbyte)value);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public CmdModel writeSByte(sbyte value) => Write(value);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public CmdModel writeShort(short value) => Write(value);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public CmdModel writeShort(int value) => Write((short)value);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public CmdModel writeInt(int value) => Write(value);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public CmdModel writeLong(long value) => Write(value);

        /// <summary>
        /// Booleans go out as a single byte, 1 or 0, matching ReadBool, which treats any value
        /// above 0 as true.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public CmdModel writeBoolean(bool value) => Write((byte)(value ? 1 : 0));

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public CmdModel writeUTF(string value) => Write((value ?? string.Empty).AsSpan());

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public CmdModel write(ReadOnlySpan<byte> data) => Write(data);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public CmdModel write(byte[] data) {
            if (data == null) return this;
            return Write(data.AsSpan());
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public CmdModel write(byte[] data, int offset, int length) {
            // A null array or a length of zero or less writes nothing and still returns this for
            // chaining.
            if (data != null && length > 0)
                Write(data.AsSpan(offset, length));
            return this;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public CmdModel writeChar(char value) {
            // A char takes two bytes: a zero byte, then its low 8 bits, so 'A' is written as 00
            // 41.
            Write((byte)0);
            Write((sbyte)value);
            return this;
        }

        public int ReadOffset => _readOffset;
        public int RemainingBytes => Math.Max(0, _payloadLength - _readOffset);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public T Read<T>() where T : unmanaged {
            int size = Unsafe.SizeOf<T>();
            if (_readOffset + size > _payloadLength)
                throw new EndOfStreamException($"Cannot read {size} bytes from payload, only {RemainingBytes} bytes remaining.");

            var value = Cache.ReadBE<T>(_payloadOffset + _readOffset);
            _readOffset += size;
            return value;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool ReadBool() => Read<byte>() > 0;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public string ReadString() {
            // Strings carry a ushort byte-count prefix, the same layout Write(ReadOnlySpan<char>)
            // produces; a zero count returns an empty string without reading further.
            ushort len = Read<ushort>();
            if (len == 0) return string.Empty;

            if (_readOffset + len > _payloadLength)
                throw new EndOfStreamException($"Cannot read string of {len} bytes, only {RemainingBytes} bytes remaining.");

            var span = Cache.AsReadOnlySpan(_payloadOffset + _readOffset, len);
            _readOffset += len;

            return Encoding.UTF8.GetString(span);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public ReadOnlySpan<byte> ReadByteArray() {
            int len = Read<int>();
            if (len <= 0) return ReadOnlySpan<byte>.Empty;

            if (_readOffset + len > _payloadLength)
                throw new EndOfStreamException($"Cannot read byte array of {len} bytes, only {RemainingBytes} bytes remaining.");

            // The returned span points into this packet's pooled buffer, so it is only valid until
            // the packet is disposed.
            var span = Cache.AsReadOnlySpan(_payloadOffset + _readOffset, len);
            _readOffset += len;

            return span;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public ReadOnlySpan<byte> ReadBytes(int len) {
            if (len <= 0) return ReadOnlySpan<byte>.Empty;
            if (_readOffset + len > _payloadLength)
                throw new EndOfStreamException($"Cannot read {len} bytes from payload, only {RemainingBytes} bytes remaining.");

            var span = Cache.AsReadOnlySpan(_payloadOffset + _readOffset, len);
            _readOffset += len;
            return span;
        }

        #endregion

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void ProcessStream(ReadOnlySpan<byte> incomingData, RaldaroClientTransport client) {
            // The parser keeps bytes between calls, so a frame split across several receives is
            // joined here before parsing.
            Cache.Append(incomingData);

            while (true) {
                var available = Cache.AsSpan();
                if (available.Length < 5)
                    break;

                byte cmd = available[0];
                int payloadLen = System.Buffers.Binary.BinaryPrimitives.ReadInt32BigEndian(available.Slice(1, 4));

                // A negative length or one above 10,000,000 bytes ends the connection and drops
                // the loop instead of waiting for data that would never form a frame.
                if (payloadLen < 0 || payloadLen > 10000000) {
                    client.Disconnect();
                    return;
                }

                int totalFrameLen = 5 + payloadLen;
                // Incomplete frames stay buffered. Example: 12 bytes held and a header saying 10
                // gives a total of 15, so the loop waits for 3 more bytes.
                if (available.Length < totalFrameLen)
                    break;

                var packet = ObjectPool.Rent<CmdModel>();
                packet.Cmd = (sbyte)cmd;
                packet._payloadOffset = 5;
                packet._payloadLength = payloadLen;
                packet._readOffset = 0;

                // The whole frame, header included, is copied, so the packet's payload starts at
                // offset 5 just like an outbound frame.
                packet.Cache.Append<byte>(available.Slice(0, totalFrameLen));

                cmdChannel.Writer.TryWrite((packet, client));
                // The consumed frame is removed only after it has been copied out, so the next
                // pass starts at the next header.
                Cache.Remove(0, totalFrameLen);
            }
        }

        #region Legacy Main

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void OnConnectOK(bool isMainSession) {
            isMain = isMainSession;
            mSystem.onConnectOK();
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void OnConnectionFail(bool isMainSession) {
            isMain = isMainSession;
            mSystem.onConnectionFail();
        }

        /// <summary>
        /// Clears the stop flag, drops the held packet and every queued packet, then resets
        /// teleport and map-loading state; errors are logged rather than thrown so the disconnect
        /// callback still runs.
        /// </summary>
        public static void ResetStateOnDisconnect() {
            try {
                isStopReadMessage = false;
                if (PendingMapInfoPacket != null) {
                    PendingMapInfoPacket.Dispose();
                    PendingMapInfoPacket = null;
                }

                while (cmdChannel.Reader.TryRead(out var item)) {
                    if (item.packet != null) {
                        if (item.packet != PendingMapInfoPacket) {
                            item.packet.Dispose();
                        }
                    }
                }

                Teleport.vTeleport?.removeAllElements();
                if (Char.myCharz() != null) {
                    Char.myCharz().isTeleport = false;
                }
                Char.ischangingMap = false;
                Char.isLoadingMap = false;
                AutoMapMode.FinishXmap();
            } catch (Exception e) {
                Godot.GD.PrintErr("[CmdModel] Error resetting state on disconnect: " + e);
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void OnDisconnected(bool isMainSession) {
            isMain = isMainSession;
            ResetStateOnDisconnect();

            mSystem.onDisconnected();
        }

        public static void Update() {
            int cmdProcessed = 0;
            // While loading data, at most 15 commands are handled per call so a burst cannot stall
            // a frame; otherwise the queue is drained completely.
            int maxProcessPerFrame = isLoadingData || ServerListScreen.isGetData ? 15 : int.MaxValue;

            while (cmdProcessed < maxProcessPerFrame) {
                if (isStopReadMessage || !cmdChannel.Reader.TryRead(out var item))
                    break;

                try {
                    GameCanvas.timeLoading = 15;

                    var packet = item.packet;
                    var client = item.client;

                    Godot.GD.Print("=========> [READ] cmd= " + packet.Cmd);
                    ClientAppRoute.Route(packet, client);
                } catch (Exception e) {
                    Godot.GD.PrintErr($"[MainGodot] Error processing command ({item.packet?.Cmd}): {e}");
                } finally {
                    // Packets are disposed even when routing throws, except the one the handler
                    // stored in PendingMapInfoPacket.
                    if (item.packet != null && item.packet != PendingMapInfoPacket) {
                        item.packet.Dispose();
                    }
                }

                cmdProcessed++;
                // A handler can set isStopReadMessage to halt processing right after its own
                // command, leaving the rest queued.
                if (isStopReadMessage)
                    break;
            }
        }

        #endregion
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected override void Reset() {
            _cache?.Dispose();
            _cache = null;
            Cmd = 0;
            _readOffset = 0;
            _payloadOffset = 0;
            _payloadLength = 0;
        }
    }
}
