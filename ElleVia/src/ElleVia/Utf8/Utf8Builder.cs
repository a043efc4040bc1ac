using System.Globalization;
using System.Runtime.CompilerServices;
using ElleVia.Pool;
using Buffer = ElleVia.Memory.Buffer;

namespace ElleVia.Utf8;

/// <summary>
/// Pooled, chainable UTF-8 text builder over a Buffer. Values are formatted straight into the
/// buffer as UTF-8; Dispose returns the builder to the pool, which clears it.
/// </summary>
public class Utf8Builder : PooledObject<Utf8Builder>
{
    /// <summary>
    /// The buffer holding the text. It stays with the builder across rents, so a capacity reserved
    /// once is kept.
    /// </summary>
    public Buffer Cache { get; } = ObjectPool.Rent<Buffer>();

    /// <summary>
    /// Bytes written so far.
    /// </summary>
    public int Size
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => (int)Cache.Size;
    }

    /// <summary>
    /// The text written so far, valid until the next append or clear.
    /// </summary>
    public Span<byte> Span
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => Cache.AsSpan();
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public Utf8Builder Append(char value)
    {
        Cache.Append(new ReadOnlySpan<char>(in value));
        return this;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public Utf8Builder Append(int value)
    {
        Cache.AppendUtf8(value, default, CultureInfo.InvariantCulture);
        return this;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public Utf8Builder Append(long value)
    {
        Cache.AppendUtf8(value, default, CultureInfo.InvariantCulture);
        return this;
    }

    /// <summary>
    /// Local date and time as yyyy-MM-dd HH:mm:ss.fff.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public Utf8Builder Append(DateTime value)
    {
        Cache.AppendUtf8(value, "yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
        return this;
    }

    /// <summary>
    /// Time of day as HH:mm:ss.fff.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public Utf8Builder Append(TimeSpan value)
    {
        Cache.AppendUtf8(value, @"hh\:mm\:ss\.fff", CultureInfo.InvariantCulture);
        return this;
    }

    /// <summary>
    /// Starts the ANSI foreground color for the console color; ResetColor ends it.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public Utf8Builder Append(ConsoleColor color)
    {
        int code = color switch
        {
            ConsoleColor.Black => 30,
            ConsoleColor.DarkRed => 31,
            ConsoleColor.DarkGreen => 32,
            ConsoleColor.DarkYellow => 33,
            ConsoleColor.DarkBlue => 34,
            ConsoleColor.DarkMagenta => 35,
            ConsoleColor.DarkCyan => 36,
            ConsoleColor.Gray => 37,
            ConsoleColor.DarkGray => 90,
            ConsoleColor.Red => 91,
            ConsoleColor.Green => 92,
            ConsoleColor.Yellow => 93,
            ConsoleColor.Blue => 94,
            ConsoleColor.Magenta => 95,
            ConsoleColor.Cyan => 96,
            _ => 97
        };
        return Append("\e["u8).Append(code).Append('m');
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public Utf8Builder ResetColor() => Append("\e[0m"u8);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public Utf8Builder Append(ReadOnlySpan<byte> value)
    {
        Cache.Append(value);
        return this;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public Utf8Builder Append(ReadOnlySpan<char> value)
    {
        Cache.Append(value);
        return this;
    }

    /// <summary>
    /// Chars are encoded as UTF-8; any other unmanaged type is appended as its raw bytes.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public Utf8Builder Append<T>(ReadOnlySpan<T> value) where T : unmanaged
    {
        Cache.Append(value);
        return this;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void Clear() => Cache.Clear();

    public override string ToString() => Cache.AsString();

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    protected internal override void Reset() => Cache.Reset();
}
