/*
 * Tracks up to 64 manager worker threads in a fixed slot array plus a bitmap of occupied slots,
 * all updated with interlocked operations instead of locks. A slot is claimed by swapping a shared
 * sentinel into it with compare-and-exchange. Threads are created as background threads whose body
 * logs any exception it throws. Freeing a slot clears it, disposes its cancellation source, clears
 * its bit and lowers the active count.
 */
using System.Runtime.CompilerServices;
using System.Threading;
using ElleVia.Platforms.Core;
using ElleVia.Utf8;

namespace ElleVia.Platforms.Managers;

internal sealed partial class ManagerWorkerPool : IDisposable
{
    /// <summary>
    /// Matches the 64 bits of the long bitmap, one bit per slot.
    /// </summary>
    private const int MaxManagers = 64;

    private readonly ManagerThreadSlot?[] _managerSlots = new ManagerThreadSlot?[MaxManagers];
    private readonly Utf8Map<int> _labelToIndex = new(false);

    private long _occupiedBitmap;
    private int _activeCount;
    private volatile bool _isDisposing;

    /// <summary>
    /// A shared placeholder that marks a slot as reserved. It never runs and is never disposed.
    /// </summary>
    private static readonly ManagerThreadSlot s_reservationSentinel = new(new Thread(() => { }), new CancellationTokenSource());


    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private bool TryReserveSlot(int index, ManagerThreadSlot? expected)
    {
        // Succeeds only if the slot still holds expected. If another thread got there first, the
        // compare fails and false is returned.
        return ReferenceEquals(Interlocked.CompareExchange(ref _managerSlots[index], s_reservationSentinel, expected), expected);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private bool IsOccupied(int i) => (Volatile.Read(ref _occupiedBitmap) & (1L << i)) != 0;

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private void MarkOccupied(int i)
    {
        long current, updated;
        do
        {
            current = Volatile.Read(ref _occupiedBitmap);
            updated = current | (1L << i);
        } while (Interlocked.CompareExchange(ref _occupiedBitmap, updated, current) != current);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private void MarkFree(int i)
    {
        long current, updated;
        do
        {
            current = Volatile.Read(ref _occupiedBitmap);
            updated = current & ~(1L << i);
        } while (Interlocked.CompareExchange(ref _occupiedBitmap, updated, current) != current);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private Thread CreateThread(Action<CancellationToken> action,
        string name,
        ThreadPriority priority,
        CancellationToken token)
    {
        return new Thread(() =>
        {
            try
            {
                // Any exception from the action is logged with the thread name and the thread then
                // ends. It is not rethrown.
                action(token);
            }
            catch (Exception ex)
            {
                Obvitia.Info<char>($"Manager '{name}' crashed: {ex}", this);
            }
        })
        {
            // Background threads do not keep the process alive on shutdown.
            IsBackground = true,
            Name = name,
            Priority = priority
        };
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private void CleanupSlot(int index)
    {
        var slot = Interlocked.Exchange(ref _managerSlots[index], null);
        // The sentinel is excluded because its token source is shared by every reservation.
        if (slot != null && ReferenceEquals(slot, s_reservationSentinel) == false)
        {
            try
            {
                slot.Cts?.Dispose();
            }
            catch (Exception ex)
            {
                Obvitia.Info<char>($"Cleanup error slot {index}: {ex}", this);
            }
        }

        MarkFree(index);

        Interlocked.Decrement(ref _activeCount);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public int GetActiveCount()
    {
        return Volatile.Read(ref _activeCount);
    }
}

internal sealed class ManagerThreadSlot
{
    public Thread Thread { get; }
    public CancellationTokenSource Cts { get; private set; }

    /// <summary>
    /// Volatile so that a flag set from one thread is seen by the thread that checks it.
    /// </summary>
    private volatile bool _restartRequested;

    private volatile bool _disposeRequested;

    public ManagerThreadSlot(Thread t, CancellationTokenSource cts)
    {
        Thread = t;
        Cts = cts;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void UpdateCts(CancellationTokenSource newCts)
    {
        Cts = newCts;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void SignalRestart()
    {
        _restartRequested = true;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void SignalDispose()
    {
        _disposeRequested = true;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool IsRestartRequested()
    {
        return _restartRequested;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool IsDisposeRequested()
    {
        return _disposeRequested;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void ClearRestartFlag()
    {
        _restartRequested = false;
    }
}
