using System;
using System.Runtime.CompilerServices;

namespace ElleVia.Platforms.Attributes
{
    /// <summary>
    /// Đánh dấu Model là điểm kết nối với hệ thống Route động.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class StoreRouteAttribute : Attribute
    {
        /// <summary>
        /// Khởi tạo thuộc tính đánh dấu StoreRoute.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public StoreRouteAttribute()
        {
        }
    }
}
