/*
 * Runs each manager on its own worker thread and gives console commands to start, stop and restart
 * managers by type name or all at once. Every constructed manager adds itself to a static registry
 * guarded by one lock, and the console commands walk that registry under the same lock. Start
 * spawns the worker only on its first call. Later calls just set the running flag that the worker
 * loop polls. The loop runs Setup once, then sleeps on an auto-reset event whenever workload is
 * zero and calls Update while the manager is running. NotifyWork sets that event to wake it.
 */
using System.Runtime.CompilerServices;
using System.Threading;
using ElleVia.Platforms.Attributes;
using ElleVia.Platforms.Core;

namespace ElleVia.Platforms.Managers;

public abstract class ManagerBase
{
    /// <summary>
    /// Registration order is kept: StartAllManagers walks it forward and StopAllManagers walks it
    /// backward.
    /// </summary>
    private static readonly List<ManagerBase> s_allManagers = new();
    private static readonly object s_registryLock = new();

    /// <summary>
    /// One pool is shared by every manager type. Each manager hands it its Run loop once.
    /// </summary>
    private static readonly ManagerWorkerPool s_highPerformanceWorker = new();

    /// <summary>
    /// Update sets this to the amount of pending work. Run treats zero or less as idle and blocks
    /// on the wake event.
    /// </summary>
    protected volatile int workload;
    private int _running;
    /// <summary>
    /// Set to 1 on the first Start and never cleared, so a manager gets at most one worker thread
    /// however often it is started or restarted.
    /// </summary>
    private int _threadSpawned;

    protected ManagerBase()
    {
        lock (s_registryLock)
            s_allManagers.Add(this);
    }

    public static IReadOnlyList<ManagerBase> AllManagers
    {
        get
        {
            // Returns a copy, so callers can enumerate it without holding the lock while managers
            // register on other threads.
            lock (s_registryLock)
                return s_allManagers.ToArray();
        }
    }
    /// <summary>
    /// Each ManagerBase&lt;T&gt; instance gets its position among instances of the same type here.
    /// Plain ManagerBase subclasses keep 0.
    /// </summary>
    public int InstanceIndex { get; internal set; }

    protected bool IsRunning => Volatile.Read(ref _running) == 1;
    /// <summary>
    /// Read only at the first Start, so changing it afterwards does not affect the already spawned
    /// thread.
    /// </summary>
    protected ThreadPriority ThreadPriority { get; set; }

    /// <summary>
    /// Auto-reset: one Set releases one wait, and several NotifyWork calls before a wait collapse
    /// into a single wake.
    /// </summary>
    private readonly AutoResetEvent _wakeEvent = new(false);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void Start()
    {
        // The first instance is labelled with the bare type name and later ones get a suffix, for
        // example "SimulationManager#2" for index 2.
        var label = InstanceIndex == 0 ? GetType().Name : $"{GetType().Name}#{InstanceIndex}";
        if (Interlocked.Exchange(ref _threadSpawned, 1) == 0)
        {
            s_highPerformanceWorker.Enqueue(_ => Run(), label, ThreadPriority);
        }

        // The flag is set after the enqueue, so a freshly spawned loop holds in its not-running
        // wait until this line runs.
        Interlocked.Exchange(ref _running, 1);
        OnStarted();
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void Stop()
    {
        Interlocked.Exchange(ref _running, 0);
        OnStopped();
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void Restart()
    {
        // Only a manager that was running is started again afterwards. A stopped manager is reset
        // but stays stopped.
        var wasRunning = IsRunning;
        if (wasRunning) Stop();
        // Cleanup and Reload each catch and log their own exception, so a failing Cleanup still
        // lets Reload and the final Start run.
        try
        {
            Cleanup();
        }
        catch (Exception ex)
        {
            Obvitia.Info<char>($"Restart Cleanup error: {ex}", this);
        }

        try
        {
            Reload();
        }
        catch (Exception ex)
        {
            Obvitia.Info<char>($"Restart Reload error: {ex}", this);
        }

        if (wasRunning) Start();
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void NotifyWork()
    {
        _wakeEvent.Set();
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    protected bool WaitForWork(int millisecondsTimeout)
    {
        return _wakeEvent.WaitOne(millisecondsTimeout);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private void Run()
    {
        try
        {
            // A Setup exception ends Run before the loop, so that manager never calls Update, and
            // later Starts spawn no new thread because _threadSpawned stays 1.
            Setup();
        }
        catch (Exception ex)
        {
            Obvitia.Info<char>($"Setup failed: {ex}", this);
            return;
        }

        while (true)
        {
            // Negative workload is clamped to zero before the wait so the next check starts from a
            // clean value.
            if (workload <= 0)
            {
                workload = 0;
                // This wait has no timeout: an idle manager sleeps until NotifyWork is called.
                _wakeEvent.WaitOne();
            }

            // A stopped manager runs no Update: the loop holds here until Start sets the running
            // flag again.
            while (!IsRunning)
                WaitForWork(10);

            try
            {
                // An Update exception is logged and the loop goes on to the next iteration instead
                // of ending the thread.
                Update();
            }
            catch (Exception ex)
            {
                Obvitia.Info<char>($"Update error: {ex}", this);
            }
        }
    }

    protected abstract void Update();

    protected virtual void Setup()
    {
    }

    protected virtual void Cleanup()
    {
    }

    protected virtual void Reload()
    {
    }

    protected virtual void OnStarted()
    {
        Obvitia.Info<byte>("Started"u8, this);
    }

    protected virtual void OnStopped()
    {
        Obvitia.Info<byte>("Stopped"u8, this);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [ConsoleCommand("/start manager", "Start manager by name")]
    [ConsoleCommand("start manager", "Start manager by name")]
    [ConsoleCommand("start -m", "Start manager by name")]
    public static void StartManager(params string[] args)
    {
        // An empty argument list does nothing. Only the first argument is used.
        if (args.Length == 0) return;

        var arg0 = args[0];

        lock (s_registryLock)
        {
            foreach (var manager in s_allManagers)
            {
                // The match is on the runtime type name, ignoring case. Every registered instance
                // of that type is started, not just the first.
                if (!string.Equals(manager.GetType().Name, arg0, StringComparison.OrdinalIgnoreCase)) continue;
                manager.Start();
            }
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [ConsoleCommand("/stop manager", "Stop manager by name")]
    [ConsoleCommand("stop manager", "Stop manager by name")]
    [ConsoleCommand("stop -m", "Stop manager by name")]
    public static void StopManager(params string[] args)
    {
        if (args.Length == 0) return;

        var arg0 = args[0];

        lock (s_registryLock)
        {
            foreach (var manager in s_allManagers)
            {
                // As in StartManager, all instances whose type name matches are stopped.
                if (!string.Equals(manager.GetType().Name, arg0, StringComparison.OrdinalIgnoreCase)) continue;
                manager.Stop();
            }
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [ConsoleCommand("/restart manager", "Restart manager by name")]
    [ConsoleCommand("restart manager", "Restart manager by name")]
    [ConsoleCommand("restart -m", "Restart manager by name")]
    public static void RestartManager(params string[] args)
    {
        if (args.Length == 0) return;

        var arg0 = args[0];

        lock (s_registryLock)
        {
            foreach (var manager in s_allManagers)
            {
                if (!string.Equals(manager.GetType().Name, arg0, StringComparison.OrdinalIgnoreCase)) continue;
                // Restart runs inside the registry lock, so its Cleanup and Reload hooks also run
                // while the lock is held.
                manager.Restart();
            }
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [ConsoleCommand("/start managers", "Start managers")]
    [ConsoleCommand("start managers", "Start managers")]
    [ConsoleCommand("start -am", "Start managers")]
    [ConsoleCommand("sm", "Start managers")]
    public static void StartAllManagers()
    {
        lock (s_registryLock)
        {
            foreach (var manager in s_allManagers) manager.Start();
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [ConsoleCommand("/stop managers", "Stop managers")]
    [ConsoleCommand("stop managers", "Stop managers")]
    [ConsoleCommand("stop -am", "Stop managers")]
    [ConsoleCommand("xm", "Stop managers")]
    public static void StopAllManagers()
    {
        lock (s_registryLock)
            for (var i = s_allManagers.Count - 1; i >= 0; i--)
                s_allManagers[i].Stop();
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [ConsoleCommand("/restart managers", "Restart managers")]
    [ConsoleCommand("restart managers", "Restart managers")]
    [ConsoleCommand("restart -am", "Restart managers")]
    [ConsoleCommand("rm", "Restart managers")]
    public static void RestartAllManagers()
    {
        // The two calls take the lock separately, so a manager constructed between them is started
        // without having been stopped.
        StopAllManagers();
        StartAllManagers();
    }
}
