/*
 * Keeps a per-type list of instances next to the global registry, so callers can pick an instance
 * of a manager type by key or act on all instances of that type. The list is copy-on-write: the
 * constructor builds a new array under a lock and publishes it, and readers take the current array
 * without locking.
 */
using System.Runtime.CompilerServices;

namespace ElleVia.Platforms.Managers;

public abstract class ManagerBase<T> : ManagerBase where T : ManagerBase<T>
{
    /// <summary>
    /// Replaced by a new array on each registration and never changed in place, so any array a
    /// reader holds stays valid.
    /// </summary>
    private static volatile T[] s_instances = Array.Empty<T>();
    private static readonly object s_instanceLock = new();

    protected ManagerBase()
    {
        lock (s_instanceLock)
        {
            var src = s_instances;
            var snapshot = new T[src.Length + 1];
            Array.Copy(src, snapshot, src.Length);
            // The old length is the new instance's index: the first instance gets 0, the second 1,
            // and so on.
            InstanceIndex = src.Length;
            snapshot[^1] = (T)this;
            s_instances = snapshot;
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static T Resolve(long key = 0)
    {
        var snap = s_instances;
        if (snap.Length == 1) return snap[0];
        if (snap.Length == 0) throw new InvalidOperationException($"No instances of {typeof(T).Name} have been registered.");
        // The key is cut to 32 bits and reduced modulo the count. With 3 instances, key 7 gives 7
        // % 3 = 1, and key -1 becomes 4294967295, which gives index 0.
        return snap[(int)((uint)key % (uint)snap.Length)];
    }

    /// <summary>
    /// Exposes the current snapshot, which later registrations do not alter.
    /// </summary>
    public static ReadOnlySpan<T> All => s_instances;
    public static int Count => s_instances.Length;

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void StartAll()
    {
        foreach (var m in s_instances) m.Start();
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void StopAll()
    {
        foreach (var m in s_instances) m.Stop();
    }
}
