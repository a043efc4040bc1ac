using System;
using System.Runtime.CompilerServices;
using ElleVia.Utf8;

namespace ElleVia.Platforms.Attributes
{
    /// <summary>
    /// Đánh dấu một lớp là Máy chủ trong hệ thống ElleVia.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
    public class ServerAttribute : Attribute
    {
        /// <summary>
        /// Tên định danh của máy chủ được sử dụng làm khóa truy xuất kết nối.
        /// </summary>
        public ByteString Name { get; }

        /// <summary>
        /// Cổng mạng mặc định của máy chủ.
        /// </summary>
        public int Port { get; }

        /// <summary>
        /// Thứ tự khởi động của máy chủ.
        /// </summary>
        public int Order { get; init; } = 0;

        /// <summary>
        /// Khởi tạo thuộc tính đánh dấu máy chủ.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public ServerAttribute(string name, int port)
        {
            // Inherited = false, so derived server classes need their own attribute. The name is
            // converted once.
            Name = ByteString.CopyFrom(name);
            // Stored without a range check. It is the default port only.
            Port = port;
        }
    }
}
