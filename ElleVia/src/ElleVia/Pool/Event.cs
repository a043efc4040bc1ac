using System.Runtime.CompilerServices;
using System.Collections.Concurrent;

namespace ElleVia.Pool;


/// <summary>
/// Events order by Tick. A null other sorts first, since long.CompareTo(object) treats null as less
/// than any value.
/// </summary>
public abstract class Event : IComparable<Event>
{
    public long Tick { get; internal set; }
    public int Index { get; set; }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public int CompareTo(Event? other) => Tick.CompareTo(other?.Tick);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public virtual bool Precondition() => true;

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    protected internal virtual void ExecuteEvent()
    {
        // Execute is skipped entirely when Precondition returns false.
        if (Precondition())
            Execute();
    }

    /// <summary>
    /// Cleanup resets only Index; Tick keeps the value from the event's previous use.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    protected internal virtual void Cleanup() =>
        Index = 0;

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public abstract void Execute();

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public abstract void Recycle();
}

public abstract class Event<T> : Event where T : Event<T>, new()
{
    public Action<T>? OnExecute;

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public override void Recycle()
    {
        // The callback is dropped before pooling, so a reused instance never runs the previous
        // owner's handler.
        OnExecute = null;
        EventPool<T>.Push((T)this);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    protected internal override void ExecuteEvent()
    {
        if (Precondition())
        {
            Execute();
            // The callback runs after Execute, and only when Precondition passed.
            OnExecute?.Invoke((T)this);
        }
    }

}

/// <summary>
/// Event pool using ConcurrentQueue for thread safety.
/// </summary>
/// <typeparam name="T">Event type that derives from Event</typeparam>
public static class EventPool<T> where T : Event, new()
{
    private static readonly ConcurrentQueue<T> _pool = new();
    
    /// <summary>
    /// Returns an event instance back to the pool for reuse.
    /// </summary>
    /// <param name="ev">Event instance to recycle</param>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void Push(T ev)
    {
        if (ev == null)
            return;

        // Cleanup runs on push, so Pop hands out instances without resetting them again. Instances
        // created by Prewarm never go through it.
        ev.Cleanup();
        _pool.Enqueue(ev);
    }

    /// <summary>
    /// Retrieves an event instance from the pool or creates a new one if pool is empty.
    /// </summary>
    /// <returns>Event instance ready for use</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static T Pop()
    {
        if (_pool.TryDequeue(out var ev))
            return ev;
        
        return new T();
    }

    /// <summary>
    /// Pre-warms the pool by creating and queuing the specified number of event instances.
    /// Useful for reducing GC pressure during initial operation.
    /// </summary>
    /// <param name="count">Number of instances to pre-create</param>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void Prewarm(int count)
    {
        for (int i = 0; i < count; i++)
        {
            _pool.Enqueue(new T());
        }
    }

    /// <summary>
    /// Clears all instances from the pool.
    /// Useful for testing or when forcing GC cleanup.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void Clear() => _pool.Clear();
}
