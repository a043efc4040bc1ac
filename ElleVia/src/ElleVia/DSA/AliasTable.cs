using System.Runtime.CompilerServices;

namespace ElleVia.DSA;

/// <summary>
/// Provides an O(1) time complexity random distribution engine based on Walker's Alias Method.
/// Ideal for static weighted data sets where sampling speed is paramount.
/// </summary>
/// <typeparam name="E">The type of object being sampled.</typeparam>
public sealed class AliasTable<E>
{
    private readonly double[] _probabilityThresholds;
    private readonly int[] _aliasIndices;
    private readonly E[] _items;
    private readonly Random _random;

    /// <summary>
    /// Gets the exact number of elements configured in this distribution table.
    /// </summary>
    public int Count => _items.Length;

    /// <summary>
    /// Constructs an O(n) space and preprocessing complexity Alias Table using any indexable read-only collection and its positional weights.
    /// </summary>
    /// <param name="entries">An indexable read-only collection mapping individual items to their un-normalized weights.</param>
    /// <param name="random">An optional random instance to utilize. If null, <see cref="Random.Shared"/> is employed under the hood.</param>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public AliasTable(IReadOnlyList<(E Item, double Weight)> entries, Random? random = null)
    {
        var itemCount = entries.Count;
        if (itemCount == 0)
            throw new ArgumentException("Entries collection cannot be empty.", nameof(entries));

        _random = random ?? Random.Shared;
        _items = new E[itemCount];
        _probabilityThresholds = new double[itemCount];
        _aliasIndices = new int[itemCount];

        double totalWeight = 0;
        for (var i = 0; i < itemCount; i++)
        {
            var weight = entries[i].Weight;
            if (weight < 0)
                throw new ArgumentException($"Weight at index {i} cannot be negative.", nameof(entries));
            totalWeight += weight;
        }

        // All-zero weights are rejected because the scaling below divides by the total.
        if (totalWeight <= 0)
            throw new ArgumentException("Total aggregate weight must be greater than zero.", nameof(entries));

        var scaledProbabilities = new double[itemCount];
        var underfill = new int[itemCount];
        var overfill = new int[itemCount];

        var underfillCount = 0;
        var overfillCount = 0;

        for (var i = 0; i < itemCount; i++)
        {
            _items[i] = entries[i].Item;
            // Weights are scaled so their mean is 1. For example, weights 1,1,2 with n=3 give
            // 0.75, 0.75 and 1.5.
            scaledProbabilities[i] = entries[i].Weight * itemCount / totalWeight;

            if (scaledProbabilities[i] < 1.0)
                underfill[underfillCount++] = i;
            else
                overfill[overfillCount++] = i;
        }

        // Each short column keeps its own share as its threshold and is topped up by one tall
        // column, which loses 1-p. In the 1,1,2 example, both short columns get alias 2 and column
        // 2 ends at exactly 1.0.
        while (underfillCount > 0 && overfillCount > 0)
        {
            var underfillIndex = underfill[--underfillCount];
            var overfillIndex = overfill[--overfillCount];

            _probabilityThresholds[underfillIndex] = scaledProbabilities[underfillIndex];
            _aliasIndices[underfillIndex] = overfillIndex;

            scaledProbabilities[overfillIndex] = scaledProbabilities[overfillIndex] + scaledProbabilities[underfillIndex] - 1.0;

            if (scaledProbabilities[overfillIndex] < 1.0)
                underfill[underfillCount++] = overfillIndex;
            else
                overfill[overfillCount++] = overfillIndex;
        }

        while (overfillCount > 0)
        {
            _probabilityThresholds[overfill[--overfillCount]] = 1.0;
        }

        // Leftover short columns come only from rounding, since their values are near 1. A
        // threshold of 1.0 means their alias slot is never used.
        while (underfillCount > 0)
        {
            _probabilityThresholds[underfill[--underfillCount]] = 1.0;
        }
    }

    /// <summary>
    /// Samples a random item from the configured distribution in O(1) time complexity.
    /// </summary>
    /// <returns>The selected item from the underlying probability space.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public E Next()
    {
        // A uniform column is chosen first, then a biased coin decides between the column and its
        // alias.
        var columnIndex = _random.Next(_items.Length);
        return _random.NextDouble() < _probabilityThresholds[columnIndex]
               ? _items[columnIndex]
               : _items[_aliasIndices[columnIndex]];
    }
}
