using System.Runtime.CompilerServices;

namespace ElleVia.Model;

/// <summary>
/// A slice of an HTTP message's Cache, kept as offset and length so it stays valid when the
/// Cache grows and its array is replaced.
/// </summary>
public struct ByteRange(int offset, int length)
{
    private int _offset = offset;
    private int _length = length;

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public int GetOffset() => _offset;

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public int GetLength() => _length;

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void SetLength(int length) => _length = length;
}

/// <summary>
/// A name and a value inside the Cache: one header line, or one cookie.
/// </summary>
public readonly struct NameValueRange(ByteRange name, ByteRange value)
{
    public readonly ByteRange Name = name;
    public readonly ByteRange Value = value;
}
