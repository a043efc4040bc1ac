using System.Runtime.CompilerServices;

using ElleVia.Extensions;
using ElleVia.Pool;

namespace ElleVia.DSA
{
    /// <summary>
    /// Implements a high-performance timing wheel queue optimized for game server scheduling.
    /// Uses a circular buffer of min-heaps to efficiently schedule and execute time-based events.
    /// </summary>
    public sealed class TimingWheel
    {
        /// <summary>
        /// Array of min-heaps representing the timing wheel slots
        /// </summary>
        private readonly HeapQueue<Event>[] wheel;
        /// <summary>
        /// Current tick count of the timing wheel
        /// </summary>
        private long ticks;
        /// <summary>
        /// Current workload counter of the timing wheel
        /// </summary>
        private int workload;

        /// <summary>
        /// Gets the number of slots in the timing wheel
        /// </summary>
        public int WheelSize => wheel.Length;

        /// <summary>
        /// Gets the current tick value with thread-safe volatile read
        /// </summary>
        public long CurrentTick
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => Volatile.Read(in ticks);
        }

        /// <summary>
        /// Gets the current workload with thread-safe volatile read
        /// </summary>
        public int Workload
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => Volatile.Read(in workload);
        }

        /// <summary>
        /// Initializes a new TimingWheel instance
        /// </summary>
        /// <param name="wheelSize">
        /// Number of slots in the timing wheel (must be positive)
        /// </param>
        /// <exception cref="ArgumentOutOfRangeException">
        /// Thrown when wheelSize is less than or equal to zero
        /// </exception>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public TimingWheel(int wheelSize = 512)
        {
            if (wheelSize <= 0)
                throw new ArgumentOutOfRangeException(nameof(wheelSize));

            wheel = new HeapQueue<Event>[wheelSize];

            for (int i = 0; i < wheelSize; i++)
                wheel[i] = new HeapQueue<Event>(1024);
        }

        /// <summary>
        /// Schedules a new event in the timing wheel
        /// </summary>
        /// <typeparam name="T">The event type (must inherit from Event and have parameterless constructor)</typeparam>
        /// <param name="delayTicks">Number of ticks to be used in the delay</param>
        /// <returns>The scheduled event instance</returns>
        /// <remarks>
        /// Events are taken from EventPool and recycled after execution
        /// </remarks>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public T Schedule<T>(long delayTicks = 0) where T : Event, new()
        {
            long nowTick = CurrentTick;
            // Events come from the pool, and Tick recycles them after they run unless they
            // rescheduled themselves.
            var ev = EventPool<T>.Pop();
            // A delay below 1 becomes 1, so the event never lands in the slot the current tick has
            // already drained.
            ev.Tick = nowTick + Math.Max(1, delayTicks);
            // Delays longer than the wheel wrap around and wait in their slot until due. With 512
            // slots, now 10 and delay 600, the tick is 610 and the slot is 98. The event is
            // skipped at tick 98 and fires at tick 610.
            var heap = wheel[ev.Tick % WheelSize];
            lock (heap)
            {
                heap.Push(ev);
            }
            // Workload counts each event once, from here until Tick recycles it. Reschedule leaves
            // the count alone because the event keeps its existing slot in the count.
            Interlocked.Increment(ref workload);
            return ev;
        }

        /// <summary>
        /// Reschedules an existing event to a new time in the timing wheel
        /// </summary>
        /// <typeparam name="T">The event type (must inherit from Event)</typeparam>
        /// <param name="ev">The event to reschedule</param>
        /// <param name="delayTicks">Number of ticks to be used in the delay</param>
        /// <returns>The rescheduled event instance</returns>
        /// <remarks>
        /// Unlike Schedule(), this method reuses an existing event instance instead of creating/recycling one
        /// </remarks>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public T Reschedule<T>(T ev, long delayTicks = 1) where T : Event
        {
            // Forcing a delay of at least 1 means an event that reschedules itself during Tick
            // lands after the current tick and cannot be popped again in the same loop.
            ev.Tick = CurrentTick + Math.Max(1, delayTicks);
            var heap = wheel[ev.Tick % WheelSize];
            lock (heap)
            {
                heap.Push(ev);
            }
            return ev;
        }

        /// <summary>
        /// Processes all events scheduled for the current tick
        /// </summary>
        /// <returns>Count of processed events</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public int Tick()
        {
            // Only Tick advances ticks, and the increment is not atomic, so Tick must run on one
            // thread.
            ticks++;
            HeapQueue<Event> heap = wheel[ticks % WheelSize];

            int processedEvents = 0;
            while (true)
            {
                Event ev;
                long firedTick;

                // The lock is held only while popping, and the event runs outside it, so other
                // threads scheduling into this slot are not blocked during execution.
                lock (heap)
                {
                    if (heap.IsEmpty || heap.Peek().Tick > ticks) break;
                    ev = heap.Pop();
                    // The tick is captured before execution so that a changed Tick afterwards
                    // reveals a reschedule.
                    firedTick = ev.Tick;
                }

                try
                {
                    ev.ExecuteEvent();
                }
                catch (Exception ex)
                {
                    // A failing event is logged and the loop continues. It is still recycled
                    // unless it rescheduled itself first.
                    Console.WriteLine($"[TimingWheel] Event failed at tick {firedTick}: {ex}");
                }

                // Only recycle if the event didn't reschedule itself
                if (ev.Tick <= firedTick)
                {
                    Interlocked.Decrement(ref workload);
                    ev.Recycle();
                    // Only events that finished without rescheduling are counted.
                    processedEvents++;
                }
                // If tick changed, the event was rescheduled and shouldn't be recycled
            }

            return processedEvents;
        }

        /// <summary>
        /// Clears all scheduled tasks and resets workload counter
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Clear()
        {
            for (int i = 0; i < wheel.Length; i++)
            {
                lock (wheel[i])
                {
                    wheel[i].Clear();
                }
            }
            // Cleared events are dropped without Recycle, and the tick counter is left unchanged.
            Interlocked.Exchange(ref workload, 0);
        }
    }
}
