using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using ElleVia.DSA;
using ElleVia.Platforms.Attributes;

namespace ElleVia.Platforms.Core
{
    /// <summary>
    /// Trình tải cấu hình tĩnh, quản lý biến môi trường và ánh xạ cấu hình vào các thuộc tính tĩnh.
    /// Tự động nạp cấu hình từ tệp .ellevia và đồng bộ hóa khi có thay đổi hệ thống.
    /// </summary>
    internal static class ObvitiaConfig
    {
        /// <summary>
        /// Watches the config file; its callback sets environment variables and, after startup,
        /// rebinds properties.
        /// </summary>
        private static readonly FileCache _cache;
        /// <summary>
        /// Read from the file callback, which may run on another thread, so it is volatile.
        /// </summary>
        private static volatile bool _isInitialized;

        /// <summary>
        /// Khởi tạo trình tải cấu hình, đăng ký giám sát tệp và thực hiện bind lần đầu.
        /// Thiết lập cơ chế giám sát tệp .ellevia và kích hoạt quy trình nạp cấu hình ban đầu.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        static ObvitiaConfig()
        {
            // Order matters: the watch is registered before the first bind, and _isInitialized is
            // set last. A callback that fires before that only fills environment variables, and
            // the full LoadConfig below then binds every property.
            _cache = new FileCache(false);
            InitConfig();
            LoadConfig();
            _isInitialized = true;
        }

        /// <summary>
        /// Đăng ký theo dõi tệp cấu hình .ellevia trong thư mục gốc của ứng dụng.
        /// Cấu hình FileCache với đường dẫn gốc và mẫu tìm kiếm tệp.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal static void InitConfig()
        {
            // OnConfigFileInserted receives the raw bytes of the .ellevia file each time
            // FileCache hands it over.
            _cache.InsertPath(".", "/", ".ellevia", default, OnConfigFileInserted);
        }

        /// <summary>
        /// Xử lý nạp dữ liệu từ tệp .ellevia, phân tích biến môi trường và tải lại cấu hình.
        /// </summary>
        /// <param name="cache">Tham chiếu tệp cache</param>
        /// <param name="key">Khóa tệp</param>
        /// <param name="value">Dữ liệu nội dung tệp</param>
        /// <param name="timeout">Thời gian hết hạn</param>
        /// <returns>Mã trạng thái hiệu lực cấu hình</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static bool OnConfigFileInserted(FileCache cache, string key, byte[] value, TimeSpan timeout)
        {
            // Variables are set before rebinding so LoadConfigInternal reads the new values. Later
            // changes rebind only properties marked Sync.
            ParseEnvironmentVariables(value);
            if (_isInitialized)
                LoadConfigInternal(true);
            return true;
        }

        /// <summary>
        /// Phân tích nội dung tệp và thiết lập biến môi trường tương ứng trong hệ thống.
        /// Bỏ qua dòng rỗng và dòng bình luận để đảm bảo tính chính xác khi nạp cấu hình.
        /// </summary>
        /// <param name="value">Nội dung tệp dưới dạng mảng byte</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal static void ParseEnvironmentVariables(byte[] value)
        {
            // Null or empty content sets nothing, and variables set earlier stay as they were.
            if (value == null || value.Length == 0) return;
            using var sr = new StringReader(Encoding.UTF8.GetString(value));
            while (sr.ReadLine() is { } line)
            {
                // Each line is trimmed. Blank lines and lines starting with '#' are skipped.
                // Example: "  PORT = 8080 " gives key "PORT" and value "8080".
                var span = line.AsSpan().Trim();
                if (span.IsEmpty || span.StartsWith("#")) continue;
                var idx = span.IndexOf('=');
                // Skips lines with no '=' and lines with an empty key such as "=x". Only the first
                // '=' splits, so "A=b=c" gives key "A" and value "b=c".
                if (idx <= 0) continue;
                var key = span[..idx].Trim();
                var val = span[(idx + 1)..].Trim();
                // A later line with the same key overwrites an earlier one. "KEY=" passes an empty
                // string, which removes KEY from the process environment. Keys that disappear from
                // the file are not cleared.
                Environment.SetEnvironmentVariable(key.ToString(), val.ToString());
            }
        }

        /// <summary>
        /// Tải cấu hình cho tất cả thuộc tính tĩnh sử dụng tùy chỉnh <see cref="ConfigAttribute"/>.
        /// Phương thức này ánh xạ giá trị từ biến môi trường vào thuộc tính static,
        /// hỗ trợ chuyển đổi kiểu dữ liệu và giá trị mặc định khi biến môi trường không tồn tại.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal static void LoadConfig()
        {
            LoadConfigInternal(false);
        }

        /// <summary>
        /// Tải cấu hình từ biến môi trường và bind vào các thuộc tính tĩnh được đánh dấu <see cref="ConfigAttribute"/>.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal static void LoadConfigInternal(bool reloadOnlySync)
        {
            var props = Obvitia.GetStaticPropertiesWithAttribute<ConfigAttribute>();

            foreach (var prop in props)
            {
                var attribute = prop.GetCustomAttribute<ConfigAttribute>();

                if (attribute == null) continue;

                // On a reload, only properties with Sync = true are rebound. The startup pass
                // binds all of them.
                if (reloadOnlySync && !attribute.Sync) continue;

                var envValue = Environment.GetEnvironmentVariable(attribute.Key);

                if (envValue == null && attribute.DefaultValue == null) continue;

                // The environment variable wins over the attribute default.
                object? rawValue = envValue ?? attribute.DefaultValue;

                try
                {
                    // Unwraps Nullable<T>, so an int? property converts as int.
                    var targetType = Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType;

                    if (targetType == typeof(bool) && envValue != null)
                    {
                        // An environment value counts as true only if it is exactly "1", "true" or
                        // "TRUE". Anything else, "True" included, is false. A bool DefaultValue
                        // goes through Convert.ChangeType instead, which accepts "true"/"false" in
                        // any case.
                        rawValue = envValue == "1" || envValue == "true" || envValue == "TRUE";
                    }

                    // Uses the current culture for numeric formats. A failed conversion leaves the
                    // property unchanged.
                    var value = Convert.ChangeType(rawValue, targetType);

                    // The setter runs only when the boxed value differs, so unchanged settings
                    // never re-enter it.
                    if (!Equals(prop.GetValue(null), value)) prop.SetValue(null, value);
                }
                catch (Exception ex)
                {
                    // A bad value is logged with its key, and the loop goes on with the next
                    // property.
                    Console.WriteLine($"[Config Error] {attribute.Key}: {ex.Message}");
                }
            }
        }
    }
}
