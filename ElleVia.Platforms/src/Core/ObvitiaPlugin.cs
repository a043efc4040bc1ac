using System.Reflection;
using System.Runtime.CompilerServices;
using ElleVia.Platforms.Attributes;
using ElleVia.Utf8;

namespace ElleVia.Platforms.Core
{
    /// <summary>
    /// Máy quét và quản lý Plugin.
    /// Quét các lớp có thuộc tính <see cref="PluginAttribute"/> và quản lý chúng theo nhóm và tên.
    /// </summary>
    internal static class ObvitiaPlugin
    {
        /// <summary>
        /// Two levels: plugin type (group), then plugin name, then the class.
        /// </summary>
        private static readonly Utf8Map<Utf8Map<Type>> s_pluginMap;

        /// <summary>
        /// Khởi tạo trình quản lý Plugin và kích hoạt cơ chế quét tự động.
        /// </summary>
        static ObvitiaPlugin()
        {
            s_pluginMap = new Utf8Map<Utf8Map<Type>>();
            // Runs once, in the static constructor, on first use of ObvitiaPlugin.
            ScanAndRegister();
        }

        /// <summary>
        /// Quét các lớp có thuộc tính và đăng ký chúng vào bản đồ theo nhóm và tên.
        /// Tự động tìm kiếm tất cả các lớp có thuộc tính <c>PluginAttribute</c>.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void ScanAndRegister()
        {
            var types = Obvitia.GetTypesWithAttribute<PluginAttribute>();
            // Emptied before filling, so the map holds only this scan.
            s_pluginMap.Clear();

            foreach (var type in types)
            {
                var attr = type.GetCustomAttribute<PluginAttribute>();

                if (attr != null)
                {
                    // A group is created the first time its type is seen. If two classes share
                    // group and name, the later one in scan order replaces the earlier.
                    if (!s_pluginMap.TryGetValue(attr.PluginType, out var group))
                    {
                        group = new Utf8Map<Type>();
                        s_pluginMap[attr.PluginType] = group;
                    }

                    group[attr.Name] = type;
                }
            }

            // Both levels are frozen once filling ends. Nothing here writes to them afterwards.
            s_pluginMap.Freeze();

            foreach (var group in s_pluginMap.Values) group.Freeze();
        }

        /// <summary>
        /// Lấy tất cả các Plugin trong một nhóm cụ thể.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Utf8Map<Type> GetPlugins(string pluginType)
        {
            // An unknown group gives a new empty map, never null, so callers can iterate without a
            // check. Nothing added to it is kept.
            return s_pluginMap.TryGetValue(pluginType, out var group) ? group : new Utf8Map<Type>();
        }

        /// <summary>
        /// Lấy một Plugin cụ thể dựa trên tên và nhóm.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Type GetPlugin(string pluginType, string pluginName)
        {
            // Throws when either the group or the name is missing.
            if (GetPlugins(pluginType).TryGetValue(pluginName, out var type)) return type;

            throw new InvalidOperationException($"No plugin found for type {pluginType} with name {pluginName}");
        }

        /// <summary>
        /// Tìm kiếm Plugin là thể hiện của loại cụ thể trong một nhóm.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Type GetPlugin(string pluginType, Type serviceType)
        {
            // Returns the first assignable class in the group's iteration order. If several
            // qualify, that order decides which one is returned.
            foreach (var kvp in GetPlugins(pluginType))
            {
                if (serviceType.IsAssignableFrom(kvp.Value)) return kvp.Value;
            }

            throw new InvalidOperationException($"Không có Plugin nào trong nhóm {pluginType} thực thi {serviceType.Name}");
        }
    }
}
