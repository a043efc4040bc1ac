using System;
using System.Buffers.Text;
using System.Runtime.CompilerServices;
using ElleVia.Pool;
using Buffer = ElleVia.Memory.Buffer;

namespace ElleVia.Model;

public static class HttpModel
{
    /// <summary>
    /// Byte offset of part inside full; part must be a slice of full.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static int AbsoluteOffset(ReadOnlySpan<byte> full, ReadOnlySpan<byte> part) => (int)Buffer.GetOffset(full, part);
}

/// <summary>
/// An HTTP message kept in one Cache buffer in wire order: start line, header lines, blank line,
/// body. The three parts of the start line, each header, each cookie and the body are ranges into
/// the Cache. A message is either built (SetBegin, SetHeader, SetBody) or parsed from received
/// pieces (ReceiveHeader until it returns true, then ReceiveBody until it returns true).
/// </summary>
public abstract class HttpModel<T> : PooledObject<T> where T : HttpModel<T>
{
    private ByteRange _first;
    private ByteRange _second;
    private ByteRange _third;
    /// <summary>
    /// Its offset stays 0 until the blank line after the headers is in the Cache.
    /// </summary>
    private ByteRange _body;
    /// <summary>
    /// Content-Length of a parsed message, -1 without one: the body then ends with the connection.
    /// </summary>
    private long _bodyLength = -1;
    private bool _headerParsed;
    private bool _bodyParsed;
    private bool _chunked;
    /// <summary>
    /// Chunked body: the decoded body runs from the body offset to _chunkOffset, the raw bytes
    /// still to decode follow it. _chunkLeft is the data left in the current chunk, -1 while a
    /// size line is expected, -2 for the line break after a chunk's data, 0 after the last chunk.
    /// </summary>
    private int _chunkOffset;
    private long _chunkLeft = -1;
    /// <summary>
    /// Cache size already searched for the end of the header.
    /// </summary>
    private int _headerScan;

    public Buffer Cache { get; } = ObjectPool.Rent<Buffer>();
    protected Buffer NameValueHeader { get; } = ObjectPool.Rent<Buffer>();
    protected Buffer NameValueCookie { get; } = ObjectPool.Rent<Buffer>();

    public ReadOnlySpan<byte> FirstSpan => Slice(_first);
    public ReadOnlySpan<byte> SecondSpan => Slice(_second);
    public ReadOnlySpan<byte> ThirdSpan => Slice(_third);
    public ReadOnlySpan<byte> BodySpan => Slice(_body);

    /// <summary>
    /// Number of header lines.
    /// </summary>
    public int Headers => (int)(NameValueHeader.Size / Unsafe.SizeOf<NameValueRange>());

    /// <summary>
    /// Set when received bytes are not a valid HTTP message; cleared by Clear.
    /// </summary>
    public bool IsErrorSet { get; private set; }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private ReadOnlySpan<byte> Slice(ByteRange range) => Cache.AsSpan(range.GetOffset(), range.GetLength());

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool TryGetHeader(int index, out ReadOnlySpan<byte> name, out ReadOnlySpan<byte> value)
    {
        if ((uint)index >= (uint)Headers)
        {
            name = value = default;
            return false;
        }

        var pair = NameValueHeader.Read<NameValueRange>((long)index * Unsafe.SizeOf<NameValueRange>());
        name = Slice(pair.Name);
        value = Slice(pair.Value);
        return true;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public T Clear()
    {
        Cache.Clear();
        NameValueHeader.Clear();
        NameValueCookie.Clear();
        _first = _second = _third = _body = default;
        _bodyLength = -1;
        _headerParsed = _bodyParsed = _chunked = false;
        _chunkOffset = 0;
        _chunkLeft = -1;
        _headerScan = 0;
        IsErrorSet = false;
        return (T)this;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    protected internal override void Reset() => Clear();

    #region Building

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private ByteRange AppendRange<TData>(ReadOnlySpan<TData> data) where TData : unmanaged
    {
        var offset = (int)Cache.Size;
        Cache.Append(data);
        return new ByteRange(offset, (int)Cache.Size - offset);
    }

    /// <summary>
    /// Writes the start line: method, url and protocol of a request, or protocol, status and
    /// phrase of a response.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public T SetBegin<TFirst, TSecond, TThird>(ReadOnlySpan<TFirst> first, ReadOnlySpan<TSecond> second, ReadOnlySpan<TThird> third)
        where TFirst : unmanaged where TSecond : unmanaged where TThird : unmanaged
    {
        _first = AppendRange(first);
        Cache.Append((byte)' ');
        _second = AppendRange(second);
        Cache.Append((byte)' ');
        _third = AppendRange(third);
        Cache.Append("\r\n"u8);
        return (T)this;
    }

    /// <summary>
    /// Appends a header line; headers are set after SetBegin and before SetBody.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public T SetHeader<TName, TValue>(ReadOnlySpan<TName> name, ReadOnlySpan<TValue> value)
        where TName : unmanaged where TValue : unmanaged
    {
        var nameRange = AppendRange(name);
        Cache.Append(": "u8);
        var valueRange = AppendRange(value);
        Cache.Append("\r\n"u8);
        NameValueHeader.Append(new NameValueRange(nameRange, valueRange));
        return (T)this;
    }

    /// <summary>
    /// Adds a header line to a message whose body may already be set: the line goes in before the
    /// blank line that ends the headers.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public T AddHeader<TName, TValue>(ReadOnlySpan<TName> name, ReadOnlySpan<TValue> value)
        where TName : unmanaged where TValue : unmanaged
    {
        if (_body.GetOffset() == 0)
            return SetHeader(name, value);

        using var line = ObjectPool.Rent<Buffer>();
        line.Append(name);
        var nameLength = (int)line.Size;
        line.Append(": "u8);
        var valueOffset = (int)line.Size;
        line.Append(value);
        var valueLength = (int)line.Size - valueOffset;
        line.Append("\r\n"u8);

        var at = _body.GetOffset() - 2;
        Cache.Write<byte>(at, line.AsReadOnlySpan(), false);
        NameValueHeader.Append(new NameValueRange(new ByteRange(at, nameLength), new ByteRange(at + valueOffset, valueLength)));
        _body = new ByteRange(_body.GetOffset() + (int)line.Size, _body.GetLength());
        return (T)this;
    }

    /// <summary>
    /// Ends the headers with Content-Length: 0 and an empty body.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public T SetBody() => SetBody(ReadOnlySpan<byte>.Empty);

    /// <summary>
    /// Ends the headers with the Content-Length of body, then appends the body (chars as UTF-8).
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public T SetBody<TBody>(ReadOnlySpan<TBody> body) where TBody : unmanaged
    {
        Span<byte> length = stackalloc byte[20];
        Utf8Formatter.TryFormat(Buffer.SizeOf(body), length, out var written);
        SetHeader("Content-Length"u8, (ReadOnlySpan<byte>)length.Slice(0, written));
        Cache.Append("\r\n"u8);
        _body = AppendRange(body);
        return (T)this;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static implicit operator ReadOnlySpan<byte>(HttpModel<T> model) => model.Cache.AsSpan();

    #endregion

    #region Parsing

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool IsPendingHeader() => !_headerParsed;

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool IsPendingBody() => _headerParsed && !_bodyParsed && !IsErrorSet;

    /// <summary>
    /// Called once the header is parsed, for a message that ends at its header (a response to
    /// HEAD): the body is empty whatever Content-Length or Transfer-Encoding say.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void EndAtHeader()
    {
        _bodyLength = 0;
        _chunked = false;
    }

    /// <summary>
    /// Takes the next received piece while the header is incomplete; true once the header is
    /// complete and parsed. Bytes after the header stay in the Cache for ReceiveBody.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool ReceiveHeader(byte[] buffer, int offset, int size)
    {
        if (_headerParsed || IsErrorSet)
            return false;

        Cache.Append(buffer, offset, size);

        // The blank line may straddle two pieces, so the search resumes three bytes back.
        ReadOnlySpan<byte> data = Cache.AsSpan();
        var from = Math.Max(0, _headerScan - 3);
        var end = data.Slice(from).IndexOf("\r\n\r\n"u8);
        _headerScan = data.Length;
        if (end < 0)
            return false;

        return ParseHeader(data, from + end);
    }

    /// <summary>
    /// Takes the next received piece of the body (size may be 0); true once the body is complete:
    /// Content-Length bytes, or the last chunk of a chunked body. Without either the body ends
    /// with the connection and this stays false.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool ReceiveBody(byte[] buffer, int offset, int size)
    {
        if (!IsPendingBody())
            return false;

        Cache.Append(buffer, offset, size);

        if (_chunked)
            return ReceiveChunks();

        var received = (int)Cache.Size - _body.GetOffset();
        if (_bodyLength < 0 || received < _bodyLength)
        {
            _body.SetLength(received);
            return false;
        }

        _body.SetLength((int)_bodyLength);
        _bodyParsed = true;
        return true;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private bool Fail()
    {
        IsErrorSet = true;
        return false;
    }

    /// <summary>
    /// Parses the start line and header lines of data[0..end]; data[end] starts the blank line.
    /// </summary>
    private bool ParseHeader(ReadOnlySpan<byte> data, int end)
    {
        var lineEnd = data.IndexOf("\r\n"u8);
        var line = data.Slice(0, lineEnd);
        var space = line.IndexOf((byte)' ');
        if (space <= 0)
            return Fail();

        var rest = line.Slice(space + 1);
        var second = rest.IndexOf((byte)' ');
        _first = new ByteRange(0, space);
        if (second < 0)
        {
            _second = new ByteRange(space + 1, rest.Length);
            _third = new ByteRange(lineEnd, 0);
        }
        else
        {
            _second = new ByteRange(space + 1, second);
            _third = new ByteRange(space + 2 + second, rest.Length - second - 1);
        }
        if (_second.GetLength() == 0)
            return Fail();

        for (var pos = lineEnd + 2; pos < end + 2; pos += lineEnd + 2)
        {
            lineEnd = data.Slice(pos).IndexOf("\r\n"u8);
            line = data.Slice(pos, lineEnd);
            var colon = line.IndexOf((byte)':');
            if (colon <= 0)
                return Fail();

            var name = line.Slice(0, colon);
            var value = Buffer.Trim(line.Slice(colon + 1));
            NameValueHeader.Append(new NameValueRange(new ByteRange(pos, colon), new ByteRange(HttpModel.AbsoluteOffset(data, value), value.Length)));

            if (Buffer.Equals<byte>(name, "Content-Length"u8, true))
            {
                if (!Utf8Parser.TryParse(value, out _bodyLength, out var used) || used != value.Length || _bodyLength < 0)
                    return Fail();
            }
            else if (Buffer.Equals<byte>(name, "Transfer-Encoding"u8, true))
                _chunked = Buffer.Contains(value, "chunked"u8, true);
            else if (Buffer.Equals<byte>(name, "Set-Cookie"u8, true) || Buffer.Equals<byte>(name, "Cookie"u8, true))
                ParseCookieHeader(value, data);
        }

        _headerParsed = true;
        _body = new ByteRange(end + 4, 0);
        _chunkOffset = end + 4;
        OnHeaderParsed();
        return true;
    }

    /// <summary>
    /// Decodes the chunked body in place: size lines and line breaks are removed from the Cache,
    /// so the body stays one span.
    /// </summary>
    private bool ReceiveChunks()
    {
        while (true)
        {
            ReadOnlySpan<byte> raw = Cache.AsSpan(_chunkOffset);
            if (_chunkLeft > 0)
            {
                // Chunk data is already where the body needs it.
                var take = (int)Math.Min(_chunkLeft, raw.Length);
                _chunkOffset += take;
                _chunkLeft -= take;
                _body.SetLength(_chunkOffset - _body.GetOffset());
                if (_chunkLeft > 0)
                    return false;

                _chunkLeft = -2;
                continue;
            }

            var lineEnd = raw.IndexOf("\r\n"u8);
            if (lineEnd < 0)
                return false;

            if (_chunkLeft == -2)
            {
                if (lineEnd != 0)
                    return Fail();
                _chunkLeft = -1;
            }
            else if (_chunkLeft == 0)
            {
                // Trailer lines after the last chunk are dropped; an empty one ends the body.
                if (lineEnd == 0)
                    _bodyParsed = true;
            }
            else
            {
                Buffer.TrySplitAt(raw.Slice(0, lineEnd), (byte)';', out var digits, out _);
                digits = Buffer.Trim(digits);
                if (!Utf8Parser.TryParse(digits, out uint chunkSize, out var used, 'X') || used != digits.Length || used == 0)
                    return Fail();
                _chunkLeft = chunkSize;
            }

            Cache.Remove(_chunkOffset, lineEnd + 2);
            if (_bodyParsed)
                return true;
        }
    }

    /// <summary>
    /// Called for each Cookie or Set-Cookie header; full is the whole Cache, for offsets.
    /// A request's cookies are not kept here.
    /// </summary>
    protected virtual void ParseCookieHeader(ReadOnlySpan<byte> value, ReadOnlySpan<byte> full)
    {
    }

    /// <summary>
    /// Called once the start line and headers are parsed, before any body byte.
    /// </summary>
    protected virtual void OnHeaderParsed()
    {
    }

    #endregion
}
