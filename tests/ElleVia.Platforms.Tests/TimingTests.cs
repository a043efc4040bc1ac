/*
 * Tests scheduling: wheel events, timeouts and intervals that need Obvitia running ("sa"), their
 * stop on "xa", the TimeSpan timer overloads and Deadline. Tests that depend on the running
 * scheduler call "sa" first. This way they do not rely on the state that an earlier test in the
 * shared collection left. An interval stays live until its IsRunning is set to false, so tests
 * clear the ones they start.
 */
using ElleVia.Platforms.Core;
using ElleVia.Platforms.Utils;

namespace ElleVia.Platforms.Tests;

[Collection("Obvitia")]
public class TimingTests
{
    [Fact]
    public void Scheduled_event_runs_and_reschedules_itself()
    {
        Obvitia.CMD("sa");

        // The event first runs 5 ticks out, then reschedules itself once, so Runs ends at 2.
        Obvitia.Schedule<ProbeEvent>(5);

        Assert.True(ProbeEvent.Done.Wait(5000));
        Assert.Equal(2, ProbeEvent.Runs);
    }

    [Fact]
    public void Timeout_fires_once_and_interval_repeats()
    {
        Obvitia.CMD("sa");
        int timeouts = 0, intervals = 0;

        Time.SetTimeout(() => Interlocked.Increment(ref timeouts), 20);
        var interval = Time.SetInterval(() => Interlocked.Increment(ref intervals), 10);

        Assert.True(Wait.Until(() => Volatile.Read(ref intervals) >= 3 && Volatile.Read(ref timeouts) == 1));
        // A further 100 ms without a second increment shows the timeout fires only once.
        Thread.Sleep(100);
        Assert.Equal(1, Volatile.Read(ref timeouts));
        interval.IsRunning = false;
    }

    [Fact]
    public void Every_immediate_timeout_fires()
    {
        Obvitia.CMD("sa");
        const int count = 20_000;
        var fired = 0;
        // A pending event keeps the simulation thread ticking while the timeouts are set.
        Time.SetTimeout(() => { }, 5_000);

        // 20,000 zero-delay timeouts are set from parallel threads, and every one of them must
        // fire within 10 s.
        Parallel.For(0, count, _ => Time.SetTimeout(() => Interlocked.Increment(ref fired), 0));

        Assert.True(Wait.Until(() => Volatile.Read(ref fired) == count, 10_000), $"{fired} of {count} fired");
    }

    [Fact]
    public void Interval_stops_firing_after_xa()
    {
        Obvitia.CMD("sa");
        var fired = 0;
        var interval = Time.SetInterval(() => Interlocked.Increment(ref fired), 5);
        Assert.True(Wait.Until(() => Volatile.Read(ref fired) > 0));

        Obvitia.CMD("xa");
        // The 50 ms wait lets a tick already under way finish before the count is taken.
        Thread.Sleep(50);
        var atStop = Volatile.Read(ref fired);
        Thread.Sleep(300);
        // Restarted so that later tests find the scheduler running.
        Obvitia.CMD("sa");

        Assert.Equal(atStop, Volatile.Read(ref fired));
        interval.IsRunning = false;
    }

    [Fact]
    public void Interval_cleared_before_it_is_due_never_fires()
    {
        Obvitia.CMD("sa");
        var fired = 0;

        var interval = Time.SetInterval(() => Interlocked.Increment(ref fired), 50);
        // Cleared before its first 50 ms is due, so 300 ms later it has still not fired.
        interval.IsRunning = false;
        Thread.Sleep(300);

        Assert.Equal(0, Volatile.Read(ref fired));
    }

    [Fact]
    public void Timer_timeout_and_interval_fire()
    {
        using var timeout = new ManualResetEventSlim();
        var ticks = 0;

        Time.SetTimeout(timeout.Set, TimeSpan.FromMilliseconds(10));
        // The TimeSpan overload returns a disposable that the using statement disposes at the end
        // of the test.
        using var interval = Time.SetInterval(() => Interlocked.Increment(ref ticks), TimeSpan.FromMilliseconds(10));

        Assert.True(timeout.Wait(5000));
        Assert.True(Wait.Until(() => Volatile.Read(ref ticks) >= 2));
    }

    [Fact]
    public async Task Deadline_returns_result_or_times_out()
    {
        var timedOut = false;

        // Deadline yields a (completed, result) pair; this task finishes at once, giving (true,
        // 5).
        var fast = await Time.Deadline(_ => Task.FromResult(5), TimeSpan.FromSeconds(5));
        // This task waits until its token is cancelled. After 50 ms it reports completed false and
        // calls the timeout callback.
        var slow = await Time.Deadline(async token => { await Task.Delay(Timeout.Infinite, token); return 1; },
            TimeSpan.FromMilliseconds(50), () => timedOut = true);

        Assert.Equal((true, 5), fast);
        Assert.False(slow.completed);
        Assert.True(timedOut);
    }
}
