/*
 * Serializes and deserializes with System.Text.Json using a shared default option set. Find
 * extracts a raw value from UTF-8 JSON by a dotted path without building a document. It splits the
 * path into segments, and FindInObject and FindInArray then walk the bytes recursively, one
 * segment per nesting level, with SkipValue, SkipBracketed and ReadString stepping over members
 * that aren't wanted. Results are slices of the input, not copies. String values keep their
 * escapes, and keep their quotes unless unquote strips them. A missing key or index comes back as
 * an empty span.
 */
using System;
using System.Buffers;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Text.Json.Serialization;
using ElleVia.Memory;

namespace ElleVia.Extensions;

public static class JsonExtensions
{
    /// <summary>
    /// Used whenever a caller passes no options. Property names match case-sensitively and null
    /// properties are omitted when writing. Trailing commas and comments are rejected when reading.
    /// </summary>
    private static readonly JsonSerializerOptions DefaultOptions = new()
    {
        PropertyNameCaseInsensitive = false,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
        AllowTrailingCommas = false,
        ReadCommentHandling = JsonCommentHandling.Disallow
    };
    
    /// <summary>
    /// One writer per thread, re-targeted on each call, so no new Utf8JsonWriter is allocated per
    /// serialization.
    /// </summary>
    [ThreadStatic]
    private static Utf8JsonWriter? _cachedWriter;
    
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static string ToJson<T>(this T obj, JsonSerializerOptions? options = null)
    {
        return JsonSerializer.Serialize(obj, options ?? DefaultOptions);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static byte[] ToJsonBytes<T>(this T obj, JsonSerializerOptions? options = null)
    {
        return JsonSerializer.SerializeToUtf8Bytes(obj, options ?? DefaultOptions);
    }
    
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void ToJson<T>(
        this T obj,
        IBufferWriter<byte> writer,
        JsonSerializerOptions? options = null)
    {
        ArgumentNullException.ThrowIfNull(writer);
        
        var jsonWriter = _cachedWriter ??= new Utf8JsonWriter(writer);
        // Points the cached writer at this call's target and clears any state left from the
        // previous call.
        jsonWriter.Reset(writer);
        
        try
        {
            JsonSerializer.Serialize(jsonWriter, obj, options ?? DefaultOptions);
        }
        finally
        {
            // Runs even when serialization throws, so the next call on this thread starts from a
            // clean writer state.
            jsonWriter.Reset();
        }
    }
    
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static T? FromJson<T>(this string json, JsonSerializerOptions? options = null)
    {
        ArgumentNullException.ThrowIfNull(json);
        return JsonSerializer.Deserialize<T>(json, options ?? DefaultOptions);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static T? FromJson<T>(this ReadOnlySpan<byte> data, JsonSerializerOptions? options = null)
    {
        return JsonSerializer.Deserialize<T>(data, options ?? DefaultOptions);
    }
    
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static ReadOnlySpan<byte> Find(
        this ReadOnlySpan<byte> json,
        ReadOnlySpan<byte> path,
        bool unquote = false)
    {
        // SplitPath fills at most 16 segments, so the search uses only the first 16 of a deeper
        // path.
        Span<Range> segments = stackalloc Range[16];
        var count = SplitPath(path, segments);
        if (count == 0) return default;

        // The root may be an object or an array. A scalar root, or input that is only whitespace,
        // returns empty.
        var start = SkipWhitespace(json, 0);
        if (start >= json.Length) return default;

        ReadOnlySpan<byte> result;
        switch (json[start])
        {
            case (byte)'{':
                result = FindInObject(json, start, path, segments, count, 0, out _);
                break;
            case (byte)'[':
                result = FindInArray(json, start, path, segments, count, 0, out  _);
                break;
            default:
                return default;
        }

        // unquote drops only the surrounding quotes; escapes inside stay as written, so "a\"b"
        // comes back as a\"b.
        return unquote && result.Length >= 2 && result[0] == (byte)'"' && result[^1] == (byte)'"'
            ? result.Slice(1, result.Length - 2)
            : result;
    }
    
    
    // optimized jpath parser
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal static int SplitPath(ReadOnlySpan<byte> buffer, Span<Range> segments)
    {
        var count = 0;
        var start = 0;

        // The loop runs one step past the end so the final segment is closed at i ==
        // buffer.Length. For example, "items[0].name" yields items, 0 and name. Adjacent
        // delimiters such as "]." make no empty segment because of the i > start check.
        for (var i = 0; i <= buffer.Length; i++)
        {
            var isEnd = i == buffer.Length;
            var isDelimiter = !isEnd && (buffer[i] is (byte)'.' or (byte)'[' or (byte)']');

            if (isEnd || isDelimiter)
            {
                if (i > start)
                {
                    if (count >= segments.Length) break;
                    segments[count++] = new Range(start, i);
                }
                start = i + 1;
            }
        }

        return count;
    }
    
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static ReadOnlySpan<byte> FindInObject(
        ReadOnlySpan<byte> json,
        int pos,
        ReadOnlySpan<byte> path,
        scoped Span<Range> segments,
        int segmentCount,
        int segmentIndex,
        out int nextPos)
    {
        // pos enters on the '{'. Keys are compared as raw source bytes, with escapes not decoded.
        pos++;
        var segment = segments[segmentIndex];
        var seg = path[segment];

        while (true)
        {
            pos = SkipWhitespace(json, pos);
            if (pos >= json.Length) { nextPos = pos; return default; };

            if (json[pos] == (byte)'}') { nextPos = pos + 1; return default; }
            // Commas are simply stepped over, so each pass starts a member at its opening quote.
            if (json[pos] == (byte)',') { pos++; continue; }
            if (json[pos] != (byte)'"') { nextPos = pos; return default; }

            var key = ReadString(json, pos, out pos);
            pos = SkipWhitespace(json, pos);
            if (pos >= json.Length || json[pos] != (byte)':') { nextPos = pos; return default; }

            pos++;
            pos = SkipWhitespace(json, pos);

            var match = ElleVia.Memory.Buffer.Equals(key, seg, false);
            if (match)
            {
                // On the last segment the matched member's value is the result. For example, path
                // "a.b" on {"a":{"b":1}} returns 1 from the inner call.
                if (segmentIndex == segmentCount - 1) return ReadValue(json, pos, out nextPos);
                if (pos < json.Length)
                {
                    if (json[pos] == '{')
                    {
                        var result = FindInObject(json, pos, path, segments, segmentCount, segmentIndex + 1, out pos);
                        // A nested miss leaves pos just past that nested container. Scanning
                        // resumes with the following members, so a later duplicate key can still
                        // match.
                        if (result.IsEmpty) continue;
                        nextPos = pos;
                        return result;
                    }
                    if (json[pos] == '[')
                    {
                        var result = FindInArray(json, pos, path, segments, segmentCount, segmentIndex + 1, out pos);
                        if (result.IsEmpty) continue;
                        nextPos = pos;
                        return result;
                    }
                }
            }

            // Reached for keys that don't match, and for matches whose value is a scalar while
            // segments still remain.
            SkipValue(json, pos, out pos);
        }
    }
    
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static ReadOnlySpan<byte> FindInArray(
        ReadOnlySpan<byte> json,
        int pos,
        ReadOnlySpan<byte> path,
        scoped Span<Range> segments,
        int segmentCount,
        int segmentIndex,
        out int nextPos)
    {
        pos++; // skip '['

        var segment = segments[segmentIndex];
        var seg = path[segment];

        // A non-numeric segment applied to an array, such as "name" on [1,2], skips the whole
        // array and returns empty.
        if (!TryParseIndex(seg, out var targetIndex))
        {
            SkipValue(json, pos - 1, out nextPos);
            return default;
        }

        var currentIndex = 0;

        while (true)
        {
            pos = SkipWhitespace(json, pos);
            if (pos >= json.Length)
            {
                nextPos = pos;
                return default;
            }

            if (json[pos] == (byte)']') { nextPos = pos + 1; return default; }
            if (json[pos] == (byte)',') { pos++; continue; }

            // Example: "[10, 20, 30]" with segment "1". The 10 is skipped and currentIndex becomes
            // 1, the comma is passed, and 20 is read.
            if (currentIndex == targetIndex)
            {
                if (segmentIndex == segmentCount - 1) return ReadValue(json, pos, out nextPos);
                
                if (json[pos] == '{')
                    return FindInObject(json, pos, path, segments, segmentCount, segmentIndex + 1, out nextPos);
                
                if (json[pos] == '[')
                    return FindInArray(json, pos, path, segments, segmentCount, segmentIndex + 1, out nextPos);
                
                // The index was found but the value is a scalar while segments remain. It is
                // skipped so that nextPos still points past it.
                SkipValue(json, pos, out nextPos);
                return default;
            }

            SkipValue(json, pos, out pos);
            currentIndex++;
        }
    }
    
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal static bool TryParseIndex(ReadOnlySpan<byte> span, out int result)
    {
        // Accepts only ASCII digits, with no sign or whitespace. "12" builds 1, then 12, while ""
        // and "1a" return false.
        result = 0;
        if (span.IsEmpty) return false;

        foreach (var b in span)
        {
            if (b is < (byte)'0' or > (byte)'9') return false;
            result = (result * 10) + (b - '0');
        }

        return true;
    }
    
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal static int SkipWhitespace(ReadOnlySpan<byte> json, int pos)
    {
        // Returns json.Length when only whitespace remains, including when pos already equals the
        // length.
        var i = json[pos..].IndexOfAnyExcept(" \t\n\r"u8);
        return i >= 0 ? pos + i : json.Length;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal static ReadOnlySpan<byte> ReadString(ReadOnlySpan<byte> json, int pos, out int nextPos)
    {
        // pos enters on the opening quote. The result is the raw content between the quotes.
        pos++;
        var start = pos;
        while (true)
        {
            var specialPos = json[pos..].IndexOfAny((byte)'"', (byte)'\\');
            if (specialPos < 0)
            {
                // For an unterminated string, the rest of the input is returned and nextPos is set
                // to the end.
                nextPos = json.Length;
                return json[start..];
            }

            var absolutePos = pos + specialPos;
            if (json[absolutePos] is (byte)'"')
            {
                nextPos = absolutePos + 1;
                return json.Slice(start, absolutePos - start);
            }

            // A backslash skips itself and the byte after it, so \" does not end the string.
            pos = absolutePos + 2;
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static ReadOnlySpan<byte> ReadValue(ReadOnlySpan<byte> json, int pos, out int nextPos)
    {
        // Simple approach: find the end of the value
        SkipValue(json, pos, out nextPos);
        var start = pos;
        // The value runs from pos to wherever SkipValue stopped. For a scalar in "42 }" that is
        // just 42.
        return ElleVia.Memory.Buffer.Trim(json.Slice(start, nextPos - start));
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal static void SkipValue(ReadOnlySpan<byte> json, int pos, out int nextPos)
    {
        pos = SkipWhitespace(json, pos);
        if (pos >= json.Length)
        {
            nextPos = pos;
            return;
        }
        switch (json[pos])
        {
            case (byte)'"': ReadString(json, pos, out nextPos); return;
            case (byte)'{': SkipBracketed(json, pos, (byte)'{', (byte)'}', out nextPos); return;
            case (byte)'[': SkipBracketed(json, pos, (byte)'[', (byte)']', out nextPos); return;
        }
        // A scalar ends at the first comma, closing bracket or whitespace, so true in "true,..."
        // ends before the comma.
        var i = json[pos..].IndexOfAny(",}] \t\n\r"u8);
        nextPos = i < 0 ? json.Length : pos + i;
    }
    
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal static void SkipBracketed(ReadOnlySpan<byte> json, int pos, byte open, byte close, out int nextPos)
    {
        // Only the given bracket kind is counted, and the opening byte itself brings depth to 1.
        // In well-formed JSON the other kind balances itself inside.
        var depth = 0;
        var current = pos;
        while (true)
        {
            var relativeSearchIndex = json[current..].IndexOfAny(open, close, (byte)'"');
            if (relativeSearchIndex < 0)
            {
                // With no matching close, the rest of the input is consumed.
                nextPos = json.Length;
                return;
            }

            var absoluteStructuralIndex = current + relativeSearchIndex;
            var structuralChar = json[absoluteStructuralIndex];

            if (structuralChar is (byte)'"')
            {
                // Strings are skipped whole, so brackets inside them, as in {"a":"}"}, aren't
                // counted.
                SkipValue(json, absoluteStructuralIndex, out var stringEndPos);
                current = stringEndPos;
                continue;
            }

            if (structuralChar == open)
            {
                depth++;
            }
            else
            {
                depth--;
                if (depth == 0)
                {
                    nextPos = absoluteStructuralIndex + 1;
                    return;
                }
            }
            current = absoluteStructuralIndex + 1;
        }
    }
}
