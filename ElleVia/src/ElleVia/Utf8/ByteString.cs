using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;

namespace ElleVia.Utf8;

/// <summary>
/// Immutable UTF-8 byte string, compared and hashed by content. Keys of Utf8Map and HashSets are
/// stored as ByteString. default is a valid, empty value.
/// </summary>
public readonly struct ByteString : IEquatable<ByteString>
{
    private readonly byte[]? _data;

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private ByteString(byte[] data) => _data = data;

    /// <summary>
    /// Copies the bytes as they are.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static ByteString CopyFrom(ReadOnlySpan<byte> bytes) => new(bytes.ToArray());

    /// <summary>
    /// Encodes the chars as UTF-8.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static ByteString CopyFrom(ReadOnlySpan<char> chars)
    {
        var data = new byte[Encoding.UTF8.GetByteCount(chars)];
        Encoding.UTF8.GetBytes(chars, data);
        return new(data);
    }

    /// <summary>
    /// Chars are encoded as UTF-8; any other unmanaged type is copied as its raw bytes.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static ByteString CopyFrom<T>(ReadOnlySpan<T> data) where T : unmanaged
    {
        if (typeof(T) == typeof(char))
            return CopyFrom(MemoryMarshal.Cast<T, char>(data));

        return CopyFrom(MemoryMarshal.AsBytes(data));
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public ReadOnlySpan<byte> AsSpan() => _data;

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public ReadOnlySpan<byte> AsReadOnlySpan() => _data;

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static implicit operator ReadOnlySpan<byte>(ByteString value) => value._data;

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool Equals(ByteString other) => AsSpan().SequenceEqual(other.AsSpan());

    public override bool Equals(object? obj) => obj is ByteString other && Equals(other);

    public override int GetHashCode() => Memory.Buffer.ComputeHash<byte>(AsSpan());

    public override string ToString() => Encoding.UTF8.GetString(AsSpan());

    public static bool operator ==(ByteString left, ByteString right) => left.Equals(right);

    public static bool operator !=(ByteString left, ByteString right) => !left.Equals(right);
}
