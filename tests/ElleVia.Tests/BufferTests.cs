/*
 * Tests the pooled byte buffer and its static span helpers. Each test rents a Buffer from
 * ObjectPool and disposes it at the end of the test. Together they cover appends and writes in
 * both byte orders, the offset left by Shift, removal, growth past capacity, ReplaceValue with
 * shorter or longer values, and search, comparison, hashing and trimming with optional ASCII case
 * folding.
 */
using System.Text;
using ElleVia.Pool;
using Buffer = ElleVia.Memory.Buffer;

namespace ElleVia.Tests;

public class BufferTests
{
    [Fact]
    public void Appends_writes_and_reads_back_in_either_byte_order()
    {
        using var buffer = ObjectPool.Rent<Buffer>();
        buffer.AppendBE(0x01020304);
        buffer.AppendLE((short)0x0506);
        buffer.Append("héllo".AsSpan());
        buffer.AppendUtf8(42);

        Assert.Equal(0x01020304, buffer.ReadBE<int>(0));
        // The first six bytes are 1,2,3,4 from the big-endian int, then 6,5 from the little-endian
        // short.
        Assert.Equal([1, 2, 3, 4, 6, 5], buffer.AsSpan(0, 6).ToArray());
        // AsString(6) reads from index 6 to the end: the UTF-8 text, then 42 appended as digits.
        Assert.Equal("héllo42", buffer.AsString(6));

        // With force false, "<>" goes in at index 4 and bytes 6,5 follow it. After Remove(0, 4)
        // the content starts "<>",6,5, so after Shift(2) index 0 holds 6.
        buffer.Write(4, "<>"u8, force: false);
        buffer.Remove(0, 4);
        Assert.Equal("<>", buffer.AsString(0, 2));

        buffer.Shift(2);
        Assert.Equal(2, buffer.Offset);
        Assert.Equal((byte)6, buffer[0]);
        // Writes count from the shifted start, as reads do.
        buffer.Write(0, (short)0x0708);
        // Write puts 0x0708 at index 0 as 8,7, while WriteBE puts 0x090A at index 2 as 9,10.
        buffer.WriteBE(2, (short)0x090A);
        Assert.Equal([8, 7, 9, 10], buffer.AsSpan(0, 4).ToArray());
    }

    [Fact]
    public void A_shifted_buffer_is_empty_once_consumed_and_replaces_the_right_bytes()
    {
        using var buffer = ObjectPool.Rent<Buffer>();
        buffer.Append("ab"u8);
        buffer.Shift(2);
        Assert.True(buffer.IsEmpty);

        buffer.Append("key=old;next"u8);
        // After the shift, AsSpan(4, 3) covers "old" in the new content.
        Assert.True(Buffer.ReplaceValue(buffer, buffer.AsSpan(4, 3), "newer"u8));
        Assert.Equal("key=newer;next", buffer.AsString());
    }

    [Fact]
    public void Grows_past_its_capacity_keeping_content()
    {
        using var buffer = ObjectPool.Rent<Buffer>();
        var data = Enumerable.Range(0, 5000).Select(i => (byte)i).ToArray();
        // Four appends of 5000 bytes give 20000 bytes; the last copy starts at 15000.
        for (var i = 0; i < 4; i++) buffer.Append(data);

        Assert.Equal(20000, buffer.Size);
        Assert.True(buffer.AsSpan(15000, 5000).SequenceEqual(data));
    }

    [Fact]
    public void Searches_compares_and_hashes_with_optional_ascii_case_folding()
    {
        ReadOnlySpan<byte> text = "Content-Type: Text/HTML"u8;

        // "Content-Type: " is 14 bytes, so the folded match starts at 14.
        Assert.Equal(14, Buffer.IndexOf(text, "text/html"u8, ignoreCase: true));
        Assert.Equal(-1, Buffer.IndexOf(text, "text/html"u8));
        Assert.True(Buffer.Equals<byte>("HeLLo"u8, "hello"u8, ignoreCase: true));
        Assert.False(Buffer.Equals<byte>("HeLLo"u8, "hello"u8));
        Assert.True(Buffer.Equals("héllo"u8, "héllo".AsSpan()));
        Assert.Equal(Buffer.ComputeHash<byte>("HeLLo"u8, true), Buffer.ComputeHash<byte>("hello"u8, true));
        // UTF-16 chars and UTF-8 bytes of the same text give the same hash.
        Assert.Equal(Buffer.ComputeHash<char>("héllo".AsSpan()), Buffer.ComputeHash<byte>("héllo"u8));
        Assert.Equal("a b", Encoding.UTF8.GetString(Buffer.Trim("\t a b \r\n"u8)));
    }

    [Fact]
    public void ReplaceValue_swaps_a_slice_in_place_for_one_of_another_length()
    {
        using var buffer = ObjectPool.Rent<Buffer>();
        buffer.Append("key=old;next"u8);

        Assert.True(Buffer.ReplaceValue(buffer, buffer.AsSpan(4, 3), "newer"u8));
        Assert.Equal("key=newer;next", buffer.AsString());
        // The second call shrinks a five-byte value to one, moving ";next" left.
        Assert.True(Buffer.ReplaceValue(buffer, buffer.AsSpan(4, 5), "n"u8));
        Assert.Equal("key=n;next", buffer.AsString());
    }
}
