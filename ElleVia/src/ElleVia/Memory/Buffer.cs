using System.Buffers;
using System.Diagnostics.CodeAnalysis;
using System.Numerics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.Intrinsics;
using System.Text;
using ElleVia.Pool;

namespace ElleVia.Memory;

/// <summary>
/// High-performance, zero-allocation dynamic byte buffer for protocol implementations and binary data manipulation.
/// Optimized for .NET environments with pooled memory management and SIMD acceleration.
///
/// Key features:
/// - Zero allocations during runtime through ObjectPool integration
/// - Efficient memory management with Reserve/Resize semantics
/// - Stream-like operations (Append/Write/Read) with type safety
/// - Logical split through Offset property (prefix consumption via Shift)
/// - SIMD-accelerated search operations
/// - Big-endian/Little-endian conversion support
/// - Full Memory&lt;T&gt;/IBufferWriter&lt;T&gt; compliance
///
/// Performance characteristics:
/// - Direct memory manipulation without encoding overhead
/// - Vectorized operations using SIMD instructions when available
/// - Minimal garbage collector pressure due to pooling
/// - Optimized for .NET 9.0+ features and performance
/// </summary>
public partial class Buffer : PooledObject<Buffer>, IBufferWriter<byte>
{
    #region Public properties

    /// <summary>
    /// Gets a value indicating whether the buffer is empty (has no valid data in the logical region).
    ///
    /// Invariants maintained: Offset &lt;= Size and (Size - Offset) == number of valid bytes.
    /// </summary>
    public bool IsEmpty
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => Size == Offset;
    }

    /// <summary>
    /// Gets a value indicating whether the buffer is internally valid and consistent.
    /// This verifies that size and offset values are within expected bounds and don't cause logical inconsistencies.
    ///
    /// Invalid states include: negative size/offset, offset exceeding buffer size, or size exceeding underlying data array.
    /// </summary>
    public bool IsValid
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => Size >= 0 && Offset >= 0 && Offset <= Size && Size <= Data.Length;
    }

    /// <summary>
    /// Maximum supported capacity for the buffer, determined by int.MaxValue constraint in .NET.
    /// This ensures compatibility with Span&lt;T&gt; and other .NET types that use int indices.
    /// </summary>
    public static long MaxSupportedCapacity => MaxBufferCapacity;

    /// <summary>
    /// Gets the total physical capacity of the allocated memory buffer in bytes.
    /// Note: This represents the actual allocated memory, which may be larger than the logical size.
    /// </summary>
    public long Capacity => Data.Length;

    /// <summary>
    /// Gets or sets the logical size of valid data in the buffer (including the offset region).
    /// Setting this value logically truncates data without removing bytes from the physical buffer.
    ///
    /// To physically remove bytes, use Remove(start, length) instead.
    /// </summary>
    public long Size { get; private set; }

    /// <summary>
    /// Gets or sets the logical offset from the beginning used for split operations.
    /// This defines where the meaningful data portion starts within the buffer.
    /// Setting this value does not physically move data; use Shift/Unshift for that.
    /// </summary>
    public long Offset { get; private set; }

    #endregion
    #region Protected properties

    /// <summary>
    /// Gets or sets the underlying byte array that holds the buffer data.
    /// WARNING: This property exposes internal implementation details.
    /// Direct modification may invalidate internal state consistency guarantees.
    /// </summary>
    public byte[] Data { get; private set; } = [];

    #endregion
    #region Buffer access helpers

    /// <summary>
    /// Internal helper method to get a raw Span view of the entire underlying buffer.
    /// This provides direct access to all allocated memory without considering logical boundaries.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal Span<byte> DataSpan() => this.DataSpanFrom(0);

    /// <summary>
    /// Internal helper method to get a raw Span view starting at a specific position.
    /// Used for high-performance direct access operations where logical offsets are known.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal Span<byte> DataSpanFrom(long start) => this.DataSpanRange(start, Capacity - start);

    /// <summary>
    /// Internal helper method to get a raw Span view with specified start and length.
    /// Provides low-level direct memory access for performance-critical operations.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal Span<byte> DataSpanRange(long start, long length) => new(Data, (int)start, (int)length);

    #endregion
    #region Buffer slice helpers

    /// <summary>
    /// Returns a span representing the entire logical content of this buffer (including offset region).
    /// The span covers data from Data[Offset..Size] and is the core mechanism for eliminating copies.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public Span<byte> AsSpan() => AsSpan(0);

    /// <summary>
    /// Returns a span starting at a specific position within the logical content.
    /// The start position is relative to the logical start (after offset), enabling consistent semantics.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public Span<byte> AsSpan(long start) => AsSpan(start, Size - Offset - start);

    /// <summary>
    /// Returns a span of specified length starting at a specific position within the logical content.
    /// The span is created from the underlying buffer, shifted by the Offset property for proper logical positioning.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public Span<byte> AsSpan(long start, long length) => this.DataSpanRange(Offset + start, length);

    #endregion
    #region Buffer capacity helpers
        // some defaults that seems reasonable for network buffering scenarios
    /// <summary>
    /// Maximum capacity that a buffer may reserve, matching the largest array length supported by the runtime.
    /// </summary>
    public const long MaxBufferCapacity = 2147483591L;

    /// <summary>
    /// Default capacity for new Buffer instances when constructed without explicit capacity.
    /// Chosen based on typical network packet sizes and memory efficiency considerations.
    /// </summary>
    public static int DefaultCapacity = 256;

    /// <summary>
    /// Maximum size of the buffer capacity that the buffer is allowed to retain after being returned to pool.
    /// This prevents excessive memory retention while allowing performance-optimized buffer reuse.
    /// </summary>
    public static int MaxRetainedCapacity = 256 * 1024; // 256KB - reasonable limit for memory management

    /// <summary>
    /// Removes a specified length from the buffer starting at the given position.
    /// Physically modifies the buffer by shifting remaining data forward, so subsequent
    /// bytes continue to exist without gaps starting at the removal point.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void Remove(long start, long length)
    {
        Span<byte> remaining = AsSpan(start + length);
        if (remaining.Length > 0)
        {
            Span<byte> dest = AsSpan(start, remaining.Length);
            remaining.CopyTo(dest);
        }

        Size -= length;
    }

    /// <summary>
    /// Ensures the buffer has sufficient capacity for the specified size without reducing existing content.
    /// Uses geometric growth (doubling) to minimize frequency of expensive reallocations and memory copies.
    ///
    /// This is the core mechanism for maintaining amortized O(1) append operations while keeping memory usage efficient.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void Reserve(long capacity)
    {
        if (capacity <= Capacity)
            return;

        if (capacity > MaxBufferCapacity)
            throw new ArgumentOutOfRangeException(nameof(capacity), $"Capacity must be between 0 and {MaxBufferCapacity}");

        byte[] data = ObjectPool.Rent<byte>((int)Math.Max(capacity, Math.Min(2 * Capacity, MaxBufferCapacity)));
        // Copy all content (from 0 to Size) into the new buffer
        if (Size > 0)
            DataSpanRange(0, Size).CopyTo(data.AsSpan(0, (int)Size));

        if (Data.Length != 0)
            ObjectPool.Return(Data);

        Data = data;
    }

    /// <summary>
    /// Sets the logical size of the buffer to the specified size.
    /// If size is larger than current Size, the buffer will allocate additional capacity as needed,
    /// but the new regions will contain uninitialized data from the pool.
    /// If size equals current Size, this is essentially a no-op for size changes.
    /// If size is smaller than current Size, the buffer is logically truncated by reducing Size.
    ///
    /// This setter updates the logical boundary but does not physically shrink allocated memory.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void Resize(long size)
    {
        if (size < 0)
            throw new ArgumentOutOfRangeException(nameof(size), "Size must be non-negative");

        Reserve(size);
        Size = size;

        if (Offset > Size)
            Offset = Size;
    }

    #endregion
    #region Content buffer methods

    /// <summary>
    /// Clears the buffer condition by setting size and offset to zero.
    ///
    /// Note: This is a logical clear - physical memory remains allocated for performance reasons.
    /// The actual data is discarded through this logical reset, leaving capacity intact for reuse.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void Clear()
    {
        Size = 0;
        Offset = 0;
    }

    /// <summary>
    /// Prepares the buffer for reuse when it goes back to the pool.
    /// Memory larger than MaxRetainedCapacity is released, then the buffer is cleared.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    protected internal override void Reset()
    {
        if (Data.Length > MaxRetainedCapacity)
        {
            ObjectPool.Return(Data);
            Data = [];
        }

        Clear();
    }

    #endregion
    #region Content buffer append data methods

    /// <summary>
    /// Appends data of specified type to the logical end of the buffer (at offset + size position).
    /// Handles memory reservation automatically and updates size accordingly.
    ///
    /// Returns the number of bytes appended: either sizeof(T) for unmanaged types or actual byte count for char strings.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public long Append<T>(T value) where T : unmanaged
    {
        int size = Unsafe.SizeOf<T>();

        Reserve(Size + size);
        MemoryMarshal.Write(DataSpanRange(Size, size), in value);

        Size += size;

        return size;
    }

    /// <summary>
    /// Appends data of specified type in little-endian byte order to the logical end of the buffer.
    /// Converts multi-byte types from big-endian to little-endian when host is little-endian architecture.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public long AppendLE<T>(T value) where T : unmanaged
    {
        int size = Unsafe.SizeOf<T>();

        Reserve(Size + size);
        WriteLittleEndian(DataSpanRange(Size, size), value);

        Size += size;

        return size;
    }

    /// <summary>
    /// Appends data of specified type in big-endian byte order to the logical end of the buffer.
    /// Converts multi-byte types from little-endian to big-endian when host is little-endian architecture.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public long AppendBE<T>(T value) where T : unmanaged
    {
        int size = Unsafe.SizeOf<T>();

        Reserve(Size + size);
        WriteBigEndian(DataSpanRange(Size, size), value);

        Size += size;

        return size;
    }

    /// <summary>
    /// Appends a span of unmanaged values to the logical end of the buffer.
    ///
    /// Special handling exists for byte
    /// spans (raw memory copy) and char spans (UTF8 encoding) for optimal performance.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public long Append<T>(ReadOnlySpan<T> data) where T : unmanaged
    {
        if (data.IsEmpty)
            return 0;

        if (typeof(T) == typeof(byte))
        {
            ReadOnlySpan<byte> bytes = MemoryMarshal.Cast<T, byte>(data);
            long newSize = Size + bytes.Length;
            if (newSize > Capacity)
                Reserve(newSize);

            Span<byte> span = DataSpanRange(Size, bytes.Length);

            bytes.CopyTo(span);

            Size += bytes.Length;

            return bytes.Length;
        }

        if (typeof(T) == typeof(char))
        {
            ReadOnlySpan<char> chars = MemoryMarshal.Cast<T, char>(data);

            int maxBytes = Encoding.UTF8.GetMaxByteCount(chars.Length);
            Reserve(Size + maxBytes);

            int bytesWritten = Encoding.UTF8.GetBytes(chars, DataSpanRange(Size, maxBytes));

            Size += bytesWritten;

            return bytesWritten;
        }

        return Append<byte>(MemoryMarshal.AsBytes(data));
    }
    #endregion

    /// <summary>
    /// Appends a value formatted as UTF8 text to the logical end of the buffer.
    /// Useful for efficient numeric-to-text conversion when building text output.
    ///
    /// Returns the number of bytes written or 0 if formatting fails.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public long AppendUtf8<T>(T value, ReadOnlySpan<char> format = default, IFormatProvider provider = null)
        where T : IUtf8SpanFormattable
    {
        Reserve(Size + 128); // Estimate for typical numeric types

        if (value.TryFormat(DataSpanFrom(Size), out int written, format, provider))
        {
            Size += written;
            return written;
        }

        return 0;
    }

    #region Content buffer writing data methods

    /// <summary>
    /// Writes unmanaged value at the logical position (at the given offset from start).
    /// This allows writing data at arbitrary positions, extending the buffer if needed.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public long Write<T>(long offset, T value, bool force = true) where T : unmanaged
    {
        if (offset < 0)
            throw new ArgumentOutOfRangeException(nameof(offset), "Offset must be non-negative");
        offset += Offset;

        int size = Unsafe.SizeOf<T>();

        if (!force)
            Shift(offset, size);

        long endPos = offset + size;
        Reserve(endPos);
        MemoryMarshal.Write(DataSpanRange(offset, size), in value);

        if (endPos > Size)
            Size = endPos;

        return size;
    }

    /// <summary>
    /// Writes unmanaged value at the logical position in little-endian format.
    /// Converts values from big-endian to little-endian representation for network protocols.
    /// </summary>
    public long WriteLE<T>(long offset, T value, bool force = true) where T : unmanaged
    {
        if (offset < 0)
            throw new ArgumentOutOfRangeException(nameof(offset), "Offset must be non-negative");
        offset += Offset;

        int size = Unsafe.SizeOf<T>();

        if (!force)
            Shift(offset, size);

        long endPos = offset + size;
        Reserve(endPos);
        WriteLittleEndian(DataSpanRange(offset, size), value);

        if (endPos > Size)
            Size = endPos;

        return size;
    }

    /// <summary>
    /// Writes unmanaged value at the logical position in big-endian format.
    /// Converts values from little-endian to big-endian representation for network protocols.
    /// </summary>
    public long WriteBE<T>(long offset, T value, bool force = true) where T : unmanaged
    {
        if (offset < 0)
            throw new ArgumentOutOfRangeException(nameof(offset), "Offset must be non-negative");
        offset += Offset;

        int size = Unsafe.SizeOf<T>();

        if (!force)
            Shift(offset, size);

        long endPos = offset + size;
        Reserve(endPos);
        WriteBigEndian(DataSpanRange(offset, size), value);

        if (endPos > Size)
            Size = endPos;

        return size;
    }

    /// <summary>
    /// Writes a span of unmanaged values at the logical position.
    ///
    /// Performs efficient specialized paths for byte spans (direct copy)
    /// and char spans (UTF8 encoding). If force is false, shifts existing data rightward
    /// to make room before writing the new data at the specified position.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public long Write<T>(long offset, ReadOnlySpan<T> data, bool force = true) where T : unmanaged
    {
        if (offset < 0)
            throw new ArgumentOutOfRangeException(nameof(offset), "Offset must be non-negative");
        offset += Offset;

        if (data.IsEmpty)
            return 0;

        long size = SizeOf(data);

        if (!force)
            Shift(offset, size);

        long endPos = offset + size;
        Reserve(endPos);

        if (typeof(T) == typeof(byte))
        {
            ReadOnlySpan<byte> bytes = MemoryMarshal.Cast<T, byte>(data);
            Span<byte> span = DataSpanRange(offset, bytes.Length);
            bytes.CopyTo(span);

            if (endPos > Size)
                Size = endPos;

            return bytes.Length;
        }

        if (typeof(T) == typeof(char))
        {
            ReadOnlySpan<char> chars = MemoryMarshal.Cast<T, char>(data);

            int bytesToWrite = Encoding.UTF8.GetBytes(chars, DataSpanRange(offset, size));

            if (endPos > Size)
                Size = endPos;

            return bytesToWrite;
        }

        return Write(offset - Offset, MemoryMarshal.AsBytes(data), true);
    }
    #endregion

    /// <summary>
    /// Reads unmanaged data type from the given offset position without advancing any state.
    /// This is a read-only operation that preserves the buffer's internal state.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public T Read<T>(long offset) where T : unmanaged => MemoryMarshal.Read<T>(AsSpan(offset, Unsafe.SizeOf<T>()));

    /// <summary>
    /// Reads unmanaged data type from the given offset position treating as little-endian format.
    /// Converts from little-endian to native format if needed for proper value interpretation.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public T ReadLE<T>(long offset) where T : unmanaged => ReadLittleEndian<T>(AsSpan(offset, Unsafe.SizeOf<T>()));

    /// <summary>
    /// Reads unmanaged data type from the given offset position treating as big-endian format.
    /// Converts from big-endian to native format if needed for proper value interpretation.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public T ReadBE<T>(long offset) where T : unmanaged => ReadBigEndian<T>(AsSpan(offset, Unsafe.SizeOf<T>()));

    /// <summary>
    /// Reads a range of unmanaged data type from the given offset position and count.
    ///
    /// Returns read-only span of specified element count without advancing buffer state.
    /// Character arrays require special handling via ReadUtf8 for proper UTF8 decoding.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public ReadOnlySpan<T> Read<T>(long offset, long count) where T : unmanaged
    {
        if (typeof(T) == typeof(char))
           // Use ReadUtf8 for character arrays to ensure proper UTF8 decoding
           throw new InvalidOperationException($"Use ReadUtf8 for char spans to ensure proper UTF-8 decoding");

        long size = checked(count * Unsafe.SizeOf<T>());
        return MemoryMarshal.Cast<byte, T>(AsSpan(offset, size));
    }

    #region Buffer shift methods

    /// <summary>
    /// Advances the logical offset by the specified amount without moving any bytes.
    /// The consumed prefix stays in the physical buffer and can be restored with Unshift(offset).
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void Shift(long offset)
    {
        if (offset < 0)
            throw new ArgumentOutOfRangeException(nameof(offset), "Shift offset must be non-negative");

        long newOffset = Offset + offset;
        if (newOffset > Size)
            throw new ArgumentOutOfRangeException(nameof(offset), "Shift would exceed buffer size");

        Offset = newOffset;
    }

    /// <summary>
    /// Moves the logical offset back by the specified amount without moving any bytes.
    /// This operation reverses the effect of Shift by restoring previously consumed prefix data.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void Unshift(long offset)
    {
        if (offset < 0)
            throw new ArgumentOutOfRangeException(nameof(offset), "Unshift offset must be non-negative");

        long newOffset = Offset - offset;
        if (newOffset < 0)
            throw new ArgumentOutOfRangeException(nameof(offset), "Unshift would create negative offset");

        Offset = newOffset;
    }

    /// <summary>
    /// Physically shifts data from the specified offset position, moving bytes forward in memory.
    ///
    /// This operation moves the bytes at [offset, Size) to [offset + size, Size + size),
    /// effectively inserting a gap at the specified position. Returns total
    /// number of bytes successfully shifted, which equals Size - offset for valid positions.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public long Shift(long offset, long size)
    {
        if (size <= 0)
            return 0;

        if (offset < 0)
            throw new ArgumentOutOfRangeException(nameof(offset), "Offset must be non-negative");

        if (offset >= Size)
        {
            Resize(offset + size);
            return 0;
        }

        long newSize = Size + size;
        Reserve(newSize);

        Span<byte> source = DataSpanRange(offset, Size - offset);
        Span<byte> destination = DataSpanRange(offset + size, source.Length);
        source.CopyTo(destination);

        Size = newSize;

        return source.Length;
    }

    /// <summary>
    /// Physically unshifts data from the specified offset position, moving bytes backward in memory.
    ///
    /// This operation moves bytes from [offset, Size) to [offset - size, Size - size),
    /// effectively removing a gap at the specified position and reclaiming the space.
    /// This is the inverse operation of Shift and essential for reverse buffer manipulation.
    /// Returns total number of bytes successfully unshifted, which equals Size - offset for valid operations.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public long Unshift(long offset, long size)
    {
        if (size <= 0)
            return 0;

        if (offset < 0)
            throw new ArgumentOutOfRangeException(nameof(offset), "Offset must be non-negative");

        if (offset > Size)
            return 0;

        if (offset < size)
            return 0;

        if (offset == Size)
        {
            Size -= size;
            return 0;
        }

        Span<byte> source = DataSpanRange(offset, Size - offset);
        Span<byte> destination = DataSpanRange(offset - size, source.Length);
        source.CopyTo(destination);

        Size -= size;

        return source.Length;
    }

    #endregion
    #region Memory access methods

    /// <summary>
    /// Advances the buffer position by the specified number of bytes, expanding logical size if needed.
    ///
    /// Note: This does not write data but ensures that the logical size
    /// increases by the specified count.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void Advance(int count)
    {
        if (count < 0)
            throw new ArgumentOutOfRangeException(nameof(count));

        Size += count;
    }

    /// <summary>
    /// Returns a writable memory region starting at the logical end position with optional size hint.
    /// The returned memory is suitable for direct manipulation (writing) by consumers.
    ///
    /// The hint parameter helps pre-allocate sufficient space to minimize future reallocations during sequential writes.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public Memory<byte> GetMemory(int sizeHint = 0)
    {
        Reserve(Size + Math.Max(sizeHint, 1));

        return new Memory<byte>(Data, (int)Size, (int)(Capacity - Size));
    }

    /// <summary>
    /// Returns a writable span starting at the logical end position with optional size hint.
    /// Similar to GetMemory but provides a span for low-level direct memory access.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public Span<byte> GetSpan(int sizeHint = 0)
    {
        Reserve(Size + Math.Max(sizeHint, 1));

        return new Span<byte>(Data, (int)Size, (int)(Capacity - Size));
    }

    /// <summary>
    /// Returns a readable memory region covering the entire logical content of this buffer.
    /// This read-only memory view includes data offset positions and provides safe random access patterns.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public Memory<byte> AsMemory() => AsMemory(0);

    /// <summary>
    /// Returns a readable memory region starting at specified position within logical content.
    /// The start position is relative to logical beginning after offset shifting.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public Memory<byte> AsMemory(long start) => AsMemory(start, Size - Offset - start);

    /// <summary>
    /// Returns a readable memory region starting at specified position within logical content with given length.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public Memory<byte> AsMemory(long start, long length) => new(Data, (int)(Offset + start), (int)length);

    /// <summary>
    /// Returns a read-only memory region covering entire logical content of this buffer.
    /// This is used when only reading operations are required and no modification is needed.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public ReadOnlyMemory<byte> AsReadOnlyMemory() => AsMemory(0);

    /// <summary>
    /// Returns a read-only memory region starting at specified position within logical content.
    /// Provides immutable access to buffer data without risk of accidental modification.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public ReadOnlyMemory<byte> AsReadOnlyMemory(long start) => AsMemory(start);

    /// <summary>
    /// Returns a read-only memory region starting at specified position with length within logical content.
    /// Ensures immutable access for chunked reading operations without buffer alteration.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public ReadOnlyMemory<byte> AsReadOnlyMemory(long start, long length) => AsMemory(start, length);

    /// <summary>
    /// Returns a read-only span covering the entire logical content of this buffer.
    /// This provides the most efficient access to buffer data when modification is not required.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public ReadOnlySpan<byte> AsReadOnlySpan() => AsSpan();

    /// <summary>
    /// Returns a read-only span starting at specified position within logical content.
    /// Used for efficient sequential read patterns like parsing or validation operations.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public ReadOnlySpan<byte> AsReadOnlySpan(long start) => AsSpan(start);

    /// <summary>
    /// Returns a read-only span starting at specified position with length within logical content.
    /// Optimized for chunked reading operations where memory copying should be avoided.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public ReadOnlySpan<byte> AsReadOnlySpan(long start, long length) => AsSpan(start, length);

    /// <summary>
    /// Converts buffer logical content to a UTF8 decoded string using optimal encoding conversion.
    /// This operation creates a managed string instance from the buffer contents, suitable for text processing scenarios.
    /// Performance is optimized for ASCII characters through SIMD acceleration on .NET 9.0+.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public string AsString() => Encoding.UTF8.GetString(AsSpan());

    /// <summary>
    /// Converts buffer content starting at specified logical position to UTF8 decoded string.
    /// Allows partial string extraction from within the buffer while preserving UTF8 integrity across codepoint boundaries.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public string AsString(long start) => Encoding.UTF8.GetString(AsSpan(start));

    /// <summary>
    /// Converts buffer content from specified logical range to UTF8 decoded string representation.
    /// Provides precise control over string extraction boundaries within buffer content.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public string AsString(long start, long length) => Encoding.UTF8.GetString(AsSpan(start, length));

    #endregion
    #region Struct access methods

    /// <summary>
    /// Resets the offset, resizes the buffer to the size of the unmanaged type
    /// and returns a reference to it at the logical start of the buffer.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public ref T InitStruct<T>() where T : unmanaged
    {
        int size = Unsafe.SizeOf<T>();

        Unshift(Offset);
        Resize(size);

        return ref MemoryMarshal.AsRef<T>(AsSpan(0, size));
    }

    /// <summary>
    /// Returns a reference to an unmanaged value located at the logical start of the buffer.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public ref T AsStruct<T>() where T : unmanaged => ref AsStruct<T>(0);

    /// <summary>
    /// Returns a reference to an unmanaged value located at the given logical position.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public ref T AsStruct<T>(long offset) where T : unmanaged => ref MemoryMarshal.AsRef<T>(AsSpan(offset, Unsafe.SizeOf<T>()));

    #endregion
    #region Byte array append methods

    /// <summary>
    /// Appends the whole byte array to the logical end of the buffer.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public long Append(byte[] data) => Append(data, 0);

    /// <summary>
    /// Appends the byte array starting at the given offset to the logical end of the buffer.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public long Append(byte[] data, long offset) => Append(data, offset, data.Length - offset);

    /// <summary>
    /// Appends the given part of the byte array to the logical end of the buffer.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public long Append(byte[] data, long offset, long size) => Append<byte>(data.AsSpan((int)offset, (int)size));

    #endregion
    #region Object overrides

    /// <summary>
    /// Computes a hash code from the logical buffer content.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public override int GetHashCode() => ComputeHash<byte>(this);

    /// <summary>
    /// Returns the logical buffer content decoded as UTF8 text.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public override string ToString() => AsString();

    #endregion
    #region Container interfaces

    /// <summary>
    /// Gets a byte value at the specified index within the logical buffer content.
    ///
    /// Validates index bounds and provides direct array indexing semantics.
    /// </summary>
    public byte this[long index]
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get
        {
            long length = Size - Offset;
            if (index < 0 || index >= length)
                throw new ArgumentOutOfRangeException(nameof(index));

            return Data[Offset + index];
        }
    }

    /// <summary>
    /// Gets a byte value at the specified index within the logical buffer content.
    /// Validates index bounds and provides direct array indexing semantics with integer indices.
    /// </summary>
    public byte this[int index]
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => this[(long)index];
    }

    /// <summary>
    /// Gets a slice of the buffer content based on a range expression (start..end).
    /// Returns a span that represents the specified portion of the logical buffer content.
    /// </summary>
    public Span<byte> this[Range range]
    {
        get
        {
            var span = AsSpan();
            var start = range.Start.GetOffset(span.Length);
            var length = range.End.GetOffset(span.Length) - start;
            return span.Slice(start, length);
        }
    }

    /// <summary>
    /// Gets a byte at the specified index using the Index type, which supports both forward and backward indexing.
    /// Forward indexing (index) and backward indexing (^index) are both supported.
    ///
    /// This provides compatibility with modern .NET indexing syntax including from-the-end indexing.
    /// </summary>
    public byte this[Index index]
    {
        get
        {
            var span = AsSpan();
            return span[index.GetOffset(span.Length)];
        }
    }
    #endregion
    #region Conversion operators
    /// <summary>
    /// Implicit conversion to ReadOnlySpan&lt;byte&gt; for seamless integration with span-based APIs.
    /// This allows Buffer instances to be passed directly to methods expecting spans without explicit conversion.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static implicit operator ReadOnlySpan<byte>(Buffer b) => b.AsSpan();

    /// <summary>
    /// Implicit conversion to Span&lt;byte&gt; for direct manipulation access.
    /// Enables seamless transition between buffer containers and span operations.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static implicit operator Span<byte>(Buffer b) => b.AsSpan();

    /// <summary>
    /// Implicit conversion to ReadOnlyMemory&lt;byte&gt; for read-only async scenarios.
    /// Compatible with modern .NET memory abstractions requiring read-only access semantics.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static implicit operator ReadOnlyMemory<byte>(Buffer b) => b.AsMemory();

    /// <summary>
    /// Implicit conversion to Memory&lt;byte&gt; for all memory operations.
    /// Provides full memory semantics supporting pinning via Pin operations during async I/O.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static implicit operator Memory<byte>(Buffer b) => b.AsMemory();
    #endregion
    #region Operator overloading
    /// <summary>
    /// Appends binary data to the buffer using + operator syntax.
    /// 
    /// This operator overload equivalent to calling Append&lt;byte&gt;(span) method.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Buffer operator +(Buffer buffer, ReadOnlySpan<byte> data)
    {
        buffer.Append(data);
        return buffer;
    }

    /// <summary>
    /// Appends text characters to the buffer using + operator syntax.
    ///
    /// This operator overload converts characters to UTF8 bytes before appending, equivalent to calling Append&lt;char&gt;(span).
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Buffer operator +(Buffer buffer, ReadOnlySpan<char> text)
    {
        buffer.Append(text);
        return buffer;
    }

    /// <summary>
    /// Left shift operator for adding to offset using &lt;&lt; operator syntax.
    /// Equivalent to calling Unshift(offset) method in behavior and results.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Buffer operator <<(Buffer buffer, long offset)
    {
        buffer.Unshift(offset);
        return buffer;
    }

    /// <summary>
    /// Right shift operator for consuming from offset using &gt;&gt; operator syntax.
    /// Equivalent to calling Shift(offset) method in behavior and results.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Buffer operator >>(Buffer buffer, long offset)
    {
        buffer.Shift(offset);
        return buffer;
    }

    /// <summary>
    /// Determines equality with another object by comparing logical buffer content using binary comparison.
    /// This performs byte-by-byte comparison of the logical content regions.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public override bool Equals(object obj)
    {
        if (this == obj)
            return true;
        if (obj is not Buffer right)
            return false;

        return Equals<byte>(this, right);
    }

    /// <summary>
    /// Equality operator for comparing two Buffer instances using binary comparison semantics.
    /// Compares logical buffer content byte-by-byte.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool operator ==(Buffer left, Buffer right)
    {
        if (ReferenceEquals(left, right))
            return true;

        if (left is null || right is null)
            return false;

        return Equals<byte>(left, right);
    }

    /// <summary>
    /// Inequality operator for comparing two Buffer instances using binary comparison logic.
    /// Negation of equality operator implementation maintaining binary comparison semantics.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool operator !=(Buffer left, Buffer right) => !(left == right);

    /// <summary>
    /// Equality operator for comparing a Buffer with a ReadOnlySpan&lt;byte&gt;.
    ///
    /// The buffer's logical content is compared against the provided span using binary comparison semantics.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool operator ==(Buffer left, ReadOnlySpan<byte> right) => Equals<byte>(left, right);

    /// <summary>
    /// Inequality operator for comparing a Buffer with a ReadOnlySpan&lt;byte&gt;.
    ///
    /// The buffer's logical content is compared against the provided span using binary comparison negation semantics.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool operator !=(Buffer left, ReadOnlySpan<byte> right) => !(left == right);

    /// <summary>
    /// Equality operator for comparing a ReadOnlySpan&lt;byte&gt; with a Buffer.
    ///
    /// The buffer reference is reversed to enable bidirectional comparison operations between spans and buffer instances.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool operator ==(ReadOnlySpan<byte> left, Buffer right) => right == left;

    /// <summary>
    /// Inequality operator for comparing a ReadOnlySpan&lt;byte&gt; with a Buffer.
    ///
    /// Simply negates the result of the == operator, maintaining consistent comparison semantics across operator sets.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool operator !=(ReadOnlySpan<byte> left, Buffer right) => !(left == right);

    #endregion
    #region Comparision and search methods

    /// <summary>
    /// Finds the first occurrence of a unmanaged element within a span using SIMD acceleration.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static int IndexOf<T>(ReadOnlySpan<T> span, T value, bool ignoreCase = false) where T : unmanaged, IEquatable<T>
    {
        if (!ignoreCase)
        {
            return span.IndexOf(value);
        }

        // For ignoreCase scenarios, only byte and char types support case-insensitive operations
        // For other types, we fall back to binary comparison

        if (typeof(T) == typeof(byte))
        {
            return IndexOf(MemoryMarshal.AsBytes(span), Unsafe.As<T, byte>(ref value));
        }

        if (typeof(T) == typeof(char))
        {
            return MemoryMarshal.Cast<T, char>(span).IndexOf(
                MemoryMarshal.CreateReadOnlySpan(
                    ref Unsafe.As<T, char>(ref value), 1),
                StringComparison.OrdinalIgnoreCase);
        }

        // Binary comparison for other types (they don't have case to begin with)
        return MemoryMarshal.AsBytes(span).IndexOf(
            MemoryMarshal.AsBytes(MemoryMarshal.CreateReadOnlySpan(ref value, 1)));
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static int IndexOf(ReadOnlySpan<byte> span, byte value)
    {
        if ((value >= 'A' && value <= 'Z') || (value >= 'a' && value <= 'z'))
        {
            byte upper = (byte)(value & ~0x20);
            byte lower = (byte)(value | 0x20);
            return span.IndexOfAny(upper, lower);
        }

        return span.IndexOf(value);
    }

    /// <summary>
    /// Finds the first occurrence of a byte sequence within another using SIMD acceleration.
    ///
    /// Optionally supports case-insensitive search for ASCII characters only.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static int IndexOf(ReadOnlySpan<byte> span, ReadOnlySpan<byte> value, bool ignoreCase = false)
    {
        if (!ignoreCase)
            return span.IndexOf(value);

        if (value.IsEmpty)
            return 0;

        if (span.Length < value.Length)
            return -1;

        if (value.Length == 1)
            return IndexOf(span, value[0], ignoreCase: true);

        return IndexOfInsensitive(span, value);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static int IndexOfInsensitive(ReadOnlySpan<byte> span, ReadOnlySpan<byte> value)
    {
        byte first = value[0];
        int lastPos = span.Length - value.Length;
        int pos = 0;

        bool isLetter = first is >= (byte)'A' and <= (byte)'Z' or >= (byte)'a' and <= (byte)'z';
        byte upper = isLetter ? (byte)(first & ~0x20) : first;
        byte lower = isLetter ? (byte)(first | 0x20) : first;

        while (pos <= lastPos)
        {
            int candidate = span.Slice(pos, lastPos - pos + 1).IndexOfAny(upper, lower);
            if (candidate == -1)
                return -1;

            pos += candidate;

            if (MatchesIgnoreCase(span.Slice(pos + 1, value.Length - 1), value.Slice(1)))
                return pos;

            pos++;
        }

        return -1;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static bool MatchesIgnoreCase(ReadOnlySpan<byte> a, ReadOnlySpan<byte> b)
    {
        for (int i = 0; i < a.Length; i++)
        {
            byte aByte = a[i];
            byte bByte = b[i];
            if (aByte == bByte)
                continue;

            byte aLower = aByte is >= (byte)'A' and <= (byte)'Z' ? (byte)(aByte | 0x20) : aByte;
            byte bLower = bByte is >= (byte)'A' and <= (byte)'Z' ? (byte)(bByte | 0x20) : bByte;

            if (aLower != bLower)
                return false;
        }

        return true;
    }

    /// <summary>
    /// Finds last occurrence of byte element within span.
    ///
    /// Optionally supports case-insensitive search for ASCII characters only.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static int LastIndexOf<T>(ReadOnlySpan<T> span, T value, bool ignoreCase = false) where T : unmanaged, IEquatable<T>
    {
        if (!ignoreCase)
        {
            return span.LastIndexOf(value);
        }

        // For ignoreCase scenarios, only byte and char types support case-insensitive operations
        // For other types, we fall back to binary comparison

        if (typeof(T) == typeof(byte))
        {
            return LastIndexOf(MemoryMarshal.AsBytes(span), Unsafe.As<T, byte>(ref value));
        }

        if (typeof(T) == typeof(char))
        {
            return LastIndexOf(MemoryMarshal.Cast<T, char>(span), Unsafe.As<T, char>(ref value));
        }

        // Binary comparison for other types (they don't have case to begin with)
        return MemoryMarshal.AsBytes(span).LastIndexOf(
            MemoryMarshal.AsBytes(MemoryMarshal.CreateReadOnlySpan(ref value, 1)));
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static int LastIndexOf(ReadOnlySpan<char> span, char value)
    {
        if (value <= sbyte.MaxValue)
        {
            var bytes = MemoryMarshal.AsBytes(span);
            byte byteValue = (byte)value;

            for (int remaining = bytes.Length; remaining > 0;)
            {
                int index = LastIndexOf(bytes[..remaining], byteValue);
                if (index == -1)
                    return -1;

                if ((index & 1) == 0 && bytes[index + 1] == 0)
                    return index >> 1;

                remaining = index;
            }
            
            return -1;
        }
        
        return span.LastIndexOf(
            MemoryMarshal.CreateReadOnlySpan(ref value, 1),
            StringComparison.OrdinalIgnoreCase);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static int LastIndexOf(ReadOnlySpan<byte> span, byte value)
    {
        if ((value >= 'A' && value <= 'Z') || (value >= 'a' && value <= 'z'))
        {
            byte upper = (byte)(value & ~0x20);
            byte lower = (byte)(value | 0x20);
            return span.LastIndexOfAny(upper, lower);
        }

        return span.LastIndexOf(value);
    }

    /// <summary>
    /// Finds last occurrence of byte sequence within another span using SIMD acceleration.
    ///
    /// Optionally supports case-insensitive search for ASCII characters only.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static int LastIndexOf(ReadOnlySpan<byte> span, ReadOnlySpan<byte> value, bool ignoreCase = false)
    {
        if (!ignoreCase)
            return span.LastIndexOf(value);

        if (value.IsEmpty)
            return span.Length;

        if (span.Length < value.Length)
            return -1;

        if (value.Length == 1)
            return LastIndexOf(span, value[0]);

        return LastIndexOfInsensitive(span, value);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static int LastIndexOfInsensitive(ReadOnlySpan<byte> span, ReadOnlySpan<byte> value)
    {
        byte first = value[0];
        int lastPos = span.Length - value.Length;
        bool isLetter = first is >= (byte)'A' and <= (byte)'Z' or >= (byte)'a' and <= (byte)'z';
        byte upper = isLetter ? (byte)(first & ~0x20) : first;
        byte lower = isLetter ? (byte)(first | 0x20) : first;

        int pos = lastPos;

        while (pos >= 0)
        {
            int candidate = span[..(pos + 1)].LastIndexOfAny(upper, lower);
            if (candidate == -1)
                return -1;

            pos = candidate;

            if (MatchesIgnoreCase(span.Slice(pos + 1, value.Length - 1), value.Slice(1)))
                return pos;

            pos = candidate - 1;
        }

        return -1;
    }

    /// <summary>
    /// Checks if span contains specified unmanaged element value using SIMD acceleration.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool Contains<T>(ReadOnlySpan<T> span, T value, bool ignoreCase = false) where T : unmanaged, IEquatable<T> => IndexOf(span, value, ignoreCase) >= 0;

    /// <summary>
    /// Checks if span contains specified byte sequence using SIMD acceleration.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool Contains(ReadOnlySpan<byte> span, ReadOnlySpan<byte> value, bool ignoreCase = false) => IndexOf(span, value, ignoreCase) >= 0;

    /// <summary>
    /// Checks if span starts with specified unmanaged element sequence.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool StartsWith<T>(ReadOnlySpan<T> span, ReadOnlySpan<T> value, bool ignoreCase = false) where T : unmanaged
    {
        if (value.IsEmpty)
            return true;

        if (span.Length < value.Length)
            return false;

        if (!ignoreCase)
            return MemoryMarshal.AsBytes(span).StartsWith(MemoryMarshal.AsBytes(value));

        if (typeof(T) == typeof(byte))
        {
            return IndexOf(MemoryMarshal.AsBytes(span),
                MemoryMarshal.AsBytes(value),
                ignoreCase: true) == 0;
        }

        if (typeof(T) == typeof(char))
        {
            return MemoryMarshal.Cast<T, char>(span).StartsWith(
                MemoryMarshal.Cast<T, char>(value),
                StringComparison.OrdinalIgnoreCase);
        }

        // Binary comparison for other types
        return MemoryMarshal.AsBytes(span)
            .StartsWith(MemoryMarshal.AsBytes(value));
    }

    /// <summary>
    /// Checks if span ends with specified unmanaged element sequence.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool EndsWith<T>(ReadOnlySpan<T> span, ReadOnlySpan<T> value, bool ignoreCase = false) where T : unmanaged
    {
        if (value.IsEmpty)
            return true;

        if (span.Length < value.Length)
            return false;

        if (!ignoreCase)
            return MemoryMarshal.AsBytes(span).EndsWith(MemoryMarshal.AsBytes(value));

        if (typeof(T) == typeof(byte))
        {
            return LastIndexOf(MemoryMarshal.AsBytes(span),
                MemoryMarshal.AsBytes(value),
                ignoreCase: true) == span.Length - value.Length;
        }

        if (typeof(T) == typeof(char))
        {
            ReadOnlySpan<char> chars = MemoryMarshal.Cast<T, char>(span);
            ReadOnlySpan<char> suffix = MemoryMarshal.Cast<T, char>(value);

            return chars.EndsWith(suffix, StringComparison.OrdinalIgnoreCase);
        }

        // Binary comparison for other types
        return MemoryMarshal.AsBytes(span)
            .EndsWith(MemoryMarshal.AsBytes(value));
    }

    /// <summary>
    /// Splits the given span at the first occurrence of the specified unmanaged element, returning both parts as out parameters.
    /// If the element is found, "before" contains the portion before the element and "after" contains the portion after the delimiter.
    /// If not found, "before" contains the whole span and "after" contains an empty span.
    ///
    /// Returns true if the element is found, false if not.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool TrySplitAt<T>(ReadOnlySpan<T> span, T delimiter, out ReadOnlySpan<T> before, out ReadOnlySpan<T> after, bool ignoreCase = false)
        where T : unmanaged, IEquatable<T>
    {
        var index = IndexOf(span, delimiter, ignoreCase);

        if (index >= 0)
        {
            before = span.Slice(0, index);
            after = span.Slice(index + 1);
            return true;
        }

        before = span;
        after = span.Slice(span.Length);
        return false;
    }

    /// <summary>
    /// Splits the given span at the first occurrence of the specified byte sequence, returning both parts as out parameters.
    /// If the sequence is found, "before" contains the portion before the element and "after" contains the portion after the delimiter.
    /// If not found, "before" contains the whole span and "after" contains an empty span.
    ///
    /// Returns true if the element is found, false if not.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool TrySplitAt(ReadOnlySpan<byte> span, ReadOnlySpan<byte> delimiter,
        out ReadOnlySpan<byte> before, out ReadOnlySpan<byte> after, bool ignoreCase = false)
    {
        var index = IndexOf(span, delimiter, ignoreCase);

        if (index >= 0)
        {
            before = span.Slice(0, index);
            after = span.Slice(index + delimiter.Length);
            return true;
        }

        before = span;
        after = span.Slice(span.Length);
        return false;
    }

    /// <summary>
    /// Determines if two spans of unmanaged elements are equal using SIMD acceleration.
    /// Equality is determined by value comparison of elements.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool Equals<T>(ReadOnlySpan<T> left, ReadOnlySpan<T> right, bool ignoreCase = false)
    where T : unmanaged, IEquatable<T>
    {
        if (left.Length != right.Length)
            return false;

        if (!ignoreCase)
            return left.SequenceEqual(right);

        if (typeof(T) == typeof(byte))
        {
            return EqualsInsensitive(MemoryMarshal.AsBytes(left), MemoryMarshal.AsBytes(right));
        }

        if (typeof(T) == typeof(char))
        {
            return MemoryMarshal.Cast<T, char>(left).Equals(
                MemoryMarshal.Cast<T, char>(right), StringComparison.OrdinalIgnoreCase);
        }

        // Binary comparison for other types
        return left.SequenceEqual(right);
    }
    
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static bool EqualsInsensitive(ReadOnlySpan<byte> left, ReadOnlySpan<byte> right)
    {
        int length = left.Length;
        int i = 0;

        ref byte leftRef = ref MemoryMarshal.GetReference(left);
        ref byte rightRef = ref MemoryMarshal.GetReference(right);

        if (Vector512.IsHardwareAccelerated && length >= Vector512<byte>.Count)
        {
            Vector512<byte> asciiA = Vector512.Create((byte)'A');
            Vector512<byte> asciiZ = Vector512.Create((byte)'Z');
            Vector512<byte> caseDiff = Vector512.Create((byte)0x20);

            for (; i <= length - Vector512<byte>.Count; i += Vector512<byte>.Count)
            {
                Vector512<byte> l = Vector512.LoadUnsafe(ref leftRef, (nuint)i);
                Vector512<byte> r = Vector512.LoadUnsafe(ref rightRef, (nuint)i);

                Vector512<byte> lMask = Vector512.GreaterThanOrEqual(l, asciiA) & Vector512.LessThanOrEqual(l, asciiZ);
                Vector512<byte> rMask = Vector512.GreaterThanOrEqual(r, asciiA) & Vector512.LessThanOrEqual(r, asciiZ);

                Vector512<byte> lNorm = l | (lMask & caseDiff);
                Vector512<byte> rNorm = r | (rMask & caseDiff);

                if (lNorm != rNorm)
                    return false;
            }
        }

        if (Vector256.IsHardwareAccelerated && length - i >= Vector256<byte>.Count)
        {
            Vector256<byte> asciiA = Vector256.Create((byte)'A');
            Vector256<byte> asciiZ = Vector256.Create((byte)'Z');
            Vector256<byte> caseDiff = Vector256.Create((byte)0x20);

            for (; i <= length - Vector256<byte>.Count; i += Vector256<byte>.Count)
            {
                Vector256<byte> l = Vector256.LoadUnsafe(ref leftRef, (nuint)i);
                Vector256<byte> r = Vector256.LoadUnsafe(ref rightRef, (nuint)i);

                Vector256<byte> lMask = Vector256.GreaterThanOrEqual(l, asciiA) & Vector256.LessThanOrEqual(l, asciiZ);
                Vector256<byte> rMask = Vector256.GreaterThanOrEqual(r, asciiA) & Vector256.LessThanOrEqual(r, asciiZ);

                Vector256<byte> lNorm = l | (lMask & caseDiff);
                Vector256<byte> rNorm = r | (rMask & caseDiff);

                if (lNorm != rNorm)
                    return false;
            }
        }

        if (Vector128.IsHardwareAccelerated && length - i >= Vector128<byte>.Count)
        {
            Vector128<byte> asciiA = Vector128.Create((byte)'A');
            Vector128<byte> asciiZ = Vector128.Create((byte)'Z');
            Vector128<byte> caseDiff = Vector128.Create((byte)0x20);

            for (; i <= length - Vector128<byte>.Count; i += Vector128<byte>.Count)
            {
                Vector128<byte> l = Vector128.LoadUnsafe(ref leftRef, (nuint)i);
                Vector128<byte> r = Vector128.LoadUnsafe(ref rightRef, (nuint)i);

                Vector128<byte> lMask = Vector128.GreaterThanOrEqual(l, asciiA) & Vector128.LessThanOrEqual(l, asciiZ);
                Vector128<byte> rMask = Vector128.GreaterThanOrEqual(r, asciiA) & Vector128.LessThanOrEqual(r, asciiZ);

                Vector128<byte> lNorm = l | (lMask & caseDiff);
                Vector128<byte> rNorm = r | (rMask & caseDiff);

                if (lNorm != rNorm)
                    return false;
            }
        }

        while (i < length)
        {
            byte l = Unsafe.Add(ref leftRef, i);
            byte r = Unsafe.Add(ref rightRef, i);

            if ((uint)((l - 'A')) <= 'Z' - 'A')
                l |= 0x20;
            if ((uint)((r - 'A')) <= 'Z' - 'A')
                r |= 0x20;

            if (l != r)
                return false;

            i++;
        }

        return true;
    }
    
    /// <summary>
    /// Compares a span of unmanaged values with a span of chars, treating chars as UTF8-encoded values.
    /// Equivalent to converting chars to UTF8 bytes and comparing; suitable for mixed data-type comparisons.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool Equals(ReadOnlySpan<byte> bytes, ReadOnlySpan<char> chars, bool ignoreCase = false)
    {
        // Convert chars to UTF8 bytes for comparison
        int maxBytes = Encoding.UTF8.GetMaxByteCount(chars.Length);
        if (maxBytes <= 1024)
        {
            Span<byte> utf8Temp = stackalloc byte[maxBytes];
            int actualBytes = Encoding.UTF8.GetBytes(chars, utf8Temp);
            return Equals(utf8Temp[..actualBytes], bytes, ignoreCase: ignoreCase);
        }

        var buffer = ObjectPool.Rent<byte>(maxBytes);
        try
        {
            int actualBytes = Encoding.UTF8.GetBytes(chars, buffer);
            return Equals(buffer.AsSpan(0, actualBytes), bytes, ignoreCase: ignoreCase);
        }
        finally
        {
            ObjectPool.Return(buffer);
        }
    }

    /// <summary>
    /// Compares spans of different value types, treating chars as UTF8-encoded. Equivalent to
    /// converting chars to UTF8 bytes and comparing. Useful for mixed data-type span comparisons.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool Equals(ReadOnlySpan<char> chars, ReadOnlySpan<byte> bytes, bool ignoreCase = false)
    => Equals(bytes, chars, ignoreCase);

    /// <summary>
    /// Compares two spans of unmanaged elements implementing IComparable using lexicographic ordering with SIMD acceleration.
    /// Supports optional case-insensitive comparison for byte spans and character spans.
    ///
    /// Returns negative value if left is before right, positive if after, or zero if equal.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static int Compare<T>(ReadOnlySpan<T> left, ReadOnlySpan<T> right, bool ignoreCase = false)
        where T : unmanaged, IComparable<T>
    {
        if (!ignoreCase)
            return left.SequenceCompareTo(right);
        
        if (typeof(T) == typeof(byte))
        {
            // For bytes, compare lexicographically with case-insensitive ASCII comparison
            ReadOnlySpan<byte> leftBytes = MemoryMarshal.AsBytes(left);
            ReadOnlySpan<byte> rightBytes = MemoryMarshal.AsBytes(right);

            int minLen = Math.Min(leftBytes.Length, rightBytes.Length);
            for (int i = 0; i < minLen; i++)
            {
                byte leftByte = ToLowerAscii(leftBytes[i]);
                byte rightByte = ToLowerAscii(rightBytes[i]);

                if (leftByte != rightByte)
                    return leftByte.CompareTo(rightByte);
            }

            return leftBytes.Length.CompareTo(rightBytes.Length);
        }

        if (typeof(T) == typeof(char))
        {
            return MemoryMarshal.Cast<T, char>(left).CompareTo(
                MemoryMarshal.Cast<T, char>(right), StringComparison.OrdinalIgnoreCase);
        }

        return left.SequenceCompareTo(right);
    }

    /// <summary>
    /// Computes a hash code for the specified span data with optional case insensitivity.
    /// For character data, optionally normalizes to lowercase before hashing.
    /// For byte data, provides direct binary hashing using xxHash-inspired algorithm.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static int ComputeHash<T>(ReadOnlySpan<T> span, bool ignoreCase = false) where T : unmanaged
    {
        if (typeof(T) == typeof(char))
        {
            return CalculateHash(MemoryMarshal.Cast<T, char>(span), ignoreCase);
        }

        var bytes = MemoryMarshal.AsBytes(span);

        return ignoreCase ? CalculateHashInsensitive(bytes) : CalculateHash(bytes);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static int CalculateHash(ReadOnlySpan<byte> data)
    {
        const ulong Prime1 = 11400714785074694791UL;
        const ulong Prime2 = 14029467366897019727UL;
        const ulong Prime3 = 1609587929392839161UL;
        const ulong Prime4 = 9650029242287828579UL;
        const ulong Prime5 = 2870177450012600261UL;

        static ulong Rotl64(ulong x, int r) => (x << r) | (x >> (64 - r));

        static ulong Read64(ref byte ptr, int offset) => Unsafe.ReadUnaligned<ulong>(in Unsafe.Add(ref ptr, offset));

        static ulong Read32(ref byte ptr, int offset) => Unsafe.ReadUnaligned<uint>(in Unsafe.Add(ref ptr, offset));

        static ulong Round(ulong acc, ulong input)
        {
            acc += input * Prime2;
            acc = Rotl64(acc, 31);
            acc *= Prime1;
            return acc;
        }

        static ulong MergeRound(ulong acc, ulong val)
        {
            acc ^= Round(0, val);
            acc = acc * Prime1 + Prime4;
            return acc;
        }

        static int Finalize(ulong hash)
        {
            hash ^= hash >> 33;
            hash *= Prime2;
            hash ^= hash >> 29;
            hash *= Prime3;
            hash ^= hash >> 32;
            return (int)hash;
        }

        ref byte bptr = ref MemoryMarshal.GetReference(data);
        int length = data.Length;
        int offset = 0;
        ulong h;

        if (length >= 32)
        {
            ulong v1 = unchecked(Prime1 + Prime2);
            ulong v2 = Prime2;
            ulong v3 = 0;
            ulong v4 = unchecked(0 - Prime1);

            do
            {
                v1 = Round(v1, Read64(ref bptr, offset));
                offset += 8;
                v2 = Round(v2, Read64(ref bptr, offset));
                offset += 8;
                v3 = Round(v3, Read64(ref bptr, offset));
                offset += 8;
                v4 = Round(v4, Read64(ref bptr, offset));
                offset += 8;
            } while (offset <= length - 32);

            h = Rotl64(v1, 1) + Rotl64(v2, 7) + Rotl64(v3, 12) + Rotl64(v4, 18);

            h = MergeRound(h, v1);
            h = MergeRound(h, v2);
            h = MergeRound(h, v3);
            h = MergeRound(h, v4);
        }
        else
        {
            h = Prime5;
        }

        h += (ulong)length;

        for (; offset <= length - 8; offset += 8)
        {
            h ^= Round(0, Read64(ref bptr, offset));
            h = Rotl64(h, 27) * Prime1 + Prime4;
        }

        if (offset <= length - 4)
        {
            h ^= Read32(ref bptr, offset) * Prime1;
            h = Rotl64(h, 23) * Prime2 + Prime3;
            offset += 4;
        }

        while (offset < length)
        {
            h ^= Unsafe.Add(ref bptr, offset) * Prime5;
            h = Rotl64(h, 11) * Prime1;
            offset++;
        }

        return Finalize(h);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void ToLowerInvariant(ReadOnlySpan<byte> input, Span<byte> output)
    {
        ref byte i0 = ref MemoryMarshal.GetReference(input);
        ref byte o0 = ref MemoryMarshal.GetReference(output);
        int n = input.Length;

        for (int i = 0; i < n; i++)
        {
            byte b = Unsafe.Add(ref i0, i);
            bool isUpper = (uint)(b - 'A') <= 'Z' - 'A';

            Unsafe.Add(ref o0, i) = isUpper ? (byte)(b | 0x20) : b;
        }
    }

    /// <summary>
    /// Writes unmanaged value at the buffer position in big-endian format.
    /// Converts little-endian hosts to big-endian network format seamlessly using Span operations.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void WriteBigEndian<T>(Span<byte> buffer, T value) where T : unmanaged
    {
        if (buffer.Length < Unsafe.SizeOf<T>())
            throw new ArgumentException("Buffer is too small for the value type.", nameof(buffer));

        if (BitConverter.IsLittleEndian)
        {
            Span<byte> bytes = MemoryMarshal.AsBytes(MemoryMarshal.CreateSpan(ref value, 1));
            bytes.Reverse();
            bytes.CopyTo(buffer);
            return;
        }

        MemoryMarshal.Write(buffer, in value);
    }

    /// <summary>
    /// Writes unmanaged value at the buffer position in little-endian format.
    /// Converts big-endian hosts to little-endian format seamlessly using Span operations.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void WriteLittleEndian<T>(Span<byte> buffer, T value) where T : unmanaged
    {
        if (buffer.Length < Unsafe.SizeOf<T>())
            throw new ArgumentException("Buffer is too small for the value type.", nameof(buffer));

        if (BitConverter.IsLittleEndian)
        {
            MemoryMarshal.Write(buffer, in value);
            return;
        }

        Span<byte> bytes = MemoryMarshal.AsBytes(MemoryMarshal.CreateSpan(ref value, 1));
        bytes.Reverse();
        bytes.CopyTo(buffer);
    }

    /// <summary>
    /// Reads unmanaged value from the buffer starting at given offset assuming big-endian format.
    /// Converts big-endian data to native endianness for proper value interpretation.
    /// </summary>
    public static T ReadBigEndian<T>(ReadOnlySpan<byte> buffer) where T : unmanaged
    {

        if (buffer.Length < Unsafe.SizeOf<T>())
            throw new ArgumentException("Buffer is too small for the value type.", nameof(buffer));

        if (BitConverter.IsLittleEndian)
        {
            Span<byte> temp = stackalloc byte[Unsafe.SizeOf<T>()];
            buffer[..Unsafe.SizeOf<T>()].CopyTo(temp);
            temp.Reverse();
            return MemoryMarshal.Read<T>(temp);
        }

        return MemoryMarshal.Read<T>(buffer);
    }

    /// <summary>
    /// Reads unmanaged value from the buffer starting at given offset assuming little-endian format.
    /// Converts little-endian data to native endianness for proper value interpretation.
    /// </summary>
    public static T ReadLittleEndian<T>(ReadOnlySpan<byte> buffer) where T : unmanaged
    {
        if (buffer.Length < Unsafe.SizeOf<T>())
            throw new ArgumentException("Buffer is too small for the value type.", nameof(buffer));

        if (BitConverter.IsLittleEndian)
        {
            return MemoryMarshal.Read<T>(buffer);
        }

        Span<byte> temp = stackalloc byte[Unsafe.SizeOf<T>()];
        buffer[..Unsafe.SizeOf<T>()].CopyTo(temp);
        temp.Reverse();
        return MemoryMarshal.Read<T>(temp);
    }

    #endregion
    #region Size and offset utility methods

    /// <summary>
    /// Calculates the byte count required to store the span's data in its current format representation.
    /// For character data, calculates UTF8 encoding byte requirements rather than raw character byte count.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static long SizeOf<T>(ReadOnlySpan<T> data) where T : unmanaged
    {
        if (typeof(T) == typeof(char))
        {
            return Encoding.UTF8.GetByteCount(MemoryMarshal.Cast<T, char>(data));
        }

        return (long)data.Length * Unsafe.SizeOf<T>();
    }

    /// <summary>
    /// Calculates the standard byte size of unmanaged type using unsafe memory analysis.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static long SizeOf<T>() where T : unmanaged => Unsafe.SizeOf<T>();

    /// <summary>
    /// Computes pointer arithmetic difference between two memory regions in bytes.
    /// Useful for determining the memory distance between two ReadOnlySpan elements for debugging and analysis.
    ///
    /// Note: This is implemented via pointer arithmetic and therefore assumes
    /// that both spans were produced from the same contiguous allocation.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static long GetOffset<T>(ReadOnlySpan<T> parent, ReadOnlySpan<T> child) where T : unmanaged
    {
        return Unsafe.ByteOffset(ref MemoryMarshal.GetReference(parent), ref MemoryMarshal.GetReference(child)).ToInt64();
    }

    /// <summary>
    /// Replaces occurrences of a specific byte sequence within the buffer with another byte sequence.
    /// Maintains memory layout integrity while handling size changes efficiently through strategic shifting operations.
    /// Optimized for protocol buffer manipulations where precise byte replacement is required.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool ReplaceValue(Buffer buffer, ReadOnlySpan<byte> oldValue, ReadOnlySpan<byte> newValue)
    {
        if (oldValue.IsEmpty || newValue.IsEmpty || buffer == null)
            return false;

        long valuePosition = GetOffset<byte>(buffer.DataSpan(), oldValue);

        // Ensure the found value is within our logical buffer bounds
        if ((ulong)valuePosition > (ulong)buffer.Size || valuePosition + oldValue.Length > buffer.Size)
            return false;

        // Calculate size difference between old and new values
        int oldSize = oldValue.Length;
        int newSize = newValue.Length;
        int sizeDiff = newSize - oldSize;

        if (sizeDiff > 0)
        {
            // New value is bigger than old value - need to shift content right to accommodate longer value
            buffer.Shift(valuePosition + oldSize, sizeDiff);
        }
        else if (sizeDiff < 0)
        {
            // New value is smaller than old value - need to shift content left to fill gap
            buffer.Unshift(valuePosition + oldSize, -sizeDiff);
        }

        // Write new value at the same position (accounting for any shifts performed); Write
        // counts from the logical start
        buffer.Write(valuePosition - buffer.Offset, newValue);

        return true;
    }

    /// <summary>
    /// Trims all leading and trailing byte value characters (space, tab, CR, LF, VT, FF) from the input span.
    /// Returns a subspan representing the trimmed region, excluding all boundary whitespace values.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static ReadOnlySpan<byte> Trim(ReadOnlySpan<byte> span)
    {
        int start = span.IndexOfAnyExcept(WhiteSpaceChars);
        if (start < 0)
        {
            return span.Slice(0, 0);
        }

        int end = span.LastIndexOfAnyExcept(WhiteSpaceChars);
        return span.Slice(start, end - start + 1);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static byte ToLowerAscii(byte c)
    {
        if (c < 'A' || c > 'Z')
            return c;

        return (byte)(c | 0x20);
    }

    private static readonly SearchValues<byte> WhiteSpaceChars = SearchValues.Create(" \t\n\v\f\r"u8);

    #endregion
}
