using System.Runtime.CompilerServices;
using ElleVia.Extensions;
using ElleVia.Model;
using ElleVia.Utf8;
using Buffer = ElleVia.Memory.Buffer;

namespace ElleVia.Tests;

/// <summary>
/// What a program does before using ElleVia's pools (Obvitia's bootstrap registers every pooled
/// type the same way), and a bounded wait for network tests.
/// </summary>
internal static class TestSetup
{
    [ModuleInitializer]
    internal static void RegisterPools()
    {
        DIExtensions.SetModelT<Buffer>();
        DIExtensions.SetModelT<Utf8Builder>();
        DIExtensions.SetModelT<FileModel>();
    }

    internal static void WaitFor(Func<bool> condition, int milliseconds = 5000) =>
        Assert.True(SpinWait.SpinUntil(condition, milliseconds), "timed out");
}
