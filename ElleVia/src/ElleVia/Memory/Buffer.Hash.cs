using System.Runtime.CompilerServices;
using System.Text;
using ElleVia.Pool;

namespace ElleVia.Memory;

public partial class Buffer
{
    /// <summary>
    /// Hashes chars as their UTF-8 bytes, so a char key and its UTF-8 byte key hash the same.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static int CalculateHash(ReadOnlySpan<char> chars, bool ignoreCase)
    {
        int maxBytes = Encoding.UTF8.GetMaxByteCount(chars.Length);
        if (maxBytes <= 1024)
        {
            Span<byte> utf8Temp = stackalloc byte[maxBytes];
            int actualBytes = Encoding.UTF8.GetBytes(chars, utf8Temp);
            return ComputeHash<byte>(utf8Temp[..actualBytes], ignoreCase);
        }

        var buffer = ObjectPool.Rent<byte>(maxBytes);
        try
        {
            int actualBytes = Encoding.UTF8.GetBytes(chars, buffer);
            return ComputeHash<byte>(buffer.AsSpan(0, actualBytes), ignoreCase);
        }
        finally
        {
            ObjectPool.Return(buffer);
        }
    }

    /// <summary>
    /// Hashes the bytes with ASCII letters folded to lowercase, matching the case-insensitive
    /// Equals.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static int CalculateHashInsensitive(ReadOnlySpan<byte> data)
    {
        if (data.Length <= 1024)
        {
            Span<byte> lower = stackalloc byte[data.Length];
            ToLowerInvariant(data, lower);
            return CalculateHash(lower);
        }

        var buffer = ObjectPool.Rent<byte>(data.Length);
        try
        {
            ToLowerInvariant(data, buffer);
            return CalculateHash(buffer.AsSpan(0, data.Length));
        }
        finally
        {
            ObjectPool.Return(buffer);
        }
    }
}
