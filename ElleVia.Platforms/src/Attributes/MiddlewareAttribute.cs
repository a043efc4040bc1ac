using System;
using System.Runtime.CompilerServices;
using ElleVia.Utf8;

namespace ElleVia.Platforms.Attributes
{
    /// <summary>
    /// Đánh dấu một lớp là Middleware.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class MiddlewareAttribute : Attribute
    {
        /// <summary>
        /// Tên của middleware, được sử dụng làm khóa định danh.
        /// </summary>
        public ByteString Name { get; }

        /// <summary>
        /// Khởi tạo thuộc tính đánh dấu middleware.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public MiddlewareAttribute(string name)
        {
            // The name is converted once, at construction. It is the key that UseMiddleware names
            // refer to.
            Name = ByteString.CopyFrom(name);
        }
    }
}
