using System;
using System.Runtime.CompilerServices;
using ElleVia.Utf8;

namespace ElleVia.Platforms.Attributes
{
    /// <summary>
    /// Đánh dấu một lớp là trình quản lý trong hệ thống ElleVia
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public class ManagerAttribute : Attribute
    {
        /// <summary>
        /// Tên của trình quản lý, được sử dụng để phân biệt các lớp trong hệ thống.
        /// </summary>
        public ByteString Name { get; }

        /// <summary>
        /// Thứ tự khởi chạy của Manager.
        /// </summary>
        public int Order { get; init; } = 0;

        /// <summary>
        /// Khởi tạo thuộc tính đánh dấu trình quản lý.
        /// </summary>
        /// <param name="name">Tên của trình quản lý</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public ManagerAttribute(string name)
        {
            // Inherited = false, so subclasses of a manager class need their own attribute. Order
            // is set by initializer.
            Name = ByteString.CopyFrom(name);
        }
    }
}
