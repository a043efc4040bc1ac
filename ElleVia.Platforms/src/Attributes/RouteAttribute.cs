using System;
using System.Runtime.CompilerServices;

namespace ElleVia.Platforms.Attributes
{
    /// <summary>
    /// Attribute đánh dấu route HTTP cho phương thức handler.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class RouteAttribute : Attribute
    {
        /// <summary>
        /// Phương thức HTTP đã chuẩn hóa chữ hoa.
        /// </summary>
        public string Method { get; }

        /// <summary>
        /// Đường dẫn được chuẩn hóa.
        /// </summary>
        public string Path { get; }

        /// <summary>
        /// Khởi tạo thuộc tính đăng ký route HTTP.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public RouteAttribute(string method, string path)
        {
            // method and path must not be null, since both are trimmed. Example: " get " becomes
            // "GET".
            var normalizedMethod = method.Trim().ToUpperInvariant();

            // An empty or whitespace method becomes the literal "ANY".
            Method = string.IsNullOrEmpty(normalizedMethod) ? "ANY" : normalizedMethod;

            var normalizedPath = path.Trim();

            // An empty or whitespace path maps to the root.
            if (string.IsNullOrEmpty(normalizedPath))
            {
                Path = "/";
                return;
            }

            // Adds one leading slash: "users" becomes "/users". Case and a trailing slash are
            // kept.
            Path = normalizedPath.StartsWith('/') ? normalizedPath : "/" + normalizedPath;
        }
    }

    /// <summary>
    /// Đánh dấu method xử lý request HEAD.
    /// </summary>
    public class HttpHeadAttribute : RouteAttribute
    {
        /// <summary>
        /// Khởi tạo thuộc tính định tuyến HTTP HEAD.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public HttpHeadAttribute(string path) : base("HEAD", path)
        {
        }
    }

    /// <summary>
    /// Đánh dấu method xử lý request GET.
    /// </summary>
    public class HttpGetAttribute : RouteAttribute
    {
        /// <summary>
        /// Khởi tạo thuộc tính định tuyến HTTP GET.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public HttpGetAttribute(string path) : base("GET", path)
        {
        }
    }

    /// <summary>
    /// Đánh dấu method xử lý request POST.
    /// </summary>
    public class HttpPostAttribute : RouteAttribute
    {
        /// <summary>
        /// Khởi tạo thuộc tính định tuyến HTTP POST.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public HttpPostAttribute(string path) : base("POST", path)
        {
        }
    }

    /// <summary>
    /// Đánh dấu method xử lý request PUT.
    /// </summary>
    public class HttpPutAttribute : RouteAttribute
    {
        /// <summary>
        /// Khởi tạo thuộc tính định tuyến HTTP PUT.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public HttpPutAttribute(string path) : base("PUT", path)
        {
        }
    }

    /// <summary>
    /// Đánh dấu method xử lý request DELETE.
    /// </summary>
    public class HttpDeleteAttribute : RouteAttribute
    {
        /// <summary>
        /// Khởi tạo thuộc tính định tuyến HTTP DELETE.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public HttpDeleteAttribute(string path) : base("DELETE", path)
        {
        }
    }

    /// <summary>
    /// Đánh dấu method xử lý request TRACE.
    /// </summary>
    public class HttpTraceAttribute : RouteAttribute
    {
        /// <summary>
        /// Khởi tạo thuộc tính định tuyến HTTP TRACE.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public HttpTraceAttribute(string path) : base("TRACE", path)
        {
        }
    }

    /// <summary>
    /// Đánh dấu method xử lý request OPTIONS.
    /// </summary>
    public class HttpOptionsAttribute : RouteAttribute
    {
        /// <summary>
        /// Khởi tạo thuộc tính định tuyến HTTP OPTIONS.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public HttpOptionsAttribute(string path) : base("OPTIONS", path)
        {
        }
    }

    /// <summary>
    /// Đánh dấu method xử lý thông điệp realtime.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class MessageAttribute : RouteAttribute
    {
        /// <summary>
        /// Khởi tạo thuộc tính định tuyến thông điệp realtime.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public MessageAttribute(string path) : base("MSG", path)
        {
        }
    }
}
