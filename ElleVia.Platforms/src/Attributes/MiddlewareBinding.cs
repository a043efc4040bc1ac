using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using ElleVia.Utf8;

namespace ElleVia.Platforms.Attributes
{
    /// <summary>
    /// Đánh dấu hàm sử dụng middleware.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class UseMiddlewareAttribute : Attribute
    {
        /// <summary>
        /// Thứ tự thực thi của middleware, bắt đầu với giá trị nhỏ nhất. Mặc định là 0.
        /// </summary>
        public int Order { get; init; } = 0;

        /// <summary>
        /// Khởi tạo thuộc tính UseMiddleware.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public UseMiddlewareAttribute(string name)
        {
            // Derived attributes fix this name: "Session" for Authorize, "RateLimit" for
            // RateLimiter, "Firewall" for Firewall.
            Name = ByteString.CopyFrom(name);
        }

        /// <summary>
        /// Tên của middleware được sử dụng.
        /// </summary>
        public ByteString Name { get; }
    }

    /// <summary>
    /// Thuộc tính kiểm tra xác thực nhanh qua Middleware.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class AuthorizeAttribute : UseMiddlewareAttribute
    {
        /// <summary>
        /// Danh sách quyền yêu cầu đã chuẩn hóa để tối ưu hóa hiệu năng tìm kiếm.
        /// </summary>
        public HashSet<ByteString> Permissions { get; }

        /// <summary>
        /// Có yêu cầu sở hữu tất cả các quyền hay chỉ cần một trong danh sách.
        /// </summary>
        public bool RequireAllPermissions { get; init; } = true;

        /// <summary>
        /// Khởi tạo thuộc tính Authorize.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public AuthorizeAttribute(params string[] permissions) : base("Session")
        {
            // Routes to the "Session" middleware. No arguments gives an empty set. Its own
            // AttributeUsage leaves AllowMultiple false, unlike the base.
            Permissions = new HashSet<ByteString>(permissions.Select(permission => ByteString.CopyFrom(permission)));
        }
    }

    /// <summary>
    /// Cấu hình giới hạn tần suất truy cập vào endpoint nhờ Middleware.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
    public class RateLimiterAttribute : UseMiddlewareAttribute
    {
        /// <summary>
        /// Số lượng yêu cầu tối đa cho phép thực thi trong một chu kỳ nhất định.
        /// </summary>
        public int Limit { get; }

        /// <summary>
        /// Thời gian tính bằng giây thực hiện để tính tần suất của mỗi chu kỳ giới hạn.
        /// </summary>
        public int PeriodSeconds { get; }

        /// <summary>
        /// Khởi tạo thuộc tính RateLimiter.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public RateLimiterAttribute(int limit = 1, int periodSeconds = 60) : base("RateLimit")
        {
            // Defaults allow 1 request per 60 seconds. Values are stored without range checks, so
            // zero or negatives pass through. Unlike the base, this one may also go on a class.
            Limit = limit;
            PeriodSeconds = periodSeconds;
        }
    }

    /// <summary>
    /// Đánh dấu Firewall để kiểm tra logic tiền xử lý an ninh ứng dụng.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
    public class FirewallAttribute : UseMiddlewareAttribute
    {
        /// <summary>
        /// Khởi tạo thuộc tính cho Firewall.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public FirewallAttribute() : base("Firewall")
        {
        }
    }
}
