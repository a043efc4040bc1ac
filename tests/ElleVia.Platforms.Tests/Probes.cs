/*
 * Declares the types Obvitia discovers through their attributes at start: config properties,
 * ordered bootstrap methods, a plugin, a manager, a TCP server, rate-limit markers and a
 * self-rescheduling event. The test classes read what these record, such as bound values, call
 * order, update counts and run counts. Wait.Until is the polling helper those tests use to wait
 * for background work.
 */
using System.Net;
using ElleVia.Contract;
using ElleVia.NetCoreServer.Transport.TCP;
using ElleVia.Platforms.Attributes;
using ElleVia.Platforms.Core;
using ElleVia.Platforms.Managers;
using ElleVia.Pool;

namespace ElleVia.Platforms.Tests;

// Types Obvitia finds by their attributes when it starts.

public static class ProbeConfig
{
    /// <summary>
    /// Bound from the 42 the fixture writes. It has no sync flag, so a later edit of the file
    /// leaves it at 42.
    /// </summary>
    [Config("OBVITIA_TEST_NUMBER")] public static int Number { get; set; }
    [Config("OBVITIA_TEST_SYNCED", sync: true)] public static string Synced { get; set; } = "";
    /// <summary>
    /// This key is absent from the file, so the default "7" is used and parsed to the int 7.
    /// </summary>
    [Config("OBVITIA_TEST_DEFAULTED", "7")] public static int Defaulted { get; set; }
    /// <summary>
    /// Absent from the file and given no default, so the initializer's "kept" stays.
    /// </summary>
    [Config("OBVITIA_TEST_UNSET")] public static string Unset { get; set; } = "kept";
}

public static class ProbeBootstrap
{
    public static readonly List<string> Calls = [];

    /// <summary>
    /// Declared in reverse order. StartTests expects "20" before "21", so the attribute number sets
    /// the order. First also reads Number, which shows config was bound before it ran.
    /// </summary>
    [Bootstrap(21)] private static void Second() => Calls.Add("21");
    [Bootstrap(20)] private static void First() => Calls.Add($"20 number={ProbeConfig.Number}");
}

public interface IProbeService;

/// <summary>
/// One of two "Probe" plugins; the other, "FromDll", comes from the DLL the fixture saves in
/// plugins/.
/// </summary>
[Plugin("Probe", "InAssembly")]
public sealed class InAssemblyProbe : IProbeService;

[Manager("ProbeManager")]
public sealed class ProbeManager : ManagerBase
{
    private int _updates;

    /// <summary>
    /// Volatile read pairs with the Interlocked increment in Update.
    /// </summary>
    public int Updates => Volatile.Read(ref _updates);
    public bool Running => IsRunning;

    /// <summary>
    /// Single throws unless exactly one ProbeManager is among AllManagers.
    /// </summary>
    public static ProbeManager Instance => AllManagers.OfType<ProbeManager>().Single();

    protected override void Update() => Interlocked.Increment(ref _updates);
}

[Server("ProbeServer", PortNumber)]
public sealed class ProbeServer(int port) : TcpServer(IPAddress.Loopback, port)
{
    public const int PortNumber = 47913;
}

/// <summary>
/// A session as a server would hold it for a client at the given address.
/// </summary>
public sealed class ProbeSession : TcpSession
{
    public ProbeSession(TcpServer server, string address) : base(server) => Address = address;
}

public sealed class ProbeRequest(byte[] token) : IRoutable
{
    public ReadOnlySpan<byte> MethodRoute => "MSG"u8;
    public ReadOnlySpan<byte> UrlRoute => "/probe"u8;
    /// <summary>
    /// Returns the array passed in, not a copy taken at construction.
    /// </summary>
    public ReadOnlySpan<byte> AuthToken => token;
}

/// <summary>
/// 2 calls per 60 s and 1 call per 1 s, as MiddlewareTests relies on.
/// </summary>
[RateLimiter(2, 60)] public sealed class TwoPerMinute;
[RateLimiter(1, 1)] public sealed class OnePerSecond;

/// <summary>
/// Reschedules itself once from its first run, then signals.
/// </summary>
public sealed class ProbeEvent : Event<ProbeEvent>
{
    public static int Runs;
    public static readonly ManualResetEventSlim Done = new();

    public override void Execute()
    {
        // The first run takes Runs from 0 to 1 and reschedules 3 ticks on; the second run sets
        // Done.
        if (Interlocked.Increment(ref Runs) == 1) Obvitia.Reschedule(this, 3);
        else Done.Set();
    }
}

internal static class Wait
{
    /// <summary>
    /// Checks the condition about every 10 ms. It returns true as soon as the condition holds, or
    /// false once the deadline has passed with the condition still false; the default deadline is
    /// 5000 ms.
    /// </summary>
    public static bool Until(Func<bool> condition, int milliseconds = 5000)
    {
        var end = Environment.TickCount64 + milliseconds;
        while (!condition())
        {
            if (Environment.TickCount64 > end) return false;
            Thread.Sleep(10);
        }
        return true;
    }
}
