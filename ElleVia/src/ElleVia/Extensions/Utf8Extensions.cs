/*
 * Extension methods over byte spans that decode UTF-8 text, parse values of any type implementing
 * IUtf8SpanParsable, or reinterpret leading bytes as an unmanaged value. Each Span<byte> overload
 * casts to ReadOnlySpan<byte> and forwards, so every behaviour lives in one method.
 */
using System.Text;
using System.Buffers.Text;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace ElleVia.Extensions;

public static partial class Utf8Extensions
{
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static string ToUtf8String(this ReadOnlySpan<byte> span)
    {
        // An empty span returns string.Empty without touching the encoder; invalid UTF-8 bytes are
        // replaced rather than thrown by Encoding.UTF8.
        return span.IsEmpty ? string.Empty : Encoding.UTF8.GetString(span);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static string ToUtf8String(this Span<byte> span) => ((ReadOnlySpan<byte>)span).ToUtf8String();

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool TryParseUtf8<T>(
        this Span<byte> span,
        IFormatProvider? provider,
        out T result) where T : IUtf8SpanParsable<T>
    {
        return ((ReadOnlySpan<byte>)span).TryParseUtf8(provider, out result);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool TryParseUtf8<T>(
        this ReadOnlySpan<byte> span,
        IFormatProvider? provider,
        out T result) where T : IUtf8SpanParsable<T>
    {
        return T.TryParse(span, provider, out result);
    }

    /// <summary>
    /// Reads sizeof(T) bytes from the start in machine byte order, ignores any extra bytes, and
    /// throws if the span is shorter than T.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static T To<T>(this ReadOnlySpan<byte> span) where T : unmanaged => MemoryMarshal.Read<T>(span);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static T To<T>(this Span<byte> span) where T : unmanaged => ((ReadOnlySpan<byte>)span).To<T>();
}
