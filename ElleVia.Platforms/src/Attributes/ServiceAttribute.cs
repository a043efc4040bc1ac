using System;

namespace ElleVia.Platforms.Attributes
{
    /// <summary>
    /// Đánh dấu một lớp dưới dạng dịch vụ.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
    public abstract class ServiceAttribute : Attribute
    {
        /// <summary>
        /// Độ ưu tiên đăng ký.
        /// </summary>
        public int Order { get; init; } = 0;

        /// <summary>
        /// Loại dịch vụ dùng để đăng ký (thường là một interface).
        /// </summary>
        public Type? ServiceType { get; init; }
    }

    /// <summary>
    /// Thuộc tính đăng ký dịch vụ theo vòng đời Singleton.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
    public sealed class SingletonAttribute : ServiceAttribute
    {
    }

    /// <summary>
    /// Thuộc tính đăng ký dịch vụ theo vòng đời Transient.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
    public sealed class TransientAttribute : ServiceAttribute
    {
    }
}
