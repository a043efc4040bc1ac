using System.Runtime.CompilerServices;
using ElleVia.Utf8;
using Buffer = ElleVia.Memory.Buffer;

namespace JsonParsing
{
    /// <summary>
    /// ByteString key comparer of Utf8Map, optionally ASCII case-insensitive. Byte and char spans
    /// are looked up without copying: chars compare and hash as their UTF-8 bytes, so a key added
    /// as chars is found by its bytes and the other way round.
    /// </summary>
    internal sealed class ByteStringComparer(bool ignoreCase) :
        IEqualityComparer<ByteString>,
        IAlternateEqualityComparer<ReadOnlySpan<byte>, ByteString>,
        IAlternateEqualityComparer<ReadOnlySpan<char>, ByteString>
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool Equals(ByteString x, ByteString y) => Buffer.Equals<byte>(x, y, ignoreCase);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public int GetHashCode(ByteString obj) => Buffer.ComputeHash<byte>(obj, ignoreCase);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool Equals(ReadOnlySpan<byte> alternate, ByteString other) => Buffer.Equals<byte>(alternate, other, ignoreCase);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public int GetHashCode(ReadOnlySpan<byte> alternate) => Buffer.ComputeHash(alternate, ignoreCase);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public ByteString Create(ReadOnlySpan<byte> alternate) => ByteString.CopyFrom(alternate);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool Equals(ReadOnlySpan<char> alternate, ByteString other) => Buffer.Equals(other, alternate, ignoreCase);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public int GetHashCode(ReadOnlySpan<char> alternate) => Buffer.ComputeHash(alternate, ignoreCase);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public ByteString Create(ReadOnlySpan<char> alternate) => ByteString.CopyFrom(alternate);
    }
}
