using System;

namespace ElleVia.Platforms.Attributes
{
    /// <summary>
    /// Đánh dấu một lớp là Plugin, tự động được tìm kiếm và đăng ký vào hệ thống ElleVia.
    /// Cho phép tổ chức các Plugin theo loại và tên có tính chất tập trung và mở rộng.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class PluginAttribute : Attribute
    {
        /// <summary>
        /// Loại Plugin (ví dụ: <c>Emailer</c>, <c>Cachier</c>).
        /// Sử dụng để tổ chức và tìm kiếm các Plugin cùng loại.
        /// </summary>
        public string PluginType { get; }

        /// <summary>
        /// Tên của Plugin (ví dụ: <c>Email/SmtpServer</c>).
        /// Là định danh duy nhất trong một loại Plugin.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Khởi tạo thuộc tính Plugin.
        /// </summary>
        /// <param name="pluginType">Loại Plugin cần đăng ký.</param>
        /// <param name="name">Tên hiển thị/Định danh của Plugin.</param>
        public PluginAttribute(string pluginType, string name)
        {
            // Stored exactly as given, with no trimming or case change. These are the group and
            // name keys in ObvitiaPlugin.
            PluginType = pluginType;
            // A second class with the same group and name replaces the first in ObvitiaPlugin.
            Name = name;
        }
    }
}
