using System.Reflection;
using System.Runtime.CompilerServices;
using ElleVia.Platforms.Utils;

namespace ElleVia.Platforms.Core
{
    /// <summary>
    /// Bộ nạp Assembly tĩnh cho ElleVia.
    /// Triển khai phương pháp đăng ký thủ công, quét và nạp các assembly phụ thuộc vào thư mục thực thi.
    /// </summary>
    internal static class ObvitiaDLL
    {
        /// <summary>
        /// Khởi tạo trình nạp Assembly và kích hoạt cơ chế tải tự động cho các thư viện phụ thuộc.
        /// </summary>
        static ObvitiaDLL()
        {
            // The resolve handler is attached before any DLL is loaded, so dependencies of the
            // assemblies loaded in Initialize can already be found in plugins.
            ScanInternal();
            Initialize();
        }

        /// <summary>
        /// Thực hiện quét thư mục thư viện và nạp các assembly yêu cầu vào domain ứng dụng.
        /// Tự động tìm kiếm tệp DLL trong các thư mục thư viện và nạp những assembly cần thiết vào CLR.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void ScanInternal()
        {
            AppDomain.CurrentDomain.AssemblyResolve += (sender, args) =>
            {
                var assemblyName = new AssemblyName(args.Name).Name + ".dll";

                // Sử dụng LINQ để tra cứu tệp DLL trong các thư mục thư viện
                var dllPath = Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "plugins"), assemblyName, SearchOption.AllDirectories).FirstOrDefault();

                // Returning null leaves the failure to the runtime.
                return dllPath != null ? Assembly.LoadFrom(dllPath) : null;
            };
        }

        /// <summary>
        /// Khởi tạo và nạp các assembly yêu cầu phụ thuộc vào hệ thống.
        /// Quét thư mục gốc của ứng dụng và nạp tất cả các tệp DLL cần thiết.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void Initialize()
        {
            var baseDir = AppContext.BaseDirectory;

            var rootDlls = Directory.GetFiles(baseDir, "*.dll", SearchOption.TopDirectoryOnly);

            // Names compare case-insensitively, so "foo.dll" is skipped when "Foo" is already
            // loaded.
            var loadedAssemblyNames = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetName().Name).ToHashSet(StringComparer.OrdinalIgnoreCase);

            foreach (var dllPath in rootDlls)
            {
                var fileName = Path.GetFileNameWithoutExtension(dllPath);

                // The file name is taken as the assembly name.
                if (!fileName.ShouldScan() || loadedAssemblyNames.Contains(fileName)) continue;

                try
                {
                    Assembly.LoadFrom(dllPath);
                    // Keeps the set current so a second file with the same name in this folder is
                    // not loaded again.
                    loadedAssemblyNames.Add(fileName);
                }
                catch { }
            }

            var pluginsPath = Path.Combine(baseDir, "plugins");

            if (!Directory.Exists(pluginsPath))
            {
                // A newly created folder has no DLLs, so the scan ends here.
                Directory.CreateDirectory(pluginsPath);
                return;
            }

            // Every DLL in every subfolder is loaded with no name check. Files that fail to load
            // are ignored.
            var pluginDlls = Directory.GetFiles(pluginsPath, "*.dll", SearchOption.AllDirectories);

            foreach (var dllPath in pluginDlls)
            {
                try
                {
                    Assembly.LoadFrom(dllPath);
                }
                catch { }
            }
        }
    }
}
