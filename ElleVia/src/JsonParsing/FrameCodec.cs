/*
 * Encodes and decodes WebSocket frames (RFC 6455): a two-byte header with FIN, reserved bits and
 * opcode, an optional 16- or 64-bit length, an optional four-byte mask key, then the payload.
 * WriteFrame and GetFrameSize build single outgoing frames. TryReceiveFrame gathers incoming bytes
 * in a pooled ReceiveBuffer, parses a header through TryParseFrame, checks the protocol rules and
 * unmasks the payload in place. A received frame stays at the front of ReceiveBuffer until
 * DiscardBytes removes it, while fragments collect in FragmentBuffer, whose presence decides
 * whether continuation frames are accepted.
 */
using System;
using ElleVia.Memory;
using ElleVia.Pool;
using ElleVia.Utf8;
using Buffer = ElleVia.Memory.Buffer;

namespace JsonParsing;

internal class FrameCodec : PooledObject<FrameCodec>
{
    /// <summary>
    /// Decoded header fields; PayloadOffset counts every header byte, mask key included, so the
    /// payload starts at that index.
    /// </summary>
    public struct FrameHeader
    {
        /// <summary>
        /// Holds the three RSV bits; TryReceiveFrame rejects any frame where they are nonzero.
        /// </summary>
        public byte ReservedBits;
        public byte Opcode;
        public bool Fin;
        public bool Masked;
        public int PayloadOffset;
        public long PayloadLength;
        public byte MaskKey0;
        public byte MaskKey1;
        public byte MaskKey2;
        public byte MaskKey3;
    }
    /// <summary>
    /// Holds received bytes not yet discarded, and is null after ReleaseEmptyBuffer or
    /// DisposeBuffers.
    /// </summary>
    public Buffer? ReceiveBuffer;
    /// <summary>
    /// Set when TryReceiveFrame rejects a frame, which separates that failure from a false return
    /// that only means more bytes are needed.
    /// </summary>
    public bool ProtocolError;
    /// <summary>
    /// Non-null while a fragmented message is open.
    /// </summary>
    public Buffer? FragmentBuffer;
    
    /// <summary>
    /// Caps a single frame's payload at 64 MiB.
    /// </summary>
    private const long MaxPayloadLength = 64L * 1024 * 1024;
    public const byte FinBit = 0x80;
    private const byte MaskBit = 0x80;
    public const byte ContinuationOpcode = 0x0;
    public const byte TextOpcode = 0x1;
    public const byte BinaryOpcode = 0x2;
    public const byte CloseOpcode = 0x8;
    public const byte PingOpcode = 0x9;
    public const byte PongOpcode = 0xA;
    
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public FrameCodec()
    {
        // A new instance starts with no buffers; they are rented on first use.
        this.DisposeBuffers();
    }
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public static int WriteFrame(byte opcode, bool masked, ReadOnlySpan<byte> maskKey, ReadOnlySpan<byte> payload, Span<byte> destination, int closeCode = 0)
    {
        // Only the first four key bytes are used; any extra bytes are ignored.
        if (masked && maskKey.Length < 4)
            throw new System.ArgumentException("maskKey must be at least 4 bytes", nameof(maskKey));
        // Keeping only the low four bits stops the opcode from spilling into the FIN or reserved
        // bits. FIN is always set, so every frame written is unfragmented.
        opcode &= 0x0F;
        // A close frame gets a 2-byte code before its payload only when it has reason bytes or a
        // nonzero code; an empty close with code 0 carries no payload.
        bool isClose = opcode == CloseOpcode && (payload.Length > 0 || closeCode != 0);
        int payloadLen = isClose ? payload.Length + 2 : payload.Length;
        int position = 0;
        destination[position++] = (byte)(FinBit | opcode);
        // Lengths up to 125 fit in the second byte; up to 65535 use marker 126 plus two bytes, and
        // above that marker 127 plus eight bytes. For example, 200 is written as 0x7E, 0x00, 0xC8.
        if (payloadLen <= 125)
        {
            destination[position++] = (byte)((masked ? MaskBit : 0) | payloadLen);
        }
        else if (payloadLen <= 65535)
        {
            destination[position++] = (byte)((masked ? MaskBit : 0) | 126);
            System.Buffers.Binary.BinaryPrimitives.WriteUInt16BigEndian(destination.Slice(position, 2), (ushort)payloadLen);
            position += 2;
        }
        else
        {
            destination[position++] = (byte)((masked ? MaskBit : 0) | 127);
            System.Buffers.Binary.BinaryPrimitives.WriteUInt64BigEndian(destination.Slice(position, 8), (ulong)payloadLen);
            position += 8;
        }
        if (masked)
        {
            // Reading and writing with the same byte order copies the four key bytes unchanged.
            System.Buffers.Binary.BinaryPrimitives.WriteUInt32LittleEndian(destination.Slice(position, 4), System.Buffers.Binary.BinaryPrimitives.ReadUInt32LittleEndian(maskKey));
            position += 4;
        }
        int payloadStart = position;
        if (isClose)
        {
            // When masked, the code is XORed with key bytes 0 and 1 taken as one big-endian value,
            // which equals masking each code byte on its own.
            ushort raw = (ushort)closeCode;
            if (masked)
            {
                ushort mixed = (ushort)(raw ^ ((maskKey[0] << 8) | maskKey[1]));
                System.Buffers.Binary.BinaryPrimitives.WriteUInt16BigEndian(destination.Slice(payloadStart, 2), mixed);
            }
            else
            {
                System.Buffers.Binary.BinaryPrimitives.WriteUInt16BigEndian(destination.Slice(payloadStart, 2), raw);
            }
            payloadStart += 2;
        }
        if (masked)
        {
            // Reason bytes start at payload index 2, after the code, so an offset of 2 continues
            // the key cycle; the first reason byte uses maskKey[2].
            int offset = isClose ? 2 : 0;
            for (int i = 0; i < payload.Length; i++)
                destination[payloadStart + i] = (byte)(payload[i] ^ maskKey[(i + offset) & 0x3]);
        }
        else
        {
            payload.CopyTo(destination.Slice(payloadStart));
        }
        // For example, 5 unmasked text bytes give a 2-byte header plus 5, returning 7. The
        // destination must hold GetFrameSize bytes, or the slices and writes throw.
        return position + payloadLen;
    }
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public static int GetFrameSize(int size, bool close, bool masked)
    {
        // Pass close only when WriteFrame would add the code, meaning the payload is nonempty or
        // the code is nonzero; otherwise the size is off by 2. A masked 200-byte frame gives
        // 2+2+4+200=208.
        int payloadLength = close ? size + 2 : size;
        int head = 2;
        if (payloadLength > 125) head += payloadLength <= 65535 ? 2 : 8;
        if (masked) head += 4;
        return head + payloadLength;
    }
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public bool TryReceiveFrame(ReadOnlySpan<byte> source, out FrameHeader frame)
    {
        frame = new FrameHeader();
        // Cleared on every call, so the flag reflects only the latest call.
        this.ProtocolError = false;
        this.ReceiveBuffer ??= ObjectPool.Rent<Buffer>();
        this.ReceiveBuffer.Append(source);
        // Every path through the body returns or breaks, so at most one frame is examined per
        // call.
        while (this.ReceiveBuffer.Size >= 2)
        {
            if (!TryParseFrame(this.ReceiveBuffer.AsSpan(), out frame)) break;
            // Checked before frameSize and before the later int cast: an 8-byte length with its
            // top bit set arrives here as a negative number.
            if (frame.PayloadLength < 0 || frame.PayloadLength > MaxPayloadLength)
            {
                this.ProtocolError = true;
                // Resizing to 0 drops every buffered byte, including any that followed the bad
                // frame.
                this.ReceiveBuffer.Resize(0);
                return false;
            }
            long frameSize = frame.PayloadOffset + frame.PayloadLength;
            // The header is complete but the payload is not, so the bytes stay buffered and the
            // call returns false with no error set.
            if (this.ReceiveBuffer.Size < frameSize) break;
            if (frame.ReservedBits != 0)
            {
                this.ProtocolError = true;
                this.ReceiveBuffer.Resize(0);
                return false;
            }
            // Control frames (opcode 8 and up) must be final and at most 125 bytes long; a 1-byte
            // close payload is rejected because a close code needs two bytes.
            if (frame.Opcode >= CloseOpcode && (!frame.Fin || frame.PayloadLength > 125 || (frame.Opcode == CloseOpcode && frame.PayloadLength == 1)))
            {
                this.ProtocolError = true;
                this.ReceiveBuffer.Resize(0);
                return false;
            }
            // A continuation frame is an error unless a fragmented message is already open.
            if (frame.Opcode == ContinuationOpcode)
            {
                if (this.FragmentBuffer is null)
                {
                    this.ProtocolError = true;
                    this.ReceiveBuffer.Resize(0);
                    return false;
                }
            }
            else if (this.FragmentBuffer is not null && frame.Opcode < CloseOpcode)
            {
                this.ProtocolError = true;
                this.ReceiveBuffer.Resize(0);
                return false;
            }
            // The payload is unmasked in place, so calling again before DiscardBytes would parse
            // the same header and XOR the payload a second time.
            if (frame.Masked) ApplyMask(this.ReceiveBuffer.AsSpan(frame.PayloadOffset, (int)frame.PayloadLength), frame.MaskKey0, frame.MaskKey1, frame.MaskKey2, frame.MaskKey3);
            return true;
        }
        return false;
    }
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    internal void ReleaseEmptyBuffer()
    {
        // The buffer is released only when empty, so bytes of a partial frame are never lost.
        if (this.ReceiveBuffer is not null && this.ReceiveBuffer.Size == 0)
        {
            this.ReceiveBuffer.Dispose();
            this.ReceiveBuffer = null;
        }
    }
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    internal void DiscardBytes(int size)
    {
        // A zero, negative or oversized count is ignored, and the buffer stays unchanged.
        if (this.ReceiveBuffer is null || size <= 0 || size > this.ReceiveBuffer.Size) return;
        var remain = (int)this.ReceiveBuffer.Size - size;
        // For example, with Size 10 and size 7, the last 3 bytes move to indices 0–2 and Size
        // becomes 3.
        if (remain > 0)
            this.ReceiveBuffer.AsSpan(size, remain).CopyTo(this.ReceiveBuffer.AsSpan(0, remain));
        this.ReceiveBuffer.Resize(remain);
    }
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveOptimization)]
    private static unsafe void ApplyMask(Span<byte> buffer, byte key0, byte key1, byte key2, byte key3)
    {
        if (buffer.Length == 0) return;
        fixed (byte* buf = &buffer.GetPinnableReference())
        {
            int idx = 0;
            // Vector widths of 32 and 16 are multiples of 4, so the repeated key lines up with
            // each block and idx stays a multiple of 4 for the scalar tail.
            if (System.Runtime.Intrinsics.X86.Avx2.IsSupported && buffer.Length >= 32)
            {
                System.Runtime.Intrinsics.Vector256<byte> keyVector = System.Runtime.Intrinsics.Vector256.Create(
                    key0, key1, key2, key3, key0, key1, key2, key3, key0, key1, key2, key3, key0, key1, key2, key3,
                    key0, key1, key2, key3, key0, key1, key2, key3, key0, key1, key2, key3, key0, key1, key2, key3);
                // For example, 40 bytes under AVX2 give one 32-byte block, with the remaining 8
                // bytes handled by the scalar loop.
                for (; idx <= buffer.Length - 32; idx += 32)
                {
                    System.Runtime.Intrinsics.Vector256<byte> vector =
                        System.Runtime.Intrinsics.X86.Avx2.Xor(
                            System.Runtime.Intrinsics.X86.Avx.LoadVector256(buf + idx), keyVector);
                    System.Runtime.Intrinsics.X86.Avx.Store(buf + idx, vector);
                }
            }
            else if (System.Runtime.Intrinsics.X86.Sse2.IsSupported && buffer.Length >= 16)
            {
                System.Runtime.Intrinsics.Vector128<byte> keyVector = System.Runtime.Intrinsics.Vector128.Create(
                    key0, key1, key2, key3, key0, key1, key2, key3, key0, key1, key2, key3, key0, key1, key2, key3);
                for (; idx <= buffer.Length - 16; idx += 16)
                {
                    System.Runtime.Intrinsics.Vector128<byte> vector =
                        System.Runtime.Intrinsics.X86.Sse2.Xor(
                            System.Runtime.Intrinsics.X86.Sse2.LoadVector128(buf + idx), keyVector);
                    System.Runtime.Intrinsics.X86.Sse2.Store(buf + idx, vector);
                }
            }
            byte* key = stackalloc byte[4];
            key[0] = key0;
            key[1] = key1;
            key[2] = key2;
            key[3] = key3;
            // idx & 3 selects the key by position in the payload, so byte i is XORed with key[i
            // mod 4].
            for (; idx < buffer.Length; idx++)
            {
                buf[idx] = (byte)(buf[idx] ^ key[idx & 0x3]);
            }
        }
    }
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    private static bool TryParseFrame(ReadOnlySpan<byte> buffer, out FrameHeader frame)
    {
        frame = default;
        // A false return means only that the header is incomplete; TryReceiveFrame handles all
        // validation.
        if (buffer.Length < 2) return false;

        byte b0 = buffer[0];
        byte b1 = buffer[1];
        frame.Fin = (b0 & 0x80) != 0;
        frame.ReservedBits = (byte)((b0 >> 4) & 0x7);
        frame.Opcode = (byte)(b0 & 0xF);
        frame.Masked = (b1 & 0x80) != 0;
        // This is the 7-bit length field, where the values 126 and 127 act as markers for longer
        // lengths.
        long size = b1 & 0x7F;
        int length = 2;
        if (size == 126)
        {
            if (buffer.Length < 4) return false;
            // For example, the bytes 0x01, 0x00 give 256.
            size = (buffer[2] << 8) | buffer[3];
            length = 4;
        }
        else if (size == 127)
        {
            if (buffer.Length < 10) return false;
            // Casting the unsigned value to long can give a negative number, which TryReceiveFrame
            // rejects.
            size = (long)System.Buffers.Binary.BinaryPrimitives.ReadUInt64BigEndian(buffer.Slice(2, 8));
            length = 10;
        }
        if (frame.Masked)
        {
            if (buffer.Length < length + 4) return false;
            frame.MaskKey0 = buffer[length];
            frame.MaskKey1 = buffer[length + 1];
            frame.MaskKey2 = buffer[length + 2];
            frame.MaskKey3 = buffer[length + 3];
            length += 4;
        }
        // A masked frame with marker 126 has its payload start at offset 2+2+4=8.
        frame.PayloadOffset = length;
        frame.PayloadLength = size;
        return true;
    }
    /// <summary>
    /// The caller must have opened FragmentBuffer first; TryReceiveFrame rejects continuations
    /// otherwise. On the final fragment the buffer passes to the caller through completed, and the
    /// codec stops holding it.
    /// </summary>
    internal bool TryAppendFragment(FrameHeader frame, ReadOnlySpan<byte> source, out Buffer? completed)
    {
        completed = null;
        this.FragmentBuffer!.Append(source);
        if (frame.Fin)
        {
            completed = this.FragmentBuffer;
            this.FragmentBuffer = null;
            return true;
        }
        return false;
    }
    internal void AppendFragment(ReadOnlySpan<byte> source)
    {
        // Opens the message buffer on the first fragment and extends it on later ones.
        this.FragmentBuffer ??= ObjectPool.Rent<Buffer>();
        this.FragmentBuffer.Append(source);
    }
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    internal void DisposeBuffers()
    {
        if (this.ReceiveBuffer is not null)
        {
            this.ReceiveBuffer.Dispose();
            this.ReceiveBuffer = null;
        }
        if (this.FragmentBuffer is not null)
        {
            this.FragmentBuffer.Dispose();
            this.FragmentBuffer = null;
        }
    }
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    protected internal override void Reset()
    {
        // Releases both buffers and clears ProtocolError, so a reused instance starts with no
        // partial frame and no open message.
        this.DisposeBuffers();
        this.ProtocolError = false;
    }
}
