using System;

namespace ElleVia.Platforms.Attributes
{
    /// <summary>
    /// Đánh dấu phương thức bootstrap được phép thực thi trong quá trình khởi động.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = false)]
    public sealed class BootstrapAttribute : Attribute
    {
        /// <summary>
        /// Thứ tự khởi động phương thức bootstrap.
        /// </summary>
        public int Order { get; init; } = 0;

        /// <summary>
        /// Khởi tạo thuộc tính bootstrap với thứ tự mặc định.
        /// </summary>
        public BootstrapAttribute()
        {
        }

        /// <summary>
        /// Khởi tạo thuộc tính bootstrap với thứ tự chỉ định.
        /// </summary>
        /// <param name="order">Thứ tự khởi động</param>
        public BootstrapAttribute(int order)
        {
            // Stored as given, negatives included. The parameterless constructor leaves it at 0.
            Order = order;
        }
    }
}
