/*
 * Finds types, methods and properties across the loaded assemblies whose names pass the prefix
 * blacklist in ShouldScan. The filtered assembly list is computed once and kept until ResetCache
 * clears it. The static constructor also starts a watcher on a plugins directory, which clears
 * that cache after dll files are added, removed or renamed. Queries are lazy LINQ chains, so the
 * cache is read when a result is first enumerated. Assemblies whose types cannot be loaded
 * contribute nothing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace ElleVia.Platforms.Utils
{
    internal static class ReflectionHelpers
    {
        public static readonly HashSet<string> BlacklistPrefixes;

        /// <summary>
        /// Null until first use; GetCleanAssemblies fills it and ResetCache clears it.
        /// </summary>
        private static Assembly? [] s_cachedAssemblies = default!;
        private static FileSystemWatcher? s_pluginWatcher;
        private static CancellationTokenSource? s_debounceCts;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        static ReflectionHelpers()
        {
            BlacklistPrefixes = new(StringComparer.OrdinalIgnoreCase)
            {
                "System", "Microsoft", "mscorlib", "netstandard",
                "WindowsBase", "Newtonsoft", "Runtime", "Anonymously",
                "vshost", "NuGet", "nunit", "xunit", "Azure", "Amazon", "Google"
            };

            InitPluginWatcher();
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void ResetCache() => s_cachedAssemblies = default!;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static IEnumerable<Assembly> GetCleanAssemblies()
        {
            // Takes a snapshot of the assemblies loaded at the first call. Assemblies loaded later
            // are seen only after ResetCache, and every caller shares the same array.
            return s_cachedAssemblies ??= AppDomain.CurrentDomain.GetAssemblies().Where(static a => ShouldScan(a.GetName().Name)).ToArray();
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static IEnumerable<Type> GetTypesWithAttribute<TAttribute>()
            where TAttribute : Attribute
        {
            // Abstract types are excluded, and interfaces with them.
            return GetCleanAssemblies().SelectMany(static a => SafeGetTypes(a)).Where(static t => t.GetCustomAttribute<TAttribute>() != null && !t.IsAbstract);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static IEnumerable<Type> GetTypesAssignableTo<TBase>()
        {
            // TBase itself is included when it is a concrete class, but interfaces are not.
            return GetCleanAssemblies().SelectMany(static a => SafeGetTypes(a))
                        .Where(static t => typeof(TBase).IsAssignableFrom(t) && !t.IsAbstract);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static IEnumerable<MethodInfo> GetMethodsWithAttribute<TAttribute>(Type type)
            where TAttribute : Attribute
        {
            // Instance methods only; static ones are found by GetStaticMethodsWithAttribute.
            return type.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
                       .Where(static m => m.GetCustomAttribute<TAttribute>() != null);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static IEnumerable<MethodInfo> GetStaticMethodsWithAttribute<TAttribute>()
            where TAttribute : Attribute
        {
            // Searches the static methods of every type in the cached assemblies, matching the
            // attribute only when it is declared directly on the method.
            return GetCleanAssemblies()
            .SelectMany(SafeGetTypes)
            .SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
            .Where(static m => m.IsDefined(typeof(TAttribute), false));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static IEnumerable<PropertyInfo> GetStaticPropertiesWithAttribute<TAttribute>()
            where TAttribute : Attribute
        {
            return GetCleanAssemblies().SelectMany(SafeGetTypes)
            .SelectMany(static t => t.GetProperties(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
            .Where(static p => p.IsDefined(typeof(TAttribute), false));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static IEnumerable<Type> SafeGetTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch
            {
                // Any failure, including a partial load, yields no types for the whole assembly,
                // so one bad assembly does not abort a scan.
                return Array.Empty<Type>();
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static MethodInfo GetGenericMethod(Type type, string methodName, Type[] parameterTypes, bool isStatic = true)
        {
            BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic;
            flags |= isStatic ? BindingFlags.Static : BindingFlags.Instance;

            // Returns the first method with this name whose parameter count matches and whose
            // non-generic parameter types equal the given ones exactly. Positions typed by a
            // method type parameter match anything. With [typeof(int), typeof(string)],
            // Foo<T>(int, T) matches, but Foo(object, string) does not.
            foreach (MethodInfo m in type.GetMethods(flags).Where(m => m.Name == methodName))
            {
                ParameterInfo[] ps = m.GetParameters();
                if (ps.Length != parameterTypes.Length)
                {
                    continue;
                }

                bool match = true;
                for (int j = 0; j < ps.Length; j++)
                {
                    Type paramType = ps[j].ParameterType;

                    // 跳过泛型参数类型
                    if (paramType.IsGenericParameter)
                    {
                        continue;
                    }

                    // This is exact equality: a derived type does not match, nor does List<T>
                    // compared with List<int>.
                    if (paramType != parameterTypes[j])
                    {
                        match = false; break;
                    }
                }

                if (match)
                {
                    return m;
                }
            }

            // Thrown when no method fits, including when no method has this name.
            throw new InvalidOperationException(
            $"Not found generic method {methodName} with specified parameter types on {type.FullName}");
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static MethodInfo MakeGeneric(MethodInfo genericMethod, Type genericType)
        {
            // Closes the definition with exactly one type argument. A non-generic or already
            // closed method throws ArgumentException.
            return genericMethod.IsGenericMethodDefinition
                ? genericMethod.MakeGenericMethod(genericType)
                : throw new ArgumentException("Provided method must be a generic method definition!", nameof(genericMethod));
        }

        // 监听插件目录
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void InitPluginWatcher()
        {
            // The plugins directory is created under the application base directory during class
            // initialisation, so the watcher always has a directory to watch.
            string pluginDir = Path.Combine(AppContext.BaseDirectory, "plugins");
            if (!Directory.Exists(pluginDir))
            {
                Directory.CreateDirectory(pluginDir);
            }

            // Only name changes of dll files anywhere in the tree are reported, not content
            // writes.
            s_pluginWatcher = new FileSystemWatcher(pluginDir)
            {
                NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName,
                Filter = "*.dll",
                IncludeSubdirectories = true,
                EnableRaisingEvents = true
            };

            // Each event cancels the pending wait and starts a new 2000 ms one, so the cache is
            // cleared only after 2 s pass with no further event. Events at 0 s and 1.5 s clear it
            // at about 3.5 s.
            void debounceReset()
            {
                s_debounceCts?.Cancel();
                s_debounceCts = new CancellationTokenSource();

                _ = Task.Delay(2000, s_debounceCts.Token).ContinueWith(t =>
                {
                    if (!t.IsCanceled)
                    {
                        ResetCache();
                    }
                });
            }

            s_pluginWatcher.Created += (s, e) => debounceReset();
            s_pluginWatcher.Deleted += (s, e) => debounceReset();
            s_pluginWatcher.Renamed += (s, e) => debounceReset();
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool ShouldScan(this string assemblyName)
        {
            // Null or empty names are never scanned.
            if (string.IsNullOrEmpty(assemblyName))
            {
                return false;
            }

            // 兼容 "Name, Version=1.0.0.0"
            int commaIdx = assemblyName.IndexOf(',');
            // Drops everything from the first comma on, so "System.Text.Json, Version=..." and
            // "System.Text.Json" give the same result.
            ReadOnlySpan<char> nameSpan = commaIdx > 0
                ? assemblyName.AsSpan(0, commaIdx).Trim()
                : assemblyName.AsSpan().Trim();

            // 核心：取第一个.前的前缀匹配黑名单
            int dotIdx = nameSpan.IndexOf('.');
            // Only the segment before the first dot is compared, ignoring case. "System.Text.Json"
            // yields "System", which is blacklisted, while "Game.Core" yields "Game" and is
            // scanned. A name that starts with a dot is compared whole.
            ReadOnlySpan<char> pureName = dotIdx > 0 ? nameSpan[..dotIdx] : nameSpan;

            return !BlacklistPrefixes.Contains(pureName.ToString());
        }
    }
}
