using System.Runtime.CompilerServices;
using ElleVia.Utf8;

namespace ElleVia.Platforms.Attributes
{
    /// <summary>
    /// Đánh dấu một phương thức là lệnh Console.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class ConsoleCommandAttribute : Attribute
    {
        /// <summary>
        /// Tên của lệnh console.
        /// </summary>
        public ByteString Name { get; }

        /// <summary>
        /// Mô tả của lệnh console giúp người dùng hiểu cách sử dụng.
        /// </summary>
        public ByteString Description { get; }

        /// <summary>
        /// Khởi tạo thuộc tính cấu hình lệnh.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public ConsoleCommandAttribute(string name, string description = "")
        {
            // Both strings are converted once, when the attribute is constructed. The description
            // defaults to the empty string.
            Name = ByteString.CopyFrom(name);
            Description = ByteString.CopyFrom(description);
        }
    }
}
