using System.Runtime.CompilerServices;

namespace ElleVia.DSA;

/// <summary>
/// Provides an O(log n) time complexity weighted random selection engine using a Binary Indexed Tree (Fenwick Tree).
/// Supports dynamic O(log n) weight updates and exact integer arithmetic for reproducible results.
/// </summary>
/// <typeparam name="E">The type of object being sampled.</typeparam>
public sealed class FenwickRandom<E>
{
    private readonly long[] _tree;
    private readonly long[] _weights;
    private readonly E[] _items;
    private readonly Random _random;
    /// <summary>
    /// This is the largest power of two not above Count, e.g. 5 items give 4, and is the first step
    /// of the descent in Next.
    /// </summary>
    private readonly int _leadingOneBit;
    private long _totalWeight;

    /// <summary>
    /// Gets the exact number of elements configured in this distribution table.
    /// </summary>
    public int Count => _items.Length;

    /// <summary>
    /// Constructs an O(n) space and preprocessing complexity Fenwick Tree using general read-only collections of items and un-normalized integer weights.
    /// </summary>
    /// <param name="items">An array of the individual items.</param>
    /// <param name="weights">An array mapping individual weights.</param>
    /// <param name="random">An optional random instance to utilize. If null, <see cref="Random.Shared"/> is employed under the hood.</param>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public FenwickRandom(E[] items, long[] weights, Random? random = null)
    {
        if (items.Length == 0 || items.Length != weights.Length)
            throw new ArgumentException("items and weights must have identical non-zero lengths.");
        // The caller's array is kept, not copied, so later changes to it change what Next returns.
        _items = items;
        _weights = new long[items.Length];
        _tree = new long[items.Length + 1];
        _random = random ?? Random.Shared;
        _leadingOneBit = 1 << (31 - int.LeadingZeroCount(items.Length));

        for (int i = 0; i < items.Length; i++)
        {
            // Negative weights are clamped to zero rather than rejected. All-zero weights are
            // accepted here and only fail in Next.
            long w = weights[i] < 0 ? 0 : weights[i];
            _weights[i] = w;
            // The tree is 1-based, and slot 0 is never read.
            _tree[i + 1] = w;
            _totalWeight += w;
        }

        for (int i = 1; i < _tree.Length; i++)
        {
            // Each slot adds its sum to its parent at i plus its lowest set bit, e.g. 3 goes to 4.
            // This builds the tree in O(n).
            int nextIndex = i + (i & -i);
            if (nextIndex < _tree.Length)
                _tree[nextIndex] += _tree[i];
        }
    }

    /// <summary>
    /// Updates the weight of an item at the specified index in O(log n) time.
    /// </summary>
    /// <param name="index">The 0-based index of the item.</param>
    /// <param name="weight">The new un-normalized non-negative integer weight.</param>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void SetWeight(int index, long weight)
    {
        // The uint cast also rejects negative indices.
        if ((uint)index >= (uint)_weights.Length) throw new IndexOutOfRangeException(nameof(index));
        if (weight < 0) weight = 0;

        long delta = weight - _weights[index];
        if (delta == 0) return;

        _weights[index] = weight;
        _totalWeight += delta;

        for (int i = index + 1; i < _tree.Length; i += i & -i)
        {
            _tree[i] += delta;
        }
    }

    /// <summary>
    /// Samples a random item from the configured distribution based on current weights in O(log n) time complexity.
    /// </summary>
    /// <returns>The selected item from the underlying probability space.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public E Next()
    {
        if (_totalWeight <= 0)
            throw new InvalidOperationException("Total weight must be positive to sample an item.");

        // target lies in [0, total).
        long target = _random.NextInt64(_totalWeight);

        int index = 0;
        // The descent finds how many items have a cumulative weight at or below target, which is
        // the 0-based index of the pick. With weights 2,0,3, target 2 ends at index 2, skipping
        // the zero-weight item, and target 1 ends at 0.
        for (int step = _leadingOneBit; step > 0; step >>= 1)
        {
            int nextIndex = index + step;
            if (nextIndex < _tree.Length && _tree[nextIndex] <= target)
            {
                index = nextIndex;
                target -= _tree[nextIndex];
            }
        }

        return _items[index];
    }
}
