/*
 * Adds a millisecond timeout to a pooled timed event and passes it to the base delay; the
 * non-generic class closes the self-referencing generic type.
 */
using System.Runtime.CompilerServices;

namespace ElleVia.Platforms.Pool;

public class TimeoutEvent<T> : TimeEvent<T> where T : TimeoutEvent<T>, new()
{
    private long _timeoutMs;

    public long TimeoutMs
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => _timeoutMs;
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set
        {
            // Negative timeouts become 0 before they reach SetDelay.
            _timeoutMs = value > 0 ? value : 0;
            SetDelay(_timeoutMs);
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public override void Execute()
    {
    }
    
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    protected override void Cleanup()
    {
        // The timeout is cleared before base cleanup, so the next use starts from 0.
        _timeoutMs = 0;
        base.Cleanup();
    }
}

public class TimeoutEvent : TimeoutEvent<TimeoutEvent>;
