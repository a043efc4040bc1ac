using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.InteropServices;
using ElleVia.DSA;
using ElleVia.Platforms.Attributes;
using ElleVia.Platforms.Core;

namespace ElleVia.Platforms.Tests;

/// <summary>
/// Obvitia's state is process-wide and starts once, so every test class shares this collection
/// and runs one after another.
/// </summary>
[CollectionDefinition("Obvitia")]
public sealed class ObvitiaCollection : ICollectionFixture<ObvitiaFixture>;

/// <summary>
/// Lays out what Obvitia reads at start (.ellevia, a DLL in plugins/), sends the process's stdout
/// to a file, then starts Obvitia with "sa" on a thread that may not raise the process priority.
/// </summary>
public sealed class ObvitiaFixture : IDisposable
{
    public static readonly string ConfigFile = Path.Combine(new FileCache().BaseDirectory, ".ellevia");
    public static readonly string ConsoleFile = Path.Combine(AppContext.BaseDirectory, "console.txt");

    private readonly FileStream? _console;
    private readonly int _savedStdout = -1;

    public ObvitiaFixture()
    {
        File.WriteAllText(ConfigFile, "# written by the tests\nOBVITIA_TEST_NUMBER = 42\nOBVITIA_TEST_SYNCED = first\n");
        WritePluginDll(Path.Combine(AppContext.BaseDirectory, "plugins", "ObvitiaPluginProbe.dll"));

        if (!OperatingSystem.IsWindows())
        {
            _console = new FileStream(ConsoleFile, FileMode.Create, FileAccess.Write, FileShare.ReadWrite);
            _savedStdout = dup(1);
            dup2((int)_console.SafeFileHandle.DangerousGetHandle(), 1);
        }

        Exception? failure = null;
        var start = new Thread(() =>
        {
            try
            {
                if (OperatingSystem.IsLinux()) DropCapSysNice();
                Obvitia.CMD("sa");
            }
            catch (Exception ex) { failure = ex; }
        });
        start.Start();
        start.Join();
        if (failure != null) throw failure;
    }

    public void Dispose()
    {
        Obvitia.CMD("xa");
        File.Delete(ConfigFile);
        if (_savedStdout < 0) return;
        dup2(_savedStdout, 1);
        _console!.Dispose();
    }

    /// <summary>
    /// A class library holding one [Plugin] class, saved as a DLL file.
    /// </summary>
    private static void WritePluginDll(string path)
    {
        var assembly = new PersistedAssemblyBuilder(new AssemblyName("ObvitiaPluginProbe"), typeof(object).Assembly);
        var type = assembly.DefineDynamicModule("ObvitiaPluginProbe").DefineType("ObvitiaPluginProbe.Probe", TypeAttributes.Public);
        type.SetCustomAttribute(new CustomAttributeBuilder(typeof(PluginAttribute).GetConstructor([typeof(string), typeof(string)])!, ["Probe", "FromDll"]));
        type.DefineDefaultConstructor(MethodAttributes.Public);
        type.CreateType();
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        assembly.Save(path);
    }

    /// <summary>
    /// Capabilities are per thread on Linux: without CAP_SYS_NICE this thread may not raise the
    /// process priority, as for a user who is not root.
    /// </summary>
    private static void DropCapSysNice()
    {
        const int CapSysNice = 23;
        var header = new CapHeader { Version = 0x20080522 };
        var data = new CapData[2];
        if (capget(ref header, data) != 0 || capset(ref header, [data[0] with { Effective = data[0].Effective & ~(1u << CapSysNice) }, data[1]]) != 0)
            throw new InvalidOperationException($"capget/capset failed: {Marshal.GetLastPInvokeError()}");
    }

    private struct CapHeader { public uint Version; public int Pid; }
    private record struct CapData(uint Effective, uint Permitted, uint Inheritable);

    [DllImport("libc", SetLastError = true)] private static extern int capget(ref CapHeader header, [Out] CapData[] data);
    [DllImport("libc", SetLastError = true)] private static extern int capset(ref CapHeader header, CapData[] data);
    [DllImport("libc")] private static extern int dup(int fd);
    [DllImport("libc")] private static extern int dup2(int fd, int fd2);
}
