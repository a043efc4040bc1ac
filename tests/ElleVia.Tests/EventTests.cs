/*
 * Exercises TimingWheel and HeapQueue. Schedule returns a pooled Ping that fires after the given
 * number of ticks. Tick advances one tick and returns how many events finished on it; an event
 * that reschedules itself is not counted until its last run.
 */
using ElleVia.DSA;
using ElleVia.Pool;

namespace ElleVia.Tests;

public class EventTests
{
    internal class Ping : Event<Ping>
    {
        public int Runs;
        public TimingWheel? RepeatOn;
        public override void Execute()
        {
            Runs++;
            if (RepeatOn != null && Runs < 3) RepeatOn.Reschedule(this, 2);
        }

        /// <summary>
        /// Clears the state added by Ping so that a recycled instance starts with no runs and no
        /// wheel.
        /// </summary>
        protected internal override void Cleanup()
        {
            base.Cleanup();
            Runs = 0;
            RepeatOn = null;
        }
    }

    [Fact]
    public void Wheel_runs_each_event_on_its_tick_then_recycles_it()
    {
        var wheel = new TimingWheel(4);
        var fired = new List<long>();
        wheel.Schedule<Ping>(2).OnExecute = _ => fired.Add(wheel.CurrentTick);
        // A delay of 6 is longer than the 4 slots, and the event still fires on tick 6.
        wheel.Schedule<Ping>(6).OnExecute = _ => fired.Add(wheel.CurrentTick);
        Assert.Equal(2, wheel.Workload);

        var processed = new List<int>();
        for (var i = 0; i < 6; i++) processed.Add(wheel.Tick());

        Assert.Equal([2L, 6L], fired);
        // Ticks 1 to 6 finish one event each at ticks 2 and 6.
        Assert.Equal([0, 1, 0, 0, 0, 1], processed);
        Assert.Equal(0, wheel.Workload);
    }

    [Fact]
    public void Rescheduled_event_runs_again_and_is_recycled_only_at_the_end()
    {
        var wheel = new TimingWheel(8);
        var ping = wheel.Schedule<Ping>(1);
        ping.RepeatOn = wheel;
        var runs = 0;
        ping.OnExecute = _ => runs++;

        var processed = 0;
        // Runs at ticks 1, 3 and 5, and counts as processed only once, on its last run.
        for (var i = 0; i < 5; i++) processed += wheel.Tick();

        Assert.Equal(3, runs);
        Assert.Equal(1, processed);
        Assert.Equal(0, wheel.Workload);
    }

    [Fact]
    public void HeapQueue_pops_in_ascending_order_and_grows()
    {
        // Starting capacity 0; pushes grow it, and Peek on an empty heap throws.
        var heap = new HeapQueue<int>(0);
        foreach (var n in new[] { 5, 1, 9, 3, 7, 2 }) heap.Push(n);

        var popped = new List<int>();
        while (!heap.IsEmpty) popped.Add(heap.Pop());

        Assert.Equal([1, 2, 3, 5, 7, 9], popped);
        Assert.Throws<InvalidOperationException>(() => heap.Peek());
    }
}
