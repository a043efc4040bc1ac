using System.Runtime.CompilerServices;
using System.Threading;

namespace ElleVia.Platforms.Managers;

internal sealed partial class ManagerWorkerPool
{
    /// <summary>
    /// Runs the action on a thread of its own in the first free slot. The label names the thread
    /// and maps to its slot.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void Enqueue(Action<CancellationToken> action, string label, ThreadPriority priority)
    {
        ObjectDisposedException.ThrowIf(_isDisposing, this);

        for (var i = 0; i < MaxManagers; i++)
        {
            // The sentinel holds the slot while its thread is built.
            if (IsOccupied(i) || !TryReserveSlot(i, null)) continue;

            MarkOccupied(i);
            Interlocked.Increment(ref _activeCount);

            var cts = new CancellationTokenSource();
            var slot = new ManagerThreadSlot(CreateThread(action, label, priority, cts.Token), cts);
            Volatile.Write(ref _managerSlots[i], slot);
            _labelToIndex[label] = i;

            slot.Thread.Start();
            return;
        }

        throw new InvalidOperationException($"No free slot for manager '{label}': the pool holds {MaxManagers}.");
    }

    /// <summary>
    /// Cancels every slot's token and frees the slots. The threads are background threads, so
    /// none of them keeps the process alive.
    /// </summary>
    public void Dispose()
    {
        _isDisposing = true;

        for (var i = 0; i < MaxManagers; i++)
        {
            var slot = Volatile.Read(ref _managerSlots[i]);
            if (slot == null || ReferenceEquals(slot, s_reservationSentinel)) continue;

            slot.SignalDispose();
            slot.Cts.Cancel();
            CleanupSlot(i);
        }

        _labelToIndex.Clear();
    }
}
