using System;
using System.Runtime.CompilerServices;

namespace ElleVia.Platforms.Attributes
{
    /// <summary>
    /// Thuộc tính cấu hình đánh dấu thuộc tính static để tự động bind từ biến môi trường.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ConfigAttribute : Attribute
    {
        /// <summary>
        /// Tên khóa cấu hình trên môi trường.
        /// </summary>
        public string Key { get; }

        /// <summary>
        /// Giá trị mặc định sử dụng khi biến môi trường bị trống.
        /// </summary>
        public string? DefaultValue { get; }

        /// <summary>
        /// Quét và cập nhật cấu hình khi có tệp cấu hình thay đổi trên hệ thống.
        /// </summary>
        public bool Sync { get; init; } = false;

        /// <summary>
        /// Khởi tạo quy tắc bind cấu hình.
        /// </summary>
        /// <param name="key">Tên biến môi trường</param>
        /// <param name="defaultValue">Giá trị mặc định</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public ConfigAttribute(string key, string? defaultValue = null, bool sync = false)
        {
            Key = key;
            // A null default stays null, so a property whose variable is unset keeps its value.
            DefaultValue = defaultValue;
            // With Sync = true the property is rebound whenever the config file changes after
            // startup.
            Sync = sync;
        }
    }
}
