using System;
using System.Runtime.CompilerServices;
using ElleVia.Pool;
using ElleVia.Utf8;

namespace ElleVia.Platforms.Attributes
{
    /// <summary>
    /// Attribute đánh dấu class handler.
    /// Phiên bản và tiền tố được chuẩn hoá một lần khi khởi tạo thuộc tính.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class HandlerAttribute : Attribute
    {
        /// <summary>
        /// Phiên bản endpoint đã chuẩn hóa.
        /// </summary>
        public ByteString Version { get; }

        /// <summary>
        /// Tiền tố endpoint đã chuẩn hóa.
        /// </summary>
        public ByteString Prefix { get; }

        /// <summary>
        /// Khởi tạo thuộc tính handler định tuyến.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public HandlerAttribute(string version = "v1", string prefix = "")
        {
            var verSpan = version.AsSpan();

            // An empty or null version falls back to "v1".
            if (verSpan.Length == 0) verSpan = "v1".AsSpan();

            // Adds a single leading slash: "v2" becomes "/v2", and "/v2" is kept as is. Nothing
            // else is changed.
            if (verSpan[0] != '/')
            {
                // The pooled builder goes back to the pool when this block ends.
                using var builder = ObjectPool.Rent<Utf8Builder>();

                builder.Append('/').Append(verSpan);

                Version = ByteString.CopyFrom(builder.Span);
            }
            else Version = ByteString.CopyFrom(verSpan);

            var preSpan = prefix.AsSpan();

            if (preSpan.Length == 0)
            {
                // An empty prefix stays empty rather than "/", so it adds nothing to the route.
                Prefix = ByteString.CopyFrom(ReadOnlySpan<char>.Empty);

                return;
            }

            // "api" becomes "/api". A trailing slash is kept.
            if (preSpan[0] != '/')
            {
                using var builder = ObjectPool.Rent<Utf8Builder>();

                builder.Append('/').Append(preSpan);

                Prefix = ByteString.CopyFrom(builder.Span);
            }
            else Prefix = ByteString.CopyFrom(preSpan);
        }
    }
}
