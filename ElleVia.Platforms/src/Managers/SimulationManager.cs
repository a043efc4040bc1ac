/*
 * Drives a timing wheel of scheduled simulation events on its own above-normal priority thread.
 * Each Update advances the wheel one tick and copies its pending count into workload. Run then
 * sleeps once that count reaches zero, and Schedule wakes the thread when new events arrive.
 * Several instances can exist and are selected through Resolve.
 */
using System.Runtime.CompilerServices;
using System.Threading;
using ElleVia.DSA;
using ElleVia.Platforms.Attributes;
using ElleVia.Pool;

namespace ElleVia.Platforms.Managers;

[Manager("SimulationManager", Order = -1)]
public sealed class SimulationManager : ManagerBase<SimulationManager>
{
    private readonly TimingWheel _wheel;
    /// <summary>
    /// Counts consecutive ticks that fired nothing while events were still pending. It resets when
    /// an event fires or when the throttle wait runs.
    /// </summary>
    private int _idleTicksStreak;

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public SimulationManager() : this(512)
    {
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public SimulationManager(int wheelSize)
    {
        ThreadPriority = ThreadPriority.AboveNormal;
        _wheel = new TimingWheel(wheelSize);
    }
    
    public int WheelSize => _wheel.WheelSize;
    public long CurrentTick => _wheel.CurrentTick;

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    protected override void Setup()
    {
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    protected override void Update()
    {
        // advance wheel
        var fired = _wheel.Tick();
        // Copied every tick so that Run sees zero and sleeps once the wheel is empty.
        workload = _wheel.Workload;
        if (fired > 0)
        {
            _idleTicksStreak = 0;
            return;
        }

        // nothing fired this slot — back off to avoid spinning when simulation is quiet
        if (workload > 0)
        {
            _idleTicksStreak++;
            // throttle empty ticks but keep ticking until the wheel is fully drained
            if (_idleTicksStreak >= WheelSize)
            {
                _idleTicksStreak = 0;
                WaitForWork(1);
            }
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public T Schedule<T>(long tick = 0) where T : Event, new()
    {
        var ev = _wheel.Schedule<T>(tick);
        // Records which instance owns the event.
        ev.Index = InstanceIndex;

        // Wakes the worker for near-term events, when little work was pending, and on every
        // multiple of 32: workload 64 notifies, 65 does not. The workload read here is the value
        // from the last tick.
        if (tick <= 1 || workload <= 2 || (workload & 31) == 0)
            NotifyWork();
        return ev;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public T Reschedule<T>(T ev, long tick = 0) where T : Event => _wheel.Reschedule(ev, tick);

    /// <summary>
    /// Adds one full turn of the wheel: tick 3 with 512 slots becomes 515.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public T RescheduleNextCycle<T>(T ev, long tick = 0) where T : Event => _wheel.Reschedule(ev, tick + _wheel.WheelSize);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void Clear() => _wheel.Clear();

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void ClearAll()
    {
        // Clears every registered instance in index order.
        var all = All;
        for (int i = 0; i < all.Length; i++)
            all[i].Clear();
    }
}
